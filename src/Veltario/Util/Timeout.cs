/*
 * Fixes an end time on creation and reports whether it has passed. INFINITE never expires, and a
 * value below it fails the assertion.
 */
using System;
using System.Threading;

namespace Veltario.Util {
public class Timeout {
  // Methods

  public Timeout(long val) {
    Assert.GreaterOrEqual(val, INFINITE, "bad timeout value: " + val);

    _val = val;
    _endTime = (DateTime.Now + TimeSpan.FromMilliseconds((_val > INFINITE) ? _val : 0));
  }

  public bool IsOut {
    get { return _val != INFINITE && DateTime.Now > _endTime; }
  }

  public void WaitFor() {
    TimeSpan zero = TimeSpan.FromMilliseconds(0);
    TimeSpan diff;

    // Loops because waking just before the end time still leaves IsOut false.
    while (IsOut == false) {
      diff = (_endTime - DateTime.Now);
      Thread.Sleep(diff >= zero ? diff : zero);
    }
  }

  // Members

  private readonly long _val;
  private readonly DateTime _endTime;

  // Constants

  public const long INFINITE = -1;
}
}
