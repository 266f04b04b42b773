using System;
using System.IO;
using Veltario.Ssh.Authentication;
using Veltario.Ssh.Transport;
using Veltario.Ssh.Util;
using Veltario.Util;
using Xunit;
using Assert = Xunit.Assert;
using BigInteger = Veltario.Util.BigInteger;

namespace Veltario.Tests
{
	/// <summary>
	/// The SSH core against the test sshd (tests/servers/sshd.sh) on 127.0.0.1.
	/// </summary>
	public class SshTests
	{
		private static TestSettings S
		{
			get { return TestSettings.Current; }
		}

		private static ConnectionParameters Server
		{
			get { return new ConnectionParameters(S.Host, S.SshPort, S.ConnectionTimeout); }
		}

		[Theory]
		[InlineData("diffie-hellman-group14-sha1", "ssh-rsa", "aes128-cbc", "hmac-sha1")]
		[InlineData("diffie-hellman-group1-sha1", "ssh-dss", "aes192-cbc", "hmac-sha1-96")]
		[InlineData("diffie-hellman-group14-sha1", "ssh-dss", "aes256-cbc", "hmac-md5")]
		[InlineData("diffie-hellman-group1-sha1", "ssh-rsa", "3des-cbc", "hmac-md5-96")]
		public void TransportExchangesKeysAndGetsTheAuthenticationService(string kex, string hostKey, string cipher, string mac)
		{
			TransportConfiguration config = new TransportConfiguration();
			config.KeyExchangeAlgorithms = new string[] { kex };
			config.HostKeyAlgorithms = new string[] { hostKey };
			config.EncryptionAlgorithms = new string[] { cipher };
			config.MacAlgorithms = new string[] { mac };
			using (TransportClient transport = new TransportClient(Server, config))
			{
				// The authentication service asks for ssh-userauth over the encrypted transport.
				new AuthenticationClient(transport, new AuthenticationConfiguration());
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
			TransportException e = Assert.Throws<TransportException>(() => new TransportClient(Server, config));
			Assert.Contains("no matching encryption algorithm", e.Message);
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
			writer.WriteUint64(18446744073709551615m);
			writer.WriteUint32(4294967295L);
			byte[] data = writer.ToArray();
			// RFC 4251 section 5 examples: 0 is empty, 0x80 gets a leading zero, -0x1234 is ed cc.
			Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 2, 0, 0x80, 0, 0, 0, 2, 0xed, 0xcc }, Sub(data, 0, 16));

			SshMemoryReader reader = new SshMemoryReader(data);
			Assert.Equal("0", reader.ReadMpintAsBigInteger().ToString());
			Assert.Equal("128", reader.ReadMpintAsBigInteger().ToString());
			Assert.Equal("-4660", reader.ReadMpintAsBigInteger().ToString());
			Assert.Empty(reader.ReadNameList());
			Assert.Equal(new string[] { "aes128-cbc", "3des-cbc" }, reader.ReadNameList());
			Assert.Equal(18446744073709551615m, reader.ReadUint64());
			Assert.Equal(4294967295L, reader.ReadUint32());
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
