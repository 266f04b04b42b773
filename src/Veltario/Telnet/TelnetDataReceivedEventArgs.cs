using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument carrying the bytes the telnet client has received.</p>
	/// </summary>
	public class TelnetDataReceivedEventArgs : System.EventArgs
	{
		/// <summary>Data received. </summary>
		public readonly byte[] Data = null;

		/// <summary>Creates a new TelnetDataReceivedEvent using the specified data.</summary>
		public TelnetDataReceivedEventArgs(byte[] data)
		{
			Data = data;
		}
	}
}
