using System;

namespace Veltario.Ssh.Transport
{
	/// <summary>
	/// Thrown when the transport protocol fails: a bad packet, a failed key exchange or a
	/// disconnection.
	/// </summary>
	public class TransportException : Exception
	{
		/// <summary>Creates the exception with a message.</summary>
		public TransportException(string message) : base(message)
		{
		}

		/// <summary>Creates the exception with a message and its cause.</summary>
		public TransportException(string message, Exception cause) : base(message, cause)
		{
		}
	}

	/// <summary>
	/// The reason codes of SSH_MSG_DISCONNECT (RFC 4253 section 11.1).
	/// </summary>
	public enum DisconnectReasons
	{
		/// <summary>SSH_DISCONNECT_HOST_NOT_ALLOWED_TO_CONNECT</summary>
		HOST_NOT_ALLOWED_TO_CONNECT = 1,
		/// <summary>SSH_DISCONNECT_PROTOCOL_ERROR</summary>
		PROTOCOL_ERROR = 2,
		/// <summary>SSH_DISCONNECT_KEY_EXCHANGE_FAILED</summary>
		KEY_EXCHANGE_FAILED = 3,
		/// <summary>SSH_DISCONNECT_RESERVED</summary>
		RESERVED = 4,
		/// <summary>SSH_DISCONNECT_MAC_ERROR</summary>
		MAC_ERROR = 5,
		/// <summary>SSH_DISCONNECT_COMPRESSION_ERROR</summary>
		COMPRESSION_ERROR = 6,
		/// <summary>SSH_DISCONNECT_SERVICE_NOT_AVAILABLE</summary>
		SERVICE_NOT_AVAILABLE = 7,
		/// <summary>SSH_DISCONNECT_PROTOCOL_VERSION_NOT_SUPPORTED</summary>
		PROTOCOL_VERSION_NOT_SUPPORTED = 8,
		/// <summary>SSH_DISCONNECT_HOST_KEY_NOT_VERIFIABLE</summary>
		HOST_KEY_NOT_VERIFIABLE = 9,
		/// <summary>SSH_DISCONNECT_CONNECTION_LOST</summary>
		CONNECTION_LOST = 10,
		/// <summary>SSH_DISCONNECT_BY_APPLICATION</summary>
		BY_APPLICATION = 11,
		/// <summary>SSH_DISCONNECT_TOO_MANY_CONNECTIONS</summary>
		TOO_MANY_CONNECTIONS = 12,
		/// <summary>SSH_DISCONNECT_AUTH_CANCELLED_BY_USER</summary>
		AUTH_CANCELLED_BY_USER = 13,
		/// <summary>SSH_DISCONNECT_NO_MORE_AUTH_METHODS_AVAILABLE</summary>
		NO_MORE_AUTH_METHODS_AVAILABLE = 14,
		/// <summary>SSH_DISCONNECT_ILLEGAL_USER_NAME</summary>
		ILLEGAL_USER_NAME = 15
	}
}
