using System;
using System.Text;
using System.Text.RegularExpressions;
using Veltario.Email;

namespace Veltario.Util
{
	/// <summary>
	/// Encodes header text as RFC 2047 encoded words ("=?charset?B?...?=") and decodes B and Q
	/// encoded words back. Pure ASCII text is left unchanged.
	/// </summary>
	public class RFC2047Encoder
	{
		/// <summary>
		/// An encoded word, with the white space that follows it when another encoded word comes next
		/// (that white space is not part of the text).
		/// </summary>
		private static Regex encodedWord = new Regex(@"=\?([^?\s]+)\?([BbQq])\?([^?\s]*)\?=(\s+(?==\?[^?\s]+\?[BbQq]\?[^?\s]*\?=))?");

		/// <summary>
		/// A run of words (split at white space) that hold non-ASCII characters.
		/// </summary>
		private static Regex nonAsciiWords = new Regex(@"\S*[^\x00-\x7f]\S*(\s+\S*[^\x00-\x7f]\S*)*");

		/// <summary>
		/// Encodes a header value with the given character set. Each run of words that hold non-ASCII
		/// characters becomes B encoded words of at most 75 characters, separated by spaces; the other
		/// words (addresses, separators) stay as they are, so pure ASCII is returned unchanged.
		/// </summary>
		/// <param name="value">The text to encode</param>
		/// <param name="charset">The character set; null for utf-8</param>
		/// <param name="offset">The column where the value starts, which shortens the first word</param>
		/// <returns>The encoded text</returns>
		public static string Encode(string value, string charset, int offset)
		{
			return nonAsciiWords.Replace(value, delegate(Match m) { return EncodeWords(m.Value, charset, offset + m.Index); });
		}

		private static string EncodeWords(string value, string charset, int offset)
		{
			if (charset == null)
				charset = "utf-8";
			Encoding encoding = Encoding.GetEncoding(charset);
			Codec codec = CodecFactory.GetCodec("b");
			StringBuilder result = new StringBuilder();
			int start = 0;
			while (start < value.Length)
			{
				// Base64 of n bytes takes 4 * ceil(n / 3) characters, within 75 less the framing.
				int room = (75 - charset.Length - 7 - (start == 0 ? Math.Min(offset, 30) : 1)) / 4 * 3;
				int end = start + 1;
				while (end < value.Length && encoding.GetByteCount(value.Substring(start, end - start + 1)) <= room)
					end++;
				if (end < value.Length && char.IsLowSurrogate(value[end]))
					end--;
				if (end <= start)
					end = start + 2;
				if (start > 0)
					result.Append(' ');
				result.Append("=?" + charset + "?B?" + new string(codec.Encode(encoding.GetBytes(value.Substring(start, end - start)))) + "?=");
				start = end;
			}
			return result.ToString();
		}

		/// <summary>
		/// Decodes the B and Q encoded words in a header value; other text is kept as it is.
		/// </summary>
		/// <param name="value">The header value</param>
		/// <returns>The decoded text</returns>
		public static string Decode(string value)
		{
			return encodedWord.Replace(value, delegate(Match m)
			{
				string text = m.Groups[3].Value;
				if (m.Groups[2].Value.ToUpper() == "Q")
					text = text.Replace('_', ' ');
				byte[] bytes = CodecFactory.GetCodec(m.Groups[2].Value).Decode(text.ToCharArray());
				// RFC 2231 allows a language after the character set: "utf-8*en".
				return Encoding.GetEncoding(m.Groups[1].Value.Split('*')[0]).GetString(bytes);
			});
		}
	}
}
