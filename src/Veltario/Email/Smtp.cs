using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Net.Sockets;
using System.Net;
using System.Text;
using Veltario.Util.Proxy;

namespace Veltario.Email
{
	/// <summary>
	/// Sends e-mail messages to an SMTP server: Connect, then Send for each message, then Disconnect.
	/// When a Username is set, the first Send of a connection logs in with AUTH PLAIN.
	/// </summary>
	[Serializable]
	public class Smtp : System.ComponentModel.Component
	{
		#region Class variables

		private System.ComponentModel.Container components = null;

		private string username;                  // SMTP AUTH username
		private string password;                  // SMTP AUTH password
		private string hostname;                  // SMTP hostname
		private string license_key = "";          // SMTP license
		private int port = 25;                    // SMTP port

		private string proxyHost = String.Empty;
		private int proxyPort = DEFAULT_PROXY_PORT;
		private string proxyUser = String.Empty;
		private string proxyPassword = String.Empty;
		private ProxyTypes proxyTypes = ProxyTypes.None;

		private Stream debug_stream = System.Console.OpenStandardOutput();
		private Socket sock = null;                       // Socket
		private int timeout = 30000;                      // Default 30 second timeout
		protected SmtpInputStream input = null;           // SMTP input stream
		protected SmtpOutputStream output = null;         // SMTP output stream
		protected string heloAddress = null;              // name sent with EHLO/HELO
		private bool debug = false;                       // debug off by default
		private Encoding encoding = Encoding.Default;     // encoding type
		private SmtpOutputStream loggedIn = null;         // the connection AUTH was done on
		private const int DEFAULT_PROXY_PORT = 1080;
		#endregion

		#region Events

		// Delegate declarations
		public delegate void CommandSentEventHandler(
			object sender, SmtpCommandSentEventArgs e);

		public delegate void ConnectedEventHandler(
			object sender, SmtpConnectedEventArgs e);

		public delegate void DataReceivedEventHandler(
			object sender, SmtpDataReceivedEventArgs e);

		public delegate void DisconnectedEventHandler(
			object sender, SmtpDisconnectedEventArgs e);

		// Define event handler objects
		private ConnectedEventHandler ConnectedEvent_ = null;
		public event ConnectedEventHandler ConnectedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add { ConnectedEvent_ += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove { ConnectedEvent_ -= value; }
		}

		private DisconnectedEventHandler DisconnectedEvent_ = null;
		public event DisconnectedEventHandler DisconnectedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add { DisconnectedEvent_ += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove { DisconnectedEvent_ -= value; }
		}

		private DataReceivedEventHandler DataReceivedEvent_ = null;
		public event DataReceivedEventHandler DataReceivedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add { DataReceivedEvent_ += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove { DataReceivedEvent_ -= value; }
		}

		private CommandSentEventHandler CommandSentEvent_ = null;
		public event CommandSentEventHandler CommandSentEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add { CommandSentEvent_ += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove { CommandSentEvent_ -= value; }
		}
		#endregion

		#region Constructors and destructors

		public Smtp(System.ComponentModel.IContainer container) : this()
		{
			container.Add(this);
		}

		public Smtp(string hostname) : this()
		{
			this.Hostname = hostname;
		}

		public Smtp()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			CommandSentEvent_ += new CommandSentEventHandler(this.DebugCommandSent);
			DataReceivedEvent_ += new DataReceivedEventHandler(this.DebugDataReceived);
		}
		#endregion

