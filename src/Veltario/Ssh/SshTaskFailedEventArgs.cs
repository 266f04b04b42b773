/*
 * Wraps a non-null task together with the non-null exception that made it fail, for the
 * task-failed event.
 */
using System;
using Veltario.Util;

namespace Veltario.Ssh {
public class SshTaskFailedEventArgs : EventArgs {
  public SshTaskFailedEventArgs(SshTask task, Exception exception) {
    Assert.NotNull(task);
    Assert.NotNull(exception);

    _task = task;
    _exception = exception;
  }

  public SshTask Task {
    get { return _task; }
  }

  public Exception Exception {
    get { return _exception; }
  }

  private readonly SshTask _task;
  private readonly Exception _exception;
}
}
