using System;
using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Connection.Channels
{
	/// <summary>
	/// Describes the <code>SessionChannelClient</code>'s data for a
	/// <i>env</i> (environment variable) request that was made,
	/// to a server, by sending the SSH_MSG_CHANNEL_REQUEST
	/// message on an open session channel.
	/// </summary>
	public class EnvironmentVariableData
	{
		/// <summary>
		/// Restores a previously stored environment variable data.
		/// </summary>
		/// <param name="data">the environment variable data as an array of bytes.</param>
		/// <returns>the environment variable data object.</returns>
		public static EnvironmentVariableData RestoreFrom(byte[] data)
		{
			SshMemoryReader reader = new SshMemoryReader(data);
			string variable = reader.ReadString();
			string val = reader.ReadString();
			return new EnvironmentVariableData(variable, val);
		}

		/// <summary>
		/// Initializes a new EnvironmentVariable object.
		/// </summary>
		/// <param name="variable">the name of the variable.</param>
		/// <param name="val">the value of the variable.</param>
		public EnvironmentVariableData(string variable, string val)
		{
			Assert.NotNull(variable);
			Assert.NotNull(val);
			this.variable = variable;
			this.val = val;
		}

		/// <summary>
		/// Gets the request type.
		/// </summary>
		public string Type
		{
			get
			{
				return "env";
			}
		}

		/// <summary>
		/// Gets the variable name.
		/// </summary>
		public string Variable
		{
			get
			{
				return variable;
			}
		}

		/// <summary>
		/// Gets the variable value.
		/// </summary>
		public string Value
		{
			get
			{
				return val;
			}
		}

		/// <summary>
		/// Converts this environment variable to an array of bytes.
		/// </summary>
		/// <returns>this environment variable object as an array of bytes.</returns>
		public byte[] ToArray()
		{
			SshMemoryWriter writer = new SshMemoryWriter();

			try {
				writer.WriteString(variable);
				writer.WriteString(val);
				return writer.ToArray();
			}
			catch(System.IO.IOException) {
				return new byte[0];
			}
		}

		private readonly string variable;
		private readonly string val;
	}
}
