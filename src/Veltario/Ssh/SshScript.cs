/*
 * Keeps an ordered list of SshTask objects that run one after another over a single Ssh
 * connection, and passes each task's start, end, failure and timeout on to subscribers. Adding a
 * task makes this script its owner; the task is marked active at once only if it is first or its
 * predecessor is complete, and it runs immediately only if it has no start prompt.
 * IsPreviousCompleted and SetNextActive let a task look back at its predecessor or activate its
 * successor. Most reads and writes of the list lock on the list itself.
 */
using System;
using System.Collections;

using Veltario.Util;

namespace Veltario.Ssh
{
	public class SshScript
	{
		/// <summary>
		/// Status value given to a task that may start; AddTask and SetNextActive are the only
		/// places this class sets it.
		/// </summary>
		private const int STATUS_ACTIVE = 1;

		private readonly Ssh ssh;
		private readonly string terminator;
		/// <summary>
		/// Insertion order is execution order, and the list also serves as the lock object.
		/// </summary>
		private IList tasks;

		public delegate void SshTaskStartedEventHandler(object source,
			SshTaskStartedEventArgs args);
		public event SshTaskStartedEventHandler SshTaskStartedEvent;

		public delegate void SshTaskEndedEventHandler(object source,
			SshTaskEndedEventArgs args);
		public event SshTaskEndedEventHandler SshTaskEndedEvent;

		public delegate void SshTaskFailedEventHandler(object source,
			SshTaskFailedEventArgs args);
		public event SshTaskFailedEventHandler SshTaskFailedEvent;

		public delegate void SshTaskTimeoutEventHandler(object source,
			SshTaskTimeoutEventArgs args);
		public event SshTaskTimeoutEventHandler SshTaskTimeoutEvent;

		public SshScript(Ssh ssh)
			: this(ssh, String.Empty)
		{
		}

		public SshScript(Ssh ssh, string terminator)
		{
			Assert.NotNull(ssh);
			Assert.NotNull(terminator);
			this.ssh  = ssh;
			this.tasks = new ArrayList();
			this.terminator = terminator;
		}

		public bool IsEmpty
		{
			get {lock (tasks) return tasks.Count == 0;}
		}

		public bool IsComplete
		{
			get
			{
				// An empty script counts as complete; otherwise completeness is that of the last
				// task, since tasks finish in order.
				lock (tasks)
					return IsEmpty ? true : this[Count - 1].IsComplete;
			}
		}

		public SshTask this[string name]
		{
			get
			{
				Assert.NotNull(name);
				SshTask task;
				lock (tasks)
				{
					// Linear scan that returns the first task with the given name, or null if none
					// matches.
					foreach (object obj in tasks)
					{
						task = (obj as SshTask);
						if (name == task.Name) return task;
					}
					return null;
				}
			}
		}

		public SshTask this[int index]
		{
			get
			{
				lock (tasks)
					return tasks[index] as SshTask;
			}
		}

		public int Count
		{
			get {lock (tasks) return tasks.Count;}
		}

		public global::Veltario.Ssh.Ssh Ssh
		{
			get {return ssh;}
		}

		public void AddTask(SshTask task)
		{
			Assert.NotNull(task);
			task.Script = this;
			// An empty script terminator leaves the task's own terminator in place.
			if (this.terminator != String.Empty)
				task.Terminator = this.terminator;
			lock (tasks)
			{
				tasks.Add(task);
				// Count is read after the Add, so Count == 1 means this is the only task and index
				// Count - 2 is its predecessor; the nested locks on the same list are re-entrant.
				if (Count == 1 || this[Count - 2].IsComplete)
				{
					task.Status = STATUS_ACTIVE;
					// A task with a start prompt is active but does not run until that prompt is
					// seen.
					if (task.StartPrompt == null ||
						task.StartPrompt.Equals(String.Empty))
						task.Execute();
				}
			}
		}

		public bool IsPreviousCompleted(SshTask task)
		{
			Assert.NotNull(task);
			Assert.Truth(tasks.Contains(task), "unknown task");
			int index = tasks.IndexOf(task);
			return index == 0 ? true : this[index - 1].IsComplete;
		}

		public void SetNextActive(SshTask task)
		{
			Assert.NotNull(task);
			Assert.Truth(tasks.Contains(task), "unknown task");
			int index = tasks.IndexOf(task);
			// The last task has no successor, so nothing is activated.
			if (index < Count - 1)
				this[index + 1].Status = STATUS_ACTIVE;
		}

		public void FireTaskStarted(SshTask task)
		{
			// When there are no subscribers, no event args are built.
			if (SshTaskStartedEvent != null)
				SshTaskStartedEvent(this, new SshTaskStartedEventArgs(task));
		}

		public void FireTaskEnded(SshTask task)
		{
			if (SshTaskEndedEvent != null)
				SshTaskEndedEvent(this, new SshTaskEndedEventArgs(task));
		}

		public void FireTaskFailed(SshTask task, Exception e)
		{
			if (SshTaskFailedEvent != null)
				SshTaskFailedEvent(this, new SshTaskFailedEventArgs(task, e));
		}

		public void FireTaskTimeout(SshTask task)
		{
			if (SshTaskTimeoutEvent != null)
				SshTaskTimeoutEvent(this, new SshTaskTimeoutEventArgs(task));
		}
	}
}
