using Veltario.Ssh.Authentication.Messages;
using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Authentication.Methods
{
	/// <summary>
	/// The "password" method client (RFC 4252 section 8).
	/// </summary>
	public class PasswordMethodClient : MethodClient
	{
		/// <summary>The method name.</summary>
		public override string Name
		{
			get { return AuthenticationMethods.PASSWORD; }
		}

		/// <summary>
		/// Sends the user's password.
		/// </summary>
		/// <exception cref="RequestFailureException">if the server refuses it.</exception>
		/// <exception cref="AuthenticationException">if the server asks for a new password.</exception>
		public override void Authenticate(User user, string serviceName, Authentication client)
		{
			Assert.NotNull(user);
			Assert.NotNull(client);
			// Type 60 is also the keyboard-interactive info request: this method's meaning is
			// registered again.
			client.RegisterMessage(SshMsgUserauthPasswdChangeReq.CREATOR);
			SshMemoryWriter data = new SshMemoryWriter();
			data.WriteBoolean(false);
			data.WriteString(user.Password);
			Message request = new SshMsgUserauthRequest(user.Name, serviceName, Name, data.ToArray());
			Message response = SendAuthenticationRequest(request, client);
			if (response is SshMsgUserauthPasswdChangeReq)
				throw new AuthenticationException("the server asks for a new password: "
					+ ((SshMsgUserauthPasswdChangeReq)response).Prompt);
			AssertSuccess(response);
		}
	}
}
