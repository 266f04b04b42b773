/*
 * Positive reply to a channel-open request. It carries the recipient channel, the sender channel,
 * a window size, a maximum packet size and trailing type-specific bytes. Unlike SshMsgChannel
 * subclasses, it derives from Message and is dispatched only through the connection dispatcher.
 * The field order is the same in RestoreFrom and ToArray.
 */
using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelOpenConfirmation : Message, ConnectionDispatchable
  {
    public const byte TYPE = 91;
    private readonly long recipientChannel;
    private readonly long senderChannel;
    private readonly long initialWindowSize;
    private readonly long maxPacketSize;
    private readonly byte[] data;
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(SshMsgChannelOpenConfirmation.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte type = sshMemoryReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong message type: " + type);
        // The recipient channel comes first, then the sender channel. Swapping these reads would
        // mix up the two channel numbers without any error.
        long recipientChannel = sshMemoryReader.ReadUint32();
        long senderChannel = sshMemoryReader.ReadUint32();
        long initialWindowSize = sshMemoryReader.ReadUint32();
        long maxPacketSize = sshMemoryReader.ReadUint32();
        // All remaining bytes are kept unparsed; when nothing follows the fixed fields this is
        // empty.
        byte[] rest = sshMemoryReader.ReadRest();
        return new SshMsgChannelOpenConfirmation(recipientChannel, senderChannel, initialWindowSize, maxPacketSize, rest);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, ex);
      }
    }

    public SshMsgChannelOpenConfirmation(
      long recipientChannel,
      long senderChannel,
      long initialWindowSize,
      long maxPacketSize,
      byte[] data)
      : base(TYPE)
    {
      // Only the trailing data is checked, for null; the numeric fields are stored as given.
      Assert.NotNull(data);
      this.recipientChannel = recipientChannel;
      this.senderChannel = senderChannel;
      this.initialWindowSize = initialWindowSize;
      this.maxPacketSize = maxPacketSize;
      this.data = data;
    }

    public long RecipientChannel => this.recipientChannel;

    public long SenderChannel => this.senderChannel;

    public long InitialWindowSize => this.initialWindowSize;

    public long MaxPacketSize => this.maxPacketSize;

    public byte[] Data => this.data;

    public void Accept(ConnectionDispatcher dispatcher)
    {
      Assert.NotNull(dispatcher);
      dispatcher.OnSshMsgChannelOpenConfirmation(this);
    }

    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteUint32(this.recipientChannel);
        sshMemoryWriter.WriteUint32(this.senderChannel);
        sshMemoryWriter.WriteUint32(this.initialWindowSize);
        sshMemoryWriter.WriteUint32(this.maxPacketSize);
        // The trailing bytes are written raw so ReadRest recovers them. Example: with no trailing
        // data the message is 1 + 4 × 4 = 17 bytes.
        sshMemoryWriter.Write(this.data);
        return sshMemoryWriter.ToArray();
      }
      catch (IOException)
      {
        // On IOException the caller gets an empty array.
        return new byte[0];
      }
    }

    /// <summary>
    /// The trailing data is left out of the text.
    /// </summary>
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_OPEN_CONFIRMATION");
      stringBuilder.Append(", recipient channel: " + this.recipientChannel);
      stringBuilder.Append(", sender channel: " + this.senderChannel);
      stringBuilder.Append(", initial window size: " + this.initialWindowSize);
      stringBuilder.Append(", max packet size: " + this.maxPacketSize);
      return stringBuilder.ToString();
    }
  }
}
