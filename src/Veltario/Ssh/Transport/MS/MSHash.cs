using System.Security.Cryptography;
using Veltario.Util;

namespace Veltario.Ssh.Transport.MS
{
	/// <summary>
	/// A key exchange hash over a framework hash algorithm.
	/// </summary>
	internal sealed class MSHash : IHash
	{
		public MSHash(HashAlgorithm algorithm)
		{
			Assert.NotNull(algorithm);
			this.algorithm = algorithm;
		}

		public byte[] Compute(byte[] data)
		{
			lock (algorithm)
			{
				return algorithm.ComputeHash(data);
			}
		}

		private readonly HashAlgorithm algorithm;
	}

	/// <summary>
	/// An HMAC over a framework keyed hash, its code cut to a length (the -96 variants).
	/// </summary>
	internal sealed class MSMac : IMac
	{
		public MSMac(KeyedHashAlgorithm algorithm, int length)
		{
			Assert.NotNull(algorithm);
			this.algorithm = algorithm;
			this.length = length;
		}

		public int Length
		{
			get { return length; }
		}

		public byte[] Compute(byte[] data)
		{
			byte[] code = algorithm.ComputeHash(data);
			if (code.Length == length)
				return code;
			byte[] cut = new byte[length];
			System.Array.Copy(code, cut, length);
			return cut;
		}

		private readonly KeyedHashAlgorithm algorithm;
		private readonly int length;
	}
}
