using System;
using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// Derives the initial IVs, the encryption keys and the MAC keys from the shared secret
	/// and the exchange hash of a key exchange (RFC 4253 section 7.2).
	/// </summary>
	public class KeyCreator
	{
		/// <summary>
		/// Creates the key creator of a finished key exchange.
		/// </summary>
		/// <param name="k">the shared secret.</param>
		/// <param name="exchangeHash">the exchange hash H.</param>
		/// <param name="hash">the key exchange method's hash function.</param>
		public KeyCreator(BigInteger k, byte[] exchangeHash, IHash hash)
		{
			Assert.NotNull(k);
			Assert.NotNull(exchangeHash);
			Assert.NotNull(hash);
			this.k = k;
			this.exchangeHash = exchangeHash;
			this.hash = hash;
		}

		/// <summary>
		/// The exchange hash H; the first one of a connection is its session id.
		/// </summary>
		public byte[] ExchangeHash
		{
			get { return exchangeHash; }
		}

		/// <summary>
		/// Derives a key: HASH(K || H || letter || session_id), extended by
		/// HASH(K || H || key so far) until it is long enough.
		/// </summary>
		/// <param name="sessionId">the connection's session id.</param>
		/// <param name="letter">'A' to 'F': which IV or key.</param>
		/// <param name="length">the length in bytes.</param>
		public byte[] CreateKey(byte[] sessionId, char letter, int length)
		{
			SshMemoryWriter first = Prefix();
			first.WriteByte((byte)letter);
			first.Write(sessionId);
			byte[] key = hash.Compute(first.ToArray());
			while (key.Length < length)
			{
				SshMemoryWriter more = Prefix();
				more.Write(key);
				byte[] next = hash.Compute(more.ToArray());
				byte[] longer = new byte[key.Length + next.Length];
				key.CopyTo(longer, 0);
				next.CopyTo(longer, key.Length);
				key = longer;
			}
			byte[] result = new byte[length];
			Array.Copy(key, result, length);
			return result;
		}

		private SshMemoryWriter Prefix()
		{
			SshMemoryWriter writer = new SshMemoryWriter();
			writer.WriteMpint(k);
			writer.Write(exchangeHash);
			return writer;
		}

		private readonly BigInteger k;
		private readonly byte[] exchangeHash;
		private readonly IHash hash;
	}
}
