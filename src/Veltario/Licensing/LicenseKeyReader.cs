using System.Security.Cryptography;

namespace Veltario.Licensing
{
	/// <summary>
	/// Reads the RSA public key that verifies a product's licences from its one-line text form.
	/// </summary>
	public class LicenseKeyReader
	{
		/// <summary>
		/// Parses a public key written by RSAParametersFormat.FormatPublicKey.
		/// </summary>
		public RSAParameters Read(string key)
		{
			return new RSAParametersFormat().ParsePublicKey(key);
		}
	}
}
