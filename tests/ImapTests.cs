using System;
using System.Collections;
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
	/// <summary>
	/// Imap and ImapSsl against dovecot (tests/servers/dovecot.sh). Connect is refused for the licence;
	/// the other tests set up what it would have set up (the connected socket and the streams, by
	/// reflection) and drive the component's own code from the greeting on.
	/// </summary>
	public class ImapTests
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		private readonly TestSettings settings = TestSettings.Current;

		[Fact]
		public void ConnectIsRefusedForTheLicence()
		{
			Assert.Throws<ImapException>(() => new Imap(settings.Host, settings.Username, settings.Password) { Port = settings.ImapPort }.Connect());
			Assert.Throws<ImapException>(() => new ImapSsl(settings.Host, settings.ImapsPort, settings.Username, settings.Password).Connect());
		}

		/// <summary>The connected socket and streams of a refused Connect, and the greeting read.</summary>
		private Imap Open(Imap imap, Socket socket)
		{
			Attach(imap, socket, settings.ReadingTimeout);
			Assert.StartsWith("* OK", ((ImapInputStream) typeof(Imap).GetField("input", Private).GetValue(imap)).ReadLine());
			return imap;
		}

		private static void Attach(Imap imap, Socket socket, int timeout)
		{
			imap.Timeout = timeout;
			typeof(Imap).GetField("socket", Private).SetValue(imap, socket);
			typeof(Imap).GetField("input", Private).SetValue(imap, new ImapInputStream(imap, socket));
			typeof(Imap).GetField("output", Private).SetValue(imap, new ImapOutputStream(imap, socket));
		}

		private Imap Open(string method, string password)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(settings.Host, settings.ImapPort);
			Imap imap = Open(new Imap(settings.Host, settings.Username, password), socket);
			Login(imap, method);
			return imap;
		}

		private static void Login(Imap imap, string method)
		{
			try
			{
				typeof(Imap).GetMethod(method, Private).Invoke(imap, null);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		[Fact]
		public void AppendSelectListSearchFetchStoreExpunge()
		{
			Imap imap = Open("LoginPASS", settings.Password);
			string box = "Tests" + Guid.NewGuid().ToString("N");
			imap.CreateMailbox(box + "Old");
			imap.RenameMailbox(box + "Old", box);
			byte[] raw = Encoding.UTF8.GetBytes("From: a@localhost\r\nSubject: Grüße\r\nContent-Type: text/plain; charset=utf-8\r\n"
				+ "Content-Transfer-Encoding: 8bit\r\n\r\nGrüße aus Köln\r\n");
			imap.Append(box, new EmailMessage(raw));
			imap.Append(box, new EmailMessage(Encoding.ASCII.GetBytes("Subject: second\r\n\r\nsecond\r\n")));

			ArrayList boxes = new ArrayList();
			for (IEnumerator e = imap.ListMailboxes(); e.MoveNext(); )
				boxes.Add(e.Current);
			Assert.True(boxes.Contains(box) && !boxes.Contains(box + "Old"));
			imap.SelectMailbox(box);
			Assert.Equal(new[] { 2 }, imap.GetMessageID("SUBJECT second"));

			EmailMessage got = imap.GetMessage(1);
			Assert.Equal("Grüße aus Köln\r\n", got.GetBody());
			Assert.Equal("second", imap.GetMessageHeader(2, "subject").Value);
			Assert.True(imap.GetMessageWithFlags(1).IsSeen());
			imap.Store(2, Imap.FLAG_MODE_ADD, Imap.FLAG_ANSWERED);
			Assert.True(imap.GetMessageWithFlags(2).IsAnswered());

			imap.DeleteMessage(1);
			imap.Expunge();
			IEnumerator left = imap.GetMessages();
			Assert.True(left.MoveNext());
			Assert.Equal("second\r\n", ((EmailMessage) left.Current).GetBody());
			Assert.False(left.MoveNext());
			imap.SelectMailbox("INBOX");
			imap.DeleteMailbox(box);
			imap.Disconnect();
		}

		[Fact]
		public void MailboxNamesWithASpaceStayWhole()
		{
			Imap imap = Open("LoginPASS", settings.Password);
			string box = "Sent " + Guid.NewGuid().ToString("N");
			imap.CreateMailbox(box + " Old");
			imap.RenameMailbox(box + " Old", box);
			imap.SelectMailbox(box);
			Assert.Equal(0, imap.GetMessageCount());
			ArrayList boxes = new ArrayList();
			for (IEnumerator e = imap.ListMailboxes(); e.MoveNext(); )
				boxes.Add(e.Current);
			Assert.True(boxes.Contains(box) && !boxes.Contains(box + " Old"));
			imap.SelectMailbox("INBOX");
			imap.DeleteMailbox(box);
			imap.Disconnect();
		}

		[Fact]
		public void CramMd5LoginAndNoReplies()
		{
			Assert.Throws<ImapException>(() => Open("LoginPASS", "wrong"));
			Assert.Throws<ImapException>(() => Open("loginCRAMMD5", "wrong"));
			Imap imap = Open("loginCRAMMD5", settings.Password);
			Assert.True(imap.Authenticated);
			ImapException e = Assert.Throws<ImapException>(() => imap.SelectMailbox("NoSuchMailbox"));
			Assert.Contains(" NO ", e.Message);
			Assert.Throws<ImapException>(() => imap.Append("NoSuchMailbox", new EmailMessage(Encoding.ASCII.GetBytes("Subject: x\r\n\r\nx\r\n"))));
			imap.SelectMailbox("INBOX");
			imap.Disconnect();
		}

		/// <summary>A socket connected to a server the test plays (peer).</summary>
		internal static Socket Loopback(out Socket peer)
		{
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect((IPEndPoint) server.LocalEndpoint);
			peer = server.AcceptSocket();
			server.Stop();
			return socket;
		}

		[Fact]
		public void SilentOrClosingServerEndsTheCommand()
		{
			Socket peer, socket = Loopback(out peer);
			Imap imap = new Imap();
			Attach(imap, socket, 300);
			Assert.Throws<ImapException>(() => imap.IssueCommand("NOOP"));
			peer.Shutdown(SocketShutdown.Send);
			Assert.Throws<ImapException>(() => imap.IssueCommand("NOOP"));
			peer.Close();
		}

		[Fact]
		public void NoReplyAfterUntaggedLinesEndsTheCommand()
		{
			Socket peer, socket = Loopback(out peer);
			Imap imap = new Imap();
			Attach(imap, socket, 300);
			peer.Send(Encoding.ASCII.GetBytes("* 2 EXISTS\r\nA0 NO failed\r\n"));
			Assert.Contains("A0 NO failed", Assert.Throws<ImapException>(() => imap.IssueCommand("NOOP")).Message);
			peer.Send(Encoding.ASCII.GetBytes("* 3 EXISTS\r\nA1 NO failed\r\n"));
			Assert.Contains("A1 NO failed", Assert.Throws<ImapException>(() => imap.GetMessage(1)).Message);
			peer.Send(Encoding.ASCII.GetBytes("* 4 EXISTS\r\nA2 BAD failed\r\n"));
			Assert.Contains("A2 BAD failed", Assert.Throws<ImapException>(() => imap.GetMessageHeaders(1)).Message);
			peer.Close();
		}

		[Theory]
		[InlineData(ImapSsl.ConnectionType.IMPLICIT_SSL)]
		[InlineData(ImapSsl.ConnectionType.STARTTLS)]
		public void ImapSslOverTls(ImapSsl.ConnectionType mode)
		{
			// What ImapSsl.Connect sets up, the certificate checked against the name it carries.
			ImapSsl imap = new ImapSsl("localhost", settings.Username, settings.Password) { CurrentConnectionType = mode };
			SecurityOptions options = new SecurityOptions(mode == ImapSsl.ConnectionType.IMPLICIT_SSL ? SecureProtocol.Tls1 : SecureProtocol.None);
			options.VerificationType = CredentialVerification.Auto;
			options.CommonName = imap.Hostname;
			SocketSsl client = new SocketSsl(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, options);
			client.Connect(new IPEndPoint(IPAddress.Parse(settings.Host), mode == ImapSsl.ConnectionType.IMPLICIT_SSL ? settings.ImapsPort : settings.ImapPort));
			typeof(ImapSsl).GetField("client", Private).SetValue(imap, client);
			typeof(Imap).GetField("input", Private).SetValue(imap, new SecureImapInputStream(client, imap, client.GetSocket()));
			typeof(Imap).GetField("output", Private).SetValue(imap, new SecureImapOutputStream(client, imap, client.GetSocket()));
			Assert.StartsWith("* OK", ((ImapInputStream) typeof(Imap).GetField("input", Private).GetValue(imap)).ReadLine());
			if (mode == ImapSsl.ConnectionType.STARTTLS)
			{
				imap.IssueCommand("STARTTLS");
				options.Protocol = SecureProtocol.Tls1;
				client.ChangeSecurityProtocol(options);
			}

			Login(imap, "loginCRAMMD5");
			imap.SelectMailbox("INBOX");
			Assert.True(imap.GetMessageCount() >= 0);
			imap.Disconnect();
		}

		[Fact]
		public void ThroughSocks5Proxy()
		{
			Imap imap = new Imap(settings.Host, settings.Username, settings.Password)
				{ ProxyHostname = "localhost", ProxyPort = settings.SocksPort, ProxyType = ProxyTypes.Socks5 };
			Socket socket = (Socket) typeof(Imap).GetMethod("GetProxy", Private)
				.Invoke(imap, new object[] { new IPEndPoint(IPAddress.Parse(settings.Host), settings.ImapPort) });
			Open(imap, socket);
			Login(imap, "LoginPASS");
			imap.SelectMailbox("INBOX");
			imap.Disconnect();
		}
	}
}
