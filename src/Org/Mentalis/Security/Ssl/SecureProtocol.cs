using System;

namespace Org.Mentalis.Security.Ssl
{
	/// <summary>
	/// Specifies the requested protocol.
	/// </summary>
	[Flags]
	public enum SecureProtocol : int
	{
		/// <summary>
		/// No protocol, raw socket.
		/// </summary>
		None = 0,
		/// <summary>
		/// Secure Sockets Layer, version 3 or higher.
		/// </summary>
		Ssl3 = 2,
		/// <summary>
		/// Transport Layer Security, version 1.
		/// </summary>
		Tls1 = 4
	}
}
