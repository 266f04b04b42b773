using System;


namespace Veltario.Sftp {
    /// <summary>
    /// This exception is thrown when permission to perform the requested operation
    /// is denied.
    /// </summary>
    public class SftpPermissionsDeniedException : SftpException {

        private String _resource = null;

        /// <summary>
        /// Constructs a PermissionsDeniedException.
        /// </summary>
        /// <param name="resource">The file or directory that is denied.</param>
        public SftpPermissionsDeniedException(String resource)
            : base("Unable to create or access resource " + resource) {
            _resource = resource;
        }

        /// <summary>
        /// Retrieves the file or directory that is denied.
        /// </summary>
        public String Resource {
            get {
                return (_resource);
            }
        }

    }

}
