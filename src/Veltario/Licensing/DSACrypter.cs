using System.Security.Cryptography;

namespace Veltario.Licensing
{
	/// <summary>
	/// <p>DSA cryptography: signs with the private key, verifies with the public one.</p>
	/// </summary>
	public class DSACrypter : DsaSigner
	{
		/// <summary>Creates a new instance of a DSACrypter with the specified
		/// parameters.</summary>
		public DSACrypter(DSAParameters parameters) : base(parameters)
		{
		}
	}
}
