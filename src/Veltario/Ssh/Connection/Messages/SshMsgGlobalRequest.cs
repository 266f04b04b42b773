using Veltario.Util;
using Veltario.Ssh.Util;
using Veltario.Ssh.Connection;


namespace Veltario.Ssh.Connection.Messages
{

/// <summary>
/// Represents a SSH_MSG_GLOBAL_REQUEST message.
/// </summary>
public sealed class SshMsgGlobalRequest : Message, ConnectionDispatchable
{
    /// <summary>
    /// The raw value of this message's type.
    /// </summary>
    public const byte TYPE = 80;
    
    /// <summary>
    /// The creator that can restore a <code>SshMsgGlobalRequest</code>.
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
            string requestName      = reader.ReadString();
            bool wantReply      = reader.ReadBoolean();
            byte[] replyData = reader.ReadRest();
            return new SshMsgGlobalRequest(requestName, wantReply, replyData);
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }
    
    private readonly string m_requestName;
    private readonly bool m_wantReply;
    private readonly byte[] m_replyData;
    
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="name">the global request name</param>
    /// <param name="wantReply">whether to expect a reply</param>
    /// <param name="data">an additional request-specific data</param>
    public SshMsgGlobalRequest(string name, bool wantReply,
        byte[] data)
        : base(TYPE)
    {
        Assert.NotNull(name);
        Assert.NotNull(data);
        
        this.m_requestName      = name;
        this.m_wantReply        = wantReply;
        this.m_replyData        = data;
    }
    
    /// <summary>The request name.</summary>
    public string Name { get { return this.m_requestName; } }
    
    /// <summary>whether to expect a reply</summary>
    public bool WantReply { get { return this.m_wantReply; } }

    /// <summary>The additional request-specific data.</summary>
    public byte[] Data { get { return this.m_replyData; } }

    /// <summary>
    /// Accepts a visitor/dispatcher.
    /// </summary>
    /// <param name="dispatcher">the visitor/dispatcher</param>
    /// <exception cref="Message.ExecutionException">if the
    /// execution of the |dispatcher has failed</exception>
    public void Accept(ConnectionDispatcher dispatcher)
    {
        Assert.NotNull(dispatcher);
        dispatcher.OnSshMsgGlobalRequest(this);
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
            writer.WriteString(this.m_requestName);
            writer.WriteBoolean(this.m_wantReply);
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
    /// <returns>a string representation of this message.</returns>
    public override string ToString()
    {
        System.Text.StringBuilder buffer = new System.Text.StringBuilder();
        buffer.Append("SSH_MSG_GLOBAL_REQUEST");
        buffer.Append(", request name: " + this.m_requestName);
        buffer.Append(", want reply: " + this.m_wantReply);
        return buffer.ToString();
    }
}

}
