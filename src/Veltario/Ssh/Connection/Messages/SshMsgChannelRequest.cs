/*
 * Request on an existing channel. It carries a request type name, a want-reply flag and trailing
 * request-specific bytes. Encoding and parsing share the order channel, type name, flag, trailing
 * bytes. The trailing bytes are never parsed in this class.
 */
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
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(SshMsgChannelRequest.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte type = sshMemoryReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong message type: " + type);
        long recipientChannel = sshMemoryReader.ReadUint32();
        string requestType = sshMemoryReader.ReadString();
        // The want-reply flag takes one byte on the wire.
        bool wantReply = sshMemoryReader.ReadBoolean();
        // Everything after the flag is kept raw, because its layout depends on the request type.
        byte[] rest = sshMemoryReader.ReadRest();
        return new SshMsgChannelRequest(recipientChannel, requestType, wantReply, rest);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, ex);
      }
    }

    public SshMsgChannelRequest(long recipientChannel, string requestType, bool wantReply, byte[] data)
      : base(TYPE, recipientChannel)
    {
      // The request type and data must be non-null; empty values are allowed.
      Assert.NotNull(requestType);
      Assert.NotNull(data);
      this.requestType = requestType;
      this.wantReply = wantReply;
      this.data = data;
    }

    public string RequestType => this.requestType;

    public bool WantReply => this.wantReply;

    public byte[] Data => this.data;

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull(dispatcher);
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
        // Written raw, not as a string, so ReadRest returns the same bytes. Example: type "abc",
        // flag set and 4 data bytes give 1 + 4 + (4+3) + 1 + 4 = 17 bytes.
        sshMemoryWriter.Write(this.data);
        return sshMemoryWriter.ToArray();
      }
      catch (IOException)
      {
        // On IOException the caller gets an empty array.
        return new byte[0];
      }
    }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_REQUEST");
      stringBuilder.Append(", recipient channel: " + this.recipientChannel);
      stringBuilder.Append(", request type: " + this.requestType);
      stringBuilder.Append(", want reply: " + this.wantReply);
      return stringBuilder.ToString();
    }
  }
}
