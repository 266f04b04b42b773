using System;

namespace Veltario.Telnet
{
	
	/// <summary>Event arguments for WONT option events
	///  </summary>
	public class TelnetWontOptionEventArgs : EventArgs
	{
		/// <summary>Option the event refers to
		/// </summary>
		public readonly TelnetOption Option;
		
		
		/// <param name="option"> option the event refers to </param>
		public TelnetWontOptionEventArgs(TelnetOption option)
		{
			this.Option = option;
		}
	}
}
