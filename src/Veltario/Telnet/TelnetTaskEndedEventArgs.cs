using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that a task has ended.</p>
	/// </summary>
	public class TelnetTaskEndedEventArgs : System.EventArgs
	{
		/// <summary>Task that has ended. </summary>
		public readonly TelnetTask Task = null;

		/// <summary>Creates a new TelnetTaskEndedEvent using the specified task.</summary>
		public TelnetTaskEndedEventArgs(TelnetTask task)
		{
			Task = task;
		}
	}
}
