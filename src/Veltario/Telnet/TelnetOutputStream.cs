/*
 * The mirror of TelnetInputStream: Write sends data with each IAC byte doubled, so the server
 * does not read it as a command, while Twrite sends telnet commands as they are.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Network stream that writes data and telnet commands to the server.</p>
	/// </summary>
	public class TelnetOutputStream : NetworkStream
	{
		/// <summary>Telnet client. </summary>
		private Telnet telnet = null;

		/// <summary>Creates a new TelnetOutputStream on the specified socket.</summary>
		public TelnetOutputStream(Telnet telnet, Socket client) : base(client)
		{
			this.telnet = telnet;
		}

		/// <summary>Writes data, doubling each IAC byte.</summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			MemoryStream data = new MemoryStream();
			for (int i = offset; i < offset + count; i++)
			{
				data.WriteByte(buffer[i]);
				if (buffer[i] == Telnet.IAC)
				{
					data.WriteByte(buffer[i]);
				}
			}
			Twrite(data.ToArray());
		}

		/// <summary>Writes the bytes as they are: a telnet command or escaped data.</summary>
		public void Twrite(byte[] data)
		{
			lock ( this )
			{
				base.Write(data, 0, data.Length);
				base.Flush();
			}
		}

		/// <summary>Writes a line in the client's encoding, ended by CR LF.</summary>
		public void PrintLn(string line)
		{
			byte[] data = telnet.Encoding.GetBytes(line + "\r\n");
			Write(data, 0, data.Length);
		}
	}
}
