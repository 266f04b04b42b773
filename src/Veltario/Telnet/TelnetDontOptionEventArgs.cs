using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that a IAC DONT has been read.</p>
	/// </summary>
	public class TelnetDontOptionEventArgs : System.EventArgs
	{
		/// <summary>Option the event refers to</summary>
		public readonly TelnetOption Option = null;

		/// <summary>Creates a new TelnetDontOptionEvent using the specified option.</summary>
		public TelnetDontOptionEventArgs(TelnetOption option)
		{
			Option = option;
		}
	}
}
