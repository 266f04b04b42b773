using System;

using Veltario.Util;


namespace Veltario.Sftp {
	/// <summary>
	/// This class contains the data for the "logged in" event.
	/// 
	/// @see Sftp
	/// @see SftpDisconnectedEvent
	/// </summary>
	public class SftpConnectedEventArgs : EventArgs {

		private readonly String _hostname;

		/// <summary>
		/// Create a new SftpConnected event.
		/// </summary>
		/// <param name="hostname"> The remote hostname.
		/// 
		/// @see Sftp </param>
		public SftpConnectedEventArgs(String hostname) {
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
