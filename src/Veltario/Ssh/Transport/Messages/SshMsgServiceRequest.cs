namespace Veltario.Ssh.Transport.Messages
{
using Veltario.Ssh.Transport;
using Veltario.Ssh.Util;
using Veltario.Util;

/// <summary>
/// Represents a SSH_MSG_SERVICE_REQUEST message.
/// </summary>
public sealed class SshMsgServiceRequest : Message
{
    /// <summary>
    /// The raw value of the message's type.
    /// </summary>
    public const byte TYPE = 5;
    
    /// <summary>The creator that can restore a <code>SshMsgServiceRequest</code>.</summary>
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(RestoreFrom));
        
    /// <exclude/>
    public static Message RestoreFrom(byte[] data)
	{
        SshMemoryReader reader = new SshMemoryReader(data);
		try
		{
            byte type = reader.ReadByte();
            Assert.Equal(type, TYPE, "wrong message type: " + type);
            string serviceName = reader.ReadString();
            return new SshMsgServiceRequest(serviceName);
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }

    private readonly string m_serviceName;
    
    /// <summary>
    /// Constructs a new SshMsgServiceRequest message specifying the service
    /// to request.
    /// </summary>
    /// <param name="serviceName">the name of the service to request</param>
    public SshMsgServiceRequest(string serviceName) : base(TYPE)
    {
        this.m_serviceName = serviceName;
    }
    
    /// <summary>The service name.</summary>
    public string ServiceName { get { return this.m_serviceName; } }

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
            writer.WriteString(this.m_serviceName);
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
        return "SSH_MSG_SERVICE_REQUEST, service name: " + this.m_serviceName;
    }
}

}
