using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Sftp.Packets
{
	/**
	 * Represents a "SSH_FXP_RENAME" packet.
	 *
	 * @version 2.1
	 *
	 * @see <pre>
	 * SSH_FXP_RENAME
	 * byte      SSH_FXP_RENAME
	 * uint32    request-id
	 * string    oldpath
	 * string    newpath
	 * </pre>
	 */
	public class SshFxpRename : Packet
	{
		/**
		 * Packet type.
		 */
		public const byte TYPE = 18;

		/**
		 * Constructor.
		 */
		public SshFxpRename()
			: base(SshFxpRename.TYPE)
		{
		}

		// 
		// Patterns.
		//
		protected string oldPath = string.Empty;
		protected string newPath = string.Empty;

		//
		// Attribute accessors/mutators
		//
		public string OldPath
		{
			get
			{
				return oldPath;
			}
			set
			{
				Assert.NotNull(value);
				Assert.Greater(value.Length, 0, "bad pathname");
				oldPath = value;
			}
		}


		public string NewPath
		{
			get
			{
				return newPath;
			}
			set
			{
				Assert.NotNull(value);
				Assert.Greater(value.Length, 0, "bad pathname");
				newPath = value;
			}
		}

		//
		// Public staff
		//

		/**
		 * Makes a copy of this packet.
		 *
		 * @return copy of this packet.
		 */
		public override Packet Copy()
		{
			SshFxpRename p = new SshFxpRename();
			p.oldPath = this.oldPath;
			p.newPath = this.newPath;
			return p;
		}

		public override Packet ApplyTo(ClientSession session)
		{
			SshFxpStatus response = (SshFxpStatus)base.ApplyTo(session);
			try
			{
				return CheckStatusResponse(response);
			}
			catch (System.Exception)
			{
				throw SftpExceptionFactory.GetException(response, OldPath);
			}
		}

		//
		//
		//

		/**
		 * Restores this packet from the specified blob.
		 *
		 * @param data packet in a byte array.
		 * @exception SftpException if failed to restore this packet,
		 * @exception NullPointerException if data == null.
		 */
		public override void Restore(byte[] data)
		{
			Ssh.Util.SshReader reader = new Ssh.Util.SshMemoryReader(data);
			try
			{
				byte type = reader.ReadByte();
				Assert.Equal(type, TYPE, "wrong packet type: " + type);
				this.id = reader.ReadUint32();
				this.oldPath = reader.ReadString();
				this.newPath = reader.ReadString();
			}
			catch (System.Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}

		/**
		 * Converts this packet to a byte array.
		 *
		 * @return packet in a byte array.
		 * @exception SftpException if failed to write the packet.
		 */
		public override byte[] ToArray()
		{
			Ssh.Util.SshMemoryWriter writer = new Ssh.Util.SshMemoryWriter();
			try
			{
				writer.WriteByte(type);
				writer.WriteUint32(this.id);
				writer.WriteString(this.oldPath);
				writer.WriteString(this.newPath);
				return writer.ToArray();
			}
			catch (System.Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}

		/**
		 * Best-effort string representation of this packet.
		 *
		 * @return string representation of this packet in a form suitable for debugging.
		 */
		public override string ToString()
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			s.Append("SSH_FXP_RENAME");
			s.Append(", old path: ").Append(oldPath);
			s.Append(", new path: ").Append(newPath);
			return s.ToString();
		}
	} // SshFxpRename class

	/**
	 * Represents a "SSH_FXP_RENAME" packet (extended form).
	 *
	 * @version 2.2
	 *
	 * @see <pre>
	 * SSH_FXP_RENAME
	 * byte      SSH_FXP_RENAME
	 * uint32    request-id
	 * string    oldpath
	 * string    newpath
	 * uint32    flags;
	 * </pre>
	 */
	public class SshFxpRename5 : SshFxpRename
	{
		protected long flags = 0;

		/**
		 * Overwrite destination file if it already exists.
		 */
		public const int SSH_FXP_RENAME_OVERWRITE = 0x00000001;

		/**
		 * Perform the rename operation atomically.
		 */
		public const int SSH_FXP_RENAME_ATOMIC = 0x00000002;

		/**
		 * Perform the rename in a native operation system dependant format.
		 */
		public const int SSH_FXP_RENAME_NATIVE = 0x00000004;

		//
		// attribute accessor/modifiers
		//
		public long Flags
		{
			get
			{
				return flags;
			}
			set
			{
				this.flags = value;
			}
		}

		/**
		 * Makes a copy of this packet.
		 *
		 * @return copy of this packet.
		 */
		public override Packet Copy()
		{
			SshFxpRename5 p = new SshFxpRename5();
			p.oldPath = this.oldPath;
			p.newPath = this.newPath;
			p.flags = this.flags;
			return p;
		}

		/**
		 * Restores this packet from the specified blob.
		 *
		 * @param data packet in a byte array.
		 * @exception SftpException if failed to restore this packet,
		 * @exception NullPointerException if data == null.
		 */
		public override void Restore(byte[] data)
		{
			Ssh.Util.SshReader reader = new Ssh.Util.SshMemoryReader(data);
			try
			{
				byte type = reader.ReadByte();
				Assert.Equal(type, TYPE, "wrong packet type: " + type);
				this.id = reader.ReadUint32();
				this.oldPath = reader.ReadString();
				this.newPath = reader.ReadString();
				this.flags = reader.ReadUint32();
			}
			catch (System.Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}

		/**
		 * Converts this packet to a byte array.
		 *
		 * @return packet in a byte array.
		 * @exception SftpException if failed to write the packet.
		 */
		public override byte[] ToArray()
		{
			Ssh.Util.SshMemoryWriter writer = new Ssh.Util.SshMemoryWriter();
			try
			{
				writer.WriteByte(type);
				writer.WriteUint32(this.id);
				writer.WriteString(this.oldPath);
				writer.WriteString(this.newPath);
				writer.WriteUint32(flags);
				return writer.ToArray();
			}
			catch (System.Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}

		/**
		 * Best-effort string representation of this packet.
		 *
		 * @return string representation of this packet in a form suitable for debugging.
		 */
		public override string ToString()
		{
			return base.ToString() + ", flags: " + flags;
		}
	}
}
