using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelEof : SshMsgChannel
  {
    public const byte TYPE = 96;
    public static readonly Message.Creator CREATOR = new Message.Creator((byte) 96, new Message.Restorer(SshMsgChannelEof.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte num = sshMemoryReader.ReadByte();
        Assert.Equal((long) num, 96L, "wrong message type: " + (object) num);
        long uint32 = (long) sshMemoryReader.ReadUint32();
        return (Message) new SshMsgChannelEof(uint32);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, (Exception) ex);
      }
    }

    public SshMsgChannelEof(long recipientChannel)
      : base((byte) 96, recipientChannel)
    {
    }

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull((object) dispatcher);
      dispatcher.OnSshMsgChannelEof(this);
    }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_EOF");
      stringBuilder.Append(", recipient channel: " + (object) this.recipientChannel);
      return stringBuilder.ToString();
    }
  }
}
