using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Veltario.Util;
using Veltario.Ssh.Transport.Messages;
using Veltario.Ssh.Transport.MS;

namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// The client side of the transport: it connects, exchanges versions and keys (again
	/// whenever the server asks) and requests services.
	/// </summary>
	public class TransportClient : Transport
	{
		/// <summary>
		/// Connects to the server and runs the first key exchange.
		/// </summary>
		/// <param name="parameters">the server's host, port and connect timeout.</param>
		/// <param name="config">the logger and the algorithms offered.</param>
		/// <exception cref="TransportException">if the versions or keys cannot be agreed.</exception>
		public TransportClient(ConnectionParameters parameters, TransportConfiguration config) : base(config)
		{
			Assert.NotNull(parameters);
			client = parameters.CreateTcpClient();
			try
			{
				NetworkStream stream = client.GetStream();
				ExchangeVersions(stream);
				Open(stream);
				KeyExchange(null);
			}
			catch (Exception)
			{
				Close();
				client.Close();
				throw;
			}
		}

		/// <summary>
		/// Requests a service (such as ssh-userauth) and waits until the server accepts it.
		/// </summary>
		/// <exception cref="TransportException">if the server does not accept it.</exception>
		public void RequestService(string name)
		{
			Assert.NotNull(name);
			SendMessage(new SshMsgServiceRequest(name));
			Message reply = ReceiveMessage();
			if (!(reply is SshMsgServiceAccept) || ((SshMsgServiceAccept)reply).ServiceName != name)
				throw new TransportException("service not accepted: " + name + ", reply: " + reply);
			logger.Info("service accepted: " + name);
		}

		/// <summary>
		/// Runs the key exchange the server asked for.
		/// </summary>
		protected override void OnKeyExchangeRequest(SshMsgKexInit serverMessage)
		{
			KeyExchange(serverMessage);
		}

		private void ExchangeVersions(Stream stream)
		{
			clientVersion = VERSION;
			byte[] line = Encoding.ASCII.GetBytes(clientVersion + "\r\n");
			stream.Write(line, 0, line.Length);
			// The server may send other lines before its version line.
			do
			{
				StringBuilder text = new StringBuilder();
				for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
				{
					if (b < 0 || text.Length > 255)
						throw new TransportException("no version line from the server");
					if (b != '\r')
						text.Append((char)b);
				}
				serverVersion = text.ToString();
			}
			while (!serverVersion.StartsWith("SSH-"));
			if (!serverVersion.StartsWith("SSH-2.0-") && !serverVersion.StartsWith("SSH-1.99-"))
				throw new TransportException("unsupported protocol version: " + serverVersion);
			logger.Info("server version: " + serverVersion);
		}

		private void KeyExchange(SshMsgKexInit serverMessage)
		{
			BeginKeyExchange();
			SshMsgKexInit clientMessage = new SshMsgKexInit();
			clientMessage.KexAlgorithms = config.KeyExchangeAlgorithms;
			clientMessage.ServerHostKeyAlgorithms = config.HostKeyAlgorithms;
			clientMessage.ClientServerEncryptionAlgorithms = config.EncryptionAlgorithms;
			clientMessage.ServerClientEncryptionAlgorithms = config.EncryptionAlgorithms;
			clientMessage.ClientServerMacAlgorithms = config.MacAlgorithms;
			clientMessage.ServerClientMacAlgorithms = config.MacAlgorithms;
			clientMessage.ClientServerCompressionAlgorithms = NO_COMPRESSION;
			clientMessage.ServerClientCompressionAlgorithms = NO_COMPRESSION;
			SendMessage(clientMessage);
			if (serverMessage == null)
			{
				Message reply = ReceiveMessage();
				if (!(reply is SshMsgKexInit))
					throw new TransportException("unexpected server message: " + reply);
				serverMessage = (SshMsgKexInit)reply;
			}
			KeyCreator keys;
			try
			{
				suite = new AlgorithmSuite(clientMessage, serverMessage);
				logger.Info("key exchange: " + suite.KeyExchangeAlgorithm + ", " + suite.HostKeyAlgorithm + ", "
					+ suite.ClientServerEncryptionAlgorithm + ", " + suite.ClientServerMacAlgorithm);
				IHostKeyFormat format = MSAlgorithms.CreateHostKeyFormat(suite.HostKeyAlgorithm);
				keys = MSAlgorithms.CreateKeyExchange(suite.KeyExchangeAlgorithm).RunClient(this, true, format);
			}
			catch (TransportException e)
			{
				Disconnect(DisconnectReasons.KEY_EXCHANGE_FAILED, e.Message);
				throw;
			}
			SendNewKeys(keys, 'A', 'C', 'E', suite.ClientServerEncryptionAlgorithm, suite.ClientServerMacAlgorithm);
			Message newKeys = ReceiveMessage();
			if (!(newKeys is SshMsgNewKeys))
				throw new TransportException("unexpected server message: " + newKeys);
			ReceiveNewKeys(keys, 'B', 'D', 'F', suite.ServerClientEncryptionAlgorithm, suite.ServerClientMacAlgorithm);
		}

		private const string VERSION = "SSH-2.0-Veltario_2.1";
		private static readonly string[] NO_COMPRESSION = { "none" };
		private readonly TcpClient client;
	}
}
