using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Sftp.Packets
{
	/**
	 * Represents a "SSH_FXP_STATUS" packet.
	 *
	 * @version 2.1
	 *
	 * @see <pre>
	 * SSH_FXP_STATUS
	 * byte      SSH_FXP_STATUS
	 * uint32    request-id
	 * uint32    error/status code
	 *
	 * 	SSH_FX_OK=0
	 * 	SSH_FX_EOF=1
	 * 	SSH_FX_NO_SUCH_FILE=2
	 * 	SSH_FX_PERMISSION_DENIED=3
	 * 	SSH_FX_FAILURE=4
	 * 	SSH_FX_BAD_MESSAGE=5
	 * 	SSH_FX_NO_CONNECTION=6
	 * 	SSH_FX_CONNECTION_LOST=7
	 * 	SSH_FX_OP_UNSUPPORTED=8
	 * </pre>
	 */
	public class SshFxpStatus : Packet
	{
		/**
		 * Packet type.
		 */
		public const byte TYPE = 101;
		public const int SSH_FX_OK = 0;
		public const int SSH_FX_EOF = 1;
		public const int SSH_FX_NO_SUCH_FILE = 2;
		public const int SSH_FX_PERMISSION_DENIED = 3;
		public const int SSH_FX_FAILURE = 4;
		public const int SSH_FX_BAD_MESSAGE = 5;
		public const int SSH_FX_NO_CONNECTION = 6;
		public const int SSH_FX_CONNECTION_LOST = 7;
		public const int SSH_FX_OP_UNSUPPORTED = 8;

		/**
		 * Constructor.
		 */
		public SshFxpStatus()
			: base(SshFxpStatus.TYPE)
		{
		}

		//
		// Pattern.
		//
		protected long code = 0;

		//
		// Attributie accessors/modifiers.
		//
		public long Code
		{
			get
			{
				return code;
			}
			set
			{
				code = value;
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
			SshFxpStatus p = new SshFxpStatus();
			p.code = this.code;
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
				this.code = reader.ReadUint32();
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
				writer.WriteUint32(this.code);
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
			return "SSH_FXP_STATUS, code: " + code;
		}
	}

	/**
	 * Represents a "SSH_FXP_STATUS" packet (extended).
	 *
	 * @version 2.2
	 *
	 * @see <pre>
	 * SSH_FXP_STATUS
	 * byte      SSH_FXP_STATUS
	 * uint32    request-id
	 * uint32    error/status code
	 * string    error message (ISO-10646 UTF-8)
	 * string    language tag (as defined in [RFC-1766])
	 *
	 * // extended to include the following values for the error/status code
	 * 	SSH_FX_INVALID_HANDLE = 9;
	 * 	SSH_FX_NO_SUCH_PATH = 10;
	 * 	SSH_FX_FILE_ALREADY_EXISTS = 11;
	 * 	SSH_FX_WRITE_PROTECT = 12;
	 * 	SSH_FX_NO_MEDIA = 13;
	 * </pre>
	 */
	public class SshFxpStatus3 : SshFxpStatus
	{
		public const int SSH_FX_INVALID_HANDLE = 9;
		public const int SSH_FX_NO_SUCH_PATH = 10;
		public const int SSH_FX_FILE_ALREADY_EXISTS = 11;
		public const int SSH_FX_WRITE_PROTECT = 12;
		public const int SSH_FX_NO_MEDIA = 13;

		protected string message = string.Empty;
		protected string tag = string.Empty;

		//
		// Attribute accessor/modifiers
		//
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				Assert.NotNull(value);
				message = value;
			}
		}

		public string Tag
		{
			get
			{
				return tag;
			}
			set
			{
				Assert.NotNull(value);
				tag = value;
			}
		}


		/**
		 * Makes a copy of this packet.
		 *
		 * @return copy of this packet.
		 */
		public override Packet Copy()
		{
			SshFxpStatus3 p = new SshFxpStatus3();
			p.code = this.code;
			p.message = this.message;
			p.tag = this.tag;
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
				this.code = reader.ReadUint32();
				this.message = reader.ReadString();
				this.tag = reader.ReadString();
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
				writer.WriteUint32(this.code);
				writer.WriteString(message);
				writer.WriteString(tag);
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
			s.Append(base.ToString());
			s.Append(", message: ").Append(message);
			s.Append("(").Append(tag).Append(")");
			return s.ToString();
		}
	} // SshFxpStatus3 class

	/**
	 * Represents a "SSH_FXP_STATUS" packet (extended).
	 *
	 * @version 2.2
	 *
	 * @see <pre>
	 * SSH_FXP_STATUS
	 * byte      SSH_FXP_STATUS
	 * uint32    request-id
	 * uint32    error/status code
	 * string    error message (ISO-10646 UTF-8)
	 * string    language tag (as defined in [RFC-1766])
	 * byte[]    error data
	 *
	 *   // extended to include the following values for the error/status code
	 * 	SSH_FX_NO_SPACE_ON_FILESYSTEM	= 14;
	 * 	SSH_FX_QUOTA_EXCEEDED = 15;
	 * 	SSH_FX_UNKNOWN_PRINCIPLE = 16;
	 * 	SSH_FX_LOCK_CONFlICT = 17;
	 * 	SSH_FX_DIR_NOT_EMPTY = 18;
	 * 	SSH_FX_NOT_A_DIRECTORY = 19;
	 * 	SSH_FX_INVALID_FILENAME = 20;
	 * 	SSH_FX_LINK_LOOP = 21;
	 *
	 * </pre>
	 */
	public class SshFxpStatus5 : SshFxpStatus3
	{
		public const int SSH_FX_NO_SPACE_ON_FILESYSTEM = 14;
		public const int SSH_FX_QUOTA_EXCEEDED = 15;
		public const int SSH_FX_UNKNOWN_PRINCIPLE = 16;
		public const int SSH_FX_LOCK_CONFlICT = 17;
		public const int SSH_FX_DIR_NOT_EMPTY = 18;

		public const int SSH_FX_NOT_A_DIRECTORY = 19;
		public const int SSH_FX_INVALID_FILENAME = 20;
		public const int SSH_FX_LINK_LOOP = 21;

		protected byte[] data = new byte[0];

		//
		// Attribute accessor/modifier
		//
		public byte[] Data
		{
			get
			{
				return data;
			}
			set
			{
				Assert.NotNull(value);
				data = value;
			}
		}

		/**
		 * Makes a copy of this packet.
		 *
		 * @return copy of this packet.
		 */
		public override Packet Copy()
		{
			SshFxpStatus5 p = new SshFxpStatus5();
			p.code = this.code;
			p.message = this.message;
			p.tag = this.tag;
			p.data = this.data;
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
				this.code = reader.ReadUint32();
				this.message = reader.ReadString();
				this.tag = reader.ReadString();
				this.data = reader.ReadRest();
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
				writer.WriteUint32(this.code);
				writer.WriteString(message);
				writer.WriteString(tag);
				writer.Write(data);
				return writer.ToArray();
			}
			catch (System.Exception e)
			{
				throw new SftpException(e.Message, e);
			}
		}
	}
}
