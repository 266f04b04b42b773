using System;
using System.Collections;

using Veltario.Util;


namespace Veltario.Sftp {

	/// <summary>
	/// This class contains the data for a directory listing event.
	/// 
	/// @see Sftp
	/// </summary>
	public class SftpListingEventArgs : EventArgs {
		
		private readonly IList _files;

		/// <summary>
		/// Create a new SftpListing event.
		/// </summary>
		/// <param name="files"> A list of SftpFileAttributes objects.
		/// 
		/// @see Sftp </param>
		public SftpListingEventArgs(IList files) {
            Assert.NotNull(files);

			_files = files;
		}

		/// <summary>
		/// Returns an enumeration of listed files.
		/// </summary>
		public IEnumerator Files {
			get {
				return _files.GetEnumerator();
			}
		}

	}

}
