/*
 * Tests for signing and checking licences. Key pairs are made in memory, written as text by the
 * RSA and DSA parameter formats and parsed back, then used by HashedLicenseFormat to turn a
 * License into a serial and to parse it again; a changed or foreign-signed serial must throw
 * ArgumentException. A nested LicenseBase subclass checks product name and expiry against the
 * test's own key, while Refusal reaches the library's built-in product checks through reflection.
 * Other tests run TestLicenseFormat.Main in a scratch working directory with scripted console
 * input, exercise the CommandLine option parser, and start KeyGenerationApp as a separate process.
 * Tests that change the working directory or Console.In set them back in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Veltario.Licensing;
using Veltario.Util.CLI;
using Xunit;

namespace Veltario.Tests
{
	public class LicensingTests
	{
		/// <summary>
		/// Shared by several tests; its expiration date lies far ahead, so the expiry check in
		/// LicenseBase passes on serials made from it.
		/// </summary>
		private static readonly License Sample = new License("Test product", "site", "me@example.org", new DateTime(2099, 12, 31));

		/// <summary>A product check of the test's own, over a key pair the test makes.</summary>
		private sealed class TestProduct : LicenseBase
		{
			/// <summary>
			/// The product name equals Sample's, and the validator holds only the public key, so
			/// Verify accepts only serials signed with the matching private key that name this
			/// product.
			/// </summary>
			public TestProduct(RSAParameters publicKey)
				: base("Test product", new Veltario.Licensing.LicenseValidator(new RsaSha1Signer(publicKey), new Base64Encoder()))
			{
			}
		}

		/// <summary>
		/// Loads a type from the licensing assembly, reads a static property (public or not) that
		/// holds a LicenseBase, calls Verify with the key and returns what was thrown. GetValue
		/// wraps an exception raised inside the property getter in TargetInvocationException, so
		/// the last line unwraps it and the caller sees the original message.
		/// </summary>
		private static Exception Refusal(string typeName, string property, string key)
		{
			// Passing true makes a misspelled type name throw at once instead of returning null.
			Type type = typeof(License).Assembly.GetType(typeName, true);
			Exception e = Assert.ThrowsAny<Exception>(() =>
			{
				// GetValue gets a null target because the property is static.
				LicenseBase check = (LicenseBase) type.GetProperty(property, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
				check.Verify(key);
			});
			return e is TargetInvocationException ? e.InnerException : e;
		}

		[Fact]
		public void RsaLicenceSignedAndParsedThroughKeyText()
		{
			// The exported parameters include the private part, so the same pair both signs and,
			// through its public text, checks.
			RSAParameters key = new RSACryptoServiceProvider(1024).ExportParameters(true);
			RSAParametersFormat keyFormat = new RSAParametersFormat();
			string privateText = keyFormat.FormatPrivateKey(key), publicText = keyFormat.FormatPublicKey(key);
			// The private key text must be a single line.
			Assert.DoesNotContain("\n", privateText);
			// The formats tell the two kinds of key apart: public text cannot be read as a private
			// key.
			Assert.Throws<ArgumentException>(() => keyFormat.ParsePrivateKey(publicText));

			// The signer's key has been through a text round trip, and the checker reads the
			// public text with LicenseKeyReader. The serial parsing back therefore shows that both
			// readers agree with the format's output.
			string serial = new HashedLicenseFormat(new RSACrypter(keyFormat.ParsePrivateKey(privateText)), new Base64Format()).Format(Sample);
			HashedLicenseFormat checker = new HashedLicenseFormat(new RSACrypter(new LicenseKeyReader().Read(publicText)), new Base64Format());
			License parsed = checker.Parse(serial);
			// Comparing two arrays checks all four fields in one assertion.
			Assert.Equal(new object[] { "Test product", "site", "me@example.org", Sample.ExpirationDate },
				new object[] { parsed.ProductName, parsed.LicenseType, parsed.Owner, parsed.ExpirationDate });

			// The test relies on the owner appearing verbatim in the serial. Swapping it leaves
			// the signature stale, so Parse must refuse the serial.
			Assert.Throws<ArgumentException>(() => checker.Parse(serial.Replace("me@example.org", "you@example.org")));
		}

		[Fact]
		public void DsaLicenceSignedAndParsedThroughKeyText()
		{
			DSAParametersFormat keyFormat = new DSAParametersFormat();
			// Two independent key pairs; the second one signs a serial the checker must reject.
			DSAParameters key = new DSACryptoServiceProvider().ExportParameters(true);
			DSAParameters other = new DSACryptoServiceProvider().ExportParameters(true);
			// The signer's private key and the checker's public key each go through their own text
			// round trip.
			ICrypter signer = new DSACrypter(keyFormat.ParsePrivateKey(keyFormat.FormatPrivateKey(key)));
			HashedLicenseFormat checker = new HashedLicenseFormat(new DSACrypter(keyFormat.ParsePublicKey(keyFormat.FormatPublicKey(key))), new Base64Format());

			Assert.Equal("me@example.org", checker.Parse(new HashedLicenseFormat(signer, new Base64Format()).Format(Sample)).Owner);
			// Signed with a different key, the same licence text must fail to parse.
			string foreign = new HashedLicenseFormat(new DSACrypter(other), new Base64Format()).Format(Sample);
			Assert.Throws<ArgumentException>(() => checker.Parse(foreign));
		}

		[Fact]
		public void LicenseBaseAcceptsOnlyASignedCurrentKeyForItsProduct()
		{
			RSAParameters key = new RSACryptoServiceProvider(1024).ExportParameters(true);
			// The issuer uses the raw private parameters; only the product's public key goes
			// through text.
			HashedLicenseFormat issuer = new HashedLicenseFormat(new RSACrypter(key), new Base64Format());
			TestProduct product = new TestProduct(new RSAParametersFormat().ParsePublicKey(new RSAParametersFormat().FormatPublicKey(key)));

			// A valid serial passes without throwing.
			product.Verify(issuer.Format(Sample));
			// Correctly signed, but for another product name.
			Assert.Throws<ArgumentException>(() => product.Verify(issuer.Format(new License("Other product", "site", "me@example.org", Sample.ExpirationDate))));
			// Correctly signed, but it expired a day ago.
			Assert.Throws<ArgumentException>(() => product.Verify(issuer.Format(new License("Test product", "site", "me@example.org", DateTime.Now.AddDays(-1)))));
			// A hand-built serial whose last field is not a valid signature; any exception type is
			// accepted.
			Assert.ThrowsAny<Exception>(() => product.Verify("Test product:site:me@example.org:12-31-2099:AAAA"));
			Assert.ThrowsAny<Exception>(() => product.Verify(""));
		}

		[Fact]
		public void ProductChecksRefuseEveryKey()
		{
			// The embedded public keys are placeholders: the checks cannot be built, so all keys fail.
			Assert.Equal("internal error", Refusal("Veltario.LicenseValidator", "EngineUU", "Email Factory for .NET:site:me:12-31-2099:AAAA").Message);
			// An empty key gets the same message as a well-formed one.
			Assert.Equal("internal error", Refusal("Veltario.LicenseValidator", "Verifier", "").Message);
			Assert.Equal("internal error", Refusal("Veltario.Telnet.Telnet_Factory_for_NET", "Instance", "Telnet Factory for .NET:site:me:12-31-2099:AAAA").Message);
		}

		[Fact]
		public void TestLicenseFormatMainCompletes()
		{
			// The Guid in "N" form (32 hex digits, no dashes) gives each run its own directory.
			string dir = Path.Combine(Path.GetTempPath(), "veltario-tlf-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// Main works in the current directory and reads Console.In, so both are saved and put
			// back afterwards.
			string cwd = Environment.CurrentDirectory;
			TextReader input = Console.In;
			try
			{
				Environment.CurrentDirectory = dir;
				// One empty line means a line read by Main returns at once instead of waiting for
				// input.
				Console.SetIn(new StringReader("\n"));
				TestLicenseFormat.Main();
				Assert.True(File.Exists(Path.Combine(dir, "public_key.dsa")));
			}
			finally
			{
				// The working directory is restored before the delete, so the directory being
				// deleted is no longer the process's current one.
				Console.SetIn(input);
				Environment.CurrentDirectory = cwd;
				Directory.Delete(dir, true);
			}
		}
	
		[Fact]
		public void CommandLineParsesOptionsAndGivesUsage()
		{
			// Required options appear bare in the usage string, and the optional -v appears in
			// brackets.
			MutualyExclusiveOption type = new MutualyExclusiveOption(new string[] { "-rsa", "-dsa" }, true, int.MaxValue);
			PairOption file = new PairOption("-file", "output file", true, int.MaxValue);
			SingleOption verbose = new SingleOption("-v", false, 0);
			CommandLine cmd = new CommandLine(new IOption[] { type, file, verbose });
			// Alternatives are joined with "|", and the pair option shows its description in angle
			// brackets.
			Assert.Equal("-rsa|-dsa -file <output file> [-v]", cmd.ToString());

			// The order of arguments does not matter. The indexer gives the chosen switch for the
			// exclusive option, the following value for the pair option, and null for a single
			// option that is absent.
			cmd.Arguments = new string[] { "-file", "out", "-dsa" };
			Assert.Equal(new string[] { "-dsa", "out", null }, new string[] { cmd[type], cmd[file], cmd[verbose] });
			// The "-v" right after -file is taken as the file's value, while the leading "-v" sets
			// verbose, whose value is its own name.
			cmd.Arguments = new string[] { "-v", "-rsa", "-file", "-v" };
			Assert.Equal(new string[] { "-rsa", "-v", "-v" }, new string[] { cmd[type], cmd[file], cmd[verbose] });

			// The failures in turn: missing -file, missing -rsa/-dsa, -file with no value, and
			// both exclusive switches.
			Assert.Throws<ArgumentException>(() => cmd.Arguments = new string[] { "-rsa" });
			Assert.Throws<ArgumentException>(() => cmd.Arguments = new string[] { "-file", "out" });
			Assert.Throws<ArgumentException>(() => cmd.Arguments = new string[] { "-rsa", "-file" });
			Assert.Throws<ArgumentException>(() => cmd.Arguments = new string[] { "-rsa", "-dsa", "-file", "out" });
		}

		/// <summary>
		/// Runs the built KeyGenerationApp under mono, with the given directory as its working
		/// directory, and returns its standard output.
		/// </summary>
		private static string KeyGeneration(string dir, string args)
		{
			// The repository root is four levels above the directory of the test assembly.
			string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(LicensingTests).Assembly.Location), "../../../.."));
			ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(root, "tools/KeyGenerationApp/bin/Debug/net48/KeyGenerationApp.exe") + " " + args);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.WorkingDirectory = dir;
			using (Process p = Process.Start(start))
			{
				// The wait is 60000 ms (60 s); if the tool is still running after that, the
				// assertion fails.
				Assert.True(p.WaitForExit(60000), "KeyGenerationApp ends");
				return p.StandardOutput.ReadToEnd();
			}
		}

		[Fact]
		public void KeyGenerationAppWritesKeyFilesThatParseBack()
		{
			string dir = Path.Combine(Path.GetTempPath(), "veltario-kg-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// A successful run prints nothing. The base name "lic" yields the files
				// lic.rsa.prv and lic.rsa.pub.
				Assert.Equal("", KeyGeneration(dir, "-rsa -file lic"));
				// The same options in the other order.
				Assert.Equal("", KeyGeneration(dir, "-file lic -dsa"));
				RSAParametersFormat rsaFormat = new RSAParametersFormat();
				ICrypter signer = new RSACrypter(rsaFormat.ParsePrivateKey(File.ReadAllText(Path.Combine(dir, "lic.rsa.prv"))));
				ICrypter checker = new RSACrypter(rsaFormat.ParsePublicKey(File.ReadAllText(Path.Combine(dir, "lic.rsa.pub"))));
				// Signing with the private file and checking with the public file proves the two
				// files hold one key pair.
				Assert.True(checker.Verify(new byte[] { 1, 2, 3 }, signer.Sign(new byte[] { 1, 2, 3 })));
				DSAParametersFormat dsaFormat = new DSAParametersFormat();
				signer = new DSACrypter(dsaFormat.ParsePrivateKey(File.ReadAllText(Path.Combine(dir, "lic.dsa.prv"))));
				checker = new DSACrypter(dsaFormat.ParsePublicKey(File.ReadAllText(Path.Combine(dir, "lic.dsa.pub"))));
				Assert.True(checker.Verify(new byte[] { 1, 2, 3 }, signer.Sign(new byte[] { 1, 2, 3 })));

				// Without -file the tool prints its usage.
				Assert.Equal("Usage: -rsa|-dsa -file <output file>", KeyGeneration(dir, "-rsa").Trim());
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
