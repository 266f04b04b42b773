using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// File handle packet object
	/// </summary>
	public class SshFxpHandle : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 102;

		/// <summary>Handle</summary>
		protected byte[] handle = new byte[0];

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpHandle</code> object
		/// </summary>
		public SshFxpHandle() : base(TYPE)
		{}

		// -----------------------------------------------------------------
		// public interface
		//
		public byte[] Handle
		{
			get { return handle; }
			set 
			{ 
				Assert.NotNull(value);
				handle = value;
			}
		}

		// -----------------------------------------------------------------
		// Packet interface
		//
		/// <see cref="Packet.Copy"/>
		public override Packet Copy()
		{
			SshFxpHandle packet = new SshFxpHandle();
			packet.handle = this.handle;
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
				this.id = buffer.ReadUint32();
				this.handle = buffer.ReadStringAsByteArray();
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
			return "SSH_FXP_HANDLE, handle: " + handle;
		}
	}
}
