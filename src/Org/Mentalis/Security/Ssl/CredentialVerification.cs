namespace Org.Mentalis.Security.Ssl
{
	/// <summary>
	/// An enumeration of the different types of <see cref="Certificate"/> verification.
	/// </summary>
	public enum CredentialVerification
	{
		/// <summary>
		/// The <see cref="Certificate"/> needs to be verified by the user. No verification will occur internally.
		/// </summary>
		Manual = 0,

		/// <summary>
		/// The SecureSocket will try to verify the <see cref="Certificate"/> and automatically fail the connection if verification fails.
		/// </summary>
		Auto = 1,

		/// <summary>
		/// The SecureSocket will try to verify the <see cref="Certificate"/> without checking the <see cref="Certificate"/> CName and automatically fail the connection if verification fails.
		/// </summary>
		AutoWithoutCName = 2,

		/// <summary>
		/// No verification will occur for this <see cref="Certificate"/>.
		/// </summary>
		None = 3
	}
}
