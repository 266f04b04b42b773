using System;
using System.Collections;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// File attributes of protocol version 4: a flag word and a type byte, then
	/// size, owner and group names, permissions, 64-bit access, create and
	/// modification times (with nanoseconds when asked), the ACL and extended pairs.
	/// </summary>
	public class Attrs4 : Attrs
	{
		/// <summary>Flag: access time</summary>
		public const Int64 SSH_FILEXFER_ATTR_ACCESSTIME = 0x00000008;
		/// <summary>Flag: create time</summary>
		public const Int64 SSH_FILEXFER_ATTR_CREATETIME = 0x00000010;
		/// <summary>Flag: modification time</summary>
		public const Int64 SSH_FILEXFER_ATTR_MODIFYTIME = 0x00000020;
		/// <summary>Flag: ACL</summary>
		public const Int64 SSH_FILEXFER_ATTR_ACL = 0x00000040;
		/// <summary>Flag: owner and group names</summary>
		public const Int64 SSH_FILEXFER_ATTR_OWNERGROUP = 0x00000080;
		/// <summary>Flag: nanoseconds follow each time</summary>
		public const Int64 SSH_FILEXFER_ATTR_SUBSECOND_TIMES = 0x00000100;

		/// <summary>File type: directory</summary>
		public const byte SSH_FILEXFER_TYPE_DIRECTORY = 2;
		/// <summary>File type: unknown</summary>
		public const byte SSH_FILEXFER_TYPE_UNKNOWN = 5;

		/// <summary>File type</summary>
		protected byte type = SSH_FILEXFER_TYPE_UNKNOWN;
		/// <summary>Owner and group names</summary>
		protected string owner = string.Empty, group = string.Empty;
		/// <summary>Nanoseconds of the times, and the create time</summary>
		protected long atimeNs = 0, createtime = 0, createtimeNs = 0, mtimeNs = 0;
		/// <summary>The ACL, kept as its wire form (one byte[] at most)</summary>
		protected IList acls = new ArrayList();

		/// <see cref="Attrs.IsDirectory"/>
		public override bool IsDirectory
		{
			get { return type == SSH_FILEXFER_TYPE_DIRECTORY; }
		}

		/// <see cref="Attrs.Copy"/>
		public override Attrs Copy()
		{
			Attrs4 attrs = (Attrs4)base.Copy();
			attrs.acls = new ArrayList(acls);
			return attrs;
		}

		/// <see cref="Attrs.Restore"/>
		public override void Restore(SshReader reader)
		{
			Assert.NotNull(reader);
			flags = reader.ReadUint32();
			type = reader.ReadByte();
			RestoreSize(reader);
			RestoreOwnerGroup(reader);
			RestorePermissions(reader);
			RestoreAtime(reader);
			RestoreCreatetime(reader);
			RestoreMtime(reader);
			RestoreAcls(reader);
			RestoreBits(reader);
			RestoreExtensions(reader);
		}

		/// <see cref="Attrs.Store"/>
		public override void Store(SshWriter writer)
		{
			Assert.NotNull(writer);
			writer.WriteUint32(flags);
			writer.WriteByte(type);
			StoreSize(writer);
			StoreOwnerGroup(writer);
			StorePermissions(writer);
			StoreAtime(writer);
			StoreCreatetime(writer);
			StoreMtime(writer);
			StoreAcls(writer);
			StoreBits(writer);
			StoreExtensions(writer);
		}

		protected void RestoreOwnerGroup(SshReader reader)
		{
			if ((flags & SSH_FILEXFER_ATTR_OWNERGROUP) != SSH_FILEXFER_ATTR_OWNERGROUP) return;
			owner = reader.ReadString();
			group = reader.ReadString();
		}

		protected void RestoreAtime(SshReader reader)
		{
			if ((flags & SSH_FILEXFER_ATTR_ACCESSTIME) == SSH_FILEXFER_ATTR_ACCESSTIME)
				atime = RestoreTime(reader, ref atimeNs);
		}

		protected void RestoreCreatetime(SshReader reader)
		{
			if ((flags & SSH_FILEXFER_ATTR_CREATETIME) == SSH_FILEXFER_ATTR_CREATETIME)
				createtime = RestoreTime(reader, ref createtimeNs);
		}

		protected void RestoreMtime(SshReader reader)
		{
			if ((flags & SSH_FILEXFER_ATTR_MODIFYTIME) == SSH_FILEXFER_ATTR_MODIFYTIME)
				mtime = RestoreTime(reader, ref mtimeNs);
		}

		/// <summary>
		/// Reads an int64 time and, with SUBSECOND_TIMES, its uint32 nanoseconds.
		/// </summary>
		private long RestoreTime(SshReader reader, ref long nanoseconds)
		{
			long seconds = (long)reader.ReadUint64();
			if ((flags & SSH_FILEXFER_ATTR_SUBSECOND_TIMES) == SSH_FILEXFER_ATTR_SUBSECOND_TIMES)
				nanoseconds = reader.ReadUint32();
			return seconds;
		}

		protected void RestoreAcls(SshReader reader)
		{
			if ((flags & SSH_FILEXFER_ATTR_ACL) != SSH_FILEXFER_ATTR_ACL) return;
			acls.Clear();
			acls.Add(reader.ReadStringAsByteArray());
		}

		protected void StoreOwnerGroup(SshWriter writer)
		{
			if ((flags & SSH_FILEXFER_ATTR_OWNERGROUP) != SSH_FILEXFER_ATTR_OWNERGROUP) return;
			writer.WriteString(owner);
			writer.WriteString(group);
		}

		protected void StoreAtime(SshWriter writer)
		{
			if ((flags & SSH_FILEXFER_ATTR_ACCESSTIME) == SSH_FILEXFER_ATTR_ACCESSTIME)
				StoreTime(writer, atime, atimeNs);
		}

		protected void StoreCreatetime(SshWriter writer)
		{
			if ((flags & SSH_FILEXFER_ATTR_CREATETIME) == SSH_FILEXFER_ATTR_CREATETIME)
				StoreTime(writer, createtime, createtimeNs);
		}

		protected void StoreMtime(SshWriter writer)
		{
			if ((flags & SSH_FILEXFER_ATTR_MODIFYTIME) == SSH_FILEXFER_ATTR_MODIFYTIME)
				StoreTime(writer, mtime, mtimeNs);
		}

		private void StoreTime(SshWriter writer, long seconds, long nanoseconds)
		{
			writer.WriteUint64(seconds);
			if ((flags & SSH_FILEXFER_ATTR_SUBSECOND_TIMES) == SSH_FILEXFER_ATTR_SUBSECOND_TIMES)
				writer.WriteUint32(nanoseconds);
		}

		protected void StoreAcls(SshWriter writer)
		{
			if ((flags & SSH_FILEXFER_ATTR_ACL) == SSH_FILEXFER_ATTR_ACL)
				writer.WriteString(acls.Count > 0 ? acls[0] as byte[] : new byte[0]);
		}

		/// <summary>
		/// Attribute bits come after the ACL from version 5 on (Attrs5); none here.
		/// </summary>
		protected virtual void RestoreBits(SshReader reader)
		{
		}

		protected virtual void StoreBits(SshWriter writer)
		{
		}

		/// <see cref="Attrs.OwnerGroup"/>
		protected override string OwnerGroup()
		{
			return String.Format("{0,-8} {1,-8}", owner, group);
		}
	}
}
