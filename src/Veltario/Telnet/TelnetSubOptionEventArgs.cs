using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that a subnegotiation (IAC SB ... IAC SE) has been read.</p>
	/// </summary>
	public class TelnetSubOptionEventArgs : System.EventArgs
	{
		/// <summary>Option the subnegotiation refers to, holding the data read.</summary>
		public readonly TelnetOption Option = null;

		/// <summary>Creates a new TelnetSubOptionEvent using the specified option.</summary>
		public TelnetSubOptionEventArgs(TelnetOption option)
		{
			Option = option;
		}
	}
}
