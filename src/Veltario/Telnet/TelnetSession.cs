/*
 * Drives a telnet login and command exchange over a Telnet connection by queueing prompt-and-reply
 * tasks on a TelnetScript and polling them until they finish. Connect copies the session's
 * settings onto a Telnet, hooks handlers that refuse every option the server offers, and queues
 * the login tasks. It then opens the socket and waits for the last task. Send and SendWait each
 * queue one more task and block until it completes or times out. The script exists only between
 * Connect and Disconnect, so the sending methods need a connected session.
 */
using System;
using System.IO;
using System.Threading;

namespace Veltario.Telnet
{
	/// <summary>
	/// TelnetSession
	/// </summary>
	[Serializable]
	public class TelnetSession
	{		
		/// <summary>
		/// Chains to the two-argument constructor with the standard telnet port 23; no username or
		/// password is set, so Connect(Telnet) queues no login tasks unless they are given later
		/// through the properties.
		/// </summary>
		public TelnetSession(string host) : this(host, 23) {}

		public TelnetSession(string hostname, int port)
		{
			this.hostname = hostname;
			this.port = port;				
		}

		public TelnetSession(string hostname, string username, string password, int port)
		{
			this.hostname = hostname;
			this.username = username;
			this.password = password;
			this.port = port;
		}

		/******************************  Methods  *************************************/

		public Telnet GetTelnet()
		{
			return this.telnet;
		}
		
		/// <summary>
		/// Disconnect runs first because it sets telnet to null; the new Telnet is then connected
		/// with the session's current settings and handlers.
		/// </summary>
		public void SetTelnet(Telnet telnet)
		{
			this.Disconnect();
			this.telnet = telnet;
			this.Connect(this.telnet);
		}

		/// <summary>
		/// Holds the session lock for the whole login, so no Send can queue a task until the last
		/// login task has finished or timed out.
		/// </summary>
		public void Connect(Telnet telnet)
		{
			lock(this)
			{				
				this.telnet = telnet;
				// Debug, DebugStream and Encoding are copied once here; only DebugStream and
				// Encoding are forwarded again by their setters, so a later change of Debug does
				// not reach this Telnet.
				this.telnet.LicenseKey = this.licenseKey;
				this.telnet.Debug = this.Debug;
				this.telnet.DebugStream = this.DebugStream;
				this.telnet.Encoding = this.Encoding;

				// A telnet server waits for answers to its option offers before it sends a login prompt.
				this.telnet.DoOptionEvent += new Telnet.DoOptionEventHandler(OnDoOption);
				this.telnet.WillOptionEvent += new Telnet.WillOptionEventHandler(OnWillOption);

				// A new script replaces any earlier one, so tasks queued for a previous connection
				// are dropped.
				this.script = new TelnetScript(this.telnet);

				// The task chain follows the null fields. With username "root" and password "pw"
				// the login task waits for "login:", sends "root" and expects "Password:", then
				// the password task sends "pw" and expects "$". With only a username, one task
				// expects the shell prompt directly. With neither, nothing is queued.
				if (this.username != null && this.password != null)
				{
					if (this.sendBeforeLoginPrompt != null)
					{
						// Waits for the login prompt, sends the extra text, and expects the login
						// prompt again, so the username task that follows starts from a fresh
						// prompt.
						TelnetTask tasksbl = new TelnetTask(this.LoginPrompt, this.sendBeforeLoginPrompt, this.LoginPrompt);
						tasksbl.Terminator = this.commandTerminator;
						tasksbl.StartPromptRegex = this.loginPromptRegex;
						tasksbl.EndPromptRegex = this.loginPromptRegex;
						tasksbl.Timeout = this.SessionTimeout;
						this.script.AddTask(tasksbl);
					}

					TelnetTask tasklp = new TelnetTask(this.LoginPrompt, this.username, this.PasswordPrompt);	
					tasklp.Terminator = this.commandTerminator;	
					tasklp.StartPromptRegex = this.loginPromptRegex;
					tasklp.EndPromptRegex = this.passwordPromptRegex;
					tasklp.Timeout = this.SessionTimeout;

					TelnetTask taskpp = new TelnetTask(this.PasswordPrompt, this.password, this.ShellPrompt);
					taskpp.Terminator = this.commandTerminator;
					taskpp.StartPromptRegex = this.passwordPromptRegex;
					taskpp.EndPromptRegex = this.shellPromptRegex;
					taskpp.Timeout = this.SessionTimeout;

					this.script.AddTask(tasklp);
					this.script.AddTask(taskpp);
				}
				else if (this.username == null && this.password != null)
				{
					if (this.sendBeforeLoginPrompt != null)
					{
						// Without a username the extra text is keyed to the password prompt
						// instead, since no login prompt is expected.
						TelnetTask tasksbl = new TelnetTask(this.PasswordPrompt, this.sendBeforeLoginPrompt, this.PasswordPrompt);
						tasksbl.Terminator = this.commandTerminator;
						tasksbl.StartPromptRegex = this.passwordPromptRegex;
						tasksbl.EndPromptRegex = this.passwordPromptRegex;
						tasksbl.Timeout = this.SessionTimeout;
						this.script.AddTask(tasksbl);
					}

					TelnetTask taskpp = new TelnetTask(this.PasswordPrompt, this.password, this.ShellPrompt);
					taskpp.Terminator = this.commandTerminator;
					taskpp.StartPromptRegex = this.passwordPromptRegex;
					taskpp.EndPromptRegex = this.shellPromptRegex;
					taskpp.Timeout = this.SessionTimeout;

					this.script.AddTask(taskpp);
				}
				else if (this.username != null && this.password == null)
				{
					if (this.sendBeforeLoginPrompt != null)
					{
						TelnetTask tasksbl = new TelnetTask(this.LoginPrompt, this.sendBeforeLoginPrompt, this.LoginPrompt);		
						tasksbl.Terminator = this.commandTerminator;
						tasksbl.StartPromptRegex = this.loginPromptRegex;
						tasksbl.EndPromptRegex = this.loginPromptRegex;
						tasksbl.Timeout = this.SessionTimeout;
						this.script.AddTask(tasksbl);
					}

					TelnetTask tasklp = new TelnetTask(this.LoginPrompt, this.username, this.ShellPrompt);
					tasklp.Terminator = this.commandTerminator;
					tasklp.StartPromptRegex = this.loginPromptRegex;
					tasklp.EndPromptRegex = this.shellPromptRegex;
					tasklp.Timeout = this.SessionTimeout;
					
					this.script.AddTask(tasklp);
				}

				// The tasks are queued before the socket opens, so they are all in place before
				// the reader thread starts handing on data.
				this.telnet.Connect();

				// Only the tail is polled, every 100 ms. It is the password task when one was
				// queued, otherwise the login task. If no tail is returned, Connect returns once
				// the socket is up.
				TelnetTask last = this.script.Tail;
				if (last != null)
				{
					while (!last.IsComplete())
					{
						Thread.Sleep(100);
					}

					if (last.IsTimedOut())
					{		
						throw new TelnetTaskTimeoutException(last);
					}
				}
			}//lock
		}//Connect

