using System;

using Veltario.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// Base of the SFTP request and reply packets: a type byte, a request id and
	/// the wire form each subclass reads and writes.
	/// </summary>
	public abstract class Packet
	{
		/// <summary>Packet type</summary>
		protected byte type;

		/// <summary>Request id (uint32)</summary>
		protected long id = 0;

		/// <summary>
		/// Creates a packet of the given type
		/// </summary>
		/// <param name="type">packet type</param>
		protected Packet(byte type)
		{
			this.type = type;
		}

		/// <summary>
		/// Gets the packet type
		/// </summary>
		public byte Type
		{
			get { return type; }
		}

		/// <summary>
		/// Gets/sets the request id
		/// </summary>
		public long Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// Makes a copy of this packet.
		/// </summary>
		public abstract Packet Copy();

		/// <summary>
		/// Restores this packet from its wire form (type byte first, no length).
		/// </summary>
		public abstract void Restore(byte[] data);

		/// <summary>
		/// Converts this packet to its wire form (type byte first, no length).
		/// </summary>
		public abstract byte[] ToArray();

		/// <summary>
		/// Sends this request through the session and returns the server's reply.
		/// </summary>
		/// <exception cref="SftpException">an SFTP protocol or I/O error</exception>
		public virtual Packet ApplyTo(ClientSession session)
		{
			Assert.NotNull(session);
			return session.Execute(this);
		}

		/// <summary>
		/// Returns the reply if it is an SSH_FXP_STATUS with code SSH_FX_OK.
		/// </summary>
		/// <exception cref="SftpException">any other reply</exception>
		protected Packet CheckStatusResponse(Packet response)
		{
			SshFxpStatus status = response as SshFxpStatus;
			if (status == null) throw new SftpException("bad server response: " + response);
			if (status.Code != SshFxpStatus.SSH_FX_OK) throw SftpExceptionFactory.GetException(status, null);
			return status;
		}
	}
}
