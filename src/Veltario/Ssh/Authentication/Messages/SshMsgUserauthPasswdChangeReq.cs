using System;
using System.IO;
using System.Text;

using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Authentication.Messages
{
	/// <summary>Password change request message.</summary>
	public sealed class SshMsgUserauthPasswdChangeReq : Message
	{
		/// <summary>Message type.</summary>
		public const byte TYPE = SshConstants.SSH_MSG_USERAUTH_PASSWD_CHANGEREQ;

		private readonly string prompt;
		private readonly string languageTag;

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
				Assert.Equal(type, SshMsgUserauthPasswdChangeReq.TYPE,
					"wrong message type: " + type);
				String prompt = reader.ReadString();
				String languageTag = reader.ReadString();
				return new SshMsgUserauthPasswdChangeReq(prompt, languageTag);
			}
			catch (IOException ioe)
			{
				throw new ArgumentException(ioe.Message, ioe);
			}
		}

		/// <summary>
		/// Creates a new password change request message with the
		/// specified prompt and language tag.
		/// </summary>
		///
		/// <param name="prompt">      prompt line. </param>
		/// <param name="languageTag"> language tag [RFC 1766]. </param>
		public SshMsgUserauthPasswdChangeReq(String prompt, String languageTag)
			: base(SshConstants.SSH_MSG_USERAUTH_PASSWD_CHANGEREQ)
		{
			Assert.NotNull(prompt);
			Assert.NotNull(languageTag);
			this.prompt = prompt;
			this.languageTag = languageTag;
		}

		/// <summary>Returns prompt.</summary>
		///
		/// <returns>prompt.</returns>
		public String Prompt
		{
			get {return prompt;}
		}

		/// <summary>Returns language tag.</summary>
		///
		/// <returns>language tag.</returns>
		public String LanguageTag
		{
			get {return languageTag;}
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
				writer.WriteString(prompt);
				writer.WriteString(languageTag);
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
			buf.Append("SSH_MSG_USERAUTH_PASSWD_CHANGEREQ");
			buf.Append(", prompt: ").Append(prompt);
			buf.Append(" (").Append(languageTag).Append(")");
			return buf.ToString();
		}

		/// <summary>Instance of the creator of this message type.
		/// </summary>
		public static readonly new Creator CREATOR =
			new Creator(SshConstants.SSH_MSG_USERAUTH_PASSWD_CHANGEREQ,
				new Restorer(RestoreFrom));
	}
}
