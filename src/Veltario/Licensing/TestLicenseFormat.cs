/*
 * Console check of license signing. It makes fresh RSA and DSA keys, writes each key as text to a
 * file in the working directory and reads the files back. It then signs a sample license with each
 * private key and parses the serial with the matching public key. It waits for Enter before
 * exiting.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using Veltario.Licensing;

namespace Veltario.Licensing
{
	/// <summary>
	/// <p>Testing licence keys.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	public class TestLicenseFormat 
	{
		public static void Main() 
		{
			License license = new License( "Test product", "experimental", "my@self", new DateTime( 2006, 4, 1 ) );

			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();

			RSAParametersFormat rsaFormat = new RSAParametersFormat();
			DSAParametersFormat dsaFormat = new DSAParametersFormat();
			
			// Exporting with true includes the private RSA values that FormatPrivateKey and
			// signing need.
			RSAParameters rsaParameters = rsa.ExportParameters( true );
			DSAParameters dsaParameters = dsa.ExportParameters( true );

			// Each key is written and read as one line, so the round trip holds only if the
			// formatted key text has no line breaks.
			StreamWriter writer = new StreamWriter( "private_key.rsa" );
			writer.WriteLine( rsaFormat.FormatPrivateKey( rsaParameters ) );
			writer.Close();

			writer = new StreamWriter( "public_key.rsa" );
			writer.WriteLine( rsaFormat.FormatPublicKey( rsaParameters ) );
			writer.Close();

			writer = new StreamWriter( "private_key.dsa" );
			writer.WriteLine( dsaFormat.FormatPrivateKey( dsaParameters ) );
			writer.Close();

			writer = new StreamWriter( "public_key.dsa" );
			writer.WriteLine( dsaFormat.FormatPublicKey( dsaParameters ) );
			writer.Close();

			StreamReader reader = new StreamReader( "private_key.rsa" );
			RSAParameters pr = rsaFormat.ParsePrivateKey( reader.ReadLine() );
			reader.Close();
			
			reader = new StreamReader( "public_key.rsa" );
			RSAParameters pu = rsaFormat.ParsePublicKey( reader.ReadLine() );
			reader.Close();
			
			reader = new StreamReader( "private_key.dsa" );
			DSAParameters adr = dsaFormat.ParsePrivateKey( reader.ReadLine() );
			reader.Close();
			
			reader = new StreamReader( "public_key.dsa" );
			DSAParameters adu = dsaFormat.ParsePublicKey( reader.ReadLine() );
			reader.Close();

			// The private-key crypter produces the serial; the public-key crypter must then accept
			// it in Parse, which completes the round trip.
			ILicenseFormat format = new HashedLicenseFormat( new RSACrypter( pr ), new Base64Format() );
			String serial = format.Format( license );

			format = new HashedLicenseFormat( new RSACrypter( pu ), new Base64Format() );
			License parsed = format.Parse( serial );
			
			format = new HashedLicenseFormat( new DSACrypter( adr ), new Base64Format() );
			serial = format.Format( license );

			format = new HashedLicenseFormat( new DSACrypter( adu ), new Base64Format() );
			parsed = format.Parse( serial );

			Console.WriteLine( "Press Enter to exit..." );
			Console.Read();
		}
	}
}
