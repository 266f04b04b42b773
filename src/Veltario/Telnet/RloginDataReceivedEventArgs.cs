using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument carrying the bytes the Rlogin client has received.</p>
	/// </summary>
	public class RloginDataReceivedEventArgs : System.EventArgs
	{
		/// <summary>Data received. </summary>
		public readonly byte[] Data = null;

		/// <summary>Creates a new RloginDataReceivedEvent using the specified data.</summary>
		public RloginDataReceivedEventArgs(byte[] data)
		{
			Data = data;
		}
	}
}
