using System;
using System.Net.Sockets;

namespace Veltario.Util
{
	/// <summary>
	/// Class that is responsible for creating a <code>TcpClient</code>
	/// object that honours timeout parameters.
	/// </summary>
	public class ConnectionParameters
	{
		/// <summary>
		/// Constant value indicating that no timeout is to occur.
		/// </summary>
		public const int INFINITE_TIMEOUT = 0;
	private const int WSAETIMEDOUT	= 10060;
		
		/// <summary>
		/// Initializes a new ConnectionParameters object.
		/// </summary>
		/// <param name="host">the host to which the <code>TcpClient</code>
		/// will be connected.</param>
		/// <param name="port">the remote port number.</param>
		/// <param name="timeout">the connection timeout in milliseconds.</param>
		public ConnectionParameters(string host, int port, int timeout)
		{
			Assert.NotNull(host);
			this.host = host;
			this.port = port;
			this.timeout = timeout;
		}

		/// <summary>
		/// Initializes a new ConnectionParameters object.
		/// </summary>
		/// <param name="host">the host to which the <code>TcpClient</code>
		/// will be connected.</param>
		/// <param name="port">the remote port number.</param>
		public ConnectionParameters(string host, int port): this(host, port, INFINITE_TIMEOUT)
		{
		}

		/// <summary>
		/// Gets the host to which the <code>TcpClient</code>
		/// will be connected.
		/// </summary>
		public string Host
		{
			get
			{
				return host;
			}
		}

		/// <summary>
		/// Gets the remote port.
		/// </summary>
		public int Port
		{
			get
			{
				return port;
			}
		}

		/// <summary>
		/// Gets the connection timeout.
		/// </summary>
		public int Timeout
		{
			get
			{
				return timeout;
			}
		}

		/// <summary>
		/// Gets or sets the timeout, in milliseconds, that a synchronous 
		/// send call will wait for a transfer to complete before 
		/// generating a time-out.
		/// </summary>
		public int SendTimeout
		{
			get
			{
				return sendTimeout;
			}
			set 
			{
				sendTimeout = value;
			}
		}

		/// <summary>
		/// Gets or sets the timeout, in milliseconds, that a synchronous 
		/// read call will wait for a transfer to complete before 
		/// generating a time-out.
		/// </summary>
		public int ReceiveTimeout
		{
			get
			{
				return receiveTimeout;
			}
			set
			{
				receiveTimeout = value;
			}
		}

		/// <summary>
		/// Creates a <code>TcpClient</code> object based on:
		/// host, port, read timeout and write timeout.
		/// </summary>
		/// <exception cref="SocketException">if a <code>TcpClient</code>
		/// cannot be created (could be due to timeout).</exception>
		/// <returns>the created <code>TcpClient</code> object.</returns>
		public TcpClient CreateTcpClient()
		{
			TcpClientCreator creator = new TcpClientCreator(createClient);
			IAsyncResult result = creator.BeginInvoke(null,null);
			int backoff = (timeout != INFINITE_TIMEOUT) ? timeout : System.Threading.Timeout.Infinite;

			// this returns immediately if the operation was
			// ended before the time-out - no race condition can happen
			result.AsyncWaitHandle.WaitOne(backoff, false);

			if (result.IsCompleted) {
				TcpClient created = creator.EndInvoke(result);
				result.AsyncWaitHandle.Close();

				// exception equivalent to the winsock socket time out error (WSAETIMEDOUT)
				if (created == null) {
					// prepare for late comer
					SilentKiller killer = new SilentKiller(creator, result);
					System.Threading.Thread victim = new System.Threading.Thread(new System.Threading.ThreadStart(killer.Run));
					victim.Start();
					throw new SocketException(WSAETIMEDOUT);
				}

				return created;
			} else {
				// prepare for cleanup of unfinished call (the killer closes the wait handle once
				// the call has ended: closed earlier, the call could not end)
				SilentKiller killer = new SilentKiller(creator, result);
				System.Threading.Thread victim = new System.Threading.Thread(new System.Threading.ThreadStart(killer.Run));
				victim.Start();
				throw new SocketException(WSAETIMEDOUT);
			}
		}

		private TcpClient createClient()
		{
			TcpClient client = new TcpClient(host, port);
			client.SendTimeout = sendTimeout;
			client.ReceiveTimeout = receiveTimeout;
			return client;
		}

		private class SilentKiller
		{
			public SilentKiller(TcpClientCreator creator, IAsyncResult result)
			{
				this.creator = creator;
				this.result = result;
			}

			public void Run()
			{
				try {
					// the late comer's connection is not wanted any more
					creator.EndInvoke(result).Close();
				}
				catch (Exception) {}
				result.AsyncWaitHandle.Close();
			}

			private readonly TcpClientCreator creator;
			private readonly IAsyncResult result;
		}

		private delegate TcpClient TcpClientCreator();

		private readonly string host;
		private readonly int port;
		private readonly int timeout;

		private int sendTimeout = 0;
		private int receiveTimeout = 0;
	}
}
