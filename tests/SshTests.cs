/*
 * Tests the SSH client stack at several levels against a local server. At the top is the Ssh
 * component: logins, exec with re-keying, shells, scripts, data events, disconnects and remote
 * forwarding. Below it come the IpClientSsh tunnel, a bare TransportClient with pinned algorithms,
 * and the wire-format reader and writer. NewSsh builds every Ssh client from TestSettings with no
 * pause between authentication attempts. Relay puts a one-shot local relay between the transport
 * and the server, whose pump can alter server bytes to inject a bad MAC or host-key signature. One
 * test points the application-data folder at a scratch folder through an environment variable to
 * check the expiry refusal.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Veltario.IpClient;
using Veltario.Ssh;
using Veltario.Ssh.Authentication;
using Veltario.Ssh.Connection.Channels;
using Veltario.Ssh.Transport;
using Veltario.Ssh.Util;
using Veltario.Util;
using Xunit;
using Assert = Xunit.Assert;
using BigInteger = Veltario.Util.BigInteger;

namespace Veltario.Tests
{
	/// <summary>
	/// The SSH core against the test sshd (tests/servers/sshd.sh) on 127.0.0.1. The collection
	/// keeps other users of the evaluation clock (SSH and SFTP share one) from running while a
	/// test points it at an expired record.
	/// </summary>
	[Collection("Infralution evaluation clock")]
	public class SshTests
	{
		private static TestSettings S
		{
			get { return TestSettings.Current; }
		}

		private static ConnectionParameters Server
		{
			// A new ConnectionParameters on every access, so tests never share one.
			get { return new ConnectionParameters(S.Host, S.SshPort, S.ConnectionTimeout); }
		}

		private static Ssh.Ssh NewSsh(string password, SshConfiguration config)
		{
			SshParameters parameters = new SshParameters(S.Host, S.SshPort, S.Username, password);
			parameters.Timeout = S.ConnectionTimeout;
			// No pause between attempts, so a refused login returns without waiting.
			config.ConnectionConfig.AuthenticationConfig.AttemptsPause = 0;
			return new Ssh.Ssh(parameters, config);
		}

		private static string ReadAll(Stream stream)
		{
			MemoryStream all = new MemoryStream();
			// Reads until end of stream, so the caller must make sure the far side closes or this
			// blocks.
			stream.CopyTo(all);
			return Encoding.ASCII.GetString(all.ToArray());
		}

		[Fact]
		public void SshRefusesToStartWhenTheEvaluationHasExpired()
		{
			// The clock's record lives in the application-data folder, which Mono takes from
			// XDG_CONFIG_HOME: a scratch folder holds an expired record, the machine's is never touched.
			string scratch = Path.Combine(Path.GetTempPath(), "eval-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(scratch, "Infralution"));
			// The record holds a round-trip timestamp 31 days in the past.
			File.WriteAllText(Path.Combine(scratch, "Infralution", "C85A63EE-E286-406d-ABCD-C8F221AFE2CE.eval"),
				DateTime.UtcNow.AddDays(-31).ToString("o"));
			// The previous value, possibly null, is restored in finally; setting null removes the
			// variable.
			string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", scratch);
			try
			{
				// Confirms the redirection took effect before relying on it.
				Assert.Equal(scratch, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
				// The parameterless constructor alone must throw LicenseException.
				Assert.Throws<LicenseException>(() => new Ssh.Ssh());
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
				Directory.Delete(scratch, true);
			}
		}

		[Fact]
		public void SshLogsInWithPasswordOrKeyboardInteractiveAndRefusesAWrongPassword()
		{
			using (Ssh.Ssh ssh = NewSsh(S.Password, new SshConfiguration()))
			{
				ssh.Connect();
				Assert.True(ssh.Connected);
				ssh.Disconnect();
				Assert.False(ssh.Connected);
			}
			SshConfiguration kbi = new SshConfiguration();
			// With the password client removed, login has to go through keyboard-interactive.
			kbi.ConnectionConfig.AuthenticationConfig.RemoveClient(AuthenticationMethods.PASSWORD);
			StringWriter log = new StringWriter();
			// The transport's reader thread may still be writing to the log after Disconnect.
			TextWriter logWriter = TextWriter.Synchronized(log);
			using (Ssh.Ssh ssh = NewSsh(S.Password, kbi))
			{
				ssh.DebugStream = logWriter;
				ssh.Debug = true;
				ssh.Connect();
				Assert.True(ssh.Connected);
				ssh.Disconnect();
			}
			string text;
			lock (logWriter)
				text = log.ToString();
			// The debug log shows the keyboard-interactive answers' message, not the password in it.
			Assert.Contains("SSH_MSG_USERAUTH_INFO_RESPONSE", text);
			Assert.DoesNotContain(S.Password, text);
			using (Ssh.Ssh ssh = NewSsh("wrong-" + S.Password, new SshConfiguration()))
			{
				// The exception carries the username that was refused.
				SshAuthenticationException e = Assert.Throws<SshAuthenticationException>(() => ssh.Connect());
				Assert.Equal(S.Username, e.Username);
				Assert.False(ssh.Connected);
			}
		}

		[Fact]
		public void ExecRunsACommandAndRekeysWhenTheServerAsks()
		{
			// 3des-cbc so that the server's RekeyLimit (1M) makes it re-key during the output.
			SshConfiguration config = new SshConfiguration();
			config.ConnectionConfig.TransportConfig.EncryptionAlgorithms = new string[] { "3des-cbc" };
			using (Ssh.Ssh ssh = NewSsh(S.Password, config))
			{
				// Switched off before Connect, so the command's output is read here through
				// GetStream.
				ssh.InitReader = false;
				ssh.Connect();
				// 3000000 bytes of x is about three times the 1M limit; $USER first and done last
				// show the output survived intact and in order.
				ssh.RequestExec("echo $USER; head -c 3000000 /dev/zero | tr '\\0' x; echo; echo done");
				string output = ReadAll(ssh.GetStream());
				Assert.StartsWith(S.Username + "\n" + new string('x', 3000000) + "\ndone", output);
				ssh.Disconnect();
			}
		}

		[Fact]
		public void ShellSessionSendsCommandsAndWaitsForPrompts()
		{
			SshSession session = new SshSession(S.Host, S.SshPort, S.Username, S.Password);
			session.Connect(S.ConnectionTimeout);
			try
			{
				// The echo holds the default prompt "$", which must not end the reply early.
				Assert.Contains("/home/" + S.Username, session.Send("echo $HOME"));
				// The regular expression waits for a number, a line end and then a later "$", so
				// the reply runs to the next prompt.
				Assert.Contains("42", session.SendWait("expr 40 + 2", "[0-9]+\\s*\\r?\\n.*\\$", true));
				// sleep 10 outlasts the 1500 ms limit, so the wait must time out.
				Assert.Throws<SshTaskTimeoutException>(() => session.SendWait("sleep 10", "never shown", 1500));
			}
			finally
			{
				session.Disconnect();
			}
			SshSession wrongPrompt = new SshSession(S.Host, S.SshPort, S.Username, S.Password);
			wrongPrompt.SetShellPrompt("no such prompt>", false);
			// Connect waits for the configured prompt, which the shell never prints, so it times
			// out after 1500 ms.
			Assert.Throws<SshTaskTimeoutException>(() => wrongPrompt.Connect(1500));
			wrongPrompt.Disconnect();
		}

		[Fact]
		public void ScriptRunsItsTasksInOrderWithEvents()
		{
			using (Ssh.Ssh ssh = NewSsh(S.Password, new SshConfiguration()))
			{
				SshScript script = new SshScript(ssh);
				StringBuilder events = new StringBuilder();
				// The final string must show each task's start and end strictly paired, in the
				// order the tasks were added.
				script.SshTaskStartedEvent += (o, a) => events.Append("start " + a.Task.Name + ";");
				ManualResetEvent ended = new ManualResetEvent(false);
				script.SshTaskEndedEvent += (o, a) =>
				{
					events.Append("end " + a.Task.Name + ";");
					if (a.Task.Name == "two")
						ended.Set();
				};
				script.AddTask(new SshTask("one", "$", "echo first", "$"));
				script.AddTask(new SshTask("two", "$", "echo second", "$"));
				// Tasks are queued before Connect; the test then waits only for the end event of
				// "two".
				ssh.Connect();
				Assert.True(ended.WaitOne(10000));
				Assert.True(script.IsComplete);
				Assert.Contains("first", script["one"].Response);
				Assert.Contains("second", script["two"].Response);
				Assert.Equal("start one;end one;start two;end two;", events.ToString());
				ssh.Disconnect();
			}
		}

		[Fact]
		public void DataEventsCarryUtf8TextWhole()
		{
			using (Ssh.Ssh ssh = NewSsh(S.Password, new SshConfiguration()))
			{
				StringBuilder data = new StringBuilder();
				ManualResetEvent done = new ManualResetEvent(false);
				ssh.SshDataEvent += (o, a) =>
				{
					lock (data)
					{
						data.Append(a.Data);
						// Text arrives over several events, so all of it so far is searched for
						// the marker.
						if (data.ToString().Contains("done2"))
							done.Set();
					}
				};
				ssh.Connect();
				// printf emits the UTF-8 bytes for the umlaut from octal escapes, and done$((1+1))
				// becomes done2 only in the shell's output, so the echoed command line never
				// matches the marker.
				byte[] command = Encoding.ASCII.GetBytes("printf 'M\\303\\244rz\\n'; echo done$((1+1))\n");
				ssh.GetStream().Write(command, 0, command.Length);
				Assert.True(done.WaitOne(10000));
				// The two UTF-8 bytes must come out as one character.
				lock (data) Assert.Contains("M\u00e4rz", data.ToString());
				ssh.Disconnect();
			}
		}

		[Fact]
		public void AFailedConnectOrADisposeLeavesNoConnectionOpen()
		{
			using (Ssh.Ssh ssh = NewSsh(S.Password, new SshConfiguration()))
			{
				// A throwing connected handler must make Connect fail with SshException and leave
				// nothing connected.
				ssh.SshConnectedEvent += (o, a) => { throw new InvalidOperationException("handler failed"); };
				Assert.Throws<SshException>(() => ssh.Connect());
				Assert.False(ssh.Connected);
			}
			Ssh.Ssh disposed = NewSsh(S.Password, new SshConfiguration());
			disposed.Connect();
			// Dispose without Disconnect must still close the connection.
			disposed.Dispose();
			Assert.False(disposed.Connected);
		}

		[Fact]
		public void ServerClosingRaisesTheDisconnectedEvent()
		{
			using (Ssh.Ssh ssh = NewSsh(S.Password, new SshConfiguration()))
			{
				ManualResetEvent disconnected = new ManualResetEvent(false);
				ssh.SshDisconnectedEvent += (o, a) => disconnected.Set();
				ssh.Connect();
				byte[] exit = Encoding.ASCII.GetBytes("exit\n");
				// exit ends the remote shell, after which the disconnected event must fire without
				// any Disconnect call.
				ssh.GetStream().Write(exit, 0, exit.Length);
				Assert.True(disconnected.WaitOne(10000));
				Assert.False(ssh.Connected);
			}
		}

		[Fact]
		public void TunnelReachesALocalListener()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				int port = ((IPEndPoint)listener.LocalEndpoint).Port;
				SshParameters parameters = new SshParameters(S.Host, S.SshPort, S.Username, S.Password);
				// Opens a TCP connection from the server to host and port, which here leads back
				// to the local listener.
				IpClientSsh tunnel = new IpClientSsh(parameters, S.Host, port);
				tunnel.Connect();
				using (TcpClient accepted = listener.AcceptTcpClient())
				{
					// The listener echoes what comes through the tunnel, then ends its side.
					accepted.ReceiveTimeout = S.ConnectionTimeout;
					byte[] hello = Encoding.ASCII.GetBytes("through the tunnel");
					tunnel.Stream.Write(hello, 0, hello.Length);
					byte[] echo = new byte[hello.Length];
					// ReadFully blocks until the whole buffer is filled, so a partial read cannot
					// shorten the echo.
					new SshReader(accepted.GetStream(), false).ReadFully(echo);
					accepted.GetStream().Write(echo, 0, echo.Length);
					// Shutting the send side ends the tunnel's stream, which lets ReadAll return.
					accepted.Client.Shutdown(SocketShutdown.Send);
					Assert.Equal("through the tunnel", ReadAll(tunnel.Stream));
				}
				tunnel.Disconnect();
				// A target nobody listens on is refused, and the client may try again.
				listener.Stop();
				// Both attempts must fail the same way, showing a failed Connect leaves the client
				// ready to try again.
				Assert.Throws<IpClientException>(() => tunnel.Connect());
				Assert.Throws<IpClientException>(() => tunnel.Connect());
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void RemoteForwardDeliversConnectionsMadeToTheServerPort()
		{
			using (Ssh.Ssh ssh = NewSsh(S.Password, new SshConfiguration()))
			{
				ssh.Connect();
				// Port 0 asks the server to choose; the chosen port is reported in forward.Port.
				RemotePort forward = ssh.ForwardRemotePort(S.Host, 0);
				Assert.True(forward.Port > 0);
				using (TcpClient client = new TcpClient(S.Host, forward.Port))
				{
					// Returns the channel the server opened for the new connection.
					TcpChannel channel = forward.Accept();
					byte[] hello = Encoding.ASCII.GetBytes("forwarded back");
					client.GetStream().Write(hello, 0, hello.Length);
					client.Client.Shutdown(SocketShutdown.Send);
					Assert.Equal("forwarded back", ReadAll(channel.GetStream()));
					Assert.Equal(forward.Port, channel.Port);
				}
				ssh.Disconnect();
			}
		}

		[Fact]
		public void ADisposedRemoteForwardFreesItsPortOnTheServer()
		{
			using (Ssh.Ssh ssh = NewSsh(S.Password, new SshConfiguration()))
			{
				ssh.Connect();
				RemotePort forward = ssh.ForwardRemotePort(S.Host, 0);
				forward.Dispose();
				// Asking for the same port again succeeds only if disposing the forward released
				// it on the server.
				Assert.Equal(forward.Port, ssh.ForwardRemotePort(S.Host, forward.Port).Port);
				ssh.Disconnect();
			}
		}

		[Theory]
		[InlineData("diffie-hellman-group14-sha1", "ssh-rsa", "aes128-cbc", "hmac-sha1")]
		[InlineData("diffie-hellman-group1-sha1", "ssh-dss", "aes192-cbc", "hmac-sha1-96")]
		[InlineData("diffie-hellman-group14-sha1", "ssh-dss", "aes256-cbc", "hmac-md5")]
		[InlineData("diffie-hellman-group1-sha1", "ssh-rsa", "3des-cbc", "hmac-md5-96")]
		public void TransportExchangesKeysAndGetsTheAuthenticationService(string kex, string hostKey, string cipher, string mac)
		{
			// One algorithm per category, so negotiation has no choice but these.
			TransportConfiguration config = new TransportConfiguration();
			config.KeyExchangeAlgorithms = new string[] { kex };
			config.HostKeyAlgorithms = new string[] { hostKey };
			config.EncryptionAlgorithms = new string[] { cipher };
			config.MacAlgorithms = new string[] { mac };
			using (TransportClient transport = new TransportClient(Server, config))
			{
				// The authentication service asks for ssh-userauth over the encrypted transport.
				new AuthenticationClient(transport, new AuthenticationConfiguration());
				// Both group exchanges hash with SHA-1, and the session id is the first exchange
				// hash, so it is 20 bytes.
				Assert.Equal(20, transport.SessionId.Length);
				Assert.Equal(hostKey, transport.CurrentSuite.HostKeyAlgorithm);
				Assert.Equal(cipher, transport.CurrentSuite.ServerClientEncryptionAlgorithm);
				Assert.Equal(mac, transport.CurrentSuite.ServerClientMacAlgorithm);
				Assert.StartsWith("SSH-2.0-OpenSSH", transport.ServerVersion);
			}
		}

		[Fact]
		public void TransportRefusesAlgorithmsTheServerLacks()
		{
			TransportConfiguration config = new TransportConfiguration();
			config.EncryptionAlgorithms = new string[] { "blowfish-cbc" };
			// Key exchange runs in the constructor, which fails when no offered cipher is on the
			// server's list.
			TransportException e = Assert.Throws<TransportException>(() => new TransportClient(Server, config));
			Assert.Contains("no matching encryption algorithm", e.Message);
		}

		/// <summary>
		/// Starts a relay to the test server whose server-to-client bytes go through a pump, and
		/// returns parameters that connect to the relay.
		/// </summary>
		private static ConnectionParameters Relay(Action<Stream, Stream> pump)
		{
			TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
			relay.Start();
			new Thread(() =>
			{
				TcpClient client = relay.AcceptTcpClient();
				// Stopped after the first accept, so each relay serves exactly one connection.
				relay.Stop();
				TcpClient server = new TcpClient(S.Host, S.SshPort);
				// Client-to-server bytes are copied untouched on a background thread; errors when
				// either side closes end the copy quietly.
				new Thread(() => { try { client.GetStream().CopyTo(server.GetStream()); } catch (Exception) { } }) { IsBackground = true }.Start();
				try
				{
					// The pump owns the server-to-client direction and may change bytes in flight;
					// its errors also end quietly.
					pump(server.GetStream(), client.GetStream());
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
			return new ConnectionParameters(S.Host, ((IPEndPoint)relay.LocalEndpoint).Port, S.ConnectionTimeout);
		}

		[Fact]
		public void TransportRefusesAPacketWithACorruptedMac()
		{
			// The relay flips the last byte (the MAC) of the next server chunk once asked to.
			bool corrupt = false;
			ConnectionParameters relay = Relay((server, client) =>
			{
				byte[] buffer = new byte[65536];
				// Each chunk read is forwarded in one write, and a chunk need not be exactly one
				// SSH packet.
				for (int n; (n = server.Read(buffer, 0, buffer.Length)) > 0; )
				{
					if (corrupt)
						buffer[n - 1] ^= 1;
					// Cleared after every chunk, so only the first chunk after the flag is set
					// gets altered.
					corrupt = false;
					client.Write(buffer, 0, n);
				}
			});
			using (TransportClient transport = new TransportClient(relay, new TransportConfiguration()))
			{
				// Set after the constructor's handshake, so key exchange passes unharmed and the
				// service request's reply is hit.
				corrupt = true;
				TransportException e = Assert.Throws<TransportException>(() => transport.RequestService("ssh-userauth"));
				Assert.Equal("MAC error", e.Message);
				// A MAC failure must also close the transport.
				Assert.True(transport.IsClosed);
			}
		}

		[Theory]
		[InlineData("ssh-rsa")]
		[InlineData("ssh-dss")]
		public void TransportRefusesABadHostKeySignature(string hostKey)
		{
			// The relay flips the last byte of the signature in the server's KEXDH_REPLY.
			ConnectionParameters relay = Relay((server, client) =>
			{
				// The version line goes through byte by byte up to the newline that ends it.
				int b;
				do
					client.WriteByte((byte)(b = server.ReadByte()));
				while (b != '\n');
				// Before new keys take effect, packets are neither encrypted nor MACed: a uint32
				// length, then padding length at packet[0], message number at packet[1], payload
				// and padding.
				for (bool reply = false; !reply; )
				{
					SshReader reader = new SshReader(server, false);
					byte[] packet = new byte[reader.ReadUint32()];
					reader.ReadFully(packet);
					// 31 is the KEXDH_REPLY message number.
					reply = packet[1] == 31;
					if (reply)
						packet[packet.Length - packet[0] - 1] ^= 1;
					// The length header is written back big-endian with its top two bytes zero,
					// then the altered packet.
					client.Write(new byte[] { 0, 0, (byte)(packet.Length >> 8), (byte)packet.Length }, 0, 4);
					client.Write(packet, 0, packet.Length);
				}
				// Everything after the reply passes through unchanged.
				server.CopyTo(client);
			});
			TransportConfiguration config = new TransportConfiguration();
			config.HostKeyAlgorithms = new string[] { hostKey };
			TransportException e = Assert.Throws<TransportException>(() => new TransportClient(relay, config));
			Assert.Equal("the server's " + hostKey + " signature does not verify", e.Message);
		}

		[Fact]
		public void ReaderAndWriterRoundTripTheWireTypes()
		{
			SshMemoryWriter writer = new SshMemoryWriter();
			writer.WriteMpint(new BigInteger("0", 16));
			writer.WriteMpint(new BigInteger("80", 16));
			writer.WriteMpint(new BigInteger("-1234", 16));
			writer.WriteNameList(new string[0]);
			writer.WriteNameList(new string[] { "aes128-cbc", "3des-cbc" });
			// The largest uint64 and uint32 values, given as decimal and long since they exceed
			// the signed ranges.
			writer.WriteUint64(18446744073709551615m);
			writer.WriteUint32(4294967295L);
			byte[] data = writer.ToArray();
			// RFC 4251 section 5 examples: 0 is empty, 0x80 gets a leading zero, -0x1234 is ed cc.
			Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 2, 0, 0x80, 0, 0, 0, 2, 0xed, 0xcc }, Sub(data, 0, 16));

			// Values are read back in write order; each read consumes exactly what was written, so
			// the data is used up at the end.
			SshMemoryReader reader = new SshMemoryReader(data);
			Assert.Equal("0", reader.ReadMpintAsBigInteger().ToString());
			Assert.Equal("128", reader.ReadMpintAsBigInteger().ToString());
			// -0x1234 reads back as -4660, since 0x1234 = 4096 + 512 + 48 + 4.
			Assert.Equal("-4660", reader.ReadMpintAsBigInteger().ToString());
			Assert.Empty(reader.ReadNameList());
			Assert.Equal(new string[] { "aes128-cbc", "3des-cbc" }, reader.ReadNameList());
			Assert.Equal(18446744073709551615m, reader.ReadUint64());
			Assert.Equal(4294967295L, reader.ReadUint32());
			// Every byte has been read, so one more read must throw.
			Assert.Throws<EndOfStreamException>(() => reader.ReadByte());
			// A string longer than the data left is refused, not allocated.
			Assert.Throws<EndOfStreamException>(() => new SshMemoryReader(new byte[] { 0xff, 0xff, 0xff, 0xff, 1 }).ReadString());
		}

		private static byte[] Sub(byte[] data, int start, int length)
		{
			byte[] part = new byte[length];
			Array.Copy(data, start, part, 0, length);
			return part;
		}
	}
}
