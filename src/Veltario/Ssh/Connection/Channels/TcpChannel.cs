/*
 * Builds SSH TCP forwarding channels in both directions, sharing TcpRequestData, which carries a
 * target and an originator host and port pair in wire order. For direct-tcpip, Create wraps that
 * data in a request the connection runs: it sends a channel-open message and blocks until a
 * confirmation, failure or cancel arrives, then returns the channel or throws. For
 * forwarded-tcpip, the handler accepts incoming open requests only for ports registered beforehand
 * through its indexer, and gives each channel to that port's RemotePort.
 */
using System;
using System.IO;
using Veltario.Ssh.Connection;
using Veltario.Ssh.Connection.Messages;
using Veltario.Ssh.Util;
using Veltario.Util;

namespace Veltario.Ssh.Connection.Channels {
public class TcpChannel : Channel {
  #region TcpRequestData

  public class TcpRequestData {
    // construction
    public static TcpRequestData RestoreFrom(byte[] data) {
      SshMemoryReader reader = new SshMemoryReader(data);

      try {
        String host           = reader.ReadString();
        int    port           = (int) reader.ReadUint32();

        String originatorHost = reader.ReadString();
        int originatorPort    = (int) reader.ReadUint32();

        return new TcpRequestData(host, port, originatorHost, originatorPort);
      }
      catch (IOException) {
        return new TcpRequestData(String.Empty, 0, String.Empty, 0);
      }
    }

    // methods
    public TcpRequestData(String host, int port, String originatorHost, int originatorPort) {
      Assert.NotNull(host);
      Assert.NotNull(originatorHost);

      _host           = host;
      _port           = port;
      _originatorHost = originatorHost;
      _originatorPort = originatorPort;
    }

    public String Host {
      get { return _host; }
    }

    public int Port {
      get { return _port; }
    }

    public String OriginatorHost {
      get { return _originatorHost; }
    }

    public int OriginatorPort {
      get { return _originatorPort; }
    }

    public byte[] ToArray() {
      SshMemoryWriter writer = new SshMemoryWriter();

      try {
        writer.WriteString(_host);
        writer.WriteUint32(_port);

        writer.WriteString(_originatorHost);
        writer.WriteUint32(_originatorPort);

        return writer.ToArray();
      }
      catch (IOException) {
        return new byte[0];
      }
    }

    // members
    private readonly String _host;
    private readonly int _port;

    private readonly String _originatorHost;
    private readonly int _originatorPort;
  }

  #endregion

  #region DirectTcpOpenRequest

  protected class DirectTcpOpenRequest : Connection.ChannelOpenRequest {
    public DirectTcpOpenRequest(long windowSize, long packetSize, TcpRequestData data) {
      Assert.NotNull(data);

      _windowSize = windowSize;
      _packetSize = packetSize;
      _data = data;
    }

    /// <summary>
    /// Resets the flag, stores the connection OnConfirmation needs, sends the open message and
    /// waits on the flag. Any of OnConfirmation, OnFailure or Cancel sets the flag and ends the
    /// wait, but only OnConfirmation sets _channel, so the other two end in a ConnectionException.
    /// </summary>
    public Channel Run(long localNo, Connection connection) {
      Assert.NotNull(connection);

      lock (_waitForChannel) {
        _waitForChannel.Value = false;

        // Kept because OnConfirmation builds the channel parameters from this message together
        // with the server's reply.
        _open = new SshMsgChannelOpen("direct-tcpip", localNo, _windowSize, _packetSize, _data.ToArray());

        _connection = connection;

        // Cleared so a channel from an earlier run of this request cannot be returned if this run
        // fails.
        _channel = null;

        _connection.SendMessage(_open);

        _waitForChannel.WaitUntilTrue(0);

        if (_channel == null)
          throw new ConnectionException("channel open failure");

        return _channel;
      }
    }

    /// <summary>
    /// Ends a pending wait in Run without a channel, which makes Run throw.
    /// </summary>
    public void Cancel() {
      _waitForChannel.Value = true;
    }

