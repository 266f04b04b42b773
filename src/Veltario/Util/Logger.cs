using System;
using System.IO;

namespace Veltario.Util
{
	/// <summary>
	/// Writes prefixed log lines to a text stream. A line is written only when its level is
	/// at least the logger's level; <see cref="Level.OFF"/> writes nothing.
	/// </summary>
	public class Logger : IDisposable
	{
		/// <summary>
		/// The log levels, from the most detailed to none.
		/// </summary>
		public enum Level
		{
			/// <summary>Detailed tracing (protocol messages).</summary>
			FINE,
			/// <summary>Informational messages.</summary>
			INFO,
			/// <summary>Logging is off.</summary>
			OFF
		}

		/// <summary>
		/// Creates a logger that writes lines of the given level and above to the stream.
		/// </summary>
		/// <param name="level">the lowest level written.</param>
		/// <param name="stream">the stream the lines are written to.</param>
		public Logger(Level level, TextWriter stream)
		{
			Assert.NotNull(stream);
			this.level = level;
			this.stream = stream;
		}

		/// <summary>
		/// The text written before every line.
		/// </summary>
		public string Prefix
		{
			get { return prefix; }
			set
			{
				Assert.NotNull(value);
				prefix = value;
			}
		}

		/// <summary>Writes a line at level FINE.</summary>
		public void Fine(string message)
		{
			Log(Level.FINE, message);
		}

		/// <summary>Writes a line at level INFO.</summary>
		public void Info(string message)
		{
			Log(Level.INFO, message);
		}

		/// <summary>
		/// Flushes the stream; later lines are dropped. The stream is not closed, since it is
		/// usually shared (the console by default).
		/// </summary>
		public void Dispose()
		{
			lock (stream)
			{
				if (disposed)
					return;
				disposed = true;
				stream.Flush();
			}
		}

		private void Log(Level at, string message)
		{
			if (at < level || level == Level.OFF)
				return;
			lock (stream)
			{
				if (disposed)
					return;
				stream.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + at + " " + prefix + " " + message);
				stream.Flush();
			}
		}

		private readonly Level level;
		private readonly TextWriter stream;
		private string prefix = string.Empty;
		private bool disposed = false;
	}
}
