/*
 * A telnet option (RFC 855): its code, and the data of its last subnegotiation, which the base
 * class keeps as raw bytes; subclasses such as Options.Binary set their code.
 */
using System;
using System.IO;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Telnet option, identified by its option code.</p>
	/// </summary>
	public class TelnetOption
	{
		/// <summary>Option code. </summary>
		private int optionCode = 0;

		/// <summary>Data of the subnegotiation, without IAC SB, the code and IAC SE. </summary>
		private byte[] subnegotiation = new byte[0];

		/// <summary>Constructs an option whose subclass sets the code.</summary>
		protected TelnetOption()
		{
		}

		/// <summary>Constructs an option with the specified code.</summary>
		public TelnetOption(int optionCode)
		{
			this.optionCode = optionCode;
		}

		/// <summary>Sets and returns the option code.</summary>
		public int OptionCode
		{
			get
			{
				return optionCode;
			}
			set
			{
				optionCode = value;
			}
		}

		/// <summary>Reads the subnegotiation data the server sent (IAC pairs already undone).</summary>
		public virtual void ReadSubnegotiation(Stream stream)
		{
			MemoryStream data = new MemoryStream();
			int b;
			while ((b = stream.ReadByte()) != -1)
			{
				data.WriteByte((byte)b);
			}
			subnegotiation = data.ToArray();
		}

		/// <summary>Writes the subnegotiation data, doubling each IAC byte.</summary>
		public virtual void WriteSubnegotiation(Stream stream)
		{
			foreach (byte b in subnegotiation)
			{
				stream.WriteByte(b);
				if (b == Telnet.IAC)
				{
					stream.WriteByte(b);
				}
			}
		}
	}
}
