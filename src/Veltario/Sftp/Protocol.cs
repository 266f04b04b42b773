using System;
using System.Collections;

using Veltario.Sftp.Packets;

namespace Veltario.Sftp {
    /// <summary>
    /// An SFTP protocol version: its number and the packet prototypes its
    /// requests are built from and its replies are decoded with, by packet type.
    /// </summary>
    public class Protocol {

        /// <summary>Versions 0 and 1: version 3 packets, STATUS without a message.</summary>
        public static readonly Protocol Version1 = new Protocol(1, new Attrs(), new FileInfo(), new SshFxpStatus());

        /// <summary>Version 2: as version 1 (RENAME added).</summary>
        public static readonly Protocol Version2 = new Protocol(2, new Attrs(), new FileInfo(), new SshFxpStatus());

        /// <summary>Version 3, the one OpenSSH speaks.</summary>
        public static readonly Protocol Version3 = new Protocol(3, new Attrs(), new FileInfo());

        /// <summary>Version 4: typed attributes, names without a long name, stat flags.</summary>
        public static readonly Protocol Version4 = new Protocol(4, new Attrs4(), new FileInfo4(),
            new SshFxpLstat4(), new SshFxpStat4(), new SshFxpFstat4());

        /// <summary>Version 5: attribute bits, new open flags, rename flags, status data.</summary>
        public static readonly Protocol Version5 = Later(5, new Attrs5());

        /// <summary>Version 6: the attributes of Attrs6, packets as version 5.</summary>
        public static readonly Protocol Version6 = Later(6, new Attrs6());

        /// <summary>Protocol version.</summary>
        private readonly long version;

        /// <summary>Packet prototypes by type.</summary>
        private readonly IDictionary packets = new Hashtable();

        /// <summary>
        /// Builds the table of version 3 packets with the given attributes and
        /// name entries, then replaces those that differ in this version.
        /// </summary>
        private Protocol(long version, Attrs attrs, FileInfo name, params Packet[] variants) {
            this.version = version;
            Add(new SshFxpInit(), new SshFxpVersion(), new SshFxpOpen(attrs), new SshFxpClose(), new SshFxpRead(),
                new SshFxpWrite(), new SshFxpLstat(), new SshFxpFstat(), new SshFxpSetstat(attrs),
                new SshFxpFsetstat(attrs), new SshFxpOpendir(), new SshFxpReaddir(), new SshFxpRemove(),
                new SshFxpMkdir(attrs), new SshFxpRmdir(), new SshFxpRealpath(), new SshFxpStat(),
                new SshFxpRename(), new SshFxpReadlink(), new SshFxpSymlink(), new SshFxpStatus3(),
                new SshFxpHandle(), new SshFxpData(), new SshFxpName(name), new SshFxpAttrs(attrs));
            Add(variants);
        }

        /// <summary>
        /// A table of version 5 or later.
        /// </summary>
        private static Protocol Later(long version, Attrs attrs) {
            return new Protocol(version, attrs, new FileInfo4(attrs), new SshFxpLstat4(), new SshFxpStat4(),
                new SshFxpFstat4(), new SshFxpOpen5(attrs), new SshFxpRename5(), new SshFxpStatus5());
        }

        private void Add(params Packet[] list) {
            foreach (Packet packet in list) {
                packets[(int) packet.Type] = packet;
            }
        }

        /// <summary>
        /// Gets the protocol version.
        /// </summary>
        public long Version {
            get { return version; }
        }

        /// <summary>
        /// Returns a fresh copy of the prototype of the given packet type, or null
        /// if this version has none.
        /// </summary>
        public Packet this[int type] {
            get {
                Packet packet = packets[type] as Packet;
                return packet == null ? null : packet.Copy();
            }
        }
    }
}
