/*
 * Holds the file attributes of the newest file-transfer protocol version and converts them to and
 * from their wire form. Restore reads a 32-bit flag word and a type byte, then reads each optional
 * field only when its flag bit is set. Store writes the same fields in the same order under the
 * same tests, so the two sequences must stay aligned or every later field is misread. Property
 * setters store a value and raise its flag, which is what makes Store emit it. Copy builds a new
 * instance field by field.
 */
using System;
using Veltario.Util;
using Veltario.Ssh.Util;

namespace Veltario.Sftp.Packets
{

    public class Attrs6 : Attrs5
    {

        public Attrs6()
        {
        }

        /// <summary>
        /// Scalar fields and the flags are copied directly, so the copy stores exactly the same
        /// fields. The ACL list and the extension map are filled entry by entry into the copy's own
        /// collections rather than assigned. The entries themselves are the same objects as in the
        /// source, so changing an entry's contents shows through both.
        /// </summary>
        public override Attrs Copy()
        {
            Attrs6 attrs = new Attrs6();

            attrs.flags = this.flags;
            attrs.type = this.type;
            attrs.size = this.size;
            attrs.allocationSize = this.allocationSize;
            attrs.owner = this.owner;
            attrs.group = this.group;
            attrs.permissions = this.permissions;
            attrs.atime = this.atime;
            attrs.atimeNs = this.atimeNs;
            attrs.createtime = this.createtime;
            attrs.createtimeNs = this.createtimeNs;
            attrs.mtime = this.mtime;
            attrs.mtimeNs = this.mtimeNs;

            System.Collections.IList acls = this.acls;

            foreach(object acl in acls)
            {
                attrs.acls.Add(acl);
            }

            attrs.bits = this.bits;
            attrs.textHint = this.textHint;
            attrs.mimeType = this.mimeType;
            attrs.linkCount = this.linkCount;
            attrs.untranslatedName = this.untranslatedName;

            System.Collections.IDictionaryEnumerator e = this.extensions.GetEnumerator();
            while (e.MoveNext())
            {
                attrs.extensions.Add(e.Key, e.Value);
            }

            return attrs;
        }

        public override void Restore(SshReader reader)
        {
            Assert.NotNull(reader);

            // Flags must be read before any optional field, because every Restore helper below
            // tests them to decide whether its field is present.
            flags = reader.ReadUint32();
            type  = reader.ReadByte();

            // This is the wire order and it mirrors Store. For example, flags 0x1400 (allocation
            // size and MIME type) mean a 64-bit size followed by a string, while text hint and
            // link count are skipped and keep their former values.
            RestoreSize(reader);
            RestoreAllocationsize(reader);
            RestoreOwnerGroup(reader);
            RestorePermissions(reader);
            RestoreAtime(reader);
            RestoreCreatetime(reader);
            RestoreMtime(reader);
            RestoreAcls(reader);
            RestoreBits(reader);
            RestoreTextHint(reader);
            RestoreMimeType(reader);
            RestoreLinkCount(reader);
            RestoreUntranslatedName(reader);
            RestoreExtensions(reader);
        }

        protected void RestoreAllocationsize(SshReader reader)
        {
            // A clear bit leaves allocationSize untouched, so a reused instance keeps its earlier
            // value even though the new flags no longer include it.
            if ((flags & SSH_FILEXFER_ATTR_ALLOCATION_SIZE) == SSH_FILEXFER_ATTR_ALLOCATION_SIZE)
                allocationSize = (long)reader.ReadUint64();
        }

        protected void RestoreTextHint(SshReader reader)
        {
            if ((flags & SSH_FILEXFER_ATTR_TEXT_HINT) == SSH_FILEXFER_ATTR_TEXT_HINT)
                textHint = reader.ReadByte();
        }

        protected void RestoreMimeType(SshReader reader)
        {
            if ((flags & SSH_FILEXFER_ATTR_MIME_TYPE) == SSH_FILEXFER_ATTR_MIME_TYPE)
                mimeType = reader.ReadString();
        }

        protected void RestoreLinkCount(SshReader reader)
        {
            if ((flags & SSH_FILEXFER_ATTR_LINK_COUNT) == SSH_FILEXFER_ATTR_LINK_COUNT)
                linkCount = reader.ReadUint32();
        }

        protected void RestoreUntranslatedName(SshReader reader)
        {
            if ((flags & SSH_FILEXFER_ATTR_UNTRANSLATED_NAME) == SSH_FILEXFER_ATTR_UNTRANSLATED_NAME)
                untranslatedName = reader.ReadString();
        }

