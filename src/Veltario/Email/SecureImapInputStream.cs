using System;
using System.Text;
using System.Net.Sockets;
using Org.Mentalis.Security.Ssl;

namespace Veltario.Email
{	
 	/// <summary>
	/// SecureImapInputStream makes reading data from the server possible. This
	/// class receives incoming data from the ImapConnection object. Overridden
	/// methods in this class allow the developer to retrive this data since
	/// the ImapInputStream is an abstract class that can't be instantiated itself.
	/// </summary>
	public class SecureImapInputStream : ImapInputStream
	{
		/// <summary>Gets or sets the Secure Socket client.</summary>
        protected SecureSocket Connection
        {
            set { lock(this) connection = value; }
            get { lock(this) return connection; }
        }

        /// <summary>Reads data from the client socket.</summary>
        public SecureImapInputStream(SecureSocket connection, Imap imap, Socket client)
            : base(imap, client)
        {
            this.connection = connection;
        }

		/// <summary>Reads a string line from the client.</summary>
		public override string ReadLine()
		{
			// if we are not logged in, then handle the responses differently
			if (!Imap.Authenticated)
			{
				StringBuilder builder = new StringBuilder();
				byte[] buffer = new byte[1024];

				// read until a CRLF pair is detected
				int read =  Connection.Receive(buffer);
				while(read > 0) 
				{
					builder.Append(Encoding.ASCII.GetString(buffer, 0, read));
					if (IsLineComplete(builder.ToString())) break;
					read =  Connection.Receive(buffer);
				}
				if (read <= 0) throw new System.IO.IOException("Connection closed by the server.");

				// convert buffer to a string
				return builder.ToString();
			}

			// imap writes all responses with CRLF at the end of line.
			return base.ReadLine();
		}

		/// <summary>Reads data from the client socket.</summary>
        public override int Read(byte[] buffer, int offset, int size) => Connection.Receive(buffer, offset, size, 0);

		/// <summary>Writes data to the client socket as raw bytes.</summary>
		public override void Write(byte[] buffer, int offset, int size) => Connection.Send(buffer, offset, size, 0);

		protected bool IsLineComplete(string value)
		{
			return value.EndsWith("\r\n");
		}

		private SecureSocket connection;
	}
}
