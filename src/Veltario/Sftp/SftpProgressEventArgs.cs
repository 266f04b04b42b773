using System;

using Veltario.Util;


namespace Veltario.Sftp {
	/// <summary>
	/// This class contains the data for the "progress" event.
	/// 
	/// @see Sftp
	/// </summary>
	public class SftpProgressEventArgs : EventArgs {

		/// <summary>
		/// A constant indicating an upload is in progress.
		/// </summary>
		public const int UPLOAD = 1;

		/// <summary>
		/// A constant indicating a download is in progress.
		/// </summary>
		public const int DOWNLOAD = 2;

		private readonly String _file;
		private readonly long _bytes;
		private readonly long _totalBytes;
		private readonly int _mode;

		/// <summary>
		/// Create a new SftpProgress event.
		/// </summary>
		/// <param name="file"> The remote file's name.
		/// </param>
		/// <param name="bytes"> The bytes transferred.
		/// </param>
		/// <param name="mode"> Whether a download or upload is in progress.
		/// 
		/// @see Sftp </param>
		public SftpProgressEventArgs(String file, long bytes, long totalBytes, int mode) {
            Assert.NotNull(file);

			_file = file;
			_bytes = bytes;
			_totalBytes = totalBytes;
			_mode = mode;
		}

		/// <summary>
		/// Returns the remote file's name.
		/// </summary>
		public String File {
			get {
				return (_file);
			}
		}

		/// <summary>
		/// Returns the transferred bytes.
		/// </summary>
		public long Bytes {
			get {
				return (_bytes);
			}
		}

		/// <summary>
		/// Returns the total bytes transferred in an upload or download.
		/// </summary>
		public long TotalBytes {
			get {
				return (_totalBytes);
			}
		}

		/// <summary>
		/// Returns whether a download or upload is in progress.
		/// </summary>
		public int Mode {
			get {
				return (_mode);
			}
		}

	}

}
