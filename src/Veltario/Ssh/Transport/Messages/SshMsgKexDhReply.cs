namespace Veltario.Ssh.Transport.Messages
{
using Veltario.Ssh.Transport;
using Veltario.Ssh.Util;
using Veltario.Util;

/// <summary>
/// Represents a SSH_MSG_KEXDH_REPLY message.
/// </summary>
/// <seealso cref="Veltario.Ssh.Transport.Messages.SshMsgKexDhInit" />
public sealed class SshMsgKexDhReply : Message
{
    /// <summary>
    /// The raw type value of this message.
    /// </summary>
    public const byte TYPE = 31;

    /// <summary>The creator that can restore a <code>SshMsgKexDhReply</code>.</summary>
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(RestoreFrom));    
    
    /// <exclude/>
    public static Message RestoreFrom(byte[] data)
	{
        SshMemoryReader reader = new SshMemoryReader(data);
		try
		{
            byte type = reader.ReadByte();
            Assert.Equal(type, TYPE, "wrong message type: " + type);
            byte[] hostKey  = reader.ReadStringAsByteArray();
            Veltario.Util.BigInteger f          = reader.ReadMpintAsBigInteger();
            byte[] signature= reader.ReadStringAsByteArray();
            return new SshMsgKexDhReply(hostKey, f, signature);
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }
	
    private readonly byte[] m_hostKey;
    private readonly BigInteger m_f;
    private readonly byte[] m_signature;
    
    /// <summary>
    /// Constructs a new SshMsgKexDhReply message.
    /// </summary>
    /// <param name="serverHostKey">the server's host key</param>
    /// <param name="f">the server's DH exchange value</param>
    /// <param name="signature">the signature for the message build from the shared info</param>
    public SshMsgKexDhReply(byte[] serverHostKey, BigInteger f, 
        byte[] signature) : base(TYPE)
    {
        this.m_hostKey      = serverHostKey;
        this.m_f            = f;
        this.m_signature    = signature;    
    }
    
    /// <summary>The server's host key.</summary>
    public byte[] ServerHostKey { get { return this.m_hostKey; } }
    
    /// <summary>The server's exchange value.</summary>
    public BigInteger F { get { return this.m_f; } }

    /// <summary>
    /// The signature for the message built from the shared info.
    /// </summary>
    public byte[] Signature { get { return this.m_signature; } }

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
            writer.WriteString(this.m_hostKey);
            writer.WriteMpint(this.m_f);
            writer.WriteString(this.m_signature);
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
    public override string ToString() { return "SSH_MSG_KEXDH_REPLY"; }
}

}
