/*
 * Opens an SSH connection using the inherited host, port, timeout and credentials. It then opens
 * one session on it, starts the sftp subsystem there and hands out that session's stream for the
 * SFTP protocol to use.
 */
using System;
using System.IO;
using Veltario.Ssh.Connection;
using Veltario.Ssh.Connection.Channels;
using Veltario.Util;

namespace Veltario.Sftp {
public class SshTransport : Transport {
  public SshTransport() {
    port = DEFAULT_PORT;
  }

  #region Transport

  public override void Start() {
    ConnectionParameters parameters = new ConnectionParameters(hostname, port, timeout);
    User user = new User(username, password);

    // Set logger debug level if the debugging is on.
    Ssh.Connection.ConnectionConfiguration configuration = new Ssh.Connection.ConnectionConfiguration();

    if (debug)
      configuration.LoggerLevel = Logger.Level.FINE;

    _connection = ConnectionClient.Create(parameters, user, configuration);

    _session = _connection.OpenSession();

    _session.StartSubsystem(SUBSYSTEM, false);
    started = true;
  }

  public override void Stop() {
    started = false;

    // Each field is checked on its own, so Stop also runs after a Start that failed part way, for
    // example once the connection exists but before the session does.
    if (_session != null)
      _session.Dispose();

    if (_connection != null)
      _connection.Dispose();
  }

  /// <summary>
  /// _session stays null until Start has run, so calling this first throws a
  /// NullReferenceException.
  /// </summary>
  public override Stream GetStream() {
    return _session.GetStream();
  }

  #endregion

  private ConnectionClient _connection = null;
  private SessionClient    _session = null;

  private const String SUBSYSTEM = "sftp";

  public const int DEFAULT_PORT = 22;
}
}
