/*
 * Drives the Telnet, TelnetSession, Rlogin and Rexec components against live servers and against
 * loopback peers that play the host. Most tests build the connected state by hand. Dial opens a
 * socket, and Field writes it and its streams into private fields. Reader or RloginReader then
 * supplies the loop that runs on a background thread. Tests act through events and public calls,
 * using StringBuilders locked on both sides, and Wait polls them until the expected text appears.
 * Private members are reached by reflection, so renaming them breaks these tests at run time
 * rather than at compile time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Veltario.Telnet;
using TelnetClient = Veltario.Telnet.Telnet;
using Xunit;

namespace Veltario.Tests
{
	/// <summary>
	/// TelnetClient, TelnetSession, Rlogin and Rexec against telnetd, in.rlogind and in.rexecd (tests/servers/inetd.sh).
	/// Connect and Execute are refused for the licence; the other tests set up what the refused
	/// start would have set up (socket, streams, reader thread) and run the components' own code.
	/// </summary>
	public class TelnetTests
	{
		/// <summary>
		/// Every test reads host, ports and account from this one cached instance.
		/// </summary>
		private static readonly TestSettings S = TestSettings.Current;
		/// <summary>
		/// Only private instance members are found. GetField and GetMethod return null for an
		/// unknown name, so a misspelt name shows up as a NullReferenceException.
		/// </summary>
		private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// This overload reads a private field. The setter overload below writes one, and that is
		/// how tests inject sockets and streams.
		/// </summary>
		private static object Field(object o, string name) { return o.GetType().GetField(name, Hidden).GetValue(o); }
		private static void Field(object o, string name, object value) { o.GetType().GetField(name, Hidden).SetValue(o, value); }

		private static object Call(object o, string name, params object[] args)
		{
			// The inner exception is rethrown so that Assert.Throws sees the component's own
			// exception type and message rather than TargetInvocationException.
			try { return o.GetType().GetMethod(name, Hidden).Invoke(o, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		private static void Wait(Func<bool> done, string what)
		{
			// Polls every 100 ms for up to 300 rounds, about 30 seconds. It then checks once more,
			// so a late success still passes and a failure names what was awaited.
			for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
			Assert.True(done(), "waiting for " + what);
		}

		private static void Start(ThreadStart run)
		{
			Thread thread = new Thread(run);
			// A background thread does not keep the test process alive if a reader is still
			// blocked in a socket read.
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>The connected socket and streams that Telnet.Connect sets up.</summary>
		private static TelnetClient OpenTelnet(Socket socket)
		{
			TelnetClient telnet = new TelnetClient(S.Host, S.TelnetPort);
			// Passing null dials the configured telnet server. Passing a loopback socket lets a
			// test play the host byte by byte.
			socket = socket ?? Dial(S.TelnetPort, 0);
			Field(telnet, "socket", socket);
			// Both streams wrap the same socket. Reader later takes the input stream back out of
			// this field.
			Field(telnet, "input", new TelnetInputStream(telnet, socket));
			Field(telnet, "output", new TelnetOutputStream(telnet, socket));
			return telnet;
		}

		/// <summary>Starts run as Start does; the call returned waits for it to end and gives what
		/// escaped it (on a reader's own thread that ends the process).</summary>
		private static Func<Exception> StartCaught(ThreadStart run)
		{
			Exception escaped = null;
			// Catching here keeps the exception from ending the process, as an unhandled exception
			// on any thread would.
			Thread thread = new Thread(() => { try { run(); } catch (Exception e) { escaped = e; } });
			thread.IsBackground = true;
			thread.Start();
			// Join gives the thread up to 10 seconds and makes its write to escaped visible here.
			// A reader that never ends fails the test instead of hanging it.
			return () => { Assert.True(thread.Join(10000), "waiting for the reader to end"); return escaped; };
		}

		/// <summary>The reader Telnet.Connect runs on its own thread.</summary>
		private static ThreadStart Reader(TelnetClient telnet)
		{
			// TelnetReader is a private nested type. It is created by reflection with the client
			// and its input stream, and its Run method is bound as the thread body.
			Type type = typeof(TelnetClient).GetNestedType("TelnetReader", BindingFlags.NonPublic);
			object reader = Activator.CreateInstance(type, telnet, Field(telnet, "input"));
			return (ThreadStart) Delegate.CreateDelegate(typeof(ThreadStart), reader, "Run");
		}

		/// <summary>The reader thread Telnet.Connect starts.</summary>
		private static void StartReader(TelnetClient telnet)
		{
			Start(Reader(telnet));
		}

		private static Socket Dial(int port, int localPort)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// A local port above zero is bound first, so the connection leaves from that port.
			// RloginLogsInAndRunsCommand relies on this.
			if (localPort > 0) socket.Bind(new IPEndPoint(IPAddress.Any, localPort));
			socket.Connect(S.Host, port);
			return socket;
		}

		[Fact]
		public void ConnectAndExecuteAreRefusedWithoutLicence()
		{
			// Assert.Throws<Exception> matches the exact type Exception, so a derived exception
			// type would fail these checks.
			Assert.Throws<Exception>(() => new TelnetClient(S.Host, S.TelnetPort).Connect());
			Assert.Throws<Exception>(() => new TelnetSession(S.Host, S.TelnetPort).Connect(S.Username, S.Password));
			Rlogin rlogin = new Rlogin();
			rlogin.Port = S.RloginPort;
			Assert.Throws<Exception>(() => rlogin.Connect(S.Host, S.Username));
			Assert.False(rlogin.Connected);
			Assert.Throws<Exception>(() => new Rexec(S.Host, S.RexecPort, S.Username, S.Password, "id").Execute());
		}

		[Fact]
		public void TelnetAnswersOptionsReceivesLoginPromptAndDisconnectsOnce()
		{
			TelnetClient telnet = OpenTelnet(null);
			StringBuilder text = new StringBuilder();
			int offers = 0, disconnected = 0;
			// Every DO is answered with WONT and every WILL with DONT, while the counter records
			// that the server negotiated before its prompt.
			telnet.DoOptionEvent += (s, e) => { offers++; telnet.SendWontOption(e.Option); };
			telnet.WillOptionEvent += (s, e) => { offers++; telnet.SendDontOption(e.Option); };
			// Events arrive on the reader thread, so text is locked both here and in the Wait
			// predicate.
			telnet.DataReceivedEvent += (s, e) => { lock (text) text.Append(Encoding.ASCII.GetString(e.Data)); };
			telnet.DisconnectedEvent += (s, e) => disconnected++;
			StartReader(telnet);
			// TrimEnd drops whatever whitespace follows the prompt.
			Wait(() => { lock (text) return text.ToString().TrimEnd().EndsWith("login:"); }, "login prompt");
			Assert.True(offers > 0);
			telnet.Disconnect();
			// The pause gives any second DisconnectedEvent time to arrive before the count is
			// checked.
			Thread.Sleep(500);
			Assert.Equal(1, disconnected);
		}

		[Fact]
		public void TelnetKeepsDataAfterTwoByteCommand()
		{
			// The test writes raw bytes from server so they reach the reader exactly as sent.
			Socket server, client = ImapTests.Loopback(out server);
			using (server)
			{
				TelnetClient telnet = OpenTelnet(client);
				StringBuilder text = new StringBuilder();
				telnet.DataReceivedEvent += (s, e) => { lock (text) text.Append(Encoding.ASCII.GetString(e.Data)); };
				StartReader(telnet);
				// IAC NOP is a two-byte command: both data bytes after it are data.
				server.Send(new byte[] { 255, 241, (byte) 'o', (byte) 'k' });
				Wait(() => { lock (text) return text.Length > 0; }, "data");
				// After the first data arrives, the pause lets any later bytes land, so a stray
				// byte would fail the exact comparison.
				Thread.Sleep(200);
				lock (text) Assert.Equal("ok", text.ToString());
				telnet.Disconnect();
			}
		}

		[Fact]
		public void ReadersEndQuietlyWhenTheConnectionIsClosedUnderThem()
		{
			// Disconnect while the Telnet reader waits for the byte after IAC.
			Socket server, client = ImapTests.Loopback(out server);
			using (server)
			{
				TelnetClient telnet = OpenTelnet(client);
				int disconnected = 0;
				telnet.DisconnectedEvent += (s, e) => disconnected++;
				Func<Exception> telnetReader = StartCaught(Reader(telnet));
				// A lone IAC leaves the reader waiting for the command byte when Disconnect closes
				// the socket. The reader must then return without throwing, and DisconnectedEvent
				// must fire exactly once.
				server.Send(new byte[] { 255 });
				Thread.Sleep(300);
				telnet.Disconnect();
				Assert.Null(telnetReader());
				Assert.Equal(1, disconnected);
			}
			// The host resets the rlogin connection.
			Socket peer, socket = ImapTests.Loopback(out peer);
			Rlogin rlogin = new Rlogin();
			NetworkStream stream = new NetworkStream(socket);
			Field(rlogin, "socket", socket);
			Field(rlogin, "stream", stream);
			rlogin.FireConnectedEvent(rlogin, new RloginConnectedEventArgs(S.Host));
			Func<Exception> rloginReader = StartCaught(new RloginReader(rlogin, stream).Run);
			Thread.Sleep(300);
			// A zero linger timeout makes Close send a reset instead of an orderly close, so the
			// reader sees a reset connection rather than end of stream.
			peer.LingerState = new LingerOption(true, 0);
			peer.Close();
			Assert.Null(rloginReader());
			Assert.False(rlogin.Connected);
		}

		[Fact]
		public void TelnetSessionWithoutAccountQueuesNoLogin()
		{
			TelnetClient telnet = OpenTelnet(null);
			TelnetSession session = new TelnetSession(S.Host, S.TelnetPort);
			Assert.Throws<Exception>(() => session.Connect(telnet));
			// Connect throws here too, but the script it built must hold no login task, so Tail is
			// null.
			Assert.Null(((TelnetScript) Field(session, "script")).Tail);
			telnet.Disconnect();
		}

		[Fact]
		public void TelnetSessionLogsInRunsCommandsAndTimesOut()
		{
			TelnetClient telnet = OpenTelnet(null);
			TelnetSession session = new TelnetSession(S.Host, S.Username, S.Password, S.TelnetPort);
			// Connect builds the login script and answers option offers, then Telnet.Connect is refused.
			Assert.Throws<Exception>(() => session.Connect(telnet));
			TelnetScript script = (TelnetScript) Field(session, "script");
			int started = 0, ended = 0;
			script.TaskStartedEvent += (s, e) => started++;
			script.TaskEndedEvent += (s, e) => ended++;
			// Handlers are attached before the reader starts so both login tasks are counted.
			StartReader(telnet);
			Wait(() => script.IsComplete(), "login");
			Assert.False(script.Tail.IsTimedOut());
			Assert.Equal(2, started);
			Assert.Equal(2, ended);

			// The echoed command contains tn-%d, not tn-6, so only the command's output can
			// satisfy this.
			Assert.Contains("tn-6", session.Send("printf 'tn-%d\\n' 6"));
			// The echoed command line contains no 42, so the match can only come from the result.
			Assert.Contains("42", session.SendWait("expr 6 \\* 7", "\\n42\\r", true));
			// sleep 2 keeps the shell quiet past the 500 limit and never prints the pattern, so
			// SendWait must end in TelnetTaskTimeoutException.
			Assert.Throws<TelnetTaskTimeoutException>(() => session.SendWait("sleep 2", "never-seen", 500));
			session.Disconnect();
		}

		[Fact]
		public void TelnetScriptFindsTasksByName()
		{
			TelnetClient telnet = OpenTelnet(null);
			TelnetSession session = new TelnetSession(S.Host, S.Username, S.Password, S.TelnetPort);
			Assert.Throws<Exception>(() => session.Connect(telnet));
			TelnetScript script = (TelnetScript) Field(session, "script");
			TelnetTask date = new TelnetTask("date", "$", "date", "$"), uptime = new TelnetTask("uptime", "$", "uptime", "$");
			script.AddTask(date);
			script.AddTask(uptime);
			// GetTask returns the very instance that was added, and null for a name no task has.
			Assert.Same(date, script.GetTask("date"));
			Assert.Same(uptime, script.GetTask("uptime"));
			Assert.Null(script.GetTask("who"));
			telnet.Disconnect();
		}

		[Fact]
		public void RloginLogsInAndRunsCommand()
		{
			Rlogin rlogin = new Rlogin();
			Socket socket = null;
			// rlogind takes only privileged client ports, as Rlogin's Connect tries them.
			for (int port = 1023; socket == null; port--)
			{
				// Ports are tried downwards from 1023. A SocketException moves on to the next
				// port, until at 512 it is rethrown, which also ends the loop.
				try { socket = Dial(S.RloginPort, port); }
				catch (SocketException) { if (port == 512) throw; }
			}
			NetworkStream stream = new NetworkStream(socket);
			Field(rlogin, "socket", socket);
			Field(rlogin, "stream", stream);
			StringBuilder text = new StringBuilder();
			int disconnected = 0;
			rlogin.DataReceivedEvent += (s, e) => { lock (text) text.Append(Encoding.UTF8.GetString(e.Data)); };
			rlogin.DisconnectedEvent += (s, e) => disconnected++;
			rlogin.FireConnectedEvent(rlogin, new RloginConnectedEventArgs(S.Host));
			Assert.True(rlogin.Connected);
			Start(new RloginReader(rlogin, stream).Run);

			// The client user name is not the account: logging in as the server user name needs its password.
			Call(rlogin, "Login", S.Username, "nobody", "vt100", 9600);
			Wait(() => { lock (text) return text.ToString().Contains("Password:"); }, "password prompt");
			// Each line is ended with a carriage return.
			rlogin.Send(S.Password + "\r");
			Wait(() => { lock (text) return text.ToString().TrimEnd().EndsWith("$"); }, "shell prompt");
			// The remote shell expands $(id -un), so the echoed command line never contains rl-
			// followed by the name; only the output can match.
			rlogin.Send("echo rl-$(id -un)\r");
			Wait(() => { lock (text) return text.ToString().Contains("rl-" + S.Username); }, "command output");
			rlogin.Disconnect();
			Thread.Sleep(500);
			Assert.False(rlogin.Connected);
			Assert.Equal(1, disconnected);
		}

		private static Rexec OpenRexec(string password, Socket socket)
		{
			// The exact expected output is rx-4 from the shell's arithmetic, then the account
			// name.
			Rexec rexec = new Rexec(S.Host, S.RexecPort, S.Username, password, "echo rx-$((2+2)); id -un");
			socket = socket ?? Dial(S.RexecPort, 0);
			Field(rexec, "socket", socket);
			Field(rexec, "stream", new NetworkStream(socket));
			return rexec;
		}

		[Fact]
		public void RexecReturnsOutputAndReportsRefusedLogin()
		{
			// Run is private. Call unwraps the reflection layer so a refused login arrives as the
			// component's own exception.
			byte[] output = (byte[]) Call(OpenRexec(S.Password, null), "Run");
			Assert.Equal("rx-4\n" + S.Username + "\n", Encoding.UTF8.GetString(output));
			Exception error = Assert.Throws<Exception>(() => Call(OpenRexec("wrong", null), "Run"));
			Assert.Contains("refused", error.Message);
			// A status byte 1 is followed by the host's message (the peer plays the host).
			Socket peer, socket = ImapTests.Loopback(out peer);
			peer.Send(Encoding.ASCII.GetBytes("\x01No remote directory.\n"));
			// Shutting down the peer's send side ends the stream after the message.
			peer.Shutdown(SocketShutdown.Send);
			error = Assert.Throws<Exception>(() => Call(OpenRexec(S.Password, socket), "Run"));
			// The message is expected without the status byte and without the trailing newline.
			Assert.Equal("No remote directory.", error.Message);
			peer.Close();
		}

		[Fact]
		public void FormEvaluateCancelClosesWithCancel()
		{
			using (FormEvaluate form = new FormEvaluate("Evaluation", "http://localhost/"))
			{
				// The form is shown first, since PerformClick raises Click only on a visible,
				// enabled button.
				form.Show();
				Assert.Equal("Evaluation", form.Text);
				((Button) form.Controls["cancelBtn"]).PerformClick();
				Assert.Equal(DialogResult.Cancel, form.DialogResult);
			}
		}
	}
}
