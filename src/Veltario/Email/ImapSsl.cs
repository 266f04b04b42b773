using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Org.Mentalis.Security.Ssl;

namespace Veltario.Email
{	
	/// <summary>
    /// The ImapSsl class is the encrypted version of the Imap class. This
    /// class uses SecureSocket and SecureStreams to encrypt the commands
    /// and data that are sent across the network. The ImapSsl class
    /// implements both explicit and implicit forms of the SSL
    /// specification, which the ImapSsl class defines as the enumerations
    /// IMPLICIT_SSL and STARTTLS. The class defaults to using implicit SSL
    /// and connecting over port 993, the port that is reserved by the IANA
    /// for encrypted IMAP connections.
	///
    /// The code that follows demonstrates how to use the this class to
    /// recover a user's inbox using explicit SSL:<BR>
    /// 
    /// <blockquote class="code">
    /// String host = "imap.somewhere.example";
    /// String username = "user";
    /// String password = "pass";
    /// 
    /// // create a new imap object
    /// ImapSsl imap = new ImapSsl();
    /// 
    /// // add event handlers
    /// imap.ImapDataSent += new ImapDataEventHandler(HandleImapDataSent);
    /// imap.ImapDataReceived += new ImapDataEventHandler(ImapDataReceived);
    /// imap.ImapConnected += new ImapConnectedEventHandler(ImapConnected);
    /// imap.ImapDisconnected += new ImapDisconnectedEventHandler(ImapDisconnected);
    /// imap.ImapMessageReceived += new ImapMessageEventHandler(ImapMessageReceived);
    /// imap.ImapHeaderReceived += new ImapHeaderEventHandler(ImapHeaderReceived);
    /// imap.ImapBodyStructureReceived += new ImapBodyStructureEventHandler(ImapBodyStructureReceived);
    /// imap.ImapMultipartMessageReceived += new ImapMultipartMessageEventHandler(ImapMultipartMessageReceived);
    /// 
    /// // set connection type
    /// imap.CurrentConnectionType = ImapSsl.ConnectionType.STARTTLS;
    /// 
    /// // connect to the host
    /// imap.connect(host, username, password);
    /// 
    /// // get inbox information
    /// int numRecent = imap.getRecentCount();
    /// int numMsgs = imap.getMessageCount();
    /// 
    /// // get all messages in inbox
    /// imap.setMailbox("INBOX");
    /// imap.getMessages(1, numMsgs);
    /// 
    /// // disconnect from the host
    /// imap.disconnect();
    /// </blockquote>
	///
    /// Note the assignment to CurrentConnectionType. The property
    /// defaults to ImapSsl.ConnectionType.IMPLICIT_SSL.
	/// </summary>
    [Serializable]
    public class ImapSsl : Imap
    {
        /// <summary>The default port for the ImapSsl connections.</summary>
        public const int DEFAULT_PORT = 993;
 		/// <summary>Specifies whether implicit SSL or STARTTLS is used.</summary>
        public enum ConnectionType { IMPLICIT_SSL, STARTTLS };

        /// <summary>Gets or sets if implicit SSL is used.</summary>
        public ConnectionType CurrentConnectionType
        {
            get => mode;
            set => mode = value;
        }
        
        /// <summary>Creates a new Imap object.</summary>
        public ImapSsl(System.ComponentModel.IContainer container) : base(container)
        {
            Port = DEFAULT_PORT;
        }

        /// <summary>Creates a new Imap object.</summary>
        public ImapSsl()
        {
            Port = DEFAULT_PORT;
        }

        /// <summary>
        /// Creates a new ImapSsl object. Upon creation, the ImapSsl object
        /// will immediately attempt to connect to the specified Imap server
        /// and logon with the given username and password. For basic IMAP
        /// connections that use plaintext passwords, this call will throw an
        /// ImapException. For more information about what exceptions can be
        /// thrown by this method, see the connect method.
        /// </summary>
        ///
        /// <param name="hostname">the hostname of the IMAP server.
        /// <param name="username">the username to login as.</param>
        /// <param name="password">the password associated with the username.</param>
        /// </param>
        /// <seealso cref="Connect">
        public ImapSsl(string hostname, string username, string password) : this(hostname, DEFAULT_PORT, username, password)
        {
        }

