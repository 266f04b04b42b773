using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Transport.Messages
{
  public sealed class SshMsgDebug : Message, ITransportDispatchable
  {
    public const byte TYPE = 4;
    private readonly bool alwaysDisplay;
    private readonly string message;
    private readonly string languageTag;
    public static readonly Message.Creator CREATOR = new Message.Creator((byte) 4, new Message.Restorer(SshMsgDebug.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte num = sshMemoryReader.ReadByte();
        Assert.Equal((long) num, 4L, "wrong message type: " + (object) num);
        bool boolean = sshMemoryReader.ReadBoolean();
        string @string1 = sshMemoryReader.ReadString();
        string @string2 = sshMemoryReader.ReadString();
        return (Message) new SshMsgDebug(boolean, @string1, @string2);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, (Exception) ex);
      }
    }

    public SshMsgDebug(bool alwaysDisplay, string message, string languageTag)
      : base((byte) 4)
    {
      this.alwaysDisplay = alwaysDisplay;
      this.message = message;
      this.languageTag = languageTag;
    }

    public bool AlwaysDisplay => this.alwaysDisplay;

    public string Message => this.message;

    public string LanguageTag => this.languageTag;

    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteBoolean(this.alwaysDisplay);
        sshMemoryWriter.WriteString(this.message);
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
      stringBuilder.Append("SSH_MSG_DEBUG");
      stringBuilder.Append(", always display: ").Append(this.alwaysDisplay);
      stringBuilder.Append(", message: ").Append(this.message);
      stringBuilder.Append(" (").Append(this.languageTag).Append(")");
      return stringBuilder.ToString();
    }

    public void Accept(ITransportDispatcher dispatcher) => dispatcher.OnSshMsgDebug(this);
  }
}
