using System;

namespace Org.Mentalis.Security.Ssl
{
	/// <summary>
	/// Specifies extra options of a secure connection.
	/// </summary>
	[Flags]
	public enum SecurityFlags : int
	{
		/// <summary>
		/// No extra options.
		/// </summary>
		Default = 0,
		/// <summary>
		/// Both ends of the connection are authenticated.
		/// </summary>
		MutualAuthentication = 1,
		/// <summary>
		/// No empty records are sent.
		/// </summary>
		DontSendEmptyRecord = 2,
		/// <summary>
		/// The highest protocol version is not enforced.
		/// </summary>
		IgnoreMaxProtocol = 4
	}
}
