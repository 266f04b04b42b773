namespace Veltario.Email
{
	/// <summary>
	/// <P><TABLE WIDTH=70%><COLUMNS WIDTH=* WIDTH=*><TR>
	/// <TD><A HREF="doc-files/jsvapi-email-description.htm">Overview</A></TD>
	/// <TD><DIV ALIGN="RIGHT"><A HREF="doc-files/jsvapi-email-related.htm#related_api">Related</A></DIV></TD>
	/// </TR></TABLE></BLOCKQUOTE><HR SIZE="2" NOSHADE>
	/// </P>
	/// <H2>Codec</H2>
	/// <P><HR SIZE="2" NOSHADE><KBD>serializable, public abstract</KBD>
	/// </P>
	/// <P>This interface can be implemented by any class wishing to provide encoding and
	/// decoding functions for different encoding methods.
	/// </P>
	/// </summary>

	public interface Codec
	{
		/// <summary>
		/// Encodes the specified array of bytes and returns a result.
		/// </summary>
		/// 
		/// <param name="data">
		/// an array of bytes to encode
		/// </param>
		/// 
		/// <returns>
		/// an array of characters representing the encoded
		/// array of bytes
		/// </returns>
		///
		char[] Encode(byte[] data);

		/// <summary>
		/// Decodes the specifed array of characters, which should be
		/// encoded with this encoder, and returns the decoded
		/// data.
		/// </summary>
		/// 
		/// <param name="data">
		/// an array of characters representing the encoded
		/// array of bytes
		/// </param>
		/// 
		/// <returns>
		/// an array of bytes representing the decoded data
		/// </returns>
		///
		byte[] Decode(char[] data);
	}
}
