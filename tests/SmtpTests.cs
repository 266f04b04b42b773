/*
 * Tests the Smtp and SmtpSsl senders against a local mail server, then reads the delivered mail
 * back from disk. Apart from the test that expects Connect to throw, each test does the setup
 * itself. It opens a plain or TLS socket and injects it, with the component's input and output
 * streams, into private fields by reflection. It then reads the 220 greeting through the private
 * ReadResponse and sends EHLO. After that it uses only the public Send, Password and Disconnect.
 * Delivered polls a recipient's new-mail folder for the message's unique subject and parses the
 * file back into an EmailMessage.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Org.Mentalis.Security.Ssl;
using Veltario.Email;
using Xunit;

namespace Veltario.Tests
{
	/// <summary>
	/// Smtp and SmtpSsl against postfix (tests/servers/smtpd.sh), reading the delivered mail back
	/// from its maildirs. Connect is refused for the licence; the other tests set up what it would
	/// have set up (the connected socket and the streams, by reflection) and drive the component's
	/// own code from the greeting on.
	/// </summary>
	public class SmtpTests
	{
		/// <summary>
		/// Reflection flags for the non-public instance fields and methods used below.
		/// </summary>
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		private readonly TestSettings settings = TestSettings.Current;

		[Fact]
		public void ConnectIsRefusedForTheLicence()
		{
			Assert.Throws<SmtpException>(() => new Smtp(settings.Host) { Port = settings.SmtpPort }.Connect());
			Assert.Throws<SmtpException>(() => new SmtpSsl(settings.Host, settings.SmtpsPort).Connect());
		}

		private static string Call(Smtp smtp, string method)
		{
			try
			{
				// Calls a parameterless private method and unwraps TargetInvocationException, so
				// asserts see the component's own exception type.
				return (string) typeof(Smtp).GetMethod(method, Private).Invoke(smtp, null);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		/// <summary>The connected socket and streams of a refused Connect, the greeting and EHLO.</summary>
		private Smtp Open()
		{
			Smtp smtp = new Smtp(settings.Host) { Port = settings.SmtpPort, Timeout = settings.ReadingTimeout };
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(settings.Host, settings.SmtpPort);
			// The names sock, input and output must match Smtp's private fields; if one does not,
			// GetField returns null and SetValue throws NullReferenceException.
			typeof(Smtp).GetField("sock", Private).SetValue(smtp, socket);
			typeof(Smtp).GetField("input", Private).SetValue(smtp, new SmtpInputStream(smtp, socket));
			typeof(Smtp).GetField("output", Private).SetValue(smtp, new SmtpOutputStream(smtp, socket));
			// Consumes the greeting, so the next reply read is the one for EHLO.
			Assert.StartsWith("220 ", Call(smtp, "ReadResponse"));
			// a multi-line reply, read whole
			string reply = smtp.IssueCommand("EHLO localhost");
			// In a multi-line reply, every line but the last starts with "250-" and the last with
			// "250 "; seeing both shows IssueCommand read to the end.
			Assert.True(reply.StartsWith("250-") && reply.Contains("\r\n250 "), reply);
			return smtp;
		}

		private static EmailMessage Message(string to, string subject)
		{
			EmailMessage message = new EmailMessage(to, "Veltario <veltario@localhost>");
			// The GUID lets Delivered tell this message apart from earlier ones in the same
			// maildir.
			message.Subject = subject + " " + Guid.NewGuid().ToString("N");
			// Lines starting with dots check dot-stuffing: a lone "." would end the DATA section
			// unless doubled on the wire, and the received body must match exactly.
			message.SetBody("First line\r\n.\r\n..two dots\r\n.one dot\r\n");
			return message;
		}

		/// <summary>The message with the given subject in a recipient's maildir, waited for.</summary>
		private EmailMessage Delivered(string user, EmailMessage sent)
		{
			string dir = Path.Combine(settings.BaseDir, "smtpd/mail/" + user + "/new");
			// Up to 100 rounds with a 200 ms sleep after each, about 20 s in all, as delivery
			// happens after Send returns.
			for (int i = 0; i < 100; i++, Thread.Sleep(200))
				foreach (string file in Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0])
				{
					string text = File.ReadAllText(file);
					if (text.Contains(sent.Subject))
						return new EmailMessage(Encoding.ASCII.GetBytes(text.Replace("\n", "\r\n")));
				}
			throw new Exception("no mail for " + user);
		}

		[Fact]
		public void SendToRecipientsCcAndBcc()
		{
			Smtp smtp = Open();
			EmailMessage message = Message("Alice <alice@localhost>, bob@localhost", "plain");
			message.Cc = "carol@localhost";
			message.Bcc = "dave@localhost";
			// One Send must reach To, Cc and Bcc alike; all four maildirs are checked.
			smtp.Send(message);
			smtp.Disconnect();

			foreach (string user in new string[] { "alice", "bob", "carol", "dave" })
			{
				EmailMessage got = Delivered(user, message);
				Assert.Equal("First line\r\n.\r\n..two dots\r\n.one dot\r\n", got.GetBody());
				Assert.Equal("carol@localhost", got.Cc);
				// The Bcc recipient gets the mail, but no Bcc header appears in any copy.
				Assert.Null(got.Bcc);
			}
		}

		[Fact]
		public void SendWithAttachment()
		{
			Smtp smtp = Open();
			byte[] data = new byte[3000];
			// Fixed seed 7 gives repeatable attachment bytes.
			new Random(7).NextBytes(data);
			EmailMessage message = Message("alice@localhost", "attachment");
			message.AddAttachment(new Attachment("data.bin", data));
			smtp.Send(message);
			smtp.Disconnect();

			IEnumerator attachments = Delivered("alice", message).GetAttachments();
			Assert.True(attachments.MoveNext());
			Attachment got = (Attachment) attachments.Current;
			Assert.Equal("data.bin", got.GetFilename());
			Assert.Equal(data, got.GetFileData());
		}

		[Fact]
		public void RefusedRecipientIsSmtpException()
		{
			Smtp smtp = Open();
			SmtpException e = Assert.Throws<SmtpException>(() => smtp.Send(Message("alice@localhost, nosuchuser@localhost", "refused")));
			// The exception message is the server's reply line, here the 550 for the unknown
			// recipient.
			Assert.StartsWith("550 ", e.Message);
			// the refused message is dropped, the connection serves the next one
			EmailMessage next = Message("bob@localhost", "after refusal");
			smtp.Send(next);
			smtp.Disconnect();
			Delivered("bob", next);
		}

		[Theory]
		[InlineData(SmtpSsl.ConnectionType.IMPLICIT_SSL)]
		[InlineData(SmtpSsl.ConnectionType.STARTTLS)]
		public void SmtpSslWithAuth(SmtpSsl.ConnectionType mode)
		{
			// What SmtpSsl.Connect sets up, the certificate checked against the name it carries.
			int port = mode == SmtpSsl.ConnectionType.IMPLICIT_SSL ? settings.SmtpsPort : settings.SmtpPort;
			// The wrong password makes the first Send fail with 535; the second Send, after
			// Password is fixed, must succeed on the same connection.
			SmtpSsl smtp = new SmtpSsl("localhost", port)
				{ CurrentConnectionType = mode, Username = settings.Username, Password = "wrong", Timeout = settings.ReadingTimeout };
			// Implicit TLS negotiates Tls1 as the socket connects; STARTTLS starts in plain text
			// (None) and switches later.
			SecurityOptions options = new SecurityOptions(mode == SmtpSsl.ConnectionType.IMPLICIT_SSL ? SecureProtocol.Tls1 : SecureProtocol.None);
			options.VerificationType = CredentialVerification.Auto;
			// The certificate is checked against smtp.Hostname, "localhost", not the numeric
			// address used to connect.
			options.CommonName = smtp.Hostname;
			SocketSsl client = new SocketSsl(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, options);
			client.Connect(new IPEndPoint(IPAddress.Parse(settings.Host), port));
			// SmtpSsl keeps its socket in its own private client field, while the streams live in
			// Smtp's fields.
			typeof(SmtpSsl).GetField("client", Private).SetValue(smtp, client);
			typeof(Smtp).GetField("input", Private).SetValue(smtp, new SecureSmtpInputStream(client, smtp, client.GetSocket()));
			typeof(Smtp).GetField("output", Private).SetValue(smtp, new SecureSmtpOutputStream(client, smtp, client.GetSocket()));
			Assert.StartsWith("220 ", Call(smtp, "ReadResponse"));
			smtp.IssueCommand("EHLO localhost");
			if (mode == SmtpSsl.ConnectionType.STARTTLS)
			{
				// After STARTTLS is accepted, the same socket is upgraded in place with the
				// options now set to Tls1, and EHLO is sent again over TLS.
				smtp.IssueCommand("STARTTLS");
				options.Protocol = SecureProtocol.Tls1;
				client.ChangeSecurityProtocol(options);
				Assert.Contains("AUTH PLAIN", smtp.IssueCommand("EHLO localhost"));
			}

			EmailMessage message = Message("alice@localhost", "tls " + mode);
			Assert.StartsWith("535 ", Assert.Throws<SmtpException>(() => smtp.Send(message)).Message);
			smtp.Password = settings.Password;
			smtp.Send(message);
			smtp.Disconnect();
			Delivered("alice", message);
		}

		[Fact]
		public void TrustedCertificateIsReportedValid()
		{
			// SmtpSsl's OnVerify, as Connect hands it to the socket, reports the chain's status last.
			SmtpSsl smtp = new SmtpSsl("localhost", settings.SmtpsPort);
			ArrayList received = new ArrayList();
			smtp.DataReceivedEvent += (sender, e) => received.Add(e.Response);
			SecurityOptions options = new SecurityOptions(SecureProtocol.Tls1);
			options.VerificationType = CredentialVerification.Auto;
			options.CommonName = smtp.Hostname;
			// The private OnVerify is bound to this instance, so its reports arrive through
			// DataReceivedEvent.
			options.Verifier = (CertVerifyEventHandler) Delegate.CreateDelegate(typeof(CertVerifyEventHandler), smtp,
				typeof(SmtpSsl).GetMethod("OnVerify", Private));
			SocketSsl client = new SocketSsl(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, options);
			client.Connect(new IPEndPoint(IPAddress.Parse(settings.Host), settings.SmtpsPort));
			client.Close();
			// The verification status must be the final event raised during the handshake.
			Assert.Equal("ValidCertificate", received[received.Count - 1]);
		}
	}
}
