using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Veltario.Util;
using Veltario.Ssh.Util;
using Veltario.Ssh.Transport.Messages;
using Veltario.Ssh.Transport.MS;

namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// The SSH transport protocol (RFC 4253) over a stream: binary packets with sequence
	/// numbers, encryption and MACs, the registry that decodes received payloads into messages,
	/// the transport messages that may come at any time, and the switch to new keys. Any thread
	/// may send; one thread at a time receives. While a key exchange runs, messages of the
	/// services (type 50 and up) wait until the new keys are in use.
	/// </summary>
	public abstract class Transport : ITransportDispatcher, IDisposable
	{
		/// <summary>
		/// Creates a transport; <see cref="Open"/> then gives it its stream.
		/// </summary>
		protected Transport(TransportConfiguration config)
		{
			Assert.NotNull(config);
			this.config = config;
			logger = config.CreateLogger();
			logger.Prefix = "[SSH TRANSPORT]";
			RegisterMessage(SshMsgDisconnect.CREATOR);
			RegisterMessage(SshMsgIgnore.CREATOR);
			RegisterMessage(SshMsgUnimplemented.CREATOR);
			RegisterMessage(SshMsgDebug.CREATOR);
			RegisterMessage(SshMsgServiceAccept.CREATOR);
			RegisterMessage(SshMsgKexInit.CREATOR);
			RegisterMessage(SshMsgNewKeys.CREATOR);
		}

		/// <summary>The session id: the exchange hash of the first key exchange.</summary>
		public byte[] SessionId
		{
			get { return sessionId; }
		}

		/// <summary>The KEXINIT messages and algorithms of the latest key exchange.</summary>
		public AlgorithmSuite CurrentSuite
		{
			get { return suite; }
		}

		/// <summary>The client's version line, without CR LF.</summary>
		public string ClientVersion
		{
			get { return clientVersion; }
		}

		/// <summary>The server's version line, without CR LF.</summary>
		public string ServerVersion
		{
			get { return serverVersion; }
		}

		/// <summary>Whether the transport is closed.</summary>
		public bool IsClosed
		{
			get { return closed; }
		}

		/// <summary>
		/// Sends a message. A service message waits while a key exchange runs.
		/// </summary>
		public void SendMessage(Message message)
		{
			Assert.NotNull(message);
			byte[] payload = message.ToArray();
			lock (sendLock)
			{
				while (kexRunning && message.Type >= FIRST_SERVICE_MESSAGE && !closed)
					Monitor.Wait(sendLock);
				WritePacket(payload);
			}
			logger.Fine("sent: " + message);
		}

		/// <summary>
		/// Receives the next message for the caller. IGNORE, DEBUG and UNIMPLEMENTED are handled
		/// here, DISCONNECT closes the transport and throws, and a KEXINIT from the server runs a
		/// new key exchange first. A type without a registered creator comes as SshMsgUnknown.
		/// </summary>
		public Message ReceiveMessage()
		{
			while (true)
			{
				byte[] payload = ReadPacket();
				Message.Creator creator = (Message.Creator)creators[payload[0]];
				Message message = (creator != null ? creator : SshMsgUnknown.CREATOR).Restore(payload);
				logger.Fine("received: " + message);
				if (message is ITransportDispatchable)
					((ITransportDispatchable)message).Accept(this);
				else if (message is SshMsgKexInit && !kexRunning)
					OnKeyExchangeRequest((SshMsgKexInit)message);
				else if (!(message is SshMsgUnimplemented))
					return message;
			}
		}

		/// <summary>
		/// Registers the creator of a message type, replacing the one registered before.
		/// </summary>
		public void RegisterMessage(Message.Creator creator)
		{
			Assert.NotNull(creator);
			creators[creator.Type] = creator;
		}

		/// <summary>Unregisters the creator of a message type.</summary>
		public void UnregisterMessage(byte type)
		{
			creators.Remove(type);
		}

		/// <summary>Whether a creator is registered for the type.</summary>
		public bool KnowsMessage(byte type)
		{
			return creators.ContainsKey(type);
		}

		/// <summary>Debug messages are logged.</summary>
		public void OnSshMsgDebug(SshMsgDebug message)
		{
			logger.Info("server debug message: " + message.Message);
		}

		/// <summary>The server closed the connection: the transport closes and throws.</summary>
		public void OnSshMsgDisconnect(SshMsgDisconnect message)
		{
			Close();
			throw new TransportException("disconnected by the server: " + message.Description);
		}

		/// <summary>Ignored.</summary>
		public void OnSshMsgIgnore(SshMsgIgnore message)
		{
		}

		/// <summary>
		/// Sends SSH_MSG_DISCONNECT (by application) and closes the transport.
		/// </summary>
		public void Dispose()
		{
			Disconnect(DisconnectReasons.BY_APPLICATION, "disconnected by the application");
			logger.Dispose();
		}

		/// <summary>
		/// Sends SSH_MSG_DISCONNECT, if the stream still takes it, and closes the transport.
		/// </summary>
		protected void Disconnect(DisconnectReasons reason, string description)
		{
			if (closed)
				return;
			try
			{
				lock (sendLock)
				{
					WritePacket(new SshMsgDisconnect(reason, description, "").ToArray());
				}
			}
			catch (Exception)
			{
			}
			Close();
		}

		/// <summary>
		/// Runs a key exchange that the server started with its KEXINIT.
		/// </summary>
		protected abstract void OnKeyExchangeRequest(SshMsgKexInit serverMessage);

		/// <summary>
		/// Gives the transport its stream, after the version exchange.
		/// </summary>
		protected void Open(Stream stream)
		{
			this.stream = stream;
			reader = new SshReader(new BufferedStream(stream), true);
		}

		/// <summary>
		/// Marks the start of a key exchange: service messages wait from now on.
		/// </summary>
		protected void BeginKeyExchange()
		{
			lock (sendLock)
			{
				kexRunning = true;
			}
		}

		/// <summary>
		/// Sends NEWKEYS and takes the new keys for sending; waiting service messages go on.
		/// </summary>
		protected void SendNewKeys(KeyCreator keys, char iv, char key, char mac, string cipherName, string macName)
		{
			if (sessionId == null)
				sessionId = keys.ExchangeHash;
			lock (sendLock)
			{
				WritePacket(new SshMsgNewKeys().ToArray());
				encryptor = CreateTransform(keys, iv, key, cipherName, true, out sendBlock);
				sendMac = CreateMac(keys, mac, macName);
				kexRunning = false;
				Monitor.PulseAll(sendLock);
			}
			logger.Fine("new keys in use for sending: " + cipherName + ", " + macName);
		}

		/// <summary>
		/// Takes the new keys for receiving, after the server's NEWKEYS.
		/// </summary>
		protected void ReceiveNewKeys(KeyCreator keys, char iv, char key, char mac, string cipherName, string macName)
		{
			decryptor = CreateTransform(keys, iv, key, cipherName, false, out receiveBlock);
			receiveMac = CreateMac(keys, mac, macName);
			logger.Fine("new keys in use for receiving: " + cipherName + ", " + macName);
		}

		/// <summary>
		/// Closes the stream; senders waiting for a key exchange give up.
		/// </summary>
		protected void Close()
		{
			lock (sendLock)
			{
				closed = true;
				Monitor.PulseAll(sendLock);
			}
			if (stream != null)
				stream.Close();
		}

		private ICryptoTransform CreateTransform(KeyCreator keys, char iv, char key, string name, bool encrypt, out int block)
		{
			SymmetricAlgorithm cipher = MSAlgorithms.CreateCipher(name);
			block = cipher.BlockSize / 8;
			cipher.IV = keys.CreateKey(sessionId, iv, block);
			cipher.Key = keys.CreateKey(sessionId, key, cipher.KeySize / 8);
			return encrypt ? cipher.CreateEncryptor() : cipher.CreateDecryptor();
		}

		private IMac CreateMac(KeyCreator keys, char letter, string name)
		{
			int length;
			KeyedHashAlgorithm hmac = MSAlgorithms.CreateHmac(name, out length);
			hmac.Key = keys.CreateKey(sessionId, letter, hmac.HashSize / 8);
			return new MSMac(hmac, length);
		}

		private void WritePacket(byte[] payload)
		{
			if (closed)
				throw new TransportException("the transport is closed");
			int padding = sendBlock - (Packet.PACKET_LEN_SIZE + Packet.PADDING_LEN_SIZE + payload.Length) % sendBlock;
			if (padding < 4)
				padding += sendBlock;
			byte[] pad = new byte[padding];
			random.GetBytes(pad);
			Packet packet = new Packet(sendSequence.Value, payload, pad);
			byte[] data = packet.ToArray();
			byte[] mac = sendMac != null ? packet.ComputeMac(sendMac) : new byte[0];
			if (encryptor != null)
				data = Transform(encryptor, data);
			byte[] wire = new byte[data.Length + mac.Length];
			data.CopyTo(wire, 0);
			mac.CopyTo(wire, data.Length);
			try
			{
				stream.Write(wire, 0, wire.Length);
			}
			catch (Exception e)
			{
				Close();
				throw new TransportException("connection lost: " + e.Message, e);
			}
		}

		private byte[] ReadPacket()
		{
			try
			{
				int first = decryptor != null ? receiveBlock : Packet.PACKET_LEN_SIZE;
				byte[] head = new byte[first];
				reader.ReadFully(head);
				if (decryptor != null)
					head = Transform(decryptor, head);
				long length = new SshMemoryReader(head).ReadUint32();
				long rest = length + Packet.PACKET_LEN_SIZE - first;
				if (length > MAX_PACKET || rest < 0 || (decryptor != null && rest % receiveBlock != 0))
					throw new TransportException("bad packet length: " + length);
				byte[] tail = new byte[rest];
				reader.ReadFully(tail);
				if (decryptor != null)
					tail = Transform(decryptor, tail);
				byte[] data = new byte[head.Length + tail.Length];
				head.CopyTo(data, 0);
				tail.CopyTo(data, head.Length);
				Packet packet = new Packet(receiveSequence.Value, new SshMemoryReader(data));
				if (receiveMac != null)
				{
					byte[] mac = new byte[receiveMac.Length];
					reader.ReadFully(mac);
					byte[] expected = packet.ComputeMac(receiveMac);
					for (int i = 0; i < mac.Length; i++)
						if (mac[i] != expected[i])
						{
							Disconnect(DisconnectReasons.MAC_ERROR, "MAC error");
							throw new TransportException("MAC error");
						}
				}
				if (packet.Payload.Length == 0)
					throw new TransportException("empty packet");
				return packet.Payload;
			}
			catch (IOException e)
			{
				Close();
				throw new TransportException("connection lost: " + e.Message, e);
			}
			catch (ObjectDisposedException e)
			{
				Close();
				throw new TransportException("connection lost: " + e.Message, e);
			}
		}

		private static byte[] Transform(ICryptoTransform transform, byte[] data)
		{
			byte[] result = new byte[data.Length];
			transform.TransformBlock(data, 0, data.Length, result, 0);
			return result;
		}

		/// <summary>The first message number of the services (user authentication and up).</summary>
		private const int FIRST_SERVICE_MESSAGE = 50;

		/// <summary>The largest packet taken (RFC 4253 asks for at least 35000 bytes).</summary>
		private const long MAX_PACKET = 256 * 1024;

		/// <summary>The transport's settings.</summary>
		protected readonly TransportConfiguration config;

		/// <summary>The transport's logger.</summary>
		protected readonly Logger logger;

		/// <summary>The client's version line.</summary>
		protected string clientVersion;

		/// <summary>The server's version line.</summary>
		protected string serverVersion;

		/// <summary>The algorithms of the latest key exchange.</summary>
		protected AlgorithmSuite suite;

		private readonly Hashtable creators = Hashtable.Synchronized(new Hashtable());
		private readonly object sendLock = new object();
		private readonly SshSequence sendSequence = new SshSequence();
		private readonly SshSequence receiveSequence = new SshSequence();
		private readonly RandomNumberGenerator random = new RNGCryptoServiceProvider();
		private Stream stream;
		private SshReader reader;
		private byte[] sessionId;
		private volatile bool kexRunning;
		private volatile bool closed;
		private ICryptoTransform encryptor;
		private ICryptoTransform decryptor;
		private IMac sendMac;
		private IMac receiveMac;
		private int sendBlock = 8;
		private int receiveBlock = 8;
	}
}
