/*
 * Filters a socket stream for telnet: ReadByte hands each command that follows IAC to the client's
 * CommandRead and returns only data bytes, while Tread drops a NUL that follows CR.
 */
using System;
using System.Net.Sockets;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Network stream that passes telnet commands read from the socket
	/// to the telnet client.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	public class TelnetInputStream : NetworkStream
	{
		/// <summary>Previously read character. </summary>
		private int prevchar = -1;

		/// <summary>Telnet client. </summary>
		private Telnet telnet = null;

		/// <summary>Creates a new TelnetInputStream using the specified stream.</summary>
		public TelnetInputStream(Telnet telnet, Socket client) : base(client)
		{
			this.telnet = telnet;
		}

		/// <summary>Reads the next byte from the socket.</summary>
		public override int ReadByte()
		{
			lock ( this )
			{
				int c = Tread();
				if (c == Telnet.IAC)
				{
					// The byte after IAC is read directly, bypassing Tread; a doubled IAC yields
					// one literal IAC, anything else is a command and reading starts over.
					c = base.ReadByte();
					if (c == Telnet.IAC)
					{
						return c;
					}
					telnet.CommandRead(c);
					return ReadByte();
				}
				return c;
			}
		}

		/// <summary>Reads the next character.</summary>
		public int Tread()
		{
			lock ( this )
			{
				try
				{
					int c = base.ReadByte();
					// Only one NUL is dropped: the input CR, NUL, NUL returns CR and then NUL.
					while (prevchar == Telnet.CR && c == Telnet.NULL)
					{
						prevchar = c;
						c = base.ReadByte();
					}
					prevchar = c;
					return c;
				}
				catch (System.Exception)
				{
					// assume it's end of stream
					return -1;
				}
			}
		}
	}
}
