namespace Veltario.Ssh.Transport.Messages
{
using Veltario.Ssh.Util;
using Veltario.Ssh.Transport;
using Veltario.Util;

/// <summary>
/// Represents a SSH_MSG_KEXDH_INIT message.
/// </summary>
/// <seealso cref="Veltario.Ssh.Transport.Messages.SshMsgKexDhReply" />
public sealed class SshMsgKexDhInit : Message
{
    /// <summary>
    /// The raw type value of this message.
    /// </summary>
    public const byte TYPE = 30;

    /// <summary>The creator that can restore a <code>SshMsgKexDhInit</code>.</summary>
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(RestoreFrom));    
    
    /// <exclude/>
    public static Message RestoreFrom(byte[] data)
	{
        SshMemoryReader reader = new SshMemoryReader(data);
		try
		{
            byte type = reader.ReadByte();
            Assert.Equal(type, TYPE, "wrong message type: " + type);
            BigInteger e  = reader.ReadMpintAsBigInteger();
            return new SshMsgKexDhInit(e);
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }
    
    private readonly BigInteger m_e;
    
    /// <summary>
    /// Constructs a new SshMsgKexDhInit message.
    /// </summary>
    /// <param name="e">the client exchange value</param>
    public SshMsgKexDhInit(Veltario.Util.BigInteger e) : base(TYPE)
    {
        this.m_e = e;    
    }
    
    /// <summary>The value of the client's exponention.</summary>
    public BigInteger E { get { return this.m_e; } }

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
            writer.WriteMpint(this.m_e);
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
    public override string ToString() { return "SSH_MSG_KEXDH_INIT"; }
}

}
