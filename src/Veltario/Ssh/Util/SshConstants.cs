namespace Veltario.Ssh.Util
{
	/// <summary>
	/// Message numbers of the user authentication protocol (RFC 4252); 60 and 61 are
	/// method-specific, so 60 stands for several messages.
	/// </summary>
	public sealed class SshConstants
	{
		/// <summary>SSH_MSG_USERAUTH_REQUEST.</summary>
		public const byte SSH_MSG_USERAUTH_REQUEST = 50;
		/// <summary>SSH_MSG_USERAUTH_SUCCESS.</summary>
		public const byte SSH_MSG_USERAUTH_SUCCESS = 52;
		/// <summary>SSH_MSG_USERAUTH_PK_OK (publickey).</summary>
		public const byte SSH_MSG_USERAUTH_PK_OK = 60;
		/// <summary>SSH_MSG_USERAUTH_PASSWD_CHANGEREQ (password).</summary>
		public const byte SSH_MSG_USERAUTH_PASSWD_CHANGEREQ = 60;
		/// <summary>SSH_MSG_USERAUTH_INFO_REQUEST (keyboard-interactive).</summary>
		public const byte SSH_MSG_USERAUTH_INFO_REQUEST = 60;
		/// <summary>SSH_MSG_USERAUTH_INFO_RESPONSE (keyboard-interactive).</summary>
		public const byte SSH_MSG_USERAUTH_INFO_RESPONSE = 61;

		private SshConstants()
		{
		}
	}
}
