using Veltario.Ssh.Util;
using Veltario.Util;
using System;
using System.IO;
using System.Text;

namespace Veltario.Ssh.Connection.Messages
{
  public sealed class SshMsgChannelExtendedData : SshMsgChannel
  {
    public const byte TYPE = 95;
    public const int SSH_EXTENDED_DATA_STDERR = 1;
    private readonly long dataTypeCode;
    private readonly byte[] data;
    public static readonly Message.Creator CREATOR = new Message.Creator((byte) 95, new Message.Restorer(SshMsgChannelExtendedData.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte num = sshMemoryReader.ReadByte();
        Assert.Equal((long) num, 95L, "wrong message type: " + (object) num);
        long uint32_1 = (long) sshMemoryReader.ReadUint32();
        long uint32_2 = (long) sshMemoryReader.ReadUint32();
        byte[] byteArray = sshMemoryReader.ReadStringAsByteArray();
        return (Message) new SshMsgChannelExtendedData(uint32_1, uint32_2, byteArray);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, (Exception) ex);
      }
    }

    public SshMsgChannelExtendedData(long recipientChannel, long dataTypeCode, byte[] data)
      : base((byte) 95, recipientChannel)
    {
      Assert.NotNull((object) data);
      this.dataTypeCode = dataTypeCode;
      this.data = data;
    }

    public long DataTypeCode => this.dataTypeCode;

    public byte[] Data => this.data;

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull((object) dispatcher);
      dispatcher.OnSshMsgChannelExtendedData(this);
    }

    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteUint32(this.recipientChannel);
        sshMemoryWriter.WriteUint32(this.dataTypeCode);
        sshMemoryWriter.WriteString(this.data);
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
      stringBuilder.Append("SSH_MSG_CHANNEL_EXTENDED_DATA");
      stringBuilder.Append(", recipient channel: " + (object) this.recipientChannel);
      stringBuilder.Append(", data type code: " + (object) this.dataTypeCode);
      return stringBuilder.ToString();
    }
  }
}
