using System;
using System.IO;
using System.Net.Sockets;
using Veltario.IpClient;
using Veltario.Ssh.Authentication;
using Veltario.Ssh.Connection;
using Veltario.Util;


namespace Veltario.Ssh
{
	/// <summary>
	/// This class is the SSH2 version of the IpClient.
	/// </summary>
	public class IpClientSsh: IpClient.IpClient
	{
		/// <summary>
		/// Initializes the IpClientSsh.
		/// </summary>
		/// <param name="sshParameters">host, user, and authentication information for the SSH2 server.</param>
		/// <param name="hostname">the hostname to connect to.</param>
		/// <param name="port">the port number of the remote process.</param>
		/// <exception cref="ArgumentNullException">if hostname is null.</exception>
		/// <exception cref="ArgumentException">if port is less than 1.</exception>
		public IpClientSsh(SshParameters sshParameters, string hostname, int port)
			: base(hostname, port, sshParameters.Timeout) 
		{
			this.sshParameters = sshParameters;
	
			config = new SshConfiguration();
		}

		/// <summary>
		/// Creates a connection to the server.  If the client is already connected,
		/// an exception will be thrown.
		/// </summary>
		/// <exception cref="IpClientException">if the client is already connected or 
		/// unable to connect to remote host </exception>
		public override void Connect()
		{
			Assert.Truth(connectionClient == null, "the client is still connected");

			lock (this) 
			{
				try {
					connectionClient = Veltario.Ssh.Connection.ConnectionClient.Create(
						sshParameters.ConnectionParameters, sshParameters.User, config.ConnectionConfig);
					conn = connectionClient.OpenRemoteConnection(hostname, port);
					stream = conn.GetStream();
					FireIpConnected();
				}
				catch (Exception ex) {
					// the connection stays open for no tunnel: closed, it leaves the client free
					if (connectionClient != null)
						connectionClient.Dispose();
					connectionClient = null;
					throw new IpClientException(ex.Message,ex);
				}
			}
		}

		/// <summary>
		/// Terminates the connection to the server.
		/// </summary>
		/// <exception cref="IpClientException">if the client is not connected 
		/// or fails to terminate the connection</exception>
		public override void Disconnect()
		{
			if(connectionClient == null)
				return;

			lock(this) 
			{
				try {
					conn.Dispose();
					conn = null;
					connectionClient.Dispose();
					connectionClient = null;
					stream = null;
					FireIpDisconnected();
				}
				catch(Exception ex) {
					throw new IpClientException(ex.Message, ex);
				}
			}
		}

		private readonly SshParameters sshParameters;
		private readonly SshConfiguration config;
		private Veltario.Ssh.Connection.ConnectionClient connectionClient=null;
		private Veltario.Ssh.Connection.Channel conn=null;
	}
}
