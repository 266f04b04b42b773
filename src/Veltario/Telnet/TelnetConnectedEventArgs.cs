/*
 * Event data naming the host and port the client connected to; the constructor always overwrites
 * both readonly fields, so the Port initializer of 23 is never seen by handlers.
 */
using System;

namespace Veltario.Telnet
{
	/// <summary>
	/// <p>Event argument indicating the telnet client has sucessfully
	/// connected to a host.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	public class TelnetConnectedEventArgs : System.EventArgs
	{
		/// <summary>host to which the client connected to</summary>
		public readonly string Host = null;

		/// <summary>port to which the client connected to</summary>
		public readonly int Port = 23;

		/// <summary>Creates a new TelnetConnectedEvent with the specified information.</summary>
		public TelnetConnectedEventArgs(string host, int port)
		{
			Host = host;
			Port = port;
		}
	}
}
