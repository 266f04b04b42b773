using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Transport.Messages
{

/// <summary>
/// Represents a SSH_MSG_SERVICE_ACCEPT message.
/// </summary>
public sealed class SshMsgServiceAccept : Message
{
    /// <summary>
    /// The raw value of this message's type.
    /// </summary>
    public const byte TYPE = 6;	
    
    /// <summary>The creator that can restore a <code>SshMsgServiceAccept</code>.</summary>
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(RestoreFrom));    
    
    /// <exclude/>
    public static Message RestoreFrom(byte[] data)
	{
        SshMemoryReader reader = new SshMemoryReader(data);
		try
		{
            byte type = reader.ReadByte();
            Assert.Equal(type, TYPE, "wrong message type: " + type);
            try
            {
                string serviceName = reader.ReadString();
                return new SshMsgServiceAccept(serviceName);
            }
            catch (System.Exception)
            {
                return new SshMsgServiceAccept("");
            }
		}
        catch (System.IO.IOException)
        {
            return new SshMsgServiceAccept(System.String.Empty);
        }
    }
    
    private readonly string m_serviceName;
    
    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="serviceName">the service the peer now accepts</param>
    public SshMsgServiceAccept(string serviceName) : base(TYPE)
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
        return "SSH_MSG_SERVICE_ACCEPT, service name: " + this.m_serviceName;
    }
}

}