    public Channel OnConfirmation(SshMsgChannelOpenConfirmation response) {
      Assert.NotNull(response);

      lock (_waitForChannel) {
        // A reply is only valid while Run is waiting, that is while the flag is still false.
        Assert.Truth(_waitForChannel.IsFalse, "request wasn't send");

        Parameters parameters = Parameters.CreateClientParameters(_open, response);

        // Assigned before the flag is set, so Run finds the channel as soon as its wait ends.
        _channel = new TcpChannel(parameters, _connection, _data);

        _waitForChannel.Value = true;

        return _channel;
      }
    }

    public void OnFailure(SshMsgChannelOpenFailure response) {
      Assert.NotNull(response);

      lock (_waitForChannel) {
        Assert.Truth(_waitForChannel.IsFalse, "request wasn't send");

        _waitForChannel.Value = true;
      }
    }

    private readonly long _windowSize;
    private readonly long _packetSize;
    private readonly TcpRequestData _data;
    private readonly BooleanLock _waitForChannel = new BooleanLock(false);

    private SshMsgChannelOpen _open = null;
    private Connection _connection = null;
    private Channel _channel = null;
  }

  #endregion

  // construction
  public static TcpChannel Create(long windowSize, long packetSize, String host, int port, String originatorHost, int originatorPort, Connection connection) {
    Assert.NotNull(host);
    Assert.NotNull(originatorHost);
    Assert.NotNull(connection);

    TcpRequestData data = new TcpRequestData(host, port, originatorHost, originatorPort);

    DirectTcpOpenRequest request = new DirectTcpOpenRequest(windowSize, packetSize, data);

    // The cast relies on the request producing a TcpChannel, as OnConfirmation does.
    return (TcpChannel) connection.RequestChannel(request);
  }

  // methods
  internal TcpChannel(Parameters parameters, Connection connection, TcpRequestData data) : base(parameters, connection) {
    Assert.NotNull(data);

    _data = data;
  }

  public String Host {
    get { return _data.Host; }
  }

  public int Port {
    get { return _data.Port; }
  }

  public String OriginatorHost {
    get { return _data.OriginatorHost; }
  }

  public int OriginatorPort {
    get { return _data.OriginatorPort; }
  }

  private readonly TcpRequestData _data;

  #region ForwardedTcpOpenHandler

  public class ForwardedTcpOpenHandler : Connection.ChannelOpenRequestHandler {
    public ForwardedTcpOpenHandler(long windowSize, long packetSize) {
      _windowSize = windowSize;
      _packetSize = packetSize;
    }

    public String ChannelType {
      get { return "forwarded-tcpip"; }
    }

    /// <summary>
    /// Replies with this handler's own window and packet sizes and echoes the peer's sender channel
    /// alongside localNo. The channel reaches its RemotePort before the confirmation is sent. A
    /// port not registered here gets a ConnectionException and no confirmation.
    /// </summary>
    public Channel OpenChannel(SshMsgChannelOpen request, long localNo, Connection connection) {
      SshMsgChannelOpenConfirmation confirm = new SshMsgChannelOpenConfirmation(request.SenderChannel, localNo, _windowSize, _packetSize, new byte[0]);
      Parameters parameters = Parameters.CreateServerParameters(request, confirm);
      TcpChannel.TcpRequestData data = TcpChannel.TcpRequestData.RestoreFrom(request.Data);

      lock (_ports) {
        int port = data.Port;

        if (ContainsPort(port)) {
          TcpChannel channel = new TcpChannel(parameters, connection, data);

          this[port].PutChannel(channel);

          connection.SendMessage(confirm);

          return channel;
        }
        else
          throw new ConnectionException("unexpected open channel request");
      }
    }

    /// <summary>
    /// The getter asserts the port is registered. The setter uses Hashtable.Add, which throws
    /// ArgumentException for a port already present, so call RemovePort before replacing one.
    /// </summary>
    public RemotePort this[int port] {
      get {
        Assert.Truth(ContainsPort(port), "bad port: " + port);

        return (RemotePort) _ports[port];
      }
      set {
        Assert.NotNull(value);

        _ports.Add(port, value);
      }
    }

    public bool ContainsPort(int port) {
      return _ports.Contains(port);
    }

    public void RemovePort(int port) {
      _ports.Remove(port);
    }

    private readonly long _windowSize;
    private readonly long _packetSize;
    private readonly System.Collections.IDictionary _ports = new System.Collections.Hashtable();
  }

  #endregion
}
}
