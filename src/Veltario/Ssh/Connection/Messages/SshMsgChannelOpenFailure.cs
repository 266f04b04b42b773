using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelOpenFailure : Message, ConnectionDispatchable
  {
    public const byte TYPE = 92;
    private readonly long recipientChannel;
    private readonly OpenFailureCodes reasonCode;
    private readonly string additionalInfo;
    private readonly string languageTag;
    public static readonly Message.Creator CREATOR = new Message.Creator((byte) 92, new Message.Restorer(SshMsgChannelOpenFailure.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte num = sshMemoryReader.ReadByte();
        Assert.Equal((long) num, 92L, "wrong message type: " + (object) num);
        long uint32_1 = (long) sshMemoryReader.ReadUint32();
        OpenFailureCodes openFailureCodes = (OpenFailureCodes) (int) sshMemoryReader.ReadUint32();
        string @string1 = sshMemoryReader.ReadString();
        string @string2 = sshMemoryReader.ReadString();
        return (Message) new SshMsgChannelOpenFailure(uint32_1, openFailureCodes, @string1, @string2);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, (Exception) ex);
      }
    }

    public SshMsgChannelOpenFailure(
      long recipientChannel,
      OpenFailureCodes reasonCode,
      string additionalInfo,
      string languageTag)
      : base((byte) 92)
    {
      Assert.NotNull((object) additionalInfo);
      Assert.NotNull((object) languageTag);
      this.recipientChannel = recipientChannel;
      this.reasonCode = reasonCode;
      this.additionalInfo = additionalInfo;
      this.languageTag = languageTag;
    }

    public long RecipientChannel => this.recipientChannel;

    public OpenFailureCodes ReasonCode => this.reasonCode;

    public string AdditionalInfo => this.additionalInfo;

    public string LanguageTag => this.languageTag;

    public void Accept(ConnectionDispatcher dispatcher)
    {
      Assert.NotNull((object) dispatcher);
      dispatcher.OnSshMsgChannelOpenFailure(this);
    }

    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteUint32(this.recipientChannel);
        sshMemoryWriter.WriteUint32((int) this.reasonCode);
        sshMemoryWriter.WriteString(this.additionalInfo);
        sshMemoryWriter.WriteString(this.languageTag);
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
      stringBuilder.Append("SSH_MSG_CHANNEL_OPEN_FAILURE");
      stringBuilder.Append(", recepient channel: " + (object) this.recipientChannel);
      stringBuilder.Append(", reason code: " + (object) this.reasonCode);
      stringBuilder.Append(", additional information: " + this.additionalInfo);
      stringBuilder.Append("(" + this.languageTag + ")");
      return stringBuilder.ToString();
    }
  }
}