		/// <summary>
		/// Uses the arguments rather than the Username and Password fields, which stay unchanged;
		/// the host and port come from the session's fields.
		/// </summary>
		public void Connect(string username, string password)
		{
			lock(this)
			{						
				// A connection made before is closed, not left open behind the new one.
				this.Disconnect();
				// A new Telnet is built on each call, so settings made on an earlier Telnet do not
				// carry over except through the session's own fields.
				this.telnet = new Telnet(this.hostname, this.port);
				this.telnet.LicenseKey = this.licenseKey;
				this.telnet.Debug = this.Debug;
				this.telnet.DebugStream = this.DebugStream;
				this.telnet.Encoding = this.Encoding;

				this.telnet.DoOptionEvent += new Telnet.DoOptionEventHandler(OnDoOption);
				this.telnet.WillOptionEvent += new Telnet.WillOptionEventHandler(OnWillOption);

				this.script = new TelnetScript(this.telnet);

				if (username != null && password != null)
				{
					if (this.sendBeforeLoginPrompt != null)
					{
						TelnetTask tasksbl = new TelnetTask(this.LoginPrompt, this.sendBeforeLoginPrompt, this.LoginPrompt);
						tasksbl.Terminator = this.commandTerminator;
						tasksbl.StartPromptRegex = this.loginPromptRegex;
						tasksbl.EndPromptRegex = this.loginPromptRegex;
						tasksbl.Timeout = this.SessionTimeout;
						this.script.AddTask(tasksbl);
					}

					TelnetTask tasklp = new TelnetTask(this.LoginPrompt, username, this.PasswordPrompt);	
					tasklp.Terminator = this.commandTerminator;	
					tasklp.StartPromptRegex = this.loginPromptRegex;
					tasklp.EndPromptRegex = this.passwordPromptRegex;
					tasklp.Timeout = this.SessionTimeout;

					TelnetTask taskpp = new TelnetTask(this.PasswordPrompt, password, this.ShellPrompt);
					taskpp.Terminator = this.commandTerminator;
					taskpp.StartPromptRegex = this.passwordPromptRegex;
					taskpp.EndPromptRegex = this.shellPromptRegex;
					taskpp.Timeout = this.SessionTimeout;

					this.script.AddTask(tasklp);
					this.script.AddTask(taskpp);
				}
				else if (username == null && password != null)
				{
					if (this.sendBeforeLoginPrompt != null)
					{
						TelnetTask tasksbl = new TelnetTask(this.PasswordPrompt, this.sendBeforeLoginPrompt, this.PasswordPrompt);
						tasksbl.Terminator = this.commandTerminator;
						tasksbl.StartPromptRegex = this.passwordPromptRegex;
						tasksbl.EndPromptRegex = this.passwordPromptRegex;
						tasksbl.Timeout = this.SessionTimeout;
						this.script.AddTask(tasksbl);
					}

					TelnetTask taskpp = new TelnetTask(this.PasswordPrompt, password, this.ShellPrompt);
					taskpp.Terminator = this.commandTerminator;
					taskpp.StartPromptRegex = this.passwordPromptRegex;
					taskpp.EndPromptRegex = this.shellPromptRegex;	
					taskpp.Timeout = this.SessionTimeout;				
					
 					this.script.AddTask(taskpp);
				}
				else if (username != null && password == null)
				{
					if (this.sendBeforeLoginPrompt != null)
					{
						TelnetTask tasksbl = new TelnetTask(this.LoginPrompt, this.sendBeforeLoginPrompt, this.LoginPrompt);
						tasksbl.Terminator = this.commandTerminator;
						tasksbl.StartPromptRegex = this.loginPromptRegex;
						tasksbl.EndPromptRegex = this.loginPromptRegex;
						tasksbl.Timeout = this.SessionTimeout;
						this.script.AddTask(tasksbl);
					}

					TelnetTask tasklp = new TelnetTask(this.LoginPrompt, username, this.ShellPrompt);
					tasklp.Terminator = this.commandTerminator;
					tasklp.StartPromptRegex = this.loginPromptRegex;
					tasklp.EndPromptRegex = this.shellPromptRegex;
					tasklp.Timeout = this.SessionTimeout;			
					
					this.script.AddTask(tasklp);
				}

				this.telnet.Connect();

				TelnetTask last = this.script.Tail;
				if (last != null)
				{
					while (!last.IsComplete())
					{
						Thread.Sleep(100);
					}

					if (last.IsTimedOut())
					{		
						throw new TelnetTaskTimeoutException(last);
					}
				}
			}//lock
		}//Connect
		
