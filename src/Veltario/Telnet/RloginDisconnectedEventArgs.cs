using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that the RLOGIN client has disconnected from a host.</p>
	/// </summary>
	public class RloginDisconnectedEventArgs : EventArgs
	{
		/// <summary>Hostname. </summary>
		public readonly string Hostname = null;

		/// <summary>Creates a new RloginDisconnectedEvent using the specified information.</summary>
		public RloginDisconnectedEventArgs(string hostname)
		{
			Hostname = hostname;
		}
	}
}
