/*
 * Negative reply to a channel-open request. It carries the recipient channel, a reason code, a
 * free-text message and a language tag. It is dispatched only through the connection dispatcher.
 * RestoreFrom and ToArray use the order channel, code, text, tag.
 */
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
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(SshMsgChannelOpenFailure.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte type = sshMemoryReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong message type: " + type);
        long recipientChannel = sshMemoryReader.ReadUint32();
        // The code goes through int into the enum without checking it against the defined members.
        // An unknown code survives as an undefined enum value, and a value above int.MaxValue
        // wraps to a negative number.
        OpenFailureCodes reasonCode = (OpenFailureCodes) (int) sshMemoryReader.ReadUint32();
        // The text and language tag are each read as an SSH string.
        string additionalInfo = sshMemoryReader.ReadString();
        string languageTag = sshMemoryReader.ReadString();
        return new SshMsgChannelOpenFailure(recipientChannel, reasonCode, additionalInfo, languageTag);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, ex);
      }
    }

    public SshMsgChannelOpenFailure(
      long recipientChannel,
      OpenFailureCodes reasonCode,
      string additionalInfo,
      string languageTag)
      : base(TYPE)
    {
      // Both strings must be non-null; empty strings are allowed.
      Assert.NotNull(additionalInfo);
      Assert.NotNull(languageTag);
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
      Assert.NotNull(dispatcher);
      dispatcher.OnSshMsgChannelOpenFailure(this);
    }

    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteUint32(this.recipientChannel);
        // The enum is turned back into int before writing, so an undefined code read earlier is
        // written out unchanged.
        sshMemoryWriter.WriteUint32((int) this.reasonCode);
        sshMemoryWriter.WriteString(this.additionalInfo);
        sshMemoryWriter.WriteString(this.languageTag);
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
      stringBuilder.Append("SSH_MSG_CHANNEL_OPEN_FAILURE");
      stringBuilder.Append(", recepient channel: " + this.recipientChannel);
      stringBuilder.Append(", reason code: " + this.reasonCode);
      stringBuilder.Append(", additional information: " + this.additionalInfo);
      // The language tag is put in parentheses right after the additional information.
      stringBuilder.Append("(" + this.languageTag + ")");
      return stringBuilder.ToString();
    }
  }
}
