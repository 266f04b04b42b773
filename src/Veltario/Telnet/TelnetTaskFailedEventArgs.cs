/*
 * Event data pairing the TelnetTask that failed with the exception that caused it; both readonly
 * fields are set once by the constructor and either is null if the caller passes null.
 */
using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Event argument indicating that a task has failed.</p>
	///
	/// @version	1.1.0
	/// @since	1.0
	/// </summary>
	public class TelnetTaskFailedEventArgs : System.EventArgs
	{
		/// <summary>Task that failed. </summary>
		public readonly TelnetTask Task = null;

		/// <summary>Error representing the cause of the failure. </summary>
		public readonly System.Exception Error = null;

		/// <summary>Creates a new TelnetTaskFailedEvent using the specified
		/// task and error.</summary>
		public TelnetTaskFailedEventArgs(TelnetTask task, System.Exception ex)
		{
			Task = task;
			Error = ex;
		}
	}
}
