using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net;
using System.Text;
using Veltario.Util.Proxy;

namespace Veltario.Email {

	[Serializable]
	public class Pop : System.ComponentModel.Component {
			#region Class variables

			public static int AUTH_PASS = 0;
			public static int AUTH_APOP = 1;

			private static byte CR = 0x0d;
			private static byte LF = 0x0a;
			private static byte DOT = 0x2e;

			private System.ComponentModel.Container components = null;

			private string username;                  // POP3 username
			private string password;                  // POP3 password
			private string hostname;                  // POP3 hostname
			private string license_key = "";          // POP3 license
			private int authMode = AUTH_PASS;
			private int port = 110;                   // POP3 port

			private string proxyHost = String.Empty;
			private int proxyPort = DEFAULT_PROXY_PORT;
			private string proxyUser = String.Empty;
			private string proxyPassword = String.Empty;
			private ProxyTypes proxyTypes = ProxyTypes.None;
        
			private Stream debug_stream = System.Console.OpenStandardOutput();
			private Socket sock = null;                       // Socket
			private int timeout = 5000;                       // Default 5 second timeout
			protected PopInputStream input = null;       // POP3 input stream
			protected PopOutputStream output = null;     // POP3 output stream
			private bool delete_msgs = false;                 // delete messages
			private bool debug = false;                       // debug off by default
			private Encoding encoding = Encoding.Default;     // encoding type
			private bool interrupted = false;                 // interrupted state
			private bool authenticated = false;               // authentication state
			private const int DEFAULT_PROXY_PORT = 1080;
			#endregion
			
			#region Events

			// Delegate declarations
			public delegate void CommandSentEventHandler(
				object sender, PopCommandSentEventArgs e);
			
			public delegate void ConnectedEventHandler(
				object sender, PopConnectedEventArgs e);

			public delegate void DataReceivedEventHandler(
				object sender, PopDataReceivedEventArgs e);
			
			public delegate void DisconnectedEventHandler(
				object sender, PopDisconnectedEventArgs e);

			public delegate void MessageRetrievedEventHandler(
				object sender, PopMessageRetrievedEventArgs e);

			// Define event handler objects
			private ConnectedEventHandler ConnectedEvent_ = null;		
			public event ConnectedEventHandler ConnectedEvent {
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
				add { ConnectedEvent_ += value; }
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
				remove { ConnectedEvent_ -= value; }
			}

			private DisconnectedEventHandler DisconnectedEvent_ = null;
			public event DisconnectedEventHandler DisconnectedEvent {
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
				add { DisconnectedEvent_ += value; }
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
				remove { DisconnectedEvent_ -= value; }
			}

			private DataReceivedEventHandler DataReceivedEvent_ = null;
			public event DataReceivedEventHandler DataReceivedEvent {
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
				add { DataReceivedEvent_ += value; }
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
				remove { DataReceivedEvent_ -= value; }
			}

			private CommandSentEventHandler CommandSentEvent_ = null;			
			public event CommandSentEventHandler CommandSentEvent {
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
				add { CommandSentEvent_ += value; }
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
				remove { CommandSentEvent_ -= value; }
			}

