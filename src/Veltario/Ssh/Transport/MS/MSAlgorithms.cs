using System.Security.Cryptography;

namespace Veltario.Ssh.Transport.MS
{
	/// <summary>
	/// Creates the implementations of the algorithm names a transport negotiates, over the
	/// framework's cryptography.
	/// </summary>
	internal static class MSAlgorithms
	{
		public static IKeyExchange CreateKeyExchange(string name)
		{
			switch (name)
			{
				case "diffie-hellman-group1-sha1":
					return new DHGroup1();
				case "diffie-hellman-group14-sha1":
					return new DHGroup14();
			}
			throw new TransportException("unsupported key exchange algorithm: " + name);
		}

		public static IHostKeyFormat CreateHostKeyFormat(string name)
		{
			switch (name)
			{
				case "ssh-rsa":
					return new SshRsa();
				case "ssh-dss":
					return new SshDss();
			}
			throw new TransportException("unsupported host key algorithm: " + name);
		}

		/// <summary>
		/// Returns the cipher, in CBC mode without padding, with its key size set.
		/// </summary>
		public static SymmetricAlgorithm CreateCipher(string name)
		{
			SymmetricAlgorithm cipher;
			switch (name)
			{
				case "aes128-cbc":
				case "aes192-cbc":
				case "aes256-cbc":
					cipher = Aes.Create();
					cipher.KeySize = int.Parse(name.Substring(3, 3));
					break;
				case "3des-cbc":
					cipher = TripleDES.Create();
					cipher.KeySize = 192;
					break;
				default:
					throw new TransportException("unsupported cipher: " + name);
			}
			cipher.Mode = CipherMode.CBC;
			cipher.Padding = PaddingMode.None;
			return cipher;
		}

		/// <summary>
		/// Returns the HMAC of a MAC name and the length of its code.
		/// </summary>
		public static KeyedHashAlgorithm CreateHmac(string name, out int length)
		{
			switch (name)
			{
				case "hmac-sha1":
					length = 20;
					return new HMACSHA1();
				case "hmac-sha1-96":
					length = 12;
					return new HMACSHA1();
				case "hmac-md5":
					length = 16;
					return new HMACMD5();
				case "hmac-md5-96":
					length = 12;
					return new HMACMD5();
			}
			throw new TransportException("unsupported MAC: " + name);
		}
	}
}
