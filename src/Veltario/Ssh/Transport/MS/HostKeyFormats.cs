/*
 * Checks a server's ssh-rsa or ssh-dss signature of the exchange hash with the framework's RSA and
 * DSA. The base class reads the algorithm name that starts both blobs, turns parse and crypto
 * failures into TransportException, and hands the rest of the key blob to the subclass's Verify.
 * The server-side members throw NotSupportedException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Veltario.Ssh.Util;

namespace Veltario.Ssh.Transport.MS
{
	/// <summary>
	/// The client side of a host key format: the server-side members are not supported.
	/// </summary>
	internal abstract class HostKeyFormat : IHostKeyFormat
	{
		protected HostKeyFormat(string name)
		{
			this.name = name;
		}

		public void VerifySignature(byte[] signature, byte[] data, byte[] hostKey)
		{
			bool valid;
			try
			{
				SshMemoryReader key = new SshMemoryReader(hostKey);
				SshMemoryReader sig = new SshMemoryReader(signature);
				// Both blobs must name this algorithm before any key numbers are read, so a
				// mismatched key type fails here and not inside the import.
				if (key.ReadString() != name || sig.ReadString() != name)
					throw new TransportException("host key or signature is not " + name);
				valid = Verify(key, sig.ReadStringAsByteArray(), data);
			}
			catch (IOException e)
			{
				throw new TransportException("bad " + name + " host key or signature", e);
			}
			catch (CryptographicException e)
			{
				throw new TransportException("bad " + name + " host key or signature", e);
			}
			// Kept outside the try, so a well-formed signature that simply fails gets its own
			// message.
			if (!valid)
				throw new TransportException("the server's " + name + " signature does not verify");
		}

		public byte[] FormatKey(object keyPair)
		{
			throw new NotSupportedException("server host keys are not supported");
		}

		public byte[] Sign(byte[] data, object keyPair)
		{
			throw new NotSupportedException("server host keys are not supported");
		}

		/// <summary>
		/// Reads the rest of the key blob and checks the signature of the data.
		/// </summary>
		protected abstract bool Verify(SshMemoryReader key, byte[] signature, byte[] data);

		/// <summary>
		/// Reads an mpint as unsigned big-endian bytes, left-padded with zeros to a length.
		/// </summary>
		protected static byte[] ReadUnsigned(SshMemoryReader reader, int length)
		{
			byte[] data = reader.ReadStringAsByteArray();
			int start = 0;
			// Skips leading zero bytes, such as the sign byte of an mpint, but keeps at least one
			// byte. For example, {00, 80, 01} read with length 4 becomes {00, 00, 80, 01}.
			while (start < data.Length - 1 && data[start] == 0)
				start++;
			byte[] result = new byte[Math.Max(length, data.Length - start)];
			Array.Copy(data, start, result, result.Length - (data.Length - start), data.Length - start);
			return result;
		}

		private readonly string name;
	}

	/// <summary>ssh-rsa: RSASSA-PKCS1-v1_5 with SHA-1.</summary>
	internal sealed class SshRsa : HostKeyFormat
	{
		public SshRsa() : base("ssh-rsa")
		{
		}

		protected override bool Verify(SshMemoryReader key, byte[] signature, byte[] data)
		{
			RSAParameters parameters = new RSAParameters();
			parameters.Exponent = ReadUnsigned(key, 0);
			parameters.Modulus = ReadUnsigned(key, 0);
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.ImportParameters(parameters);
				// The signature may have fewer bytes than the modulus, so it is left-padded with
				// zeros to the modulus length.
				byte[] padded = new byte[Math.Max(signature.Length, parameters.Modulus.Length)];
				signature.CopyTo(padded, padded.Length - signature.Length);
				return rsa.VerifyData(data, new SHA1CryptoServiceProvider(), padded);
			}
		}
	}

	/// <summary>ssh-dss: DSA with SHA-1, the signature being r and s of 20 bytes each.</summary>
	internal sealed class SshDss : HostKeyFormat
	{
		public SshDss() : base("ssh-dss")
		{
		}

		protected override bool Verify(SshMemoryReader key, byte[] signature, byte[] data)
		{
			DSAParameters parameters = new DSAParameters();
			parameters.P = ReadUnsigned(key, 0);
			// Q is padded to 20 bytes, and G and Y to P's length, so the fields have matching
			// sizes.
			parameters.Q = ReadUnsigned(key, 20);
			parameters.G = ReadUnsigned(key, parameters.P.Length);
			parameters.Y = ReadUnsigned(key, parameters.P.Length);
			using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
			{
				dsa.ImportParameters(parameters);
				return dsa.VerifySignature(new SHA1CryptoServiceProvider().ComputeHash(data), signature);
			}
		}
	}
}
