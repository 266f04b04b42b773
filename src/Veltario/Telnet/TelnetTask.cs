/*
 * One step of a TelnetScript: wait for the start prompt, send the command with its terminator,
 * collect the reply until the end prompt. A task goes PENDING, ACTIVE (subscribed to the client's
 * DataReceivedEvent, waiting for its start prompt and for the task before it), RUNNING (command
 * sent) and COMPLETE. When it runs it activates the task behind it, so that task sees the prompt
 * this one ends on; when it completes it starts that task at once if it has no start prompt. A
 * task times out when its turn has lasted Timeout ms; the tasks behind it then time out with it.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Telnet task: a command sent after a start prompt, ended by an end prompt.</p>
	/// </summary>
	public class TelnetTask
	{
		/// <summary>Task status: added, waiting for its start prompt, sent, ended.</summary>
		public const int PENDING = 0, ACTIVE = 1, RUNNING = 2, COMPLETE = 3;

		private const long TASK_TIMEOUT = 2 * 60 * 1000;
		private const int POLL_INTERVAL = 100;

		private readonly string name = null;
		private readonly string command;
		private Prompt startPrompt;
		private Prompt endPrompt;
		private int status = PENDING;
		private TelnetScript script = null;
		private TelnetTask previousTask = null;
		private TelnetTask nextTask = null;
		private string terminator = "\n";
		private long timeout = TASK_TIMEOUT;
		private bool timedOut = false;
		private Decoder decoder = null;
		private readonly StringBuilder response = new StringBuilder();
		private readonly StringBuilder lookahead = new StringBuilder();

		/// <summary>Creates a task; a null start prompt runs it as soon as its turn comes.</summary>
		public TelnetTask(string startPrompt, string command, string endPrompt) : this(null, startPrompt, command, endPrompt)
		{
		}

		/// <summary>Creates a named task; a null start prompt runs it as soon as its turn comes.</summary>
		public TelnetTask(string name, string startPrompt, string command, string endPrompt)
		{
			this.name = name;
			this.startPrompt = new Prompt(startPrompt);
			this.command = command;
			this.endPrompt = new Prompt(endPrompt);
		}

		/// <summary>Name of the task, looked up by TelnetScript.GetTask; null for a task made without one. </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>Prompt the task waits for before it sends its command. </summary>
		public string StartPrompt
		{
			get { return startPrompt.Value; }
		}

		/// <summary>Whether the start prompt is a regular expression. </summary>
		public bool StartPromptRegex
		{
			get { return startPrompt is RegexPrompt; }
			set { startPrompt = value ? new RegexPrompt(startPrompt.Value) : new Prompt(startPrompt.Value); }
		}

		/// <summary>Whether the end prompt is a regular expression. </summary>
		public bool EndPromptRegex
		{
			get { return endPrompt is RegexPrompt; }
			set { endPrompt = value ? new RegexPrompt(endPrompt.Value) : new Prompt(endPrompt.Value); }
		}

		/// <summary>Text sent after the command. </summary>
		public string Terminator
		{
			get { return terminator; }
			set { terminator = value; }
		}

		/// <summary>Milliseconds the task may last once its turn has come; 0 waits forever. </summary>
		public long Timeout
		{
			get { return timeout; }
			set { timeout = value; }
		}

		/// <summary>Script the task belongs to. </summary>
		public TelnetScript Script
		{
			get { return script; }
			set { script = value; }
		}

		/// <summary>Task before this one in the script. </summary>
		public TelnetTask PreviousTask
		{
			get { return previousTask; }
			set { previousTask = value; }
		}

		/// <summary>Task after this one in the script. </summary>
		public TelnetTask NextTask
		{
			get { return nextTask; }
			set { nextTask = value; }
		}

		/// <summary>Status of the task; an active task's clock starts.</summary>
		public int Status
		{
			get
			{
				lock ( this )
				{
					return status;
				}
			}
			set
			{
				lock ( this )
				{
					status = value;
				}
				if (value == ACTIVE)
				{
					Thread clock = new Thread(new ThreadStart(RunClock));
					clock.IsBackground = true;
					clock.Start();
				}
			}
		}

		/// <summary>Checks if the task has ended, by its end prompt, a failure or a timeout.</summary>
		public bool IsComplete()
		{
			return Status == COMPLETE;
		}

		/// <summary>Checks if the task ended by timing out.</summary>
		public bool IsTimedOut()
		{
			return timedOut;
		}

		/// <summary>Returns what the server sent after the command, up to and with the end prompt.</summary>
		public string GetResponse()
		{
			lock ( response )
			{
				return response.ToString();
			}
		}

		/// <summary>Handles the client's data: matches the start prompt, then the end prompt.</summary>
		public void OnTaskDataReceived(object sender, TelnetDataReceivedEventArgs e)
		{
			if (decoder == null)
			{
				decoder = script.Telnet.Encoding.GetDecoder();
			}
			char[] chars = new char[decoder.GetCharCount(e.Data, 0, e.Data.Length)];
			decoder.GetChars(e.Data, 0, e.Data.Length, chars, 0);

			int current = Status;
			if (current == ACTIVE)
			{
				lookahead.Append(chars);
				if (startPrompt.Match(lookahead.ToString()) && (previousTask == null || previousTask.IsComplete()))
				{
					lookahead.Length = 0;
					Execute();
				}
			}
			else if (current == RUNNING)
			{
				bool end;
				lock ( response )
				{
					response.Append(chars);
					end = endPrompt.Match(response.ToString());
				}
				if (end)
				{
					Complete();
				}
			}
		}

		/// <summary>Sends the command and its terminator; an empty command ends the task at once.</summary>
		public void Execute()
		{
			lock ( this )
			{
				if (status == RUNNING || status == COMPLETE)
				{
					return;
				}
				status = RUNNING;
			}
			ActivateNext();
			script.FireTaskStartedEvent(this, new TelnetTaskStartedEventArgs(this));
			if (command == String.Empty)
			{
				Complete();
				return;
			}
			try
			{
				byte[] bytes = script.Telnet.Encoding.GetBytes(command + terminator);
				script.Telnet.GetOutputStream().Write(bytes, 0, bytes.Length);
			}
			catch (Exception ex)
			{
				script.FireTaskFailedEvent(this, new TelnetTaskFailedEventArgs(this, ex));
				Complete();
			}
		}

		/// <summary>Ends the task, then times out the tasks behind it or lets the next one start.</summary>
		private void Complete()
		{
			lock ( this )
			{
				if (status == COMPLETE)
				{
					return;
				}
				status = COMPLETE;
			}
			script.Telnet.DataReceivedEvent -= new Telnet.DataReceivedEventHandler(OnTaskDataReceived);
			script.FireTaskEndedEvent(this, new TelnetTaskEndedEventArgs(this));
			if (timedOut)
			{
				if (nextTask != null)
				{
					nextTask.timedOut = true;
					nextTask.Complete();
				}
				return;
			}
			lock ( script )
			{
				ActivateNext();
				if (nextTask != null && nextTask.StartPrompt == null)
				{
					nextTask.Execute();
				}
			}
		}

		/// <summary>Subscribes the next task, if still pending, so it sees the prompt this one ends on.</summary>
		private void ActivateNext()
		{
			lock ( script )
			{
				if (nextTask != null && nextTask.Status == PENDING)
				{
					nextTask.Status = ACTIVE;
					script.Telnet.DataReceivedEvent += new Telnet.DataReceivedEventHandler(nextTask.OnTaskDataReceived);
				}
			}
		}

		/// <summary>Counts the time of the task's turn (the task before it complete) until it ends.</summary>
		private void RunClock()
		{
			long waited = 0;
			while (!IsComplete())
			{
				Thread.Sleep(POLL_INTERVAL);
				if (previousTask == null || previousTask.IsComplete())
				{
					waited += POLL_INTERVAL;
				}
				if (timeout > 0 && waited >= timeout)
				{
					lock ( this )
					{
						if (status == COMPLETE)
						{
							return;
						}
						timedOut = true;
					}
					script.FireTaskFailedEvent(this, new TelnetTaskFailedEventArgs(this, new TelnetTaskTimeoutException(this)));
					Complete();
				}
			}
		}

		/// <summary>Plain prompt: matches the end of the text, trailing white space ignored.</summary>
		private class Prompt
		{
			public readonly string Value;

			public Prompt(string value)
			{
				Value = value;
			}

			public virtual bool Match(string text)
			{
				return Value == null || Value.Length == 0 || text.TrimEnd().EndsWith(Value.TrimEnd());
			}
		}

		/// <summary>Regular expression prompt: matches anywhere in the text.</summary>
		private class RegexPrompt : Prompt
		{
			private readonly Regex regex;

			public RegexPrompt(string value) : base(value)
			{
				regex = new Regex(value);
			}

			public override bool Match(string text)
			{
				return regex.IsMatch(text);
			}
		}
	}
}
