using System;
using System.Net.Sockets;
using System.Text;
using Org.Mentalis.Security.Ssl;
using Org.Mentalis.Security.Certificates;

namespace Veltario.Email
{
	/// <summary>
	/// Summary description for SecureSmtpInputStream.
	/// </summary>
	public class SecureSmtpInputStream : SmtpInputStream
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

		public SecureSmtpInputStream(SecureSocket connection, Smtp smtp, Socket client) : base(smtp, client)
		{
			this.Connection = connection;
		}

		public override string ReadLine()
		{
			byte[] buf;
			int bytesRead;
			StringBuilder lines = new StringBuilder();

			while (true)
			{
				buf = new byte[1024];
				bytesRead = this.Connection.Receive(buf);

				while (bytesRead > 0)
				{
					lines.Append( Encoding.ASCII.GetString(buf, 0, bytesRead) );

					if (IsResponseComplete(lines.ToString())) 
						break;
				
					bytesRead = this.Connection.Receive(buf);
				}		

				break;
			}

			return lines.ToString();
		}

		public override int Read(byte[] buffer, int offset, int size)
		{
			return this.Connection.Receive(buffer, offset, size, SocketFlags.None);
		}

		public override void Write(byte[] buffer, int offset, int size)
		{
			this.Connection.Send(buffer, offset, size, SocketFlags.None);
		}

		/// <summary>
		/// Goes through and detemines if a given multi-line server response is 
		/// complete. It does this by checking the last line for a command line 
		/// response. (example: 250-). Also note that the first line is examined 
		/// for a single-line command line response if the whole command response 
		/// is only one line. 
		/// </summary>
		/// <param name="lines"></param>
		/// <returns></returns>
		protected bool IsResponseComplete(string lines)
		{
			string[] splitLines;

			splitLines = lines.Replace("\r\n", "\n").Split('\n');
			
			if (splitLines.Length > 1)
			{
				// a space after the status code marks the last line
				// of the response
				if (splitLines[splitLines.Length - 2].Length > 3)
				{
					if (splitLines[splitLines.Length - 2].Substring(3, 1).Equals(" "))
						return true;
				}

				// a status code with nothing else after it also
				// indicates that the response is completed
				if (splitLines[splitLines.Length - 2].Length == 3)
					return true;
			}

			return false;
		}
	}
}