		public string Send(string command)
		{
			return this.Send(command, -1);
		}

		/// <summary>
		/// The task has no start prompt: it sends the command at once and collects output until the
		/// shell prompt appears.
		/// </summary>
		public string Send(string command, int timeout)
		{
			lock(this)
			{
				TelnetTask task = new TelnetTask(null, command, this.shellPrompt);
				task.EndPromptRegex = this.shellPromptRegex;
				task.Terminator = this.commandTerminator;
				// Any timeout of zero or less falls back to SessionTimeout; Send("ls") passes -1
				// and so waits up to the default 120000.
				if (timeout > 0)
				{
					task.Timeout = timeout;
				}
				else
				{
					task.Timeout = this.SessionTimeout;
				}

				// script is set only by Connect and cleared by Disconnect, so this needs a
				// connected session.
				this.script.AddTask(task);

				// The session lock stays held while polling, so a second Send from another thread
				// waits until this task completes.
				while(!task.IsComplete())
				{
					Thread.Sleep(100);
				}

				if (task.IsTimedOut())
				{		
					throw new TelnetTaskTimeoutException(task);
				}

				return task.GetResponse();
			}//lock
		}//Send

		public string SendWait(string command, string prompt)
		{
			return this.SendWait(command, prompt, false, -1);
		}

		public string SendWait(string command, string prompt, bool regex)
		{
			return this.SendWait(command, prompt, regex, -1);
		}

		public string SendWait(string command, string prompt, int timeout)
		{
			return this.SendWait(command, prompt, false, timeout);
		}

