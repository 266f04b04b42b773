using System.IO;
using System.Security.Cryptography;

using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// SSH protocol packet.
	/// </summary>
	public sealed class Packet
	{
		/// <summary>Packet length field size.</summary>
		public const int PACKET_LEN_SIZE  = 4;
		
		/// <summary>Padding length field size.</summary>
		public const int PADDING_LEN_SIZE = 1;

		private readonly long id;
		private readonly byte[] payload;
		private readonly byte[] padding;

		/// <summary>
		/// Creates and initializes a new SSH packet by reading
		/// bytes from the specified reader.
		/// </summary>
		public Packet(long id, SshReader reader)
		{
			Assert.NotNull(reader);
			this.id = id;
			long packetLength = reader.ReadUint32();
			byte paddingLength = reader.ReadByte();
			if (packetLength > int.MaxValue ||
				packetLength < PADDING_LEN_SIZE + (long)paddingLength)
				throw new IOException("bad packet length: " + packetLength);
			payload = new byte[(int)packetLength - 1
				- (int)paddingLength];
			reader.ReadFully(payload);
			padding = new byte[paddingLength];
			reader.ReadFully(padding);
		}

		/// <summary>
		/// Creates and initializes a new SSH packet with the
		/// specified payload and padding.
		/// </summary>
		///
		/// <param name="id"> sequence number. </param>
		/// <param name="payload">  byte array representing contents of the
		/// payload e.g. type value, connection parameters, encrypted data etc. </param>
		/// <param name="padding">  arbitrary length bytes of padding.  Total length
		/// of the packet must be a multiple of eight byte block. </param>
		public Packet(long id, byte[] payload, byte[] padding)
		{
			Assert.NotNull(payload);
			Assert.NotNull(padding);
			this.id = id;
			this.payload = payload;
			this.padding = padding;
		}

		/// <summary>Returns Sequence number.</summary>
		///
		/// <returns> sequence number. </returns>
		public long Id
		{
			get {return id;}
		}

		/// <summary>
		/// Returns an array of bytes representing the payload.
		/// </summary>
		///
		/// <returns>array of bytes representing the payload.</returns>
		public byte[] Payload
		{
			get {return payload;}
		}

		/// <summary>Returns packet's length.</summary>
		///
		/// <returns>packet's length.</returns>
		public int Length
		{
			get {return 5 + payload.Length + padding.Length;}
		}

		/// <summary>
		/// Computes message authentication code (mac) for the packet.
		/// </summary>
		///
		/// <param name="mac"> message authentication code (mac). </param>
		///
		/// <returns>mac of this packet.</returns>
		public byte[] ComputeMac(IMac mac)
		{
			SshMemoryWriter writer = new SshMemoryWriter();
			try
			{
				writer.WriteUint32(id);
				writer.Write(ToArray());
				return mac.Compute(writer.ToArray());
			}
			catch (IOException)
			{
				return new byte[0];
			}
		}

		/// <summary>
		/// Converts this object into an array of bytes.
		/// </summary>
		///
		/// <returns>  array of bytes representing this packet.</returns>
		public byte[] ToArray()
		{
			SshMemoryWriter writer = new SshMemoryWriter();
			try
			{
				writer.WriteUint32(Length - Packet.PACKET_LEN_SIZE);
				writer.WriteByte((byte)padding.Length);
				writer.Write(payload);
				writer.Write(padding);
				return writer.ToArray();
			}
			catch (IOException)
			{
				return new byte[0];
			}
		}
	}
}
