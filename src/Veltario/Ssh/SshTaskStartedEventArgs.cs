/*
 * Wraps a non-null task for the event raised when a task starts running.
 */
using System;
using Veltario.Util;

namespace Veltario.Ssh {
public class SshTaskStartedEventArgs : EventArgs {
  public SshTaskStartedEventArgs(SshTask task) {
    Assert.NotNull(task);

    _task = task;
  }

  public SshTask Task {
    get { return _task; }
  }

  private readonly SshTask _task;
}
}
