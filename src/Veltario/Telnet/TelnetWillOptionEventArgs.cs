using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that a IAC WILL has been read.</p>
	/// </summary>
	public class TelnetWillOptionEventArgs : System.EventArgs
	{
		/// <summary>Option the event refers to</summary>
		public readonly TelnetOption Option = null;

		/// <summary>Creates a new TelnetWillOptionEvent using the specified option.</summary>
		public TelnetWillOptionEventArgs(TelnetOption option)
		{
			Option = option;
		}
	}
}