		/// <summary>
		/// Like Send, but the end prompt is the caller's, matched as a regular expression only when
		/// regex is true; the overloads pass false and -1.
		/// </summary>
		public string SendWait(string command, string prompt, bool regex, int timeout)
		{
			lock(this)
			{
				TelnetTask task = new TelnetTask(null, command, prompt);
				task.EndPromptRegex = regex;
				task.Terminator = this.commandTerminator;
				if (timeout > 0)
				{
					task.Timeout = timeout;
				}
				else
				{
					task.Timeout = this.SessionTimeout;
				}

				this.script.AddTask(task);

				while(!task.IsComplete())
				{
					Thread.Sleep(100);
				}

				if (task.IsTimedOut())
				{		
					throw new TelnetTaskTimeoutException(task);
				}

				return task.GetResponse();
			}//lock
		}//SendWait		

		/// <summary>
		/// Writes the command and CR LF in the Telnet's encoding, ignoring CommandTerminator. No
		/// task is queued, so the output is not collected by any task.
		/// </summary>
		public void SendNoWait(string command)
		{
			lock(this)
			{
				TelnetOutputStream tos = this.telnet.GetOutputStream();				
				tos.PrintLn(command);
			}//lock
		}//SendNoWait

		/// <summary>
		/// Encodes with the session's Encoding and sends no terminator; Write doubles each 255 byte
		/// so the server reads it as data, not a command.
		/// </summary>
		public void SendRaw(string data)
		{
			lock(this)
			{
				TelnetOutputStream tos = this.telnet.GetOutputStream();
				byte[] bytes = this.Encoding.GetBytes(data);
				tos.Write(bytes, 0, bytes.Length);
			}//lock
		}//SendRaw

		/// <summary>
		/// Writes whether or not Debug is set, and needs a Telnet, which Disconnect clears.
		/// </summary>
		public void DebugMessage(string msg)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(msg);
			this.telnet.DebugStream.Write(bytes, 0, bytes.Length);
		}//DebugMessage

		/// <summary>
		/// Clearing both references means a later Send or SendWait needs a new Connect; the Telnet
		/// raises its own Disconnected event only if its socket was still open.
		/// </summary>
		public void Disconnect()
		{
			if (this.telnet != null)
			{
				this.telnet.Disconnect();
			}
			this.telnet = null;
			this.script = null;
		}//disconnect

		/******************************  Accessors  *************************************/

		public string SendBeforeLoginPrompt
		{
			get
			{
				lock(this)
				{
					return this.sendBeforeLoginPrompt;
				}
			}
			set
			{
				lock(this)
				{
					this.sendBeforeLoginPrompt = value;
				}
			}
		}//Set SendBeforeLoginPrompt

		public System.Text.Encoding Encoding
		{
			get
			{
				lock(this)
				{
					return this.encoding;
				}
			}
			// Forwarded to a live Telnet at once, so PrintLn in SendNoWait uses the new encoding
			// immediately.
			set
			{
				lock(this)
				{
					this.encoding = value;
					if(this.telnet != null) 
						this.telnet.Encoding = value;				
				}
			}			
		}//Encoding

		public string LicenseKey
		{
			get
			{				
				return this.licenseKey;				
			}
			set
			{				
				this.licenseKey = value;				
			}
		}

		/// <summary>
		/// The prompt fields are read only when Connect builds the login tasks, so changes take
		/// effect at the next Connect.
		/// </summary>
		public string LoginPrompt
		{
			get
			{
				lock(this)
				{
					return this.loginPrompt;
				}
			}
			set
			{
				lock(this)
				{
					this.loginPrompt = value;
				}
			}
		}//Set LoginPrompt

		public bool LoginPromptRegex
		{
			get
			{
				lock(this)
				{
					return this.loginPromptRegex;
				}
			}
			set
			{
				lock(this)
				{
					this.loginPromptRegex = value;
				}
			}
		}//Set LoginPromptRegex
	
		public string PasswordPrompt
		{
			get
			{
				lock(this)
				{
					return this.passwordPrompt;
				}
			}
			set
			{
				lock(this)
				{
					this.passwordPrompt = value;
				}
			}

		}//Set PasswordPrompt

		public bool PasswordPromptRegex
		{
			get
			{
				lock(this)
				{
					return this.passwordPromptRegex;
				}
			}
			set
			{
				lock(this)
				{
					this.passwordPromptRegex = value;
				}
			}
		}//Set PasswordPromptRegex

		/// <summary>
		/// Read by Send on every call, so a change applies to the next command without
		/// reconnecting.
		/// </summary>
		public string ShellPrompt
		{
			get
			{
				lock(this)
				{
					return this.shellPrompt;
				}
			}
			set
			{
				lock(this)
				{
					this.shellPrompt = value;
				}
			}

		}//Set ShellPrompt

