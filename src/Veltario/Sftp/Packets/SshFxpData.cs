using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// File data packet object
	/// </summary>
	public class SshFxpData : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 103;

		/// <summary>Actual data that is sent in this packet</summary>
		protected byte[] data = new byte[0];

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpData</code> object
		/// </summary>
		public SshFxpData() : base(TYPE)
		{}
		// -----------------------------------------------------------------
		// public interface
		//
		/// <summary>
		/// Gets/sets the data
		/// </summary>
		public byte[] Data
		{
			get { return this.data; }
			set 
			{ 
				Assert.NotNull(value);
				this.data = value;
			}
		}
		// -----------------------------------------------------------------
		// Packet interface
		//
		/// <see cref="Packet.Copy"/>
		public override Packet Copy()
		{
			SshFxpData packet = new SshFxpData();
			packet.data = this.data;
			return packet;
		}

		/// <see cref="Packet.Restore(byte[])"/>
		/// <exception cref="SftpException">an SFTP protocol error</exception>
		public override void Restore(byte[] data)
		{
			SshReader buffer = new SshMemoryReader(data);
			try
			{
				byte type = buffer.ReadByte();
				Assert.Equal(type, TYPE,("wrong packet type: " + type));
				this.id = buffer.ReadUint32();
				this.data = buffer.ReadStringAsByteArray();
			}
			catch (Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}

		/// <see cref="Packet.ToArray()"/>
		/// <exception cref="SftpException">an SFTP protocol error</exception>
		public override byte[] ToArray()
		{
			SshMemoryWriter buffer = new SshMemoryWriter();
			try
			{
				buffer.WriteByte(this.type);
				buffer.WriteUint32(this.id);
				buffer.WriteString(this.data);
				return buffer.ToArray();
			}
			catch (Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}

		/// <see cref="Packet.ToString()"/>
		public override string ToString()	
		{
			return "SSH_FXP_DATA";
		}
	}
}
