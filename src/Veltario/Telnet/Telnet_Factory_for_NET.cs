using System;
using Veltario.Licensing;

namespace Veltario.Telnet
{
	/// <summary>
	/// Licence check of the Telnet, Rlogin and Rexec components, on the same pattern as the
	/// e-mail one: keys are verified against the embedded RSA public key.
	/// </summary>
	internal sealed class Telnet_Factory_for_NET : LicenseBase
	{
		private Telnet_Factory_for_NET() : 
			base(ProductName, new Veltario.Licensing.LicenseValidator(new RsaSha1Signer(new LicenseKeyReader().Read(PublicKey)), new Base64Encoder()))
		{
		}

		public static Telnet_Factory_for_NET Instance
		{
			get
			{
				if (instance == null) 
				{
					try
					{
						instance = new Telnet_Factory_for_NET ();
					}
					catch (Exception)
					{
						throw new ApplicationException("internal error");
					}
				}
				return instance;
			}
		}

		private const string ProductName = "Telnet Factory for .NET";
		private const string PublicKey = "LICENSE_KEY_PLACEHOLDER";

		private static Telnet_Factory_for_NET instance = null;
	}
}
