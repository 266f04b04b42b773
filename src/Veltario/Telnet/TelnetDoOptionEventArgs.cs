/*
 * Event data holding the TelnetOption instance for an option received in an IAC DO command,
 * exposed as a readonly field set once by the constructor.
 */
using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that a IAC DO has been read.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	public class TelnetDoOptionEventArgs : System.EventArgs
	{
		/// <summary>Instance of TelnetOption implementation that correspond
		/// to the received option

		/// @see Veltario.Telnet.Options </summary>
		public readonly TelnetOption Option = null;

		/// <summary>Creates a new TelnetEvent using the specified option.</summary>
		public TelnetDoOptionEventArgs(TelnetOption option)
		{
			Option = option;
		}
	}
}
