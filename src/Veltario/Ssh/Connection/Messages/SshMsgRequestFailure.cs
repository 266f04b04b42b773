using Veltario.Util;
using Veltario.Ssh.Util;
using Veltario.Ssh.Connection;


namespace Veltario.Ssh.Connection.Messages
{

/// <summary>
/// Represents a SSH_MSG_REQUEST_FAILURE message as specified by RFC 4254.
/// </summary>
public sealed class SshMsgRequestFailure : Message, ConnectionDispatchable
{
    /// <summary>
    /// The raw value of the message's type.
    /// </summary>
    public const byte TYPE = 82;
    
    /// <summary>
    /// The creator that can restore a <code>SshMsgRequestFailure</code>.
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
            return new SshMsgRequestFailure();
		}
        catch (System.IO.IOException ioe)
        {
            throw new System.ArgumentException(ioe.Message, ioe);
        }
    }
    
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public SshMsgRequestFailure() : base(TYPE)
    {
    }

    /// <summary>
    /// Accepts a visitor/dispatcher.
    /// </summary>
    /// <param name="dispatcher">the visitor/dispatcher</param>
    /// <exception cref="Message.ExecutionException">if the
    /// execution of the |dispatcher has failed</exception>
    public void Accept(ConnectionDispatcher dispatcher)
    {
        Assert.NotNull(dispatcher);
        dispatcher.OnSshMsgRequestFailure(this);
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
        return "SSH_MSG_REQUEST_FAILURE";
    }
}

}
