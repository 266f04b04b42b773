using System;
using Veltario.Util;

namespace Veltario.IpClient
{
	/// <summary>
	/// IP client connected event object.
	/// </summary>
	public class IpClientConnectedEventArgs:EventArgs
	{
		/// <summary>
		/// Initializes a new IpClientConnectedEventArgs object.
		/// </summary>
		/// <param name="hostname">the remote host.</param>
		/// <param name="port">the remote port.</param>
		public IpClientConnectedEventArgs(string hostname, int port)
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
