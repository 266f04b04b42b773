namespace Veltario.Ssh.Transport.Messages
{
using Veltario.Ssh.Util;

/// <summary>
/// Represents an unknown message.
/// </summary>
public sealed class SshMsgUnknown : Message
{
    /// <summary>The creator that can restore a <code>SshMsgUnknown</code>.</summary>
    public static readonly Message.Creator CREATOR = new Message.Creator(0, new Message.Restorer(RestoreFrom));
    
    /// <exclude/>
    public static Message RestoreFrom(byte[] data)
	{
        SshMemoryReader reader = new SshMemoryReader(data);
		try
		{
            byte type = reader.ReadByte();
            byte[] body = reader.ReadRest();
            return new SshMsgUnknown(type, body);
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }
    
    private readonly byte[] m_body;
    
    private SshMsgUnknown(byte type, byte[] data) : base(type)
    {
        this.m_body = data;    
    }


    /// <summary>
    /// Get the message's body.
    /// </summary>
    /// <value>the message's body</value>
    public byte[] Data { get { return this.m_body; } }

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
            writer.Write(this.m_body);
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
        return "Unknown message, type: " + this.type; 
    }
}

}
