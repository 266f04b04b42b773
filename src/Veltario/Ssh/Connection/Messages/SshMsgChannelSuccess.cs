using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelSuccess : SshMsgChannel
  {
    public const byte TYPE = 99;
    public static readonly Message.Creator CREATOR = new Message.Creator((byte) 99, new Message.Restorer(SshMsgChannelSuccess.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte num = sshMemoryReader.ReadByte();
        Assert.Equal((long) num, 99L, "wrong message type: " + (object) num);
        long uint32 = (long) sshMemoryReader.ReadUint32();
        return (Message) new SshMsgChannelSuccess(uint32);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, (Exception) ex);
      }
    }

    public SshMsgChannelSuccess(long recipientChannel)
      : base((byte) 99, recipientChannel)
    {
    }

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull((object) dispatcher);
      dispatcher.OnSshMsgChannelSuccess(this);
    }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_SUCCESS");
      stringBuilder.Append(", recipient channel: " + (object) this.recipientChannel);
      return stringBuilder.ToString();
    }
  }
}
