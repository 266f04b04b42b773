using System;
using System.IO;
using System.Text;

using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Authentication.Messages
{
	/// <summary>User authentication information request message.</summary>
	public sealed class SshMsgUserauthInfoRequest : Message
	{
		/// <summary>Message type.</summary>
		public const byte TYPE = SshConstants.SSH_MSG_USERAUTH_INFO_REQUEST;

		/// <summary>Interactive user prompt.</summary>
		public class Prompt
		{
			private readonly string prompt;
			private readonly bool echo;

			/// <summary> Static factory method for creating instances
			/// of this class by reading from available data in the
			/// specified reader. </summary>
			///
			/// <param name="reader"> data reader. </param>
			///
			/// <returns> created instance. </returns>
			/// <exception cref="IOException"> if an error occurs. </exception>
			public static Prompt RestoreFrom(SshReader reader)
			{
				Assert.NotNull(reader);

				string prompt = reader.ReadString();
				bool echo = reader.ReadBoolean();
				return new Prompt(prompt, echo);
			}

			/// <summary>Creates a new prompt.</summary>
			///
			/// <param name="prompt">  prompt line. </param>
			/// <param name="echo">    whether or not echo. </param>
			public Prompt(String prompt, bool echo)
			{
				Assert.NotNull(prompt);
				this.prompt = prompt;
				this.echo = echo;
			}

			/// <summary>Retrieves prompt line.</summary>
			///
			/// <returns>prompt line.</returns>
			public String PromptLine
			{
				get {return prompt;}
			}

			/// <summary>Returns whether or not echo on.</summary>
			///
			/// <returns>whether or not echo on.</returns>
			public bool Echo
			{
				get {return echo;}
			}

			/// <summary>Converts this object into an array of
			/// bytes.</summary>
			///
			/// <returns>array of bytes.</returns>
			public byte[] ToArray()
			{
				SshMemoryWriter writer = new SshMemoryWriter();
				try
				{
					writer.WriteString(prompt);
					writer.WriteBoolean(echo);
					return writer.ToArray();
				}
				catch (IOException)
				{
					return new byte[0];
				}
			}

			/// <private></private>
			public override String ToString()
			{
				return prompt + ", echo: " + echo;
			}
		}

		private readonly string name;
		private readonly string instruction;
		private readonly string languageTag;
		private readonly Prompt[] prompts;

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
				Assert.Equal(type, SshMsgUserauthInfoRequest.TYPE,
					"wrong message type: " + type);
				String  name = reader.ReadString();
				String  instruction = reader.ReadString();
				String  languageTag = reader.ReadString();
				long length = reader.ReadUint32();
				if (length < 0 || length > data.Length)
					throw new ArgumentException("bad prompt count: " + length);
				Prompt[] prompts = new Prompt[(int)length];
				for (int index = 0; index < prompts.Length; index++)
					prompts[index] = Prompt.RestoreFrom(reader);
				return new SshMsgUserauthInfoRequest(name,
					instruction, languageTag, prompts);
			}
			catch (IOException ioe)
			{
				throw new ArgumentException(ioe.Message, ioe);
			}
		}

		/// <summary>
		/// Creates a new information request message with the
		/// specified name, instruction, language tag and prompts.
		/// </summary>
		///
		/// <param name="name">name of the request (can be empty).</param>
		/// <param name="instruction">instruction message to the user.</param>
		/// <param name="languageTag">prompt language tag [RFC 1766].</param>
		/// <param name="prompts">user prompts.</param>
		public SshMsgUserauthInfoRequest(String  name,
			String instruction, String languageTag, Prompt[] prompts)
			: base(SshConstants.SSH_MSG_USERAUTH_INFO_REQUEST)
		{
			Assert.NotNull(name);
			Assert.NotNull(instruction);
			Assert.NotNull(languageTag);
			Assert.NotNull(prompts);
			this.name        = name;
			this.instruction = instruction;
			this.languageTag = languageTag;
			this.prompts     = prompts;
		}

		/// <summary>Returns name of the request.</summary>
		///
		/// <returns>name of the request.</returns>
		public String Name
		{
			get {return name;}
		}

		/// <summary>Returns instruction.</summary>
		///
		/// <returns>instruction.</returns>
		public String Instruction
		{
			get {return instruction;}
		}

		/// <summary>Returns language tag.</summary>
		///
		/// <returns>language tag.</returns>
		public String LanguageTag
		{
			get {return languageTag;}
		}

		/// <summary>Returns user prompts.</summary>
		///
		/// <returns>user prompts.</returns>
		public Prompt[] Prompts
		{
			get {return prompts;}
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
				writer.WriteString(name);
				writer.WriteString(instruction);
				writer.WriteString(languageTag);
				writer.WriteUint32(prompts.Length);
				foreach (Prompt prompt in prompts)
					writer.Write(prompt.ToArray());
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
			buf.Append("SSH_MSG_USERAUTH_INFO_REQUEST");
			buf.Append(", name: ").Append(name);
			buf.Append(", instruction: ").Append(instruction);
			buf.Append(", language tag: ").Append(languageTag);
			buf.Append(", prompts: ");
			for (int i = 0; i < prompts.Length; i++)
			{
				buf.Append(prompts[i]);
				if (i < (prompts.Length - 1)) buf.Append(", ");
			}
			return buf.ToString();
		}

		/// <summary>Instance of the creator of this message type.
		/// </summary>
		public static readonly new Creator CREATOR =
			new Creator(SshConstants.SSH_MSG_USERAUTH_INFO_REQUEST,
				new Restorer(RestoreFrom));
	}
}
