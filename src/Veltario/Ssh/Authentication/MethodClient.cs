namespace Veltario.Ssh.Authentication
{
	/// <summary>
	/// An abstract superclass of client-side methods (for user authentication).
	/// </summary>
	public abstract class MethodClient
	{
		/// <summary>
		/// Gets the method name.
		/// </summary>
		abstract public string Name{get;}

		/// <summary>
		/// Tries to authenticate the user at the server side.
		/// </summary>
		/// <param name="user">the user credentials.</param>
		/// <param name="serviceName">the name of the service being authenticated.</param>
		/// <param name="client">to access the transport layer and SSH services.</param>
		abstract public void Authenticate(Veltario.Util.User user, string serviceName, Authentication client);

		/// <summary>
		/// Gets the banner returned during an authentication attempt, if any.
		/// </summary>
		public string Banner
		{
			get
			{
				return banner;
			}
		}

		/// <summary> 
		/// Sends an authentication request to the server.
		/// </summary>
		/// <param name="request">the request message
		/// </param>  
		/// <returns> the response from the server.
		/// </returns>
		protected Message SendAuthenticationRequest(Message request,Authentication client)
		{
			Veltario.Util.Assert.NotNull(request);
			client.SendMessage(request);

			Message response=client.ReceiveMessage();

			if (response is Messages.SshMsgUserauthBanner) 
			{
				banner=((Messages.SshMsgUserauthBanner)response).Message;
				response=client.ReceiveMessage();
			}

			AssertNotFailure(response);

			return response;
		}

		/// <summary>
		/// Checks if the response message was a failure.
		/// </summary>
		/// <param name="response">the message to check.</param>
		/// <exception cref="RequestFailureException">if the message was a failure message.</exception>
		protected void AssertNotFailure(Message response)
		{
			if (response is Messages.SshMsgUserauthFailure)
				throw new RequestFailureException(((Messages.SshMsgUserauthFailure)response));
		}

		/// <summary>
		/// Checks if the response was successful.
		/// </summary>
		/// <param name="response">the message to check.</param>
		/// <exception cref="AuthenticationException">if the response was not a success message.</exception>
		protected void AssertSuccess(Message response)
		{
			if (response is Messages.SshMsgUserauthSuccess)
				return;

			throw new AuthenticationException("unexpected server response: " + response);
		}

		//
		// Fields
		//
		protected string banner=string.Empty;
	}
}
