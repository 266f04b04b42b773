using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that the RLOGIN client has connected to a host.</p>
	/// </summary>
	public class RloginConnectedEventArgs : EventArgs
	{
		/// <summary>Hostname. </summary>
		public readonly string Hostname = null;

		/// <summary>Creates a new RloginConnectedEvent using the specified information.</summary>
		public RloginConnectedEventArgs(string hostname)
		{
			Hostname = hostname;
		}
	}
}
