using System;

namespace Veltario.Email
{
	/// <summary>
	/// Splits a string into tokens at delimiter characters, skipping empty tokens (as Java's
	/// java.util.StringTokenizer does).
	/// </summary>
	public class StringTokenizer
	{
		private string str;
		private string delimiters;
		private int position = 0;

		/// <summary>
		/// Splits at white space: space, tab, CR, LF and form feed.
		/// </summary>
		public StringTokenizer(string str) : this(str, " \t\r\n\f")
		{
		}

		/// <summary>
		/// Splits at each of the characters of delimiters.
		/// </summary>
		public StringTokenizer(string str, string delimiters)
		{
			this.str = str;
			this.delimiters = delimiters;
		}

		/// <summary>
		/// True when another token follows.
		/// </summary>
		public bool HasMoreElements()
		{
			while (position < str.Length && delimiters.IndexOf(str[position]) != -1)
				position++;
			return position < str.Length;
		}

		/// <summary>
		/// Returns the next token, or null when there is none.
		/// </summary>
		public string NextElement()
		{
			if (!HasMoreElements())
				return null;
			int start = position;
			while (position < str.Length && delimiters.IndexOf(str[position]) == -1)
				position++;
			return str.Substring(start, position - start);
		}
	}
}
