using System;
using System.Collections;
using System.Threading;
using Veltario.Util;
using Veltario.Ssh.Connection.Messages;

namespace Veltario.Ssh.Connection
{
	/// <summary>
	/// The connection protocol (RFC 4254) over an authenticated transport: a thread reads
	/// the transport and hands each message to its channel, to the pending channel open or global
	/// request, or to the handler registered for the type of a channel the other side opens.
	/// When the transport ends, every channel closes and every pending request gives up.
	/// </summary>
	public abstract class Connection : ConnectionDispatcher, IDisposable
	{
		/// <summary>
		/// A request to open a channel: it sends the open message and waits for the answer,
		/// which the connection hands to it.
		/// </summary>
		public interface ChannelOpenRequest
		{
			/// <summary>Opens the channel with a local number.</summary>
			Channel Run(long localNo, Connection connection);

			/// <summary>Gives up waiting: the connection closed.</summary>
			void Cancel();

			/// <summary>The other side opened the channel.</summary>
			Channel OnConfirmation(SshMsgChannelOpenConfirmation response);

			/// <summary>The other side refused the channel.</summary>
			void OnFailure(SshMsgChannelOpenFailure response);
		}

		/// <summary>
		/// Opens the channels of one type that the other side asks for.
		/// </summary>
		public interface ChannelOpenRequestHandler
		{
			/// <summary>The channel type handled.</summary>
			string ChannelType { get; }

			/// <summary>
			/// Opens the channel and sends the confirmation; throws if it refuses.
			/// </summary>
			Channel OpenChannel(SshMsgChannelOpen request, long localNo, Connection connection);
		}

		/// <summary>
		/// Creates the connection over a transport whose user is authenticated, and registers
		/// the connection messages with it.
		/// </summary>
		protected Connection(Transport.Transport transport, Configuration config)
		{
			Assert.NotNull(transport);
			this.transport = transport;
			logger = config.CreateLogger();
			logger.Prefix = "[SSH CONNECTION]";
			Message.Creator[] creators = {
				SshMsgGlobalRequest.CREATOR, SshMsgRequestSuccess.CREATOR, SshMsgRequestFailure.CREATOR,
				SshMsgChannelOpen.CREATOR, SshMsgChannelOpenConfirmation.CREATOR, SshMsgChannelOpenFailure.CREATOR,
				SshMsgChannelWindowAdjust.CREATOR, SshMsgChannelData.CREATOR, SshMsgChannelExtendedData.CREATOR,
				SshMsgChannelEof.CREATOR, SshMsgChannelClose.CREATOR, SshMsgChannelRequest.CREATOR,
				SshMsgChannelSuccess.CREATOR, SshMsgChannelFailure.CREATOR };
			foreach (Message.Creator creator in creators)
				transport.RegisterMessage(creator);
		}

		/// <summary>Whether the connection is closed.</summary>
		public bool IsClosed
		{
			get { return transport.IsClosed; }
		}

		/// <summary>The connection's logger.</summary>
		internal Logger Logger
		{
			get { return logger; }
		}

		/// <summary>
		/// Opens a channel: the request gets a free local number and runs until the other
		/// side answers.
		/// </summary>
		/// <exception cref="ConnectionException">if the channel is not opened.</exception>
		public Channel RequestChannel(ChannelOpenRequest request)
		{
			Assert.NotNull(request);
			long localNo;
			lock (channels.SyncRoot)
			{
				if (IsClosed)
					throw new ConnectionException("connection is closed");
				localNo = NextLocalNo();
				opens[localNo] = request;
			}
			try
			{
				return request.Run(localNo, this);
			}
			finally
			{
				lock (channels.SyncRoot)
				{
					opens.Remove(localNo);
				}
			}
		}

		/// <summary>Sends a message over the transport.</summary>
		public void SendMessage(Message message)
		{
			transport.SendMessage(message);
		}

		/// <summary>
		/// Sends a global request that wants a reply and waits for it.
		/// </summary>
		/// <returns>the data of the server's success reply.</returns>
		/// <exception cref="ConnectionException">if the server refuses or the connection closes.</exception>
		protected byte[] SendGlobalRequest(string name, byte[] data)
		{
			lock (globalLock)
			{
				globalReply = null;
				globalDone = false;
				SendMessage(new SshMsgGlobalRequest(name, true, data));
				while (!globalDone && !IsClosed)
					Monitor.Wait(globalLock);
				if (globalReply == null)
					throw new ConnectionException("global request refused: " + name);
				return globalReply;
			}
		}

		/// <summary>
		/// Registers the handler of the channels of a type that the other side opens.
		/// </summary>
		protected void AddHandler(ChannelOpenRequestHandler handler)
		{
			Assert.NotNull(handler);
			handlers[handler.ChannelType] = handler;
		}

		/// <summary>The handler registered for a channel type, or null.</summary>
		protected ChannelOpenRequestHandler GetHandler(string channelType)
		{
			return (ChannelOpenRequestHandler)handlers[channelType];
		}

