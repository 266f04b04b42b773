/*
 * Channel data message with a channel number and a byte payload. RestoreFrom and ToArray mirror
 * each other: type byte, 32-bit channel number, then the payload as one SSH string.
 */
using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelData : SshMsgChannel
  {
    public const byte TYPE = 94;
    private readonly byte[] data;
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(SshMsgChannelData.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte type = sshMemoryReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong message type: " + type);
        long recipientChannel = sshMemoryReader.ReadUint32();
        // The payload comes back exactly as framed on the wire; a zero length gives an empty
        // array.
        byte[] channelData = sshMemoryReader.ReadStringAsByteArray();
        return new SshMsgChannelData(recipientChannel, channelData);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, ex);
      }
    }

    public SshMsgChannelData(long recipientChannel, byte[] data)
      : base(TYPE, recipientChannel)
    {
      // A null payload is rejected, but an empty array is allowed.
      Assert.NotNull(data);
      this.data = data;
    }

    public byte[] Data => this.data;

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull(dispatcher);
      dispatcher.OnSshMsgChannelData(this);
    }

    /// <summary>
    /// Example: 3 payload bytes on channel 7 encode to 1 + 4 + (4+3) = 12 bytes. On IOException the
    /// caller gets an empty array.
    /// </summary>
    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteUint32(this.recipientChannel);
        sshMemoryWriter.WriteString(this.data);
        return sshMemoryWriter.ToArray();
      }
      catch (IOException)
      {
        return new byte[0];
      }
    }

    /// <summary>
    /// The payload is left out of the text; only the channel number is shown.
    /// </summary>
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_DATA");
      stringBuilder.Append(", recipient channel: " + this.recipientChannel);
      return stringBuilder.ToString();
    }
  }
}
