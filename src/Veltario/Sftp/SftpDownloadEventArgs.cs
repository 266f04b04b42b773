using System;

using Veltario.Util;


namespace Veltario.Sftp {
	/// <summary>
	/// This class contains the data for the "download" event.
	/// 
	/// @see SftpUploadEvent
	/// @see Sftp
	/// </summary>
	public class SftpDownloadEventArgs : EventArgs {
		
		private readonly String _file;
		private readonly long _bytes;
		private readonly long _time;

		/// <summary>
		/// Creates a new SftpDownload event.
		/// </summary>
		/// <param name="file"> The download's file name.
		/// </param>
		/// <param name="bytes"> The bytes downloaded.
		/// </param>
		/// <param name="time"> The amount of time elapsed since the start of the download in milliseconds. </param>
		public SftpDownloadEventArgs(String file, long bytes, long time) {
            Assert.NotNull(file);

			_file = file;
			_bytes = bytes;
			_time = time;
		}

		/// <summary>
		/// Returns the download's file name.
		/// </summary>
		public String File {
			get {
				return _file;
			}
		}

		/// <summary>
		/// Returns the downloaded bytes.
		/// </summary>
		public long Bytes {
			get {
				return _bytes;
			}
		}

		/// <summary>
		/// Returns the amount of time elapsed since the start of the download in milliseconds.
		/// </summary>
		public long Time {
			get {
				return _time;
			}
		}

	}

}
