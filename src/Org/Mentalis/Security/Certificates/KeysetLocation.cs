namespace Org.Mentalis.Security.Certificates
{
	/// <summary>
	/// Where a key set is kept.
	/// </summary>
	public enum KeysetLocation
	{
		/// <summary>
		/// The default location.
		/// </summary>
		Default = 0,

		/// <summary>
		/// The key set of the local machine.
		/// </summary>
		LocalMachine = 32,

		/// <summary>
		/// The key set of the current user.
		/// </summary>
		CurrentUser = 4096
	}
}