		#region component designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region Protected methods

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Connects to the SMTP server, reads its greeting and introduces this client with EHLO
		/// (HELO when the server does not know EHLO).
		/// </summary>
		public virtual void Connect()
		{
			this.ValidateLicense();

			try
			{
				lock (this)
				{
					IPAddress ip = Dns.Resolve(this.Hostname).AddressList[0];
					IPEndPoint endpoint = new IPEndPoint(ip, this.Port);

					if (this.ProxyHostname == String.Empty)
					{
						this.sock = new Socket(AddressFamily.InterNetwork, 
							SocketType.Stream, 
							ProtocolType.Tcp);
						this.sock.Connect(endpoint);
					}
					else
					{
						// use a proxy
						this.sock = GetProxy(endpoint);
					}
					this.input = new SmtpInputStream(this, this.sock);
					this.output = new SmtpOutputStream(this, this.sock);
					this.OnConnected(this, new SmtpConnectedEventArgs(this.Hostname, this.Port));

					this.ReadResponse();

					string hAddress = ip.ToString();
					if (this.heloAddress != null && this.heloAddress.Trim().Length > 0)
						hAddress = this.heloAddress;

					try
					{
						this.IssueCommand("EHLO " + hAddress);
					}
					catch (SmtpException)
					{
						this.IssueCommand("HELO " + hAddress);
					}
				}
			}
			catch (Exception ex)
			{
				throw new SmtpException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Says QUIT and closes the connection.
		/// </summary>
		public virtual void Disconnect()
		{
			lock (this)
			{
				try
				{
					if (this.output != null)
					{
						this.IssueCommand("QUIT");
						this.input.Close();
						this.output.Close();
						this.sock.Close();
					}
				}
				catch (Exception ex)
				{
					throw new SmtpException(ex.Message, ex);
				}
				finally
				{
					this.output = null;
					this.input = null;
					this.sock = null;
					this.OnDisconnected(this, new SmtpDisconnectedEventArgs(this.Hostname));
				}
			}
		}

		/// <summary>
		/// Sends a message to every address of its To, Cc and Bcc headers, from the address of its
		/// From header. The Bcc header itself is not sent. A refused sender, recipient or message
		/// throws an SmtpException and leaves the connection ready for the next message.
		/// </summary>
		/// <param name="message">The message to send.</param>
		public void Send(EmailMessage message)
		{
			lock (this)
			{
				if (this.Username != null && this.Username.Length > 0 && this.loggedIn != this.output)
				{
					this.Login();
				}

				try
				{
					this.IssueCommand("MAIL FROM:<" + new EmailAddress(message.From).Address + ">");

					foreach (string list in new string[] { message.To, message.Cc, message.Bcc })
					{
						IEnumerator addresses = new EmailAddressList(list).GetEmailAddresses();
						while (addresses.MoveNext())
							this.IssueCommand("RCPT TO:<" + ((EmailAddress) addresses.Current).Address + ">");
					}

					this.IssueCommand("DATA");
					byte[] data = Stuff(message.GetMessage());
					this.output.Write(data, 0, data.Length);
					this.output.Flush();
					this.ReadResponse();
				}
				catch (SmtpException)
				{
					// end the refused transaction, so that the next message can be sent
					this.IssueCommand("RSET");
					throw;
				}
			}
		}

		/// <summary>
		/// Sends a command and reads the reply.
		/// </summary>
		/// <param name="command">The command, without the CRLF.</param>
		/// <returns>The reply, its lines separated by CRLF.</returns>
		/// <exception cref="SmtpException">The server replied with an error (4xx or 5xx), or the connection failed.</exception>
		public string IssueCommand(string command)
		{
			try
			{
				lock (this)
				{
					this.SendCommand(this.output, command);
					return this.ReadResponse();
				}
			}
			catch (SmtpException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SmtpException("An I/O error occurred in " + command + ": " + ex.Message, ex);
			}
		}
		#endregion

		#region Protected and private methods

		protected void ValidateLicense()
		{
			try
			{
				LicenseValidator.Verifier.CheckLicensed(this.license_key);
			}
			catch (Exception e)
			{
				throw new SmtpException(e.Message);
			}
		}

		/// <summary>
		/// Logs in with AUTH PLAIN.
		/// </summary>
		private void Login()
		{
			byte[] credentials = Encoding.UTF8.GetBytes("\0" + this.Username + "\0" + this.Password);
			this.IssueCommand("AUTH PLAIN " + Convert.ToBase64String(credentials));
			this.loggedIn = this.output;
		}

		/// <summary>
		/// Writes a command and its CRLF to the server; the reply is left for ReadResponse.
		/// </summary>
		protected void SendCommand(SmtpOutputStream output, string command)
		{
			byte[] b = encoding.GetBytes(command + "\r\n");
			output.Write(b, 0, b.Length);
			output.Flush();

			this.OnCommandSent(this, new SmtpCommandSentEventArgs(command + "\r\n"));
		}

		/// <summary>
		/// Reads one whole reply, all the lines of a multi-line one.
		/// </summary>
		/// <returns>The reply, its lines separated by CRLF.</returns>
		/// <exception cref="SmtpException">The reply is an error (4xx or 5xx) or the connection was closed.</exception>
		protected string ReadResponse()
		{
			StringBuilder reply = new StringBuilder();
			string last;
			do
			{
				// a secure stream hands over all the lines it has received at once
				string lines = this.input.ReadLine().TrimEnd('\r', '\n');
				if (lines.Length == 0)
					throw new SmtpException("The connection was closed by the SMTP server.");

				if (reply.Length > 0)
					reply.Append("\r\n");
				reply.Append(lines);
				last = lines.Substring(lines.LastIndexOf('\n') + 1);
			}
			// "250-" goes on, "250 " ends the reply
			while (last.Length > 3 && last[3] == '-');

			string response = reply.ToString();
			this.OnDataReceived(this, new SmtpDataReceivedEventArgs(response));

			if (response[0] == '4' || response[0] == '5')
				throw new SmtpException(response);
			return response;
		}

		/// <summary>
		/// Makes the DATA of a message: a dot at the start of a line is doubled, and the
		/// message ends with CRLF . CRLF.
		/// </summary>
		private static byte[] Stuff(byte[] message)
		{
			MemoryStream data = new MemoryStream();
			for (int i = 0; i < message.Length; i++)
			{
				if (message[i] == '.' && (i == 0 || message[i - 1] == '\n'))
					data.WriteByte((byte) '.');
				data.WriteByte(message[i]);
			}
			if (message.Length < 2 || message[message.Length - 2] != '\r' || message[message.Length - 1] != '\n')
				data.Write(new byte[] { 13, 10 }, 0, 2);
			data.Write(new byte[] { 46, 13, 10 }, 0, 3);
			return data.ToArray();
		}
		#endregion

		#region Object properties
		[Category("Proxy"), 
		 Description("Gets/Sets the username used to log in to the Proxy server.")]
		public string ProxyUsername
		{
			get { lock(this) { return this.proxyUser; } }
			set { lock(this) { this.proxyUser = value; } }
		}

		[Category("Proxy"), 
		 Description("Gets/Sets the password used to log in to the Proxy server.")]
		public string ProxyPassword
		{
			get { lock(this) { return this.proxyPassword; } }
			set { lock(this) { this.proxyPassword = value; } }
		}

		[Category("Proxy"), 
		 Description("Gets/Sets the port of the Proxy server.")]
		public int ProxyPort
		{
			get { lock(this) { return this.proxyPort; } }
			set { lock(this) { this.proxyPort = value; } }
		}

		[Category("Proxy"), 
		 Description("Gets/Sets the hostname or IP address of the Proxy server.")]
		public string ProxyHostname
		{
			get { lock(this) { return this.proxyHost; } }
			set { lock(this) { this.proxyHost = value; } }
		}

		[Category("Proxy"), 
		 Description("Gets/Sets the type of Proxy server.")]
		public ProxyTypes ProxyType
		{
			get { lock(this) { return this.proxyTypes; } }
			set { lock(this) { this.proxyTypes = value; } }
		}

		public string Hostname
		{
			get { lock(this) { return hostname; } }
			set { lock(this) { hostname = value; } }
		}

		public string LicenseKey
		{
			get { return this.license_key; }
			set { this.license_key = value; }
		}

		/// <summary>
		/// Gets/Sets the name this client gives in EHLO/HELO; the server's address when not set.
		/// </summary>
		public string HeloAddress
		{
			get { lock(this) { return heloAddress; } }
			set { lock(this) { heloAddress = value; } }
		}

		/// <summary>
		/// Sets the port of the SMTP server. This value should be 25. 
		/// </summary>
		public int Port
		{
			get { lock(this) { return port; } }
			set { lock(this) { port = value; } }
		}

		/// <summary>
		/// Gets/Sets the username for SMTP AUTH; no AUTH is done when it is not set.
		/// </summary>
		public string Username
		{
			get { lock(this) { return username; } }
			set { lock(this) { username = value; } }
		}

		/// <summary>
		/// Gets/Sets the password for SMTP AUTH.
		/// </summary>
		public string Password
		{
			get { lock(this) { return password; } }
			set { lock(this) { password = value; } }
		}

		/// <summary>
		/// Gets/Sets the send and receive timeout in milliseconds.
		/// </summary>
		public int Timeout
		{
			get {lock(this) { return this.timeout; } }
			set {lock(this) { this.timeout = value; } }
		}

		/// <summary>
		/// Gets/Sets the debug state. This should equal true if debugging any SMTP
		/// session.
		/// </summary>
		public bool Debug
		{
			get { lock(this) { return debug; } }
			set { lock(this) { debug = value; } }
		}

		public Stream DebugStream
		{
			get { lock(this) { return debug_stream; } }
			set { lock(this) { debug_stream = value; } }
		}
		#endregion

		#region Event triggers

		/// <summary>
		/// Fires an event when a connection to an SMTP host is established.
		/// </summary>
		protected void OnConnected(object sender, SmtpConnectedEventArgs e)
		{
			if (ConnectedEvent_ != null)
				ConnectedEvent_(sender, e);
		}

		/// <summary>
		/// Fires an event when a connection to an SMTP host is dropped.
		/// </summary>
		protected void OnDisconnected(object sender, SmtpDisconnectedEventArgs e)
		{
			if (DisconnectedEvent_ != null)
				DisconnectedEvent_(sender, e);
		}

		/// <summary>
		/// Fires an event on a reply from an SMTP host.
		/// </summary>
		protected void OnDataReceived(object sender, SmtpDataReceivedEventArgs e)
		{
			if (DataReceivedEvent_ != null)
				DataReceivedEvent_(sender, e);
		}

		/// <summary>
		/// Fires an event on transmission of a command to an SMTP host.
		/// </summary>
		protected void OnCommandSent(object sender, SmtpCommandSentEventArgs e)
		{
			if (CommandSentEvent_ != null)
				CommandSentEvent_(sender, e);
		}
		#endregion

		#region debugging
		/// <summary>
		/// Write debug output to the debug stream.
		/// </summary>
		private void DebugDataReceived(object sender, SmtpDataReceivedEventArgs e)
		{
			if (this.Debug)
			{
				byte[] b = encoding.GetBytes(e.Response + "\r\n");
				DebugStream.Write(b, 0, b.Length);
			}
		}

		/// <summary>
		/// Write debug output to the debug stream.
		/// </summary>
		private void DebugCommandSent(object sender, SmtpCommandSentEventArgs e)
		{
			string command = e.Command;
			// never write the password to the debug stream
			if (command.ToUpper().StartsWith("AUTH PLAIN "))
				command = "AUTH PLAIN ********\r\n";
			if (this.Debug)
			{
				byte[] b = encoding.GetBytes(command);
				DebugStream.Write(b, 0, b.Length);
			}
		}
		#endregion

		#region Proxy Code 
		private Socket GetProxy(IPEndPoint hostEndPoint)
		{
			// allow connections through a firewall proxy,if any
			ProxySocket socket = new ProxySocket(AddressFamily.InterNetwork, 
				SocketType.Stream, ProtocolType.Tcp, proxyUser, proxyPassword);
			socket.ProxyType = ProxyType;
			// This should be the IP address of your proxy server
			socket.ProxyEndPoint = new IPEndPoint(ProxySocket.Resolve(proxyHost),
				proxyPort);

			// Connect to the SMTP server via the proxy	
			socket.Connect(hostEndPoint);
			return socket;
		}
		#endregion
	}
}
