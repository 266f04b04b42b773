using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelRequest : SshMsgChannel
  {
    public const byte TYPE = 98;
    private readonly string requestType;
    private readonly bool wantReply;
    private readonly byte[] data;
    public static readonly Message.Creator CREATOR = new Message.Creator((byte) 98, new Message.Restorer(SshMsgChannelRequest.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte num = sshMemoryReader.ReadByte();
        Assert.Equal((long) num, 98L, "wrong message type: " + (object) num);
        long uint32 = (long) sshMemoryReader.ReadUint32();
        string @string = sshMemoryReader.ReadString();
        bool boolean = sshMemoryReader.ReadBoolean();
        byte[] rest = sshMemoryReader.ReadRest();
        return (Message) new SshMsgChannelRequest(uint32, @string, boolean, rest);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, (Exception) ex);
      }
    }

    public SshMsgChannelRequest(long recipientChannel, string requestType, bool wantReply, byte[] data)
      : base((byte) 98, recipientChannel)
    {
      Assert.NotNull((object) requestType);
      Assert.NotNull((object) data);
      this.requestType = requestType;
      this.wantReply = wantReply;
      this.data = data;
    }

    public string RequestType => this.requestType;

    public bool WantReply => this.wantReply;

    public byte[] Data => this.data;

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull((object) dispatcher);
      dispatcher.OnSshMsgChannelRequest(this);
    }

    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteUint32(this.recipientChannel);
        sshMemoryWriter.WriteString(this.requestType);
        sshMemoryWriter.WriteBoolean(this.wantReply);
        sshMemoryWriter.Write(this.data);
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
      stringBuilder.Append("SSH_MSG_CHANNEL_REQUEST");
      stringBuilder.Append(", recipient channel: " + (object) this.recipientChannel);
      stringBuilder.Append(", request type: " + this.requestType);
      stringBuilder.Append(", want reply: " + (object) this.wantReply);
      return stringBuilder.ToString();
    }
  }
}
