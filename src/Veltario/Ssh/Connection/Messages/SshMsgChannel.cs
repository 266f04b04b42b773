/*
 * Base for connection-layer messages addressed to one channel by its recipient number.
 * Accept(ConnectionDispatcher) sends every subclass to the dispatcher's single OnSshMsgChannel
 * method. Each subclass implements Accept(ChannelDispatcher) to reach its own handler.
 */
using Veltario.Ssh.Util;
using Veltario.Util;
using System.IO;

namespace Veltario.Ssh.Connection.Messages
{
  public abstract class SshMsgChannel : Message, ConnectionDispatchable
  {
    protected readonly long recipientChannel;

    public long RecipientChannel => this.recipientChannel;

    protected SshMsgChannel(byte type, long recipientChannel)
      : base(type)
    {
      this.recipientChannel = recipientChannel;
    }

    public void Accept(ConnectionDispatcher dispatcher)
    {
      Assert.NotNull(dispatcher);
      dispatcher.OnSshMsgChannel(this);
    }

    public abstract void Accept(ChannelDispatcher dispatcher);

    /// <summary>
    /// This is the whole encoding for subclasses that carry only the channel number. On IOException
    /// the caller gets an empty array rather than an exception.
    /// </summary>
    public override byte[] ToArray()
    {
      SshMemoryWriter sshMemoryWriter = new SshMemoryWriter();
      try
      {
        sshMemoryWriter.WriteByte(this.type);
        sshMemoryWriter.WriteUint32(this.recipientChannel);
        return sshMemoryWriter.ToArray();
      }
      catch (IOException)
      {
        return new byte[0];
      }
    }
  }
}
