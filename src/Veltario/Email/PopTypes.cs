/*
 * Event argument classes for the POP client's connect, disconnect, reply, command and message
 * events, plus the NetworkStream wrappers it reads replies from and writes commands to, and the
 * exception type its failures are wrapped in.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Org.Mentalis.Security.Ssl;

namespace Veltario.Email
{
	public class PopConnectedEventArgs : System.EventArgs 
	{	
		public readonly string Host = null;

		/// <summary>
		/// The 110 default is always overwritten by the constructor.
		/// </summary>
		public readonly int Port = 110;

		public PopConnectedEventArgs(string host, int port)
		{
			Host = host;
			Port = port;
		}
	}

	public class PopDisconnectedEventArgs : System.EventArgs
	{
		public readonly string Host;

		public PopDisconnectedEventArgs(string host) 
		{
			Host = host;
		}
	}

	public class PopDataReceivedEventArgs : System.EventArgs
	{
		public readonly string Response;

		public PopDataReceivedEventArgs(string response) 
		{
			Response = response;
		}
	}

	public class PopCommandSentEventArgs : System.EventArgs
	{
		public readonly string Command = null;

		public PopCommandSentEventArgs(string command) 
		{
			Command = command;
		}
	}

	public class PopMessageRetrievedEventArgs : System.EventArgs
	{
		public readonly EmailMessage Message = null;
		
		public PopMessageRetrievedEventArgs (EmailMessage message) 
		{
			Message = message;
		}
	}



	public class PopInputStream : NetworkStream
	{
		private Pop pop = null;

		public PopInputStream(Pop pop, Socket client) : base(client)
		{
			this.Pop = pop;
			// Both the receive and the send timeout of the socket are set from the Pop's Timeout
			// value.
			client.ReceiveTimeout = client.SendTimeout = pop.Timeout;
		}

		/// <summary>
		/// Reads one byte at a time up to '\n', mapping each byte to the char of the same value,
		/// and drops the line ending: "+OK 2 320\r\n" gives "+OK 2 320". End of stream before '\n'
		/// throws IOException, and any partial line is lost.
		/// </summary>
		public virtual string ReadLine() 
		{
			int b = 0;
			StringBuilder sb = new StringBuilder();

			while (true) 
			{
				b = this.ReadByte();

				// receive '\n': the line ends, and the '\r' before it is dropped
				if (b == '\n') 
				{
					break;
				}
				else if (b == -1) 
				{
					throw new System.IO.IOException("Connection closed by the server.");
				}
					// received character
				else 
				{
					sb.Append((char)b);
				}
			}
			return sb.ToString().TrimEnd('\r');
		}

		protected Pop Pop
		{
			get { lock (this) { return this.pop; } }
			set { lock (this) { this.pop = value; } }
		}
	}

	public class PopOutputStream : NetworkStream
	{
		private Pop pop = null;

		public PopOutputStream(Pop pop, Socket client) : base(client)
		{
			this.Pop = pop;
		}

		private Pop Pop
		{
			get { lock (this) { return this.pop; } }
			set { lock (this) { this.pop = value; } }
		}
	}

	public class PopException : Exception
	{
		public PopException(string msg) : base(msg)
		{
		}

		public PopException(string msg, Exception cause) : base(msg, cause)
		{
		}
	}
}
