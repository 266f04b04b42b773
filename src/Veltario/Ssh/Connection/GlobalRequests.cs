namespace Veltario.Ssh.Connection
{
	/// <summary>
	/// A utility class for identifying global SSH request types.
	/// </summary>
	public sealed class GlobalRequests
	{
		/// <summary>
		/// TCP port forwarding request type.
		/// </summary>
		public const string TCP_FORWARD = "tcpip-forward";

		/// <summary>
		/// Cancels the TCP port forwarding request type.
		/// </summary>
		public const string CANCEL_TCP_FORWARD = "cancel-tcpip-forward";

		private GlobalRequests()
		{
		}
	}
}
