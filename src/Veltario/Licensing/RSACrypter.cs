/*
 * Signs and verifies byte arrays with RSA over SHA-1, using key parameters supplied by the caller.
 */
using System.Security.Cryptography;

namespace Veltario.Licensing
{
	/// <summary>
	/// <p>RSA cryptography.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	public class RSACrypter : ICrypter
	{
		/// <summary>Crypter instance. </summary>
		private readonly RSACryptoServiceProvider crypter = null;

		/// <summary>Hash instance. </summary>
		private readonly HashAlgorithm HASH = new
		SHA1CryptoServiceProvider();
		
		/// <summary>Creates a new instance of an RSACrypter with the specified
		/// parameters.</summary>
		public RSACrypter(RSAParameters parameters)
		{
			// UseMachineKeyStore is static, so this switches every later RSACryptoServiceProvider
			// in the process to the machine key store.
			RSACryptoServiceProvider.UseMachineKeyStore = true;
			crypter = new RSACryptoServiceProvider();
			// Importing public-only parameters still allows Verify, but Sign then fails with a
			// CryptographicException.
			crypter.ImportParameters( parameters );
		}
			
		/// <summary>Signs the specified data.</summary>
		public byte[] Sign(byte[] data)
		{
			Veltario.Util.Assert.NotNull(data);
			// The single HASH instance is shared by Sign and Verify.
			return crypter.SignData(data, HASH);
		}

		/// <summary>Veryfies if the signature is valid from the specified
		/// data.</summary>
		public bool Verify(byte[] data, byte[] signature)
		{
			Veltario.Util.Assert.NotNull(data);
			Veltario.Util.Assert.NotNull(signature);
			return crypter.VerifyData(data, HASH, signature);
		}
	}
}
