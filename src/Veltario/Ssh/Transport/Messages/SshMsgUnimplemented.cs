namespace Veltario.Ssh.Transport.Messages
{
using Veltario.Ssh.Util;
using Veltario.Ssh.Transport;
using Veltario.Util;

/// <summary>
/// Represents a SSH_MSG_UNIMPLEMENTED message as specified by RFC 4253.
/// </summary>
public sealed class SshMsgUnimplemented : Message
{
    /// <summary>
    /// The raw value of the message's type.
    /// </summary>
    public const byte TYPE = 3;
    
    /// <summary>The creator that can restore a <code>SshMsgUnimplemented</code>.</summary>
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(RestoreFrom));
    
    /// <exclude/>
    public static Message RestoreFrom(byte[] data)
	{
        SshMemoryReader reader = new SshMemoryReader(data);
		try
		{
            byte type = reader.ReadByte();
            Assert.Equal(type, TYPE, "wrong message type: " + type);
            long messageNo  = reader.ReadUint32();
            return new SshMsgUnimplemented(messageNo);
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }
    
    private readonly long m_messageNo;
    
    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="messageNo">message that wasn't understood</param>
    public SshMsgUnimplemented(long messageNo) : base(TYPE)
    {
        this.m_messageNo = messageNo;    
    }
    
    /// <summary>Message that wasn't understood.</summary>
    public long MessageNo { get { return this.m_messageNo; } }

    /// <summary>
    /// Returns a byte representation of this message.
    /// </summary>
    /// <returns>a byte representation of this message</returns>
    public override byte[] ToArray()
    {
        try
        {
            SshMemoryWriter writer = new SshMemoryWriter();
            writer.WriteByte(this.type);
            writer.WriteUint32(this.m_messageNo);
            return writer.ToArray();
        }
        catch (System.IO.IOException)
        {
            return new byte[0];
        }
    }

    /// <summary>
    /// Returns a string representation of this message.
    /// </summary>
    /// <returns>a string representation of this message</returns>
    public override string ToString() 
    { 
        return "SSH_MSG_UNIMPLEMENTED, message #: " + this.m_messageNo; 
    }
}

}
