using Veltario.Util;

namespace Veltario.IpClient
{
	/// <summary>
	/// IP client disconnected event object.
	/// </summary>
	public class IpClientDisconnectedEventArgs
	{
		/// <summary>
		/// Initializes a new IpClientDisconnectedEventArgs object.
		/// </summary>
		/// <param name="hostname">the remote host.</param>
		/// <param name="port">the remote port.</param>
		public IpClientDisconnectedEventArgs(string hostname, int port)
		{
			Assert.NotNull(hostname);
			this.hostname = hostname;
			this.port = port;
		}

		/// <summary>
		/// Gets the remote host.
		/// </summary>
		public string Hostname
		{
			get
			{
				return hostname;
			}
		}

		/// <summary>
		/// Gets the remote port.
		/// </summary>
		public int Port
		{
			get
			{
				return port;
			}
		}

		private readonly string hostname;
		private readonly int port;
	}
}
