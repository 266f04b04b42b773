using System;

namespace Veltario.IpClient
{
	/// <summary>
	/// IpClientException is an exception object thrown by an IpClient on a client side failure.
	/// </summary>
	public class IpClientException:Exception
	{
		/// <summary>
		/// Initializes a new IpClientException object.
		/// </summary>
		/// <param name="msg">the error message.</param>
		public IpClientException(string msg):base(msg)
		{
		}

		/// <summary>
		/// Initializes a new IpClientException object.
		/// </summary>
		/// <param name="msg">the error message.</param>
		/// <param name="cause">the underlying Exception</param>
		public IpClientException(string msg, Exception cause):base(msg,cause)
		{
		}
	}
}
