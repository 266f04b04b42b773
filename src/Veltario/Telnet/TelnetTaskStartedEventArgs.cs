using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that a task has started.</p>
	/// </summary>
	public class TelnetTaskStartedEventArgs : System.EventArgs
	{
		/// <summary>Task that has started. </summary>
		public readonly TelnetTask Task = null;

		/// <summary>Creates a new TelnetTaskStartedEvent using the specified task.</summary>
		public TelnetTaskStartedEventArgs(TelnetTask task)
		{
			Task = task;
		}
	}
}
