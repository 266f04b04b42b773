using Veltario.Ssh.Transport.Messages;

namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// Handles the transport messages that may arrive at any time.
	/// </summary>
	public interface ITransportDispatcher
	{
		/// <summary>Handles SSH_MSG_DEBUG.</summary>
		void OnSshMsgDebug(SshMsgDebug message);

		/// <summary>Handles SSH_MSG_DISCONNECT.</summary>
		void OnSshMsgDisconnect(SshMsgDisconnect message);

		/// <summary>Handles SSH_MSG_IGNORE.</summary>
		void OnSshMsgIgnore(SshMsgIgnore message);
	}

	/// <summary>
	/// A message that an <see cref="ITransportDispatcher"/> handles.
	/// </summary>
	public interface ITransportDispatchable
	{
		/// <summary>Hands the message to the dispatcher's method for its type.</summary>
		void Accept(ITransportDispatcher dispatcher);
	}
}
