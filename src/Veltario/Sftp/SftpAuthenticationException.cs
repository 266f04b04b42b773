using System;


namespace Veltario.Sftp {
    /// <summary>
    /// This exception is thrown when the Sftp client cannot authenticate to the
    /// server.
    /// </summary>
    public class SftpAuthenticationException : SftpException {

        private String _hostname = null;
        private String _username = null;

        /// <summary>
        /// Constructs a SftpAuthenticationException.
        /// </summary>
        /// <param name="hostname">The remote host's name.</param>
        /// <param name="username">The username used during authentication.</param>
        public SftpAuthenticationException(String hostname, String username) :
            base("Failed to authentication to host " + hostname + " with user " + username) {
            _hostname = hostname;
            _username = username;
        }

        /// <summary>
        /// Retrieves the remote host's name.
        /// </summary>
        public String Hostname {
            get {
                return (_hostname);
            }
        }

        /// <summary>
        /// Retrieves the username used during authentication.
        /// </summary>
        public String Username {
            get {
                return (_username);
            }
        }

    }

}
