using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// File attributes modification packet object
	/// </summary>
	public class SshFxpFsetstat : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 10;

		/// <summary>Handle to open</summary>
		protected byte[] handle = new byte[0];

		/// <summary>Attributes that are sent in this packet</summary>
		protected Attrs attributes = null;

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpFsetstat</code> object
		/// </summary>
		/// <param name="attibutes">attibutes to set</param>
		/// <exception cref="AssertionException">
		/// if one of the arguments is null
		/// </exception>
		public SshFxpFsetstat(Attrs attibutes) : base(TYPE)
		{
			this.Attributes = attibutes;
		}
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
		/// Gets/sets the attributes
		/// </summary>
		public Attrs Attributes
		{
			get { return attributes.Copy(); }
			set
			{
				Assert.NotNull(value);
				attributes = value.Copy();
			}
		}
		// -----------------------------------------------------------------
		// Packet interface
		//
		/// <see cref="Packet.Copy"/>
		public override Packet Copy()
		{
			SshFxpFsetstat packet = new SshFxpFsetstat(attributes);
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
			SshFxpStatus response = (SshFxpStatus)base.ApplyTo(session);
			try
			{
				return CheckStatusResponse(response);
			}
			catch (Exception)
			{
				throw SftpExceptionFactory.GetException(response, null);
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
				attributes.Restore(buffer);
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
				this.attributes.Store(buffer);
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
			buf.Append("SSH_FXP_FSETSTAT");
			buf.Append(", handle: ").Append(handle);
			buf.Append(", ").Append(attributes);
			return buf.ToString();
		}
	}
}
