/*
 * Message that adds bytes to a channel's window. It carries the recipient channel and a byte
 * count, each as an unsigned 32-bit value. RestoreFrom and ToArray write and read the two numbers
 * in the same order after the type byte.
 */
using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelWindowAdjust : SshMsgChannel
  {
    public const byte TYPE = 93;
    private readonly long bytesToAdd;
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(SshMsgChannelWindowAdjust.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte type = sshMemoryReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong message type: " + type);
        long recipientChannel = sshMemoryReader.ReadUint32();
        // The count is unsigned 32-bit, so a parsed message always holds 0 to 4294967295.
        long bytesToAdd = sshMemoryReader.ReadUint32();
        return new SshMsgChannelWindowAdjust(recipientChannel, bytesToAdd);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, ex);
      }
    }

    /// <summary>
    /// The constructor does not limit bytesToAdd; only values built by the parser are sure to lie
    /// in the 32-bit range.
    /// </summary>
    public SshMsgChannelWindowAdjust(long recipientChannel, long bytesToAdd)
      : base(TYPE, recipientChannel)
    {
      this.bytesToAdd = bytesToAdd;
    }

    public long BytesToAdd => this.bytesToAdd;

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull(dispatcher);
      dispatcher.OnSshMsgChannelWindowAdjust(this);
    }

    /// <summary>
    /// Example: channel 3 with 1024 bytes to add encodes to 1 + 4 + 4 = 9 bytes. On IOException the
    /// caller gets an empty array.
    /// </summary>
    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteUint32(this.recipientChannel);
        sshMemoryWriter.WriteUint32(this.bytesToAdd);
        return sshMemoryWriter.ToArray();
      }
      catch (IOException)
      {
        return new byte[0];
      }
    }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_WINDOW_ADJUST");
      stringBuilder.Append(", recipient channel: " + this.recipientChannel);
      stringBuilder.Append(", bytes to add: " + this.bytesToAdd);
      return stringBuilder.ToString();
    }
  }
}
