using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Sftp.Packets
{
	/**
	 * Represents a "SSH_FXP_SYMLINK" packet.
	 *
	 * @version 2.1
	 *
	 * @see <pre>
	 * SSH_FXP_SYMLINK
	 * byte      SSH_FXP_SYMLINK
	 * uint32    request-id
	 * string    linkpath
	 * string    targetpath
	 * </pre>
	 */
	public class SshFxpSymlink : Packet
	{
		/**
		 * Packet type.
		 */
		public const byte TYPE = 20;

		/**
		 * Constructor.
		 */
		public SshFxpSymlink()
			: base(SshFxpSymlink.TYPE)
		{
		}

		//
		// Pattern.
		//
		protected string linkPath = string.Empty;
		protected string targetPath = string.Empty;

		//
		// Attribute modifiers/accessors
		//
		public string LinkPath
		{
			get
			{
				return linkPath;
			}
			set
			{
				Assert.NotNull(value);
				Assert.Greater(value.Length, 0, "bad pathname");
				linkPath = value;
			}
		}

		public string TargetPath
		{
			get
			{
				return targetPath;
			}
			set
			{
				Assert.NotNull(value);
				Assert.Greater(value.Length, 0, "bad pathname");
				targetPath = value;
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
			SshFxpSymlink p = new SshFxpSymlink();
			p.linkPath = this.linkPath;
			p.targetPath = this.targetPath;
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
				throw SftpExceptionFactory.GetException(response, targetPath);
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
				this.linkPath = reader.ReadString();
				this.targetPath = reader.ReadString();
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
				writer.WriteString(this.linkPath);
				writer.WriteString(this.targetPath);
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
			s.Append("SSH_FXP_SYMLINK");
			s.Append(", link path: ").Append(linkPath);
			s.Append(", target path: ").Append(targetPath);
			return s.ToString();
		}
	} // SshFxpSymlink class
}
