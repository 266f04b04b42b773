using System;
using System.IO;
using System.Text;
using BigInteger = Veltario.Util.BigInteger;

namespace Veltario.Ssh.Util
{
	/// <summary>
	/// Reads the SSH data types (RFC 4251 section 5) from a stream. Reading past the end of the
	/// data throws an <see cref="EndOfStreamException"/>.
	/// </summary>
	public class SshReader
	{
		/// <summary>
		/// Creates a reader over a stream.
		/// </summary>
		/// <param name="inStream">the stream read.</param>
		/// <param name="ownsStream">whether the stream belongs to the reader alone.</param>
		public SshReader(Stream inStream, bool ownsStream)
		{
			Veltario.Util.Assert.NotNull(inStream);
			this.inStream = inStream;
		}

		/// <summary>Reads a byte.</summary>
		public byte ReadByte()
		{
			int b = inStream.ReadByte();
			if (b < 0)
				throw new EndOfStreamException("end of data");
			return (byte)b;
		}

		/// <summary>Reads a boolean: any byte but 0 is true.</summary>
		public bool ReadBoolean()
		{
			return ReadByte() != 0;
		}

		/// <summary>Reads a big-endian 32-bit unsigned integer.</summary>
		public long ReadUint32()
		{
			byte[] b = new byte[4];
			ReadFully(b);
			return ((long)b[0] << 24) | ((long)b[1] << 16) | ((long)b[2] << 8) | b[3];
		}

		/// <summary>Reads a big-endian 64-bit unsigned integer.</summary>
		public decimal ReadUint64()
		{
			decimal high = ReadUint32();
			return high * 4294967296m + ReadUint32();
		}

		/// <summary>Reads a string as UTF-8 text.</summary>
		public string ReadString()
		{
			return Encoding.UTF8.GetString(ReadStringAsByteArray());
		}

		/// <summary>Reads a string as bytes.</summary>
		public byte[] ReadStringAsByteArray()
		{
			long length = ReadUint32();
			if (length > int.MaxValue || (inStream.CanSeek && length > inStream.Length - inStream.Position))
				throw new EndOfStreamException("string longer than the data: " + length);
			byte[] data = new byte[length];
			ReadFully(data);
			return data;
		}

		/// <summary>Reads a name-list: a string of comma-separated names.</summary>
		public string[] ReadNameList()
		{
			string list = ReadString();
			return list.Length == 0 ? new string[0] : list.Split(',');
		}

		/// <summary>Reads an mpint: a string of big-endian two's complement bytes.</summary>
		public BigInteger ReadMpintAsBigInteger()
		{
			byte[] data = ReadStringAsByteArray();
			return new BigInteger(data.Length == 0 ? new byte[1] : data);
		}

		/// <summary>Reads every byte left.</summary>
		public byte[] ReadRest()
		{
			MemoryStream rest = new MemoryStream();
			byte[] buffer = new byte[4096];
			int n;
			while ((n = inStream.Read(buffer, 0, buffer.Length)) > 0)
				rest.Write(buffer, 0, n);
			return rest.ToArray();
		}

		/// <summary>Fills the buffer, or throws if the data ends first.</summary>
		public void ReadFully(byte[] buffer)
		{
			int done = 0;
			while (done < buffer.Length)
			{
				int n = inStream.Read(buffer, done, buffer.Length - done);
				if (n <= 0)
					throw new EndOfStreamException("end of data");
				done += n;
			}
		}

		private readonly Stream inStream;
	}
}
