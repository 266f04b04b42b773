using System;
using Veltario.Licensing;

namespace Veltario
{
	internal sealed class LicenseValidator : LicenseBase
	{
		private LicenseValidator() : 
			base("Email Factory for .NET", new Veltario.Licensing.LicenseValidator(new RsaSha1Signer(new LicenseKeyReader().Read(PublicKey)), new Base64Encoder()))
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

		/// <summary>
		/// The check as the POP3 components reach it.
		/// </summary>
		internal static LicenseValidator EngineUU
		{
			get { return Instance; }
		}

		/// <summary>
		/// The check as the IMAP components reach it.
		/// </summary>
		internal static LicenseValidator Verifier
		{
			get { return Instance; }
		}

		/// <summary>
		/// Verifies the licence key; throws when it is refused.
		/// </summary>
		internal void CheckUU(string licenseKey)
		{
			Verify(licenseKey);
		}

		/// <summary>
		/// Verifies the licence key; throws when it is refused.
		/// </summary>
		internal void CheckLicensed(string licenseKey)
		{
			Verify(licenseKey);
		}

		private const string ProductName = "Email Factory for .NET";
		private const string PublicKey = "LICENSE_KEY_PLACEHOLDER";

		private static LicenseValidator instance = null;
	}
}
