/*
 * Keeps TelnetTask objects in a doubly linked list and runs them in order against one Telnet
 * client. AddTask appends a task and, when it is the first or its predecessor is already complete,
 * marks it active, subscribes it to the client's DataReceivedEvent and runs it at once if it has
 * no StartPrompt. Every accessor locks on the script, and because the lock is reentrant AddTask
 * can call Head, Tail and IsEmpty while holding it. The three Fire methods are public so code
 * outside the script can raise its events.
 */
using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Represents a set of interdepentend telnet tasks, forming a script to
	/// be executed in a sequency by a telnet client.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	[ Serializable() ]
	public class TelnetScript
	{
		/// <summary>Head of the telnet task list. </summary>
		private TelnetTask head = null;

		/// <summary>Tail of the telnet task list. </summary>
		private TelnetTask tail = null;

		/// <summary>Telnet client. </summary>
		private Telnet telnet = null;

		/// <summary>Creates a new TelnetTaskList using the specified Telnet
		/// client.</summary>
		public TelnetScript( Telnet telnet )
		{
			// The client must be set before AddTask, which subscribes tasks to its
			// DataReceivedEvent.
			this.Telnet = telnet;
		}
		
		/// <summary>Invoked when a telnet task is started.</summary>
		public event TaskStartedEventHandler TaskStartedEvent;

		/// <summary>Represents the method that will handle the TaskStartedEvent event.</summary>
		public delegate void TaskStartedEventHandler( object sender,
			TelnetTaskStartedEventArgs e );

		/// <summary>Invoked when a telnet task has ended.</summary>
		public event TaskEndedEventHandler TaskEndedEvent;

		/// <summary>Represents the method that will handle the TaskEndedEvent event.</summary>
		public delegate void TaskEndedEventHandler( object sender,
			TelnetTaskEndedEventArgs e );

		/// <summary>Invoked when a telnet task has failed.</summary>
		public event TaskFailedEventHandler TaskFailedEvent;

		/// <summary>Represents the method that will handle the TaskFailedEvent event.</summary>
		public delegate void TaskFailedEventHandler( object sender,
			TelnetTaskFailedEventArgs e );

		/// <summary>Adds a telnet task to this list.</summary>
		/// 
		/// <param name="task"> telnet task 
		/// </param>
		public void AddTask( TelnetTask task )
		{
			lock ( this )
			{
				task.Script = this;
				TelnetTaskStartedEventArgs e =
					new TelnetTaskStartedEventArgs( task );
				if ( !IsEmpty() )
				{
					task.PreviousTask = tail;
					task.NextTask = null;
					tail = task;
					tail.PreviousTask.NextTask = tail;
					// A task appended behind an unfinished one is linked but left inactive and
					// unsubscribed here; only a completed predecessor lets it start immediately.
					if ( task.PreviousTask.IsComplete() )
					{
						tail.Status = TelnetTask.ACTIVE;
						telnet.DataReceivedEvent += new Telnet.DataReceivedEventHandler( tail.OnTaskDataReceived );
						// With no StartPrompt there is nothing to wait for, so the task executes
						// at once; otherwise it is left to its data handler.
						if ( tail.StartPrompt == null )
						{
							tail.Execute();
						}
					}
				}
				else
				{
					// An empty list makes the task both head and tail; as in the non-empty case the
					// handler is subscribed before Execute, so a quick reply is not missed.
					Head = task;
					Tail = head;
					Head.Status = TelnetTask.ACTIVE;
					telnet.DataReceivedEvent += new Telnet.DataReceivedEventHandler( Head.OnTaskDataReceived );
					if ( head.StartPrompt == null )
					{
						head.Execute();
					}
				}
			}
			
		}

		/// <summary>Retrieves a telnet task using its name.</summary>
		/// 
		/// <param name="name"> name of the task 
		/// </param>
		public TelnetTask GetTask( string name )
		{
			lock ( this )
			{
				TelnetTask found = null;
				// Linear search from the head returns the first task whose name equals the
				// argument; tasks with null names are skipped and null is returned when nothing
				// matches.
				TelnetTask task = Head;
				while (task != null)
				{
					string taskName = task.Name;
					if (taskName != null && taskName.Equals(name))
					{
						found = task;
						break;
					}
					task = task.NextTask;
				}
				return found;
			}
		}

		/// <summary>Checks if this task list is empty.</summary>
		public bool IsEmpty()
		{
			lock ( this )
			{
				return ( Head == null );
			}
		}

		/// <summary>Checks if this task list is complete.</summary>
		public bool IsComplete()
		{
			lock ( this )
			{
				// An empty script counts as complete; otherwise completeness is that of the last
				// task, so three tasks with only the last one done reports true.
				if ( tail != null )
				{
					return ( tail.IsComplete() );
				}
				return true;
			}
		}

		/// <summary>Sets and returns the telnet client associated with this
		/// list.</summary>
		public Telnet Telnet
		{
			get
			{
				lock ( this )
				{
					return telnet;
				}
			}

			set
			{
				lock ( this )
				{
					this.telnet = value;
				}
			}
		}


		/// <summary>Sets and returns the head telnet task in this list.</summary>
		public TelnetTask Head
		{
			get
			{
				lock ( this )
				{
					return head;
				}
			}

			set
			{
				lock ( this )
				{
					this.head = value;
				}
			}
		}


		/// <summary>Sets and returns the tail telnet task in this list.</summary>
		public TelnetTask Tail
		{
			get
			{
				lock ( this )
				{
					return tail;
				}
			}

			set
			{
				lock ( this )
				{
					this.tail = value;
				}
			}
		}
		
		public void FireTaskStartedEvent( object sender, TelnetTaskStartedEventArgs e )
		{
            // Copying the delegate to a local avoids a race where the last handler unsubscribes
            // between the null check and the call.
            TaskStartedEventHandler handler = TaskStartedEvent;

            // Event will be null if there are no subscribers
            if (handler != null)
            {
                // Use the () operator to fire the event.
                handler(sender, e);
            }
		}

		public void FireTaskEndedEvent( object sender, TelnetTaskEndedEventArgs e )
		{
            TaskEndedEventHandler handler = TaskEndedEvent;

            // Event will be null if there are no subscribers
            if (handler != null)
            {
                // Use the () operator to fire the event.
                handler(sender, e);
            }
		}

		public void FireTaskFailedEvent( object sender, TelnetTaskFailedEventArgs e )
		{
            TaskFailedEventHandler handler = TaskFailedEvent;

            // Event will be null if there are no subscribers
            if (handler != null)
            {
                // Use the () operator to fire the event.
                handler(sender, e);
            }
		}
	}
}
