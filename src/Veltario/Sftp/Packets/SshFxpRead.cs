using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Read packet object
	/// </summary>
	public class SshFxpRead : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 5;

		/// <summary>Handle to open</summary>
		protected byte[] handle = new byte[0];

		/// <summary>Offset to read from</summary>
		protected long offset = 0;

		/// <summary>Number of bytes to read</summary>
		protected long len = 0;

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpRead</code> object
		/// </summary>
		public SshFxpRead() : base(TYPE)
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

		/// <summary>
		/// Gets/sets the offset
		/// </summary>
		public long Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		/// <summary>
		/// Gets/sets the length
		/// </summary>
		public long Length
		{
			get { return len;  }
			set { len = value; }
		}
		
		// -----------------------------------------------------------------
		// Packet interface
		//
		/// <see cref="Packet.Copy"/>
		public override Packet Copy()
		{
			SshFxpRead packet = new SshFxpRead();
			packet.handle = this.handle;
			packet.offset = this.offset;
			packet.len = this.len;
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
			if (response is SshFxpData) return response;
			if (response is SshFxpStatus) {
				if (((response as SshFxpStatus).Code == SshFxpStatus.SSH_FX_EOF)) {
					return null;
				}
				throw SftpExceptionFactory.GetException((SshFxpStatus)response, null);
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
				id = buffer.ReadUint32();
				handle = buffer.ReadStringAsByteArray();
				offset = (long)buffer.ReadUint64();
				len = buffer.ReadUint32();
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
				buffer.WriteUint64(this.offset);
				buffer.WriteUint32(this.len);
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
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			buf.Append("SSH_FXP_READ");
			buf.Append(", handle: ").Append(handle);
			buf.Append(", offset: ").Append(offset);
			buf.Append(", length: ").Append(len);
			return buf.ToString();
		}
	}
}
