namespace Veltario.Util
{
	/// <summary>
	/// A user's credentials: the account name and its password.
	/// </summary>
	public class User
	{
		/// <summary>
		/// Creates the credentials of a user.
		/// </summary>
		/// <param name="name">the account name.</param>
		/// <param name="password">the password.</param>
		public User(string name, string password)
		{
			Assert.NotNull(name);
			Assert.NotNull(password);
			this.name = name;
			this.password = password;
		}

		/// <summary>The account name.</summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>The password.</summary>
		public string Password
		{
			get { return password; }
		}

		private readonly string name;
		private readonly string password;
	}
}
