using System;
using System.IO;

using Veltario.Util;

namespace Veltario.Sftp {
    public abstract class Transport : IDisposable {

        /// <summary>
        /// The remote hostname.
        /// </summary>
        protected String hostname = String.Empty;

        /// <summary>
        /// The destination port.
        /// </summary>
        protected int port = 0;

        /// <summary>
        /// The timeout period.
        /// </summary>
        protected int timeout = 0;

        /// <summary>
        /// The username.
        /// </summary>
        protected String username = String.Empty;

        /// <summary>
        /// The password.
        /// </summary>
        protected String password = String.Empty;

        /// <summary>
        /// Whether this transport has been started.
        /// </summary>
        protected bool started = false;

        /// <summary>
        /// Whether to print debug messages.
        /// </summary>
        protected bool debug = false;

        /// <summary>
        /// Starts this transport's resources.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Stops this transport.
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Returns this transport's output stream.
        /// </summary>
        public abstract System.IO.Stream GetStream();

        #region Properties

        public String Hostname {
            get { return hostname; }
            set {
                Assert.NotNull(value);
                hostname = value;
            }
        }

        public int Port {
            get { return port; }
            set {
                Assert.InRangeExclusive(value, 0, 65536, "bad port value: " + value);
                port = value;
            }
        }

        public int Timeout {
            get { return timeout; }
            set {
                Assert.GreaterOrEqual(value, 0, "bad timeout value: " + value);
                timeout = value;
            }
        }

        public String Username {
            get { return username; }
            set {
                Assert.NotNull(value);
                username = value;
            }
        }

        public String Password {
            get { return password; }
            set {
                Assert.NotNull(value);
                password = value;
            }
        }

        public bool IsStarted {
            get {
                return started;
            }
        }

        public bool Debug {
            get { return debug; }
            set { this.debug = value; }
        }

        #endregion

        #region IDisposable Members

        ~Transport() {
            this.Dispose();
        }

        public void Dispose() {
            this.Stop();
            GC.SuppressFinalize(this);
        }

        #endregion
    }

}
