using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Sftp.Packets
{
	/**
	 * Represents a "SSH_FXP_READLINK" packet.
	 *
	 * @version 2.1
	 *
	 * @see <pre>
	 * SSH_FXP_READLINK
	 * byte      SSH_FXP_READLINK
	 * uint32    request-id
	 * string    path
	 * </pre>
	 *
	 * @see PacketLayout
	 */
	public class SshFxpReadlink : Packet
	{
		/**
		 * Packet type.
		 */
		public const byte TYPE = 19;

		/**
		 * Constructor.
		 */
		public SshFxpReadlink()
			: base(SshFxpReadlink.TYPE)
		{
		}

		//
		// Patterns
		//
		protected string path = string.Empty;

		//
		// attribute accessors/modifiers.
		//
		public string Path
		{
			get
			{
				return path;
			}
			set
			{
				Assert.NotNull(value);
				path = value;
			}
		}

		//
		//
		//

		/**
		 * Makes a copy of this packet.
		 *
		 * @return copy of this packet.
		 */
		public override Packet Copy()
		{
			SshFxpReadlink p = new SshFxpReadlink();
			p.path = this.path;
			return p;
		}

		public override Packet ApplyTo(ClientSession session)
		{
			Packet response = base.ApplyTo(session);
			if ((response is SshFxpName) == true)
			{
				return response;
			}
			else
				if ((response is SshFxpStatus) == true)
			{
				throw SftpExceptionFactory.GetException((SshFxpStatus)response, path);
			}
			else
			{
				throw new SftpException("bad server response: " + response);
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
				this.path = reader.ReadString();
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
				writer.WriteString(this.path);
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
			return "SSH_FXP_READLINK, path: " + path;
		}
	}
}
