using System;
using System.Text.RegularExpressions;

namespace Veltario.Util
{
	/// <summary>
	/// A file name pattern: '*' matches any run of characters, '?' any one
	/// character, everything else itself.
	/// </summary>
	public class Wildcard
	{
		private readonly Regex regex;

		/// <summary>
		/// Initializes a new Wildcard from a pattern.
		/// </summary>
		/// <param name="pattern">the pattern, e.g. "*.txt".</param>
		public Wildcard(string pattern)
		{
			Assert.NotNull(pattern);
			regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
				RegexOptions.Singleline);
		}

		/// <summary>
		/// Returns true if the whole name matches the pattern.
		/// </summary>
		public bool Matches(string name)
		{
			return name != null && regex.IsMatch(name);
		}
	}
}
