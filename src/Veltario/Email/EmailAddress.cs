using System;

namespace Veltario.Email
{
	/// <summary>
	/// One e-mail address as written in a header: "Name &lt;user@host&gt;", "user@host (Name)" or
	/// "user@host".
	/// </summary>
	public class EmailAddress
	{
		private string address;
		private string name;

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="text">The address as written, with any display name or comment.</param>
		public EmailAddress(string text)
		{
			text = text.Trim();
			int open = text.LastIndexOf('<');
			int close = open == -1 ? -1 : text.IndexOf('>', open);
			if (close != -1)
			{
				address = text.Substring(open + 1, close - open - 1).Trim();
				name = text.Substring(0, open).Trim().Trim('"');
			}
			else
			{
				// A comment in parentheses holds the name.
				int comment = text.IndexOf('(');
				int end = comment == -1 ? -1 : text.IndexOf(')', comment);
				address = (comment == -1 ? text : text.Substring(0, comment)).Trim();
				name = end == -1 ? "" : text.Substring(comment + 1, end - comment - 1).Trim();
			}
		}

		/// <summary>
		/// The bare address (user@host), without display name or comment.
		/// </summary>
		public string Address
		{
			get { return address; }
		}

		/// <summary>
		/// The display name, or the comment when there is none; "" when the address has neither.
		/// </summary>
		public string Name
		{
			get { return name; }
		}
	}
}
