using System;

namespace Veltario.Util.Proxy
{
	/// <summary>
	/// ProxyException is thrown when a SOCKS proxy refuses to authenticate the user or to
	/// connect to the destination.
	/// </summary>
	public class ProxyException : Exception
	{
		/// <summary>
		/// Initializes a new ProxyException object.
		/// </summary>
		/// <param name="message">the error message.</param>
		public ProxyException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new ProxyException object from the reply code of a SOCKS5 (RFC 1928)
		/// or SOCKS4 proxy.
		/// </summary>
		/// <param name="socksError">the reply code.</param>
		public ProxyException(int socksError) : base(GetMessage(socksError))
		{
		}

		private static string GetMessage(int socksError)
		{
			switch (socksError)
			{
				case 1: return "General SOCKS server failure.";
				case 2: return "Connection not allowed by ruleset.";
				case 3: return "Network unreachable.";
				case 4: return "Host unreachable.";
				case 5: return "Connection refused.";
				case 6: return "TTL expired.";
				case 7: return "Command not supported.";
				case 8: return "Address type not supported.";
				case 91: return "Request rejected or failed.";
				case 92: return "Request rejected: the proxy cannot reach the client's identd.";
				case 93: return "Request rejected: identd reports another user id.";
				default: return "Unknown proxy error " + socksError + ".";
			}
		}
	}
}
