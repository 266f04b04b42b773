namespace Veltario.Email
{
	using System;
	using System.ComponentModel;
	using System.Collections;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.CompilerServices;
	using System.Text;

	using Veltario.Util;
	using Veltario.Util.Proxy;

	/// <summary>
	/// <para>The IMAP component allows for the writing of programs that can retrieve email using the IMAP protocol. It is
	/// encapsulates checking for new mail, getting the message, setting flags and deleting messages from the IMAP
	/// server.</para>
	/// </summary>
	///
	/// <example>
	/// <code>[C#]
	/// Imap imap = new Imap("mail.example", "user@mail.example", "password");
	/// imap.Connect();
	///
	/// //Loop over all new messages.
	/// IEnumerator messages = imap.GetNewMessages();
	/// while (messages.GetNext())
	/// 	   Console.WriteLine((EmailMessage)messages).GetSubject();
	///
	/// // Get all message headers.
	/// IEnumerator headers = imap.GetMessageHeaders(100);
	/// while(headers.MoveNext())
	/// {
	///    MimeHeader header = (MimeHeader)headers.Current;
	///        Console.WriteLine(MimeHeader.Name + ": " + MimeHeader.Value);
	/// }
	/// //Loop over all messages.
	/// messages = imap.GetMessages();
	/// while (messages.MoveNext())
	/// 	   Console.WriteLine((EmailMessage)messages.Current).GetSubject();
	///
	/// imap.Disconnect();
	/// </code>
	/// </example>
	/// <example>
	/// <code>[VB.NET]
	/// Dim imap AS Imap = new Imap("mail.example", "user@mail.example", "password")
	/// imap.Connect()
	///
	/// 'Loop over all new messages.
	/// Dim messages As IEnumerator = imap.GetNewMessages()
	/// Do While messages.MoveNext()
	/// 	   Console.WriteLine(CType(messages, EmailMessage).GetSubject())
	/// Loop
	///
	/// ' Get all message headers
	/// Dim headers As IEnumerator = imap.GetMessageHeaders(100)
	/// Do While headers.MoveNext()
	///     Dim MimeHeader As Imap.MimeHeader = Ctype(headers.Current, Imap.MimeHeader)
	///     Console.WriteLine(MimeHeader.Name + ": " + MimeHeader.Value)
	/// Loop
	///
	/// Do While messages.MoveNext()
	///     Console.WriteLine((EmailMessage)messages).GetSubject();
	/// Loop
	///
	/// imap.Disconnect();
	/// </code>
	/// </example>
	[Serializable]
	public class Imap : System.ComponentModel.Component
	{
		private Container components = null;

		private static string Quote(string val)
		{
			if(val.IndexOf('\r') != -1 || val.IndexOf('\n') != -1)
				throw new ImapException("Invalid line break in mailbox name.");
			if(val.IndexOf(" ") != -1) return "\"" + val + "\"";
			else return val;
		}

		private static string QuoteString(string val)
		{
			if(val == null) val = string.Empty;
			return "\"" + val.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		/// <summary>
		/// Constant defining the authentication method.
		/// </summary>
		/// <remarks>AUTH_PASS</remarks>
		public static int AUTH_PASS = 0;
		/// <summary>
		/// Constant defining the authentication method.
		/// </summary>
		/// <remarks>AUTH_CRAM_MD5</remarks>
		public static int AUTH_CRAM_MD5 = 1;

		private string username = null;
		private string password = null;
		private string hostname = null;

		protected bool authenticated = false;

		private int authMode = AUTH_PASS;
		private int timeout = 0;
		private const string CRLF = "\r\n";

		private string proxyHost = string.Empty;
		private int proxyPort = DEFAULT_PROXY_PORT;
		private string proxyUser = string.Empty;
		private string proxyPassword = string.Empty;
		private ProxyTypes proxyTypes = ProxyTypes.None;

		private const int DEFAULT_PROXY_PORT = 1080;

		private int port = 143;
		private string currentMailbox = "";
		private Stream stream = Console.OpenStandardOutput();
		private Socket socket = null;

		protected ImapInputStream input = null;

		/// <summary>
		/// Constant representing the replace flag mode for message STORES.
		/// </summary>
		/// <remarks></remarks>
		public static int FLAG_MODE_REPLACE = 0;
		/// <summary>
		/// Constant representing the add flag mode for message STORES.
		/// </summary>
		/// <remarks></remarks>
		public static int FLAG_MODE_ADD = 1;
		/// <summary>
		/// Constant representing the remove flag mode for message STORES.
		/// </summary>
		/// <remarks></remarks>
		public static int FLAG_MODE_DELETE = 2;

		protected ImapOutputStream output = null;

		private static string[] FLAG_MODE = {"FLAGS", "+FLAGS", "-FLAGS"};

		private bool delete = false;
		private bool debug = false;

		private Encoding ENC = System.Text.Encoding.Default;
		/// <summary>
		/// Constant representing the seen flag of a message.
		/// </summary>
		/// <remarks>FLAG_SEEN</remarks>
		public static int FLAG_SEEN = 0;
		/// <summary>
		/// Constant representing the answered flag of a message.
		/// </summary>
		/// <remarks>FLAG_ANSWERED</remarks>
		public static int FLAG_ANSWERED = 1;
		/// <summary>
		/// Constant representing the flagged flag of a message.
		/// </summary>
		/// <remarks>FLAG_FLAGGED</remarks>
		public static int FLAG_FLAGGED = 2;
		/// <summary>
		/// Constant representing the deleted flag of a message.
		/// </summary>
		/// <remarks>FLAG_DELETED</remarks>
		public static int FLAG_DELETED = 3;
		/// <summary>
		/// Constant representing the draft flag of a message.
		/// </summary>
		/// <remarks>FLAG_DRAFT</remarks>
		public static int FLAG_DRAFT = 4;
		/// <summary>
		/// Constant representing the recent flag of a message.
		/// </summary>
		/// <remarks>FLAG_RECENT</remarks>
		public static int FLAG_RECENT = 5;

		private static string[] FLAGS = {"\\Seen", "\\Answered", "\\Flagged", "\\Deleted", "\\Draft", "\\Recent"};

		private int commandCount = 0;
		private string licenseKey = "";

		/// <summary>
		/// Simple Constructor.
		/// </summary>
		/// <remarks>
		/// This default constructor does nothing.
		/// </remarks>
		public Imap() : base()
		{
			InitializeComponent();

			this.CommandSentEvent += new Imap.CommandSentEventHandler(this.OnCommandSentEvent);
			this.DataReceivedEvent += new Imap.DataReceivedEventHandler(this.OnDataReceivedEvent);
		}

		// <summary>
		// Internal constructor used to wrap the given container.
		// </summary>
		// <remarks></remarks>
		public Imap(System.ComponentModel.IContainer container) : this()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
		}

		/// <summary>
		/// Simple Constructor taking all connection parameters.
		/// </summary>
		/// <remarks>
		/// <para>This constructor sets the default hostname, username and password used to login to the IMAP server.
		/// These parameters can also be set individually using the Username, Password and Hostname properties.</para>
		/// </remarks>
		/// <param name="hostname">The hostname or IP address of the IMAP server.</param>
		/// <param name="username">The username used to login to the IMAP server.</param>
		/// <param name="password">The password used to login to the IMAP server.</param>
		public Imap(string hostname, string username, string password)
			: this()
		{
			this.Hostname = hostname;
			this.Username = username;
			this.Password = password;
		}

		/// <summary>
		/// <para>Component Designer generated code.</para>
		/// <para>This method is required for Windows.Forms Class Composition Designer support. Do not modify the contents of
		/// this method with the code editor.</para>
		/// </summary>
		/// <remarks></remarks>
		private void InitializeComponent()
		{
			this.components = new Container();
		}

		/// <summary>
		/// This method is overridden to dispose of the component resources.
		/// </summary>
		/// <remarks>This method is overridden to dispose of the component resources.</remarks>
		/// <param name="disposing">True if calling Dispose.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// <para>Connect to the IMAP server. This method issues the CONNECT command which forces the client and server to
		/// try to establish a TCP connection. It is very important that that the connect command is issued prior to issuing
		/// and other commands to the server.</para>
		/// </summary>
		/// <example>
		/// <code>[C#]
		/// Imap imap = new Imap(...);
		/// imap.Connect();
		/// </code>
		/// </example>
		/// <example>
		/// <code>[VB.NET]
		/// Dim imap As Imap = New Imap(...);
		/// imap.Connect()
		/// </code>
		/// </example>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public virtual void Connect()
		{
			ValidateLicense();

			lock(this) 
			{
				try
				{
					IPAddress address = null;
					IPHostEntry host = Dns.Resolve(Hostname);
					IPAddress[] addresses = host.AddressList;
					address = addresses[0];
					IPEndPoint hostEndPoint = new IPEndPoint(address, Port);
					
					if (ProxyHostname == string.Empty) 
					{
						// Attempt to connect to the IMAP server.
						socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
						socket.Connect(hostEndPoint);
					}
					else 
					{
						socket = GetProxy(hostEndPoint);
					}

					// Attach an input and output stream
					this.input = new ImapInputStream(this, this.socket);
					this.output = new ImapOutputStream(this, this.socket);

					// Check the greeting.
					string response = input.ReadLine();
					ImapDataReceivedEventArgs ev = new ImapDataReceivedEventArgs(response);
					this.OnDataReceived(this, ev);

					// Authenticate.
					if (this.AuthMode == AUTH_CRAM_MD5) this.loginCRAMMD5();
					else this.LoginPASS();

					// Open the inbox.
					this.IssueCommand("SELECT INBOX");
					this.CurrentMailbox = "INBOX";

					// Notify the user that the connection has been established.
					ImapConnectedEventArgs evn = new ImapConnectedEventArgs(this.Hostname, this.Port);
					this.OnConnected(this, evn);
				}
				catch (System.Exception e)
				{
					// A failed login or SELECT leaves no open connection behind.
					if (this.socket != null) this.socket.Close();
					this.input = null;
					this.output = null;
					this.socket = null;
					throw new ImapException(e.ToString());
				}
			}
		}

		/// <summary>
		/// <para>
		/// Disconnect from the IMAP server. This method issues the LOGOUT and then disconnects the socket to the server.
		/// </para>
		/// </summary>
		/// <example>
		/// <code>[C#]
		/// Imap imap = new Imap(...);
		/// imap.Connect();
		/// // Do something useful.
		/// imap.Disconnect();
		/// </code>
		/// </example>
		/// <example>
		/// <code>[VB.NET]
		/// Dim imap As Imap = new Imap(...);
		/// imap.Connect()
		/// ' Do something useful.
		/// imap.Disconnect()
		/// </code>
		/// </example>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public virtual void Disconnect()
		{
			lock(this) 
			{
				ImapDisconnectedEventArgs ev = new ImapDisconnectedEventArgs(this.Hostname);

				try
				{
					this.IssueCommand("CLOSE");
					this.IssueCommand("LOGOUT");
					this.input.Close();
					this.output.Close();
					this.socket.Close();
				}
				catch (System.Exception e)
				{
					throw new ImapException(e.ToString());
				}
				finally
				{
					this.output = null;
					this.input = null;
					this.socket = null;
					this.OnDisconnected(this, ev);
				}
			}
		}

		private bool interrupted = false;

		/// <summary>
		/// Using this method will cause any long running operation to be interrupted.
		/// </summary>
		public void Interrupted()
		{
			this.interrupted = true;
		}

		protected void ValidateLicense()
		{
			try 
			{
				LicenseValidator.Verifier.CheckLicensed(this.licenseKey);
			} 
			catch(Exception e) 
			{
				throw new ImapException(e.Message);
			}

		}

		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		protected void loginCRAMMD5()
		{
			// Set the flag used to check for authentication.
			this.authenticated = false;
			StringBuilder results = new StringBuilder();
			string response = null;
			string error = null;

			// Create a new tag and build the command.
			string tag = "A" + (this.commandCount++);
			string command = tag + " AUTHENTICATE CRAM-MD5";

			lock(this) 
			{
				if (!this.IsConnected())
				{
					throw new ImapException("Not connected to IMAP server.");
				}

				this.output.Write(command + CRLF);
				ImapCommandSentEventArgs ev = new ImapCommandSentEventArgs(command);
				this.OnCommandSent(this, ev);

				try
				{
					response = this.input.ReadLine();

					if( response.StartsWith(tag + " BAD ") || response.StartsWith(tag + " NO ") )
						error = response;

					// Tokenize the response and get the string containing the encoded timestamp.
					StringTokenizer tokenizer = new StringTokenizer(response);
					tokenizer.NextElement();

					// Decode the challenge
					string challenge = tokenizer.NextElement();
					Base64 encoder = new Base64();
					byte[] decodedChallenge = encoder.Decode(challenge.ToCharArray());

					// Encode the username and the HMAC-MD5 digest of the challenge keyed with the password.
					byte[] digest = new System.Security.Cryptography.HMACMD5(ENC.GetBytes(this.password)).ComputeHash(decodedChallenge);
					string user = this.username + " " + BitConverter.ToString(digest).Replace("-", "").ToLower();
					char[] encodedChallenge = encoder.Encode(ENC.GetBytes(user));

					// Create the response
					string reply = new string(encodedChallenge);

					// Write out the response and get the response from the server.
					this.output.Write(reply + CRLF);
					response = this.input.ReadLine();

					if( response.StartsWith(tag + " BAD ") || response.StartsWith(tag + " NO ") )
						error = response;
				}
				catch (System.Exception e)
				{
					throw new ImapException(e.ToString());
				}

				if(error != null)
					throw new ImapException(error);

				while (! (response.StartsWith(tag + " OK")))
				{
					try
					{
						response = this.input.ReadLine();
						results.Append(response);
						results.Append(CRLF);
					}
					catch (System.Exception e)
					{
						throw new ImapException("IO error occured while communicating with server.\n" + e.ToString());
					}
				}

				// Notify the user of the results.
				ImapDataReceivedEventArgs ev2 = new ImapDataReceivedEventArgs(results.ToString());
				this.OnDataReceived(this, ev2);
				// Set the flag used to check for authentication.
				this.authenticated = true;
			}
		}

		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		protected void LoginPASS()
		{
			try
			{
				lock(this) 
				{
					// Set the flag used to check for authentication.
					this.authenticated = false;
					this.IssueCommand("LOGIN " + QuoteString(this.username) + " " + QuoteString(this.password));
					// Set the flag used to check for authentication.
					this.authenticated = true;
				}
			} 
			catch ( System.Exception ) 
			{
				throw new ImapException("Error in LOGIN: invalid username or password.");
			}
		}

		/// <summary>
		/// This method sets and replaces the flags on a message, deleting a message can be performed by this method using
		/// the flag FLAG_DELETED, this deletes the message from the server.
		/// </summary>
		/// <remarks>
		/// <para>The 'mode' parameter determines whether or not the given flag is replaced, added or removed from the current
		/// list of flags on the message.</para>
		/// <para> There are three modes which are defined as follows:</para>
		/// <para> FLAG_MODE_REPLACE: This mode simply overwrites the message flags with the flag given</para>
		/// <para> FLAG_MODE_ADD: This mode adds the flag given in the mode to the current list of message flags.</para>
		/// <para> FLAG_MODE_DELETE: This mode removes the message flag.</para>
		/// </remarks>
		/// <param name="message">The message index on which to set the flag.</param>
		/// <param name="mode">The mode in which to set the flag (replace, add, remove).</param>
		/// <param name="flag">The flag to set on the given message.</param>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void Store(int message, int mode, int flag)
		{
			Store(message, message, mode, flag);
		}

		/// <summary>
		/// <para>This method sets and replaces the flags on a range of messages, deleting a message can be performed by this
		/// method using the flag Imap.FLAG_DELETED, this deletes the message from the server.</para>
		/// </summary>
		/// <remarks>
		/// The 'mode' parameter determines whether or not the given flag is replaced, added or removed from the current list of
		/// flags on the messages.
		/// <para> There are three modes which are defined as follows:</para>
		/// <para> FLAG_MODE_REPLACE: This mode simply overwrites the message flags with the flag given</para>
		/// <para> FLAG_MODE_ADD: This mode adds the flag given in the mode to the current list of message flags.</para>
		/// <para> FLAG_MODE_DELETE: This mode removes the message flag.</para>
		/// </remarks>
		/// <param name="startMessage">The start message index on which to set the flag.</param>
		/// <param name="endMessage">The end message index on which to set the flag.</param>
		/// <param name="mode">The mode in which to set the flag (replace, add, remove).</param>
		/// <param name="flag">The flag to set on the given range of messages.</param>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void Store(int startMessage, int endMessage, int mode, int flag)
		{
			// Build a string buffer used to build the command.
			StringBuilder command = new StringBuilder();
			if(startMessage > endMessage)
				throw new ImapException("Start message index larger than end message index in STORE.");

			// Build the range string.
			if(startMessage == endMessage)
				command.Append("STORE " + startMessage);
			else
				command.Append("STORE " + startMessage + ":" + endMessage);

			// Build the mode
			try
			{
				command.Append(" " + FLAG_MODE[mode]);
			}
			catch(Exception e)
			{
				throw new ImapException("Invalid mode " + mode + " in STORE.\r\n" + e.ToString());
			}

			// Build the flag
			try
			{
				command.Append(" (" + FLAGS[flag] + ")");
			}
			catch(Exception e)
			{
				throw new ImapException("Invalid flag " + flag + " in STORE.\r\n" + e.ToString());
			}

			// Issue the command.
			this.IssueCommand(command.ToString());
		}

		/// <summary>
		/// <para>This method is used to issue low level IMAP commands directly to the server.</para>
		/// </summary>
		/// <remarks>
		///	The response may be in ASCII format and is encapsulated into the returned string. This method
		///	also sends an ImapCommandEvent.
		/// </remarks>
		/// <param name="command">The command to issue to the IMAP server.</param>
		/// <returns>Returns the string.</returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public string IssueCommand(string command)
		{
			if (command != null && (command.IndexOf('\r') != -1 || command.IndexOf('\n') != -1))
				throw new ImapException("Invalid line break in command.");

			StringBuilder results = new StringBuilder();
			string response = null;
			string error = null;
			string tag = "A" + (this.commandCount++);
			command = tag + " " + command;

			lock(this) 
			{
				if (!this.IsConnected())
				{
					throw new ImapException("Not connected to IMAP server");
				}

				this.output.Write(command + CRLF);
				ImapCommandSentEventArgs ev = new ImapCommandSentEventArgs(command);
				this.OnCommandSent(this, ev);
				try
				{
					response = this.input.ReadLine();
					if( response.StartsWith(tag + " BAD ") || response.StartsWith(tag + " NO ") )
						error = response;
					results.Append(response);
					results.Append(CRLF);
				}
				catch (System.IO.IOException e)
				{
					throw new ImapException(e.ToString());
				}

				if(error != null)
					throw new ImapException(error);
			
				while (! (response.StartsWith(tag + " OK")))
				{
					try
					{
						response = this.input.ReadLine();
						results.Append(response);
						results.Append(CRLF);
					}
					catch (System.Exception e)
					{
						throw new ImapException("IO error occured while communicating with server.\n" + e.ToString());
					}
					if( response.StartsWith(tag + " BAD ") || response.StartsWith(tag + " NO ") )
						throw new ImapException(response);
				}

				// Notify the user of the results.
				ImapDataReceivedEventArgs ev2 = new ImapDataReceivedEventArgs(results.ToString());
				this.OnDataReceived(this, ev2);
				return results.ToString();
			}
		}

		/// <summary>
		/// <para>This method returns an enumeration of new messages on the IMAP server. Typically these are the messages that
		/// we have not seen before now, depending on the SEEN flag.</para>
		/// </summary>
		/// <returns>
		/// <para>Returns an enumeration of Email messages on the IMAP server.</para>
		/// </returns>
		/// <example>
		/// <code>[C#]
		/// IEnumerator messages = imap.GetNewMessages();
		/// while(messages.MoveNext())
		/// {
		///     Console.WriteLine((EmailMessage)messages.Current).GetSubject());
		/// }
		/// </code>
		/// </example>
		public IEnumerator GetNewMessages()
		{
			return GetMessages(GetNewMessageID());
		}

		/// <summary>
		/// <para>This method returns an enumeration of new messages on the IMAP server. Typically these are the messages that
		/// we have not seen before now, depending on the SEEN flag.</para>
		/// </summary>
		/// <returns>
		/// <para>Returns an ArrayList of Email messages on the IMAP server.</para>
		/// </returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public IEnumerator GetMessages(int[] ids)
		{
			ArrayList messages = new ArrayList();

			lock(this)
			{
				if(ids != null)
				{
					for(int i = 0; i < ids.Length; i++)
					{
						if(this.interrupted) 
							break;

						EmailMessage message = this.GetMessage(ids[i]);
						messages.Add(message);
					}
				}
			}

			return messages.GetEnumerator();
		}
		
		/// <summary>
		/// <para>This method returns an integer array of new messages on the IMAP server.</para>
		/// </summary>
		/// <returns>
		/// <para>Returns an integer array of new message ids on the IMAP server.</para>
		/// </returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public int[] GetNewMessageID()
		{
			return GetMessageID("NEW");
		}

		/// <summary>
		/// <para>This method returns an integer array of  messages on the IMAP server.</para>
		/// </summary>
		/// <remarks>
		///	Typically these expressions are RFC822 address expressions.
		/// </remarks>
		/// <returns>
		/// <para>Returns an integer array of new message ids on the IMAP server.</para>
		/// </returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public int[] GetMessageID(string expression)
		{
			int[] messageIDs = null;
			ArrayList temp = new ArrayList();

			lock(this)
			{
				string results = this.IssueCommand("SEARCH " + expression);
				int start = results.IndexOf("SEARCH");
				int end = results.IndexOf(CRLF, start);

				StringTokenizer tokenizer = new StringTokenizer(results.Substring(start, end - start));

				// Skip the first token.
				tokenizer.NextElement();
				while(tokenizer.HasMoreElements())
				{
					int element = Convert.ToInt32(tokenizer.NextElement());
					temp.Add(element);
				}

				// Check to see if we have any messages.
				if(temp.Count < 1)
					return messageIDs;

				// Set up the messageIDs.
				messageIDs = new int[temp.Count];
				for(int i = 0; i < temp.Count; i++)
					messageIDs[i] = Convert.ToInt32(temp[i]);
			}
			return messageIDs;
		}

		/// <summary>
		/// <para>This method returns an enumeration of messages on the IMAP server.</para>
		/// </summary>
		/// <remarks>
		/// <para>Typically these expressions are RFC822 address expressions.</para>
		/// </remarks>
		/// <returns>
		/// <para>Returns a ArrayList of Email messages on the IMAP server.</para>
		/// </returns>
		/// <example>
		/// <code>[C#]
		/// IEnumerator messages = imap.GetMessages("SUBJECT \"a subject\"");
		/// while(messages.MoveNext())
		/// {
		///     Console.WriteLine((EmailMessage)messages.Current).GetSubject());
		/// }
		/// </code>
		/// </example>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public IEnumerator GetMessages(String expression)
		{
			return GetMessages(GetMessageID(expression));
		}

		/// <summary>
		/// <para>This method returns the number of messages on the IMAP server.</para>
		/// </summary>
		/// <remarks>
		/// <para>Typically these expressions are RFC822 address expressions.</para>
		/// </remarks>
		/// <returns>
		///	Returns the number of messages on the IMAP server.
		/// </returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public int GetMessageCount()
		{
			// Initialize outputs.
			int count = -1;

			// Setup strings & command.
			string cmd = "STATUS";
			string exp = Quote(this.CurrentMailbox) + " (MESSAGES)";

			lock(this)
			{
				// Execute command & capture response.
				string response = this.IssueCommand(cmd + " " + exp);

				// Parse the respons.
				string line = this.getResponseLine(cmd, response);
				while (line != null)
				{
					// Grab the number of messages and break the loop.
					int i = line.IndexOf(' ');
					count = Convert.ToInt32(line.Substring(i+1));
					break;
				}
			}
			return count;
		}

		/// <summary>
		/// <para>This method returns an enumeration of messages on the IMAP server.</para>
		/// </summary>
		/// <remarks>
		/// <para>Typically these expressions are RFC822 address expressions.</para>
		/// </remarks>
		/// <returns>
		/// <para>Returns a ArrayList of Email messages on the IMAP server.</para>
		/// </returns>
		/// <example>
		/// <code>[C#]
		/// IEnumerator messages = imap.GetMessages();
		/// while(messages.MoveNext())
		/// {
		///     Console.WriteLine((EmailMessage)messages.Current).GetSubject());
		/// }
		/// </code>
		/// </example>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public IEnumerator GetMessages()
		{
			ArrayList list = new ArrayList();

			lock(this)
			{
				int count = GetMessageCount();
				for(int i = 1; i <= count; i++) 
				{
					if(this.interrupted) break;
					list.Add(this.GetMessage(i));
				}
			}

			return list.GetEnumerator();
		}

		/// <summary>
		/// <para>This method returns an enumeration of messages on the IMAP server.</para>
		/// </summary>
		/// <remarks>
		/// <para>Typically these messages include the RFC822 message, the RFC822 header and the FLAGS.</para>
		/// </remarks>
		/// <returns>
		/// <para>Returns an enumeration of ImapMessages.</para>
		/// </returns>
		public IEnumerator GetMessagesWithFlags() 
		{
			ArrayList list = new ArrayList();
			lock(this)
			{
				int count = this.GetMessageCount();
				for(int i = 1; i <= count; i++)
					list.Add(this.GetMessageWithFlags(i));
				
				return list.GetEnumerator();
			}
		}

		/// <summary>
		/// <para>This method returns an enumeration of messages on the IMAP server.</para>
		/// </summary>
		/// <remarks>
		/// <para>Typically these expressions include the RFC822 message, the RFC822 header and the FLAGS.</para>
		/// </remarks>
		/// <returns>
		/// <para>Returns an enumeration of ImapMessages.</para>
		/// </returns>
		public IEnumerator GetMessagesWithFlags(int[] ids) 
		{
			ArrayList list = new ArrayList();

			lock(this)
			{
				if(ids != null)
				{
					for(int i = 0; i < ids.Length; i++)
					{
						ImapMessage message = this.GetMessageWithFlags(ids[i]);
						list.Add(message);
					}
				}
				return list.GetEnumerator();
			}
		}

		/// <summary>
		/// <para>This method returns an enumeration of messages on the IMAP server.</para>
		/// </summary>
		/// <remarks>
		/// <para>Typically these expressions include the RFC822 message, the RFC822 header and the FLAGS.</para>
		/// </remarks>
		/// <returns>
		/// <para>Returns an enumeration of ImapMessages.</para>
		/// </returns>
		public IEnumerator GetMessagesWithFlags(string expression)
		{
			return this.GetMessagesWithFlags(this.GetMessageID(expression));
		}

		/// <summary>
		/// <para>This method returns an enumeration of messages on the IMAP server.</para>
		/// </summary>
		/// <remarks>
		/// Typically these messages include the message, the number of the message, flags for the message and the headers.
		/// </remarks>
		/// <returns>
		/// <para>Returns an enumeration of ImapMessages.</para>
		/// </returns>
		public ImapMessage GetMessageWithFlags(int index)
		{
			string flags = IssueCommand("FETCH " + index + " FLAGS");
			EmailMessage message = GetMessage(index);

			return new ImapMessage(message, index, flags);
		}

		private string getResponseLine(string start, string response)
		{
			int open = 0;
			int close = 0;
			string result = null;

			// Check that the response holds the expected line.
			if(response.IndexOf(start) != -1)
			{
				// Find the enclosing parentheses.
				open = response.IndexOf('(');
				close = response.IndexOf(')', open+1);

				// Hit the StatusCode
				if (open != -1 && close > open)
					result = response.Substring(open+1, close-1-open);
			}

			return result;
		}

		/// <summary>
		/// <para>This method returns a list of mailboxes on the IMAP server.</para>
		/// </summary>
		/// <remarks>
		/// <para>This method uses the FIND ALL.MAILBOXES command as identifed in RFC 1730.</para>
		/// <para>This method is being deprecated by the RFC specification, it is recommended you use the listMailboxes
		/// command instead.</para>
		/// </remarks>
		/// <returns>
		/// <para>Returns a list of mailboxes.</para>
		/// </returns>
		[Obsolete("This method uses the FIND ALL.MAILBOXES command as identifed in RFC 1730 and has been obsoleted by "
			+ "RFC 2060, it is recommended you use the listMailboxes command instead.")]
		public IEnumerator GetMailboxes()
		{
			ArrayList list = new ArrayList();
			lock(this)
			{
				string response = this.IssueCommand("FIND ALL.MAILBOXES *");
				StringTokenizer tokenizer = new StringTokenizer(response, "\r\n");
				while(tokenizer.HasMoreElements())
				{
					string line = tokenizer.NextElement();
					if(line != null)
						while(line.Length > 10)
					{
						line = line.Substring(10);
						list.Add(line);
						break;
					}
				}
			
				return list.GetEnumerator();
			}
		}

		/// <summary>
		/// <para>This method returns a list of mailboxes on the IMAP server.</para>
		/// </summary>
		/// <remarks></remarks>
		/// <returns>
		/// <para>Returns a list of mailboxes.</para>
		/// </returns>
		public IEnumerator ListMailboxes() 
		{
			return ListMailboxes(null, null);
		}

		/// <summary>
		/// <para>This method returns a list of mailboxes on the IMAP server as defined by the parameters.</para>
		/// </summary>
		/// <param name="mailbox">The starting mailbox for the search.</param>
		/// <param name="filter">The filter to apply to the mailbox search.</param>
		/// <remarks></remarks>
		/// <returns>
		/// <para>Returns a list of mailboxes.</para>
		/// </returns>
		public IEnumerator ListMailboxes(string mailbox, string filter) 
		{
			ArrayList list = new ArrayList();
			int id = 0;

			// Use the defaults for missing parameters.
			if(mailbox == null || mailbox.Length == 0)
				mailbox = "\"\"";
			if(filter == null || filter.Length == 0)
				filter = "*";

			string response = IssueCommand("LIST " + mailbox + " " + filter);
			StringTokenizer st = new StringTokenizer(response, CRLF);
			string terminator = "A" + (commandCount - 1) + " OK";

			while(st.HasMoreElements()) 
			{
				string line = st.NextElement();
				
				if(line.Trim().IndexOf(terminator) != -1)
					continue;

				// Take the last token of the line, a quoted one whole.
				id = line.EndsWith("\"") ? line.LastIndexOf("\"", line.Length - 2) : line.LastIndexOf(" ");
				line = line.Substring(id).Trim();

				// Remove the enclosing quotes.
				if(line.StartsWith("\"") && line.EndsWith("\"")) 
				{
					id = line.LastIndexOf("\"");
					line = line.Substring(1, id-1);
				}

				// Add the parsed string to the message.
				list.Add(line);
			}

			return list.GetEnumerator();
		}

		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public EmailMessage GetMessage(int index)
		{
			EmailMessage emailMessage = null;

			lock(this)
			{
				interrupted = false;
				string line = null;
			
				// Build the command.
				String tag = "A" + (this.commandCount++);
				String command = tag + " FETCH " + index + " (RFC822)";

				try
				{
					if (!this.IsConnected())
					{
						throw new ImapException("Not connected to IMAP server.");
					}
				
					this.output.Write(command + CRLF);
					ImapCommandSentEventArgs ev = new ImapCommandSentEventArgs(command);
					this.OnCommandSent(this, ev);

					// Get the return result.
					line = this.input.ReadLine();

					// Check to see if the request was OK.
					if(line.StartsWith(tag + " BAD ") || line.StartsWith(tag + " NO "))
						throw new ImapException(line);

					// Read the next line until the * message id FETCH is found; a NO or BAD reply ends the fetch.
					while(!line.StartsWith("* " + index + " FETCH"))
					{
						line = this.input.ReadLine();
						if(line.StartsWith(tag + " BAD ") || line.StartsWith(tag + " NO "))
							throw new ImapException(line);
					}

					// Pull the current byte count.
					int sIndex = line.IndexOf('{');
					int eIndex = line.IndexOf('}', sIndex);
					int byteCount = Convert.ToInt32(line.Substring(sIndex+1, eIndex-sIndex-1));

					// Create a new output buffer.
					MemoryStream baos = new MemoryStream();
					int pos = 0;

					// Loop until we receive the total byte count.
					while(pos < byteCount)
					{
						// Break if we're interrupted.
						if(this.interrupted) break;

						int b = this.input.ReadByte();

						baos.WriteByte((byte)b);
						pos++;
					}

					// Store the resultant EmailMessage
					emailMessage = new EmailMessage(baos.ToArray());

					// Notify the user of the result.
					ImapMessageRetrievedEventArgs ev2 = new ImapMessageRetrievedEventArgs(emailMessage);
					this.OnMessageRetrieved(this, ev2);

					// Read in the response to the fetch command
					for ( ; ; )
					{
						// Break if we're interrupted.
						if(this.interrupted) break;

						line = this.input.ReadLine();

						// Skip until we've hit the end of this response.
						if (line.StartsWith(tag + " OK"))
							break;
					}

					// Fire the data received event.
					ImapDataReceivedEventArgs ev3 = new ImapDataReceivedEventArgs(line);
					this.OnDataReceived(this, ev3);

					// Check to see if we should delete the message.
					while (this.delete && !this.interrupted)
					{
						this.DeleteMessage(index);
						break;
					}

					// Reset the connection after an interrupted transfer.
					if (this.interrupted)
					{
						this.Disconnect();
						this.Connect();
					}
				} 
				catch ( System.Exception e ) 
				{
					throw new ImapException(e.ToString());
				}
			}

			return emailMessage;
		}

		/// <summary>
		/// <para>This method is used to retrieve the headers of a message, given its index, on an IMAP server.</para>
		/// </summary>
		/// <remarks>
		/// <para>Typically the header includes the following information:</para>
		/// <para> To: Who the message is addressed to.</para>
		/// <para> From: Who sent the message.</para>
		/// <para> Date: The date the message was sent.</para>
		/// <para> X-MailerName: The name of the mailer the user used to send the email message.</para>
		/// <para> Subject: The subject of the email message.</para>
		/// <para> Message-ID: The message id of the email message.</para>
		/// </remarks>
		/// <param name="index">The index of the message you want to retrieve.</param>
		/// <returns>
		/// An enumeration containing all the MimeHeaders of the message.
		/// </returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public IEnumerator GetMessageHeaders(int index)
		{
			EmailMessage message = null;

			lock(this)
			{
				string line = null;

				// Build the command.
				String tag = "A" + (this.commandCount++);
				String command = tag + " FETCH " + index + " (RFC822.HEADER)";

				try
				{
					if (!this.IsConnected())
					{
						throw new ImapException("Not connected to IMAP server.");
					}
					this.output.Write(command + CRLF);
					ImapCommandSentEventArgs ev = new ImapCommandSentEventArgs(command);
					this.OnCommandSent(this, ev);

					// Get the return result.
					line = this.input.ReadLine();

					// Check to see if the request was OK.
					if(line.StartsWith(tag + " BAD ") || line.StartsWith(tag + " NO "))
						throw new ImapException(line);

					// Read the next line until the * message id FETCH is found; a NO or BAD reply ends the fetch.
					while (!line.StartsWith("* " + index + " FETCH"))
					{
						line = this.input.ReadLine();
						if(line.StartsWith(tag + " BAD ") || line.StartsWith(tag + " NO "))
							throw new ImapException(line);
					}

					// Parse out the body of the message header
					int sIndex = line.IndexOf('{');
					int eIndex = line.IndexOf('}', sIndex);
					int byteCount = Convert.ToInt32(line.Substring(sIndex+1, eIndex-sIndex-1));

					// Create a new output buffer.
					MemoryStream baos = new MemoryStream();
					int pos = 0;

					// Loop until we've read in all bytes from the buffer.
					while (pos < byteCount)
					{
						int element = this.input.ReadByte();
						baos.WriteByte((byte)element);
						pos++;
					}

					// Create an email message.
					message = new EmailMessage(baos.ToArray());

					// Notify the user of the result.
					ImapMessageRetrievedEventArgs ev2 = new ImapMessageRetrievedEventArgs(message);
					this.OnMessageRetrieved(this, ev2);

					// Read until the end of the request
					for ( ; ; )
					{
						line = this.input.ReadLine();

						if ( line.StartsWith(tag + " OK") )
							break;
					}

					// Notify the user of the data return.
					ImapDataReceivedEventArgs ev3 = new ImapDataReceivedEventArgs(line);					
					this.OnDataReceived(this, ev3);

					// We may want to delete the message
					while (this.delete)
					{
						this.DeleteMessage(index);
						break;
					}
				} 
				catch ( Exception e ) 
				{
					throw new ImapException(e.ToString());
				}
			}

			// Return the headers
			return message.GetHeaders();
		}

		/// <summary>
		/// <para>This method is used to retrieve the header of the given message by index, named by the given name.
		/// </para>
		/// </summary>
		/// <param name="index">The index of the message you want to retrieve.</param>
		/// <param name="name">The name of the header you want to retrieve.</param>
		/// <returns>
		/// Returns a MimeHeader.
		/// </returns>
		public MimeHeader GetMessageHeader(int index, string name)
		{
			MimeHeader mimeHeader = null;
			if (name == null)
			{
				throw new ImapException("Invalid header name: " + name);
			}

			name = name.ToLower();
			IEnumerator enumerator = this.GetMessageHeaders(index);
			while(enumerator.MoveNext()) 
			{
				MimeHeader header = (MimeHeader)enumerator.Current;
				if(header.Name.ToLower().Equals(name))
				{
					mimeHeader = header;
					break;
				}
			}

			return mimeHeader;
		}

		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void Append(string mailbox, IEnumerator messages)
		{
			lock(this)
			{
				while(messages.MoveNext()) Append(mailbox, (EmailMessage)messages.Current);
			}
		}

		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void Append(string mailbox, EmailMessage message)
		{
			String tag = "A" + (this.commandCount++);
			StringBuilder response = new StringBuilder();

			mailbox = Quote(mailbox);

			try
			{
				byte[] data = message.GetMessage();

				String command = tag + " APPEND " + mailbox 
					+ " {" + data.Length + "}";

				output.Write(command + CRLF);
				output.Flush();

				ImapCommandSentEventArgs ev = new ImapCommandSentEventArgs(command);
				OnCommandSent(this, ev);

				String line = input.ReadLine();
				response.Append(line + CRLF);
				if (line.StartsWith(tag + " BAD ") || line.StartsWith(tag + " NO "))
					throw new ImapException(line);

				// Send the message literal.
				output.Write(data, 0, data.Length);
				output.Write(CRLF);
				output.Flush();

				// Read up to the tagged reply.
				do
				{
					line = input.ReadLine();
					response.Append(line + CRLF);
				} while (!line.StartsWith(tag + " "));
				if (line.StartsWith(tag + " BAD "))
				   throw new ImapException(line);
				else if (line.StartsWith(tag + " NO "))
				   throw new ImapException(line);
			}
			catch(Exception e)
			{
				throw new ImapException(e.Message, e);
			}
		}

		/// <summary>
		/// <para>This method sets the delete flag on a message.</para>
		/// </summary>
		/// <param name="index">The index of the message you want to delete on the server.</param>
		/// <returns>Returns nothing.</returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void DeleteMessage(int index) 
		{
			Store(index, FLAG_MODE_ADD, FLAG_DELETED);
		}

		/// <summary>
		/// <para>This method sets the delete flag on a range of messages.</para>
		/// </summary>
		/// <param name="startIndex">The start index of the message you want to delete on the server.</param>
		/// <param name="endIndex">The end index of the message you want to delete on the server.</param>
		/// <returns>Returns nothing.</returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void DeleteMessage(int startIndex, int endIndex)
		{
			Store(startIndex, endIndex, FLAG_MODE_ADD, FLAG_DELETED);
		}

		/// <summary>
		/// <para>This method is used to expunge messages from the server.</para>
		/// </summary>
		/// <returns>Returns nothing.</returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void Expunge()
		{
			this.IssueCommand("EXPUNGE");
		}

		/// <summary>
		/// <para>This method is used to create mailboxes on the server.</para>
		/// </summary>
		/// <param name="mailbox">The name of the mailbox to create on the server.</param>
		/// <returns>Returns nothing.</returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void CreateMailbox(string mailbox)
		{
			this.IssueCommand("CREATE " + Quote(mailbox));
		}

		/// <summary>
		/// <para>This method is used to delete mailboxes on the server.</para>
		/// </summary>
		/// <param name="mailbox">The name of the mailbox to delete from the server.</param>
		/// <returns>Returns nothing.</returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void DeleteMailbox(string mailbox)
		{
			this.IssueCommand("DELETE " + Quote(mailbox));
		}

		/// <summary>
		/// <para>This method is used to rename mailboxes on the server.</para>
		/// </summary>
		/// <param name="mailbox">The name of the mailbox to rename on the server.</param>
		/// <param name="newMailbox">The new name of the mailbox on the server.</param>
		/// <returns>Returns nothing.</returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void RenameMailbox(string mailbox, string newMailbox)
		{
			this.IssueCommand("RENAME " + Quote(mailbox) + " " + Quote(newMailbox));
		}

		/// <summary>
		/// <para>This method is used to select mailboxes on the server.</para>
		/// </summary>
		/// <param name="mailbox">The name of the mailbox to select on the server.</param>
		/// <returns>Returns nothing.</returns>
		/// <exception cref=" ImapException "/>
		/// <exception cref=" ImapEvent "/>
		public void SelectMailbox(string mailbox)
		{
			lock(this)
			{
				this.IssueCommand("SELECT " + Quote(mailbox));
				this.CurrentMailbox = mailbox;
			}
		}

		/// <summary>
		/// Checks to see if the current IMAP connection is authenticated.
		/// </summary>
		/// <returns>Returns true if authenticated; otherwise, returns false.</returns>
		public bool Authenticated
		{
			get
			{
				lock(this)
				{
					return this.authenticated;
				}
			}
		}

		/// <summary>
		/// Gets/Sets the username used to log in to the Proxy server.
		/// </summary>
		[Description("Gets/Sets the username used to log in to the Proxy server."), Category("Proxy")]
		public string ProxyUsername
		{
			get
			{
				lock(this) 
				{
					return this.proxyUser;
				}
			}
			set 
			{
				lock (this) 
				{ 
					this.proxyUser = value; 
				}
			}
		}

		/// <summary>
		/// Gets/Sets the password used to log in to the Proxy server.
		/// </summary>
		[Description("Gets/Sets the password used to log in to the Proxy server."), Category("Proxy")]
		public string ProxyPassword
		{
			get 
			{
				lock(this) 
				{
					return this.proxyPassword;
				}
			}
			set 
			{
				lock (this) 
				{ 
					this.proxyPassword = value; 
				}
			}
		}

		/// <summary>
		/// Gets/Sets the port of the Proxy server.
		/// </summary>
		[Description("Gets/Sets the port of the Proxy server."), Category("Proxy")]
		public int ProxyPort
		{
			get
			{
				lock (this)
				{
					return this.proxyPort;
				}
			}
			set
			{
				lock (this)
				{
					this.proxyPort = value;
				}
			}
		}
	
		/// <summary>
		/// Gets/Sets the hostname or IP address of the Proxy server.
		/// </summary>
		[Description("Gets/Sets the hostname or IP address of the Proxy server."), Category("Proxy")]
		public string ProxyHostname
		{
			get
			{
				lock (this)
				{
					return this.proxyHost;
				}
			}
			set
			{
				lock (this)
				{
					this.proxyHost = value;
				}
			}
		}

		/// <summary>
		/// Gets/Sets the type of Proxy server.
		/// </summary>
		[Description("Gets/Sets the type of Proxy server."), Category("Proxy")]
		public ProxyTypes ProxyType
		{
			get
			{
				lock (this)
				{
					return this.proxyTypes;
				}
			}
			set
			{
				lock (this)
				{
					this.proxyTypes = value;
				}
			}
		}

		/// <summary>
		/// Gets/Sets the hostname or IP address of the IMAP server.
		/// </summary>
		[Description("Gets/Sets the hostname or IP address of the IMAP server."), Category("Connection")]
		public string Hostname
		{
			get
			{
				lock(this) 
				{
					return this.hostname;
				}
			}
			set 
			{
				lock (this) 
				{ 
					this.hostname = value; 
				}
			}
		}

		/// <summary>
		/// Gets/Sets the port number of the IMAP server.
		/// </summary>
		[Description("Gets/Sets the port number of the IMAP server."), Category("Connection")]
		public int Port
		{
			get
			{
				lock(this) 
				{
					return this.port;
				}
			}
			set 
			{
				lock (this) 
				{ 
					this.port = value; 
				}
			}
		}

		/// <summary>
		/// Gets/Sets the Username used to retrieve messages from the IMAP server.
		/// </summary>
		[Description("Gets/Sets the Username used to retrieve messages from the IMAP server."), Category("Connection")]
		public string Username
		{
			get
			{
				lock(this) 
				{
					return this.username;
				}
			}
			set 
			{
				lock (this) 
				{ 
					this.username = value; 
				}
			}
		}

		/// <summary>
		/// Gets/Sets the Password used to retrieve messages from the IMAP server.
		/// </summary>
		[Description("Gets/Sets the Password used to retrieve messages from the IMAP server."), Category("Connection")]
		public string Password
		{
			get
			{
				lock(this) 
				{
					return this.password;
				}
			}
			set 
			{
				lock (this) 
				{ 
					this.password = value; 
				}
			}
		}

		/// <summary>
		/// Gets/Sets the current mail box.
		/// </summary>
		[Description("Gets/Sets the current mail box."), Category("IMAPServer")]
		public string CurrentMailbox
		{
			get
			{
				lock(this) 
				{
					return this.currentMailbox;
				}
			}
			set 
			{
				lock (this) 
				{ 
					this.currentMailbox = value; 
				}
			}
		}

		/// <summary>
		/// Gets/Sets the current command count.
		/// </summary>
		[Description("Gets/Sets the current command count."), Category("IMAPServer")]
		public int CommandCount
		{
			get 
			{
				lock(this) 
				{
					return this.commandCount;
				}
			}
			set 
			{
				lock(this) 
				{
					this.commandCount = value;
				}
			}
		}

		/// <summary>
		/// Gets/Sets the Socket Timeout parameter for the IMAP server.
		/// </summary>
		[Description("Gets/Sets the Socket Timeout parameter for the IMAP server."), Category("Connection")]
		public int Timeout
		{
			get
			{
				lock(this) 
				{
					return this.timeout;
				}
			}
			set 
			{
				lock(this) 
				{
					this.timeout = value;
				}
			}
		}

		/// <summary>
		/// Gets/Sets the Imap debug flag.
		/// </summary>
		[Description("Gets/Sets the Imap debug flag."), Category("Data")]
		public bool Debug
		{
			get 
			{
				lock(this) 
				{
					return this.debug;
				}
			}
			set 
			{
				lock(this) 
				{
					this.debug = value;
				}
			}
		}

		/// <summary>
		/// Gets/Sets the debug output stream.
		/// </summary>
		[Description("Gets/Sets the debug output stream."), Category("Data")]
		public Stream DebugStream
		{
			get 
			{
				lock(this) 
				{
					return this.stream;
				}
			}
			set 
			{
				lock(this) 
				{
					this.stream = value;
				}
			}
		}

		public string LicenseKey
		{
			get 
			{
				return licenseKey;
			}
			set 
			{
				licenseKey = value;
			}
		}

		/// <summary>
		/// Gets/Sets the Delete flag used to delete messages from IMAP server.
		/// </summary>
		[Description("Gets/Sets the Delete flag used to delete messages from IMAP server."), Category("IMAPServer")]
		public bool DeleteMessages
		{
			get
			{
				lock(this) 
				{
					return this.delete;
				}
			}
			set 
			{
				lock (this) 
				{ 
					this.delete = value; 
				}
			}
		}

		/// <summary>
		/// Method determines whether or not we are conneted to the IMAP server.
		/// </summary>
		/// <returns>Returns true if connected, false otherwise.</returns>
		public bool IsConnected()
		{
			if(this.input != null)
				return true;
			return false;
		}

		/// <summary>
		/// Gets/Sets the authorization mode for the IMAP server.
		/// </summary>
		[Description("Gets/Sets the authorization mode for the IMAP server."), Category("Connection")]
		public int AuthMode
		{
			get
			{
				return this.authMode;
			}
			set
			{
				this.authMode = value;
			}
		}

		/// <summary>
		/// <para>Method returns the output stream for the IMAP response.</para>
		/// </summary>
		/// <remarks></remarks>
		/// <returns>Returns an output stream for the IMAP response.</returns>
		public ImapOutputStream GetOutputStream()
		{
			return this.output;
		}

		protected void OnConnected(object sender, ImapConnectedEventArgs e)
		{
			if (this.connectedEvent != null)
				connectedEvent(sender, e);
		}

		protected void OnDisconnected(object sender, ImapDisconnectedEventArgs e)
		{
			if (this.disconnectedEvent != null)
				disconnectedEvent(sender, e);
		}

		protected void OnDataReceived(object sender, ImapDataReceivedEventArgs e)
		{
			if (this.dataReceivedEvent != null)
				dataReceivedEvent(sender, e);
		}

		protected void OnCommandSent(object sender, ImapCommandSentEventArgs e)
		{
			if (this.commandSentEvent != null)
				commandSentEvent(sender, e);
		}

		protected void OnMessageRetrieved(object sender, ImapMessageRetrievedEventArgs e)
		{
			if (this.messageRetreivedEvent != null)
				messageRetreivedEvent(sender, e);
		}

		private ConnectedEventHandler connectedEvent;
		public event ConnectedEventHandler ConnectedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.connectedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.connectedEvent -= value;
			}
		}
		private DisconnectedEventHandler disconnectedEvent;
		public event DisconnectedEventHandler DisconnectedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.disconnectedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.disconnectedEvent -= value;
			}
		}
		private DataReceivedEventHandler dataReceivedEvent;
		public event DataReceivedEventHandler DataReceivedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.dataReceivedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.dataReceivedEvent -= value;
			}
		}
		private CommandSentEventHandler commandSentEvent;
		public event CommandSentEventHandler CommandSentEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.commandSentEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.commandSentEvent -= value;
			}
		}
		private MessageRetrievedEventHandler messageRetreivedEvent;
		public event MessageRetrievedEventHandler MessageRetrievedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.messageRetreivedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.messageRetreivedEvent -= value;
			}
		}

		public delegate void ConnectedEventHandler (object sender, ImapConnectedEventArgs e);
		public delegate void DisconnectedEventHandler (object sender, ImapDisconnectedEventArgs e);
		public delegate void DataReceivedEventHandler (object sender, ImapDataReceivedEventArgs e);
		public delegate void CommandSentEventHandler (object sender, ImapCommandSentEventArgs e);
		public delegate void MessageRetrievedEventHandler (object sender, ImapMessageRetrievedEventArgs e);

		private Socket GetProxy(IPEndPoint hostEndPoint) 
		{
			ProxySocket ps = new ProxySocket(AddressFamily.InterNetwork, SocketType.Stream, 
				ProtocolType.Tcp, this.proxyUser, this.proxyPassword);
			ps.ProxyType = this.ProxyType;
			ps.ProxyEndPoint = new IPEndPoint(ProxySocket.Resolve(this.proxyHost), proxyPort);
			ps.Connect(hostEndPoint);

			return ps;
		}

		private void OnDataReceivedEvent(object sender, ImapDataReceivedEventArgs e) 
		{
			byte[] bytes = ENC.GetBytes(e.Response);

			while(this.Debug) 
			{
				this.DebugStream.Write(bytes, 0, bytes.Length);
				break;
			}
		}

		private void OnCommandSentEvent(object sender, ImapCommandSentEventArgs e) 
		{
			string text = e.Command;

			// Keep the login credentials out of the debug output.
			int space = text.IndexOf(' ');
			if (space != -1 && text.Substring(space + 1).StartsWith("LOGIN "))
				text = text.Substring(0, space) + " LOGIN ********";

			byte[] bytes = ENC.GetBytes(text + "\r\n");

			if (this.Debug)
				this.DebugStream.Write(bytes, 0, bytes.Length);
		}
	}
	
}
