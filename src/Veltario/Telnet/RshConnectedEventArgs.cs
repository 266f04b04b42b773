/*
 * Event data carrying the host name an RSH client connected to, held in a readonly field set only
 * by the constructor.
 */
using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that the RSH client has connected to
	/// a host.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	public class RshConnectedEventArgs : EventArgs
	{
		/// <summary>Hostname. </summary>
		public readonly string Hostname = null;

		/// <summary>Creates a new RshConnectedEvent using the specified information.</summary>
		public RshConnectedEventArgs(string hostname)
		{
			Hostname = hostname;
		}
	}
}
