using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelClose : SshMsgChannel
  {
    public const byte TYPE = 97;
    public static readonly Message.Creator CREATOR = new Message.Creator((byte) 97, new Message.Restorer(SshMsgChannelClose.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte num = sshMemoryReader.ReadByte();
        Assert.Equal((long) num, 97L, "wrong message type: " + (object) num);
        long uint32 = (long) sshMemoryReader.ReadUint32();
        return (Message) new SshMsgChannelClose(uint32);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, (Exception) ex);
      }
    }

    public SshMsgChannelClose(long recipientChannel)
      : base((byte) 97, recipientChannel)
    {
    }

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull((object) dispatcher);
      dispatcher.OnSshMsgChannelClose(this);
    }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_CLOSE");
      stringBuilder.Append(", recipient channel: " + (object) this.recipientChannel);
      return stringBuilder.ToString();
    }
  }
}
