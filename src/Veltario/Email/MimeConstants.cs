namespace Veltario.Email
{
	/// <summary>
	/// Definitions of MIME constants. 
	/// </summary>
	public interface MimeConstants
	{
		/// <summary>
		/// The carriage return and line feed pair.
		/// </summary>
		string CRLF();

		/// <summary>
		/// The carriage return.
		/// </summary>
		byte CR();

		/// <summary>
		/// The line feed.
		/// </summary>
		byte LF();

		/// <summary>
		/// The tab character (\t).
		/// </summary>
		byte TAB();

		/// <summary>
		/// A space character (\s).
		/// </summary>
		byte SPACE();

		/// <summary>
		/// A colon character.
		/// </summary>
		byte COLON();
		
		/// <summary>
		/// A semi-colon character.
		/// </summary>
		byte SEMI_COLON();

		/// <summary>
		/// An equal character.
		/// </summary>
		byte EQUALS();

		/// <summary>
		/// A question mark character.
		/// </summary>
		byte QUESTION_MARK();
 	}
}
