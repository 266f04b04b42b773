/*
 * Message that asks the peer to open a channel. It carries the channel type, the sender's own
 * channel number, a window size, a maximum packet size and trailing type-specific bytes. It has no
 * recipient channel, so it derives from Message directly and is dispatched only at connection
 * level. RestoreFrom and ToArray use the same field order.
 */
using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelOpen : Message, ConnectionDispatchable
  {
    public const byte TYPE = 90;
    private readonly string channelType;
    private readonly long senderChannel;
    private readonly long initialWindowSize;
    private readonly long maxPacketSize;
    private readonly byte[] data;
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(SshMsgChannelOpen.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte type = sshMemoryReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong message type: " + type);
        string channelType = sshMemoryReader.ReadString();
        // The sender channel, window size and packet size are each read as unsigned 32-bit, 0 to
        // 4294967295, into a long.
        long senderChannel = sshMemoryReader.ReadUint32();
        long initialWindowSize = sshMemoryReader.ReadUint32();
        long maxPacketSize = sshMemoryReader.ReadUint32();
        // Every byte after the fixed fields is kept whole and not parsed here; with no trailing
        // bytes this is an empty array.
        byte[] rest = sshMemoryReader.ReadRest();
        return new SshMsgChannelOpen(channelType, senderChannel, initialWindowSize, maxPacketSize, rest);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, ex);
      }
    }

    public SshMsgChannelOpen(
      string channelType,
      long senderChannel,
      long initialWindowSize,
      long maxPacketSize,
      byte[] data)
      : base(TYPE)
    {
      Assert.NotNull(channelType);
      // The channel type and trailing data must be non-null; an empty array is allowed.
      Assert.NotNull(data);
      this.channelType = channelType;
      this.senderChannel = senderChannel;
      this.initialWindowSize = initialWindowSize;
      this.maxPacketSize = maxPacketSize;
      this.data = data;
    }

    public string ChannelType => this.channelType;

    public long SenderChannel => this.senderChannel;

    public long InitialWindowSize => this.initialWindowSize;

    public long MaxPacketSize => this.maxPacketSize;

    public byte[] Data => this.data;

    public void Accept(ConnectionDispatcher dispatcher)
    {
      Assert.NotNull(dispatcher);
      dispatcher.OnSshMsgChannelOpen(this);
    }

    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteString(this.channelType);
        sshMemoryWriter.WriteUint32(this.senderChannel);
        sshMemoryWriter.WriteUint32(this.initialWindowSize);
        sshMemoryWriter.WriteUint32(this.maxPacketSize);
        // The trailing data is written raw, not framed as a string, so ReadRest in RestoreFrom
        // gets back exactly these bytes. Example: type "session" with no trailing data encodes to
        // 1 + (4+7) + 4 + 4 + 4 = 24 bytes.
        sshMemoryWriter.Write(this.data);
        return sshMemoryWriter.ToArray();
      }
      catch (IOException)
      {
        // On IOException the caller gets an empty array.
        return new byte[0];
      }
    }

    /// <summary>
    /// The trailing data bytes are left out of the text.
    /// </summary>
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_OPEN");
      stringBuilder.Append(", channel type: " + this.channelType);
      stringBuilder.Append(", sender channel: " + this.senderChannel);
      stringBuilder.Append(", initial window size: " + this.initialWindowSize);
      stringBuilder.Append(", max packet size: " + this.maxPacketSize);
      return stringBuilder.ToString();
    }
  }
}
