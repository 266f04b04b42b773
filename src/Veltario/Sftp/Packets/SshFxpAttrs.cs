using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Files attributes packet object
	/// </summary>
	public class SshFxpAttrs : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 105;

		/// <summary>Attributes that are sent in this packet</summary>
		protected Attrs attributes = null;

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpAttrs</code> object
		/// </summary>
		/// <param name="attibutes">attibutes to set</param>
		/// <exception cref="AssertionException">
		/// if one of the arguments is null
		/// </exception>
		public SshFxpAttrs(Attrs attibutes) : base(TYPE)
		{
			this.Attributes = attibutes;
		}
		// -----------------------------------------------------------------
		// public interface
		//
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
			return new SshFxpAttrs(attributes);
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
			buf.Append("SSH_FXP_ATTRS");
			buf.Append(", ").Append(attributes);
			return buf.ToString();
		}
	}
}
