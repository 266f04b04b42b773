using System.Runtime.CompilerServices;

using Veltario.Sftp.Packets;

namespace Veltario.Sftp {
    public class SftpExceptionFactory {

        private SftpExceptionFactory() {
        }

        public static SftpException GetException(SshFxpStatus status, string resource) {
            switch (status.Code) {
                case 1:
                    return new SftpException("End of file.");
                case 2:
                    return new SftpFileNotFoundException(resource);
                case 3:
                    return new SftpPermissionsDeniedException(resource);
                case 4:
                    return new SftpException("Operation failure.  Reason unknown.");
                case 5:
                    return new SftpException("Bad message.");
                case 6:
                    return new SftpException("No connection.");
                case 7:
                    return new SftpException("Connection lost.");
                case 8:
                    return new SftpException("Operation failure.  Operation not supported by server.");

                default:
                    return new SftpException("Failure due to unrealized error code " + status.Code);
            }
        }
    }

}
