/*
 * Drives one command of a scripted shell session through the PENDING, ACTIVE, RUNNING and COMPLETE
 * states. While active it listens to the script's SSH data, waiting for the start prompt and for
 * the script to report the previous task done; it then writes the command and runs. While running
 * it gathers output until the end prompt follows the echoed line, and a background thread polls
 * for the timeout.
 */
using System;
using System.Threading;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using Veltario.Util;

namespace Veltario.Ssh {
public class SshTask {
  // methods
  public SshTask(String name, String startPrompt, String command, String endPrompt) {
    Assert.NotNull(name);
    Assert.NotNull(command);
    Assert.NotNull(endPrompt);

    _name = name;
    _startPrompt = new Prompt(startPrompt);
    _command = command;
    _endPrompt = new Prompt(endPrompt);
  }

  public SshTask(String startPrompt, String command, String endPrompt) : this(String.Empty, startPrompt, command, endPrompt) {}

  public SshScript Script {
    get { return _script; }
    set {
      Assert.NotNull(value);

      _script = value;
    }
  }

  public String Name {
    get { return _name; }
  }

  public String StartPrompt {
    get { return _startPrompt.Value; }
  }

  public bool IsStartPromptRegex {
    get { return _startPrompt is RegexPrompt; }
    set { _startPrompt = value ? (Prompt) new RegexPrompt(_startPrompt.Value) : new Prompt(_startPrompt.Value); }
  }

  public String EndPrompt {
    get { return _endPrompt.Value; }
  }

  public bool IsEndPromptRegex {
    get { return _endPrompt is RegexPrompt; }
    set { _endPrompt = value ? (Prompt) new RegexPrompt(_endPrompt.Value) : new Prompt(_endPrompt.Value); }
  }

  public String Command {
    get { return _command; }
  }

  public String Terminator {
    get { return _terminator; }
    set {
      Assert.NotNull(value);

      _terminator = value;
    }
  }

  /// <summary>
  /// Every assignment runs the new state's side effects, even when the value is unchanged. ACTIVE,
  /// RUNNING and COMPLETE all go through Script, so Script must be set first.
  /// </summary>
  public int Status {
    get { return _status; }
    set {
      _status = value;

      switch (_status) {
        case ACTIVE:
          _script.Ssh.SshDataEvent += new Ssh.SshDataEventHandler(OnData);

          break;

        case RUNNING:
          _script.FireTaskStarted(this);

          new Thread(new ThreadStart(DoRun)).Start();

          break;

        case COMPLETE:
          _script.Ssh.SshDataEvent -= new Ssh.SshDataEventHandler(OnData);
          _script.FireTaskEnded(this);

          break;
      }
    }
  }

  public bool IsPending {
    get { return _status == PENDING; }
  }

  public bool IsActive {
    get { return _status == ACTIVE; }
  }

  public bool IsRunning {
    get { return _status == RUNNING; }
  }

  public bool IsComplete {
    get { return _status == COMPLETE; }
  }

  public long Timeout {
    get { return _timeout; }
    set { _timeout = value; }
  }

  public bool IsTimedOut {
    get { return _isTimedOut; }
  }

  public String Response {
    get { return _response.ToString(); }
  }

  private void OnData(Object sender, SshDataEventArgs e) {
    Assert.NotNull(e);

    if (IsActive) {
      _lookahead.Append(e.Data);

      // Both conditions must hold at once, and until they do the lookahead keeps growing with each
      // chunk.
      if (_startPrompt.Match(_lookahead.ToString()) && _script.IsPreviousCompleted(this)) {
        _lookahead.Remove(0, _lookahead.Length);
        this.Execute();
      }
    }
    else if (IsRunning) {
      _response.Append(e.Data);

      // The first line is the echo of the command, which may hold the prompt's text.
      String response = _response.ToString();
      int echo = response.IndexOf('\n');

      // With end prompt "$ ", the data "echo $ " alone does not complete the task. It completes
      // once "echo $ \nhi\nuser$ " has arrived, because only "hi\nuser$ " is tested.
      if (echo >= 0 && _endPrompt.Match(response.Substring(echo + 1)))
        Status = COMPLETE;
    }
  }

  public void Execute() {
    _script.SetNextActive(this);

    // An empty command sends nothing and completes at once, firing TaskEnded without TaskStarted.
    if (_command != String.Empty) {
      Status = RUNNING;

      // ASCII encoding turns any character outside that range into a question mark.
      ASCIIEncoding encoder = new ASCIIEncoding();
      byte[] bytes = encoder.GetBytes(_command + _terminator);

      Stream output = _script.Ssh.GetStream();

      try {
        output.Write(bytes, 0, bytes.Length);
        output.Flush();
      }
      catch (Exception ex) {
        _script.FireTaskFailed(this, ex);

        Status = COMPLETE;
      }
    }
    else
      Status = COMPLETE;
  }

  public void Cancel() {
    Status = COMPLETE;
  }

  /// <summary>
  /// Counts only slept time, so the default 120000 ms timeout fires after the 120th one-second
  /// sleep. A timeout of zero or less never fires.
  /// </summary>
  private void DoRun() {
    long count = 0;

    while (IsRunning) {
      Thread.Sleep((int) POLL_INTERVAL);

      count += POLL_INTERVAL;

      // if timeout is set then check for timeout
      if (_timeout > 0 && count >= _timeout) {
        _isTimedOut = true;

        _script.FireTaskTimeout(this);

        Cancel();
      }
    }
  }

  // types
  private class Prompt {
    // methods
    public Prompt(String val) {
      _val = val;
    }

    public virtual bool Match(String str) {
      Assert.NotNull(str);

      // A null or empty prompt matches anything; otherwise "$ " matches "user$ " but not "user$
      // ls".
      return (_val == null ? true : (_val == String.Empty ? true : str.EndsWith(_val)));
    }

    // properties
    public String Value {
      get { return _val; }
    }

    // members
    protected readonly String _val;
  }

  private class RegexPrompt : Prompt {
    // methods
    public RegexPrompt(String val) : base(val) {
      // An empty pattern becomes ".*", which matches anything. IsMatch searches the whole text, so
      // a pattern needs a trailing $ anchor to match only at the end.
      _regex = new Regex(val.Length > 0 ? val : ".*");
    }

    public override bool Match(String str) {
      return _regex.IsMatch(str);
    }

    // members
    private readonly Regex _regex;
  }

  // members
  private readonly String _name;
  private readonly String _command;
  private int _status = PENDING;

  private SshScript _script = null;

  private Prompt _startPrompt = null;
  private Prompt _endPrompt = null;

  private String _terminator = "\n";

  private long _timeout = TASK_TIMEOUT;
  private bool _isTimedOut = false;

  private readonly StringBuilder _response = new StringBuilder();
  private readonly StringBuilder _lookahead = new StringBuilder();

  // constants
  public const int PENDING = 0;
  public const int ACTIVE = 1;
  public const int RUNNING = 2;
  public const int COMPLETE = 3;

  private const String TERMINATOR = "\n";
  private const long TASK_TIMEOUT = 2 * 60 * 1000;
  private const long POLL_INTERVAL = 1000;
}
}
