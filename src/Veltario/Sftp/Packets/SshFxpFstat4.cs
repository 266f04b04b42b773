using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// File statistics (stat) packet object
	/// </summary>
	public class SshFxpFstat4 : SshFxpFstat
	{
		/// <summary>
		/// Flags, that describe attributes that are required
		/// </summary>
		protected long flags = 0;		

		/// Creates a <code>SshFxpFstat4</code> object
		public SshFxpFstat4() : base()
		{}
		// -----------------------------------------------------------------
		// public interface
		//
		/// <summary>
		/// Gets/sets the flags
		/// </summary>
		public long Flags
		{
			get { return flags;	}
			set { flags = value; }
		}

		// -----------------------------------------------------------------
		// Packet interface
		//
		/// <see cref="Packet.Copy"/>
		public override Packet Copy()
		{
			SshFxpFstat4 packet = new SshFxpFstat4();
			packet.handle = this.handle;
			packet.flags  = this.flags;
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
				Assert.Equal(type,TYPE,("wrong packet type: " + type));
				id = buffer.ReadUint32();
				handle = buffer.ReadStringAsByteArray();
				flags = buffer.ReadUint32();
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
				buffer.WriteString(this.handle);
				buffer.WriteUint32(this.flags);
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
			return (base.ToString() + ", flags: " + flags);
		}
	}
}
