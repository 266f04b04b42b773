using System;

namespace Org.Mentalis.Security.Ssl
{
	/// <summary>
	/// Specifies the cipher suites that may be used.
	/// </summary>
	[Flags]
	public enum SslAlgorithms : int
	{
		/// <summary>
		/// No cipher suite.
		/// </summary>
		NONE = 0,
		/// <summary>
		/// RSA key exchange, 40 bit RC4, MD5.
		/// </summary>
		RSA_RC4_40_MD5 = 1,
		/// <summary>
		/// RSA key exchange, 128 bit RC4, MD5.
		/// </summary>
		RSA_RC4_128_MD5 = 2,
		/// <summary>
		/// RSA key exchange, 128 bit RC4, SHA1.
		/// </summary>
		RSA_RC4_128_SHA = 4,
		/// <summary>
		/// RSA key exchange, 40 bit RC2, MD5.
		/// </summary>
		RSA_RC2_40_MD5 = 8,
		/// <summary>
		/// RSA key exchange, 56 bit DES, SHA1.
		/// </summary>
		RSA_DES_56_SHA = 16,
		/// <summary>
		/// RSA key exchange, 168 bit 3DES, SHA1.
		/// </summary>
		RSA_3DES_168_SHA = 32,
		/// <summary>
		/// RSA key exchange, 40 bit DES, SHA1.
		/// </summary>
		RSA_DES_40_SHA = 64,
		/// <summary>
		/// RSA key exchange, 128 bit AES, SHA1.
		/// </summary>
		RSA_AES_128_SHA = 128,
		/// <summary>
		/// RSA key exchange, 256 bit AES, SHA1.
		/// </summary>
		RSA_AES_256_SHA = 256,
		/// <summary>
		/// The secure cipher suites.
		/// </summary>
		SECURE_CIPHERS = 1048998,
		/// <summary>
		/// No compression.
		/// </summary>
		NULL_COMPRESSION = 1048576,
		/// <summary>
		/// All cipher suites.
		/// </summary>
		ALL = 2147483647
	}
}
