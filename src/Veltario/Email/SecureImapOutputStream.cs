using System;
using System.Text;
using System.Net.Sockets;
using Org.Mentalis.Security.Ssl;

namespace Veltario.Email
{	
 	/// <summary>
	/// ImapOutputStream makes sending data to an imap server possible.
	/// This class sends methods from the ImapConnection object. Overridden
	/// methods in this class allow the developer to send data since
	/// the ImapOutputStream is an abstract class that can't be
	/// instantiated itself.
	/// </summary>
	public class SecureImapOutputStream : ImapOutputStream
	{
		/// <summary>Gets or sets the client TCP socket.</summary>
		protected SecureSocket Connection
        {
            set { lock(this) connection = value; }
            get { lock(this) return connection; }
        }

		/// <summary>Writes data to the client socket.</summary>
		public SecureImapOutputStream(SecureSocket connection, Imap imap, Socket client)
            : base(imap, client)
		{
            this.connection = connection;
		}

		/// <summary>Reads bytes from the client socket.</summary>
		public override int Read(byte[] buffer, int offset, int size) => Connection.Receive(buffer, offset, size, 0);

		/// <summary>Writes bytes to the client socket.</summary>
		public override void Write(byte[] buffer, int offset, int size) => Connection.Send(buffer, offset, size, 0);

		/// <summary>Writes a String line to the client.</summary>
		public override void Write(string line)
		{
			lock(this)
			{
			    byte[] data = Encoding.Default.GetBytes(line);
				Write(data, 0, data.Length);
				Flush();
			}
		}

		private SecureSocket connection;
	}
}
