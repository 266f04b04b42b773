namespace Veltario.Sftp {
  using System;
  using System.Collections;
  using System.ComponentModel;
  using System.IO;
  using System.Text;

  using Veltario.Sftp.Packets;
  using Veltario.Ssh;
  using Veltario.Ssh.Authentication;
  using Veltario.Util;

  using FileInfo = System.IO.FileInfo;

  /// <summary>
  /// This was added to provide automatic 30 day run time license 
  /// enforcement.  
  /// </summary>
  [LicenseProvider(typeof(Infralution.Licensing.EncryptedLicenseProvider))]
  public class Sftp : Component {
    #region LicenseHelper
// the signed public key for this product
const string PUBLIC_KEY =
  "<LicenseParameters>" +
  "<RSAKeyValue>" +
  "<Modulus>tL+EGhQfiIIoNiAnzOZrXvUoCDGMCyCTrUCMFqhP7/dTmARl56gM5jE3nvInEZB4" +
  "t13bNKS0MtErUETh+SFGdG6Q+X2dz8lGdu57yaxuDGWOONoU0z619FHEuABVD3NXy0DsJImH" +
  "ygkZ3yFpj22f13bFt06IiLXRn8hWjGiKjk0=</Modulus>" +
  "<Exponent>AQAB</Exponent>" +
  "</RSAKeyValue>" +
  "<DesignSignature>FxBunQ++btc48ic07zMDOyIWLYu8vTuEuPeydxSGhdhbbQmBIRo2LsnbnV" +
  "0YS26mWzSmIA5bfxfSm1eecOfFTCSn5KMtr+qRmlm9Nr/V+IJq/76VtDcNzzK4/taU7qHob2BF" +
  "4rTFFw3lPsYnaHKUWxsZUqA34kRC15FmmFyzGW0=</DesignSignature>" +
  "<RuntimeSignature>osl368JjvtUEFpR9xCkg3p32Dwyj4cL5BjdlhjQC54Mv9CHTfn4WHg" +
  "xqOyDkq8sTUzgQQQWDttfaPvRSNvES736EYc084RQOWQlUJveb1PigeSSs+UnRX+lMNxAjT3rA" +
  "pYBdF1mU1GINo+XrKkrrJbowfuMopKEa/G4lafddybk=</RuntimeSignature>" +
  "</LicenseParameters>";
#endregion

    /// <summary>
    /// Connection event delegate.
    /// </summary>
    public delegate void SftpConnectedEventHandler(object sender, SftpConnectedEventArgs args);

    /// <summary>
    /// Disconnection event delegate.
    /// </summary>
    public delegate void SftpDisconnectedEventHandler(object sender, SftpDisconnectedEventArgs args);

    /// <summary>
    /// Download event delegate.
    /// </summary>
    public delegate void SftpDownloadEventHandler(object sender, SftpDownloadEventArgs args);

    /// <summary>
    /// Listing event delegate
    /// </summary>
    public delegate void SftpListingEventHandler(object sender, SftpListingEventArgs args);

    /// <summary>
    /// Progress event delegate.
    /// </summary>
    public delegate void SftpProgressEventHandler(object sender, SftpProgressEventArgs args);

    /// <summary>
    /// Upload event delegate.
    /// </summary>
    public delegate void SftpUploadEventHandler(object sender, SftpUploadEventArgs args);

    private const string LIC_URL = "http://www.sshvendor.example/sshfactorydotnet/purchase.html";
    private const string LIC_PROD = "SSH Factory for .NET";
    private const int _chunk = 32768;
    private const string _slash = "/";

    private const string _newline = "\r\n";
    private const string NEWLINE_EXT = "newline";
    private event SftpConnectedEventHandler connectedHandler;
    private event SftpDisconnectedEventHandler disconnectedHandler;
    private event SftpListingEventHandler listingHandler;
    private event SftpUploadEventHandler uploadHandler;
    private event SftpDownloadEventHandler downloadHandler;
    private event SftpProgressEventHandler progressHandler;

    /// <summary>
    /// Connection event.
    /// </summary>
    public event SftpConnectedEventHandler SftpConnectedEvent {
      add {
        lock (this) {
          this.connectedHandler += value;
        }
      }
      remove {
        lock (this) {
          this.connectedHandler -= value;
        }
      }
    }
    
    /// <summary>
    /// Disconnection event.
    /// </summary>
    public event SftpDisconnectedEventHandler SftpDisconnectedEvent {
      add {
        lock (this) {
          this.disconnectedHandler += value;
        }
      }
      remove {
        lock (this) {
          this.disconnectedHandler -= value;
        }
      }
    }

    /// <summary>
    /// Listing event.
    /// </summary>
    public event SftpListingEventHandler SftpListingEvent {
      add {
        lock (this) {
          this.listingHandler += value;
        }
      }
      remove {
        lock (this) {
          this.listingHandler -= value;
        }
      }
    }
    
    /// <summary>
    /// Upload event.
    /// </summary>
    public event SftpUploadEventHandler SftpUploadEvent {
      add {
        lock (this) {
          this.uploadHandler += value;
        }
      }
      remove {
        lock (this) {
          this.uploadHandler -= value;
        }
      }
    }
    
    /// <summary>
    /// Download event.
    /// </summary>
    public event SftpDownloadEventHandler SftpDownloadEvent {
      add {
        lock (this) {
          this.downloadHandler += value;
        }
      }
      remove {
        lock (this) {
          this.downloadHandler -= value;
        }
      }
    }
    
    /// <summary>
    /// Progress event.
    /// </summary>
    public event SftpProgressEventHandler SftpProgressEvent {
      add {
        lock (this) {
          this.progressHandler += value;
        }
      }
      remove {
        lock (this) {
          this.progressHandler -= value;
        }
      }
    }

    /// <summary>
    /// Creates new <see cref="Sftp"/> object.
    /// </summary>
    public Sftp() : this(new DirectoryInfo(Directory.GetCurrentDirectory())) {}

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Underlying transport.
    /// </summary>
    private Transport transport = new SshTransport();

    /// <summary>
    /// Highlavel SFTP client.
    /// </summary>
    private ClientSession session = null;

    /// <summary>
    /// Session connection flag.
    /// </summary>
    private readonly BooleanLock connected = new BooleanLock(false);

    /// <summary>
    /// SFTP current local directory.
    /// </summary>
    private DirectoryInfo localDir = null;

    /// <summary>
    /// SFTP current remote directory.
    /// </summary>
    private string remoteDir = ".";

    /// <summary>
    /// Transfer interrupt flag.
    /// </summary>
    private volatile bool interrupted = false;

    /// <summary>
    /// Block size used for download/upload.
    /// </summary>
    private int blockSize = _chunk;

    /// <summary>
    /// Protocols supported by SFTP client.
    /// </summary>
    private readonly IDictionary protocols = new Hashtable();
    
    /// <summary>
    /// Target protocol version for negotiation.
    /// </summary>
    private int targetVersion = 4;

    /// <summary>
    /// Current transfer mode.
    /// </summary>
    private Mode mode = null;

    /// <summary>
    /// EOL char used by the server uploads in text mode.
    /// </summary>
    private string serverEol = Sftp._newline;

    /// <summary>
    /// Creates new <see cref="Sftp"/> object.
    /// </summary>
    /// <param name="localDir">Local working directory.</param>
    /// <exception cref="System.ArgumentNullException">if local directory is null.</exception>
    public Sftp(DirectoryInfo localDir) {
      LocalDir = localDir;
      
      /* add supported protocol versions */
      AddProtocol(0, Protocol.Version1);
      AddProtocol(1, Protocol.Version1);
      AddProtocol(2, Protocol.Version2);
      AddProtocol(3, Protocol.Version3);
      AddProtocol(4, Protocol.Version4);
      AddProtocol(5, Protocol.Version5);
      AddProtocol(6, Protocol.Version6);
      
      /* register default listeners */
      connectedHandler += new SftpConnectedEventHandler(OnConnected);
      disconnectedHandler += new SftpDisconnectedEventHandler(OnDisconnected);
      listingHandler += new SftpListingEventHandler(OnListing);
      uploadHandler += new SftpUploadEventHandler(OnUpload);
      downloadHandler += new SftpDownloadEventHandler(OnDownload);
      progressHandler += new SftpProgressEventHandler(OnProgress);

      /* init private stuff */
      InitializeComponent();

      Infralution.Licensing.EncryptedLicenseProvider.SetParameters(PUBLIC_KEY);

      License myLic = null;
      if (!LicenseManager.IsValid(typeof(Veltario.Sftp.Sftp), this, out myLic))
      {
        Infralution.Licensing.EvaluationMonitor em = new Infralution.Licensing.EvaluationMonitor("C85A63EE-E286-406d-ABCD-C8F221AFE2CE");
        if (Environment.UserInteractive)
        {
          Infralution.Licensing.LicenseInstallForm lif = new Infralution.Licensing.LicenseInstallForm();
          myLic = lif.ShowDialog(LIC_PROD, LIC_URL, typeof(Veltario.Sftp.Sftp));
        }
        if (myLic != null)
        {
          return;
        }
        if (em.DaysInUse > 30 || em.Invalid)
        {
          throw new LicenseException(typeof(Veltario.Sftp.Sftp),
            this, string.Format("Your 30 day {0} evaluation license has expired.", LIC_PROD));
        }
      }
    }

    /// <summary>
    /// Creates new <see cref="Sftp"/> object.
    /// </summary>
    /// <param name="parameters">Connection parameters.</param>
    /// <param name="localDir">Local working directory.</param>
    /// <exception cref="ArgumentNullException">if params or localDir is null.</exception>
    public Sftp(SshParameters parameters, DirectoryInfo localDir) : this(localDir) {
      Assert.NotNull(parameters);
      Assert.NotNull(localDir);

      Hostname = parameters.Hostname;
      Port     = parameters.Port;
      Timeout  = parameters.Timeout;
      Username = parameters.Username;
      Password = parameters.Password;
      LocalDir = localDir;
    }

    /// <summary>
    /// Creates new <see cref="Sftp"/> object.
    /// </summary>
    /// <param name="parameters">Connection parameters.</param>
    /// <exception cref="ArgumentNullException">if parameters is null.</exception>
    public Sftp(SshParameters parameters) : this(parameters, new DirectoryInfo(Directory.GetCurrentDirectory())) {}

    /// <summary>
    /// Creates new <see cref="Sftp"/> object.
    /// </summary>
    /// <param name="hostname">Hostname.</param>
    /// <param name="username">Username.</param>
    /// <param name="password">Password.</param>
    /// <param name="localDir">Local working directory.</param>
    /// <exception cref="ArgumentNullException">if localDir is null.</exception>
    public Sftp(string hostname, string username, string password, DirectoryInfo localDir) : this(new SshParameters(hostname, SshParameters.DEFAULT_SSH_PORT, username, password), localDir) {}

    /// <summary>
    /// Creates new <see cref="Sftp"/> object.
    /// </summary>
    /// <param name="hostname">Hostname.</param>
    /// <param name="username">Username.</param>
    /// <param name="password">Password.</param>
    public Sftp(string hostname, string username, string password) : this(hostname, username, password, new DirectoryInfo(Directory.GetCurrentDirectory())) {}

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if( disposing && components != null) {
        components.Dispose();
      }
      
      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the components container.
    /// </summary>
    private void InitializeComponent() => components = new System.ComponentModel.Container();
    
    /// <summary>
    /// Gets or sets the hostname.
    /// </summary>
    /// <value></value>
    public string Hostname {
      get { return transport.Hostname; } 
      set { transport.Hostname = value; }
    }

    /// <summary>
    /// Gets or sets the port.
    /// </summary>
    /// <value></value>
    public int Port {
      get { return transport.Port; }
      set { transport.Port = value; }
    }

    /// <summary>
    /// Gets or sets the read timeout in millisec. If set to zero, the read/write operation 
    /// will never timeout and block until data is ready.
    /// </summary>
    /// <value></value>
    /// <remarks>
    /// It is advisable not to set timeout to zero so the application can recover from an  
    /// unexpected failure by dropping current connection.
    /// </remarks>
    public int Timeout {
      get { return transport.Timeout; }
      set { transport.Timeout = value; }
    }

    /// <summary>
    /// Gets or sets the username.
    /// </summary>
    /// <value></value>
    public string Username {
      get { return transport.Username; }
      set { transport.Username = value; }
    }

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    /// <value></value>
    public string Password {
      get { return transport.Password; }
      set { transport.Password = value; }
    }

    /// <summary>
    /// Sets a custom underlying transport.
    /// </summary>
    /// <value></value>
    /// <exception cref="ArgumentNullException">if transport is null.</exception>
    public Transport Transport {
      set {
        Assert.NotNull(value);

        lock (this) {
          value.Hostname = transport.Hostname;
          value.Port     = transport.Port;
          value.Timeout  = transport.Timeout;
          value.Username = transport.Username;
          value.Password = transport.Password;

          /* set new session transport */
          transport = value;
        }
      }
    }
    
    /// <summary>
    /// Gets or sets the local directory.
    /// </summary>
    /// <value></value>
    /// <exception cref="ArgumentNullException">if local directory is null.</exception>
    public DirectoryInfo LocalDir {
      get { return localDir; }
      set {
        Assert.NotNull(value);

        lock (this) {
          /* assign new local dir */
          localDir = value;

          /* create if necessary */
          if (!localDir.Exists) {
            localDir.Create();
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the remote directory.
    /// </summary>
    /// <value></value>
    /// <exception cref="ArgumentNullException">if remote directory is null.</exception>
    /// <exception cref="SftpException">if specified directory does not exist or not
    /// accessible.</exception>
    public string RemoteDir {
      get { return remoteDir; }
      set {
        Assert.NotNull(value);

        lock (this) {
          /* set fq remote dir */
          string target = Canonicalize(IsAbsolute(value) ? value : GetRemotePath(value));

          /* is this really a directory? */
          if (!Stat(target).IsDirectory) {
            throw new SftpException(target + " is not directory");
          }

          /* set new remote working dir */
          remoteDir = target;
        }
      }
    }

    /// <summary>
    /// Gets or sets the debugging status.
    /// </summary>
    /// <value>
    /// true to enable transport debugging. false to diable transport debugging.
    /// </value>
    public bool Debug {
      get { return transport.Debug; }
      set { transport.Debug = value; }
    }

    /// <summary>
    /// Gets or sets the interrupt flag. By hand-shaking on this field, the
    /// caller can stop a multiple file download at any time he wants.
    /// </summary>
    /// <value></value>
    public bool Interrupted {
      get { return interrupted; } 
      set { interrupted = value; }
    }

    /// <summary>
    /// Gets or sets the upload/download block size.
    /// </summary>
    /// <value></value>
    /// <exception cref="ArgumentException">if block size is zero or negative.</exception>
    public int BlockSize {
      get { return blockSize; }
      set {
        Assert.Greater(value, 0L, "bad block size: " + value);

        lock (this) {
          blockSize = value;
        }
      }
    }

    /// <summary>
    /// Returns true if connected.
    /// </summary>
    /// <value></value>
    public bool IsConnected => connected.IsTrue;

    /// <summary>
    /// Gets or sets the target SFTP version.
    /// </summary>
    /// <value></value>
    /// <remarks>
    /// During negotiation, the client will try to use targer version first.
    /// If the server answers with another version, the client switches to
    /// that version.
    /// </remarks>
    public int TargetVersion {
      get { return this.targetVersion; }
      set {
        lock (this) {
          this.targetVersion = value;
        }
      }
    }

    /// <summary>
    /// Gets the current SFTP protocol version negotiated with the server.
    /// </summary>
    /// <value></value>
    public int CurrentVersion {
      get { return (int) session.Protocol.Version; }
    }

    /// <summary>
    /// Connection event handler.
    /// </summary>
    /// <param name="source">Event sender.</param>
    /// <param name="args">Event arguments.</param>
    private void OnConnected(object source, SftpConnectedEventArgs args) {
    }

    /// <summary>
    /// Disconnection event handler.
    /// </summary>
    /// <param name="source">Event sender.</param>
    /// <param name="args">Event arguments.</param>
    private void OnDisconnected(object source, SftpDisconnectedEventArgs args) {
    }

    /// <summary>
    /// Listing event handler.
    /// </summary>
    /// <param name="source">Event sender.</param>
    /// <param name="args">Event arguments.</param>
    private void OnListing(object source, SftpListingEventArgs args) {
    }

    /// <summary>
    /// Upload event handler.
    /// </summary>
    /// <param name="source">Event sender.</param>
    /// <param name="args">Event arguments.</param>
    private void OnUpload(object source, SftpUploadEventArgs args) {
    }

    /// <summary>
    /// Download event handler.
    /// </summary>
    /// <param name="source">Event sender.</param>
    /// <param name="args">Event arguments.</param>
    private void OnDownload(object source, SftpDownloadEventArgs args) {
    }

    /// <summary>
    /// Progress event handler.
    /// </summary>
    /// <param name="source">Event sender.</param>
    /// <param name="args">Event arguments.</param>
    private void OnProgress(object source, SftpProgressEventArgs args) {
    }

    /// <summary>
    /// Returns true if pathname is absolute.
    /// </summary>
    /// <param name="pathname">Pathname.</param>
    /// <returns>true if path is absoulte. false otherwise.</returns>
    private bool IsAbsolute(string pathname) => pathname.StartsWith(_slash);

    
    /// <summary>
    /// Adds a new protocol.
    /// </summary>
    /// <param name="version">Protocol version.</param>
    /// <param name="protocol">Protocol object.</param>
    /// <exception cref="ArgumentNullException">if either one of the parameters is null.</exception>
    /// <exception cref="ArgumentException">if protocol version is existed.</exception>
    public void AddProtocol(int version, Protocol protocol) {
      Assert.NotNull(protocol);

      lock (this.protocols) {
        this.protocols.Add(version, protocol);
      }
    }

    /// <summary>
    /// Removes an existing protocol.
    /// </summary>
    /// <param name="version">Protocol version.</param>
    public void RemoveProtocol(int version) {
      lock (this.protocols) {
        if (this.protocols.Contains(version)) {
          this.protocols.Remove(version);
        }
      }
    }

    /// <summary>
    /// Switch to text mode.
    /// </summary>
    public void SetTextMode() {
      lock (this) {
        /* ignore this operation if protocol version is 3 or lower than */
        if (CurrentVersion >= 4) { 
          this.mode = new TextMode(this, session, this.serverEol);
        }
      }
    }

    /// <summary>
    /// Switch to binary mode.
    /// </summary>
    public void SetBinaryMode() {
      lock (this) {
        this.mode = new BinaryMode(this, session);
      }
    }

    /// <summary>
    /// Connects to SFTP server and negotiate current protocol.
    /// </summary>
    /// <exception cref="SftpException">if connection attempt failed.</exception>
    /// <exception cref="SftpAuthenticationException">if an authentication error
    /// has occurred.</exception>
    public void Connect() {
      lock (this) {
        /* see if we're already connected */
        if (IsConnected) {
          return;
        }

        /* initialize SSH, to make sure we catch exceptions. */
        StartSession();

        /* start negotiation */
        int version = NegotiateVersion(this.targetVersion);

        /* the server's answer fixes the version: switch to its packets, no second login */
        if (version != this.targetVersion) {
          UseProtocol(version);
        }

        /* set to connected status */
        connected.Value = true;
        
        /* set current remote working directory to pwd */
        remoteDir = Canonicalize(remoteDir);

        /* set connection mode */
        SetBinaryMode();

        /* fire connection event */
        connectedHandler(this, new SftpConnectedEventArgs(Hostname));
      }
    }

    /// <summary>
    /// Starts the transport and opens a new client session.
    /// </summary>
    /// <exception cref="SftpAuthenticationException">if authentication failed.</exception>
    /// <exception cref="SftpException">if the session could not be started.</exception>
    private void StartSession() {
      try {
        transport.Start();

        this.session = new ClientSession(transport);
      } catch (Veltario.Ssh.Authentication.RequestFailureException) {
        throw new SftpAuthenticationException(Hostname, Username);
      } catch (Exception e) {
        transport.Stop();
        throw new SftpException(e);
      }
    }

    /// <summary>
    /// Negotiates an SFTP version.
    /// </summary>
    /// <param name="version">SFTP version number.</param>
    /// <returns>Current SFTP version.</returns>
    /// <exception cref="SftpException">if protocol version requested not supported.</exception>
    private int NegotiateVersion(int version) {
      lock (this.protocols) {
        /* hook up protocol */
        UseProtocol(version);

        try {
          /* get the final protocol version */
          SshFxpVersion reply = session.InitProtocol();

          /* check EOL extension availiability */
          ASCIIEncoding encoding = new ASCIIEncoding();
          this.serverEol = reply.ContainsExtension(NEWLINE_EXT) ? encoding.GetString(reply[NEWLINE_EXT]) : _newline;
          return (int) reply.Version;
        } catch (Exception e) {
          throw new SftpException(e);
        }
      }
    }
    
    /// <summary>
    /// Sets the session's protocol to the given version.
    /// </summary>
    /// <param name="version">SFTP version number.</param>
    /// <exception cref="SftpException">if the version is not supported.</exception>
    private void UseProtocol(int version) {
      lock (this.protocols) {
        /* throw exception if version is not supported */
        if (!this.protocols.Contains(version)) {
          throw new SftpException("unsupported protocol version: " + version);
        }

        session.Protocol = this.protocols[version] as Protocol;
      }
    }

    /// <summary>
    /// Disconnects from SFTP server.
    /// </summary>
    public void Disconnect() {
      lock (this) {
        /* disconnect */
        transport.Stop();

        /* set connection flag */
        connected.Value = false;

        /* reset vars */
        remoteDir  = ".";

        /* fire disconnection event handler */
        disconnectedHandler(this, new SftpDisconnectedEventArgs(Hostname));
      }
    }

    /// <summary>
    /// Deletes a file on remote server.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a file.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception>
    public void DeleteFile(string pathname) {
      CheckArgument(pathname);

      lock (this) {
        /* delete remote file */
        session.Remove(GetRemotePath(pathname));
      }
    }

    /// <summary>
    /// Renames a remote file or directory.
    /// </summary>
    /// <param name="oldPath">Old path or name.</param>
    /// <param name="newPath">New path or name.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception>
    /// <remarks>
    /// If the second argument is just a name instead of a full path, then it refers to the
    /// current working directory.
    /// </remarks>
    public void RenameFile(string oldPath, string newPath) {
      CheckArgument(oldPath);
      CheckArgument(newPath);

      lock (this) {
        session.Rename(GetRemotePath(oldPath), GetRemotePath(newPath));
      }
    }

    /// <summary>
    /// Returns the length of the file.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a file.</param>
    /// <returns>Number of bytes in the file.</returns>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public long GetFileSize(string pathname) => Stat(pathname).Size;

    /// <summary>
    /// Returns current modification timestamp of the file.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a file.</param>
    /// <returns>File's last update timestamp.</returns>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception>
    public DateTime GetFileTimestamp(string pathname) {
      Attrs attr = Stat(pathname);
      return Attrs.UNIX_ERA.Add(TimeSpan.FromSeconds(attr.Mtime));
    }

    /// <summary>
    /// Stats a file on remote server.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a file.</param>
    /// <returns>File's attributes.</returns>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    private Attrs Stat(string pathname) {
      CheckArgument(pathname);

      lock (this) {
        return session.Lstat(GetRemotePath(pathname));
      }
    }

    /// <summary>
    /// Converts the file's relative path the fully qualified path.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a file.</param>
    /// <returns>Fully-qualified pathname.</returns>
    private string GetRemotePath(string pathname) {
      if (IsAbsolute(pathname)) return pathname;
      if (remoteDir.EndsWith(_slash))  return remoteDir + pathname;

      return remoteDir + _slash + pathname;
    }

    /// <summary>
    /// Converts the file's relative path the fully qualified path.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a file.</param>
    /// <returns>Fully-qualified pathname.</returns>
    private string GetLocalPath(string pathname) => localDir.FullName + _slash + pathname;

    /// <summary>
    /// Canonicalize the specified pathname.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a file.</param>
    /// <returns>Fully-qualified pathname.</returns>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    private string Canonicalize(string pathname) {
      lock (this) {
        return session.Realpath(pathname);
      }
    }

    /// <summary>
    /// Creates a directory on remote server.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a directory.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void MakeDir(string pathname) {
      CheckArgument(pathname);

      lock (this) {
        session.Mkdir(GetRemotePath(pathname));
      }
    }

    /// <summary>
    /// Creats a directory on local system.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a directory.</param>
    /// <returns>A System.IO.DirectoryInfo that encapsulates the created directory.</returns>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public DirectoryInfo MakeLocalDir(string pathname) {
      CheckArgument(pathname);

      try {
        return localDir.CreateSubdirectory(pathname);
      } catch (System.Exception e) {
        throw new SftpException(e);
      }
    }

    /// <summary>
    /// Deletes a directory on remote server.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a directory.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void DeleteDir(string pathname) {
      CheckArgument(pathname);

      lock (this) {
        session.Rmdir(GetRemotePath(pathname));
      }
    }

    /// <summary>
    /// Removes a directory and its containts recursively and optionally.
    /// </summary>
    /// <param name="pathname">An absolute or relative path to a directory.</param>
    /// <param name="recursive">true to remove directory and its contents recursively.
    /// false to remove the empty directory only.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void DeleteDir(string pathname, bool recursive) {
      CheckArgument(pathname);

      /* backup current remote directory */
      string cwd = remoteDir;

      try {
        /* change current remote directory */
        RemoteDir = GetRemotePath(pathname);

        /* recursion */
        if (recursive) {
          IEnumerator e = GetDirListing();

          while (e.MoveNext()) {
            Veltario.Sftp.Packets.FileInfo info = e.Current as Veltario.Sftp.Packets.FileInfo;

            /* delete directory and sub-dirs using recursion */
            if (info.Attributes.IsDirectory) {
              DeleteDir(info.Name, true);
            } else {
              DeleteFile(info.Name);
            }
          }
        }
      } finally {
        /* restore remote directory */
        remoteDir = cwd;
      }

      /* remove this directory */
      DeleteDir(pathname);
    }

    /// <summary>
    /// Gets listing of the current SFTP directory.
    /// </summary>
    /// <remarks>
    /// Items are instances of <see cref="Veltario.Sftp.Packets.FileInfo"/>.
    /// </remarks>
    /// <returns>An IEnumerator that contains SFTP directory listing in instances
    /// of <see cref="Veltario.Sftp.Packets.FileInfo"/>.</returns>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public IEnumerator GetDirListing() => GetDirListing("*");

    /// <summary>
    /// Gets listing of the current SFTP directory using specified filter.
    /// </summary>
    /// <remarks>
    /// Items are instances of <see cref="Veltario.Sftp.Packets.FileInfo"/>.
    /// </remarks>
    /// <param name="filter">Filter.</param>
    /// <returns>An IEnumerator that contains SFTP directory listing in instances
    /// of <see cref="Veltario.Sftp.Packets.FileInfo"/>.</returns>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public IEnumerator GetDirListing(string filter) {
      CheckArgument(filter);

      Wildcard pattern = new Wildcard(filter);
      IList result     = new ArrayList();
      
      lock(this) {
        /* enter listing mode */
        byte[] dir = session.Opendir(remoteDir);

        try {
          SshFxpName names = session.Readdir(dir);

          while (names != null) {
            for (int i = 0; i < names.FileCount; i++) {
              if (pattern.Matches(names[i].Name) && names[i].Name != "..") {
                if (names[i].Name != ".") {
                  result.Add(names[i]);
                }
              }
            }

            names = session.Readdir(dir);
          }

          /* fire event */
          listingHandler(this, new SftpListingEventArgs(result));
        } finally {
          /* close opened handle */
          session.Close(dir);
        }
      }

      return result.GetEnumerator();
    }

    /// <summary>
    /// Gets listing of the current SFTP directory.
    /// </summary>
    /// <returns>A string representation of the directory listing.</returns>
    public string GetDirListingAsString() => GetDirListingAsString("*");

    /// <summary>
    /// Gets listing of the current SFTP directory.
    /// </summary>
    /// <param name="filter">Filter.</param>
    /// <returns>A string representation of the directory listing.</returns>
    public string GetDirListingAsString(string filter) {
      StringBuilder sb = new StringBuilder();
      IEnumerator it   = GetDirListing(filter);

      while (it.MoveNext()) {
        sb.Append(it.Current).Append(_newline);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Gets listing of the current SFTP directory.
    /// </summary>
    /// <returns>An IEnumerator that contains SFTP directory listing in instances
    /// of <see cref="string"/>.</returns>
    public IEnumerator GetNameListing() => GetNameListing("*");

    /// <summary>
    /// Returns filenames in the current remote directory.
    /// </summary>
    /// <param name="filter">Filter.</param>
    /// <returns>An enumeration of filenames in the current remote directory.</returns>
    public IEnumerator GetNameListing(string filter) {
      IList result = new ArrayList();
      IEnumerator it = GetDirListing(filter);

        while (it.MoveNext()) {
          result.Add((it.Current as Veltario.Sftp.Packets.FileInfo).Name);
        }

        return result.GetEnumerator();
    }

    /// <summary>
    /// Returns the contents of the current local directory.
    /// </summary>
    /// <returns>An IEnumerator that contains the contents of the current local directory.</returns>
    public IEnumerator GetLocalDirListing() => GetLocalDirListing("*");

    /// <summary>
    /// Returns the contents of the current local directory.
    /// </summary>
    /// <param name="filter">
    /// Filter string.
    /// </param>
    /// <returns>
    /// An IEnumerator that contains the contents of the current local directory.
    /// </returns>
    public IEnumerator GetLocalDirListing(string filter) {
      Assert.NotNull(filter);

      ArrayList result = new ArrayList();

      lock (this) {
        DirectoryInfo[] dirs = localDir.GetDirectories(filter);

        /* add directories */
        for (int i = 0; i < dirs.Length; i++) {
          DirectoryInfo dir = dirs[i];
          result.Add(dir);
        }

        FileInfo[] files = localDir.GetFiles(filter);

        /* add files */
        for (int i = 0; i < files.Length; i++) {
          FileInfo file = files[i];
          result.Add(file);
        }
        
        return result.GetEnumerator();
      }
    }

    /// <summary>
    /// Returns names of local files.
    /// </summary>
    /// <remarks>
    /// Returned enumeration contains instances of string only.
    /// </remarks>
    /// <param name="filter">Filter.</param>
    /// <returns>An enumeration of local files' names.</returns>
    /// <exception cref="ArgumentNullException">if filter is null.</exception>
    private IEnumerator GetLocalFileNames(string filter) {
      Assert.NotNull(filter);

      ArrayList result = new ArrayList();
      lock (this) {
        FileSystemInfo[] files = localDir.GetFiles(filter);

        /* add files */
        for (int i = 0; i < files.Length; i++) {
          result.Add(files[i].Name);
        }

        return result.GetEnumerator();
      }
    }
    
    /// <summary>
    /// Downloads a file from remote server to specfied local stream.
    /// </summary>
    /// <param name="stream">A non-null stream.</param>
    /// <param name="pathname">Filename. pathname can be relative or absolute path.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void Download(Stream stream, string pathname) => this.mode.Download(stream, GetRemotePath(pathname), 0L);
    
    /// <summary>
    /// Downloads a file from remote server.
    /// </summary>
    /// <param name="pathname">Filename. pathname can be relative or absolute path.</param>
    /// <exception cref="SftpException">if an I/O exception occured.</exception>"
    public void Download(string pathname) => Download(IsAbsolute(pathname) ? Path.GetFileName(pathname) : pathname, pathname);
    
    /// <summary>
    /// Downloads a remote file.
    /// </summary>
    /// <param name="localName">Local filename. localName can be a relative or absolute path.</param>
    /// <param name="remoteName">Remote filename. remoteName can be a relative or absolute path.</param>
    /// <exception cref="SftpException">if an I/O exception occured.</exception>"
    public void Download(string localName, string remoteName) {
      FileStream localFile = new FileStream(GetLocalPath(localName), FileMode.Create);

      try {
        Download(localFile, remoteName);
      } finally {
        localFile.Close();
      }
    }

    /// <summary>
    /// Resume downloading a file from the remote server using specified position to the local 
    /// filesystem.
    /// </summary>
    /// <param name="pathname">Filename. pathname can be a relative or absolute path.</param>
    /// <param name="pos">Start offset.</param>
    /// <exception cref="SftpException">if an I/O exception occured.</exception">
    public void ResumeDownload(string pathname, long pos) => ResumeDownload(IsAbsolute(pathname) ? Path.GetFileName(pathname) : pathname, pathname, pos);
    
    /// <summary>
    /// Resume downloading a file from the remote server using specified position to the local 
    /// filesystem.
    /// </summary>
    /// <param name="localName">Local filename. localName can be a relative or absoulte path.</param>
    /// <param name="remoteName">Remote filename. remoteName can be a relative or absoulte path.</param>
    /// <param name="pos">Start offset.</param>
    /// <exception cref="SftpException">if an I/O exception occured.</exception">
    public void ResumeDownload(string localName, string remoteName, long pos) {
      FileStream localFile = new FileStream(GetLocalPath(localName), FileMode.OpenOrCreate);
      localFile.Seek(pos, SeekOrigin.Begin);

      try {
        this.mode.Download(localFile, GetRemotePath(remoteName), pos);
      } finally {
        localFile.Close();
      }
    }
    
    /// <summary>
    /// Mdownload a set of files.
    /// </summary>
    /// <param name="names">Filenames. Object contained in given IEnumerator can be an absolute path.</param>
    /// <exception cref="SftpException">if an I/O exception occured.</exception">
    /// <exception cref="ArgumentNullException">if specified enumeration is null.</exception>
    public void Mdownload(IEnumerator names) {
      Assert.NotNull(names);

      /* iterate over pathnames */
      while (names.MoveNext() && !interrupted) {
        Download(names.Current as string);
      }
    }

    /// <summary>
    /// Mdownload files specified by filter.
    /// </summary>
    /// <param name="filter">Filter.</param>
    /// <exception cref="SftpException">if an I/O exception occured.</exception">
    public void Mdownload(string filter) {
      /* iterate over directory listing */
      IEnumerator it = GetDirListing(filter);

      while (it.MoveNext() && !interrupted) {
        Veltario.Sftp.Packets.FileInfo info = it.Current as Veltario.Sftp.Packets.FileInfo;
        
        /* download file */
        if (!info.Attributes.IsDirectory) {
          Download(CheckListedName(info.Name));
        }
      }
    }

    /// <summary>
    /// Downloads a remote directory recursively.
    /// </summary>
    /// <param name="pathname">Remote directory.</param>
    /// <exception cref="SftpException">if an I/O exception occured.</exception">
    public void DownloadDir(string pathname) {
      /* save older remote and local directories */
      string   rdir = remoteDir;
      DirectoryInfo ldir = localDir;
      
      try {
        /* set fq remote dir */
        RemoteDir = GetRemotePath(pathname);
        
        /* create local dir */
        LocalDir = MakeLocalDir(pathname);

        IEnumerator it = GetDirListing();

        while (it.MoveNext())
        {
          Veltario.Sftp.Packets.FileInfo info = it.Current as Veltario.Sftp.Packets.FileInfo;

          /* download directory/file */
          if (info.Attributes.IsDirectory)
          {
            DownloadDir(CheckListedName(info.Name));
          }
          else
          {
            Download(CheckListedName(info.Name));
          }
        }
      } finally {
        /* restore dirs */
        RemoteDir = rdir;
        localDir = ldir;
      }
    }

    /// <summary>
    /// Uploads a file.
    /// </summary>
    /// <param name="data">Data array.</param>
    /// <param name="pathname">Filename. pathname can be a relative or absolute path.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void Upload(byte[] data, string pathname) => Upload(data, pathname, false);

    /// <summary>
    /// Uploads a file.
    /// </summary>
    /// <param name="data">Data array.</param>
    /// <param name="pathname">Filename. pathname can be a relative or absolute path.</param>
    /// <param name="append">Append flag.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void Upload(byte[] data, string pathname, bool append)
    {
      MemoryStream stream = new MemoryStream(data);

      /* setup streams and files */
      this.mode.Upload(stream, GetRemotePath(pathname), 0L, append);
    }

    /// <summary>
    /// Uploads a file
    /// </summary>
    /// <param name="file">File object.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void Upload(FileInfo file) => Upload(file, file.Name);

    /// <summary>
    /// Uploads a file using custom remote name.
    /// </summary>
    /// <param name="file">File object.</param>
    /// <param name="remoteName">Remote filename. remoteName can be a relative or absolute path.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void Upload(FileInfo file, string remoteName) => Upload(file, remoteName, false);

    /// <summary>
    /// Uploads a file using custom remote name.
    /// </summary>
    /// <param name="file">File object.</param>
    /// <param name="remoteName">Remote filename. remoteName can be a relative or absolute path.</param>
    /// <param name="append">Append flag.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void Upload(FileInfo file, string remoteName, bool append) {
      FileStream localFile = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
      string remotePath = GetRemotePath(remoteName);

      try {
        /* setup streams and files */
        this.mode.Upload(localFile, remotePath, 0L, append);
      } finally {
        /* close input stream */
        localFile.Close();
      }
    }

    /// <summary>
    /// Uploads a file.
    /// </summary>
    /// <param name="pathname">Filename. pathname can be a relative or absolute path.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void Upload(string pathname) => Upload(pathname, false);
    
    /// <summary>
    /// Uploads a file.
    /// </summary>
    /// <param name="pathname">Filename. pathname can be a relative or absolute path.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void Upload(string pathname, bool append) => Upload(pathname, pathname, append);
    
    /// <summary>
    /// Uploads a file. 
    /// </summary>
    /// <param name="localName">Local filename. localName can be a relative or absoulte path.</param>
    /// <param name="remoteName">Remote filename. remoteName can be a relative or absoulte path.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void Upload(string localName, string remoteName) => Upload(localName, remoteName, false);

    /// <summary>
    /// Uploads a file. 
    /// </summary>
    /// <param name="localName">Local filename. localName can be a relative or absoulte path.</param>
    /// <param name="remoteName">Remote filename. remoteName can be a relative or absoulte path.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void Upload(string localName, string remoteName, bool append) => Upload(new System.IO.FileInfo(GetLocalPath(localName)), remoteName, append);
    
    /// <summary>
    /// Resumes uploading a file using specified position. 
    /// </summary>
    /// <remarks>
    /// This methd uses remote name as its local counterpart. For example if remote file is ab/cd/hello.dll, then
    /// this will upload local hello.ddl file to remote server under ab/cd directory.
    /// </remarks>
    /// <param name="file">File object.</param>
    /// <param name="pos">Target remote file starting offset.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void ResumeUpload(FileInfo file, long pos) {
      FileStream localFile = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
      string remotePath = GetRemotePath(file.Name);
      localFile.Seek(pos, SeekOrigin.Begin);

      try {
        /* setup streams and files */
        this.mode.Upload(localFile, remotePath, pos, false);
      } finally {
        /* close input stream */
        localFile.Close();
      }
    }
    
    /// <summary>
    /// Resumes uploading a file using specified position. 
    /// </summary>
    /// <param name="localName">Local filename. pathname can be a relative or absolute path.</param>
    /// <param name="pos">Target remote file starting offset.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    public void ResumeUpload(string pathname, long pos) => ResumeUpload(new FileInfo(GetLocalPath(pathname)), pos);

    /// <summary>
    /// Mupload a set of files.
    /// </summary>
    /// <param name="names">Filenames. Object contained in enumerations must be string.</param>
    /// <exception cref="SftpException">if an I/O exception occured.</exception">
    /// <exception cref="ArgumentNullException">if specified IEnumerator is null.</exception>
    public void Mupload(IEnumerator names) {
      Assert.NotNull(names);

      while (names.MoveNext()) {
        //  upload object assumed to be a string 
        Upload(names.Current as string);
      }
    }

    /// <summary>
    /// Mupload files specified by filter.
    /// </summary>
    /// <param name="filter">Filter.</param>
    /// <exception cref="SftpException">if an I/O exception occured.</exception">
    /// <exception cref="ArgumentNullException">if filter is null.</exception>
    public void Mupload(string filter) => Mupload(GetLocalFileNames(filter));

    /// <summary>
    /// Uploads directory recursively.
    /// </summary>
    /// <param name="dir">Local directory.</param>
    /// <exception cref="SftpException">if an I/O exception has occurred.</exception">
    /// <exception cref="ArgumentNullException">if dir is null.</exception>
    public void UploadDir(DirectoryInfo dir) {
      Assert.NotNull(dir);

      /* create this directory */
      try {
        MakeDir(dir.Name);
      } catch (System.Exception) {
        /* skip DirAlreadyExistsException for now! */
      }
      
      /* store older remote and local dirs */
      string rdir = RemoteDir;
      DirectoryInfo ldir = LocalDir;

      try {
        /* set new remote working dir */
        RemoteDir = dir.Name;

        /* set new local working dir */
        LocalDir = dir;

        /* enum sub files of fpath */
        IEnumerator it = GetLocalDirListing("*");

          while (it.MoveNext()) {
            FileSystemInfo f = it.Current as FileSystemInfo;

            /* caste to DirectoryInfo and we have our answer! */
            DirectoryInfo subdir = f as DirectoryInfo;
          
            /* upload sub files */
            if (subdir != null) {
              UploadDir(f as DirectoryInfo);
            } else {
              Upload(f as FileInfo);
            }
        }
      } finally {
        /* restore remote and local working dirs */
        RemoteDir = rdir;
        LocalDir = ldir;
      }
    }

    /// <summary>
    /// Performs argument validation.
    /// </summary>
    /// <param name="pathname">Pathname. Cannot be null or empty string.</param>
    /// <exception cref="ArgumentNullException">if pathname is null.</exception>
    /// <exception cref="ArgumentException">if pathname is empty.</exception>
    private void CheckArgument(string pathname) {
      Assert.NotNull(pathname);
      Assert.Greater(pathname.Length, 0L, "bad argument");
    }

    /// <summary>
    /// Makes sure a name taken from a remote directory listing is a single
    /// local file name that stays inside the local working directory.
    /// </summary>
    /// <param name="name">Name from the remote listing.</param>
    /// <returns>The same name.</returns>
    /// <exception cref="SftpException">if the name is not a plain file name.</exception>
    private static string CheckListedName(string name) {
      if (string.IsNullOrEmpty(name) || name == "." || name == ".." ||
          name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
        throw new SftpException("invalid file name in listing: " + name);
      }

      return name;
    }

    /// <summary>
    /// Abstract base class for transfer mode.
    /// </summary>
    private abstract class Mode {
      protected readonly Sftp client;
      protected readonly ClientSession session;

      public Mode(Sftp client, ClientSession session) {
        this.client = client;
        this.session = session;
      }

      public abstract void Upload(Stream stream, string pathname, long pos, bool append);
      public abstract void Download(Stream stream, string pathname, long pos);
      protected abstract void SetupDownloadFlags(SshFxpOpen request);
      protected abstract void SetupUploadFlags(SshFxpOpen request, long pos, bool append);

      /// <summary>
      /// Opens a file for download.
      /// </summary>
      /// <param name="pathname">Pathname.</param>
      /// <returns>A byte array representing handle handle.</returns>
      /// <remarks>
      /// This method encapsulates common logic for open/download and open/upload operations. Again, code in
      /// this method servers two purpose, open for download and open for upload.
      /// </remarks>
      /// <exception cref="ArgumentNullException">if any parameter is null.</exception>
      /// <exception cref="SftpException">if an I/O exception has occurred.</exception>
      protected byte[] OpenFileForDownload(string pathname) {
        try {
          /* setup open request */
          SshFxpOpen request = session.Protocol[SshFxpOpen.TYPE] as SshFxpOpen;
          request.Filename = pathname;
          
          /* setup download flags */
          SetupDownloadFlags(request);

          /* get handle */
          return (request.ApplyTo(session) as SshFxpHandle).Handle;
        } catch (System.Exception e) {
          throw new SftpException(e);
        }
      }

      /// <summary>
      /// Opens a file for upload.
      /// </summary>
      /// <param name="pathname">Pathname.</param>
      /// <param name="pos">Offset, in bytes.</param>
      /// <param name="append">true to indicate append operation. false to overwrite destination file</param>
      /// <returns>A byte array representing handle handle.</returns>
      /// <remarks>
      /// This method encapsulates common logic for open/download and open/upload operations. Again, code in
      /// this method servers two purpose, open for download and open for upload.
      /// </remarks>
      /// <exception cref="ArgumentNullException">if any parameter is null.</exception>
      /// <exception cref="SftpException">if an I/O exception has occurred.</exception>
      protected byte[] OpenFileForUpload(string pathname, long pos, bool append) {
        try {
          /* setup open request */
          SshFxpOpen request = session.Protocol[SshFxpOpen.TYPE] as SshFxpOpen;
          request.Filename = pathname;

          /* setup upload flags */
          SetupUploadFlags(request, pos, append);

          /* get handle */
          return (request.ApplyTo(session) as SshFxpHandle).Handle;
        } catch (System.Exception e) {
          throw new SftpException(e);
        }
      }

      /// <summary>
      /// Gets file's size. If an error occurred, 0 is returned.
      /// </summary>
      /// <param name="filename">A non-null file name.</param>
      /// <returns>File length.</returns>
      protected long GetFileSize(string filename) {
        try {
          /* get file size for remote file */
          return this.client.GetFileSize(filename);
        } catch (System.Exception) {
          return 0L;
        }
      }
    }

    private class TextMode : Mode {
      private readonly string eol;
      private readonly ASCIIEncoding encoding = new ASCIIEncoding();

      public TextMode(Sftp client, ClientSession session, string eol) : base(client, session) => 
        this.eol = eol;

      public override void Upload(Stream stream, string pathname, long pos, bool append) {
        /* setup streams and files */
        byte[] handle = OpenFileForUpload(pathname, pos, append);

        /* setup reader */
        StreamReader reader = new StreamReader(stream);

        /* fire progress event */
        long transferred = 0L;
        long total = stream.Length;
        DateTime t = System.DateTime.Now;

        try {
          string line = reader.ReadLine();

          /* read a line of text from local file */
          while (line != null) {
            /* convert string into a byte array */
            byte[] packet = this.encoding.GetBytes(line + this.eol);

            /* write the packet to remote stream */
            session.Write(handle, packet, pos);
            pos += packet.Length;
            transferred += packet.Length;

            /* fire event */
            client.progressHandler(client, new SftpProgressEventArgs(pathname, transferred, total, SftpProgressEventArgs.UPLOAD));

            /* get to next line */
            line = reader.ReadLine();
          }

          /* notify listeners that transfer is complete */
          TimeSpan ts = System.DateTime.Now.Subtract(t);
          this.client.uploadHandler(this.client, new SftpUploadEventArgs(pathname, transferred, (long) ts.TotalMilliseconds));
        } finally {
          session.Close(handle);
        }
      }

      public override void Download(Stream stream, string pathname, long pos) {

        byte[] handle = OpenFileForDownload(pathname);
        
        /* setup output stream */
        StreamWriter writer = new StreamWriter(stream);

        /* fire progress event */
        long transferred = 0L;
        long total = GetFileSize(pathname);

        DateTime t = DateTime.Now;

        try {
          for(SshFxpData packet = session.Read(handle, pos, client.BlockSize);
              packet != null;
              packet = session.Read(handle, pos, client.BlockSize))
          {
            /* convert data into text and replace the server EOL with 
             * correct local system EOL if necessary. */
            string line = encoding.GetString(packet.Data).Replace(eol, writer.NewLine);

            /* write the line to local stream */
            writer.Write(line);
            pos += packet.Data.Length;
            transferred += line.Length;

            /* fire progress event */
            client.progressHandler(client, new SftpProgressEventArgs(pathname, transferred, total, SftpProgressEventArgs.DOWNLOAD));
          }

          /* clean up the buffer */
          writer.Flush();
          stream.Flush();

          /* notify listeners that transfer is complete */
          TimeSpan ts = System.DateTime.Now.Subtract(t);
          client.downloadHandler(client, new SftpDownloadEventArgs(pathname, transferred, (long) ts.TotalMilliseconds));
        } finally {
          /* close remote handle */
          session.Close(handle);
        }
      }

      protected override void SetupDownloadFlags(SshFxpOpen request) {
        if (request is SshFxpOpen5) {
          /* open existing file in text mode; read data and attributes */
          (request as SshFxpOpen5).Flags  = SshFxpOpen5.SSH_FXF_OPEN_EXISTING | SshFxpOpen5.SSH_FXF_ACCESS_TEXT_MODE;
          (request as SshFxpOpen5).Access = 129L;
        } else {
          request.Flags = SshFxpOpen.SSH_FXF_READ | SshFxpOpen.SSH_FXF_TEXT;
        }
      }

      protected override void SetupUploadFlags(SshFxpOpen request, long pos, bool append) {
        if (request is SshFxpOpen5) {
          long modes = pos == 0L ? SshFxpOpen5.SSH_FXF_CREATE_TRUNCATE : SshFxpOpen5.SSH_FXF_OPEN_OR_CREATE;
          (request as SshFxpOpen5).Flags  = modes | (append ? SshFxpOpen5.SSH_FXF_ACCESS_APPEND_DATA : 0L) | SshFxpOpen5.SSH_FXF_ACCESS_TEXT_MODE;
          (request as SshFxpOpen5).Access = 258L | (append ? 4L : 0L);
        } else {
          request.Flags = SshFxpOpen.SSH_FXF_WRITE | SshFxpOpen.SSH_FXF_CREAT | SshFxpOpen.SSH_FXF_TEXT |
            (append ? SshFxpOpen.SSH_FXF_APPEND : pos == 0L ? SshFxpOpen.SSH_FXF_TRUNC : 0L);
        }
      }
    }

    private class BinaryMode : Mode {
      public BinaryMode(Sftp client, ClientSession session) : base(client, session) {}

      public override void Upload(Stream stream, string pathname, long pos, bool append) {
        /* setup streams and files */
        byte[] handle = OpenFileForUpload(pathname, pos, append);

        byte[] data = new byte[client.BlockSize];

        /* fire progress event */
        long transferred = 0L;
        long total = stream.Length;
        DateTime t = DateTime.Now;

        try {
          int n = stream.Read(data, 0, data.Length);

          /* read a block of data from local file */
          while (n > 0) {
            /* write only the bytes that were read */
            if (n != data.Length) {
              byte[] last = new byte[n];
              Array.Copy(data, 0, last, 0, last.Length);
              session.Write(handle, last, pos);
            } else {
              session.Write(handle, data, pos);
            }

            /* set pos for next write */
            pos += n;
            transferred += n;

            /* fire event */
            client.progressHandler(client, new SftpProgressEventArgs(pathname, transferred, total, SftpProgressEventArgs.UPLOAD));

            n = stream.Read(data, 0, data.Length);
          }

          /* notify listeners that transfer is complete */
          TimeSpan ts = DateTime.Now.Subtract(t);
          this.client.uploadHandler(this.client, new SftpUploadEventArgs(pathname, transferred, (long) ts.TotalMilliseconds));
        } finally {
          session.Close(handle);
        }
       }

      public override void Download(Stream stream, string pathname, long pos) {
        byte[] handle = OpenFileForDownload(pathname);
        
        /* fire progress event */
        long transferred = 0;
        long total = GetFileSize(pathname);

        DateTime t = DateTime.Now;

        try {
          for (SshFxpData packet = session.Read(handle, pos, client.BlockSize); 
               packet != null;
               packet = session.Read(handle, pos, client.BlockSize))
          {
            stream.Write(packet.Data, 0, packet.Data.Length);
            pos += packet.Data.Length;
            transferred += packet.Data.Length;

            /* fire event */
            client.progressHandler(client, new SftpProgressEventArgs(pathname, transferred, total, SftpProgressEventArgs.DOWNLOAD));
          }

          /* clean up the buffer */
          stream.Flush();

          /* notify listeners that transfer is complete */
          TimeSpan ts = DateTime.Now.Subtract(t);
          client.downloadHandler(client, new SftpDownloadEventArgs(pathname, transferred, (long) ts.TotalMilliseconds));
        } finally {
          /* close remote handle */
          session.Close(handle);
        }
      }

      protected override void SetupDownloadFlags(SshFxpOpen request) {
        if (request is SshFxpOpen5) {
          (request as SshFxpOpen5).Flags  = SshFxpOpen5.SSH_FXF_OPEN_EXISTING;
          (request as SshFxpOpen5).Access = 129L;
        } else {
          request.Flags = SshFxpOpen.SSH_FXF_READ;
        }
      }

      protected override void SetupUploadFlags(SshFxpOpen request, long pos, bool append) {
        if (request is SshFxpOpen5) {
          /* open modes */
          long modes = pos == 0L ? SshFxpOpen5.SSH_FXF_CREATE_TRUNCATE : SshFxpOpen5.SSH_FXF_OPEN_OR_CREATE;

          /* append? */
          if (append) {
            modes |= SshFxpOpen5.SSH_FXF_ACCESS_APPEND_DATA;
          }
          
          /* default access */
          long access = 258L;

          (request as SshFxpOpen5).Flags  = modes;
          (request as SshFxpOpen5).Access = access | (append ? 4L : 0L);
          return;
        }

        long flags = SshFxpOpen.SSH_FXF_WRITE | SshFxpOpen.SSH_FXF_CREAT;

        if (append) {
          flags |= SshFxpOpen.SSH_FXF_APPEND;
        } else if (pos == 0L) {
          flags |= SshFxpOpen.SSH_FXF_TRUNC;
        }

        request.Flags = flags;
      }
    }
  }

}
