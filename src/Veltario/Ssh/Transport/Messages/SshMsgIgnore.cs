namespace Veltario.Ssh.Transport.Messages
{
using Veltario.Ssh.Util;
using Veltario.Ssh.Transport;
using Veltario.Util;

/// <summary>
/// Represents a SSH_MSG_IGNORE message as specified by RFC 4253.
/// </summary>
public sealed class SshMsgIgnore : Message, ITransportDispatchable
{
    /// <summary>
    /// The raw value of the message's type.
    /// </summary>
    public const byte TYPE = 2;
    
    /// <summary>
    /// The creator that can restore a <code>SshMsgIgnore</code>.
    /// </summary>
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(RestoreFrom));    
    
    /// <exclude/>
    public static Message RestoreFrom(byte[] data)
	{
        SshMemoryReader reader = new SshMemoryReader(data);
		try
		{
            byte type = reader.ReadByte();
            Assert.Equal(type, TYPE, "wrong message type: " + type);
            byte[] dt  = reader.ReadStringAsByteArray();
            return new SshMsgIgnore(dt);
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }
        
    private readonly byte[] m_data;
        
    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="data">this message's value</param>
    public SshMsgIgnore(byte[] data) : base(TYPE)
    {
        this.m_data = data;    
    }
    
    /// <summary>
    /// The value of this message.
    /// </summary>
    public byte[] Data { get { return this.m_data; } }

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
            writer.WriteString(this.m_data);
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
    public override string ToString() { return "SSH_MSG_IGNORE"; }

    /// <summary>
    /// Accepts a dispatcher/visitor.
    /// </summary>
    /// <param name="dispatcher">the dispatcher/visitor</param>
    /// <exception cref="Message.ExecutionException">if a error occurs during 
    /// dispatching</exception>
    public void Accept(ITransportDispatcher dispatcher)
    {
        dispatcher.OnSshMsgIgnore(this);
    }
}

}
