/*
 * Wraps one SSH connection and its interactive session as a designer component. Connect builds a
 * ConnectionClient from the parameters and configuration, opens a session, asks for a
 * pseudo-terminal (a refusal is ignored) and a shell, and raises SshConnectedEvent. When
 * InitReader is true, it then starts a background thread that decodes the session output as UTF-8
 * and raises SshDataEvent. Public operations take the lock on the instance and check that the
 * connection is open. Disconnect, Dispose and the reader's end of stream all reach Close, which
 * drops the connection and the remote forwards and raises SshDisconnectedEvent. The constructor
 * checks a license before the object can be used.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections;
using System.Threading;

using Veltario.Ssh.Authentication;
using Veltario.Ssh.Connection;
using Veltario.Ssh.Connection.Channels;
using Veltario.Ssh.Util;

using Veltario.Util;

using Infralution.Licensing;

namespace Veltario.Ssh {
    /// <summary>
    /// LicenseManager.IsValid in the constructor asks this provider whether a license for this type
    /// is valid.
    /// </summary>
    [LicenseProvider(typeof(EncryptedLicenseProvider))]
    public class Ssh: global::System.ComponentModel.Component {
        #region Constants

        #region Application constants

        /// <summary>
        /// Handed to EncryptedLicenseProvider.SetParameters before the constructor validates the
        /// license. It is passed on unchanged and not read here.
        /// </summary>
        private const String RSA_KEY = @"<LicenseParameters><RSAKeyValue><Modulus>tL+EGhQfiIIoNiAnzOZrXvUoCDGMCyCTrUCMFqhP7/dTmARl56gM5jE3nvInEZB4t13bNKS0MtErUETh+SFGdG6Q+X2dz8lGdu57yaxuDGWOONoU0z619FHEuABVD3NXy0DsJImHygkZ3yFpj22f13bFt06IiLXRn8hWjGiKjk0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue><DesignSignature>FxBunQ++btc48ic07zMDOyIWLYu8vTuEuPeydxSGhdhbbQmBIRo2LsnbnV0YS26mWzSmIA5bfxfSm1eecOfFTCSn5KMtr+qRmlm9Nr/V+IJq/76VtDcNzzK4/taU7qHob2BF4rTFFw3lPsYnaHKUWxsZUqA34kRC15FmmFyzGW0=</DesignSignature><RuntimeSignature>osl368JjvtUEFpR9xCkg3p32Dwyj4cL5BjdlhjQC54Mv9CHTfn4WHgxqOyDkq8sTUzgQQQWDttfaPvRSNvES736EYc084RQOWQlUJveb1PigeSSs+UnRX+lMNxAjT3rApYBdF1mU1GINo+XrKkrrJbowfuMopKEa/G4lafddybk=</RuntimeSignature></LicenseParameters>";
        /// <summary>
        /// Shown by the license dialog that the constructor opens when no valid license is found.
        /// </summary>
        private const String PURCHASE_LINK = @"http://www.vendor.example/sshfactorydotnet/purchase.html";
        /// <summary>
        /// Used in the license dialog and in the evaluation-expired message.
        /// </summary>
        private const String PRODUCT_NAME = @"SSH Factory for .NET";

        #endregion

        #region Message constants

        /// <summary>
        /// Message numbers of the SSH transport, authentication and connection protocols, exposed
        /// as public constants.
        /// </summary>
        public const int MSG_DISCONNECT = 1;
        public const int MSG_IGNORE = 2;
        public const int MSG_UNIMPLEMENTED = 3;
        public const int MSG_DEBUG = 4;
        public const int MSG_SERVICE_REQUEST = 5;
        public const int MSG_SERVICE_ACCEPT = 6;

        public const int MSG_KEXINIT = 20;
        public const int MSG_NEWKEYS = 21;

        public const int MSG_KEXDH_INIT = 30;
        public const int MSG_KEXDH_REPLY = 31;

        public const int MSG_USERAUTH_REQUEST = 50;
        public const int MSG_USERAUTH_FAILURE = 51;
        public const int MSG_USERAUTH_SUCCESS = 52;
        public const int MSG_USERAUTH_BANNER = 53;

        public const int MSG_USERAUTH_PK_OK = 60;

        public const int MSG_GLOBAL_REQUEST = 80;
        public const int MSG_REQUEST_SUCCESS = 81;
        public const int MSG_REQUEST_FAILURE = 82;

        public const int MSG_CHANNEL_OPEN = 90;
        public const int MSG_CHANNEL_OPEN_CONFIRMATION = 91;
        public const int MSG_CHANNEL_OPEN_FAILURE = 92;
        public const int MSG_CHANNEL_WINDOW_ADJUST = 93;
        public const int MSG_CHANNEL_DATA = 94;
        public const int MSG_CHANNEL_EXTENDED_DATA = 95;
        public const int MSG_CHANNEL_EOF = 96;
        public const int MSG_CHANNEL_CLOSE = 97;
        public const int MSG_CHANNEL_REQUEST = 98;
        public const int MSG_CHANNEL_SUCCESS = 99;
        public const int MSG_CHANNEL_FAILURE = 100;

        #endregion

        #region Disconnect constants

        /// <summary>
        /// Reason codes that an SSH disconnect message can carry.
        /// </summary>
        public const int DISCONNECT_HOST_NOT_ALLOWED_TO_CONNECT = 1;
        public const int DISCONNECT_PROTOCOL_ERROR = 2;
        public const int DISCONNECT_KEY_EXCHANGE_FAILED = 3;
        public const int DISCONNECT_RESERVED = 4;
        public const int DISCONNECT_MAC_ERROR = 5;
        public const int DISCONNECT_COMPRESSION_ERROR = 6;
        public const int DISCONNECT_SERVICE_NOT_AVAILABLE = 7;
        public const int DISCONNECT_PROTOCOL_VERSION_NOT_SUPPORTED = 8;
        public const int DISCONNECT_HOST_KEY_NOT_VERIFIABLE = 9;
        public const int DISCONNECT_CONNECTION_LOST = 10;
        public const int DISCONNECT_BY_APPLICATION = 11;
        public const int DISCONNECT_TOO_MANY_CONNECTIONS = 12;
        public const int DISCONNECT_AUTH_CANCELLED_BY_USER = 13;
        public const int DISCONNECT_NO_MORE_AUTH_METHODS_AVAILABLE = 14;
        public const int DISCONNECT_ILLEGAL_USER_NAME = 15;

        #endregion

        #region Algorithm constants

        /// <summary>
        /// Names of services, authentication methods, channel types, requests and algorithms,
        /// spelled as they appear in SSH messages.
        /// </summary>
        public const String SERVICE_USERAUTH = "ssh-userauth";
        public const String SERVICE_CONNECTION = "ssh-connection";

        public const String AUTH_METHOD_KBI = "keyboard-interactive";
        public const String AUTH_METHOD_PUBLICKEY = "publickey";
        public const String AUTH_METHOD_PASSWORD = "password";
        public const String AUTH_METHOD_HOSTBASE = "hostbased";
        public const String AUTH_METHOD_NONE = "none";

        public const String CHANNEL_TYPE_SESSION = "session";
        public const String CHANNEL_TYPE_X11 = "x11";
        public const String CHANNEL_TYPE_FORWARDED_TCPIP = "forwarded-tcpip";
        public const String CHANNEL_TYPE_DIRECT_TCPIP = "direct-tcpip";

        public const String PROTOCOL_REQUEST_TCPIP_FORWARD = "tcpip-forward";
        public const String PROTOCOL_REQUEST_TCPIP_FORWARD_CANCEL = "cancel-tcpip-forward";

        public const String CHANNEL_REQUEST_PTY_REQ = "pty-req";
        public const String CHANNEL_REQUEST_X11_REQ = "x11-req";
        public const String CHANNEL_REQUEST_ENV = "env";
        public const String CHANNEL_REQUEST_SHELL = "shell";
        public const String CHANNEL_REQUEST_EXEC = "exec";
        public const String CHANNEL_REQUEST_SUBSYSTEM = "subsystem";
        public const String CHANNEL_REQUEST_WINDOW_CHANGE = "window-change";
        public const String CHANNEL_REQUEST_XON_XOFF = "xon-xoff";
        public const String CHANNEL_REQUEST_SIGNAL = "signal";
        public const String CHANNEL_REQUEST_EXIT_STATUS = "exit-status";
        public const String CHANNEL_REQUEST_EXIT_SIGNAL = "exit-signal";

        public const String KEY_EXCHANGE_DIFFIE_HELLMAN = "diffie-hellman-group1-sha1";

        public const String ENCRYPTION_ALG_3DES_CBC = "3des-cbc";
        public const String ENCRYPTION_ALG_BLOWFISH_CBC = "blowfish-cbc";
        public const String ENCRYPTION_ALG_TWOFISH256_CBC = "twofish256-cbc";
        public const String ENCRYPTION_ALG_TWOFISH_CBC = "twofish-cbc";
        public const String ENCRYPTION_ALG_TWOFISH192_CBC = "twofish192-cbc";
        public const String ENCRYPTION_ALG_TWOFISH128_CBC = "twofish128-cbc";
        public const String ENCRYPTION_ALG_AES256_CBC = "aes256-cbc";
        public const String ENCRYPTION_ALG_AES192_CBC = "aes192-cbc";
        public const String ENCRYPTION_ALG_AES128_CBC = "aes128-cbc";
        public const String ENCRYPTION_ALG_SERPENT256_CBC = "serpent256-cbc";
        public const String ENCRYPTION_ALG_SERPENT192_CBC = "serpent192-cbc";
        public const String ENCRYPTION_ALG_SERPENT128_CBC = "serpent128-cbc";
        public const String ENCRYPTION_ALG_ARCFOUR = "arcfour";
        public const String ENCRYPTION_ALG_IDEA_CBC = "idea-cbc";
        public const String ENCRYPTION_ALG_CAST128_CBC = "cast128-cbc";
        public const String ENCRYPTION_ALG_NONE = "none";
        public const String ENCRYPTION_ALG_DES_CBC = "des-cbc";

        public const String MAC_ALG_HMAC_SHA1 = "hmac-sha1";
        public const String MAC_ALG_HMAC_SHA1_96 = "hmac-sha1-96";
        public const String MAC_ALG_HMAC_MD5 = "hmac-md5";
        public const String MAC_ALG_HMAC_MD5_96 = "hmac-md5-96";
        public const String MAC_ALG_NONE = "none";

        public const String PUB_KEY_ALG_SSH_DSS = "ssh-dss";
        public const String PUB_KEY_ALG_SSH_RSA = "ssh-rsa";
        public const String PUB_KEY_ALG_X509V3_SIGN_RSA = "x509v3-sign-rsa";
        public const String PUB_KEY_ALG_X509V3_SIGN_DSS = "x509v3-sign-dss";
        public const String PUB_KEY_ALG_SPKI_SIGN_RSA = "spki-sign-rsa";
        public const String PUB_KEY_ALG_SPKI_SIGN_DSS = "spki-sign-dss";
        public const String PUB_KEY_ALG_PGP_SIGN_RSA = "pgp-sign-rsa";
        public const String PUB_KEY_ALG_PGP_SIGN_DSS = "pgp-sign-dss";

        public const String COMPRESSION_ALG_NONE = "none";
        public const String COMPRESSION_ALG_ZLIB = "zlib";

        #endregion

        /// <summary>
        /// Terminal settings that Connect requests. The pixel sizes are also sent by every
        /// RequestPty call, because that method takes only character sizes.
        /// </summary>
        private const String DEFAULT_TERMINAL_TYPE = "dumb";
        private const int DEFAULT_TERMINAL_WIDTH = 80;
        private const int DEFAULT_TERMINAL_HEIGHT = 24;
        private const int DEFAULT_TERMINAL_WIDTH_PIXELS = 640;
        private const int DEFAULT_TERMINAL_HEIGHT_PIXELS = 480;

        #endregion

        #region Event Delegates

        public delegate void SshConnectedEventHandler(Object source, SshConnectedEventArgs args);

        public delegate void SshDataEventHandler(Object source, SshDataEventArgs args);

        public delegate void SshDisconnectedEventHandler(Object source, SshDisconnectedEventArgs args);

        #endregion

        #region Event handlers

        /// <summary>
        /// The constructor attaches a private handler to each of these events. The field is
        /// therefore not null when Connect, Close or the reader raise it without a null check.
        /// </summary>
        public event SshConnectedEventHandler SshConnectedEvent;

        public event SshDisconnectedEventHandler SshDisconnectedEvent;

        public event SshDataEventHandler SshDataEvent;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with empty host, user and password. The Parameters property can replace them
        /// before Connect.
        /// </summary>
        public Ssh() : this(new SshParameters("", "", "")) {
        }

        #endregion

        private System.ComponentModel.Container components = null;

        private SshParameters _params = null;
        private SshConfiguration _config = null;

        /// <summary>
        /// Holds each RemotePort that ForwardRemotePort returned, so Close can dispose all of them
        /// when the connection ends.
        /// </summary>
        private readonly IList _forwards = new ArrayList();

        /// <summary>
        /// A null _conn means not connected. Connected also counts a closed ConnectionClient as not
        /// connected.
        /// </summary>
        private Veltario.Ssh.Connection.ConnectionClient _conn = null;
        private Veltario.Ssh.Connection.Channels.SessionClient _session = null;

        /// <summary>
        /// The terminal sizes keep their defaults: no member assigns them, and only the terminal
        /// type can be set.
        /// </summary>
        private String _terminal = DEFAULT_TERMINAL_TYPE;
        private int _width = DEFAULT_TERMINAL_WIDTH;
        private int _height = DEFAULT_TERMINAL_HEIGHT;
        private int _width_pixels = DEFAULT_TERMINAL_WIDTH_PIXELS;
        private int _height_pixels = DEFAULT_TERMINAL_HEIGHT_PIXELS;

        /// <summary>
        /// When false, StartReader starts no thread, so the caller reads the output through
        /// GetStream.
        /// </summary>
        private bool _read = true;

        /// <summary>
        /// The handlers are attached before the license check or any connection, so every later
        /// event has a target.
        /// </summary>
        public Ssh(SshParameters parameters, SshConfiguration config) {
            Assert.NotNull(parameters);
            Assert.NotNull(config);

            _params = parameters;
            _config = config;

            SshConnectedEvent += new SshConnectedEventHandler(this.OnSshConnectedEvent);
            SshDisconnectedEvent += new SshDisconnectedEventHandler(this.OnSshDisconnectedEvent);
            SshDataEvent += new SshDataEventHandler(this.OnSshDataEvent);

            InitializeComponent();

            EncryptedLicenseProvider.SetParameters(RSA_KEY);

            License license = null;
            // If no valid license is found, an interactive process shows a dialog that can supply
            // one. With no license the constructor throws once the monitor reports more than 30
            // days in use or reports itself invalid. For example, a count of 31 throws, while 30
            // lets the object work in evaluation.
            if (!LicenseManager.IsValid(typeof(Ssh), this, out license)) {
                EvaluationMonitor monitor = new EvaluationMonitor(@"C85A63EE-E286-406d-ABCD-C8F221AFE2CE");

                if (Environment.UserInteractive) {
                    LicenseInstallForm form = new LicenseInstallForm();

                    license = form.ShowDialog(PRODUCT_NAME, PURCHASE_LINK, typeof(Ssh));
                }

                if (license == null) {
                    if (monitor.DaysInUse > 30 || monitor.Invalid) {
                        throw new LicenseException(typeof(Ssh), this, string.Format("Your 30 day {0} evaluation license has expired.", PRODUCT_NAME));
                    }
                }
            }
        }

        public Ssh(SshParameters parameters) : this(parameters, new SshConfiguration()) {
        }

        #region Dispose methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Connections and the container are released only on an explicit Dispose, not from the
            // finalizer. Disconnect takes the lock and calls other managed objects.
            if (disposing) {
                Disconnect();

                if (components != null) {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        #region Properties

        /// <summary>
        /// StartReader reads this value on every call, so a change affects the next Connect or
        /// RequestExec, not a reader that is already running.
        /// </summary>
        public bool InitReader {
            get {
                return _read;
            }
            set {
                _read = value;
            }
        }

        public String Hostname {
            get {
                return _params.Hostname;
            }
        }

        public int Port {
            get {
                return _params.Port;
            }
        }

        /// <summary>
        /// Writes through to the same parameters object that Parameters returns.
        /// </summary>
        public int Timeout {
            get {
                return _params.Timeout;
            }

            set {
                _params.Timeout = value;
            }
        }

        /// <summary>
        /// Hostname and Port read from this object. Replacing it changes what later events report,
        /// while an open connection keeps the values it was created with.
        /// </summary>
        public SshParameters Parameters {
            get {
                return _params;
            }

            set {
                _params = value;
            }
        }

        public String TerminalType {
            get {
                return _terminal;
            }

            set {
                Assert.NotNull(value);

                _terminal = value;
            }
        }

        /// <summary>
        /// The lock is re-entrant for the thread that holds it, so methods that already hold it,
        /// such as Connect and AssertConnected, can call this.
        /// </summary>
        public bool Connected {
            get {
                lock (this) {
                    return (_conn != null) && !_conn.IsClosed;
                }
            }
        }

        public System.IO.TextWriter DebugStream {
            get {
                return _config.LoggerStream;
            }

            set {
                _config.LoggerStream = value;
            }
        }

        public bool Debug {
            get {
                // Reads true only at level FINE. Any other level set through the configuration,
                // not just OFF, reads as false.
                return _config.LoggerLevel == Veltario.Util.Logger.Level.FINE;
            }

            set {
                _config.LoggerLevel = value ? Veltario.Util.Logger.Level.FINE : Veltario.Util.Logger.Level.OFF;
            }
        }

        #endregion

        #region Ssh Events

#pragma warning disable IDE0060 // Remove unused parameter
        private void OnSshConnectedEvent(Object source, SshConnectedEventArgs args) {
        }
#pragma warning restore IDE0060 // Remove unused parameter

#pragma warning disable IDE0060 // Remove unused parameter
        private void OnSshDisconnectedEvent(Object source, SshDisconnectedEventArgs args) {
        }
#pragma warning restore IDE0060 // Remove unused parameter

#pragma warning disable IDE0060 // Remove unused parameter
        private void OnSshDataEvent(Object source, SshDataEventArgs args) {
        }
#pragma warning restore IDE0060 // Remove unused parameter

        #endregion

        /// <summary>
        /// Returns at once if already connected. Otherwise the connection, session, terminal,
        /// shell, connected event and reader are set up in that order under the lock.
        /// </summary>
        public void Connect() {
            lock (this) {
                if (Connected) {
                    return;
                }

                try {
                    _conn = Veltario.Ssh.Connection.ConnectionClient.Create(_params.ConnectionParameters, _params.User, _config.ConnectionConfig);

                    _session = _conn.OpenSession();

                    // RequestPty wraps every failure in SshException, so any failure of the
                    // terminal request is dropped here and the shell starts without a terminal.
                    try {
                        RequestPty(_terminal, _width, _height);
                    } catch (SshException) {
                    }

                    RequestShell();

                    // Raised inside the lock and before the reader starts. Handlers run on the
                    // thread that called Connect and receive no SshDataEvent yet.
                    SshConnectedEvent(this, new SshConnectedEventArgs(Hostname, Port));

                    StartReader();
                } catch (Veltario.Ssh.Authentication.RequestFailureException) {
                    throw new SshAuthenticationException(Hostname, _params.Username);
                } catch (Exception e) {
                    // a connection made before the failure is closed, so Connected is false
                    if (_conn != null) {
                        _conn.Dispose();
                        _conn = null;
                    }

                    // Every other failure is wrapped with the original as the inner exception. An
                    // SshException from RequestShell is therefore wrapped a second time.
                    throw new SshException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Does nothing when not connected. The one-second sleep happens while the lock is held, so
        /// other callers of this instance wait that long.
        /// </summary>
        public void Disconnect() {
            lock (this) {
                if (!Connected) {
                    return;
                }

                Thread.Sleep(1000);

                // The session is disposed before Close disposes the connection. When the reader
                // then reaches end of stream, it finds _conn already null and does not call Close
                // a second time.
                _session.Dispose();

                Close();
            }
        }

        /// <summary>
        /// Callers hold the lock and have a non-null _conn. _session is left as it was, and the
        /// forward list is emptied so a later Connect starts with none.
        /// </summary>
        private void Close() {
            _conn.Dispose();
            _conn = null;

            foreach (RemotePort forward in _forwards) {
                forward.Dispose();
            }
            _forwards.Clear();

            // Raised while the lock is held, on whichever thread called Close: the caller of
            // Disconnect or the reader thread.
            SshDisconnectedEvent(this, new SshDisconnectedEventArgs(Hostname, Port));
        }

        private void StartReader() {
            if (_read) {
                // The reader keeps to this session and connection, which RequestExec may replace.
                Veltario.Ssh.Connection.Channels.SessionClient session = _session;
                Veltario.Ssh.Connection.ConnectionClient conn = _conn;
                // Each call starts a new thread. Being a background thread, it does not keep the
                // process alive.
                Thread read = new Thread(delegate() { run(session, conn); });
                read.Name = "SSH session reader";
                read.IsBackground = true;
                read.Start();
            }
        }

        /// <summary>
        /// Returns the current session's stream. After RequestExec, that is the stream of the
        /// command's session.
        /// </summary>
        public global::System.IO.Stream GetStream() {
            AssertConnected();
            return _session.GetStream();
        }

        public void RequestPty(String type, int charWidth, int charHeight) {
            Assert.NotNull(type);
            // The arguments are checked before the lock and the connection check, so bad sizes
            // fail the same way whether or not a connection is open.
            Assert.Greater(charWidth, 0, "bad terminal width: " + charWidth);
            Assert.Greater(charHeight, 0, "bad terminal height: " + charHeight);

            lock (this) {
                AssertConnected();

                try {
                    // The pixel sizes always come from the defaults, and the terminal modes are
                    // empty. The requested type and sizes are not stored in the fields.
                    _session.RequestPty(type, charWidth, charHeight, _width_pixels, _height_pixels, new byte[0], false);
                } catch (Exception e) {
                    throw new SshException(e.Message, e);
                }
            }
        }

        public void RequestShell() {
            lock (this) {
                AssertConnected();

                try {
                    _session.StartShell(false);
                } catch (Exception e) {
                    throw new SshException(e.Message, e);
                }
            }
        }

        public void RequestExec(String command) {
            Assert.NotNull(command);

            lock (this) {
                AssertConnected();

                try {
                    // A session runs one shell or command, and Connect started a shell: the
                    // command gets a session of its own, which the reader and GetStream follow.
                    _session.Dispose();
                    _session = _conn.OpenSession();
                    _session.Exec(command, false);
                    // As in Connect, StartReader only starts a thread when InitReader is true. The
                    // shell's reader sees its session end and, since that session is no longer
                    // _session, leaves the connection open.
                    StartReader();
                } catch (Exception e) {
                    throw new SshException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Callers call this while holding the lock, so the state it checks cannot change before
        /// they use _conn or _session.
        /// </summary>
        private void AssertConnected() {
            if (!Connected) {
                throw new SshException("client is closed");
            }
        }

        public RemotePort ForwardRemotePort(String address, int port) {
            Assert.NotNull(address);

            lock (this) {
                AssertConnected();

                try {
                    // The port number is passed on without a range check here. Tracking the
                    // forward lets Close dispose it.
                    RemotePort forward = _conn.ForwardRemotePort(address, port);
                    _forwards.Add(forward);
                    return forward;
                } catch (Exception e) {
                    throw new SshException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Runs on the reader thread. Feeding one byte at a time to a Decoder keeps a partial UTF-8
        /// sequence until it completes. For example, the bytes C3 A9 give 0 characters after C3 and
        /// "é" after A9. A 4-byte sequence gives a surrogate pair, which is why chars holds 2.
        /// </summary>
        private void run(Veltario.Ssh.Connection.Channels.SessionClient session, Veltario.Ssh.Connection.ConnectionClient conn) {
            try {
                global::System.IO.Stream stream = session.GetStream();

                // The text is UTF-8, as in the SSH strings: a character's bytes are kept until it is whole.
                global::System.Text.Decoder decoder = global::System.Text.Encoding.UTF8.GetDecoder();
                char[] chars = new char[2];
                byte[] bytes = new byte[1];

                int readByte;
                // ReadByte returns -1 at the end of the stream, which ends the loop.
                for (readByte = stream.ReadByte(); readByte != -1; readByte = stream.ReadByte()) {
                    bytes[0] = (byte)readByte;
                    int count = decoder.GetChars(bytes, 0, 1, chars, 0);

                    if (count > 0) {
                        // Raised outside the lock on the reader thread. Each event holds one or
                        // two characters, and an exception from a handler ends reading.
                        SshDataEvent(this, new SshDataEventArgs(new String(chars, 0, count)));
                    }
                }
            } catch (Exception) {
                //Swallow any exceptions.
            }

            // The server ended the session or the connection (Disconnect clears _conn, and
            // RequestExec replaces _session, before they end a reader's session).
            lock (this) {
                // For example, after RequestExec the shell's reader holds the old session, so the
                // test fails and the connection stays open for the command.
                if (conn == _conn && session == _session) {
                    Close();
                }
            }
        }
    }


    /// <summary>
    /// Derives directly from Exception, so it is not related to SftpException.
    /// </summary>
    public class SshException: Exception {
        public SshException(String msg) : base(msg) {
        }

        public SshException(String msg, Exception cause) : base(msg, cause) {
        }
    }

    /// <summary>
    /// Thrown by Connect when authentication is refused. It carries the host and user that were
    /// tried.
    /// </summary>
    public class SshAuthenticationException: SshException {
        private String _hostname = null;
        private String _username = null;

        public SshAuthenticationException(String hostname, String username) :
            base("Failed to authentication to host " + hostname + " with user " + username) {
            _hostname = hostname;
            _username = username;
        }

        public String Hostname {
            get {
                return (_hostname);
            }
        }

        public String Username {
            get {
                return (_username);
            }
        }

    }


    public class SshConfiguration: Veltario.Util.Configuration {
        /// <summary>
        /// Logger settings made on this configuration are copied into this object, so connection
        /// logging follows them.
        /// </summary>
        private volatile Veltario.Ssh.Connection.ConnectionConfiguration _connconfig = new Veltario.Ssh.Connection.ConnectionConfiguration();

        public SshConfiguration() {
        }

        public override global::Veltario.Util.Logger.Level LoggerLevel {
            get {
                return base.LoggerLevel;
            }

            set {
                base.LoggerLevel = value;
                _connconfig.LoggerLevel = value;
            }
        }

        public override System.IO.TextWriter LoggerStream {
            get {
                return base.LoggerStream;
            }

            set {
                base.LoggerStream = value;
                _connconfig.LoggerStream = value;
            }
        }

        public Veltario.Ssh.Connection.ConnectionConfiguration ConnectionConfig {
            get {
                return _connconfig;
            }

            // A replacement does not receive this configuration's current logger settings. Only
            // later changes to LoggerLevel or LoggerStream are copied into it.
            set {
                Assert.NotNull(value);
                _connconfig = value;
            }
        }

    }


    public class SshConnectedEventArgs: EventArgs {
        private readonly String _hostname;
        private readonly int _port;

        public SshConnectedEventArgs(String hostname, int port) {
            Assert.NotNull(hostname);

            _hostname = hostname;
            _port = port;
        }

        public String Hostname {
            get {
                return _hostname;
            }
        }

        public int Port {
            get {
                return _port;
            }
        }
    }


    public class SshDataEventArgs: EventArgs {
        private readonly String _data;

        /// <summary>
        /// Data is not null. From the reader, it is the text decoded from one byte of output.
        /// </summary>
        public SshDataEventArgs(String data) {
            Assert.NotNull(data);

            _data = data;
        }

        public String Data {
            get {
                return _data;
            }
        }
    }


    public class SshDisconnectedEventArgs {
        private readonly String _hostname;
        private readonly int _port;

        public SshDisconnectedEventArgs(String hostname, int port) {
            Assert.NotNull(hostname);

            _hostname = hostname;
            _port = port;
        }

        public String Hostname {
            get {
                return _hostname;
            }
        }

        public int Port {
            get {
                return _port;
            }
        }
    }
}
