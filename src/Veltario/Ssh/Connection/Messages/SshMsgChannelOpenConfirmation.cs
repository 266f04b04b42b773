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
    public static readonly Message.Creator CREATOR = new Message.Creator((byte) 91, new Message.Restorer(SshMsgChannelOpenConfirmation.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte num = sshMemoryReader.ReadByte();
        Assert.Equal((long) num, 91L, "wrong message type: " + (object) num);
        long uint32_1 = (long) sshMemoryReader.ReadUint32();
        long uint32_2 = (long) sshMemoryReader.ReadUint32();
        long uint32_3 = (long) sshMemoryReader.ReadUint32();
        long uint32_4 = (long) sshMemoryReader.ReadUint32();
        byte[] rest = sshMemoryReader.ReadRest();
        return (Message) new SshMsgChannelOpenConfirmation(uint32_1, uint32_2, uint32_3, uint32_4, rest);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, (Exception) ex);
      }
    }

    public SshMsgChannelOpenConfirmation(
      long recipientChannel,
      long senderChanel,
      long initialWindowSize,
      long maxPacketSize,
      byte[] data)
      : base((byte) 91)
    {
      Assert.NotNull((object) data);
      this.recipientChannel = recipientChannel;
      this.senderChannel = senderChanel;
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
      Assert.NotNull((object) dispatcher);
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
      stringBuilder.Append("SSH_MSG_CHANNEL_OPEN_CONFIRMATION");
      stringBuilder.Append(", recipient channel: " + (object) this.recipientChannel);
      stringBuilder.Append(", sender channel: " + (object) this.senderChannel);
      stringBuilder.Append(", initial window size: " + (object) this.initialWindowSize);
      stringBuilder.Append(", max packet size: " + (object) this.maxPacketSize);
      return stringBuilder.ToString();
    }
  }
}
