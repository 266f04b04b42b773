/*
 * Tests for Pop and PopSsl against a local server described by TestSettings. Connect is refused by
 * the licence check, so the tests build the session themselves: they open a socket, put it and the
 * streams into Pop's private fields by reflection, read the greeting, and call a private login
 * method by name. Covered are the message commands, APOP and wrong passwords, servers that go
 * silent or close, a SOCKS5 proxy reached through the private GetProxy, and TLS in both implicit
 * and STARTTLS modes. ImapTests.Loopback supplies a connected socket pair for the offline cases.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Org.Mentalis.Security.Ssl;
using Veltario.Email;
using Veltario.Util.Proxy;
using Xunit;

namespace Veltario.Tests
{
	/// <summary>Pop and PopSsl against dovecot, behind the licence check as ImapTests.</summary>
	public class PopTests
	{
		/// <summary>
		/// Non-public instance members: the private fields and methods of Pop and PopSsl.
		/// </summary>
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		private readonly TestSettings settings = TestSettings.Current;

		[Fact]
		public void ConnectIsRefusedForTheLicence()
		{
			// Both the plain and the TLS client throw PopException from Connect.
			Assert.Throws<PopException>(() => new Pop(settings.Host, settings.Username, settings.Password) { Port = settings.PopPort }.Connect());
			Assert.Throws<PopException>(() => new PopSsl(settings.Host, settings.PopsPort, settings.Username, settings.Password).Connect());
		}

		/// <summary>The connected socket and streams of a refused Connect; returns the greeting.</summary>
		private string Open(Pop pop, Socket socket, PopInputStream input, PopOutputStream output)
		{
			// The field names must match Pop's private fields; for an unknown name GetField
			// returns null and SetValue then throws.
			typeof(Pop).GetField("sock", Private).SetValue(pop, socket);
			typeof(Pop).GetField("input", Private).SetValue(pop, input);
			typeof(Pop).GetField("output", Private).SetValue(pop, output);
			// The greeting is returned because the login methods take it as their argument.
			string greeting = input.ReadLine();
			Assert.StartsWith("+OK", greeting);
			return greeting;
		}

		/// <summary>
		/// Opens a plain TCP connection to the POP port, then logs in with the private method named
		/// by method.
		/// </summary>
		private Pop Open(string method, string password)
		{
			Pop pop = new Pop(settings.Host, settings.Username, password) { Timeout = settings.ReadingTimeout };
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(settings.Host, settings.PopPort);
			Login(pop, method, Open(pop, socket, new PopInputStream(pop, socket), new PopOutputStream(pop, socket)));
			return pop;
		}

		/// <summary>
		/// Invoke wraps what the login method throws in TargetInvocationException; rethrowing the
		/// inner exception lets Assert.Throws&lt;PopException&gt; see the PopException.
		/// </summary>
		private static void Login(Pop pop, string method, string greeting)
		{
			try
			{
				typeof(Pop).GetMethod(method, Private).Invoke(pop, new object[] { greeting });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		[Fact]
		public void StatListUidlTopRetrDele()
		{
			// Two messages delivered into the account's maildir, one with lines that POP3 dot-stuffs.
			string subject = Guid.NewGuid().ToString("N"), other = Guid.NewGuid().ToString("N");
			// Lines that start with '.', and a line that is just '.', are dot-stuffed on the wire
			// and must be unstuffed by the client.
			string body = "first\r\n.one dot\r\n..two dots\r\n.\r\nlast\r\n";
			// Files placed in the maildir's "new" folder are taken by the server as newly
			// delivered messages.
			string dir = Path.Combine(settings.BaseDir, "dovecot/mail/" + settings.Username + "/new");
			File.WriteAllText(Path.Combine(dir, subject + ".test"), "Subject: " + subject + "\r\n\r\n" + body);
			File.WriteAllText(Path.Combine(dir, other + ".test"), "Subject: " + other + "\r\n\r\nother\r\n");

			Pop pop = Open("LoginPASS", settings.Password);
			int count = pop.GetMessageCount();
			ArrayList subjects = new ArrayList();
			for (IEnumerator e = pop.GetMessages(); e.MoveNext(); )
				subjects.Add(((EmailMessage) e.Current).Subject);
			Assert.Equal(count, subjects.Count);
			Assert.True(subjects.Contains(other));
			// The test takes the 1-based position in the GetMessages order as the message number.
			int n = subjects.IndexOf(subject) + 1;
			// The content is all ASCII, so its character count equals the size in bytes.
			Assert.Equal(("Subject: " + subject + "\r\n\r\n" + body).Length, pop.GetMessageSize(n));
			Assert.Matches("^[0-9a-f]{16}$", pop.GetUid(n));
			// TOP with 2 gives the headers, the blank line and the first two body lines, with
			// ".one dot" restored to a single dot.
			Assert.Equal("Subject: " + subject + "\r\n\r\nfirst\r\n.one dot\r\n", pop.GetTop(n, 2));
			EmailMessage message = pop.GetMessage(n);
			Assert.Equal(subject, message.Subject);
			Assert.Equal(body, message.GetBody());
			// The deletion takes effect when the session ends, so a second session must see one
			// message fewer.
			pop.DeleteMessage(n);
			pop.Disconnect();

			pop = Open("LoginPASS", settings.Password);
			Assert.Equal(count - 1, pop.GetMessageCount());
			// Number count is now past the last message.
			Assert.Throws<PopException>(() => pop.GetMessage(count));
			pop.Disconnect();
		}

		[Fact]
		public void ApopAndWrongPasswords()
		{
			Pop pop = Open("LoginAPOP", settings.Password);
			Assert.True(pop.Authenticated);
			Assert.True(pop.GetMessageCount() >= 0);
			pop.Disconnect();
			// A wrong password fails in the login itself, for both APOP and USER/PASS.
			Assert.Throws<PopException>(() => Open("LoginAPOP", "wrong"));
			Assert.Throws<PopException>(() => Open("LoginPASS", "wrong"));
		}

		[Fact]
		public void SilentOrClosingServerEndsTheCommand()
		{
			// peer plays the server; the client side gets only a greeting.
			Socket peer, socket = ImapTests.Loopback(out peer);
			peer.Send(Encoding.ASCII.GetBytes("+OK ready\r\n"));
			// The short Timeout keeps the wait on the silent server brief.
			Pop pop = new Pop() { Timeout = 300 };
			Open(pop, socket, new PopInputStream(pop, socket), new PopOutputStream(pop, socket));
			// No reply follows, so the command ends with PopException when the read times out.
			Assert.Throws<PopException>(() => pop.IssueCommand("NOOP"));
			// A multi-line reply cut off before its terminating line, followed by end of stream,
			// must also end in PopException.
			peer.Send(Encoding.ASCII.GetBytes("+OK top follows\r\nSubject: cut short\r\n"));
			peer.Shutdown(SocketShutdown.Send);
			Assert.Throws<PopException>(() => pop.GetTop(1, 0));
			peer.Close();

			// the secure stream's reader before the login ends at the end of the stream too
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			// SecureProtocol.None means no handshake, and the server closes its end at once, so
			// the secure streams read end of stream.
			SocketSsl client = new SocketSsl(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, new SecurityOptions(SecureProtocol.None));
			client.Connect(server.LocalEndpoint);
			server.AcceptSocket().Close();
			server.Stop();
			PopSsl ssl = new PopSsl() { Timeout = 300 };
			// input and output are fields of the base class Pop, so the field is looked up on
			// typeof(Pop).
			typeof(Pop).GetField("input", Private).SetValue(ssl, new SecurePopInputStream(client, ssl, client.GetSocket()));
			typeof(Pop).GetField("output", Private).SetValue(ssl, new SecurePopOutputStream(client, ssl, client.GetSocket()));
			Assert.Throws<PopException>(() => ssl.IssueCommand("NOOP"));
			client.Close();
		}

		[Fact]
		public void ThroughSocks5ProxyWithPassword()
		{
			// The proxy given by name, with its own login.
			Pop pop = new Pop(settings.Host, settings.Username, settings.Password) { Timeout = settings.ReadingTimeout,
				ProxyHostname = "localhost", ProxyPort = settings.SocksAuthPort, ProxyType = ProxyTypes.Socks5,
				ProxyUsername = settings.Username, ProxyPassword = settings.Password };
			// GetProxy returns a socket that reaches the POP port through the SOCKS5 proxy, after
			// logging in to the proxy with the given username and password.
			Socket socket = (Socket) typeof(Pop).GetMethod("GetProxy", Private)
				.Invoke(pop, new object[] { new IPEndPoint(IPAddress.Parse(settings.Host), settings.PopPort) });
			Login(pop, "LoginPASS", Open(pop, socket, new PopInputStream(pop, socket), new PopOutputStream(pop, socket)));
			Assert.True(pop.GetMessageCount() >= 0);
			pop.Disconnect();
		}

		[Theory]
		[InlineData(PopSsl.ConnectionType.IMPLICIT_SSL)]
		[InlineData(PopSsl.ConnectionType.STARTTLS)]
		public void PopSslOverTls(PopSsl.ConnectionType mode)
		{
			// What PopSsl.Connect sets up, the certificate checked against the name it carries.
			PopSsl pop = new PopSsl("localhost", settings.Username, settings.Password) { CurrentConnectionType = mode, Timeout = settings.ReadingTimeout };
			// Implicit mode uses TLS from the start on the POPS port; STARTTLS begins in the clear
			// on the POP port.
			SecurityOptions options = new SecurityOptions(mode == PopSsl.ConnectionType.IMPLICIT_SSL ? SecureProtocol.Tls1 : SecureProtocol.None);
			// The certificate is checked automatically against pop.Hostname.
			options.VerificationType = CredentialVerification.Auto;
			options.CommonName = pop.Hostname;
			SocketSsl client = new SocketSsl(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, options);
			client.Connect(new IPEndPoint(IPAddress.Parse(settings.Host), mode == PopSsl.ConnectionType.IMPLICIT_SSL ? settings.PopsPort : settings.PopPort));
			// The client field is set so that PopSsl uses this SocketSsl.
			typeof(PopSsl).GetField("client", Private).SetValue(pop, client);
			string greeting = Open(pop, client.GetSocket(), new SecurePopInputStream(client, pop, client.GetSocket()),
				new SecurePopOutputStream(client, pop, client.GetSocket()));
			if (mode == PopSsl.ConnectionType.STARTTLS)
			{
				// After STLS the same connection switches to TLS with the same options.
				pop.IssueCommand("STLS");
				options.Protocol = SecureProtocol.Tls1;
				client.ChangeSecurityProtocol(options);
			}

			// APOP runs over the secured connection with the greeting read before the switch.
			Login(pop, "LoginAPOP", greeting);
			Assert.True(pop.GetMessageCount() >= 0);
			pop.Disconnect();
		}
	}
}
