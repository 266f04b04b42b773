using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Veltario.Util;
using Veltario.Ssh.Connection.Messages;

namespace Veltario.Ssh.Connection
{
	/// <summary>
	/// One channel of a connection (RFC 4254): a stream in each direction with window flow
	/// control, channel requests answered in order, end of data and close. Extended data (such as
	/// stderr) is consumed and logged only, so the stream carries the main data alone.
	/// </summary>
	public abstract class Channel : ChannelDispatcher, IDisposable
	{
		/// <summary>
		/// The numbers, windows and packet sizes of both ends of a channel.
		/// </summary>
		public class Parameters
		{
			/// <summary>
			/// The parameters of a channel this side opened.
			/// </summary>
			/// <param name="sent">the open request sent.</param>
			/// <param name="received">the server's confirmation.</param>
			public static Parameters CreateClientParameters(SshMsgChannelOpen sent, SshMsgChannelOpenConfirmation received)
			{
				return new Parameters(sent.SenderChannel, sent.InitialWindowSize, received.SenderChannel,
					received.InitialWindowSize, received.MaxPacketSize);
			}

			/// <summary>
			/// The parameters of a channel the other side opened.
			/// </summary>
			/// <param name="received">the open request received.</param>
			/// <param name="sent">the confirmation sent.</param>
			public static Parameters CreateServerParameters(SshMsgChannelOpen received, SshMsgChannelOpenConfirmation sent)
			{
				return new Parameters(sent.SenderChannel, sent.InitialWindowSize, received.SenderChannel,
					received.InitialWindowSize, received.MaxPacketSize);
			}

			private Parameters(long localNo, long localWindow, long remoteNo, long remoteWindow, long remotePacket)
			{
				LocalNo = localNo;
				LocalWindow = localWindow;
				RemoteNo = remoteNo;
				RemoteWindow = remoteWindow;
				RemotePacket = remotePacket;
			}

			/// <summary>This side's channel number.</summary>
			public readonly long LocalNo;
			/// <summary>The window this side grants.</summary>
			public readonly long LocalWindow;
			/// <summary>The other side's channel number.</summary>
			public readonly long RemoteNo;
			/// <summary>The window the other side grants.</summary>
			public readonly long RemoteWindow;
			/// <summary>The largest data packet the other side takes.</summary>
			public readonly long RemotePacket;
		}

		/// <summary>
		/// A channel request: it sends itself and, if it wants a reply, waits for it.
		/// </summary>
		public interface Request
		{
			/// <summary>Sends the request on the channel.</summary>
			void Run(Channel channel);

			/// <summary>Gives up waiting: the channel or its connection closed.</summary>
			void Cancel();

			/// <summary>The server accepted the request.</summary>
			void OnSuccess(SshMsgChannelSuccess response);

			/// <summary>The server refused the request.</summary>
			void OnFailure(SshMsgChannelFailure response);
		}

		/// <summary>
		/// Creates a channel of a connection.
		/// </summary>
		protected Channel(Parameters parameters, Connection connection)
		{
			Assert.NotNull(parameters);
			Assert.NotNull(connection);
			this.parameters = parameters;
			this.connection = connection;
			remoteWindow = parameters.RemoteWindow;
			stream = new ChannelStream(this);
		}

		/// <summary>This side's channel number.</summary>
		public long LocalNo
		{
			get { return parameters.LocalNo; }
		}

		/// <summary>The other side's channel number.</summary>
		public long RemoteNo
		{
			get { return parameters.RemoteNo; }
		}

		/// <summary>Whether the channel is closed.</summary>
		public bool IsClosed
		{
			get { return closed; }
		}

		/// <summary>Sends a message over the channel's connection.</summary>
		public void SendMessage(Message message)
		{
			connection.SendMessage(message);
		}

		/// <summary>
		/// The channel's data as a stream: reading returns 0 at the end of the data; closing
		/// the stream sends SSH_MSG_CHANNEL_EOF.
		/// </summary>
		public Stream GetStream()
		{
			return stream;
		}

		/// <summary>
		/// Closes the channel: SSH_MSG_CHANNEL_CLOSE is sent and reading ends.
		/// </summary>
		public void Dispose()
		{
			lock (input)
			{
				if (closeSent)
					return;
				closeSent = true;
			}
			try
			{
				SendMessage(new SshMsgChannelClose(RemoteNo));
			}
			catch (Exception)
			{
			}
			Closed();
		}

		/// <summary>
		/// Sends a request and, if it wants a reply, waits for it; one request at a time.
		/// </summary>
		protected void SendRequest(Request request)
		{
			Assert.NotNull(request);
			lock (requestLock)
			{
				if (closed)
					throw new ConnectionException("channel is closed");
				pending = request;
				try
				{
					request.Run(this);
				}
				finally
				{
					pending = null;
				}
			}
		}

		/// <summary>Replies to a close, which ends the channel.</summary>
		public void OnSshMsgChannelClose(SshMsgChannelClose message)
		{
			Dispose();
			Closed();
			connection.RemoveChannel(this);
		}

		/// <summary>Queues data for reading.</summary>
		public void OnSshMsgChannelData(SshMsgChannelData message)
		{
			lock (input)
			{
				input.Enqueue(message.Data);
				Monitor.PulseAll(input);
			}
		}

