using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Sftp.Packets
{
	/**
	 * Represents a "SSH_FXP_RMDIR" packet.
	 *
	 * @version 2.1
	 *
	 * @see <pre>
	 * SSH_FXP_RMDIR
	 * byte      SSH_FXP_RMDIR
	 * uint32    request-id
	 * string    path
	 * </pre>
	 */
	public class SshFxpRmdir : Packet
	{
		/**
		 * Packet type.
		 */
		public const byte TYPE = 15;

		/**
		 * Constructor.
		 */
		public SshFxpRmdir()
			: base(SshFxpRmdir.TYPE)
		{
		}

		//
		// Patterns
		//
		protected string pathname = string.Empty;

		//
		// Attribute modifers/accessors
		//
		public string Pathname
		{
			get
			{
				return pathname;
			}
			set
			{
				Assert.NotNull(value);
				Assert.GreaterOrEqual(value.Length, 0, "bad pathname");
				pathname = value;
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
			SshFxpRmdir p = new SshFxpRmdir();
			p.pathname = this.pathname;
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
				throw SftpExceptionFactory.GetException(response, pathname);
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
				this.pathname = reader.ReadString();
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
				writer.WriteString(this.pathname);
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
			return "SSH_FXP_RMDIR, pathname: " + pathname;
		}
	} // SshFxpRmdir class
}
