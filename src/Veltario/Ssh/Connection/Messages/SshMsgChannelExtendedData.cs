/*
 * Channel message with a payload tagged by a numeric data type code. The wire order is type byte,
 * channel number, type code, then the payload as an SSH string. RestoreFrom and ToArray keep that
 * order in step.
 */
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
    /// <summary>
    /// Value to compare DataTypeCode against. Neither the constructor nor the parser limits the
    /// code to this value; any 32-bit code is kept.
    /// </summary>
    public const int SSH_EXTENDED_DATA_STDERR = 1;
    private readonly long dataTypeCode;
    private readonly byte[] data;
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(SshMsgChannelExtendedData.RestoreFrom));

    public static Message RestoreFrom(byte[] data)
    {
      SshMemoryReader sshMemoryReader = new SshMemoryReader(data);
      try
      {
        byte type = sshMemoryReader.ReadByte();
        Assert.Equal(type, TYPE, "wrong message type: " + type);
        long recipientChannel = sshMemoryReader.ReadUint32();
        // The type code is read as unsigned 32-bit, 0 to 4294967295, and held in a long.
        long dataTypeCode = sshMemoryReader.ReadUint32();
        byte[] channelData = sshMemoryReader.ReadStringAsByteArray();
        return new SshMsgChannelExtendedData(recipientChannel, dataTypeCode, channelData);
      }
      catch (IOException ex)
      {
        throw new ArgumentException(ex.Message, ex);
      }
    }

    public SshMsgChannelExtendedData(long recipientChannel, long dataTypeCode, byte[] data)
      : base(TYPE, recipientChannel)
    {
      // A null payload is rejected, but an empty payload is allowed.
      Assert.NotNull(data);
      this.dataTypeCode = dataTypeCode;
      this.data = data;
    }

    public long DataTypeCode => this.dataTypeCode;

    public byte[] Data => this.data;

    public override void Accept(ChannelDispatcher dispatcher)
    {
      Assert.NotNull(dispatcher);
      dispatcher.OnSshMsgChannelExtendedData(this);
    }

    /// <summary>
    /// Example: code 1 with 2 payload bytes on channel 0 gives 1 + 4 + 4 + (4+2) = 15 bytes. On
    /// IOException the caller gets an empty array.
    /// </summary>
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

    /// <summary>
    /// Shows the channel and type code but leaves the payload out.
    /// </summary>
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("SSH_MSG_CHANNEL_EXTENDED_DATA");
      stringBuilder.Append(", recipient channel: " + this.recipientChannel);
      stringBuilder.Append(", data type code: " + this.dataTypeCode);
      return stringBuilder.ToString();
    }
  }
}
