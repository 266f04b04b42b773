using System;

using Veltario.Ssh.Util;

namespace Veltario.Ssh.Connection.Channels {
    public class ShellData {
        /// <summary>
        /// Restores a Shell data package from an array of bytes.
        /// </summary>
        public static ShellData RestoreFrom(byte[] data) {
            return new ShellData();
        }

        /// <summary>
        /// Constrcuts a Shell data package.
        /// </summary>
        public ShellData() {
        }

        /// <summary>
        /// Returns the request type, <code>"shell"</code>.
        /// </summary>
        public String Type {
            get {
                return ("shell");
            }
        }

        /// <summary>
        /// Returns this data package as an array of bytes.
        /// </summary>
        public byte[] ToArray() {
            return (new byte[0]);
        }
    }
}
