/*
 * Connects a POP3 client over TLS, either encrypted from the first byte (implicit SSL, port 995 by
 * default) or plain until the STLS command. Connect builds the secure socket, wraps it in the two
 * secure stream classes, reads the greeting, upgrades the connection if asked and then logs in.
 * Those streams send every Read and Write through the SecureSocket instead of the plain socket
 * given to their NetworkStream base.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Org.Mentalis.Security.Ssl;

namespace Veltario.Email
{
	[Serializable()]
	public class PopSsl : Pop
	{
		public const int DEFAULT_PORT = 995;

		public enum ConnectionType
		{
			IMPLICIT_SSL,
			STARTTLS
		}

		/// <summary>
		/// Must be set before Connect, which reads it to decide when the handshake happens.
		/// </summary>
		public ConnectionType CurrentConnectionType {
			get { return this.mode; }
			set { this.mode = value; }
		}

		private SocketSsl client = null;
		private ConnectionType mode = ConnectionType.IMPLICIT_SSL;

		public PopSsl(IContainer container) : base(container)
		{
			Port = DEFAULT_PORT;
		}

		public PopSsl() : base()
		{
			Port = DEFAULT_PORT;
		}

		public PopSsl(string hostname, string username, string password) : this (hostname, DEFAULT_PORT, username, password)
		{
		}
			public PopSsl(string hostname, int port, string username, string password) : base (hostname, username, password)
		{
			Port = port;
		}

		public override void Connect()
		{
			string response = null;

			VerifyLicense();
			
			try
			{
				// Starting from SecureProtocol.None keeps the socket plain; only the protocol
				// chosen below turns on TLS.
				SecurityOptions options = new SecurityOptions(SecureProtocol.None);
				options.AllowedAlgorithms = SslAlgorithms.SECURE_CIPHERS;
				options.Entity = ConnectionEnd.Client;
				options.VerificationType = CredentialVerification.Auto;
				options.Flags = SecurityFlags.Default;
				options.CommonName = Hostname;
				// Implicit SSL handshakes as part of the connect, so the protocol is set before
				// the socket is created.
				if (this.mode == ConnectionType.IMPLICIT_SSL)
					options.Protocol = SecureProtocol.Tls1;
			
				this.client = new SocketSsl(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, options);
				
				IPAddress ip = null;
				IPHostEntry hostEntry = Dns.Resolve(Hostname);
				IPAddress[] addresses = hostEntry.AddressList;
				ip = addresses[0];

				IPEndPoint ipe = new IPEndPoint(ip, Port);
				this.client.Connect(ipe);

				// Both streams share one SecureSocket; the raw Socket goes to the NetworkStream
				// base, which also sets the socket timeouts.
				this.input = new SecurePopInputStream(this.client, this, this.client.GetSocket());
				this.output = new SecurePopOutputStream(this.client, this, this.client.GetSocket());
				
				OnConnected(this, new PopConnectedEventArgs(Hostname, Port));

				response = this.input.ReadLine();

				OnDataReceived(this, new PopDataReceivedEventArgs(response));

				// In STARTTLS mode the greeting above arrived in plain text; after STLS the same
				// socket is switched to TLS with the same options.
				if (this.mode == ConnectionType.STARTTLS) 
				{
					IssueCommand("STLS");
					options.Protocol = SecureProtocol.Tls1;
					this.client.ChangeSecurityProtocol(options);
				}

				// The loop body runs once; the greeting is handed to the login step because APOP
				// (RFC 1939) builds its digest from the timestamp in it.
				while (true) 
				{
					if (this.AuthMode == AUTH_APOP) 
					{
						LoginAPOP(response);
					}
					else 
					{
						LoginPASS(response);
					}
					break;
				}
			}
			catch (Exception e) 
			{
				// a failed handshake or login leaves no open connection behind
				if (this.client != null) this.client.Close();
				this.input = null;
				this.output = null;
				throw new PopException(e.Message, e);
			}
		}

		public override void Disconnect()
		{
			try 
			{
				// A NullReferenceException, as when client is null, is reported as already
				// disconnected; finally always clears the streams and raises Disconnected, even
				// when QUIT fails.
				lock (this) 
				{
					IssueCommand("QUIT");
					client.Close();
				}
			}
			catch (NullReferenceException) 
			{
				throw new PopException("POP client already disconnected");
			}
			catch (Exception e) 
			{
				throw new PopException(e.Message, e);
			}
			finally 
			{
				output = null;
				input = null;
				OnDisconnected(this, new PopDisconnectedEventArgs(Hostname));
			}
		}
	}

	public class SecurePopInputStream : PopInputStream
	{
		protected SecureSocket Connection
		{
			get { lock (this) { return this.connection; } }
			set { lock (this) { this.connection = value; } }
		}

		private SecureSocket connection;
		public SecurePopInputStream(SecureSocket connection, Pop pop, Socket client) : base(pop, client)
		{
			this.connection = connection;
		}

		/// <summary>
		/// Before login, gathers 1024-byte receives until the text ends in CRLF and returns it with
		/// the CRLF kept: chunks "+OK ready\r" and "\n" give "+OK ready\r\n". After login the base
		/// class reads the line and strips its ending. A receive of zero bytes before CRLF means
		/// the server closed the connection.
		/// </summary>
		public override string ReadLine() 
		{
			if (this.Pop.Authenticated) 
			{
				return base.ReadLine();
			}
			
			StringBuilder sb = new StringBuilder();
			byte[] buffer = new byte[1024];
			int bytes = this.Connection.Receive(buffer);
			while (bytes > 0) 
			{
				string response = (sb.Append(Encoding.ASCII.GetString(buffer, 0, bytes))).ToString();

				if (EndsWithTerminator(response)) 
				{
					break;
				}

				bytes = this.Connection.Receive(buffer);
			}
			if (bytes <= 0) 
			{
				throw new System.IO.IOException("Connection closed by the server.");
			}

			return sb.ToString();
		}

		public override int Read(byte[]buffer, int offset, int size)
		{
			return this.Connection.Receive(buffer, offset, size, SocketFlags.None);
		}

		public override void Write(byte[]buffer, int offset, int size)
		{
			this.Connection.Send(buffer, offset, size, SocketFlags.None);
		}

		protected bool EndsWithTerminator(string response)
		{
			return response.EndsWith("\r\n");
		}
	}

	public class SecurePopOutputStream : PopOutputStream
	{
		protected SecureSocket Connection
		{
			get { lock (this) { return this.connection; } }
			set { lock (this) { this.connection = value; } }
		}

		private SecureSocket connection;
		public SecurePopOutputStream(SecureSocket connection, Pop pop, Socket client) : base(pop, client)
		{
			this.connection = connection;
		}

		public override int Read(byte[]buffer, int offset, int size)
		{
			return this.Connection.Receive(buffer, offset, size, SocketFlags.None);
		}

		public override void Write(byte[]buffer, int offset, int size)
		{
			this.Connection.Send(buffer, offset, size, SocketFlags.None);
		}
	}
}