        /// <summary>
        /// Flags and type are written first, then each field whose bit is set, in the order Restore
        /// reads them. A field whose bit is clear adds no bytes, whatever value it holds.
        /// </summary>
        public override void Store(SshWriter writer)
        {
            Veltario.Util.Assert.NotNull(writer);

            writer.WriteUint32(flags);
            writer.WriteByte(type);

            StoreSize(writer);
            StoreAllocationSize(writer);
            StoreOwnerGroup(writer);
            StorePermissions(writer);
            StoreAtime(writer);
            StoreCreatetime(writer);
            StoreMtime(writer);
            StoreAcls(writer);
            StoreBits(writer);
            StoreTextHint(writer);
            StoreMimeType(writer);
            StoreLinkCount(writer);
            StoreUntranslatedName(writer);
            StoreExtensions(writer);
        }

        protected void StoreAllocationSize(SshWriter writer)
        {
            // The signed field is converted to decimal, the type WriteUint64 takes, and written as
            // an unsigned 64-bit value.
            if ((flags & SSH_FILEXFER_ATTR_ALLOCATION_SIZE) == SSH_FILEXFER_ATTR_ALLOCATION_SIZE)
                writer.WriteUint64(allocationSize);
        }

        protected void StoreTextHint(SshWriter writer)
        {
            if ((flags & SSH_FILEXFER_ATTR_TEXT_HINT) == SSH_FILEXFER_ATTR_TEXT_HINT)
                writer.WriteByte(textHint);
        }

        protected void StoreMimeType(SshWriter writer)
        {
            if ((flags & SSH_FILEXFER_ATTR_MIME_TYPE) == SSH_FILEXFER_ATTR_MIME_TYPE)
                writer.WriteString(mimeType);
        }

        protected void StoreLinkCount(SshWriter writer)
        {
            if ((flags & SSH_FILEXFER_ATTR_LINK_COUNT) == SSH_FILEXFER_ATTR_LINK_COUNT)
                writer.WriteUint32(linkCount);
        }

        protected void StoreUntranslatedName(SshWriter writer)
        {
            if ((flags & SSH_FILEXFER_ATTR_UNTRANSLATED_NAME) == SSH_FILEXFER_ATTR_UNTRANSLATED_NAME)
                writer.WriteString(untranslatedName);
        }

        /// <summary>
        /// Flag bits for the fields added here; each is tested with a mask-and-compare in the
        /// Restore and Store helpers.
        /// </summary>
        public const Int64 SSH_FILEXFER_ATTR_ALLOCATION_SIZE = 0x00000400;

        /// <summary>
        /// Setting the value also sets its flag so the next Store writes it; none of these setters
        /// ever clears a flag once it is set.
        /// </summary>
        public long AllocationSize
        {
            get { return allocationSize; }
            set
            {
                allocationSize = value;
                flags |= Attrs6.SSH_FILEXFER_ATTR_ALLOCATION_SIZE;
            }
        }

        public const Int64 SSH_FILEXFER_ATTR_TEXT_HINT = 0x00000800;
        /// <summary>
        /// Possible values of the text hint byte, one bit each.
        /// </summary>
        public const Byte SSH_FILEXFER_ATTR_KNOWN_TEXT = 0x01;
        public const Byte SSH_FILEXFER_ATTR_GUESSED_TEXT = 0x02;
        public const Byte SSH_FILEXFER_ATTR_KNOWN_BINARY = 0x04;
        public const Byte SSH_FILEXFER_ATTR_GUESSED_BINARY = 0x08;

        public byte TextHint
        {
            get { return textHint; }
            set
            {
                textHint = value;
                flags |= Attrs6.SSH_FILEXFER_ATTR_TEXT_HINT;
            }
        }


        public const Int64 SSH_FILEXFER_ATTR_MIME_TYPE = 0x00001000;

        /// <summary>
        /// Null is rejected before the flag is raised, so a set MIME type flag is never paired with
        /// a null string.
        /// </summary>
        public string MimeType
        {
            get { return mimeType; }
            set
            {
                Veltario.Util.Assert.NotNull(value);

                mimeType = value;
                flags |= Attrs6.SSH_FILEXFER_ATTR_MIME_TYPE;
            }
        }

        public const Int64 SSH_FILEXFER_ATTR_LINK_COUNT = 0x00002000;

        public long LinkCount
        {
            get { return linkCount; }
            set
            {
                linkCount = value;
                flags |= Attrs6.SSH_FILEXFER_ATTR_LINK_COUNT;
            }
        }

        public const Int64 SSH_FILEXFER_ATTR_UNTRANSLATED_NAME = 0x00004000;
        public const Int64 SSH_FILEXFER_ATTR_FLAGS_TRANSLATION_ERR = 0x00000800;

        public string UntranslatedName
        {
            get { return untranslatedName; }
            set
            {
                Veltario.Util.Assert.NotNull(value);

                untranslatedName = value;
                flags |= Attrs6.SSH_FILEXFER_ATTR_UNTRANSLATED_NAME;
            }
        }

        /// <summary>
        /// These defaults stay until a setter or Restore replaces them, and they reach the wire
        /// only when the matching flag is set.
        /// </summary>
        protected long allocationSize = 0;
        protected byte textHint = 0;
        protected string mimeType = string.Empty;
        protected long linkCount = 0;
        protected string untranslatedName = string.Empty;
    }

}
