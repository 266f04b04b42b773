using Veltario.Ssh.Connection.Messages;

namespace Veltario.Ssh.Connection
{
	/// <summary>
	/// Handles the connection protocol messages a connection receives.
	/// </summary>
	public interface ConnectionDispatcher
	{
		/// <summary>Handles a message for one channel.</summary>
		void OnSshMsgChannel(SshMsgChannel message);

		/// <summary>Handles SSH_MSG_CHANNEL_OPEN.</summary>
		void OnSshMsgChannelOpen(SshMsgChannelOpen message);

		/// <summary>Handles SSH_MSG_CHANNEL_OPEN_CONFIRMATION.</summary>
		void OnSshMsgChannelOpenConfirmation(SshMsgChannelOpenConfirmation message);

		/// <summary>Handles SSH_MSG_CHANNEL_OPEN_FAILURE.</summary>
		void OnSshMsgChannelOpenFailure(SshMsgChannelOpenFailure message);

		/// <summary>Handles SSH_MSG_GLOBAL_REQUEST.</summary>
		void OnSshMsgGlobalRequest(SshMsgGlobalRequest message);

		/// <summary>Handles SSH_MSG_REQUEST_FAILURE.</summary>
		void OnSshMsgRequestFailure(SshMsgRequestFailure message);

		/// <summary>Handles SSH_MSG_REQUEST_SUCCESS.</summary>
		void OnSshMsgRequestSuccess(SshMsgRequestSuccess message);
	}

	/// <summary>
	/// A message that a <see cref="ConnectionDispatcher"/> handles.
	/// </summary>
	public interface ConnectionDispatchable
	{
		/// <summary>Hands the message to the dispatcher's method for its type.</summary>
		void Accept(ConnectionDispatcher dispatcher);
	}

	/// <summary>
	/// Handles the messages for one channel.
	/// </summary>
	public interface ChannelDispatcher
	{
		/// <summary>Handles SSH_MSG_CHANNEL_CLOSE.</summary>
		void OnSshMsgChannelClose(SshMsgChannelClose message);

		/// <summary>Handles SSH_MSG_CHANNEL_DATA.</summary>
		void OnSshMsgChannelData(SshMsgChannelData message);

		/// <summary>Handles SSH_MSG_CHANNEL_EOF.</summary>
		void OnSshMsgChannelEof(SshMsgChannelEof message);

		/// <summary>Handles SSH_MSG_CHANNEL_EXTENDED_DATA.</summary>
		void OnSshMsgChannelExtendedData(SshMsgChannelExtendedData message);

		/// <summary>Handles SSH_MSG_CHANNEL_FAILURE.</summary>
		void OnSshMsgChannelFailure(SshMsgChannelFailure message);

		/// <summary>Handles SSH_MSG_CHANNEL_REQUEST.</summary>
		void OnSshMsgChannelRequest(SshMsgChannelRequest message);

		/// <summary>Handles SSH_MSG_CHANNEL_SUCCESS.</summary>
		void OnSshMsgChannelSuccess(SshMsgChannelSuccess message);

		/// <summary>Handles SSH_MSG_CHANNEL_WINDOW_ADJUST.</summary>
		void OnSshMsgChannelWindowAdjust(SshMsgChannelWindowAdjust message);
	}

	/// <summary>
	/// The reason codes of SSH_MSG_CHANNEL_OPEN_FAILURE (RFC 4254 section 5.1).
	/// </summary>
	public enum OpenFailureCodes
	{
		/// <summary>SSH_OPEN_ADMINISTRATIVELY_PROHIBITED</summary>
		ADMINISTRATIVELY_PROHIBITED = 1,
		/// <summary>SSH_OPEN_CONNECT_FAILED</summary>
		CONNECT_FAILED = 2,
		/// <summary>SSH_OPEN_UNKNOWN_CHANNEL_TYPE</summary>
		UNKNOWN_CHANNEL_TYPE = 3,
		/// <summary>SSH_OPEN_RESOURCE_SHORTAGE</summary>
		RESOURCE_SHORTAGE = 4
	}
}
