using System;
using Veltario.Licensing;

namespace Veltario
{
	internal sealed class LicenseValidator : LicenseBase
	{
		private LicenseValidator() : 
			base("Email Factory for .NET", new Veltario.Licensing.LicenseValidator(new RsaSha1Signer(new LicenseKeyReader().Read("")), new Base64Encoder()))
		{
		}

		public static LicenseValidator Instance
		{
			get
			{
				if (instance == null) 
				{
					try
					{
						instance = new LicenseValidator ();
					}
					catch (Exception)
					{
						throw new ApplicationException("internal error");
					}
				}
				return instance;
			}
		}

		private const string ProductName = "Email Factory for .NET";
		private const string PublicKey = "LICENSE_KEY_PLACEHOLDER";

		private static LicenseValidator instance = null;
	}
}
