using System;

namespace Veltario.Ssh.Connection
{
	/// <summary>
	/// Exceptions that can be thrown while establishing:
	/// an SSH <code>ConnectionClient</code> or any <code>Channel</code>
	/// created from the connection.
	/// </summary>
	public class ConnectionException: Exception
	{
		/// <summary>
		/// Initializes a new ConnectionException object.
		/// </summary>
		/// <param name="message">the reason for the connection failure 
		/// (such as an unknown channel error)</param>
		public ConnectionException(string message):base(message)
		{
		}

		/// <summary>
		/// Initializes a new ConnectionException object.
		/// </summary>
		/// <param name="cause">the cause of the connection failure </param>
		public ConnectionException(Exception cause):base(cause.Message, cause)
		{
		}
	}
}
