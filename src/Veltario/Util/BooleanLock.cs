using System;
using System.Threading;

namespace Veltario.Util
{
	/// <summary>
	/// A boolean value that threads can wait on. The object itself is the monitor: callers may
	/// hold <c>lock</c> on it while they wait, and setting <see cref="Value"/> wakes every waiter.
	/// </summary>
	public class BooleanLock
	{
		/// <summary>
		/// Creates the lock with the given value.
		/// </summary>
		public BooleanLock(bool value)
		{
			this.value = value;
		}

		/// <summary>
		/// The value; setting it wakes the threads waiting in <see cref="WaitUntilTrue"/>.
		/// </summary>
		public bool Value
		{
			get
			{
				lock (this)
				{
					return value;
				}
			}
			set
			{
				lock (this)
				{
					this.value = value;
					Monitor.PulseAll(this);
				}
			}
		}

		/// <summary>Whether the value is true.</summary>
		public bool IsTrue
		{
			get { return Value; }
		}

		/// <summary>Whether the value is false.</summary>
		public bool IsFalse
		{
			get { return !Value; }
		}

		/// <summary>
		/// Waits until the value is true.
		/// </summary>
		/// <param name="timeout">the longest wait in milliseconds; 0 waits without limit.</param>
		/// <returns>true if the value became true, false if the time ran out.</returns>
		public bool WaitUntilTrue(long timeout)
		{
			lock (this)
			{
				DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
				while (!value)
				{
					if (timeout == 0)
					{
						Monitor.Wait(this);
						continue;
					}
					long left = (long)(end - DateTime.UtcNow).TotalMilliseconds;
					if (left <= 0)
						return false;
					Monitor.Wait(this, (int)Math.Min(left, int.MaxValue));
				}
				return true;
			}
		}

		private bool value;
	}
}
