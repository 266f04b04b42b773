namespace Org.Mentalis.Security.Certificates
{
	/// <summary>
	/// The role a <see cref="Certificate"/> can fill in the authentication process.
	/// </summary>
	public enum AuthType
	{
		/// <summary>
		/// The <see cref="Certificate"/> verifies a client connection.
		/// </summary>
		Client = 1,

		/// <summary>
		/// The <see cref="Certificate"/> verifies the server connection.
		/// </summary>
		Server = 2
	}
}
