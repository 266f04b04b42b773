using System;
using Veltario.Ssh.Transport.Messages;

namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// The two KEXINIT messages of a key exchange and the algorithms negotiated from them:
	/// for each kind, the first of the client's names that the server also lists.
	/// </summary>
	public class AlgorithmSuite
	{
		/// <summary>
		/// Negotiates the algorithms; throws <see cref="TransportException"/> when a kind has
		/// no name in common.
		/// </summary>
		public AlgorithmSuite(SshMsgKexInit clientMessage, SshMsgKexInit serverMessage)
		{
			this.clientMessage = clientMessage;
			this.serverMessage = serverMessage;
			keyExchange = Choose("key exchange", clientMessage.KexAlgorithms, serverMessage.KexAlgorithms);
			hostKey = Choose("host key", clientMessage.ServerHostKeyAlgorithms, serverMessage.ServerHostKeyAlgorithms);
			clientServerEncryption = Choose("encryption", clientMessage.ClientServerEncryptionAlgorithms, serverMessage.ClientServerEncryptionAlgorithms);
			serverClientEncryption = Choose("encryption", clientMessage.ServerClientEncryptionAlgorithms, serverMessage.ServerClientEncryptionAlgorithms);
			clientServerMac = Choose("MAC", clientMessage.ClientServerMacAlgorithms, serverMessage.ClientServerMacAlgorithms);
			serverClientMac = Choose("MAC", clientMessage.ServerClientMacAlgorithms, serverMessage.ServerClientMacAlgorithms);
			Choose("compression", clientMessage.ClientServerCompressionAlgorithms, serverMessage.ClientServerCompressionAlgorithms);
			Choose("compression", clientMessage.ServerClientCompressionAlgorithms, serverMessage.ServerClientCompressionAlgorithms);
		}

		/// <summary>The client's KEXINIT.</summary>
		public SshMsgKexInit ClientMessage
		{
			get { return clientMessage; }
		}

		/// <summary>The server's KEXINIT.</summary>
		public SshMsgKexInit ServerMessage
		{
			get { return serverMessage; }
		}

		/// <summary>The key exchange method.</summary>
		public string KeyExchangeAlgorithm
		{
			get { return keyExchange; }
		}

		/// <summary>The host key algorithm.</summary>
		public string HostKeyAlgorithm
		{
			get { return hostKey; }
		}

		/// <summary>The cipher from client to server.</summary>
		public string ClientServerEncryptionAlgorithm
		{
			get { return clientServerEncryption; }
		}

		/// <summary>The cipher from server to client.</summary>
		public string ServerClientEncryptionAlgorithm
		{
			get { return serverClientEncryption; }
		}

		/// <summary>The MAC from client to server.</summary>
		public string ClientServerMacAlgorithm
		{
			get { return clientServerMac; }
		}

		/// <summary>The MAC from server to client.</summary>
		public string ServerClientMacAlgorithm
		{
			get { return serverClientMac; }
		}

		private static string Choose(string kind, string[] client, string[] server)
		{
			foreach (string name in client)
				if (Array.IndexOf(server, name) >= 0)
					return name;
			throw new TransportException("no matching " + kind + " algorithm (client: " + string.Join(",", client)
				+ "; server: " + string.Join(",", server) + ")");
		}

		private readonly SshMsgKexInit clientMessage;
		private readonly SshMsgKexInit serverMessage;
		private readonly string keyExchange;
		private readonly string hostKey;
		private readonly string clientServerEncryption;
		private readonly string serverClientEncryption;
		private readonly string clientServerMac;
		private readonly string serverClientMac;
	}
}
