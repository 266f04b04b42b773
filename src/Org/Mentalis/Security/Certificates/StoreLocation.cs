namespace Org.Mentalis.Security.Certificates
{
	/// <summary>
	/// The location of a certificate store.
	/// </summary>
	public enum StoreLocation
	{
		/// <summary>
		/// The store of the current service.
		/// </summary>
		CurrentService = 262144,

		/// <summary>
		/// The store of the current user.
		/// </summary>
		CurrentUser = 65536,

		/// <summary>
		/// The group policy store of the current user.
		/// </summary>
		CurrentUserGroupPolicy = 458752,

		/// <summary>
		/// The store of the local machine.
		/// </summary>
		LocalMachine = 131072,

		/// <summary>
		/// The enterprise store of the local machine.
		/// </summary>
		LocalMachineEnterprise = 589824,

		/// <summary>
		/// The group policy store of the local machine.
		/// </summary>
		LocalMachineGroupPolicy = 524288,

		/// <summary>
		/// The store of the services.
		/// </summary>
		Services = 327680,

		/// <summary>
		/// An unknown location.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// The store of the users.
		/// </summary>
		Users = 393216
	}
}
