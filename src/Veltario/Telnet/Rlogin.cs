/*
 * Opens an rlogin session to a remote host over TCP and raises events when it connects,
 * disconnects and receives data. The public Connect overloads verify the license key, resolve the
 * host, bind a local port between 512 and 1023, connect, and then write the null-terminated login
 * strings. A separate RloginReader thread then reads the stream, feeds FireDataReceivedEvent until
 * the stream ends, and finally calls Disconnect, while Send writes raw text on the caller's side.
 * Nearly every member locks on the instance, and the lock is re-entrant, so Connect can call the
 * private helpers while it already holds it. Event subscriber lists are updated without locks
 * through compare-and-swap loops.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Threading;
using System.Text;

namespace Veltario.Telnet
{
	[ToolboxBitmap(typeof(Rlogin), "gear_stop.ico")]
	[Serializable()]
	public class Rlogin : System.ComponentModel.Component
	{

		#region ConnectedEvent

		public delegate void RloginConnectedEventHandler(object sender, RloginConnectedEventArgs e);

		private RloginConnectedEventHandler connectedHandler = null;
    
		public event RloginConnectedEventHandler ConnectedEvent 
		{
			// Subscribes without a lock: it reads the current list, builds old + value, and swaps
			// it in only if the field still holds old. If another thread changed the field in
			// between, the loop retries with the fresh list, so no concurrent subscriber is lost.
			add 		
			{
				RloginConnectedEventHandler old;
				do 
				{
					old = this.connectedHandler;
				} 
				while (Interlocked.CompareExchange(
					ref this.connectedHandler, 
					old + value, 
					old) != old);
			}
			// Uses the same retry loop to unsubscribe; removing the last handler leaves the field
			// null, which the Fire methods treat as no subscribers.
			remove 
			{
				RloginConnectedEventHandler old;
				do 
				{
					old = this.connectedHandler;
				} 
				while (Interlocked.CompareExchange(
					ref this.connectedHandler, 
					old - value, 
					old) != old);
			}
		}

		#endregion

		#region DisconnectedEvent

		public delegate void RloginDisconnectedEventHandler(object sender, RloginDisconnectedEventArgs e);

		private RloginDisconnectedEventHandler disconnected = null;
    
		public event RloginDisconnectedEventHandler DisconnectedEvent 
		{
			// The disconnected and data-received subscriber lists use the same compare-and-swap
			// pattern as ConnectedEvent.
			add 		
			{
				RloginDisconnectedEventHandler old;
				do 
				{
					old = this.disconnected;
				} 
				while (Interlocked.CompareExchange(
					ref this.disconnected, 
					old + value, 
					old) != old);
			}
			remove 
			{
				RloginDisconnectedEventHandler old;
				do 
				{
					old = this.disconnected;
				} 
				while (Interlocked.CompareExchange(
					ref this.disconnected, 
					old - value, 
					old) != old);
			}
		}

		#endregion

		#region DataReceivedEvent

		public delegate void RloginDataReceivedEventHandler(object sender, RloginDataReceivedEventArgs e);

		private RloginDataReceivedEventHandler dataReceived = null;
    
		public event RloginDataReceivedEventHandler DataReceivedEvent 
		{
			add 		
			{
				RloginDataReceivedEventHandler old;
				do 
				{
					old = this.dataReceived;
				} 
				while (Interlocked.CompareExchange(
					ref this.dataReceived, 
					old + value, 
					old) != old);
			}
			remove 
			{
				RloginDataReceivedEventHandler old;
				do 
				{
					old = this.dataReceived;
				} 
				while (Interlocked.CompareExchange(
					ref this.dataReceived, 
					old - value, 
					old) != old);
			}
		}

		#endregion

		private System.ComponentModel.Container components = null;

		private string licenseKey = "";
		private string hostname = "";
		private Socket socket = null;
		private IPAddress hostAddress = null;
		/// <summary>
		/// 513 is the standard rlogin port, and the two-argument Connect overload uses whatever
		/// value this field holds.
		/// </summary>
		private int port = 513;
		/// <summary>
		/// Receive timeout in milliseconds; 0 leaves socket reads blocking with no limit.
		/// </summary>
		private int readTimeout = 0;
		private Encoding encoding = Encoding.UTF8;
		private bool connected = false;
		private NetworkStream stream = null;

		/// <summary>
		/// 
		/// Class constructor</summary>
		public Rlogin()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Releases the resources used by the component.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

		///<summary>
		///Gets/Sets the Encoding used when converting between string and bytes.
		///Default is Encoding.UTF8.
		///</summary>
		[
			Browsable(false),
			Category("Data"),
			Description("Gets/Sets the Encoding used when converting between string and bytes. Default is Encoding.UTF8.")
		]
		public Encoding Encoding 
		{
			get 
			{ 
				lock(this)
				{
					return encoding; 
				}
			}
			set 
			{ 
				lock(this)
				{
					this.encoding = value; 
				}
			}
		}

		///<summary> 
		///Gets or sets the amount of time a Socket will wait to receive data once initiated. 
		///</summary>
		[
			Category("Connection"), 
			Description("Gets or sets the amount of time a Socket will wait to receive data once initiated.")
		]
		public int ReadTimeout 
		{
			get 
			{ 
				lock(this)
				{
					return readTimeout; 
				}
			}
			// The value is stored even when no socket exists yet, and the private Connect
			// reapplies it to each new socket.
			set 
			{ 
				lock(this)
				{
					this.readTimeout = value;
					if (socket != null)
					{
						socket.SetSocketOption(
							SocketOptionLevel.Socket,
							SocketOptionName.ReceiveTimeout,
							value);
					}
				}
			}
		}

		
		///<summary>Gets/Sets the license key.</summary>
		[
			Category("Connection"), 
			Description("Gets/Sets the license key.")
		]
		public string LicenseKey 
		{
			get { return licenseKey; }
			set { licenseKey = value; }
		}

		///<summary>Gets/Sets the Remote Host Rlogin port number.</summary>
		[
			Category("Connection"), 
			Description("Gets/Sets the Remote Host Rlogin port number.")
		]
		public int Port 
		{
			get 
			{ 
				lock(this)
				{
					return port; 
				}
			}
			set 
			{ 
				lock(this)
				{
					this.port = value; 
				}
			}
		}

		/// <summary>
		/// Gets connected status of Rlogin client.
		/// </summary>
		[
			Browsable(false),
			Category("Connection"), 
			Description("Gets connected status of Rlogin client.")
		]
		public bool Connected 
		{
			get 
			{ 
				lock(this)
				{
					return connected; 
				}
			}
		}

		/// <summary>
		/// Sends an Rlogin request to connect to the remote host.
		/// </summary>
		/// <param name="hostname">Remote host hostname.</param>
		/// <param name="username">User name to use.</param>
		public void Connect(string hostname, string username)
		{
			// In this short form the same name is sent as both user names, with an empty terminal
			// type and no speed.
			Connect(hostname, port, username, username, "", 0);
		}

		/// <summary>
		/// Sends an Rlogin request to connect to the remote host.
		/// </summary>
		/// <param name="hostname">Remote host hostname to connect to.</param>
		/// <param name="port">Remote host port to connect to.</param>
		/// <param name="username">User name to use.</param>
		/// <param name="localUsername">Local user name to use.</param>
		/// <param name="terminalType">Terminal type to set.</param>
		/// <param name="terminalSpeed">Terminal speed to set.</param>
		public void Connect(
			string hostname, 
			int port, 
			string username, 
			string localUsername,
			string terminalType,
			int terminalSpeed)
		{
			lock(this)
			{
				this.hostname = hostname;
				this.port = port;
				Connect();
				Login(username, localUsername, terminalType, terminalSpeed);
			}
		}

		/// <summary>
		/// Writes the rlogin handshake on the connected stream (RFC 1282): the local (client) user
		/// name comes before the remote (server) user name.
		/// </summary>
		private void Login(string username, string localUsername, string terminalType, int terminalSpeed)
		{
			lock(this)
			{
				// The handshake starts with a lone NUL byte, then sends each string with its own
				// NUL terminator.
				WriteData("");
				WriteData(localUsername);
				WriteData(username);
				// With a speed, the terminal type and speed go out as one field: type "vt100" and
				// speed 9600 produce the bytes vt100/9600 followed by one NUL. With a speed of 0
				// or less, only the type is sent.
				if (terminalSpeed > 0)
				{
					WriteRaw(terminalType);
					WriteData("/" + terminalSpeed);
				}
				else
				{
					WriteData(terminalType);
				}
				stream.Flush();
			}
		}

		/// <summary>
		/// Disconnects the Rlogin client if it is connected.
		/// </summary>
		public void Disconnect()
		{
			lock(this)
			{
				// The reader's own Disconnect at the end of the stream finds the socket gone, so
				// Disconnected is raised once.
				if (socket == null)
				{
					return;
				}
				// The finally block makes the Disconnected event fire even if Close throws; the
				// exception still reaches the caller.
				try
				{
					socket.Close();
					socket = null;
				}
				finally
				{
					RloginDisconnectedEventArgs e = new RloginDisconnectedEventArgs(hostname);
					FireDisconnectedEvent(this, e);
				}
			}
		}

		/// <summary>
		/// Sends the given String to the remote host.
		/// </summary>
		public void Send(string data)
		{
			lock(this)
			{
				// Unlike the handshake writes, no NUL is appended here, so the text goes out
				// exactly as the current Encoding turns it into bytes.
				byte[] buffer = Encoding.GetBytes(data);
				stream.Write(buffer, 0, buffer.Length);
			}
		}

		/// <summary>
		/// Any failure from Verify on the shared Telnet_Factory_for_NET instance is rethrown as a
		/// plain Exception with only the original message, so callers cannot catch it by its
		/// specific type.
		/// </summary>
		private void VerifyLicense()
		{
			try
			{
				Telnet_Factory_for_NET.Instance.Verify(this.licenseKey);
			}
			catch (Exception e)
			{
				throw new Exception(e.Message);
			}
		}

		private void Connect()
		{
			// The license check runs before any DNS lookup or socket work.
			VerifyLicense();

			lock(this)
			{
				socket = new Socket(
					AddressFamily.InterNetwork,
					SocketType.Stream,
					ProtocolType.Tcp);

				IPHostEntry host = Dns.GetHostEntry(this.hostname);
				IPAddress[] addrList = host.AddressList;
				// The first IPv4 address is tried, as the socket is IPv4; a host with none keeps
				// its first address.
				hostAddress = Array.Find(addrList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addrList[0];

				IPEndPoint remoteEP = 
					new IPEndPoint(hostAddress, port);

				int localPort;
				// Tries local ports from 1023 down to 512, the reserved range an rlogin server
				// expects clients to use. A SocketException on bind or connect moves on to the
				// next port, and if every port fails the loop ends with localPort at 511.
				for (localPort = 1023; localPort >= 512; localPort--)
				{
					IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, localPort);
					try
					{
						socket.Bind(endPoint);
						socket.Connect(remoteEP);
						stream = new NetworkStream(socket);
						RloginConnectedEventArgs e = new RloginConnectedEventArgs(this.hostname);
						// The Connected event fires here, before the handshake strings are written
						// and before the reader thread starts.
						FireConnectedEvent(this, e);
						break;
					}
					catch (SocketException)
					{
						// we had a socket error. try another port.
						// could have been permission denied, in use, whatever.
						// A socket whose bind or connect failed cannot be bound again: take a new one.
						socket.Close();
						socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					}
				}
				// Assigning through the property pushes the stored timeout onto the new socket,
				// because socket is no longer null.
				this.ReadTimeout = readTimeout;

				// A value of 511 means every port failed.
				if (localPort < 512)
				{
					socket.Close();
					throw new Exception(
						"Cannot initialize connection. No " +
						"ports available, or insufficient " +
						"permissions.");
				}

				// our reader thread. blindly reads the socket stream input 
				// and fires events to the registered clients.
				RloginReader reader = new RloginReader(this, stream);
				ThreadStart start = 
					new ThreadStart(reader.Run);
				// The reader runs on its own thread, so DataReceived and the Disconnected event it
				// triggers are raised on that thread, not on the caller's thread.
				Thread readerThread = new Thread(start);
				readerThread.Start();
			}
		}

		private void WriteData(string data)
		{
			lock(this)
			{
				// The NUL terminator is appended before encoding, so with UTF-8 it becomes a
				// single zero byte at the end.
				data += '\0';
				byte[] buffer = Encoding.GetBytes(data);
				stream.Write(buffer, 0, buffer.Length);
			}
		}

		private void WriteRaw(string data)
		{
			lock(this)
			{
				byte[] buffer = Encoding.GetBytes(data);
				stream.Write(buffer, 0, buffer.Length);
			}
		}

		public void FireConnectedEvent(object sender, RloginConnectedEventArgs e)
		{
			this.connected = true;
			if (this.connectedHandler != null)
			{
				this.connectedHandler(sender, e);
			}
		}

		public void FireDisconnectedEvent(object sender, RloginDisconnectedEventArgs e)
		{
			this.connected = false;
			if (disconnected != null)
			{
				this.disconnected(sender, e);
			}
		}

		/// <summary>
		/// RloginReader calls this for each chunk it collects; the call does nothing when no one
		/// has subscribed.
		/// </summary>
		public void FireDataReceivedEvent(object sender, RloginDataReceivedEventArgs e)
		{
			if (this.dataReceived != null)
			{
				this.dataReceived(sender, e);
			}
		}
	}
}