			private MessageRetrievedEventHandler MessageRetrievedEvent_ = null;
			public event MessageRetrievedEventHandler MessageRetrievedEvent {
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
				add { MessageRetrievedEvent_ += value; }
				[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
				remove { MessageRetrievedEvent_ -= value; }
			}
			#endregion
			
		#region Constructors and destructors

		public Pop(System.ComponentModel.IContainer container) : this() {
			container.Add(this);
		}
		  
		public Pop(string hostname, string username, string password) : this() {
			this.Hostname = hostname;
			this.Username = username;
			this.Password = password;
		}

		public Pop() {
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
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		
		#region Protected methods

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		
		#region Public methods

		public virtual void Connect() {
			VerifyLicense();
			
			try {
				IPAddress ipaddr = null;
				IPEndPoint endpoint = null;
				lock(this) {
					// get a list of aliases for this host name
					IPHostEntry host = Dns.Resolve(this.Hostname);

					// get list of the IP addresses
					IPAddress[] address_list = host.AddressList;

					// get the first IP address
					ipaddr = address_list[0];

					// create a socket connection with the POP3 server
					endpoint = new IPEndPoint(ipaddr, this.Port);

					if(this.ProxyHostname == String.Empty) {
						// create a new socket
						this.sock = new Socket(AddressFamily.InterNetwork, 
							SocketType.Stream, 
							ProtocolType.Tcp);

						// connect to the host
						sock.Connect(endpoint);
						
					} else {
						// use a proxy
						this.sock = GetProxy(endpoint);
					}
					input = new PopInputStream(this, sock);
					output = new PopOutputStream(this, sock);

					// call the event handler
					PopConnectedEventArgs connected_args = new PopConnectedEventArgs(
													this.Hostname, this.Port);
					OnConnected(this, connected_args);

					// read first line of welcome string or send an error
					string response = input.ReadLine();
					
					// post the response to an event handler if any
					PopDataReceivedEventArgs data_received_args = 
										new PopDataReceivedEventArgs(response);
					OnDataReceived(this, data_received_args);
					
					if (AuthMode==AUTH_APOP) LoginAPOP(response);
					else LoginPASS(response);
					
				}
			} catch(Exception e) {
				// a failed login leaves no open connection behind
				if(this.sock != null) this.sock.Close();
				this.output = null;
				this.input = null;
				this.sock = null;
				throw new PopException("An I/O Error occured: " + e.ToString());
			}
		}

		public virtual void Disconnect() {
			lock(this) {
				PopDisconnectedEventArgs disconnected_args = 
					new PopDisconnectedEventArgs(Hostname);
				try {
					IssueCommand("QUIT", false);
					// takes a few moments for server to actually close connection
					System.Threading.Thread.Sleep(1000);
					this.input.Close();
					this.output.Close();
					this.sock.Close();
				} catch(Exception e) {
					throw new PopException("An I/O error occurred: " + e.ToString());
				} finally {
					this.output = null;
					this.input = null;
					this.sock = null;
					OnDisconnected(this, disconnected_args);
				}
			}
		}

		public void Interrupted() {
			this.interrupted = true;
		}
		#endregion
		
		#region Protected and private methods

		protected void VerifyLicense() {
			try {
				LicenseValidator.EngineUU.CheckUU(this.license_key);
			} catch(Exception e) {
				throw new PopException(e.Message);
			}
		}
		
		protected void LoginAPOP(string banner) {
			authenticated = false;
			lock(this) {
				if(banner == null) {
					throw new PopException("APOP authentication not supported.");
				}

				// find first '<'
				int open = banner.IndexOf("<");

				// find first '>' after '<'
				int close = open == -1 ? -1 : banner.IndexOf(">", open);

				// determine if timestamp exists in banner i.e. RFC 822 Date format
				if(open == -1 || close == -1) {
					throw new PopException("APOP authentication not supported.");
				}

				try {
					// generate a timestamp in the form of <72890.890023@TinyMsgSrv.Local>
					string timestamp = banner.Substring(open, close - open + 1);

					// encrypt password
					MD5 apop_md5 = new MD5CryptoServiceProvider();
					
					// compute MD5 cryptographic hash of timestamp + password
					apop_md5.ComputeHash(encoding.GetBytes(timestamp + this.Password));

					// the digest is sent as lowercase hexadecimal
					StringBuilder digest = new StringBuilder();
					foreach(byte b in apop_md5.Hash) digest.Append(b.ToString("x2"));

					// only one user can access these methods at a time
					lock(this) {
						// issue APOP command
						IssueCommand("APOP " + this.Username + " " + 
							digest.ToString());
						// only if authentication is successful will this be executed
						authenticated = true;
					}	
				} catch(Exception) {
					throw new PopException("Error in APOP: invalid POP3 server timestamp");
				}
			}
		
		}

		protected void LoginPASS(string banner) {
			authenticated = false;
			try {
				lock(this) {
					IssueCommand("USER " + this.Username);
					IssueCommand("PASS " + this.Password);
					authenticated = true;
				}
			} catch(Exception) {
				throw new PopException("Error in USER: invalid username or password. Consider using APOP authentication.");
			}

		}

		public string IssueCommand(string command) {
			return IssueCommand(command, true);
		}

		public string IssueCommandMultiLine(string command) {

			StringBuilder message = new StringBuilder();
			try {
				lock(this) {
					// issue command without waiting for response
					IssueCommand(command, false);
					string response = input.ReadLine();
					
					// post the data to an event handler if any
					PopDataReceivedEventArgs data_received_args = 
						new PopDataReceivedEventArgs(response);
					OnDataReceived(this, data_received_args);
					if (response.ToLower().StartsWith("-err")) {
						throw new PopException("Error in " + command + ": " 
							+ response);
					}

					if (response.ToLower().StartsWith("+ok")) {
						while( true ) {
							// keep reading until we encounter a '.'
							response = input.ReadLine();
							// if a '.' is encountered we have reached the end of the message
							if (response == ".") break;
							// undo the dot-stuffing of a line that begins with a '.'
							if (response.StartsWith(".")) response = response.Substring(1);
							message.Append(response);
							message.Append("\r\n");
						}
					}
				}
			} catch(Exception e) {
				throw new PopException("An I/O error occurred" + e.ToString());
			}
			return message.ToString();
		}

		public string IssueCommand(string command, bool readResponse) {
			string response=null;

			try {
				lock(this) {
					// call private implementation
					SendCommand(command);

					while (readResponse) {
						// read line from server
						response = input.ReadLine();
						// send the response through an event handler if any
						PopDataReceivedEventArgs data_received_args = 
							new PopDataReceivedEventArgs(response);
						OnDataReceived(this, data_received_args);
						
						if (response.ToLower().StartsWith("-err")) {
							throw new PopException("Error in " + command + ": " 
								+ response);
						} else 
							break;
					}
				}
			} catch(Exception e) {
				throw new PopException("An I/O error occurred in " + command 
										+ "\r\n" + e.ToString());
			}
			return response;
		}

		/// <summary>
		/// Sends POP3 command to server.
		/// </summary>
		private void SendCommand(string command) {
			// commands must be terminated with a CRLF pair
			command = command + "\r\n";
			byte[] b = encoding.GetBytes(command);
			output.Write(b, 0, b.Length);
			output.Flush();

			// post command to event handler if any
			PopCommandSentEventArgs command_sent_args = 
				new PopCommandSentEventArgs(command);
			OnCommandSent(this, command_sent_args);
		}

		public IEnumerator GetMessages() {
			ArrayList messages = new ArrayList();
			lock(this) {
				// get how many messages are in the queued for this user
				int count = GetMessageCount();

				// get messages from the server. 
				for(int i=1; i<=count; i++) {
					// if the process has been interrupted as determined by Interrupted()
					// cease to retrieve further messages, but this function
					// will still return whatever messages that were dowloaded prior to
					// the process being interrupted.
					if(interrupted) break;
					messages.Add(GetMessage(i));
				}
			}
			// if there were no messages in the mailbox then an empty array is returned
			return messages.GetEnumerator();
		}

		
		public EmailMessage GetMessage(int msg) {
			byte[] end_of_message = new byte[] { CR, LF, DOT, CR, LF};
			EmailMessage message = null;
			this.interrupted = false;
			try {
				lock(this) {
				
					// allocate a MemoryStream to receive the message
					MemoryStream msg_stream = new MemoryStream();
				
					// send command without a response
					IssueCommand("RETR " + msg, false);
					string response = input.ReadLine();
				
					// post response to event handler if any
					PopDataReceivedEventArgs data_received_args = 
						new PopDataReceivedEventArgs(response);
					OnDataReceived(this, data_received_args);
				
					
					if (response.ToLower().StartsWith("-err")) {
						throw new PopException("Error in RETR: " + response);
					}
				
					// read bytes until we encounter the end of message sequence
					// or the transfer is interrupted; the status line's CRLF has just been read
					int c = 0;
					int index = 2;
					while( !(interrupted) && (index != end_of_message.Length) ) {
						c = input.ReadByte();
						if (c == -1) break;
						msg_stream.WriteByte((byte)c);
						if (c == end_of_message[index]) index++;
						else {
							index = 0;
							if (c == end_of_message[index]) index++;
						}
					}
				
					// strip the RFC 822 transparency from the received bytes
					byte[] temp_byte_array = stripRFC822(msg_stream.ToArray());

					if(temp_byte_array.Length > 3) {
						byte[] message_buf = new byte[temp_byte_array.Length - 3];
					
						// copy the byte data from the message buffer
						// into the byte array of size (temp_byte_array.Length-3)
						Array.Copy(temp_byte_array, 0, message_buf, 0, 
						           temp_byte_array.Length - 3);

						// create an email message
						message = new EmailMessage(message_buf);
					} else {
							message = new EmailMessage(encoding.GetBytes("Unable to retrieve message contents due to potential conflict with anti-virus software"));
					}

					// cleanup
					msg_stream.Close();
					// call the MessageRetrievedEvent handler
					PopMessageRetrievedEventArgs message_retrieved_args = 
						new PopMessageRetrievedEventArgs(message);
					OnMessageRetrieved(this, message_retrieved_args);
					
					// should we delete this message from the server ?
					if (DeleteMessages && !interrupted)
						DeleteMessage(msg);

					if (interrupted) {
						// we are in the middle of a transfer, 
						// reconnect to the server
						Disconnect();
						Connect();
					}
				}
			}  catch(Exception e) {
				throw new PopException("An error occurred in retrieving message: " + e.ToString());
			}
			return message;
		}

		/// <summary>
		/// Method to strip RFC 822 transparency.
		/// </summary>
		private static byte[] stripRFC822(byte[] message) {
			MemoryStream stripped = new MemoryStream();
			// our finite state machine's current state: at the start of a line
			byte prev_byte = CR;
			byte curr_byte = LF;
			byte input_byte;
			bool found_dot = false;
			
			for(int i=0; i<message.Length; i++) {
				input_byte = message[i];
				
				if(input_byte == DOT && curr_byte == LF && prev_byte == CR) {
					// a dot at the start of a line
					found_dot = true;
					stripped.Write(message, i, 1);
				} else if(input_byte == DOT && curr_byte == DOT && found_dot) {
					// the second dot of a doubled dot is dropped
					found_dot = false;
				} else {
					found_dot = false;
					stripped.Write(message, i, 1);
				}
				
				// shift states
				prev_byte = curr_byte;
				curr_byte = input_byte;
			}
			// convert from a byte array to a byte
			return stripped.ToArray();
		}

		/// <summary>
		/// Returns the number of messages present in the mailbox.
		/// </summary>
		public int GetMessageCount() {
			int count = 0;
			try {
				lock(this) {
					IssueCommand("STAT", false);
					string response = input.ReadLine();
					// send response to event handler if any
					PopDataReceivedEventArgs data_received_args = 
						new PopDataReceivedEventArgs(response);
					OnDataReceived(this, data_received_args);

					StringTokenizer tok = new StringTokenizer(response);
					if (tok.NextElement().ToLower() == "-err") 
						throw new PopException("Error in STAT: " + response);

					// Format should be +OK ## SIZE where ## is the number of messages
					// and SIZE is the size in bytes
					try {
						count = Convert.ToInt32(tok.NextElement().Trim());
					} catch(Exception) {
						// an unreadable count is returned as -1
						count = -1;
					}
				}
			} catch(Exception e) {
				throw new PopException("An I/O error occurred: " + e.ToString());
			}
			return count;
		}

		public int GetMessageSize(int msg) {
			int size = 0;
			try {
				lock(this) {
					IssueCommand("LIST " + msg, false);
					string response = input.ReadLine();
					// send response to event handler if any
					PopDataReceivedEventArgs data_received_args = 
						new PopDataReceivedEventArgs(response);
					OnDataReceived(this, data_received_args);

					StringTokenizer tok = new StringTokenizer(response);
					while(tok.NextElement().ToLower() == "-err") 
						throw new PopException("Error in LIST: " + response);

					// Format should be +OK MSG ## where MSG is the message number, ##
					// is the size in bytes
					try {
						// skip the message number
						tok.NextElement();
						size = Convert.ToInt32(tok.NextElement().Trim());
					} catch(Exception) {
						// an unreadable size is returned as -1
						size = -1;
					}
				}

			} catch(Exception e) {
				throw new PopException("An I/O error occurred: " + e.ToString());
			}
			return size;
		}

		public string GetUid(int msg) {
			string msg_uid = null;
			try {
				lock(this) {
					msg_uid = IssueCommand("UIDL " + msg);
					StringTokenizer tok = new StringTokenizer(msg_uid);
					while(tok.HasMoreElements())
						msg_uid = tok.NextElement();
				}
			} catch(Exception e) {
				throw new PopException("An error occurred retrieving message ID " + msg 
					+ ".\r\n " + e.ToString());
			}
			return msg_uid;
		}

		public string GetTop(int msg, int lines) {
			return IssueCommandMultiLine("TOP " + msg + " " + lines);
		}

		public void DeleteMessage(int msg) {
			IssueCommand("DELE " + msg);
		}
		#endregion
		
		#region Object properties
		[Category("Proxy"), 
		 Description("Gets/Sets the username used to log in to the Proxy server.")]
		public string ProxyUsername {
			get { lock(this) { return this.proxyUser; } }
			set { lock(this) { this.proxyUser = value; } }
		}

		[Category("Proxy"), 
		 Description("Gets/Sets the password used to log in to the Proxy server.")]
		public string ProxyPassword {
			get { lock(this) { return this.proxyPassword; } }
			set { lock(this) { this.proxyPassword = value; } }
		}

		[Category("Proxy"), 
		 Description("Gets/Sets the port of the Proxy server.")]
		public int ProxyPort {
			get { lock(this) { return this.proxyPort; } }
			set { lock(this) { this.proxyPort = value; } }
		}

		[Category("Proxy"), 
		 Description("Gets/Sets the hostname or IP address of the Proxy server.")]
		public string ProxyHostname {
			get { lock(this) { return this.proxyHost; } }
			set { lock(this) { this.proxyHost = value; } }
		}

		[Category("Proxy"), 
		 Description("Gets/Sets the type of Proxy server.")]
		public ProxyTypes ProxyType {
			get { lock(this) { return this.proxyTypes; } }
			set { lock(this) { this.proxyTypes = value; } }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("Transfer"),
		Description("Gets/Sets the current transfer state.")]
		public bool Interrupt {
			get { lock(this) { return interrupted; } }
			set { lock(this) { interrupted = value; } }
		}
		
		public bool Authenticated {
			get { lock(this) { return authenticated; } }
		}

		public string Hostname {
			get { lock(this) { return hostname; } }
			set { lock(this) { hostname = value; } }
		}
		public string LicenseKey {
			get { return this.license_key; }
			set { this.license_key = value; }
		}
		
		/// <summary>
		/// Sets the port of the POP3 server. This value should be 110. 
		/// </summary>
		public int Port {
			get { lock(this) { return port; } }
			set { lock(this) { port = value; } }
		}
		
		/// <summary>
		/// Gets/Sets the username for the account to retrieve mail from. 
		/// </summary>
		public string Username {
			get { lock(this) { return username; } }
			set { lock(this) { username = value; } }
		}
		
		/// <summary>
		/// Gets/Sets the password for the account to retrieve mail from.
		/// </summary>
		public string Password {
			get { lock(this) { return password; } }
			set { lock(this) { password = value; } }
		}
		
		/// <summary>
		/// Gets/Sets the connection timeout in milliseconds.
		/// </summary>
		public int Timeout {
			get {lock(this) { return this.timeout; } }
			set {lock(this) { this.timeout = value; } }
		}

		/// <summary>
		/// Gets/Sets the debug state. This should equal true if debugging any POP3
		/// session.
		/// </summary>
		public bool Debug {
			get { lock(this) { return debug; } }
			set { lock(this) { debug = value; } }
		}

		public Stream DebugStream {
			get { lock(this) { return debug_stream; } }
			set { lock(this) { debug_stream = value; } }
		}
		
		/// <summary>
		/// Sets the state for deleting messages. Setting this value to true means
		/// that the current POP3 session will delete messages upon reception.
		/// </summary>
		public bool DeleteMessages {
			get { lock(this) { return delete_msgs; } }
			set { lock(this) { delete_msgs = value; } }
		}
		
		public bool IsConnected() {
			if(this.output != null)
				return true;
			else
				return false;
		}
		
		public int AuthMode {
			get {
				return this.authMode;
			}
			set {
				this.authMode = value;
			}
		}
		
		public PopOutputStream GetOutputStream() {
			return output;
		}
		#endregion
		
		#region Event triggers

		/// <summary>
		/// Fires an event when a connection to a POP3 host is established.
		/// </summary>
		/// <param name="e">A PopEventArgs value</param>
		protected void OnConnected(object sender, PopConnectedEventArgs e) {
			if (ConnectedEvent_ != null) {
				ConnectedEvent_(sender, e);
			}
		}

		/// <summary>
		/// Fires an event when a connection to a POP3 host is dropped.
		/// </summary>
		/// <param name="e">A PopEventArgs value</param>
		protected void OnDisconnected(object sender, PopDisconnectedEventArgs e) {
			if (DisconnectedEvent_ != null) {
				DisconnectedEvent_(sender, e);
			}
		}

		/// <summary>
		/// Fires an event on response from a POP3 host.
		/// </summary>
		/// <param name="e">A PopEventArgs value</param>
		/// <param name="sender">The instance firing this event</param>
		protected void OnDataReceived(object sender, PopDataReceivedEventArgs e) {
			if (DataReceivedEvent_ != null) {
				DataReceivedEvent_(sender, e);
			}
		}

		/// <summary>
		/// Fires an event on transmission of a command to a POP3 host.
		/// </summary>
		/// <param name="e">A PopEventArgs value</param>
		/// <param name="sender">The instance firing this event</param>
		protected void OnCommandSent(object sender, PopCommandSentEventArgs e) {
			if (CommandSentEvent_ != null) {
				CommandSentEvent_(sender, e);
			}
		}

		/// <summary>
		/// Fires an event upon retrieval of a message from a POP3 host.
		/// </summary>
		/// <param name="e">A PopEventArgs value</param>
		/// <param name="sender">The instance firing this event.</param>
		protected void OnMessageRetrieved(object sender, PopMessageRetrievedEventArgs e) {
			if (MessageRetrievedEvent_ != null) {
				MessageRetrievedEvent_(sender, e);
			}
		}
		#endregion

		#region debugging
		/// <summary>
		/// Write debug output to the debug stream.
		/// </summary>
		private void DebugDataReceived(object sender, PopDataReceivedEventArgs e) {
			byte[] b = encoding.GetBytes(e.Response + "\r\n");
			while(this.Debug) {
				DebugStream.Write(b, 0, b.Length);
				break;
			}
		}

		/// <summary>
		/// Write debug output to the debug stream.
		/// </summary>
		private void DebugCommandSent(object sender, PopCommandSentEventArgs e) {
			string command = e.Command;
			// never write the password to the debug stream
			if (command != null && command.ToUpper().StartsWith("PASS "))
				command = "PASS ********\r\n";
			byte[] b = encoding.GetBytes(command);
			while(this.Debug) {
				DebugStream.Write(b, 0, b.Length);
				break;
			}
		}
		#endregion
		
		#region Proxy Code 
		private Socket GetProxy(IPEndPoint hostEndPoint) {
			// allow connections through a firewall proxy,if any
			ProxySocket socket = new ProxySocket(AddressFamily.InterNetwork, 
				SocketType.Stream, ProtocolType.Tcp, proxyUser, proxyPassword);
			socket.ProxyType = ProxyType;
			// This should be the IP address of your proxy server
			socket.ProxyEndPoint = new IPEndPoint(ProxySocket.Resolve(proxyHost),
				proxyPort);
			
			// Connect to the POP3 server via the proxy	
			socket.Connect(hostEndPoint);
			return socket;
		}
		#endregion
	}
}
