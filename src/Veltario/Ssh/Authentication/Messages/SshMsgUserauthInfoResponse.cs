using System;
using System.IO;
using System.Text;

using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Authentication.Messages
{
	/// <summary>User authentication information response message.</summary>
	public sealed class SshMsgUserauthInfoResponse : Message
	{
		/// <summary>Message type.</summary>
		public const byte TYPE = SshConstants.SSH_MSG_USERAUTH_INFO_RESPONSE;

		private readonly string[] responses;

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
				Assert.Equal(type, SshMsgUserauthInfoResponse.TYPE,
					"wrong message type: " + type);
				long length = reader.ReadUint32();
				if (length < 0 || length > data.Length)
					throw new ArgumentException("bad response count: " + length);
				String[] responses = new String[(int)length];
				for (int index = 0; index < responses.Length; index++)
					responses[index] = reader.ReadString();
				return new SshMsgUserauthInfoResponse(responses);
			}
			catch (IOException ioe)
			{
				throw new ArgumentException(ioe.Message, ioe);
			}
		}

		/// <summary>
		/// Creates a new information response message with the
		/// specified user responses.
		/// </summary>
		///
		/// <param name="responses"> array of user responses. </param>
		public SshMsgUserauthInfoResponse(String[] responses)
			: base(SshConstants.SSH_MSG_USERAUTH_INFO_RESPONSE)
		{
			Assert.NotNull(responses);
			this.responses = responses;
		}

		/// <summary>Returns user responses.</summary>
		///
		/// <returns>user responses.</returns>
		public String[] Responses
		{
			get {return responses;}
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
				writer.WriteUint32(responses.Length);
				foreach (String response in responses)
					writer.WriteString(response);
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
			buf.Append("SSH_MSG_USERAUTH_INFO_RESPONSE, responses: ");
			for (int i = 0; i < responses.Length; i++)
			{
				// the answers are secrets (passwords, one-time codes): only masks are shown
				buf.Append("********");
				if (i < (responses.Length - 1)) buf.Append(", ");
			}
			return buf.ToString();
		}

		/// <summary>Instance of the creator of this message type.
		/// </summary>
		public static readonly new Creator CREATOR =
			new Creator(SshConstants.SSH_MSG_USERAUTH_INFO_RESPONSE,
				new Restorer(RestoreFrom));
	}
}
