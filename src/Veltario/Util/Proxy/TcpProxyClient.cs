/*
 * A TcpClient that reaches its target through a proxy. It builds a ProxySocket, points it at the
 * resolved proxy endpoint, connects to the destination host, and installs that socket as the
 * client.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Veltario.Util.Proxy
{
	/// <summary>
	/// Summary description for TcpProxyClient.
	/// </summary>
	public class TcpProxyClient : System.Net.Sockets.TcpClient
	{
		public TcpProxyClient(String hostname, 
					 int port, 
					 String proxyUser, 
					 String proxyPassword, 
					 String proxyHost, 
					 int proxyPort, 
					 ProxyTypes type)
		{
			// InterNetwork limits this socket to IPv4.
			ProxySocket socket = new ProxySocket(AddressFamily.InterNetwork, 
													SocketType.Stream, 
													ProtocolType.Tcp, 
													proxyUser, 
													proxyPassword);

			socket.ProxyType = type;
			socket.ProxyEndPoint = new IPEndPoint(ProxySocket.Resolve(proxyHost), proxyPort);
			socket.Connect(hostname, port);

			// Assigning Client replaces the TcpClient's underlying socket, so its other members
			// use the proxied connection.
			this.Client = socket;
		}
	}
}
