using System;
using System.Collections;
using System.Text;

using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{
	/// <summary>
	/// File attributes of protocol versions 0 to 3: a 32-bit flag word, then each
	/// optional field whose flag bit is set (size, uid/gid, permissions, access and
	/// modification times, extended pairs). Attrs4, Attrs5 and Attrs6 extend it
	/// for the later versions.
	/// </summary>
	public class Attrs
	{
		/// <summary>Flag: size</summary>
		public const Int64 SSH_FILEXFER_ATTR_SIZE = 0x00000001;
		/// <summary>Flag: uid and gid (version 3 and lower)</summary>
		public const Int64 SSH_FILEXFER_ATTR_UIDGID = 0x00000002;
		/// <summary>Flag: permissions</summary>
		public const Int64 SSH_FILEXFER_ATTR_PERMISSIONS = 0x00000004;
		/// <summary>Flag: access and modification times (version 3 and lower)</summary>
		public const Int64 SSH_FILEXFER_ATTR_ACMODTIME = 0x00000008;
		/// <summary>Flag: extended pairs</summary>
		public const Int64 SSH_FILEXFER_ATTR_EXTENDED = 0x80000000;

		/// <summary>The start of the times the server sends, in seconds.</summary>
		public static readonly DateTime UNIX_ERA = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Which fields are present</summary>
		protected long flags = 0;
		/// <summary>Size in bytes</summary>
		protected long size = 0;
		/// <summary>Owner and group ids</summary>
		protected long uid = 0, gid = 0;
		/// <summary>POSIX permissions, file type bits included</summary>
		protected long permissions = 0;
		/// <summary>Access and modification times, seconds since UNIX_ERA</summary>
		protected long atime = 0, mtime = 0;
		/// <summary>Extended attributes: name to byte[] data</summary>
		protected IDictionary extensions = new Hashtable();

		/// <summary>
		/// Gets the size in bytes
		/// </summary>
		public long Size
		{
			get { return size; }
		}

		/// <summary>
		/// Gets the modification time, in seconds since UNIX_ERA
		/// </summary>
		public long Mtime
		{
			get { return mtime; }
		}

		/// <summary>
		/// Gets whether the file is a directory
		/// </summary>
		public virtual bool IsDirectory
		{
			get { return (permissions & 0xF000) == 0x4000; }
		}

		/// <summary>
		/// Makes a copy of these attributes, with their own extension map.
		/// </summary>
		public virtual Attrs Copy()
		{
			Attrs attrs = (Attrs)MemberwiseClone();
			attrs.extensions = new Hashtable(extensions);
			return attrs;
		}

		/// <summary>
		/// Reads the attributes from their wire form.
		/// </summary>
		public virtual void Restore(SshReader reader)
		{
			Assert.NotNull(reader);
			flags = reader.ReadUint32();
			RestoreSize(reader);
			if ((flags & SSH_FILEXFER_ATTR_UIDGID) == SSH_FILEXFER_ATTR_UIDGID)
			{
				uid = reader.ReadUint32();
				gid = reader.ReadUint32();
			}
			RestorePermissions(reader);
			if ((flags & SSH_FILEXFER_ATTR_ACMODTIME) == SSH_FILEXFER_ATTR_ACMODTIME)
			{
				atime = reader.ReadUint32();
				mtime = reader.ReadUint32();
			}
			RestoreExtensions(reader);
		}

		/// <summary>
		/// Writes the attributes in their wire form, in the order Restore reads them.
		/// </summary>
		public virtual void Store(SshWriter writer)
		{
			Assert.NotNull(writer);
			writer.WriteUint32(flags);
			StoreSize(writer);
			if ((flags & SSH_FILEXFER_ATTR_UIDGID) == SSH_FILEXFER_ATTR_UIDGID)
			{
				writer.WriteUint32(uid);
				writer.WriteUint32(gid);
			}
			StorePermissions(writer);
			if ((flags & SSH_FILEXFER_ATTR_ACMODTIME) == SSH_FILEXFER_ATTR_ACMODTIME)
			{
				writer.WriteUint32(atime);
				writer.WriteUint32(mtime);
			}
			StoreExtensions(writer);
		}

		protected void RestoreSize(SshReader reader)
		{
			if ((flags & SSH_FILEXFER_ATTR_SIZE) == SSH_FILEXFER_ATTR_SIZE)
				size = (long)reader.ReadUint64();
		}

		protected void RestorePermissions(SshReader reader)
		{
			if ((flags & SSH_FILEXFER_ATTR_PERMISSIONS) == SSH_FILEXFER_ATTR_PERMISSIONS)
				permissions = reader.ReadUint32();
		}

		protected void RestoreExtensions(SshReader reader)
		{
			if ((flags & SSH_FILEXFER_ATTR_EXTENDED) != SSH_FILEXFER_ATTR_EXTENDED) return;
			extensions.Clear();
			for (long count = reader.ReadUint32(); count > 0; count--)
			{
				string name = reader.ReadString();
				extensions[name] = reader.ReadStringAsByteArray();
			}
		}

		protected void StoreSize(SshWriter writer)
		{
			if ((flags & SSH_FILEXFER_ATTR_SIZE) == SSH_FILEXFER_ATTR_SIZE)
				writer.WriteUint64(size);
		}

		protected void StorePermissions(SshWriter writer)
		{
			if ((flags & SSH_FILEXFER_ATTR_PERMISSIONS) == SSH_FILEXFER_ATTR_PERMISSIONS)
				writer.WriteUint32(permissions);
		}

		protected void StoreExtensions(SshWriter writer)
		{
			if ((flags & SSH_FILEXFER_ATTR_EXTENDED) != SSH_FILEXFER_ATTR_EXTENDED) return;
			writer.WriteUint32(extensions.Count);
			IDictionaryEnumerator e = extensions.GetEnumerator();
			while (e.MoveNext())
			{
				writer.WriteString(e.Key as string);
				writer.WriteString(e.Value as byte[]);
			}
		}

		/// <summary>
		/// Owner and group columns of the listing line.
		/// </summary>
		protected virtual string OwnerGroup()
		{
			return String.Format("{0,-8} {1,-8}", uid, gid);
		}

		/// <summary>
		/// Returns an "ls -l" like line: type and permissions, owner, group, size
		/// and modification time (UTC).
		/// </summary>
		public override string ToString()
		{
			StringBuilder mode = new StringBuilder(IsDirectory ? "d" : "-");
			for (int i = 0; i < 9; i++)
				mode.Append((permissions & (0x100 >> i)) != 0 ? "rwx"[i % 3] : '-');
			return String.Format("{0} {1} {2,12} {3:yyyy-MM-dd HH:mm}", mode, OwnerGroup(), size,
				UNIX_ERA.AddSeconds(mtime));
		}
	}
}
