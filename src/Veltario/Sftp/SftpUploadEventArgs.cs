using System;

using Veltario.Util;


namespace Veltario.Sftp {
	/// <summary>
	/// This class contains the data for the "upload" event.
	/// 
	/// @see SftpDownloadEvent
	/// @see Sftp
	/// </summary>
	public class SftpUploadEventArgs : EventArgs {

		private readonly String _file;
		private readonly long _bytes;
		private readonly long _time;

		/// <summary>
		/// Creates a new SftpUpload event.
		/// </summary>
		/// <param name="file"> The upload's file name.
		/// </param>
		/// <param name="bytes"> The bytes uploaded.
		/// </param>
		/// <param name="time"> The amount of time elapsed in the upload.
		/// 
		/// @see Sftp </param>
		public SftpUploadEventArgs(String file, long bytes, long time) {
            Assert.NotNull(file);

			_file = file;
			_bytes = bytes;
			_time = time;
		}

		/// <summary>
		/// Returns the upload's file name.
		/// </summary>
		public String File {
			get {
				return _file;
			}
		}

		/// <summary>
		/// Returns the uploaded bytes.
		/// </summary>
		public long Bytes {
			get {
				return _bytes;
			}
		}

		/// <summary>
		/// Returns a long value indicating the amount of time elapsed in the
		/// upload in milliseconds.
		/// </summary>
		public long Time {
			get {
				return _time;
			}
		}
	}

}
