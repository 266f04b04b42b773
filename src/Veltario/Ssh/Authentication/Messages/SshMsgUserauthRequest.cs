using System;
using System.IO;
using System.Text;

using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Authentication.Messages
{
	/// <summary>User authentication request message.</summary>
	public sealed class SshMsgUserauthRequest : Message
	{
		/// <summary>Message type.</summary>
		public const byte TYPE = SshConstants.SSH_MSG_USERAUTH_REQUEST;

		private readonly string user;
		private readonly string service;
		private readonly string method;
		private readonly byte[] specificData;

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
				Assert.Equal(type, SshMsgUserauthRequest.TYPE,
					"wrong message type: " + type);
				String user = reader.ReadString();
				String service = reader.ReadString();
				String method = reader.ReadString();
				byte[] specificData = reader.ReadRest();
				return new SshMsgUserauthRequest(user, service, method,
					specificData);
			}
			catch (IOException ioe)
			{
				throw new ArgumentException(ioe.Message, ioe);
			}
		}

		/// <summary>
		/// Creates a new user authentication request message with the
		/// specified user, service, method and method specific data.
		/// </summary>
		///
		/// <param name="user">            user name as string.</param>
		/// <param name="service">         service to login as string. </param>
		/// <param name="method">          authentication method as string. </param>
		/// <param name="specificData">    method specific data. </param>
		public SshMsgUserauthRequest(String user, String service,
			String method, byte[] specificData)
			: base(SshConstants.SSH_MSG_USERAUTH_REQUEST)
		{
			Assert.NotNull(user);
			Assert.NotNull(service);
			Assert.NotNull(method);
			Assert.NotNull(specificData);
			this.user = user;
			this.service = service;
			this.method = method;
			this.specificData = specificData;
		}

		/// <summary>Returns user name.</summary>
		///
		/// <returns>user name.</returns>
		public String User
		{
			get {return user;}
		}

		/// <summary>Returns service name.</summary>
		///
		/// <returns>service name.</returns>
		public String Service
		{
			get {return service;}
		}

		/// <summary>Returns authentication method name.</summary>
		///
		/// <returns>authentication method name.</returns>
		public String Method
		{
			get {return method;}
		}

		/// <summary>Returns method specific data.</summary>
		///
		/// <returns> method specific data. </returns>
		public byte[] SpecificData
		{
			get {return specificData;}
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
				writer.WriteString(user);
				writer.WriteString(service);
				writer.WriteString(method);
				writer.Write(specificData);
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
			buf.Append("SSH_MSG_USERAUTH_REQUEST");
			buf.Append(", user: ").Append(user);
			buf.Append(", service: ").Append(service);
			buf.Append(", method: ").Append(method);
			return buf.ToString();
		}

		/// <summary>Instance of the creator of this message type.
		/// </summary>
		public static readonly new Creator CREATOR =
			new Creator(SshConstants.SSH_MSG_USERAUTH_REQUEST,
				new Restorer(RestoreFrom));
	}
}
