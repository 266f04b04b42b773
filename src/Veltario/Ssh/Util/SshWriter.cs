using System;
using System.IO;
using System.Text;
using BigInteger = Veltario.Util.BigInteger;

namespace Veltario.Ssh.Util
{
	/// <summary>
	/// Writes the SSH data types (RFC 4251 section 5) to a stream.
	/// </summary>
	public class SshWriter
	{
		/// <summary>
		/// Creates a writer over a stream.
		/// </summary>
		/// <param name="outStream">the stream written.</param>
		/// <param name="ownsStream">whether the stream belongs to the writer alone.</param>
		public SshWriter(Stream outStream, bool ownsStream)
		{
			Veltario.Util.Assert.NotNull(outStream);
			this.outStream = outStream;
		}

		/// <summary>Writes a byte.</summary>
		public void WriteByte(byte value)
		{
			outStream.WriteByte(value);
		}

		/// <summary>Writes a boolean as 1 or 0.</summary>
		public void WriteBoolean(bool value)
		{
			outStream.WriteByte(value ? (byte)1 : (byte)0);
		}

		/// <summary>Writes the low 32 bits of the value, big-endian.</summary>
		public void WriteUint32(long value)
		{
			Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
		}

		/// <summary>Writes a 64-bit unsigned integer, big-endian.</summary>
		public void WriteUint64(decimal value)
		{
			ulong v = (ulong)value;
			WriteUint32((long)(v >> 32));
			WriteUint32((long)(v & 0xFFFFFFFF));
		}

		/// <summary>Writes a string as UTF-8 text.</summary>
		public void WriteString(string value)
		{
			WriteString(Encoding.UTF8.GetBytes(value));
		}

		/// <summary>Writes bytes as a string: their length, then the bytes.</summary>
		public void WriteString(byte[] value)
		{
			WriteUint32(value.Length);
			Write(value);
		}

		/// <summary>Writes a name-list: the names joined by commas.</summary>
		public void WriteNameList(string[] names)
		{
			WriteString(string.Join(",", names));
		}

		/// <summary>Writes an mpint; zero is the empty string.</summary>
		public void WriteMpint(BigInteger value)
		{
			byte[] data = value.toByteArray();
			WriteString(data.Length == 1 && data[0] == 0 ? new byte[0] : data);
		}

		/// <summary>Writes raw bytes.</summary>
		public void Write(byte[] data)
		{
			outStream.Write(data, 0, data.Length);
		}

		/// <summary>The stream written.</summary>
		protected Stream outStream;
	}
}
