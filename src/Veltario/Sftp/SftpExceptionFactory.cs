/*
 * Maps an SFTP status reply to the exception a caller throws. The status code picks the
 * exception's type and message, and only the not-found and permission-denied cases carry the
 * resource path the caller passes in.
 */
using System.Runtime.CompilerServices;

using Veltario.Sftp.Packets;

namespace Veltario.Sftp {
    public class SftpExceptionFactory {

        /// <summary>
        /// The constructor is private, so the class is used only through its static method.
        /// </summary>
        private SftpExceptionFactory() {
        }

        /// <summary>
        /// resource is read only for SSH_FX_NO_SUCH_FILE and SSH_FX_PERMISSION_DENIED. SSH_FX_EOF
        /// also becomes an exception here, so a caller that treats end of file as a normal result
        /// has to test the code before calling.
        /// </summary>
        public static SftpException GetException(SshFxpStatus status, string resource) {
            switch (status.Code) {
                case SshFxpStatus.SSH_FX_EOF:
                    return new SftpException("End of file.");
                case SshFxpStatus.SSH_FX_NO_SUCH_FILE:
                    return new SftpFileNotFoundException(resource);
                case SshFxpStatus.SSH_FX_PERMISSION_DENIED:
                    return new SftpPermissionsDeniedException(resource);
                case SshFxpStatus.SSH_FX_FAILURE:
                    return new SftpException("Operation failure.  Reason unknown.");
                case SshFxpStatus.SSH_FX_BAD_MESSAGE:
                    return new SftpException("Bad message.");
                case SshFxpStatus.SSH_FX_NO_CONNECTION:
                    return new SftpException("No connection.");
                case SshFxpStatus.SSH_FX_CONNECTION_LOST:
                    return new SftpException("Connection lost.");
                case SshFxpStatus.SSH_FX_OP_UNSUPPORTED:
                    return new SftpException("Operation failure.  Operation not supported by server.");

                // Any code without its own case gets a plain SftpException whose message ends with
                // the number, for example "Failure due to unrealized error code 42".
                default:
                    return new SftpException("Failure due to unrealized error code " + status.Code);
            }
        }
    }

}
