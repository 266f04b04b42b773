using System;


namespace Veltario.Sftp {
    /// <summary>
    /// This is the general exception class for SFTP errors.
    /// </summary>
    public class SftpException : System.ApplicationException {

        /// <summary>
        /// Constructs an SftpException.
        /// </summary>
        public SftpException() : base() {
        }

        /// <summary>
        /// Constructs an SftpException with specified message.
        /// </summary>
        /// <param name="message">The message describing the exception.</param>
        public SftpException(String message) : base(message) {
        }

        /// <summary>
        /// Constructs an SftpException with specified cause.
        /// </summary>
        /// <param name="cause">The exception that caused this one.</param>
        public SftpException(Exception cause) : this(cause.Message, cause) {
        }

        /// <summary>
        /// Constructs an SftpException with specified message and cause.
        /// </summary>
        /// <param name="message">The message describing the exception.</param>
        /// <param name="cause">The exception that caused this one.</param>
        public SftpException(String message, Exception cause) : base(message, cause) {
        }

    }

}
