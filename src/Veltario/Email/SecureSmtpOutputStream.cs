/*
 * Routes SMTP output-stream reads and writes through a SecureSocket instead of the plain socket
 * given to the base class. Read and Write both go through Connection, whose accessors lock on this
 * instance.
 */
using System.Net.Sockets;
using Org.Mentalis.Security.Ssl;

namespace Veltario.Email
{
	/// <summary>
	/// Summary description for SecureSmtpOutputStream.
	/// </summary>
	public class SecureSmtpOutputStream : SmtpOutputStream
	{
        private SecureSocket socket;

        protected SecureSocket Connection
        {
            get
            {
                lock (this) // Synchronize the getting of the value.
                    return socket;
            }
            set
            {
                lock (this) // Synchronize the setting of the value.
                    socket = value;
            }
        }

		/// <summary>
		/// The plain client socket still goes to the base constructor. Only Read and Write here use
		/// the secure connection.
		/// </summary>
		public SecureSmtpOutputStream(SecureSocket connection, Smtp smtp, Socket client) : base(smtp, client)
		{
			this.Connection = connection;
		}

		public override int Read(byte[] buffer, int offset, int size)
		{
			return this.Connection.Receive(buffer, offset, size, SocketFlags.None);
		}

		public override void Write(byte[] buffer, int offset, int size)
		{
			this.Connection.Send(buffer, offset, size, SocketFlags.None);
		}
	}
}
