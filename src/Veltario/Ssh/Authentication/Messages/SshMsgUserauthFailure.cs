namespace Veltario.Ssh.Authentication.Messages
{
using System.Text;
using Veltario.Ssh.Authentication;
using Veltario.Ssh.Util;
using Veltario.Util;

/// <summary>
/// Represents a SSH_MSG_USERAUTH_FAILURE message.
/// </summary>
/// <seealso cref="Veltario.Ssh.Authentication.Messages.SshMsgUserauthRequest" />
/// <seealso cref="Veltario.Ssh.Authentication.Messages.SshMsgUserauthSuccess" />
public sealed class SshMsgUserauthFailure : Message
{
    /// <summary>
    /// The raw value of the message's type.
    /// </summary>
    public const byte TYPE = 51;

    /// <summary>The creator that can restore a <code>SshMsgUserauthFailure</code>.</summary>
    public static readonly Message.Creator CREATOR = new Message.Creator(TYPE, new Message.Restorer(RestoreFrom));
    
    /// <exclude/>
    public static Message RestoreFrom(byte[] data)
	{
        SshMemoryReader reader = new SshMemoryReader(data);
		try
		{
            byte type = reader.ReadByte();
            Assert.Equal(type, TYPE, "wrong message type: " + type);
            string[] authentications = reader.ReadNameList();
            bool partialSuccess = reader.ReadBoolean();
            return new SshMsgUserauthFailure(authentications, partialSuccess);
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }
        
	
    private readonly string[] m_authnames;
    private readonly bool m_partialSuccess;

    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="authenticationList">list of method names that can be used for
    /// authentication</param>
    /// <param name="partialSuccess"><code>true</code> if the authentication
    /// succeeded in one or more previous methods or <code>false</code> other wise.</param>
    public SshMsgUserauthFailure(string[] authenticationList, 
        bool partialSuccess) : base(TYPE)
    {
        Assert.NotNull(authenticationList);
        this.m_authnames    = authenticationList;
        this.m_partialSuccess       = partialSuccess;    
    }
    
    /// <summary>List of method names that can be used for authentication.</summary>
    public string[] AuthenticationList { get { return this.m_authnames; } }
    
    /// <summary>
    /// <code>true</code> if the authentication succeeded in one or
    /// more previous methods or <code>false</code> otherwise.
    /// </summary>
    public bool PartialSuccess { get { return this.m_partialSuccess; } }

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
            writer.WriteNameList(this.m_authnames);
            writer.WriteBoolean(this.m_partialSuccess);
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
        System.Text.StringBuilder buffer = new System.Text.StringBuilder();
        buffer.Append("SSH_MSG_USERAUTH_FAILURE");
        buffer.Append(", authentications that may continue: ");
        for (int i=0; i<this.m_authnames.Length; i++)
            buffer.Append(this.m_authnames[i]).Append(", ");
        buffer.Append("partial success: ");
        buffer.Append(this.m_partialSuccess);
        return buffer.ToString();
    }
}

}
