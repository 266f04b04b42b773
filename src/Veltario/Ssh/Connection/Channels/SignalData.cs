using System;
using System.IO;

using Veltario.Ssh.Util;
using Veltario.Util;


namespace Veltario.Ssh.Connection.Channels
{
    public class SignalData {
        private readonly String _name;

        /// <summary>
        /// Restores a Signal data package from an array of bytes.
        /// </summary>
        public static SignalData RestoreFrom(byte[] data) {
            SshMemoryReader reader = new SshMemoryReader(data);

            String name = reader.ReadString();
            return new SignalData(name);
        }

        /// <summary>
        /// Constrcuts a Signal data package.
        /// </summary>
        /// <param name="name"> The name of the signal.  You may wish to use one of the constants
        /// given in <code>Signal</code>.
        /// 
        /// @see Signal </param>
        public SignalData(String name) {
            Assert.NotNull(name);

            _name = name;
        }

        /// <summary>
        /// Returns the request type, <code>"signal"</code>.
        /// </summary>
        public String Type {
            get {
                return ("signal");
            }
        }

        /// <summary>
        /// The signal.  You may wish to use one of the constants given in the
        /// <code>Signal</code> class.
        /// 
        /// @see Signal
        /// </summary>
        public String Name {
            get {
                return (_name);
            }
        }

        /// <summary>
        /// Returns this data package as an array of bytes.
        /// </summary>
        public byte[] ToArray() {
            SshMemoryWriter writer = new SshMemoryWriter();
            try {
                writer.WriteString(_name);

                return writer.ToArray();
            }
            catch (IOException) {
                return new byte[0];
            }
        }

    }

}
