#pragma warning disable 1718

using System;
using System.Collections;
using System.Text;

namespace Veltario.Email
{
	/// <summary>
	/// <P><TABLE WIDTH=70%><COLUMNS WIDTH=* WIDTH=*><TR>
	/// <TD><A HREF="doc-files/jsvapi-email-description.htm">Overview</A></TD>
	/// <TD><DIV ALIGN="RIGHT"><A HREF="doc-files/jsvapi-email-related.htm#related_api">Related</A></DIV></TD>
	/// </TR></TABLE></BLOCKQUOTE><HR SIZE="2" NOSHADE>
	/// </P>
	/// <H2>QuotedPrintable</H2>
	/// <P>This class performs Quoted-Printable encoding and decoding
	/// Quoted-Printable Encoding :
	/// 1. Represent non-pritable ASCII characters as "=" followed by two
	///    hexadecimal digits(uppercase letters are required)
	/// 2. Lines must not exceed 76 character
	/// 3. Soft line breaks:If a line ends with a "=",it is a soft line break
	/// 4. Whitespace characters != CRLF:must be represented as "=20" or "=09"
	/// 
	/// 
	/// Sample code:
	/// 
	/// Codec qp = new QuotedPrintable();
	/// String data =
	///      "This data will be encoded using the Quoted-printable " +
	///      "algorithm and then will be decoded back into " +
	///      "its original state.";
	/// 
	/// char[] encodedData = qp.encode(data.getBytes());
	/// byte[] decodedData = qp.decode(encodedData);
	/// 
	/// System.out.println("encoded data: " + new string(encodedData));
	/// System.out.println("decoded data: " + new string(decodedData));
	/// </P>
	/// </summary>
	/// 
	public class QuotedPrintable : Codec
	{
		public QuotedPrintable()
		{
		}

		/// <summary>
		/// Encode a string using Quoted-Printable Encoding Scheme
		/// </summary>
		/// 
		/// <param name="contents">
		/// the data to be encoded
		/// </param>
		/// 
		/// <returns>
		/// the encoded data
		/// </returns>
		/// 
		public char[] Encode(byte[] contents)
		{
		   lock (this)
		   {
			char[] hexDigits = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
			char[] lineseparator = "\r\n".ToCharArray();
			
			char[] encoded;

			char[] outputBuffer = null;
			if (contents.Length <= 1) outputBuffer = new char[4];
			else outputBuffer = new char[(int)(contents.Length * 4d)];

			int spaceIdx = 0, count = 1, contentLength = contents.Length;
			for (int i=0; i < contentLength; ++i)
			{
				char contentChar = (char)contents[i];

				// We are at potential line breaking point.  See if the bytes
				// from i to length-1 contain a line break.  If so, we write
				// CRLF in the output.
				if (contentChar == lineseparator[0] && containsLineBreak(contents, i, lineseparator))
				{
					// preceding whitespace must be quoted
					count = quoteWhitespace(outputBuffer, count);

					outputBuffer[count++] = '\r';
					outputBuffer[count++] = '\n';
					
					// Skip line separator
					i += (lineseparator.Length - 1);
					// Reset number of characters in current line
					spaceIdx = count;
				}
				else if (contentChar > '~' || (contentChar < ' ' && contentChar != '\t') || contentChar == '=' || specialsSet.Get(contentChar))
				{
					outputBuffer[count++] = '=';
					outputBuffer[count++] = hexDigits[(contentChar & 0xf0) >> 4];
					outputBuffer[count++] = hexDigits[contentChar & 0x0f];
				}
				else
				{
					outputBuffer[count++] = contentChar;
				}

				// Keep track of current line length
				if ((count-spaceIdx) > 70)
				{
					outputBuffer[count++] = '=';
					outputBuffer[count++] = '\r';
					outputBuffer[count++] = '\n';
					spaceIdx = count;
				}

				// First make sure that we have buffer space
				if (count > outputBuffer.Length-5)
				{
					char[] newOutputBuffer = new char[outputBuffer.Length + 500];
					System.Array.Copy(outputBuffer, 0, newOutputBuffer, 0, count);

					outputBuffer = newOutputBuffer;
				}
			}

			// whitespace at the end of the data must be quoted too
			count = quoteWhitespace(outputBuffer, count);
			
			encoded = new char[count - 1];

			System.Array.Copy(outputBuffer, 1, encoded, 0, count - 1);

			return (encoded);
			
		   }
		}

