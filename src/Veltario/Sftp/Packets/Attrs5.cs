using System;

using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// File attributes of protocol version 5: those of version 4 plus the
	/// attribute bits (read-only, hidden, ...) after the ACL.
	/// </summary>
	public class Attrs5 : Attrs4
	{
		/// <summary>Flag: attribute bits</summary>
		public const Int64 SSH_FILEXFER_ATTR_BITS = 0x00000200;

		/// <summary>Attribute bits</summary>
		protected long bits = 0;

		protected override void RestoreBits(SshReader reader)
		{
			if ((flags & SSH_FILEXFER_ATTR_BITS) == SSH_FILEXFER_ATTR_BITS)
				bits = reader.ReadUint32();
		}

		protected override void StoreBits(SshWriter writer)
		{
			if ((flags & SSH_FILEXFER_ATTR_BITS) == SSH_FILEXFER_ATTR_BITS)
				writer.WriteUint32(bits);
		}
	}
}
