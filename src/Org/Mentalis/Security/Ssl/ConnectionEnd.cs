namespace Org.Mentalis.Security.Ssl
{
	/// <summary>
	/// Specifies whether a <see cref="SecureSocket"/> acts as a Server or Client.
	/// </summary>
	public enum ConnectionEnd
	{
		/// <summary>
		/// Acts as a Server.
		/// </summary>
		Server = 0,

		/// <summary>
		/// Acts as a Client.
		/// </summary>
		Client = 1
	}
}
