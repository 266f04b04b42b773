using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Open packet object
	/// </summary>
	public class SshFxpOpen5 : SshFxpOpen
	{
		// __fields
		/// <summary>
		/// Access disposition field
		/// </summary>
		public const long SSH_FXF_ACCESS_DISPOSITION	= 0x00000007;
		/// <summary>
		/// Access disposition value: crete new
		/// </summary>
		public const long SSH_FXF_CREATE_NEW			= 0x00000000;
		/// <summary>
		/// Access disposition value: create truncate
		/// </summary>
		public const long SSH_FXF_CREATE_TRUNCATE		= 0x00000001;
		/// <summary>
		/// Access disposition value: open existing
		/// </summary>
		public const long SSH_FXF_OPEN_EXISTING			= 0x00000002;
		/// <summary>
		/// Access disposition value: open or create
		/// </summary>
		public const long SSH_FXF_OPEN_OR_CREATE		= 0x00000003;
		/// <summary>
		/// Access disposition value: truncate existing
		/// </summary>
		public const long SSH_FXF_TRUNCATE_EXISTING		= 0x00000004;
		/// <summary>
		/// Access flag value: append data
		/// </summary>
		public const long SSH_FXF_ACCESS_APPEND_DATA		= 0x00000008;
		/// <summary>
		/// Access flag value: append data atomic
		/// </summary>
		public const long SSH_FXF_ACCESS_APPEND_DATA_ATOMIC	= 0x00000010;

		// __text_mode
		/// <summary>
		/// Access flag value: text mode
		/// </summary>
		public const long SSH_FXF_ACCESS_TEXT_MODE		= 0x00000020;

		// __locking
		/// <summary>
		/// Access flag field
		/// </summary>
		public const long SSH_FXF_ACCESS_READ_LOCK		= 0x00000040;
		/// <summary>
		/// Access flag field
		/// </summary>
		public const long SSH_FXF_ACCESS_WRITE_LOCK		= 0x00000080;
		/// <summary>
		/// Access flag field
		/// </summary>
		public const long SSH_FXF_ACCESS_DELETE_LOCK	= 0x00000100;

		// __open_flags
		/// <summary>
		/// Flag field
		/// </summary>
		public const long SSH_FXF_NOFOLLOW	= 0x00000200;

		/// <summary>
		/// Desired access
		/// </summary>
		protected long access = 0;		

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpOpen5</code> object
		/// </summary>
		/// <param name="attibutes">attibutes to set</param>
		/// <exception cref="AssertionException">
		/// if one of the arguments is null
		/// </exception>
		public SshFxpOpen5(Attrs attibutes) : base(attibutes)
		{}
		// -----------------------------------------------------------------
		// public interface
		//
		/// <summary>
		/// Gets/sets the acces
		/// </summary>
		public long Access
		{
			get { return access; }
			set { access = value; }
		}
		// -----------------------------------------------------------------
		// Packet interface
		//
		/// <see cref="Packet.Copy"/>
		public override Packet Copy()
		{
			SshFxpOpen5 packet = new SshFxpOpen5(attributes);
			packet.filename = this.filename;
			packet.flags = this.flags;
			packet.access = this.access;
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
				filename = buffer.ReadString();
				access = buffer.ReadUint32();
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
				buffer.WriteString(this.filename);
				buffer.WriteUint32(access);
				buffer.WriteUint32(this.flags);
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
			buf.Append("SSH_FXP_OPEN");
			buf.Append(", filename: ").Append(filename);
			buf.Append(", access: ").Append(access);
			buf.Append(", flags: ").Append(flags);
			buf.Append(", ").Append(attributes);
			return buf.ToString();
		}
	}
}
