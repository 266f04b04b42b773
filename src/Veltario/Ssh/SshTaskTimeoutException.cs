/*
 * An exception for a task that hit its timeout; its message states that timeout in milliseconds.
 */
namespace Veltario.Ssh {
public class SshTaskTimeoutException : SshException {
  public SshTaskTimeoutException(SshTask task) : base("Exceeded task timeout of " + task.Timeout + " ms waiting for end prompt.") {
    _task = task;
  }

  public SshTask Task {
    get { return _task; }
  }

  private readonly SshTask _task;
}
}
