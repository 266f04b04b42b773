using System;


namespace Veltario.Sftp {
    /// <summary>
    /// This excpetion is thrown when a requested file is not found.
    /// </summary>
    public class SftpFileNotFoundException : SftpException {

        private String _filename = null;

        /// <summary>
        /// Constructs a SftpFileNotFoundException.
        /// </summary>
        /// <param name="filename">The file's path.</param>
        public SftpFileNotFoundException(String filename)
            : base("File or directory " + filename + " not found") {
            _filename = filename;
        }

        /// <summary>
        /// Retrieves the file's path.
        /// </summary>
        public String Filename {
            get {
                return (_filename);
            }
        }

    }

}
