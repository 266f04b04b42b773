/*
 * Transport-layer debug message with a display flag, a text and a language tag. RestoreFrom and
 * ToArray use the order flag, text, tag, each after the type byte. Accept sends it to
 * OnSshMsgDebug on a transport dispatcher.
 */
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
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(SshMsgDebug.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte type = sshMemoryReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong message type: " + type);
        // The flag takes one byte, and the text and tag follow as SSH strings.
        bool alwaysDisplay = sshMemoryReader.ReadBoolean();
        string message = sshMemoryReader.ReadString();
        string languageTag = sshMemoryReader.ReadString();
        return new SshMsgDebug(alwaysDisplay, message, languageTag);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, ex);
      }
    }

    /// <summary>
    /// The arguments are stored as given, with none of them checked.
    /// </summary>
    public SshMsgDebug(bool alwaysDisplay, string message, string languageTag)
      : base(TYPE)
    {
      this.alwaysDisplay = alwaysDisplay;
      this.message = message;
      this.languageTag = languageTag;
    }

    public bool AlwaysDisplay => this.alwaysDisplay;

    public string Message => this.message;

    public string LanguageTag => this.languageTag;

    /// <summary>
    /// Example: flag set, message "hi" and an empty tag encode to 1 + 1 + (4+2) + (4+0) = 12 bytes.
    /// On IOException the caller gets an empty array.
    /// </summary>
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
      // The language tag is shown in parentheses after the message text.
      stringBuilder.Append(" (").Append(this.languageTag).Append(")");
      return stringBuilder.ToString();
    }

    /// <summary>
    /// The transport dispatcher receives this message through its debug handler, without a null
    /// check on the dispatcher here.
    /// </summary>
    public void Accept(ITransportDispatcher dispatcher) => dispatcher.OnSshMsgDebug(this);
  }
}
