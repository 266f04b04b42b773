using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Open packet object
	/// </summary>
	public class SshFxpOpen : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 3;

		// flags
		/// <summary>Flag: read</summary>
		public const long SSH_FXF_READ		= 0x00000001;
		/// <summary>Flag: write</summary>
		public const long SSH_FXF_WRITE		= 0x00000002;
		/// <summary>Flag: append</summary>
		public const long SSH_FXF_APPEND	= 0x00000004;
		/// <summary>Flag: creat</summary>
		public const long SSH_FXF_CREAT		= 0x00000008;
		/// <summary>Flag: trunc</summary>
		public const long SSH_FXF_TRUNC		= 0x00000010;
		/// <summary>Flag: excl</summary>
		public const long SSH_FXF_EXCL		= 0x00000020;
		/// <summary>Flag: text</summary>
		public const long SSH_FXF_TEXT		= 0x00000040;

		/// <summary>File name to open</summary>
		protected string filename = string.Empty;

		/// <summary>Flags</summary>
		protected long flags = 0;

		/// <summary>Attributes to open a file</summary>
		protected Attrs attributes = null;

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpOpen</code> object
		/// </summary>
		/// <param name="attibutes">attibutes to set</param>
		/// <exception cref="AssertionException">
		/// if one of the arguments is null
		/// </exception>
		public SshFxpOpen(Attrs attibutes) : base(TYPE)
		{
			this.Attributes = attibutes;
		}
		// -----------------------------------------------------------------
		// public interface
		//
		/// <summary>
		/// Gets/sets the filename
		/// </summary>
		public string Filename
		{
			get { return filename; }
			set
			{
				Assert.NotNull(value);
				filename = value;
			}
		}

		/// <summary>
		/// Gets/sets the flags
		/// </summary>
		public long Flags
		{
			get { return flags; }
			set { flags = value; }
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
			SshFxpOpen packet = new SshFxpOpen(attributes);
			packet.filename = this.filename;
			packet.flags = this.flags;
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
			if (response is SshFxpHandle) return response;
			if (response is SshFxpStatus) throw SftpExceptionFactory.GetException((SshFxpStatus)response, filename);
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
				filename = buffer.ReadString();
				flags = buffer.ReadUint32();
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
				buffer.WriteString(filename);
				buffer.WriteUint32(flags);
				attributes.Store(buffer);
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
			buf.Append("SSH_FXP_OPEN");
			buf.Append(", filename: ").Append(filename);
			buf.Append(", flags: ").Append(flags);
			buf.Append(", ").Append(attributes);
			return buf.ToString();
		}
	}
}
