using Veltario.Ssh.Authentication.Messages;
using Veltario.Util;

namespace Veltario.Ssh.Authentication.Methods
{
	/// <summary>
	/// The "none" method client: it asks for access without credentials, which servers
	/// usually refuse with the list of the methods they allow.
	/// </summary>
	public class NoneMethodClient : MethodClient
	{
		/// <summary>The method name.</summary>
		public override string Name
		{
			get { return AuthenticationMethods.NONE; }
		}

		/// <summary>
		/// Asks for access without credentials.
		/// </summary>
		/// <exception cref="RequestFailureException">if the server refuses.</exception>
		public override void Authenticate(User user, string serviceName, Authentication client)
		{
			Assert.NotNull(user);
			Message request = new SshMsgUserauthRequest(user.Name, serviceName, Name, new byte[0]);
			AssertSuccess(SendAuthenticationRequest(request, client));
		}
	}
}
