using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that the REXEC client has disconnected from a host.</p>
	/// </summary>
	public class RexecDisconnectedEventArgs : EventArgs
	{
		/// <summary>Hostname. </summary>
		public readonly string Hostname = null;

		/// <summary>Creates a new RexecDisconnectedEvent using the specified information.</summary>
		public RexecDisconnectedEventArgs(string hostname)
		{
			Hostname = hostname;
		}
	}
}
