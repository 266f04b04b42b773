/*
 * Event data carrying the host name a REXEC client connected to; the readonly Hostname field is
 * set only by the constructor.
 */
using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that the REXEC client has connected to
	/// a host.</p>
	///
	/// @version	1.1.0
	/// @since		1.0
	/// @see		Veltario.Telnet
	/// </summary>
	public class RexecConnectedEventArgs : EventArgs
	{
		/// <summary>Hostname. </summary>
		public readonly string Hostname = null;

		/// <summary>Creates a new RexecConnectedEvent using the specified information.</summary>
		public RexecConnectedEventArgs(string hostname)
		{
			Hostname = hostname;
		}
	}
}
