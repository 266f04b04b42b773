/*
 * Runs one non-interactive command on a remote host with the rexec exchange and returns everything
 * the host sends back. Hostname, port, user name, password and command are set through locked
 * properties or the constructors. Execute then verifies the license, connects, writes the four
 * null-terminated fields, reads until the host closes the connection and disconnects, all while it
 * holds the instance lock. The connected and disconnected events are raised on the calling thread;
 * there is no data event and no reader thread.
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
	/// <summary>
	/// rexec is a simple, relatively secure, non-interactive, command execution client
	/// that is available on many Unix platforms. It takes a username, a password, and a
	/// system command, and has the remote system execute the given command. The command
	/// can not be interactive. If it is, there can be no response to interactive prompts.
	/// For instance, supplying 'hostname' as the command will succeed, while supplying
	/// 'echo' will hang, waiting for you to type somethying to be echoed back.
	/// </summary>
	[ToolboxBitmap(typeof(Rexec), "gear_ok.ico")]
	[Serializable()]
	public class Rexec : System.ComponentModel.Component
	{

		#region ConnectedEvent

		public delegate void RexecConnectedEventHandler(object sender, RexecConnectedEventArgs e);

		/// <summary>
		/// Holds the ConnectedEvent subscribers; unlike Rlogin, this class keeps no
		/// connection-status flag.
		/// </summary>
		private RexecConnectedEventHandler connected = null;
    
		public event RexecConnectedEventHandler ConnectedEvent 
		{
			// Compare-and-swap loop: it retries until the combined list replaces the exact list it
			// was built from, so concurrent subscribers are not lost.
			add 		
			{
				RexecConnectedEventHandler old;
				do 
				{
					old = this.connected;
				} 
				while (Interlocked.CompareExchange(
					ref this.connected, 
					old + value, 
					old) != old);
			}
			remove 
			{
				RexecConnectedEventHandler old;
				do 
				{
					old = this.connected;
				} 
				while (Interlocked.CompareExchange(
					ref this.connected, 
					old - value, 
					old) != old);
			}
		}

		#endregion

		#region DisconnectedEvent

		public delegate void RexecDisconnectedEventHandler(object sender, RexecDisconnectedEventArgs e);

		private RexecDisconnectedEventHandler disconnected = null;
    
		public event RexecDisconnectedEventHandler DisconnectedEvent 
		{
			// Uses the same compare-and-swap pattern for the disconnected subscribers.
			add 		
			{
				RexecDisconnectedEventHandler old;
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
				RexecDisconnectedEventHandler old;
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

		private System.ComponentModel.Container components = null;

		private string licenseKey = "";
		private string hostname = "";
		private string username = "";
		private string password = "";
		private string command = "";
		/// <summary>
		/// 512 is the standard rexec port.
		/// </summary>
		private int port = 512;
		/// <summary>
		/// Receive timeout in milliseconds; 0 means reads wait with no limit, so Execute can block
		/// until the host closes the connection.
		/// </summary>
		private int readTimeout = 0;
		private Encoding encoding = Encoding.UTF8;
		private Socket socket;
		private NetworkStream stream;

		/// <summary>
		/// Class constructor.
		/// </summary>
		public Rexec()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="hostname">Remote host hostname.</param>
		/// <param name="username">User name to use.</param>
		/// <param name="password">Password to use.</param>
		/// <param name="command">Command to execute on the remote host.</param>
		public Rexec(string hostname, string username, string password, string command) : this()
		{
			// Assigns through the properties, so each value is stored under the instance lock.
			Hostname = hostname;
			Username = username;
			Password = password;
			Command = command;
		}

		/// <summary>
		/// 
		/// Class constructor</summary>
		/// <param name="hostname">Remote host hostname.</param>
		/// <param name="port">Remote host port number.</param>
		/// <param name="username">User name to use.</param>
		/// <param name="password">Password to use.</param>
		/// <param name="command">Command to execute on the remote host.</param>
		public Rexec(string hostname, int port, string username, string password, string command) : this()
		{
			Hostname = hostname;
			Port = port;
			Username = username;
			Password = password;
			Command = command;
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
			// The value is stored even before a socket exists, and Connect reapplies it to each
			// new socket.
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

		///<summary>Gets/Sets the Remote Host hostname.</summary>
		[
			Category("Connection"), 
			Description("Gets/Sets the Remote Host hostname.")
		]
		public string Hostname 
		{
			get 
			{ 
				lock(this)
				{
					return hostname; 
				}
			}
			set 
			{ 
				lock(this)
				{
					this.hostname = value; 
				}
			}
		}

		///<summary>Gets/Sets the Remote Host port number.</summary>
		[
			Category("Connection"), 
			Description("Gets/Sets the Remote Host port number.")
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

		///<summary>Gets/Sets the user name used to log in to the Remote Host.</summary>
		[
			Category("Connection"), 
			Description("Gets/Sets the user name used to log in to the Remote Host.")
		]
		public string Username 
		{
			get 
			{ 
				lock(this)
				{
					return username; 
				}
			}
			set 
			{ 
				lock(this)
				{
					this.username = value; 
				}
			}
		}

		///<summary>Gets/Sets the password used to log in to the Remote Host.</summary>
		[
			Category("Connection"), 
			Description("Gets/Sets the password used to log in to the Remote Host.")
		]
		public string Password 
		{
			get 
			{ 
				lock(this)
				{
					return password; 
				}
			}
			set 
			{ 
				lock(this)
				{
					this.password = value; 
				}
			}
		}

		///<summary>Gets/Sets the command to execute on the Remote Host.</summary>
		[
			Category("Connection"), 
			Description("Gets/Sets the command to execute on the Remote Host.")
		]
		public string Command 
		{
			get 
			{ 
				lock(this)
				{
					return command; 
				}
			}
			set 
			{ 
				lock(this)
				{
					this.command = value; 
				}
			}
		}

		/// <summary>
		/// Executes the command that was specified with the Command property on the remote
		/// host specified with the Hostname property.
		/// </summary>
		/// <returns>Returns the result of the command execution as a byte array.</returns>
		public byte[] Execute()
		{
			lock(this)
			{
				Connect();
				try
				{
					return Run();
				}
				catch (IOException)
				{
					// A failed write or read (a reset, a receive timeout) still closes the socket.
					Disconnect();
					throw;
				}
			}
		}

		/// <summary>
		/// Sends the four fields on the connected stream and reads the host's reply until it
		/// closes the connection. The reply starts with a status byte: 0, then the command's
		/// output; 1, then an error message. A host that refuses the login may close with no reply.
		/// </summary>
		private byte[] Run()
		{
			lock(this)
			{
				// The first field is left empty and goes out as a lone NUL, in the slot where
				// rexec can name a port for a separate error stream; an empty value asks for none.
				WriteData("");
				WriteData(Username);
				WriteData(Password);
				// Each field ends in a NUL, and nothing further is ever written, so the command
				// must not wait for input.
				WriteData(Command);

				MemoryStream mem = new MemoryStream();
				int inChar = 0;
				// Reads until ReadByte returns -1, which happens only once the host closes the
				// connection; with a nonzero ReadTimeout, a stalled read raises an exception
				// instead.
				while((inChar = stream.ReadByte()) != -1)
				{
					mem.WriteByte((byte) inChar);
				}	
			
				Disconnect();
				byte[] reply = mem.ToArray();
				if (reply.Length == 0)
				{
					throw new Exception("The remote host closed the connection: login refused.");
				}
				if (reply[0] != 0)
				{
					throw new Exception(Encoding.GetString(reply, 1, reply.Length - 1).Trim());
				}
				byte[] output = new byte[reply.Length - 1];
				Array.Copy(reply, 1, output, 0, output.Length);
				return output;
			}
		}

		/// <summary>
		/// Wraps any verification failure in a plain Exception that carries only the original
		/// message.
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

		/// <summary>
		/// Takes no lock itself and relies on Execute already holding it. Unlike Rlogin, it lets
		/// the system pick the local port.
		/// </summary>
		private void Connect()
		{
			VerifyLicense();
			socket = new Socket(
				AddressFamily.InterNetwork,
				SocketType.Stream, 
				ProtocolType.Tcp);

			IPHostEntry host = Dns.GetHostEntry(this.Hostname);
			IPAddress[] addrList = host.AddressList;
			// The first IPv4 address is used, as the socket is IPv4; a host with none keeps its
			// first address.
			IPAddress hostAddress = Array.Find(addrList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addrList[0];

			IPEndPoint remoteEP = 
				new IPEndPoint(hostAddress, Port);

			try
			{
				socket.Connect(remoteEP);
			}
			catch (SocketException)
			{
				// A refused or failed connect closes the socket made above.
				socket.Close();
				throw;
			}

			// Setting the property while socket is no longer null applies the stored timeout to
			// the new socket.
			ReadTimeout = readTimeout;
			stream = new NetworkStream(socket);
			RexecConnectedEventArgs e = new RexecConnectedEventArgs(hostname);
			// The Connected event fires before any field is written.
			FireRexecConnectedEvent(this, e);
		}

		private void WriteData(string data)
		{
			lock(this)
			{
				data += '\0';
				byte[] buffer = Encoding.GetBytes(data);
				stream.Write(buffer, 0, buffer.Length);
			}
		}

		/// <summary>
		/// Errors from Close are swallowed, so the Disconnected event is raised regardless.
		/// </summary>
		private void Disconnect()
		{
			lock(this)
			{
				RexecDisconnectedEventArgs e = new RexecDisconnectedEventArgs(hostname);
				try 
				{
					socket.Close();
				} 
				catch (Exception)
				{
				}

				FireRexecDisconnectedEvent(this, e);
			}	
		}

		/// <summary>
		/// Does nothing when no one has subscribed.
		/// </summary>
		public void FireRexecConnectedEvent(object sender, RexecConnectedEventArgs e)
		{
			if (this.connected != null)
			{
				this.connected(sender, e);
			}
		}

		public void FireRexecDisconnectedEvent(object sender, RexecDisconnectedEventArgs e)
		{
			if (this.disconnected != null)
			{
				this.disconnected(sender, e);
			}
		}
	}
}
