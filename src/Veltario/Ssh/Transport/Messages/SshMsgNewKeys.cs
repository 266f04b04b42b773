namespace Veltario.Ssh.Transport.Messages
{
using Veltario.Ssh.Util;
using Veltario.Ssh.Transport;
using Veltario.Util;

/// <summary>
/// Represents a SSH_MSG_NEWKEYS message as specified by RFC 4253.
/// </summary>
public sealed class SshMsgNewKeys : Message
{
    /// <summary>
    /// The raw value of the message's type.
    /// </summary>
    public const byte TYPE = 21;
    
    /// <summary>The creator that can restore a <code>SshMsgNewKeys</code>.</summary>
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(RestoreFrom));
    
        
    /// <exclude/>
    public static Message RestoreFrom(byte[] data)
	{
		try
		{
            byte type = data[0];
            Assert.Equal(type, TYPE, "wrong message type: " + type);
            return new SshMsgNewKeys();
		}
        catch (System.Exception e)
        {
            throw new System.ArgumentException(e.Message, e);
        }
    }
        
    /// <summary>
    /// Constructs a new instance of this message.
    /// </summary>
    public SshMsgNewKeys() : base(TYPE)
    {    
    }

    /// <summary>
    /// Returns a byte representation of this message.
    /// </summary>
    /// <returns>a byte representation of this message</returns>
    public override byte[] ToArray()
    {
        byte[] buffer = new byte[1];
        buffer[0] = this.type;
        return buffer;
    }

    /// <summary>
    /// Returns a string representation of this message
    /// </summary>
    /// <returns>a string representation of this message</returns>
    public override string ToString() { return "SSH_MSG_NEWKEYS"; }
}

}
