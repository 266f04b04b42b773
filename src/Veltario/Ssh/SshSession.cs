/*
 * Drives an interactive shell over one Ssh connection by turning each command into an SshTask,
 * queuing it on a shared SshScript and blocking until that task completes. Connect queues a task
 * that sends nothing and waits for the shell prompt before it opens the connection, so it returns
 * once that prompt has been seen. Each later command is queued behind the previous one with the
 * current terminator and prompt settings, and its captured response is returned. SendRaw and
 * SendNoWait write straight to the stream without queuing.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

using Veltario.Util;

namespace Veltario.Ssh
{
	public class SshSession
	{
		public const string DEFAULT_SHELL_PROMPT         = "$";
		public const string DEFAULT_COMMAND_TERMINATOR   = "\n";
		/// <summary>
		/// Any value of zero or below leaves the task's own timeout unchanged, as AddTask shows.
		/// </summary>
		private const long  DEFAULT_TIMEOUT              = -1;
		private readonly Ssh ssh;
		private readonly SshScript script;

		private string shellPrompt          = DEFAULT_SHELL_PROMPT;
		private bool   isShellPromptRegex   = false;
		private string commandTerminator    = DEFAULT_COMMAND_TERMINATOR;
		/// <summary>
		/// Text is encoded as ASCII, so characters outside that range do not reach the remote side
		/// as typed.
		/// </summary>
		private System.Text.ASCIIEncoding textEncoder =
			new System.Text.ASCIIEncoding();

		public SshSession(SshParameters parameters)
		{
			Assert.NotNull(parameters);
			ssh = new Ssh(parameters);
			script = new SshScript(ssh);
		}

		public SshSession(String hostname, String username, String password)
			: this(new SshParameters(hostname, username, password))
		{
		}

		public SshSession(string hostname, int port, string username,
			string password)
			: this(new SshParameters(hostname, port, username, password))
		{
		}

		public String ShellPrompt
		{
			get {return shellPrompt;}
			set
			{
				Assert.NotNull(value);
				shellPrompt = value;
			}
		}

		public String CommandTerminator
		{
			get {return commandTerminator;}
			set
			{
				Assert.NotNull(value);
				commandTerminator = value;
			}
		}

		public bool Debug
		{
			get {return ssh.Debug;}
			set {ssh.Debug = value;}
		}

		public TextWriter DebugStream
		{
			get {return ssh.DebugStream;}
			set
			{
				Assert.NotNull(value);
				ssh.DebugStream = value;
			}
		}

		public global::Veltario.Ssh.Ssh Ssh
		{
			get {return ssh;}
		}

		public void Connect(long timeout)
		{
			// Queued before the connection opens, so the task is already in the script when the
			// shell prompt arrives.
			SshTask firstTask = AddTask(shellPrompt, String.Empty,
				shellPrompt, isShellPromptRegex, timeout);
			ssh.Connect();
			Wait(firstTask);
		}

		public void Connect()
		{
			Connect(DEFAULT_TIMEOUT);
		}

		public void Disconnect()
		{
			ssh.Disconnect();
		}

		public void SendRaw(string data)
		{
			Assert.NotNull(data);
			Stream stream = ssh.GetStream();
			byte[] bytes = textEncoder.GetBytes(data);
			stream.Write(bytes, 0, bytes.Length);
			// Flushing sends the bytes at once instead of holding them in a buffer.
			stream.Flush();
		}

		private string SendWait(string startPrompt, string cmd, string prompt,
			bool regex, long timeout)
		{
			SshTask task = AddTask(startPrompt, cmd, prompt, regex, timeout);
			Wait(task);
			return task.Response;
		}

		private SshTask AddTask(string startPrompt, string cmd, string prompt,
      bool regex, long timeout)
		{
			SshTask task = new SshTask(startPrompt, cmd, prompt);
			task.Terminator = commandTerminator;
			task.IsStartPromptRegex = regex;
			// One flag covers both the start and end prompts, so both are matched the same way.
			task.IsEndPromptRegex = regex;
			if (timeout > 0) task.Timeout = timeout;
			script.AddTask(task);
			return task;
		}

		private void Wait(SshTask task)
		{
			// SshTask times only a running task; one waiting for its start prompt is timed here.
			for (long waited = 0; !task.IsComplete; waited += 500)
			{
				// Polls every 500 ms, and waited counts from the start of Wait, not from
				// activation: with Timeout 3000, an active task is cancelled on the seventh check,
				// when waited reaches 3000.
				if (task.IsActive && waited >= task.Timeout)
				{
					task.Cancel();
					throw new SshTaskTimeoutException(task);
				}
				Thread.Sleep(500);
			}
			// A task that times out on its own still ends the loop as complete, so it is reported
			// as a timeout here as well.
			if (task.IsTimedOut) throw new SshTaskTimeoutException(task);
		}

		public string SendWait(string command, string prompt, bool regex,
      long timeout)
		{
      // An empty start prompt means the command is sent as soon as the task becomes active,
      // without waiting for a prompt.
      return SendWait(String.Empty, command, prompt, regex, timeout);
		}

		public string SendWait(string command, string prompt)
		{
			return SendWait(command, prompt, false, DEFAULT_TIMEOUT);
		}

		public string SendWait(string command, string prompt, bool regex)
		{
			return SendWait(command, prompt, regex, DEFAULT_TIMEOUT);
		}

		public string SendWait(string command, string prompt, long timeout)
		{
			return SendWait(command, prompt, false, timeout);
		}

		public void SendNoWait(string data)
		{
			// Written directly instead of queued, so it does not wait for earlier tasks to finish.
			SendRaw(data + commandTerminator);
		}

		public string Send(string command, long timeout)
		{
			return SendWait(command, shellPrompt, isShellPromptRegex,
				timeout);
		}

		public string Send(string command)
		{
			return Send(command, DEFAULT_TIMEOUT);
		}

		public void SetShellPrompt(string prompt, bool isRegex)
		{
			Assert.NotNull(prompt);
			this.shellPrompt = prompt;
			// Only tasks queued afterwards see the new prompt; tasks already queued keep the
			// values they were created with.
			this.isShellPromptRegex = isRegex;
		}
	}
}
