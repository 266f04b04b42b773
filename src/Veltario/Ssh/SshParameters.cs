using System;

using Veltario.Util;

namespace Veltario.Ssh
{
	/// <summary>Collection of parameters required by the ssh.</summary>
	public class SshParameters
	{
		/// <summary>Default SSH port.</summary>
		public const int DEFAULT_SSH_PORT = 22;

		protected string hostname = String.Empty;
		protected int port = DEFAULT_SSH_PORT;
		protected int timeout = 0;
		protected string username = String.Empty;
		protected string password = String.Empty;

		/// <summary>
		/// Creates a new parameter collection with all options
		/// set to their default values.
		/// </summary>
		public SshParameters()
		{
		}

		/// <summary>
		/// Creates a new parameters collection using the given
		/// source host name, user name and password.
		/// </summary>
		///
		/// <param name="hostname"> source host name.</param>
		/// <param name="username"> user name.</param>
		/// <param name="password"> user's password.</param>
		public SshParameters(String hostname, String username, String password)
			: this (hostname, DEFAULT_SSH_PORT, username, password)
		{
		}

		/// <summary>
		/// Creates a new parameters collection using the given
		/// source host name, port number, user name and password.
		/// </summary>
		///
		/// <param name="hostname"> source host name.</param>
		/// <param name="port">     port number.</param>
		/// <param name="username"> user name.</param>
		/// <param name="password"> user's password.</param>
		public SshParameters(String  hostname, int port,
			String username, String password)
		{
			Hostname = hostname;
			Port = port;
			Username = username;
			Password = password;
		}

		/// <summary>Sets the source host name or IP address.</summary>
		///
		/// <value>source host name or IP address to set.</value>
		///
		/// <exception cref="ArgumentException"> if source hostname or IP
		/// address is set to null. </exception>
		public string Hostname
		{
			get {return hostname;}
			set
			{
				Assert.NotNull(value);
				hostname = value;
			}
		}

		/// <summary>Sets port number.</summary>
		///
		/// <value> port number to set in the range [0 - 65535].</value>
		///
		/// <exception cref="ArgumentException"> if port number is set to a value
		/// outside the range [0 - 65535].</exception>
		public int Port
		{
			get {return port;}
			set
			{
				Assert.InRangeExclusive(value, 0, 65536,
					"bad port value: " + value);
				port = value;
			}
		}

		/// <summary>Sets processing timeout.</summary>
		///
		/// <value>processing timeout to set in milliseconds.</value>
		///
		/// <exception cref="ArgumentException"> if processing timeout is set to
		/// a value less than 0.</exception>
		public int Timeout
		{
			get {return timeout;}
			set
			{
				Assert.GreaterOrEqual(value, 0, "bad timeout value: " +
					value);
				this.timeout = value;
			}
		}

		/// <summary>
		/// Retrieves a ConnectionParameters object containing connection
		/// parameters such as hostname, port and connection timeout.
		/// </summary>
		///
		/// <returns> A ConnectionParameters object containing
		/// connection parameters.</returns>
		public ConnectionParameters ConnectionParameters
		{
			get {return new ConnectionParameters(hostname, port, timeout);}
		}

		/// <summary>Sets user name.</summary>
		///
		/// <value>user name to set.</value>
		///
		/// <exception cref="ArgumentException"> if user name is set to null. </exception>
		public String Username
		{
			get {return username;}
			set
			{
				Assert.NotNull(value);
				username = value;
			}
		}

		/// <summary>Sets password.</summary>
		///
		/// <value>password to set.</value>
		///
		/// <exception cref="ArgumentException"> if password is set to null. </exception>
		public String Password
		{
			get {return password;}
			set
			{
				Assert.NotNull(value);
				password = value;
			}
		}

		/// <summary>
		/// Retrieves a User object containing a user name and password.
		/// </summary>
		///
		/// <returns>a User object containing a user name and password.</returns>
		public User User
		{
			get {return new User(username, password);}
		}
	}
}
