using System.Text;
using System.Net.Sockets;

namespace Veltario.Email
{ 
	public class SmtpInputStream : NetworkStream
	{
		Smtp Smtp = null;

		public SmtpInputStream (Smtp smtp, Socket client) : base(client)
		{
			Smtp = smtp;
			client.ReceiveTimeout = client.SendTimeout = smtp.Timeout;
		}

		public virtual string ReadLine()
		{
			StringBuilder sb = new StringBuilder();

			while (true) 
			{
				int b = this.ReadByte();

				// receive '\n' or end of stream
				if (b == 10 || b == -1) 
				{
					break;
				}

				// received character, less the '\r' of the CRLF
				if (b != 13)
					sb.Append((char)b);
			}

			return sb.ToString();
		}
	}
}
