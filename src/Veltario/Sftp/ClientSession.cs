using System;
using System.IO;

using Veltario.Sftp.Packets;
using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Sftp {
    /// <summary>
    /// An SFTP client session over the subsystem stream of a transport. Each
    /// request goes out with its length and a new id; the reply is read whole
    /// and decoded with the packet table of the current protocol version.
    /// </summary>
    public class ClientSession {

        /// <summary>
        /// Largest data sent in one WRITE: every server takes packets of 34000
        /// bytes, longer ones may end the connection.
        /// </summary>
        private const int MAX_WRITE = 32768;

        /// <summary>
        /// Attributes asked for by LSTAT from version 4 on.
        /// </summary>
        private const long LSTAT_FLAGS = Attrs.SSH_FILEXFER_ATTR_SIZE | Attrs.SSH_FILEXFER_ATTR_PERMISSIONS |
            Attrs4.SSH_FILEXFER_ATTR_ACCESSTIME | Attrs4.SSH_FILEXFER_ATTR_MODIFYTIME | Attrs4.SSH_FILEXFER_ATTR_OWNERGROUP;

        private readonly Transport transport;
        private readonly Stream stream;
        private Protocol protocol = null;
        private long lastId = 0;

        /// <summary>
        /// Creates a session over the stream of the started transport.
        /// </summary>
        public ClientSession(Transport transport) {
            Assert.NotNull(transport);
            this.transport = transport;
            this.stream = transport.GetStream();
        }

        /// <summary>
        /// Gets or sets the protocol version whose packets this session uses.
        /// </summary>
        public Protocol Protocol {
            get { return protocol; }
            set {
                Assert.NotNull(value);
                protocol = value;
            }
        }

        /// <summary>
        /// Sends a request and returns the server's reply.
        /// </summary>
        /// <exception cref="SftpException">if not connected, on an I/O error or a bad reply.</exception>
        public Packet Execute(Packet request) {
            lock (this) {
                if (!transport.IsStarted) {
                    throw new SftpException("not connected");
                }

                try {
                    request.Id = lastId = (lastId + 1) & 0xFFFFFFFFL;
                    SshMemoryWriter writer = new SshMemoryWriter();
                    writer.WriteString(request.ToArray());
                    byte[] packet = writer.ToArray();
                    stream.Write(packet, 0, packet.Length);
                    stream.Flush();

                    byte[] payload = ReadFully((int) new SshMemoryReader(ReadFully(4)).ReadUint32());
                    Packet reply = payload.Length == 0 ? null : protocol[payload[0]];
                    if (reply == null) {
                        throw new SftpException("unknown packet type");
                    }
                    reply.Restore(payload);
                    if (reply.Type != SshFxpVersion.TYPE && reply.Id != request.Id) {
                        throw new SftpException("bad reply id: " + reply.Id);
                    }
                    return reply;
                } catch (IOException e) {
                    throw new SftpException(e);
                }
            }
        }

        /// <summary>
        /// Reads exactly count bytes from the stream.
        /// </summary>
        private byte[] ReadFully(int count) {
            byte[] buffer = new byte[count];
            for (int done = 0, n; done < count; done += n) {
                if ((n = stream.Read(buffer, done, count - done)) <= 0) {
                    throw new EndOfStreamException("connection closed");
                }
            }
            return buffer;
        }

        /// <summary>
        /// Sends INIT with the version of the current protocol and returns the server's VERSION.
        /// </summary>
        public SshFxpVersion InitProtocol() {
            SshFxpInit request = protocol[SshFxpInit.TYPE] as SshFxpInit;
            request.Version = protocol.Version;
            return request.ApplyTo(this) as SshFxpVersion;
        }

        /// <summary>
        /// Returns the canonical absolute form of a path.
        /// </summary>
        public string Realpath(string path) {
            SshFxpRealpath request = protocol[SshFxpRealpath.TYPE] as SshFxpRealpath;
            request.Path = path;
            return (request.ApplyTo(this) as SshFxpName)[0].Name;
        }

        /// <summary>
        /// Returns the attributes of a path, not following a symbolic link.
        /// </summary>
        public Attrs Lstat(string path) {
            SshFxpLstat request = protocol[SshFxpLstat.TYPE] as SshFxpLstat;
            request.Path = path;
            if (request is SshFxpLstat4) {
                (request as SshFxpLstat4).Flags = LSTAT_FLAGS;
            }
            return (request.ApplyTo(this) as SshFxpAttrs).Attributes;
        }

        /// <summary>
        /// Removes a file.
        /// </summary>
        public void Remove(string path) {
            SshFxpRemove request = protocol[SshFxpRemove.TYPE] as SshFxpRemove;
            request.Pathname = path;
            request.ApplyTo(this);
        }

        /// <summary>
        /// Renames a file or directory, replacing an existing file of the new name:
        /// with the overwrite flag from version 5 on, before that, when the old path
        /// exists, by removing it and trying again.
        /// </summary>
        public void Rename(string oldPath, string newPath) {
            SshFxpRename request = protocol[SshFxpRename.TYPE] as SshFxpRename;
            request.OldPath = oldPath;
            request.NewPath = newPath;
            if (request is SshFxpRename5) {
                (request as SshFxpRename5).Flags = SshFxpRename5.SSH_FXP_RENAME_OVERWRITE;
            }
            try {
                request.ApplyTo(this);
            } catch (SftpException) when (!(request is SshFxpRename5) && LstatOrNull(oldPath) != null &&
                    LstatOrNull(newPath)?.IsDirectory == false) {
                Remove(newPath);
                request.ApplyTo(this);
            }
        }

        /// <summary>
        /// Returns the attributes of a path as Lstat does, or null if the server refuses them.
        /// </summary>
        private Attrs LstatOrNull(string path) {
            try {
                return Lstat(path);
            } catch (SftpException) {
                return null;
            }
        }

        /// <summary>
        /// Creates a directory with the server's default attributes.
        /// </summary>
        public void Mkdir(string path) {
            SshFxpMkdir request = protocol[SshFxpMkdir.TYPE] as SshFxpMkdir;
            request.Path = path;
            request.ApplyTo(this);
        }

        /// <summary>
        /// Removes an empty directory.
        /// </summary>
        public void Rmdir(string path) {
            SshFxpRmdir request = protocol[SshFxpRmdir.TYPE] as SshFxpRmdir;
            request.Pathname = path;
            request.ApplyTo(this);
        }

        /// <summary>
        /// Opens a directory for reading and returns its handle.
        /// </summary>
        public byte[] Opendir(string path) {
            SshFxpOpendir request = protocol[SshFxpOpendir.TYPE] as SshFxpOpendir;
            request.Path = path;
            return (request.ApplyTo(this) as SshFxpHandle).Handle;
        }

        /// <summary>
        /// Reads the next entries of an open directory; null at its end.
        /// </summary>
        public SshFxpName Readdir(byte[] handle) {
            SshFxpReaddir request = protocol[SshFxpReaddir.TYPE] as SshFxpReaddir;
            request.Handle = handle;
            return request.ApplyTo(this) as SshFxpName;
        }

        /// <summary>
        /// Closes a file or directory handle.
        /// </summary>
        public void Close(byte[] handle) {
            SshFxpClose request = protocol[SshFxpClose.TYPE] as SshFxpClose;
            request.Handle = handle;
            request.ApplyTo(this);
        }

        /// <summary>
        /// Reads up to length bytes at offset; null at end of file.
        /// </summary>
        public SshFxpData Read(byte[] handle, long offset, int length) {
            SshFxpRead request = protocol[SshFxpRead.TYPE] as SshFxpRead;
            request.Handle = handle;
            request.Offset = offset;
            request.Length = length;
            return request.ApplyTo(this) as SshFxpData;
        }

        /// <summary>
        /// Writes data at offset, in WRITE requests of at most MAX_WRITE bytes.
        /// </summary>
        public void Write(byte[] handle, byte[] data, long offset) {
            int done = 0;
            do {
                int n = Math.Min(MAX_WRITE, data.Length - done);
                byte[] part = data;
                if (n != data.Length) {
                    part = new byte[n];
                    Array.Copy(data, done, part, 0, n);
                }
                SshFxpWrite request = protocol[SshFxpWrite.TYPE] as SshFxpWrite;
                request.Handle = handle;
                request.Offset = offset + done;
                request.Data = part;
                request.ApplyTo(this);
                done += n;
            } while (done < data.Length);
        }
    }
}
