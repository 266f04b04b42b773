using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelFailure : SshMsgChannel
  {
    public const byte TYPE = 100;
    public static readonly Message.Creator CREATOR = new Message.Creator((byte) 100, new Message.Restorer(SshMsgChannelFailure.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte num = sshMemoryReader.ReadByte();
        Assert.Equal((long) num, 100L, "wrong message type: " + (object) num);
        long uint32 = (long) sshMemoryReader.ReadUint32();
        return (Message) new SshMsgChannelFailure(uint32);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, (Exception) ex);
      }
    }

    public SshMsgChannelFailure(long recipientChannel)
      : base((byte) 100, recipientChannel)
    {
    }

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull((object) dispatcher);
      dispatcher.OnSshMsgChannelFailure(this);
    }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_FAILURE");
      stringBuilder.Append(", recipient channel: " + (object) this.recipientChannel);
      return stringBuilder.ToString();
    }
  }
}