		/// <summary> Decode the Quoted-Printable encoded data</summary>
		/// 
		/// <param name="contents">the data to be decoded
		/// 
		/// </param>
		/// <returns>  the decoded data
		/// </returns>
		public byte[] Decode(char[] contents)
		{
		   lock (this)
		   {
			byte[] outputBuffer = new byte[(int) (contents.Length*1.1)];
			char[] lineSep = "\r\n".ToCharArray();
			
			byte[] decoded;

			int count = 0, contentsLength=contents.Length, lineEnd=0;
			for (int i=0; i<contentsLength; )
			{
				// First make sure that we have buffer space
				if (count > outputBuffer.Length-lineSep.Length-2)
				{
					byte[] newOutputBuffer = new byte[outputBuffer.Length + 500];
					System.Array.Copy(outputBuffer, 0, newOutputBuffer, 0, count);

					outputBuffer = newOutputBuffer;
				}

				char ascii = contents[i++];
				if (ascii == '=')
				{
					// An equals sign at the end of the data stops decoding
					if (i >= contentsLength - 1) break;

					if (contents[i] == '\n' || contents[i] == '\r')
					{
						// Skip soft line break
						i++;
						if (contents[i-1] == '\r' && contents[i] == '\n')
							i++;
					}
					else if (Uri.IsHexDigit(contents[i]) && Uri.IsHexDigit(contents[i+1]))
					{
						// We should see the hex byte here
						byte hexByte1 = System.Convert.ToByte(contents[i].ToString(), 16);
						byte hexByte2 = System.Convert.ToByte(contents[i+1].ToString(), 16);

						outputBuffer[count++] = (byte)((hexByte1 << 4) | hexByte2);
						i += 2;
					}
					else
					{
						// An equals sign without a hex byte is kept as it is
						outputBuffer[count++] = (byte)ascii;
					}

					lineEnd = count;
				}
				else if (ascii == '\r' || ascii == '\n')
				{
					if (ascii == '\r' && i < contentsLength && contents[i] == '\n')
						i++;

					// Drop trailing whitespace and write the platform separator
					for (int x=0; x<lineSep.Length; x++)
						outputBuffer[lineEnd++] = (byte)lineSep[x];

					count = lineEnd;
				}
				else
				{
					outputBuffer[count++] = (byte)ascii;

					if (ascii != ' ' && ascii != '\t')
						lineEnd = count;
				}
			}

			decoded = new byte[count];
			System.Array.Copy(outputBuffer, 0, decoded, 0, count);
			
			return decoded;
		   }
		}
		
		private static System.Collections.BitArray specialsSet = new System.Collections.BitArray(256);
		
		static QuotedPrintable()
		{
			specialsSet.Set(33, true);
			specialsSet.Set(34, true);
			specialsSet.Set(35, true);
			specialsSet.Set(36, true);
			specialsSet.Set(64, true);
			specialsSet.Set(91, true);
			specialsSet.Set(92, true);
			specialsSet.Set(93, true);
			specialsSet.Set(94, true);
			specialsSet.Set(96, true);
			specialsSet.Set(123, true);
			specialsSet.Set(124, true);
			specialsSet.Set(125, true);
			specialsSet.Set(126, true);
		}

		//======================================================================
		// local helper functions
		//----------------------------------------------------------------------

		/// <summary>
		/// Quotes a space or tab that ends the output so far as "=20" or "=09".
		/// </summary>
		/// <returns>the new length of the output</returns>
		private static int quoteWhitespace(char[] outputBuffer, int count)
		{
			if (outputBuffer[count-1] == ' ')
			{
				outputBuffer[count-1] = '=';
				outputBuffer[count++] = '2';
				outputBuffer[count++] = '0';
			}
			else if (outputBuffer[count-1] == '\t')
			{
				outputBuffer[count-1] = '=';
				outputBuffer[count++] = '0';
				outputBuffer[count++] = '9';
			}
			return count;
		}

	    /// <summary>
		/// Dertermines if the current content matches the line break sequence
		/// </summary>
	    /// 
	    /// <param name="content">The contents</param>
	    /// <param name="index">The index</param>
	    /// <param name="lineBreakSequence">The linebreak sequence</param>
	    private bool containsLineBreak(byte[] content, int index, char[] lineBreakSequence)
		{
		   lock (this)
		   {
			if (content.Length < index + lineBreakSequence.Length) return false;
			for (int i=1; i<lineBreakSequence.Length; i++)
				if (content[index + i] != lineBreakSequence[i])
					return false;

			return true;
		   }
		}
	}
}
