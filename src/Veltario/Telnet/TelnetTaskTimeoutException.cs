using System;

namespace Veltario.Telnet
{

	/// <summary>
	/// <p>Exception indicating that a task did not see its end prompt within its timeout.</p>
	/// </summary>
	public class TelnetTaskTimeoutException : Exception
	{
		/// <summary>Task that timed out. </summary>
		public readonly TelnetTask Task = null;

		/// <summary>Creates a new TelnetTaskTimeoutException for the specified task.</summary>
		public TelnetTaskTimeoutException(TelnetTask task)
			: base("Exceeded task timeout of " + task.Timeout + " ms waiting for end prompt.")
		{
			Task = task;
		}
	}
}
