/*
 * Internal enums naming CryptoAPI provider types, primary and alternate methods, and algorithm
 * identifiers, plus a key blob header.
 */
using System;

namespace Org.Mentalis.Security.Cryptography
{
	internal enum CryptoProvider{
		RsaAes = 24,
		RsaFull = 1
	}
	internal enum CryptoMethod
	{
		Alternate = 1,
		Primary = 0
	}
	internal enum CryptoAlgorithm
	{
		/// <summary>
		/// These values are CryptoAPI ALG_ID codes.
		/// </summary>
		Aes128 = 0x660E,
		Aes256 = 0x6610,
		Aes192 = 0x660F,
		Rc4 = 0x6801
	}
	internal struct PUBLICKEYSTRUC 
	{
		public byte BlobType;    
		public byte BlobVersion;    
		public short Reserved;           
		public System.IntPtr AlgorithmId; 
	}
}
