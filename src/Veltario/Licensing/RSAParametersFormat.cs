using System.Security.Cryptography;
using Veltario.Util;

namespace Veltario.Licensing
{
    /// <summary>
    /// Turns RSA key parameters into one line of text for key files and reads them back: each
    /// part in Base64, separated by commas. The public form holds Exponent and Modulus; the private
    /// form adds D, DP, DQ, InverseQ, P and Q, so neither parser reads the other's text.
    /// </summary>
    public class RSAParametersFormat
    {
        private static readonly IBinaryDataFormat BINARY_FORMAT = new Base64Format();

        private const char SEPARATOR = ',';

        /// <summary>
        /// Writes Exponent and Modulus as one line.
        /// </summary>
        public string FormatPublicKey(RSAParameters parameters)
        {
            return Format(parameters.Exponent, parameters.Modulus);
        }

        /// <summary>
        /// Writes Exponent, Modulus, D, DP, DQ, InverseQ, P and Q as one line.
        /// </summary>
        public string FormatPrivateKey(RSAParameters parameters)
        {
            return Format(parameters.Exponent, parameters.Modulus, parameters.D, parameters.DP,
                parameters.DQ, parameters.InverseQ, parameters.P, parameters.Q);
        }

        /// <summary>
        /// Reads a line written by FormatPublicKey; throws ArgumentException on another count of parts.
        /// </summary>
        public RSAParameters ParsePublicKey(string data)
        {
            byte[][] parts = Parse(data, 2);
            RSAParameters parameters = new RSAParameters();
            parameters.Exponent = parts[0];
            parameters.Modulus = parts[1];
            return parameters;
        }

        /// <summary>
        /// Reads a line written by FormatPrivateKey; throws ArgumentException on another count of parts.
        /// </summary>
        public RSAParameters ParsePrivateKey(string data)
        {
            byte[][] parts = Parse(data, 8);
            RSAParameters parameters = new RSAParameters();
            parameters.Exponent = parts[0];
            parameters.Modulus = parts[1];
            parameters.D = parts[2];
            parameters.DP = parts[3];
            parameters.DQ = parts[4];
            parameters.InverseQ = parts[5];
            parameters.P = parts[6];
            parameters.Q = parts[7];
            return parameters;
        }

        private static string Format(params byte[][] parts)
        {
            string[] texts = new string[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                texts[i] = BINARY_FORMAT.Format(parts[i]);
            }
            return string.Join(SEPARATOR.ToString(), texts);
        }

        private static byte[][] Parse(string data, int count)
        {
            Assert.NotNull(data);
            string[] texts = data.Split(SEPARATOR);
            Assert.Equal(count, texts.Length, "bad key");
            byte[][] parts = new byte[count][];
            for (int i = 0; i < count; i++)
            {
                parts[i] = BINARY_FORMAT.Parse(texts[i]);
            }
            return parts;
        }
    }
}
