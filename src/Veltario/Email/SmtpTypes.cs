/*
 * Classes that carry event data: the host and port of a new connection, the host left on
 * disconnection, a response line received and a command sent. Also an output stream over the
 * connected socket, and an exception for failures that can keep their underlying cause.
 */
using System;
using System.Net.Sockets;

namespace Veltario.Email
{
	public class SmtpConnectedEventArgs : System.EventArgs 
	{	
		public readonly string Host = null;

		public readonly int Port = 25;

		public SmtpConnectedEventArgs(string host, int port)
		{
			Host = host;
			Port = port;
		}
	}

	public class SmtpDisconnectedEventArgs : System.EventArgs
	{
		public readonly string Host;

		public SmtpDisconnectedEventArgs(string host) 
		{
			Host = host;
		}
	}

	public class SmtpDataReceivedEventArgs : System.EventArgs
	{
		public readonly string Response;

		public SmtpDataReceivedEventArgs(string response) 
		{
			Response = response;
		}
	}

	public class SmtpCommandSentEventArgs : System.EventArgs
	{
		public readonly string Command = null;

		public SmtpCommandSentEventArgs(string command) 
		{
			Command = command;
		}
	}

	public class SmtpOutputStream : NetworkStream
	{
		/// <summary>
		/// Adds nothing to NetworkStream, so writes go directly to the socket.
		/// </summary>
		public SmtpOutputStream(Smtp smtp, Socket client) : base(client)
		{
		}
	}

	public class SmtpException : Exception
	{
		public SmtpException(string msg) : base(msg)
		{
		}

		/// <summary>
		/// Passes cause on as InnerException, so the underlying error stays reachable.
		/// </summary>
		public SmtpException(string msg, Exception cause) : base(msg, cause)
		{
		}
	}
}
