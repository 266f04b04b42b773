using System;
using Veltario.Util;
using Veltario.Ssh.Authentication;
using Veltario.Ssh.Connection.Channels;
using Veltario.Ssh.Transport;
using Veltario.Ssh.Util;

namespace Veltario.Ssh.Connection
{
	/// <summary>
	/// The client side of a connection: it connects, logs the user in and opens sessions,
	/// tunnels to hosts the server reaches, and ports the server forwards back.
	/// </summary>
	public class ConnectionClient : Connection
	{
		/// <summary>
		/// Connects to a server, exchanges keys, logs the user in and starts the connection.
		/// </summary>
		/// <exception cref="RequestFailureException">if the server refuses the user.</exception>
		/// <exception cref="TransportException">if the transport fails.</exception>
		public static ConnectionClient Create(ConnectionParameters parameters, User user, ConnectionConfiguration config)
		{
			Assert.NotNull(user);
			Assert.NotNull(config);
			TransportClient transport = new TransportClient(parameters, config.TransportConfig);
			try
			{
				AuthenticationClient authentication = new AuthenticationClient(transport, config.AuthenticationConfig);
				config.AuthenticationConfig.AuthenticationStrategy.Authenticate(authentication, user, SERVICE);
				authentication.Dispose();
				return new ConnectionClient(transport, config);
			}
			catch (Exception)
			{
				transport.Dispose();
				throw;
			}
		}

		private ConnectionClient(TransportClient transport, ConnectionConfiguration config) : base(transport, config)
		{
			Start();
		}

		/// <summary>
		/// Opens a session channel, for a shell, a command or a subsystem.
		/// </summary>
		public SessionClient OpenSession()
		{
			return SessionClient.Create(WINDOW_SIZE, PACKET_SIZE, this);
		}

		/// <summary>
		/// Opens a tunnel (direct-tcpip) to a host and port as the server reaches them.
		/// </summary>
		public Channel OpenRemoteConnection(string host, int port)
		{
			return TcpChannel.Create(WINDOW_SIZE, PACKET_SIZE, host, port, ORIGINATOR, 0, this);
		}

		/// <summary>
		/// Asks the server to listen on an address and port (0: a port it chooses) and to
		/// forward the connections made to it, which the returned port accepts.
		/// </summary>
		/// <exception cref="ConnectionException">if the server refuses.</exception>
		internal RemotePort ForwardRemotePort(string address, int port)
		{
			Assert.NotNull(address);
			lock (this)
			{
				if (GetHandler(FORWARDED_TCPIP) == null)
					AddHandler(new TcpChannel.ForwardedTcpOpenHandler(WINDOW_SIZE, PACKET_SIZE));
			}
			byte[] reply = SendForwardRequest(GlobalRequests.TCP_FORWARD, address, port);
			RemotePort remote = port == 0 ? new RemotePort(address, reply, this) : new RemotePort(address, port, this);
			((TcpChannel.ForwardedTcpOpenHandler)GetHandler(FORWARDED_TCPIP))[remote.Port] = remote;
			return remote;
		}

		/// <summary>
		/// Stops handing the connections made to a forwarded port to it, and asks the server
		/// to stop listening on its address and port.
		/// </summary>
		/// <exception cref="ConnectionException">if the server refuses.</exception>
		internal void CancelRemotePort(string address, int port)
		{
			((TcpChannel.ForwardedTcpOpenHandler)GetHandler(FORWARDED_TCPIP)).RemovePort(port);
			SendForwardRequest(GlobalRequests.CANCEL_TCP_FORWARD, address, port);
		}

		/// <summary>Sends a global request about the forwarding of an address and port.</summary>
		private byte[] SendForwardRequest(string request, string address, int port)
		{
			SshMemoryWriter data = new SshMemoryWriter();
			data.WriteString(address);
			data.WriteUint32(port);
			return SendGlobalRequest(request, data.ToArray());
		}

		private const string SERVICE = "ssh-connection";
		private const string FORWARDED_TCPIP = "forwarded-tcpip";
		private const string ORIGINATOR = "127.0.0.1";
		private const long WINDOW_SIZE = 1024 * 1024;
		private const long PACKET_SIZE = 32 * 1024;
	}
}
