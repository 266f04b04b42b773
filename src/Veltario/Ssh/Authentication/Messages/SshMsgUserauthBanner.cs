namespace Veltario.Ssh.Authentication.Messages
{
using System.Text;
using Veltario.Ssh.Authentication;
using Veltario.Ssh.Util;
using Veltario.Util;

/// <summary>
/// Represents a SSH_MSG_USERAUTH_BANNER message. Under RFC 4252, used at
/// any time after user authentication service was requested, this
/// message is sent from the server to the client during
/// authentication prior to sending <code>SSH_MSG_USERAUTH_SUCCESS</code>
/// or <code>SSH_MSG_USERAUTH_FAILURE</code> in response to
/// <code>SSH_MSG_USERAUTH_REQUEST</code>.
/// </summary>
/// <seealso cref="SshMsgUserauthRequest"/>
/// <seealso cref="SshMsgUserauthFailure"/>
/// <seealso cref="SshMsgUserauthSuccess"/>
public sealed class SshMsgUserauthBanner : Message
{
    /// <summary>
    /// The raw value of the message's type.
    /// </summary>
    public const byte TYPE = 53;
    
    /// <summary>
    /// The creator that can restore a <code>SshMsgUserauthBanner</code>.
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
            string message = reader.ReadString();
            string languageTag = reader.ReadString();
            return new SshMsgUserauthBanner(message, languageTag);
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }
    
    private readonly string m_message;
    private readonly string m_languageTag;
    
    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="message">the message or banner</param>
    /// <param name="languageTag">the banner language</param>
    public SshMsgUserauthBanner(string message, string languageTag) : base(TYPE)
    {
        Assert.NotNull(message);
        Assert.NotNull(languageTag);
        this.m_message      = message;
        this.m_languageTag  = languageTag;    
    }
    
    /// <summary>Message or banner string.</summary>
    public string Message 
    { 
        get { return this.m_message; } 
    }
    
    /// <summary>Language tag associated with the banner.</summary>
    public string LanguageTag 
    { 
        get { return this.m_languageTag; } 
    }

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
            writer.WriteString(this.m_message);
            writer.WriteString(this.m_languageTag);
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
        buffer.Append("SSH_MSG_USERAUTH_BANNER");
        buffer.Append(", message: ").Append(this.m_message);
        buffer.Append(" (").Append(this.m_languageTag).Append(")");
        return buffer.ToString();
    }
}

}