        /// <summary>
        /// Creates a new ImapSsl object. Upon creation, the ImapSsl object
        /// will immediately attempt to connect to the specified Imap server
        /// and logon with the given username and password. For basic IMAP
        /// connections that use plaintext passwords, this call will throw an
        /// ImapException. For more information about what exceptions can be
        /// thrown by this method, see the connect method.
        /// </summary>
        ///
        /// <param name="hostname">the hostname of the IMAP server.
        /// <param name="port">the port to connect on.</param>
        /// <param name="username">the username to login as.</param>
        /// <param name="password">the password associated with the username.</param>
        /// </param>
        /// </summary>
        /// <seealso cref="Connect">
        public ImapSsl(string hostname, int port, string username, string password)
            :base(hostname, username, password)
        {
            Port = port;
        }

        /// <summary>
        /// Connects to the IMAP server as specified in the constructor. This
        /// method will send LOGIN and SELECT commands to the server for
        /// plaintext connections for authentication purposes. If the
        /// authentication scheme of this class is changed to Imap.AUTH_CRAM_MD5,
        /// the AUTHENTICATE CRAM-MD5 command will be used instead of the 
        /// LOGIN. If a login/logout error occurs, ImapException will be
        /// thrown. 
        /// </summary>
        public override void Connect()
        {
			ValidateLicense();
            try
            {
                SecurityOptions options;

                // implicit to start with
                options = new SecurityOptions(SecureProtocol.None);
                options.AllowedAlgorithms = SslAlgorithms.SECURE_CIPHERS;
                options.Entity = ConnectionEnd.Client;
                options.VerificationType = CredentialVerification.Auto;
                options.Flags = SecurityFlags.Default;
                options.CommonName = Hostname;
                if (mode == ConnectionType.IMPLICIT_SSL)
				{
					// set up the protocol
					options.Protocol = SecureProtocol.Tls1;
				}

				// create the client
				client = new SocketSsl(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, options);
				IPAddress ipAddress = null;
                IPHostEntry hostEntry = Dns.Resolve(Hostname);
                IPAddress [] addr = hostEntry.AddressList;
                ipAddress = addr[0];
            
                IPEndPoint endPoint = new IPEndPoint(ipAddress, Port);
				// connect to the remote host
				client.Connect(endPoint);

				// setup datastreams
				input = new SecureImapInputStream(client, this, client.GetSocket());
				output = new SecureImapOutputStream(client, this, client.GetSocket());

				OnConnected(this, new ImapConnectedEventArgs(Hostname, Port));

                // parse the OK
				string response = input.ReadLine();
				ImapDataReceivedEventArgs ide = new ImapDataReceivedEventArgs(response);
				OnDataReceived(this, ide);

                if (mode == ConnectionType.STARTTLS)
                {
                    IssueCommand("STARTTLS");
					// set up the protocol
					options.Protocol = SecureProtocol.Tls1;
                    client.ChangeSecurityProtocol(options);
                }

                // are we doing a authenticate cram-md5?
                if (AuthMode == AUTH_CRAM_MD5) loginCRAMMD5();
                else LoginPASS();

                // select the inbox
                IssueCommand("SELECT INBOX");
                CurrentMailbox = "INBOX";
            }
            catch(System.Exception e)
            {
                // A failed handshake, login or SELECT leaves no open connection behind.
                if (client != null) client.Close();
                input = null;
                output = null;
                throw new ImapException(e.Message, e);
            }
        }

        /// <summary>
        /// Disconnects from the IMAP server. If the client is already
        /// disconnected, this method will throw an ImapException.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                lock(this) 
                {
                    IssueCommand("CLOSE");
                    IssueCommand("LOGOUT");
                    client.Close();
                }
            }
            catch(System.NullReferenceException)
            {
                throw new ImapException("IMAP client already disconnected");
            }
            catch(System.Exception e)
            {
                throw new ImapException(e.Message, e);
            }
            finally
            {
                output = null;
                input = null;

                OnDisconnected(this, new ImapDisconnectedEventArgs(Hostname));
            }
        }

		// private members
		private SocketSsl client = null;
		private ConnectionType mode = ConnectionType.IMPLICIT_SSL;
    }
}
