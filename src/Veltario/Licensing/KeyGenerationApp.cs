/*
 * Console tool that creates a new RSA or DSA key pair and writes the private and public halves to
 * two text files. The shared CMD object parses the command-line options, and Main picks the
 * algorithm from them. Each generator exports the full key parameters, formats them, and writes
 * one file per half.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Veltario.Util.CLI;

namespace Veltario.Licensing
{
	public class KeyGenerationApp
	{
		private const string RSA_OPT = "-rsa";
		private const string DSA_OPT = "-dsa";

		private const string PRIVATE_KEY_EXT = ".prv";
		private const string PUBLIC_KEY_EXT = ".pub";
		private const string RSA = ".rsa";
		private const string DSA = ".dsa";

		private static readonly MutualyExclusiveOption TYPE_OPT = 
			new MutualyExclusiveOption(new string[]{RSA_OPT, DSA_OPT}, true, int.MaxValue);
		private static readonly PairOption FILE_OPT = new PairOption("-file", "output file", true, int.MaxValue);

		private static readonly CommandLine CMD = 
			new CommandLine(new IOption[] {TYPE_OPT, FILE_OPT});

		public static void Main(string[] args)
		{
			try 
			{
				CMD.Arguments = args;
				
				// Any type value other than -rsa falls through to DSA.
				if (CMD[TYPE_OPT] == RSA_OPT)
				{
					GenerateRSAKeys();
				}
				else
				{
					GenerateDSAKeys();
				}
			}
			catch (ArgumentException)
			{
				// Argument errors print the usage line built from CMD instead of an error message.
				Console.WriteLine("Usage: " + CMD);
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: " + e.Message);
			}
		}

		private static void GenerateRSAKeys()
		{
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			// Passing true includes the private parameters, which the private-key file needs.
			RSAParameters parameters = rsa.ExportParameters(true);

			RSAParametersFormat formatter = new RSAParametersFormat();

			string filename = CMD[FILE_OPT];
			// With -rsa -file lic, the files written are lic.rsa.prv and lic.rsa.pub.
			WriteFile(
				filename + RSA + PRIVATE_KEY_EXT, 
				formatter.FormatPrivateKey(parameters));
			WriteFile(
				filename + RSA + PUBLIC_KEY_EXT, 
				formatter.FormatPublicKey(parameters));
		}

		private static void GenerateDSAKeys()
		{
			DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
			DSAParameters parameters = dsa.ExportParameters(true);

			DSAParametersFormat formatter = new DSAParametersFormat();

			string filename = CMD[FILE_OPT];
			WriteFile(
				filename + DSA + PRIVATE_KEY_EXT, 
				formatter.FormatPrivateKey(parameters));
			WriteFile(
				filename + DSA + PUBLIC_KEY_EXT, 
				formatter.FormatPublicKey(parameters));
		}

		private static void WriteFile(String filename, String data)
		{
			// Creating a StreamWriter from a path replaces any existing file with that name.
			StreamWriter output = new StreamWriter(filename);
			output.Write(data);
			output.Close();
		}
	}
}
