using System;

using Veltario.Util;


namespace Veltario.Sftp {
	/// <summary>
	/// This class contains the data for the "logged out" event.
	/// 
	/// @see Sftp
	/// @see SftpConnectedEvent
	/// </summary>
	public class SftpDisconnectedEventArgs : EventArgs {
		
		private readonly String _hostname;

		/// <summary>
		/// Create a new SftpDisconnected event.
		/// </summary>
		/// <param name="hostname"> The remote hostname.
		/// 
		/// @see Sftp </param>
		public SftpDisconnectedEventArgs(String hostname) {
            Assert.NotNull(hostname);

			_hostname = hostname;
		}

		/// <summary>
		/// Returns the remote hostname.
		/// </summary>
		public String Hostname {
			get {
				return _hostname;
			}
		}

	}

}
