/*
 * Tests the connection helpers, a few utilities and the TestParameters file round trip. Listeners
 * bind to port 0 and read the chosen port back, so no fixed port is needed. Sockets and listeners
 * are released in finally blocks. The timeout test fills a listener's backlog so that a connect
 * goes unanswered. It then checks that the abandoned connection is closed once it is finally
 * accepted.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Veltario.IpClient;
using Veltario.Test;
using Veltario.Util;
using Xunit;
using Assert = Xunit.Assert;

namespace Veltario.Tests
{
	public class UtilTests
	{
		[Fact]
		public void CreateTcpClientConnectsToListener()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				int port = ((IPEndPoint) listener.LocalEndpoint).Port;
				ConnectionParameters parameters = new ConnectionParameters("127.0.0.1", port, 5000);
				// The receive timeout must be carried over to the created TcpClient.
				parameters.ReceiveTimeout = 2000;
				using (TcpClient client = parameters.CreateTcpClient())
				{
					Assert.True(client.Connected);
					Assert.Equal(2000, client.ReceiveTimeout);
				}
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void CreateTcpClientTimesOutWhenNobodyAnswers()
		{
			// A listener whose accept queue is full drops further connection attempts unanswered.
			Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			// A backlog of 0 asks for the smallest accept queue, which the four filler connects
			// below are meant to fill.
			listener.Listen(0);
			int port = ((IPEndPoint) listener.LocalEndPoint).Port;
			ArrayList fillers = new ArrayList();
			try
			{
				for (int i = 0; i < 4; i++)
				{
					Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					// Non-blocking, so Connect returns at once; the SocketException it raises
					// while still connecting is expected and ignored.
					s.Blocking = false;
					try { s.Connect(IPAddress.Loopback, port); } catch (SocketException) { }
					fillers.Add(s);
				}
				ConnectionParameters parameters = new ConnectionParameters("127.0.0.1", port, 500);
				DateTime start = DateTime.Now;
				SocketException e = Assert.Throws<SocketException>(() => parameters.CreateTcpClient());
				Assert.Equal(10060, e.ErrorCode);
				// The time bound shows the short timeout given to ConnectionParameters was
				// honoured rather than a much longer wait.
				Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(5));

				// Let the late connection in: the client closes it, as nobody wants it any more.
				ArrayList fillerPorts = new ArrayList();
				foreach (Socket s in fillers)
				{
					// Filler ports are recorded before closing, so their queued connections can be
					// told apart from the late one.
					fillerPorts.Add(((IPEndPoint) s.LocalEndPoint).Port);
					s.Close();
				}
				Socket late = null;
				// Poll waits up to 10 seconds (10,000,000 microseconds) for each pending
				// connection. Filler connections are skipped until one from another port arrives.
				while (late == null && listener.Poll(10000000, SelectMode.SelectRead))
				{
					late = listener.Accept();
					if (fillerPorts.Contains(((IPEndPoint) late.RemoteEndPoint).Port))
						late = null;
				}
				Assert.NotNull(late);
				late.ReceiveTimeout = 10000;
				// Receive returning 0 means the peer closed the connection, which shows the client
				// gave up its socket.
				Assert.Equal(0, late.Receive(new byte[1]));
				late.Close();
			}
			finally
			{
				foreach (Socket s in fillers) s.Close();
				listener.Close();
			}
		}

		[Fact]
		public void IpClientRaisesConnectedAndDisconnected()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				int port = ((IPEndPoint) listener.LocalEndpoint).Port;
				IpClient.IpClient client = new IpClient.IpClient("127.0.0.1", port, 2000);
				ArrayList events = new ArrayList();
				// Handlers record the port carried by each event, so the final check confirms both
				// the order and the port.
				client.IpClientConnectedEvent += delegate(object sender, IpClientConnectedEventArgs args) { events.Add("connected " + args.Port); };
				client.IpClientDisconnectedEvent += delegate(object sender, IpClientDisconnectedEventArgs args) { events.Add("disconnected " + args.Port); };
				client.Connect();
				using (TcpClient peer = listener.AcceptTcpClient())
				{
					peer.GetStream().Write(new byte[] { 42 }, 0, 1);
					Assert.Equal(42, client.Stream.ReadByte());
					// A second Connect on a connected client must throw exactly ArgumentException.
					Assert.Throws<ArgumentException>(() => client.Connect());
					client.Disconnect();
				}
				Assert.Equal(new object[] { "connected " + port, "disconnected " + port }, events.ToArray());
				// Disconnect also clears Socket.
				Assert.Null(client.Socket);
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void IpClientReportsRefusedConnection()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint) listener.LocalEndpoint).Port;
			// Stopping the listener leaves nothing listening on the port, and IpClient must report
			// that as IpClientException.
			listener.Stop();
			Assert.Throws<IpClientException>(() => new IpClient.IpClient("127.0.0.1", port).Connect());
		}

		[Fact]
		public void SequenceWrapsAtItsUpperBound()
		{
			// Each read of Value advances the sequence: 3, 4, 5, then it starts again at 3.
			Sequence sequence = new Sequence(3, 5);
			long[] values = new long[5];
			for (int i = 0; i < values.Length; i++)
				values[i] = sequence.Value;
			Assert.Equal(new long[] { 3, 4, 5, 3, 4 }, values);
		}

		[Fact]
		public void ListEnumeratorStopsOnTheLastElement()
		{
			ListEnumerator e = new ListEnumerator(new string[] { "a", "b" });
			Assert.Equal(-1, e.Position);
			Assert.True(e.MoveNext());
			Assert.Equal("a", e.Current);
			Assert.True(e.MoveNext());
			Assert.False(e.MoveNext());
			// After MoveNext fails at the end, Current still holds the last element.
			Assert.Equal("b", e.Current);
			// Reset returns to before the first element, so the next MoveNext yields "a" again.
			e.Reset();
			Assert.True(e.MoveNext());
			Assert.Equal("a", e.Current);
			Assert.False(new ListEnumerator(new string[0]).MoveNext());
		}

		[Fact]
		public void TestParametersSaveAndLoad()
		{
			string file = Path.GetTempFileName();
			try
			{
				TestSettings saved = new TestSettings();
				saved.Host = "localhost";
				saved.Port = 2222;
				saved.Username = "user";
				saved.Debug = true;
				saved.SshPort = 10022;
				// Password is never set, so it must load back as null.
				TestParameters.Save(file, saved);
				TestSettings loaded = (TestSettings) TestParameters.Load(file, typeof(TestSettings));
				Assert.Equal("localhost", loaded.Host);
				Assert.Equal(2222, loaded.Port);
				Assert.Equal("user", loaded.Username);
				Assert.True(loaded.Debug);
				Assert.Null(loaded.Password);
				Assert.Equal(10022, loaded.SshPort);
				// Current comes from settings.xml beside the assembly, not from the temp file.
				Assert.Equal("127.0.0.1", TestSettings.Current.Host);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void TestParametersSaveReplacesALongerFile()
		{
			string file = Path.GetTempFileName();
			try
			{
				TestParameters.Save(file, TestSettings.Current);
				// The shorter save must replace the whole file; if it only overwrote the start of
				// the file, the old Host would still load.
				TestParameters.Save(file, new TestParameters());
				Assert.Null(TestParameters.Load(file, typeof(TestParameters)).Host);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
