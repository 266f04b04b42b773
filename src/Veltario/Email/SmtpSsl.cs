using System;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;

using Org.Mentalis.Security.Ssl;
using Org.Mentalis.Security.Certificates;

namespace Veltario.Email
{
	/// <summary>
	/// Summary description for SmtpSsl.
	/// </summary>
	[Serializable()]
	public class SmtpSsl : Smtp
	{
		public const int DEFAULT_PORT = 465; 

		private ConnectionType mode = ConnectionType.IMPLICIT_SSL;
		private SocketSsl client = null;

        public override void Connect()
        {
            IPAddress ip = null;

			this.ValidateLicense();

            try
            {

				SecurityOptions options = new SecurityOptions(SecureProtocol.None);

				options.AllowedAlgorithms = SslAlgorithms.SECURE_CIPHERS;
				options.Entity = ConnectionEnd.Client;
				options.VerificationType = CredentialVerification.Auto;
				options.Verifier = new CertVerifyEventHandler(this.OnVerify);

				while (true) 
				{
					options.Flags = SecurityFlags.Default;
					options.CommonName = this.Hostname;
 
					if (this.mode == SmtpSsl.ConnectionType.IMPLICIT_SSL)
						options.Protocol = SecureProtocol.Tls1;

					this.client = new SocketSsl(AddressFamily.InterNetwork, 
												SocketType.Stream, 
												ProtocolType.Tcp, 
												options);

					IPHostEntry host = Dns.Resolve(this.Hostname);
					IPAddress[] addrs = host.AddressList;

					ip = addrs[0];

					IPEndPoint remoteEP = new IPEndPoint(ip, this.Port);

					this.client.Connect(remoteEP);   
					this.input = new SecureSmtpInputStream(this.client, this, this.client.GetSocket());
					this.output = new SecureSmtpOutputStream(this.client, this, this.client.GetSocket());
					this.OnConnected(this, new SmtpConnectedEventArgs(this.Hostname, this.Port));
						
					this.ReadResponse();

					string hAddress = null;
					
					if (this.heloAddress != null)
					{
						if (this.heloAddress.Trim().Length > 0)
							hAddress = this.heloAddress;
					}
					
					if (hAddress == null)
						hAddress = ip.ToString();

					try
					{
						SendCommand(this.output, "EHLO " + hAddress);
						this.ReadResponse();
					}
					catch (Exception)
					{
						SendCommand(this.output, "HELO " + hAddress);
						this.ReadResponse();
					}

					if (this.mode == ConnectionType.STARTTLS)
					{
						this.IssueCommand("STARTTLS");

						options.Protocol = SecureProtocol.Tls1;

						// change the socket to use the new options....
                        this.client.ChangeSecurityProtocol(options);   

						// this command must be done after the Security Protocol is updated
						SendCommand(this.output, "EHLO " + hAddress);

						this.ReadResponse();
					}

					break;
				}
			}
            catch (Exception ex) 
            {
                throw new SmtpException(ex.Message, ex); 
            }
		}

		public override void Disconnect()
		{
            lock (this)
            {

                try
                {
                    if (this.output != null)
                    {
                        SendCommand(this.output, "QUIT");

                        try
                        {
                            this.ReadResponse(); // just incase the server sends one back
                        }
                        catch (Exception)
                        {
                            // do nothing because some servers use
                            // a call before disconnecting so this
                            // will fail. This is just a workaround.
                        }

						this.client.Close();

						this.output = null;
						this.input = null;
                    }					
                }
                catch (Exception ex)
                {
                    throw new SmtpException(ex.Message, ex);
                }
            }

			this.OnDisconnected(this, new SmtpDisconnectedEventArgs(this.Hostname));
		}

		public ConnectionType CurrentConnectionType
		{
			get { return this.mode; }
			set { this.mode = value; }
		}

		public SmtpSsl(System.ComponentModel.IContainer container) : base(container)
		{			
			this.Port = DEFAULT_PORT;
		}

		public SmtpSsl() : base()
		{
			this.Port = DEFAULT_PORT;
		}

		public SmtpSsl(string hostname) : this(hostname, DEFAULT_PORT)
		{
		
		}

		public SmtpSsl(string hostname, int port) : base(hostname)
		{
			this.Port = port;	
		}

        private void OnVerify(SecureSocket socket, Certificate remote, 
                              CertificateChain chain, VerifyEventArgs e)
        {

			// log the connection info so that a verification check
			// could be done manually by the client application.
			// (this is NOT a full-proof method of determining if the
			// cert is valid, but will give some indication as to
			// the origin of the server and who it was issued to.

			foreach (Certificate c in chain.GetCertificates())
			{
				SmtpDataReceivedEventArgs args = new SmtpDataReceivedEventArgs(c.ToString(true));
				this.OnDataReceived(this, args);
			}

			CertificateStatus status = chain.VerifyChain(socket.CommonName, AuthType.Server);
			SmtpDataReceivedEventArgs args2 = new SmtpDataReceivedEventArgs(status.ToString());
			this.OnDataReceived(this, args2); 
        }

		public enum ConnectionType
		{
			IMPLICIT_SSL, STARTTLS
		}

	}
}
