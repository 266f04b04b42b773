using System;
using System.Threading;
using Veltario.Util;

namespace Veltario.Ssh.Authentication
{
	/// <summary>
	/// How a client logs in: it asks with the "none" method to learn the methods the server
	/// allows, then tries each allowed method that the configuration holds, in the server's
	/// order, pausing <see cref="AuthenticationConfiguration.AttemptsPause"/> milliseconds after
	/// each failure, until one succeeds.
	/// </summary>
	public class ClientAuthenticationStrategy
	{
		/// <summary>
		/// Logs the user in for a service.
		/// </summary>
		/// <param name="client">the authentication service of a transport.</param>
		/// <param name="user">the user's credentials.</param>
		/// <param name="serviceName">the service started after the login.</param>
		/// <exception cref="RequestFailureException">the last failure, if no method succeeds.</exception>
		public virtual void Authenticate(AuthenticationClient client, User user, string serviceName)
		{
			Assert.NotNull(client);
			AuthenticationConfiguration config = client.Configuration;
			RequestFailureException failure;
			try
			{
				client.Authenticate(user, serviceName, AuthenticationMethods.NONE);
				return;
			}
			catch (RequestFailureException e)
			{
				failure = e;
			}
			foreach (string method in failure.AuthenticationList)
			{
				if (!config.ContainsClient(method) || method == AuthenticationMethods.NONE)
					continue;
				try
				{
					client.Authenticate(user, serviceName, method);
					return;
				}
				catch (RequestFailureException e)
				{
					failure = e;
					Thread.Sleep(TimeSpan.FromMilliseconds(config.AttemptsPause));
				}
			}
			throw failure;
		}
	}
}
