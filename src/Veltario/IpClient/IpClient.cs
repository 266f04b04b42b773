using System;
using System.IO;
using System.Net.Sockets;
using System.Collections;
using Veltario.Util;

namespace Veltario.IpClient
{
	/// <summary>
	/// This class is the Ip version of any client application like FTP etc.
	/// Note that almost all the functionality/methods in this library are not thread-safe.  
	/// In other words, if the client uses more than one thread for some reason, 
	/// the application to connect to server could crash especially while 
	/// uploading/downloading. Also, exception could get thrown while executing in lower level threads
	/// which cannot be handled by the Client.
	/// </summary>
	public class IpClient
	{
		/// <summary>
		/// Represents the method that will handle the IpConnected event.
		/// </summary>
		public delegate void IpClientConnectedEventHandler(object sender, IpClientConnectedEventArgs args);

		/// <summary>
		/// Represents the method that will handle the IpDisconnected event.
		/// </summary>
		public delegate void IpClientDisconnectedEventHandler(object sender, IpClientDisconnectedEventArgs args);

		/// <summary>
		/// Occurs when a connection is created.
		/// </summary>
		public event IpClientConnectedEventHandler IpClientConnectedEvent;

		/// <summary>
		/// Occurs when a connection is destroyed.
		/// </summary>
		public event IpClientDisconnectedEventHandler IpClientDisconnectedEvent;

		#region Constructors

		/// <summary>
		/// Initializes a new IpClient object.
		/// </summary>
		/// <param name="hostname">the hostname to connect to.</param>
		/// <param name="port">the port number of the remote process.</param>
		public IpClient(string hostname, int port): this(hostname, port, 0)
		{
		}
		
		/// <summary>
		/// Initializes a new IpClient Object.
		/// </summary>
		/// <param name="hostname">the hostname to connect to.</param>
		/// <param name="port">the port number of the remote process.</param>
		/// <param name="timeout">the read timeout.</param>
		/// <exception cref="ArgumentNullException">if hostname is null.</exception>
		/// <exception cref="ArgumentException">if port is less than 1 or timeout is negative.</exception>
		public IpClient(string hostname, int port, int timeout)
		{
			Assert.NotNull(hostname);
			Assert.Greater(port, 0, "bad port value: " + port);
			Assert.GreaterOrEqual(timeout, 0, "bad timeout value: " + timeout);

			this.hostname = hostname;
			this.port = port;
			this.timeout = timeout;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the name of the remote host to which this client is connected.
		/// </summary>
		public string Hostname
		{
			get
			{
				return hostname;
			}
		}
		
		/// <summary>
		/// Gets the port of the remote process this client is connected to.
		/// </summary>
		public int Port
		{
			get
			{
				return port;
			}
		}

		/// <summary>
		/// Returns the read timeout in millisec.  If the return value is 0, 
		/// the client will wait on read() method indefinitely until some data is available.
		/// The default value is 0.
		/// </summary>
		public int Timeout
		{
			get
			{
				return timeout;
			}
		}

		/// <summary>
		/// Gets the stream object used by this client to transmit data.
		/// </summary>
		public Stream Stream
		{
			get
			{
				return this.stream;
			}
		}

		/// <summary>
		/// Gets the socket object used by this client.
		/// </summary>
		public TcpClient Socket
		{
			get
			{
				return socket;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates a connection to the server.  If the client is already connected,
		/// an exception will be thrown.
		/// </summary>
		/// <exception cref="IpClientException">if the client is already connected or 
		/// unable to connect to remote host </exception>
		public virtual void Connect()
		{
			Assert.Truth(socket == null, "the client is still connected");

			lock (this)
            {
				try {
					socket = new TcpClient(hostname, port);
					socket.ReceiveTimeout = timeout;
					stream = socket.GetStream();
					FireIpConnected();
				}
				catch (Exception ex) {
					throw new IpClientException(ex.Message,ex);
				}
			}
		}

		/// <summary>
		/// Terminates the connection to the server.
		/// </summary>
		/// <exception cref="IpClientException">if the client is not connected 
		/// or fails to terminate the connection</exception>
		public virtual void Disconnect()
		{
			if(socket == null)
				return;

			lock(this)
			{
				try {
					socket.Close();
					socket = null;
					stream = null;
					FireIpDisconnected();
				}
				catch(Exception ex) {
					throw new IpClientException(ex.Message, ex);
				}
			}
		}

		#endregion

		#region Protected Methods and Variables

		/// <summary>
		/// Fires an ip disconnected event.
		/// </summary>
		protected void FireIpDisconnected()
		{
			IpClientDisconnectedEventArgs ipArgs = new IpClientDisconnectedEventArgs(hostname, port);
			IpClientDisconnectedEventHandler handler = IpClientDisconnectedEvent;
			if (handler != null)
				handler(this, ipArgs);
		}

		/// <summary>
		/// Fires an ip connected event.
		/// </summary>
		protected void FireIpConnected()
		{
			IpClientConnectedEventArgs ipArgs = new IpClientConnectedEventArgs(hostname, port); 
			IpClientConnectedEventHandler handler = IpClientConnectedEvent;
			if (handler != null)
				handler(this, ipArgs);
		}

		/// <summary>
		/// List of listeners for events.
		/// </summary>
		protected readonly IList listeners=new ArrayList();

		/// <summary>
		/// Socket to server.
		/// </summary>
        protected TcpClient socket = null;

		/// <summary>
		/// IO stream.
		/// </summary>
        protected Stream stream = null;

		/// <summary>
		/// The read timeout in millisec.
		/// </summary>
		protected readonly int timeout;

		/// <summary>
		/// The port of the remote process this client is connected to.
		/// </summary>
		protected readonly int port;

		/// <summary>
		/// Sets the name of the remote host to which this client is connected.
		/// </summary>
		protected readonly string hostname;

		#endregion
	}
}
