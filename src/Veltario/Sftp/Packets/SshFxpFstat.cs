using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// File statistics (stat) packet object
	/// </summary>
	public class SshFxpFstat : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 8;

		/// <summary>Handle to open</summary>
		protected byte[] handle = new byte[0];

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpFstat</code> object
		/// </summary>
		public SshFxpFstat() : base(TYPE)
		{}
		// -----------------------------------------------------------------
		// public interface
		//
		/// <summary>
		/// Gets/sets the handle
		/// </summary>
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
			SshFxpFstat packet = new SshFxpFstat();
			packet.handle = this.handle;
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
			if (response is SshFxpAttrs) return response;
			if (response is SshFxpStatus) throw SftpExceptionFactory.GetException((SshFxpStatus)response,null);
			throw new SftpException("bad server response: " + response);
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
			return ("SSH_FXP_FSTAT" + ", handle: " + handle);
		}
	}
}
