using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Session initialization packet object
	/// </summary>
	public class SshFxpInit : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 1;

		/// <summary>
		/// Version
		/// </summary>
		private long version = 0;

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpInit</code> object
		/// </summary>
		public SshFxpInit() : base(TYPE)
		{}
		// ---------------------------------------------------------------------------
		// public interface
		//
		public long Version
		{
			get { return version; }
			set { version = value; }
		}

		// ---------------------------------------------------------------------------
		// Packet interface
		//
		/// <see cref="Packet.Copy"/>
		public override Packet Copy()
		{
			SshFxpInit packet = new SshFxpInit();
			packet.version = this.version;
			return packet;
		}

		/// <see cref="Packet.ApplyTo(ClientSession)"/>
		/// <exception cref="SftpException">an SFTP protocol error</exception>
		/// <exception cref="SftpStatusException">an SSH_FXP_STATUS packet</exception>
		/// <exception cref="SftpOperationNotSupportedException">
		/// an SSH_FX_OP_UNSUPPORTED packet
		/// </exception>
		/// <exception cref="SftpFileNotFoundException">
		/// an SSH_FX_NO_SUCH_FILE packet
		/// </exception>
		public override Packet ApplyTo(ClientSession session)
		{
			Packet response = base.ApplyTo(session);
			if (response is SshFxpVersion) {
				return response;
			} 
			else {
				throw new SftpException("bad server response: " + response);
			}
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
				this.version = buffer.ReadUint32();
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
				buffer.WriteUint32(this.version);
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
			return "SSH_FXP_INIT, version: " + version;
		}
	}
}
