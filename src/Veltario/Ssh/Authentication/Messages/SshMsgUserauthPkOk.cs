using System;
using System.IO;
using System.Text;

using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Authentication.Messages
{
	/// <summary>Public key acceptance message.</summary>
	public sealed class SshMsgUserauthPkOk : Message
	{
		/// <summary>Message type.</summary>
		public const byte TYPE = SshConstants.SSH_MSG_USERAUTH_PK_OK;

		private readonly string algorithm;
		private readonly byte[] publicKey;

		/// <summary> Static factory method for creating instances
		/// of this class by reading from available data in the
		/// specified byte array. </summary>
		///
		/// <param name="data"> available data. </param>
		///
		/// <returns> created instance. </returns>
		/// <exception cref="ArgumentException"> if data does not
		/// represent useable SSH message or is of the wrong type.</exception>
		public static Message RestoreFrom(byte[] data)
		{
			SshMemoryReader reader = new SshMemoryReader(data);
			try
			{
				byte type = reader.ReadByte();
				Assert.Equal(type, SshMsgUserauthPkOk.TYPE,
					"wrong message type: " + type);
				String algorithm = reader.ReadString();
				byte[] publicKey = reader.ReadStringAsByteArray();
				return new SshMsgUserauthPkOk(algorithm, publicKey);
			}
			catch (IOException ioe)
			{
				throw new ArgumentException(ioe.Message, ioe);
			}
		}

		/// <summary>
		/// Creates a new public key acceptance message with the
		/// specified algorithm and public key blob.
		/// </summary>
		///
		/// <param name="algorithm">   the public key algorithm name of the
		/// following public key (as described in SSH [SSH-ARCH] and defined
		/// in SSH [SSH-USERAUTH]). </param>
		/// <param name="publicKey">   a public key blob. </param>
		public SshMsgUserauthPkOk(String algorithm, byte[] publicKey)
			: base(SshConstants.SSH_MSG_USERAUTH_PK_OK)
		{
			Assert.NotNull(algorithm);
			Assert.NotNull(publicKey);
			this.algorithm = algorithm;
			this.publicKey = publicKey;
		}

		/// <summary>Returns algorithm.</summary>
		///
		/// <returns>algorithm.</returns>
		public String Algorithm
		{
			get {return algorithm;}
		}

		/// <summary>Returns public key blob.</summary>
		///
		/// <returns>public key blob.</returns>
		public byte[] PublicKey
		{
			get {return publicKey;}
		}

		/// <summary>Converts this object into an array of
		/// bytes.</summary>
		///
		/// <returns> array of bytes. </returns>
		public override byte[] ToArray()
		{
			SshMemoryWriter writer = new SshMemoryWriter();
			try
			{
				writer.WriteByte(type);
				writer.WriteString(algorithm);
				writer.WriteString(publicKey);
				return writer.ToArray();
			}
			catch (IOException)
			{
				return new byte[0];
			}
		}

		/// <private></private>
		public override string ToString()
		{
			StringBuilder buf = new StringBuilder();
			buf.Append("SSH_MSG_USERAUTH_PK_OK");
			buf.Append(", algorithm: ").Append(algorithm);
			buf.Append(", public key blob: ");
			for (int i = 0; i < publicKey.Length; i++)
				buf.Append(publicKey[i]).Append(' ');
			return buf.ToString();
		}

		/// <summary>Instance of the creator of this message type.
		/// </summary>
		public static readonly new Creator CREATOR =
			new Creator(SshConstants.SSH_MSG_USERAUTH_PK_OK,
				new Restorer(RestoreFrom));
	}
}