		public bool ShellPromptRegex
		{				
			get
			{
				lock(this)
				{
					return this.shellPromptRegex;
				}
			}
			set
			{
				lock(this)
				{
					this.shellPromptRegex = value;
				}
			}
		}//Set ShellPromptRegex

		/// <summary>
		/// Given to every task built afterwards; tasks already queued keep the terminator they were
		/// built with.
		/// </summary>
		public string CommandTerminator
		{
			get
			{
				lock(this)
				{
					return this.commandTerminator;
				}
			}
			set
			{
				lock(this)
				{
					this.commandTerminator = value;
				}
			}

		}//Set CommandTerminator

		public string Username
		{
			get
			{
				lock(this)
				{
					return this.username;
				}
			}
			set
			{
				lock(this)
				{
					this.username = value;
				}
			}

		}//Set Username

		public string Password
		{
			get
			{
				lock(this)
				{
					return this.password;
				}
			}
			set
			{
				lock(this)
				{
					this.password = value;
				}
			}

		}//Set Password

		public string Hostname
		{
			get
			{
				lock(this)
				{
					return this.hostname;
				}				
			}
			// The Telnet uses the new host only on its next Connect; Connect(username, password)
			// builds a new Telnet from this field anyway.
			set
			{
				lock(this)
				{
					this.hostname = value;					
					if (this.telnet != null)
					{
						this.telnet.Hostname = value;
					}//if
				}//lock
			}
		}

		public int Port
		{
			get
			{
				lock(this)
				{
					return this.port;
				}				
			}
			set
			{
				lock(this)
				{
					this.port = value;					
					if (this.telnet != null)
					{
						this.telnet.Port = value;
					}//if
				}//lock
			}
		}
		
		public bool Debug
		{
			get
			{
				lock(this)
				{
					return this.debug;
				}
			}

			// Unlike DebugStream, not forwarded to a live Telnet; it takes effect at the next
			// Connect.
			set
			{
				lock(this)
				{
					this.debug = value;
				}
			}
		}

		public Stream DebugStream
		{
			get
			{
				lock(this)
				{
					return this.debugStream;
				}
			}
			
			set
			{
				lock(this)
				{
					this.debugStream = value;
					if (this.telnet != null)
					{
						this.telnet.DebugStream = value;
					}
				}
			}
		}//DebugStream

		public long SessionTimeout
		{
			get
			{
				lock(this)
				{
					return this.sessionTimeout;
				}
			}
			set
			{
				lock(this)
				{
					this.sessionTimeout = value;
				}
			}
		}

		/// <summary>
		/// Answers every DO with WONT, so the client takes on no option and the link stays in the
		/// default mode the prompts are matched in.
		/// </summary>
		private void OnDoOption(object sender, Veltario.Telnet.TelnetDoOptionEventArgs e)
		{
			this.telnet.SendWontOption(e.Option);			
		}

		/// <summary>
		/// Answers every WILL with DONT, refusing each option the server offers to enable on its
		/// side.
		/// </summary>
		private void OnWillOption(object sender, Veltario.Telnet.TelnetWillOptionEventArgs e)
		{
			this.telnet.SendDontOption(e.Option);			
		}		

		/******************************  Properities  *************************************/

		private Telnet telnet;
		private TelnetScript script;
	
		/// <summary>
		/// Defaults are plain text matches, as the three regex flags below start false.
		/// </summary>
		private string loginPrompt = "login:";
		private string passwordPrompt = "Password:";
		private string shellPrompt = "$";
		private string commandTerminator = "\n";
		// No account until one is given: Connect(Telnet) then queues no login or password task.
		private string username = null;
		private string password = null;
		/// <summary>
		/// Used for each login task and for Send and SendWait whenever their timeout is zero or
		/// less.
		/// </summary>
		private long sessionTimeout = 120000;

		private bool loginPromptRegex = false;
		private bool passwordPromptRegex = false; 
		private bool shellPromptRegex = false;
		
		private string hostname = null;
		private int port = 23;
		
		private bool debug = false;
		private Stream debugStream = Console.OpenStandardOutput();

		private string licenseKey = "";
		
		private System.Text.Encoding encoding = System.Text.Encoding.UTF8;
		/// <summary>
		/// While null, no task is queued before the login or password prompt.
		/// </summary>
		private string sendBeforeLoginPrompt = null;
	}
}
