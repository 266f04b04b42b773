namespace Org.Mentalis.Security.Certificates
{
	/// <summary>
	/// The hash algorithms that can be used with a <see cref="Certificate"/>.
	/// </summary>
	public enum HashType
	{
		/// <summary>
		/// The SHA1 hash algorithm.
		/// </summary>
		SHA1 = 3,

		/// <summary>
		/// The MD5 hash algorithm.
		/// </summary>
		MD5 = 4,

		/// <summary>
		/// The default hash algorithm (SHA1).
		/// </summary>
		Default = 3
	}
}
