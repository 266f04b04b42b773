using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Sftp.Packets
{
	/**
	 * Represents a "SSH_FXP_SETSTAT" packet.
	 *
	 * @version 2.1
	 *
	 * @see <pre>
	 * SSH_FXP_SETSTAT
	 * byte      SSH_FXP_SETSTAT
	 * uint32    request-id
	 * string    path
	 * ATTRS     attrs
	 * </pre>
	 */
	public class SshFxpSetstat : Packet
	{
		/**
		 * Packet type.
		 */
		public const byte TYPE = 9;

		/**
		 * Constructor.
		 */
		public SshFxpSetstat(Attrs attibutes)
			: base(SshFxpSetstat.TYPE)
		{
			Attributes = attibutes;
		}

		//
		// Pattern.
		//
		protected string path = string.Empty;
		protected Attrs attributes = null;

		//
		// Attribute accessors/modifiers.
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

		public Attrs Attributes
		{
			get
			{
				// comment: return a copy to prevent client code to directly
				// access local attributes structure and purbe this packet.
				return attributes.Copy();
			}
			set
			{
				Assert.NotNull(value);
				// comment: save a copy to prevent client code from changing
				// our local values after a call to this set method.
				attributes = value.Copy();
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
			SshFxpSetstat p = new SshFxpSetstat(attributes);
			p.path = this.path;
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
				throw SftpExceptionFactory.GetException(response, path);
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
				this.attributes.Restore(reader);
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
				this.attributes.Store(writer);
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
			s.Append("SSH_FXP_SETSTAT");
			s.Append(", path: ").Append(path);
			s.Append(", ").Append(attributes);
			return s.ToString();
		}
	} //  SshFxpSetstat class
}
