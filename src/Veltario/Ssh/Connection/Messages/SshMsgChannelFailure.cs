/*
 * Channel failure message that carries only the recipient channel number. It uses the base class
 * encoding and adds a parser and a hook for the channel dispatcher.
 */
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
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(SshMsgChannelFailure.RestoreFrom));

    /// <summary>
    /// Checks the type byte, then reads the unsigned 32-bit channel number. An IOException during
    /// the reads is rethrown as ArgumentException.
    /// </summary>
    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte type = sshMemoryReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong message type: " + type);
        long recipientChannel = sshMemoryReader.ReadUint32();
        return new SshMsgChannelFailure(recipientChannel);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, ex);
      }
    }

    public SshMsgChannelFailure(long recipientChannel)
      : base(TYPE, recipientChannel)
    {
    }

    /// <summary>
    /// The second step of dispatch, which leads to the failure handler once the message has reached
    /// channel level.
    /// </summary>
    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull(dispatcher);
      dispatcher.OnSshMsgChannelFailure(this);
    }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_FAILURE");
      stringBuilder.Append(", recipient channel: " + this.recipientChannel);
      return stringBuilder.ToString();
    }
  }
}
