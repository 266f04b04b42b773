/*
 * Transport-layer disconnect message with a reason code, a description and a language tag.
 * Encoding and parsing share the order code, description, tag after the type byte. Accept sends it
 * to OnSshMsgDisconnect on a transport dispatcher.
 */
using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Transport.Messages
{
  public sealed class SshMsgDisconnect : Message, ITransportDispatchable
  {
    public const byte TYPE = 1;
    private readonly DisconnectReasons reasonCode;
    private readonly string description;
    private readonly string languageTag;
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(SshMsgDisconnect.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte type = sshMemoryReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong message type: " + type);
        // The code is read as unsigned 32-bit into a long, then cast through int to the enum in
        // the constructor call.
        long reasonCode = sshMemoryReader.ReadUint32();
        string description = sshMemoryReader.ReadString();
        string languageTag = sshMemoryReader.ReadString();
        // The enum cast does not check against the defined members, so an unknown code is kept as
        // an undefined value. A code above int.MaxValue wraps negative.
        return new SshMsgDisconnect((DisconnectReasons) (int) reasonCode, description, languageTag);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, ex);
      }
    }

    /// <summary>
    /// The code, description and tag are stored as given, with no null checks.
    /// </summary>
    public SshMsgDisconnect(DisconnectReasons reasonCode, string description, string languageTag)
      : base(TYPE)
    {
      this.reasonCode = reasonCode;
      this.description = description;
      this.languageTag = languageTag;
    }

    public DisconnectReasons ReasonCode => this.reasonCode;

    public string Description => this.description;

    public string LanguageTag => this.languageTag;

    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        // The enum goes back through int, so an undefined code read earlier is written out
        // unchanged.
        sshMemoryWriter.WriteUint32((int) this.reasonCode);
        sshMemoryWriter.WriteString(this.description);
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
      stringBuilder.Append("SSH_MSG_DISCONNECT");
      stringBuilder.Append(", code: ").Append(this.reasonCode);
      stringBuilder.Append(", description: ").Append(this.description);
      // The language tag is shown in parentheses after the description.
      stringBuilder.Append(" (").Append(this.languageTag).Append(")");
      return stringBuilder.ToString();
    }

    public void Accept(ITransportDispatcher dispatcher) => dispatcher.OnSshMsgDisconnect(this);
  }
}
