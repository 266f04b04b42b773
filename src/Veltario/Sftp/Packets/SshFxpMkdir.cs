using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Make directory packet object
	/// </summary>
	public class SshFxpMkdir : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 14;

		/// <summary>Path to create</summary>
		protected string path = string.Empty;

		/// <summary>Attributes to create a directory with</summary>
		protected Attrs attributes = null;

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpMkdir</code> object
		/// </summary>
		/// <param name="attibutes">attibutes to set</param>
		/// <exception cref="AssertionException">
		/// if one of the arguments is null
		/// </exception>
		public SshFxpMkdir(Attrs attibutes) : base(TYPE)
		{
			this.Attributes = attibutes;
		}
		// -----------------------------------------------------------------
		// public interface
		//
		/// <summary>
		/// Gets/sets the path
		/// </summary>
		public string Path
		{
			get { return path; }
			set
			{
				Assert.NotNull(value);
				path = value;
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
			SshFxpMkdir packet = new SshFxpMkdir(attributes);
			packet.path = this.path;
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
				throw SftpExceptionFactory.GetException(response, path);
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
				this.id = buffer.ReadUint32();
				this.path = buffer.ReadString();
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
				buffer.WriteString(path);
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
			buf.Append("SSH_FXP_MKDIR");
			buf.Append(", path: ").Append(path);
			buf.Append(", ").Append(attributes);
			return buf.ToString();
		}
	}
}
