using System;
using System.IO;

using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Authentication.Messages
{
	/// <summary>User authentication success message.</summary>
	public sealed class SshMsgUserauthSuccess : Message
	{
		/// <summary>Message type.</summary>
		public const byte TYPE = SshConstants.SSH_MSG_USERAUTH_SUCCESS;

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
				Assert.Equal(type, SshMsgUserauthSuccess.TYPE,
					"wrong message type: " + type);
				return new SshMsgUserauthSuccess();
			}
			catch (IOException ioe)
			{
				throw new ArgumentException(ioe.Message, ioe);
			}
		}

		/// <summary>Creates a new SUCCESS message.</summary>
		public SshMsgUserauthSuccess()
			: base(SshConstants.SSH_MSG_USERAUTH_SUCCESS)
		{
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
				writer.WriteByte(this.type);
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
			return "SSH_MSG_USERAUTH_SUCCESS";
		}

		/// <summary>Instance of the creator of this message type.
		/// </summary>
		public static readonly new Creator CREATOR =
			new Creator(SshConstants.SSH_MSG_USERAUTH_SUCCESS,
				new Restorer(RestoreFrom));
	}
}
