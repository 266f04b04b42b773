using System;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Open directory packet object
	/// </summary>
	public class SshFxpOpendir : Packet
	{
		/// <summary>Packet type</summary>
		public const byte TYPE = 11;

		/// <summary>Path to open</summary>
		protected string path = string.Empty;

		//
		// constructors
		//
		/// <summary>
		/// Creates a <code>SshFxpOpendir</code> object
		/// </summary>
		public SshFxpOpendir() : base(TYPE)
		{}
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
		// -----------------------------------------------------------------
		// Packet interface
		//
		/// <see cref="Packet.Copy"/>
		public override Packet Copy()
		{
			SshFxpOpendir packet = new SshFxpOpendir();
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
			Packet response = base.ApplyTo(session);
			if (response is SshFxpHandle) return response;
			if (response is SshFxpStatus) throw SftpExceptionFactory.GetException((SshFxpStatus)response, path);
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
				path = buffer.ReadString();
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
				buffer.WriteString(this.path);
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
			return "SSH_FXP_OPENDIR, path: " + path;
		}
	}
}