		/// <summary>
		/// Closes the channels and the transport.
		/// </summary>
		public void Dispose()
		{
			foreach (Channel channel in Channels())
				channel.Dispose();
			transport.Dispose();
			Closed();
		}

		/// <summary>Hands a channel message to its channel.</summary>
		public void OnSshMsgChannel(SshMsgChannel message)
		{
			Channel channel = (Channel)channels[message.RecipientChannel];
			if (channel != null)
				message.Accept(channel);
		}

		/// <summary>Opens a channel the other side asks for, or refuses it.</summary>
		public void OnSshMsgChannelOpen(SshMsgChannelOpen message)
		{
			ChannelOpenRequestHandler handler = GetHandler(message.ChannelType);
			OpenFailureCodes code = OpenFailureCodes.UNKNOWN_CHANNEL_TYPE;
			if (handler != null)
			{
				long localNo;
				lock (channels.SyncRoot)
				{
					localNo = NextLocalNo();
				}
				try
				{
					channels[localNo] = handler.OpenChannel(message, localNo, this);
					return;
				}
				catch (ConnectionException e)
				{
					logger.Info("channel open refused: " + e.Message);
					code = OpenFailureCodes.ADMINISTRATIVELY_PROHIBITED;
				}
			}
			SendMessage(new SshMsgChannelOpenFailure(message.SenderChannel, code, "refused", ""));
		}

		/// <summary>The channel this side asked for is open.</summary>
		public void OnSshMsgChannelOpenConfirmation(SshMsgChannelOpenConfirmation message)
		{
			ChannelOpenRequest request = (ChannelOpenRequest)opens[message.RecipientChannel];
			if (request != null)
				channels[message.RecipientChannel] = request.OnConfirmation(message);
		}

		/// <summary>The channel this side asked for is refused.</summary>
		public void OnSshMsgChannelOpenFailure(SshMsgChannelOpenFailure message)
		{
			ChannelOpenRequest request = (ChannelOpenRequest)opens[message.RecipientChannel];
			if (request != null)
				request.OnFailure(message);
		}

		/// <summary>Global requests from the other side are refused if they want a reply.</summary>
		public void OnSshMsgGlobalRequest(SshMsgGlobalRequest message)
		{
			if (message.WantReply)
				SendMessage(new SshMsgRequestFailure());
		}

		/// <summary>The pending global request was refused.</summary>
		public void OnSshMsgRequestFailure(SshMsgRequestFailure message)
		{
			GlobalReply(null);
		}

		/// <summary>The pending global request was accepted.</summary>
		public void OnSshMsgRequestSuccess(SshMsgRequestSuccess message)
		{
			GlobalReply(message.Data);
		}

		/// <summary>
		/// Starts the thread that reads the transport until it ends.
		/// </summary>
		protected void Start()
		{
			Thread thread = new Thread(new ThreadStart(Run));
			thread.Name = "SSH connection";
			thread.IsBackground = true;
			thread.Start();
		}

		internal void RemoveChannel(Channel channel)
		{
			channels.Remove(channel.LocalNo);
		}

		private void Run()
		{
			try
			{
				while (true)
				{
					Message message = transport.ReceiveMessage();
					if (message is ConnectionDispatchable)
						((ConnectionDispatchable)message).Accept(this);
					else
						logger.Info("unexpected message: " + message);
				}
			}
			catch (Exception e)
			{
				logger.Info("connection ended: " + e.Message);
			}
			finally
			{
				// Whatever ended the reading, the transport is closed before the channels see it.
				transport.Dispose();
				Closed();
			}
		}

		/// <summary>
		/// The transport ended: channels close, pending requests give up.
		/// </summary>
		private void Closed()
		{
			foreach (Channel channel in Channels())
				channel.Closed();
			ChannelOpenRequest[] pending;
			lock (channels.SyncRoot)
			{
				pending = new ChannelOpenRequest[opens.Count];
				opens.Values.CopyTo(pending, 0);
			}
			foreach (ChannelOpenRequest request in pending)
				request.Cancel();
			GlobalReply(null);
		}

		private void GlobalReply(byte[] data)
		{
			lock (globalLock)
			{
				globalReply = data;
				globalDone = true;
				Monitor.PulseAll(globalLock);
			}
		}

		private Channel[] Channels()
		{
			lock (channels.SyncRoot)
			{
				Channel[] all = new Channel[channels.Count];
				channels.Values.CopyTo(all, 0);
				return all;
			}
		}

		private long NextLocalNo()
		{
			while (channels.ContainsKey(nextLocalNo) || opens.ContainsKey(nextLocalNo))
				nextLocalNo++;
			return nextLocalNo++;
		}

		/// <summary>The transport the connection runs over.</summary>
		protected readonly Transport.Transport transport;

		private readonly Logger logger;
		private readonly Hashtable channels = Hashtable.Synchronized(new Hashtable());
		private readonly Hashtable opens = Hashtable.Synchronized(new Hashtable());
		private readonly Hashtable handlers = Hashtable.Synchronized(new Hashtable());
		private readonly object globalLock = new object();
		private byte[] globalReply;
		private bool globalDone;
		private long nextLocalNo;
	}
}
