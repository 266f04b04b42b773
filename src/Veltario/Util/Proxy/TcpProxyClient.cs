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
			ProxySocket p = new ProxySocket(AddressFamily.InterNetwork, 
													SocketType.Stream, 
													ProtocolType.Tcp, 
													proxyUser, 
													proxyPassword);

			p.ProxyType = type;
			p.ProxyEndPoint = new IPEndPoint(ProxySocket.Resolve(proxyHost), proxyPort);
			p.Connect(hostname, port);

			this.Client = p;
		}
	}
}
