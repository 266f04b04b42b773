using System;

namespace Veltario.Telnet
{
	/// <summary>
	/// <p>Event argument indicating the telnet client has disconnected
	/// from a host.</p>
	/// </summary>
	public class TelnetDisconnectedEventArgs : System.EventArgs
	{
		/// <summary>host from which the client disconnected</summary>
		public readonly string Host = null;

		/// <summary>port from which the client disconnected</summary>
		public readonly int Port = 23;

		/// <summary>Creates a new TelnetDisconnectedEvent with the specified information.</summary>
		public TelnetDisconnectedEventArgs(string host, int port)
		{
			Host = host;
			Port = port;
		}
	}
}
