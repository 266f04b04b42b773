using Veltario.Util;
using Veltario.Ssh.Util;
using Veltario.Ssh.Connection;


namespace Veltario.Ssh.Connection.Messages
{

/// <summary>
/// Represents a SSH_MSG_REQUEST_SUCCESS message.
/// </summary>
public sealed class SshMsgRequestSuccess : Message, ConnectionDispatchable
{
    /// <summary>
    /// The raw value of this message's type.
    /// </summary>
    public const byte TYPE = 81;
    
    /// <summary>
    /// The creator that can restore a <code>SshMsgRequestSuccess</code>.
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
            byte[] replyData = reader.ReadRest();
            return new SshMsgRequestSuccess(replyData);
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }
    
    private readonly byte[] m_replyData;
    
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="data">the reply data</param>
    public SshMsgRequestSuccess(byte[] data) : base(TYPE)
    {
        Assert.NotNull(data);
        this.m_replyData    = data;
    }
    
    /// <summary>The bytes denoting the reply data.</summary>
    public byte[] Data {  get { return this.m_replyData; } }

    /// <summary>
    /// Accepts a visitor/dispatcher.
    /// </summary>
    /// <param name="dispatcher">the visitor/dispatcher</param>
    /// <exception cref="Message.ExecutionException">if the
    /// execution of the |dispatcher| failed</exception>
    public void Accept(ConnectionDispatcher dispatcher)
    {
        Assert.NotNull(dispatcher);
        dispatcher.OnSshMsgRequestSuccess(this);
    }

    /// <summary>
    /// Returns a <code>byte</code> representation of this message.
    /// </summary>
    /// <returns>a <code>byte</code> representation of this message</returns>
    public override byte[] ToArray()
    {
        try
        {
            SshMemoryWriter writer = new SshMemoryWriter();
            writer.WriteByte(this.type);
            writer.Write(this.m_replyData);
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
    public override string ToString() { return "SSH_MSG_REQUEST_SUCCESS"; }
}

}
