using System;
using System.Net;
using System.Net.Sockets;

namespace Veltario.Util.Proxy
{
	/// <summary>
	/// A socket that connects through a SOCKS4 or SOCKS5 proxy server at ProxyEndPoint, or
	/// directly when ProxyType is None. Once connected it carries the data to and from the
	/// destination like any connected socket.
	/// </summary>
	public class ProxySocket : Socket
	{
		private ProxyTypes proxyType = ProxyTypes.None;
		private IPEndPoint proxyEndPoint;
		private string proxyUser;
		private string proxyPassword;
		private Exception connectError;

		/// <summary>
		/// Initializes a new ProxySocket.
		/// </summary>
		/// <param name="addressFamily">the address family of the socket.</param>
		/// <param name="socketType">the socket type.</param>
		/// <param name="protocolType">the protocol.</param>
		/// <param name="proxyUser">the user name given to the proxy.</param>
		/// <param name="proxyPassword">the password given to a SOCKS5 proxy.</param>
		public ProxySocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType,
			string proxyUser, string proxyPassword) : base(addressFamily, socketType, protocolType)
		{
			this.proxyUser = proxyUser;
			this.proxyPassword = proxyPassword;
		}

		/// <summary>
		/// Gets/Sets the type of proxy server.
		/// </summary>
		public ProxyTypes ProxyType
		{
			get { return proxyType; }
			set { proxyType = value; }
		}

		/// <summary>
		/// Gets/Sets the address and port of the proxy server.
		/// </summary>
		public IPEndPoint ProxyEndPoint
		{
			get { return proxyEndPoint; }
			set { proxyEndPoint = value; }
		}

		/// <summary>
		/// Connects to the remote end point, through the proxy unless ProxyType is None.
		/// </summary>
		/// <param name="remoteEP">the destination.</param>
		public new void Connect(EndPoint remoteEP)
		{
			if (proxyType == ProxyTypes.None)
				base.Connect(remoteEP);
			else
				ConnectProxy().Negotiate((IPEndPoint)remoteEP);
		}

		/// <summary>
		/// Connects to the remote host and port, through the proxy unless ProxyType is None.
		/// </summary>
		/// <param name="host">the destination's host name or address.</param>
		/// <param name="port">the destination's port.</param>
		public new void Connect(string host, int port)
		{
			if (proxyType == ProxyTypes.None)
				base.Connect(host, port);
			else
				ConnectProxy().Negotiate(host, port);
		}

		/// <summary>
		/// Begins to connect to the remote end point, through the proxy unless ProxyType is None.
		/// </summary>
		/// <param name="remoteEP">the destination.</param>
		/// <param name="callback">called when the connection is made or has failed.</param>
		/// <param name="state">the result's AsyncState.</param>
		public new IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state)
		{
			if (proxyType == ProxyTypes.None)
				return base.BeginConnect(remoteEP, callback, state);
			ProxyAsyncResult result = new ProxyAsyncResult();
			result.Begin(state);
			ProxyClient().BeginNegotiate((IPEndPoint)remoteEP, Report(result, callback), proxyEndPoint);
			return result;
		}

		/// <summary>
		/// Begins to connect to the remote host and port, through the proxy unless ProxyType is None.
		/// </summary>
		/// <param name="host">the destination's host name or address.</param>
		/// <param name="port">the destination's port.</param>
		/// <param name="callback">called when the connection is made or has failed.</param>
		/// <param name="state">the result's AsyncState.</param>
		public new IAsyncResult BeginConnect(string host, int port, AsyncCallback callback, object state)
		{
			if (proxyType == ProxyTypes.None)
				return base.BeginConnect(host, port, callback, state);
			ProxyAsyncResult result = new ProxyAsyncResult();
			result.Begin(state);
			ProxyClient().BeginNegotiate(host, port, Report(result, callback), proxyEndPoint);
			return result;
		}

		/// <summary>
		/// Waits for a connect begun by BeginConnect to end, and throws the error it met.
		/// </summary>
		/// <param name="asyncResult">the result BeginConnect returned.</param>
		public new void EndConnect(IAsyncResult asyncResult)
		{
			if (proxyType == ProxyTypes.None)
			{
				base.EndConnect(asyncResult);
				return;
			}
			asyncResult.AsyncWaitHandle.WaitOne();
			if (connectError != null)
				throw connectError;
		}

		private ErrorHandler Report(ProxyAsyncResult result, AsyncCallback callback)
		{
			return delegate(Exception error)
			{
				connectError = error;
				result.Complete();
				if (callback != null)
					callback(result);
			};
		}

		private ProxyClientBase ConnectProxy()
		{
			base.Connect(proxyEndPoint);
			return ProxyClient();
		}

		private ProxyClientBase ProxyClient()
		{
			if (proxyType == ProxyTypes.Socks4)
				return new Socks4Client(this, proxyUser);
			return new Socks5Client(this, proxyUser, proxyPassword);
		}

		/// <summary>
		/// Gets the IPv4 address of a host name or address text.
		/// </summary>
		internal static IPAddress Resolve(string host)
		{
			foreach (IPAddress address in Dns.GetHostAddresses(host))
				if (address.AddressFamily == AddressFamily.InterNetwork)
					return address;
			throw new SocketException((int)SocketError.HostNotFound);
		}
	}
}
