using System;
using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Connection.Channels
{
	/// <summary>
	/// Describes the <code>SessionChannelClient</code>'s data for a
	/// <i>xon-xoff</i> (flow control) request that was made, to a 
	/// server, by sending the SSH_MSG_CHANNEL_REQUEST message on an
	/// open session channel.
	/// </summary>
	public class FlowControlData
	{
		/// <summary>
		/// Restores a previously stored flow control data.
		/// </summary>
		/// <param name="data">the flow control data as an array of bytes.</param>
		/// <returns>the flow control data object.</returns>
		public static FlowControlData RestoreFrom(byte[] data)
		{
			SshMemoryReader reader = new SshMemoryReader(data);
			bool clientCanDo = reader.ReadBoolean();
			return new FlowControlData(clientCanDo);
		}

		/// <summary>
		/// Initializes a new FlowControlData object.
		/// </summary>
		/// <param name="clientCanDo">whether or not the client can do flow control.</param>
		public FlowControlData(bool clientCanDo)
		{
			this.clientCanDo = clientCanDo;
		}

		/// <summary>
		/// Gets the request type.
		/// </summary>
		public string Type
		{
			get
			{
				return "xon-xoff";
			}
		}

		/// <summary>
		/// Gets whether or not the client can do flow control.
		/// </summary>
		public bool ClientCanDo
		{
			get
			{
				return clientCanDo;
			}
		}

		/// <summary>
		/// Converts this flow control to an array of bytes.
		/// </summary>
		/// <returns>this flow control data object as an array of bytes.</returns>
		public byte[] ToArray()
		{
			SshMemoryWriter writer = new SshMemoryWriter();

			try {
				writer.WriteBoolean(clientCanDo);
				return writer.ToArray();
			}
			catch(System.IO.IOException) {
				return new byte[0];
			}
		}

		private readonly bool clientCanDo;
	}
}