		/// <summary>The other side sends no more data.</summary>
		public void OnSshMsgChannelEof(SshMsgChannelEof message)
		{
			lock (input)
			{
				eof = true;
				Monitor.PulseAll(input);
			}
		}

		/// <summary>Logs the extended data and gives its window back.</summary>
		public void OnSshMsgChannelExtendedData(SshMsgChannelExtendedData message)
		{
			connection.Logger.Info("channel " + LocalNo + " extended data: "
				+ System.Text.Encoding.UTF8.GetString(message.Data));
			Consumed(message.Data.Length);
		}

		/// <summary>The pending request was refused.</summary>
		public void OnSshMsgChannelFailure(SshMsgChannelFailure message)
		{
			Request request = pending;
			if (request != null)
				request.OnFailure(message);
		}

		/// <summary>
		/// Requests from the other side (such as exit-status) are refused if they want a reply.
		/// </summary>
		public void OnSshMsgChannelRequest(SshMsgChannelRequest message)
		{
			connection.Logger.Info("channel " + LocalNo + " request: " + message.RequestType);
			if (message.WantReply)
				SendMessage(new SshMsgChannelFailure(RemoteNo));
		}

		/// <summary>The pending request was accepted.</summary>
		public void OnSshMsgChannelSuccess(SshMsgChannelSuccess message)
		{
			Request request = pending;
			if (request != null)
				request.OnSuccess(message);
		}

		/// <summary>The other side grants more window.</summary>
		public void OnSshMsgChannelWindowAdjust(SshMsgChannelWindowAdjust message)
		{
			lock (windowLock)
			{
				remoteWindow += message.BytesToAdd;
				Monitor.PulseAll(windowLock);
			}
		}

		/// <summary>
		/// Ends reading and writing, and gives up a pending request (the channel or its
		/// connection closed).
		/// </summary>
		internal void Closed()
		{
			lock (input)
			{
				closed = true;
				Monitor.PulseAll(input);
			}
			lock (windowLock)
			{
				Monitor.PulseAll(windowLock);
			}
			Request request = pending;
			if (request != null)
				request.Cancel();
		}

		private int Read(byte[] buffer, int offset, int count)
		{
			int n;
			lock (input)
			{
				while (input.Count == 0 && !eof && !closed)
					Monitor.Wait(input);
				if (input.Count == 0 || count == 0)
					return 0;
				byte[] head = input.Peek();
				n = Math.Min(count, head.Length - headOffset);
				Array.Copy(head, headOffset, buffer, offset, n);
				headOffset += n;
				if (headOffset == head.Length)
				{
					input.Dequeue();
					headOffset = 0;
				}
			}
			Consumed(n);
			return n;
		}

		/// <summary>
		/// Counts data taken from the window and gives it back once half the window is used.
		/// </summary>
		private void Consumed(int n)
		{
			long adjust;
			lock (input)
			{
				consumed += n;
				if (consumed < parameters.LocalWindow / 2 || closed || eof)
					return;
				adjust = consumed;
				consumed = 0;
			}
			try
			{
				SendMessage(new SshMsgChannelWindowAdjust(RemoteNo, adjust));
			}
			catch (Exception)
			{
			}
		}

		private void Write(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int n;
				lock (windowLock)
				{
					while (remoteWindow == 0 && !closed && !eofSent)
						Monitor.Wait(windowLock);
					if (closed || eofSent)
						throw new IOException("the channel is closed");
					n = (int)Math.Min(count, Math.Min(remoteWindow, parameters.RemotePacket));
					remoteWindow -= n;
				}
				byte[] data = new byte[n];
				Array.Copy(buffer, offset, data, 0, n);
				SendMessage(new SshMsgChannelData(RemoteNo, data));
				offset += n;
				count -= n;
			}
		}

		private void SendEof()
		{
			lock (windowLock)
			{
				if (eofSent || closed)
					return;
				eofSent = true;
			}
			SendMessage(new SshMsgChannelEof(RemoteNo));
		}

		/// <summary>
		/// The channel's data as a stream.
		/// </summary>
		private sealed class ChannelStream : Stream
		{
			public ChannelStream(Channel channel)
			{
				this.channel = channel;
			}

			public override bool CanRead
			{
				get { return true; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override bool CanWrite
			{
				get { return true; }
			}

			public override long Length
			{
				get { throw new NotSupportedException(); }
			}

			public override long Position
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				return channel.Read(buffer, offset, count);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				channel.Write(buffer, offset, count);
			}

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && !channel.IsClosed)
					channel.SendEof();
				base.Dispose(disposing);
			}

			private readonly Channel channel;
		}

		private readonly Parameters parameters;
		private readonly Connection connection;
		private readonly Queue<byte[]> input = new Queue<byte[]>();
		private readonly object windowLock = new object();
		private readonly object requestLock = new object();
		private readonly Stream stream;
		private volatile Request pending;
		private int headOffset;
		private long consumed;
		private long remoteWindow;
		private bool eof;
		private bool eofSent;
		private bool closeSent;
		private volatile bool closed;
	}
}
