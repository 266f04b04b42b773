using Veltario.Util;

namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// The transport's settings: the logger and the algorithms a client offers, in order of
	/// preference. Compression is always none.
	/// </summary>
	public class TransportConfiguration : Configuration
	{
		/// <summary>Key exchange methods: diffie-hellman-group14-sha1, diffie-hellman-group1-sha1.</summary>
		public string[] KeyExchangeAlgorithms
		{
			get { return keyExchange; }
			set
			{
				Assert.NotNull(value);
				keyExchange = value;
			}
		}

		/// <summary>Host key algorithms: ssh-rsa, ssh-dss.</summary>
		public string[] HostKeyAlgorithms
		{
			get { return hostKey; }
			set
			{
				Assert.NotNull(value);
				hostKey = value;
			}
		}

		/// <summary>Ciphers: aes128-cbc, aes192-cbc, aes256-cbc, 3des-cbc.</summary>
		public string[] EncryptionAlgorithms
		{
			get { return encryption; }
			set
			{
				Assert.NotNull(value);
				encryption = value;
			}
		}

		/// <summary>MACs: hmac-sha1, hmac-sha1-96, hmac-md5, hmac-md5-96.</summary>
		public string[] MacAlgorithms
		{
			get { return mac; }
			set
			{
				Assert.NotNull(value);
				mac = value;
			}
		}

		private volatile string[] keyExchange = { "diffie-hellman-group14-sha1", "diffie-hellman-group1-sha1" };
		private volatile string[] hostKey = { "ssh-rsa", "ssh-dss" };
		private volatile string[] encryption = { "aes128-cbc", "aes192-cbc", "aes256-cbc", "3des-cbc" };
		private volatile string[] mac = { "hmac-sha1", "hmac-sha1-96", "hmac-md5", "hmac-md5-96" };
	}
}
