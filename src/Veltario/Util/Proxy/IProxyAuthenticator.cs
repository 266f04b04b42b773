namespace Veltario.Util.Proxy
{
	/// <summary>
	/// A SOCKS5 authentication method run over a socket connected to the proxy.
	/// </summary>
	internal interface IProxyAuthenticator
	{
		/// <summary>
		/// Authenticates the user synchronously.
		/// </summary>
		void Authenticate();

		/// <summary>
		/// Authenticates the user asynchronously and calls the callback at the end.
		/// </summary>
		/// <param name="callback">The completion callback</param>
		void BeginAuthenticate(ErrorHandler callback);
	}
}
