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
    public static readonly Message.Creator CREATOR = new Message.Creator((byte) 93, new Message.Restorer(SshMsgChannelWindowAdjust.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte num = sshMemoryReader.ReadByte();
        Assert.Equal((long) num, 93L, "wrong message type: " + (object) num);
        long uint32_1 = (long) sshMemoryReader.ReadUint32();
        long uint32_2 = (long) sshMemoryReader.ReadUint32();
        return (Message) new SshMsgChannelWindowAdjust(uint32_1, uint32_2);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, (Exception) ex);
      }
    }

    public SshMsgChannelWindowAdjust(long recipientChannel, long bytesToAdd)
      : base((byte) 93, recipientChannel)
    {
      this.bytesToAdd = bytesToAdd;
    }

    public long BytesToAdd => this.bytesToAdd;

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull((object) dispatcher);
      dispatcher.OnSshMsgChannelWindowAdjust(this);
    }

    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteUint32(this.recipientChannel);
        SshWriter sshWriter = (SshWriter) sshMemoryWriter;
        long bytesToAdd = this.bytesToAdd;
        sshWriter.WriteUint32(bytesToAdd);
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
      stringBuilder.Append(", recipient channel: " + (object) this.recipientChannel);
      stringBuilder.Append(", bytes to add: " + (object) this.bytesToAdd);
      return stringBuilder.ToString();
    }
  }
}
