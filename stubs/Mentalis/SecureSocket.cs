// Stand-in for Org.Mentalis.Security.Ssl.SecureSocket and SecurityOptions of the Mentalis Security
// Library, which can't be had: only the members the e-mail SSL classes call, handing the TLS work on
// to System.Net.Security.SslStream.
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Org.Mentalis.Security.Certificates;

namespace Org.Mentalis.Security.Ssl
{
	/// <summary>
	/// A TCP socket that speaks TLS as a client once its <see cref="SecurityOptions"/> ask for a
	/// protocol: at once on <see cref="Connect"/>, or later (STARTTLS) on <see cref="ChangeSecurityProtocol"/>.
	/// </summary>
	public class SecureSocket
	{
		private readonly Socket socket;
		private SecurityOptions options;
		private SslStream ssl;

		/// <summary>Creates an unconnected socket with the given security options.</summary>
		public SecureSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, SecurityOptions options)
		{
			this.socket = new Socket(addressFamily, socketType, protocolType);
			this.options = options;
		}

		/// <summary>The underlying plain socket.</summary>
		protected Socket InternalSocket
		{
			get { return socket; }
		}

		/// <summary>The name the server's certificate is checked against.</summary>
		public string CommonName
		{
			get { return options.CommonName; }
		}

		/// <summary>Connects, and does the TLS handshake if the options name a protocol.</summary>
		public void Connect(EndPoint remoteEP)
		{
			socket.Connect(remoteEP);
			if (options.Protocol != SecureProtocol.None)
				StartTls();
		}

		/// <summary>Takes new options; a protocol on a plain connection starts TLS on it now.</summary>
		public void ChangeSecurityProtocol(SecurityOptions options)
		{
			this.options = options;
			if (options.Protocol != SecureProtocol.None && ssl == null)
				StartTls();
		}

		/// <summary>Receives what is there, up to the buffer's length; 0 at the end of the stream.</summary>
		public int Receive(byte[] buffer)
		{
			return Receive(buffer, 0, buffer.Length, SocketFlags.None);
		}

		/// <summary>Receives what is there, up to size bytes; 0 at the end of the stream.</summary>
		public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			if (ssl != null)
				return ssl.Read(buffer, offset, size);
			return socket.Receive(buffer, offset, size, socketFlags);
		}

		/// <summary>Sends all size bytes.</summary>
		public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			if (ssl != null)
				ssl.Write(buffer, offset, size);
			else
				for (int sent = 0; sent < size; )
					sent += socket.Send(buffer, offset + sent, size - sent, socketFlags);
			return size;
		}

		/// <summary>Closes the TLS session and the socket.</summary>
		public void Close()
		{
			if (ssl != null)
				ssl.Close();
			socket.Close();
		}

		private void StartTls()
		{
			ssl = new SslStream(new NetworkStream(socket, false), false, Verify);
			// Ssl3 and Tls1 mean "this version or a later one": ask for the framework's current versions.
			ssl.AuthenticateAsClient(options.CommonName, null, SslProtocols.None, false);
		}

		private bool Verify(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			bool valid;
			switch (options.VerificationType)
			{
				case CredentialVerification.None:
					valid = true;
					break;
				case CredentialVerification.AutoWithoutCName:
					valid = (errors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None;
					break;
				case CredentialVerification.Manual:
					valid = false;
					break;
				default:
					valid = errors == SslPolicyErrors.None;
					break;
			}
			if (options.Verifier != null && certificate != null)
			{
				VerifyEventArgs e = new VerifyEventArgs(valid);
				options.Verifier(this, new Certificate(certificate), new CertificateChain(certificate), e);
				valid = e.Valid;
			}
			return valid;
		}
	}

	/// <summary>The options of a <see cref="SecureSocket"/>.</summary>
	public class SecurityOptions
	{
		/// <summary>Creates options for the given protocol.</summary>
		public SecurityOptions(SecureProtocol protocol)
		{
			Protocol = protocol;
		}

		/// <summary>The protocol; None keeps the connection plain.</summary>
		public SecureProtocol Protocol { get; set; }

		/// <summary>The cipher suites asked for (the framework chooses its current secure ones).</summary>
		public SslAlgorithms AllowedAlgorithms { get; set; }

		/// <summary>The side of the connection (only Client is done).</summary>
		public ConnectionEnd Entity { get; set; }

		/// <summary>How the server's certificate is verified.</summary>
		public CredentialVerification VerificationType { get; set; }

		/// <summary>Extra options.</summary>
		public SecurityFlags Flags { get; set; }

		/// <summary>The name the server's certificate must carry.</summary>
		public string CommonName { get; set; }

		/// <summary>Called with the server's certificate after the verification; it may change the verdict.</summary>
		public CertVerifyEventHandler Verifier { get; set; }
	}

	/// <summary>The verdict on a certificate, handed to a <see cref="CertVerifyEventHandler"/>.</summary>
	public class VerifyEventArgs : EventArgs
	{
		/// <summary>Creates the arguments with the verdict reached so far.</summary>
		public VerifyEventArgs(bool valid)
		{
			Valid = valid;
		}

		/// <summary>Whether the certificate is accepted.</summary>
		public bool Valid { get; set; }
	}

	/// <summary>The arguments of a <see cref="CertRequestEventHandler"/> (client certificates are not done).</summary>
	public class RequestEventArgs : EventArgs
	{
	}
}
