/*
 * Checks SOCKS proxy clients against a live proxy and a local echo listener. Each test instance
 * starts a loopback TcpListener on a free port. That listener echoes back whatever its one
 * accepted socket receives. Tests reach that port through the proxy in one of three ways: the
 * synchronous TcpProxyClient, ProxySocket's BeginConnect and EndConnect pair, or the non-public
 * negotiator classes invoked by reflection. Each path must return "ping" unchanged. Failure cases
 * use a just-freed port, a wrong password, or a local listener that hangs up, and expect
 * ProxyException or SocketException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Veltario.Util.Proxy;
using Xunit;
using Assert = Xunit.Assert;

namespace Veltario.Tests
{
	/// <summary>
	/// SOCKS4 and SOCKS5 connections through dante (tests/servers/dante.sh) to an echoing listener
	/// on 127.0.0.1.
	/// </summary>
	public class ProxyTests : IDisposable
	{
		private readonly TestSettings settings = TestSettings.Current;
		/// <summary>
		/// Port 0 lets the system pick a free port; EchoPort reads the chosen one back after Start.
		/// </summary>
		private readonly TcpListener echo = new TcpListener(IPAddress.Loopback, 0);

		public ProxyTests()
		{
			echo.Start();
			// Only one accept is queued and Echo never queues another, so each test instance
			// echoes for a single connection.
			echo.BeginAcceptSocket(Echo, null);
		}

		public void Dispose()
		{
			echo.Stop();
		}

		private void Echo(IAsyncResult ar)
		{
			// Any failure, including the one raised once the listener is stopped or the peer
			// resets, ends the echo quietly instead of faulting the callback thread.
			try
			{
				using (Socket s = echo.EndAcceptSocket(ar))
				{
					byte[] buffer = new byte[256];
					int n;
					// Receive returns 0 when the peer shuts its side, which ends the loop and
					// disposes the socket; each chunk of up to 256 bytes is sent back as received.
					while ((n = s.Receive(buffer)) > 0)
						s.Send(buffer, n, SocketFlags.None);
				}
			}
			catch (Exception)
			{
			}
		}

		private int EchoPort
		{
			get { return ((IPEndPoint) echo.LocalEndpoint).Port; }
		}

		/// <summary>
		/// Binds a loopback port and releases it at once, so connections to the returned port are
		/// expected to be refused.
		/// </summary>
		private static int ClosedPort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint) l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		private static void AssertEchoes(Socket s)
		{
			// A 10 s timeout turns a missing echo into a SocketException instead of a hang.
			s.ReceiveTimeout = 10000;
			s.Send(Encoding.ASCII.GetBytes("ping"));
			byte[] reply = new byte[4];
			// Receive may return fewer bytes than asked, so this loops until all four arrive;
			// reads of 1 and then 3 fill offsets 0 and 1 to 3.
			for (int got = 0; got < 4; )
				got += s.Receive(reply, got, 4 - got, SocketFlags.None);
			Assert.Equal("ping", Encoding.ASCII.GetString(reply));
		}

		/// <summary>
		/// The destination is settings.Host at port, and the proxy is localhost. auth picks both
		/// the proxy port (plain or authenticating) and the username (empty or configured). The
		/// password goes through unchanged, so a test can pass a wrong one. Construction performs
		/// the whole negotiation, so failures throw here.
		/// </summary>
		private TcpProxyClient Connect(ProxyTypes type, bool auth, string password, int port)
		{
			// The proxy is given by name: TcpProxyClient resolves it.
			return new TcpProxyClient(settings.Host, port, auth ? settings.Username : "", password,
				"localhost", auth ? settings.SocksAuthPort : settings.SocksPort, type);
		}

		[Theory]
		[InlineData(ProxyTypes.Socks5, false)]
		[InlineData(ProxyTypes.Socks5, true)]
		[InlineData(ProxyTypes.Socks4, false)]
		public void TcpProxyClientConnectsThroughProxy(ProxyTypes type, bool auth)
		{
			using (TcpProxyClient client = Connect(type, auth, settings.Password, EchoPort))
				AssertEchoes(client.Client);
		}

		[Theory]
		[InlineData(ProxyTypes.Socks5)]
		[InlineData(ProxyTypes.Socks4)]
		public void RefusedDestinationIsProxyException(ProxyTypes type)
		{
			// A refused destination must surface from the constructor as ProxyException, not as a
			// raw SocketException.
			Assert.Throws<ProxyException>(() => Connect(type, false, "", ClosedPort()));
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			Assert.Throws<ProxyException>(() => Connect(ProxyTypes.Socks5, true, "wrong", EchoPort));
		}

		private ProxySocket Socks5Socket(bool auth, string password)
		{
			ProxySocket s = new ProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp,
				auth ? settings.Username : "", password);
			s.ProxyType = ProxyTypes.Socks5;
			s.ProxyEndPoint = new IPEndPoint(IPAddress.Parse(settings.Host), auth ? settings.SocksAuthPort : settings.SocksPort);
			return s;
		}

		[Fact]
		public void BeginConnectGoesThroughProxy()
		{
			using (ProxySocket s = Socks5Socket(false, ""))
			{
				// The destination is given as a host string; the socket itself connects to
				// ProxyEndPoint.
				s.EndConnect(s.BeginConnect(settings.Host, EchoPort, null, null));
				// RemoteEndPoint being the proxy, not the echo listener, shows the bytes travel
				// through the proxy.
				Assert.Equal(s.ProxyEndPoint, s.RemoteEndPoint);
				AssertEchoes(s);
			}
		}

		[Fact]
		public void WrongPasswordComesBackFromEndConnect()
		{
			using (ProxySocket s = Socks5Socket(true, "wrong"))
			{
				// The authentication failure must not throw from BeginConnect; it is kept in the
				// result and rethrown by EndConnect.
				IAsyncResult ar = s.BeginConnect(new IPEndPoint(IPAddress.Parse(settings.Host), EchoPort), null, null);
				Assert.Throws<ProxyException>(() => s.EndConnect(ar));
			}
		}

		/// <summary>
		/// A proxy that reads the request and closes the connection without a reply: the connect
		/// ends with an error, and a wait handle asked for after the end is signalled.
		/// </summary>
		[Theory]
		[InlineData(ProxyTypes.Socks5)]
		[InlineData(ProxyTypes.Socks4)]
		public void ProxyClosingBeforeItsReplyEndsTheConnect(ProxyTypes type)
		{
			// A loopback listener acts as the proxy: it reads one chunk of the request, then
			// disposes the socket without replying.
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			proxy.BeginAcceptSocket(delegate(IAsyncResult ar)
			{
				using (Socket s = proxy.EndAcceptSocket(ar))
					s.Receive(new byte[256]);
			}, null);
			ManualResetEvent called = new ManualResetEvent(false);
			using (ProxySocket s = new ProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, "", ""))
			{
				s.ProxyType = type;
				s.ProxyEndPoint = (IPEndPoint) proxy.LocalEndpoint;
				IAsyncResult ar = s.BeginConnect(settings.Host, EchoPort, delegate { called.Set(); }, null);
				Assert.True(called.WaitOne(10000));
				// WaitOne(0) checks, without blocking, that a handle first asked for after
				// completion is already signalled.
				Assert.True(ar.AsyncWaitHandle.WaitOne(0));
				// The hang-up surfaces as SocketException, unlike the proxy-level refusals above.
				Assert.Throws<SocketException>(() => s.EndConnect(ar));
			}
			proxy.Stop();
		}

		/// <summary>Receives the outcome of an asynchronous negotiation.</summary>
		private class Outcome
		{
			public Exception Error;
			public bool Called;

			/// <summary>
			/// Has the shape of the library's ErrorHandler delegate, one Exception argument, so
			/// Delegate.CreateDelegate can bind it by name.
			/// </summary>
			public void Done(Exception error)
			{
				Error = error;
				Called = true;
			}
		}

		[Theory]
		[InlineData("Socks5Client", true, true)]
		[InlineData("Socks5Client", false, false)]
		[InlineData("Socks4Client", false, true)]
		public void BeginNegotiateReportsOutcome(string client, bool auth, bool open)
		{
			// The negotiator and ErrorHandler types are not public, so they are looked up by full
			// name in the library assembly.
			Assembly library = typeof(ProxySocket).Assembly;
			Type handler = library.GetType("Veltario.Util.Proxy.ErrorHandler");
			using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
			{
				// Socks4Client takes the socket and one string; Socks5Client takes the socket, a
				// username and a password, both empty unless auth.
				object[] args = client == "Socks4Client" ? new object[] { socket, "" }
					: new object[] { socket, auth ? settings.Username : "", auth ? settings.Password : "" };
				object negotiator = Activator.CreateInstance(library.GetType("Veltario.Util.Proxy." + client), args);
				MethodInfo begin = negotiator.GetType().GetMethod("BeginNegotiate",
					new Type[] { typeof(string), typeof(int), handler, typeof(IPEndPoint) });
				Outcome outcome = new Outcome();
				IPEndPoint proxy = new IPEndPoint(IPAddress.Parse(settings.Host), auth ? settings.SocksAuthPort : settings.SocksPort);
				// The unconnected socket is handed in and connected to proxy by the negotiator;
				// open picks the echo port or a just-freed one.
				IAsyncResult result = (IAsyncResult) begin.Invoke(negotiator, new object[] { settings.Host,
					open ? EchoPort : ClosedPort(), Delegate.CreateDelegate(handler, outcome, "Done"), proxy });

				Assert.True(result.AsyncWaitHandle.WaitOne(10000));
				Assert.True(result.IsCompleted);
				Assert.True(outcome.Called);
				// On success the same socket now carries the tunnel and echoes; on failure nothing
				// is thrown and the callback receives a ProxyException.
				if (open)
				{
					Assert.Null(outcome.Error);
					AssertEchoes(socket);
				}
				else
					Assert.IsType<ProxyException>(outcome.Error);
			}
		}
	}
}
