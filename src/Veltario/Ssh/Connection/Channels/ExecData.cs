using System;
using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Connection.Channels
{
	/// <summary>
	/// Describes the <code>SessionChannelClient</code>'s data for an
	/// <i>exec</i> (command execution) request that was made, to a 
	/// server, by sending the SSH_MSG_CHANNEL_REQUEST message on an
	/// open session channel.
	/// </summary>
	public class ExecData
	{
		/// <summary>
		/// Restores a previously stored exec data.
		/// </summary>
		/// <param name="data">the exec data as an array of bytes.</param>
		/// <returns>the exec data object.</returns>
		public static ExecData RestoreFrom(byte[] data)
		{
			SshMemoryReader reader = new SshMemoryReader(data);
			string command = reader.ReadString();
			return new ExecData(command);
		}

		/// <summary>
		/// Initializes a new ExecData object.
		/// </summary>
		/// <param name="command">the command that requires execution.</param>
		public ExecData(string command)
		{
			Assert.NotNull(command);
			this.command = command;
		}

		/// <summary>
		/// Gets the request type.
		/// </summary>
		public string Type
		{
			get
			{
				return "exec";
			}
		}

		/// <summary>
		/// Gets the command that is to be executed.
		/// </summary>
		public string Command
		{
			get
			{
				return command;
			}
		}

		/// <summary>
		/// Converts this exec data to an array of bytes.
		/// </summary>
		/// <returns>this exec data object as an array of bytes.</returns>
		public byte[] ToArray()
		{
			SshMemoryWriter writer = new SshMemoryWriter();

			try {
				writer.WriteString(command);
				return writer.ToArray();
			}
			catch (System.IO.IOException) {
				return new byte[0];
			}
		}

		private readonly string command;
	}
}
