/*
 * Holds an SFTP write request and converts it to and from bytes. The request is a file handle, a
 * 64-bit offset and a block of bytes. ToArray writes the type byte, request id, handle, offset and
 * data in that order. Restore reads the same fields back in the same order, so the two methods
 * must change together. ApplyTo sends the packet through the base class and passes the reply to
 * CheckStatusResponse.
 */
using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.Text;

namespace Veltario.Sftp.Packets
{
  public class SshFxpWrite : Packet
  {
    public const byte TYPE = 6;
    /// <summary>
    /// Handle and data start as empty arrays and their setters reject null, so ToArray never writes
    /// a null field.
    /// </summary>
    protected byte[] handle = new byte[0];
    protected long offset = 0;
    protected byte[] data = new byte[0];

    public SshFxpWrite()
      : base(TYPE)
    {
    }

    public byte[] Handle
    {
      get => this.handle;
      set
      {
        Assert.NotNull(value);
        this.handle = value;
      }
    }

    public long Offset
    {
      get => this.offset;
      set => this.offset = value;
    }

    public byte[] Data
    {
      get => this.data;
      set
      {
        Assert.NotNull(value);
        this.data = value;
      }
    }

    /// <summary>
    /// The copy shares the handle and data arrays with this packet, so a change to their bytes
    /// shows in both.
    /// </summary>
    public override Packet Copy()
    {
      SshFxpWrite sshFxpWrite = new SshFxpWrite();
      sshFxpWrite.handle = this.handle;
      sshFxpWrite.offset = this.offset;
      sshFxpWrite.data = this.data;
      return sshFxpWrite;
    }

    public override Packet ApplyTo(ClientSession session) => this.CheckStatusResponse(base.ApplyTo(session));

    /// <summary>
    /// Any exception from the type check or the reads is rethrown as SftpException, with the
    /// original as its inner exception.
    /// </summary>
    public override void Restore(byte[] data)
    {
      SshReader sshReader = new SshMemoryReader(data);
      try
      {
        byte type = sshReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong packet type: " + type);
        this.id = sshReader.ReadUint32();
        this.handle = sshReader.ReadStringAsByteArray();
        // The offset is read as an unsigned 64-bit value, so a value at or above 2^63 becomes
        // negative after the cast to long.
        this.offset = (long) sshReader.ReadUint64();
        this.data = sshReader.ReadStringAsByteArray();
      }
      catch (Exception ex)
      {
        throw new SftpException(ex.Message, ex);
      }
    }

    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteUint32(this.id);
        sshMemoryWriter.WriteString(this.handle);
        sshMemoryWriter.WriteUint64(this.offset);
        // Example: a 4-byte handle and 10 data bytes, with SSH string framing, encode to 1 + 4 +
        // (4+4) + 8 + (4+10) = 35 bytes.
        sshMemoryWriter.WriteString(this.data);
        return sshMemoryWriter.ToArray();
      }
      catch (Exception ex)
      {
        throw new SftpException(ex.Message, ex);
      }
    }

    /// <summary>
    /// The data bytes are left out of the text.
    /// </summary>
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_FXP_WRITE");
      stringBuilder.Append(", handle: ").Append(this.handle);
      stringBuilder.Append(", offset: ").Append(this.offset);
      return stringBuilder.ToString();
    }
  }
}
