/*
 * Converts bytes to printable text by packing every three input bytes into four output
 * characters, each holding six bits, and turns such text back into bytes. Encode writes '`' for
 * a zero value and a CRLF after each line of bytesPerLine bytes; a last group of one or two bytes
 * gives two or three characters. Decode skips CR and LF and reads both the space and the '`'
 * forms of zero.
 */
using System;
using System.Text;

namespace Veltario.Email
{
	/// <summary>
	/// Performs UUENCODING and UUDECODING
	/// </summary>
	///
	public class Uuencode : Codec
	{
		/// <summary>
		/// Table for encoding values
		/// </summary>
		///
		private static char[] encTable = {'`', '!', '"', '#', '$', '%', '&', '\'', '(', ')', '*', '+', ',', '-', '.', '/', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ':', ';', '<', '=', '>', '?', '@', 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z', '[', '\\', ']', '^', '_'};

		/// <summary>
		/// charTable maps each six-bit value 0..63 to the character value+32, and byteTable maps
		/// those characters back ('`', outside the table, maps to 0 too). Both are static, so every
		/// constructor call rebuilds the tables shared by all instances.
		/// </summary>
		private static char[] charTable;
		private static byte[] byteTable;

		public Uuencode() {
			initializeTables();
		}

		/// <summary>
		/// Encodes the specifed data with the Uuencode algorithm
		/// </summary>
		/// 
		/// <param name="contents">
		/// contents to be encoded
		/// </param>
		/// 
		/// <returns>
		/// encoded contents
		/// </returns>
		///
		public char[] Encode(byte[] contents)
		{
		   lock (this)
		   {
			return Encode(contents, 45);
		   }
		}
		
		/// <summary>
		/// Encodes the specified data with the Uuencode algorithm using 
		/// the given bytesPerLine
		/// </summary>
		/// 
		/// <param name="contents">
		/// contents to be encoded
		/// </param>
		/// 
		/// <param name="bytesPerLine">
		/// the number of bytes per line to be encoded
		/// </param>
		/// 
		/// <returns>
		/// an array of characters representing the encoded contents
		/// </returns>
		///
		public char[] Encode(byte[] contents, int bytesPerLine)
		{
		   lock (this)
		   {
			StringBuilder uu = new StringBuilder();
			for (int i = 0; i < contents.Length; i += 3)
			{
				if (i > 0 && bytesPerLine >= 3 && i % (bytesPerLine / 3 * 3) == 0)
					uu.Append("\r\n");
				int n = Math.Min(3, contents.Length - i);
				int b0 = contents[i], b1 = n > 1 ? contents[i+1] : 0, b2 = n > 2 ? contents[i+2] : 0;
				uu.Append(encTable[(b0 >> 2) & 63]);
				uu.Append(encTable[((b0 << 4) & 48) | ((b1 >> 4) & 15)]);
				if (n > 1) uu.Append(encTable[((b1 << 2) & 60) | ((b2 >> 6) & 3)]);
				if (n > 2) uu.Append(encTable[b2 & 63]);
			}
			return uu.ToString().ToCharArray();
		   }
		}
		
		/// <summary>
		/// Decodes the specified data by uudecoding algorithm
		/// </summary>
		/// 
		/// <param name="uu">
		/// data to be decoded
		/// </param>
		/// 
		/// <returns>
		/// the decoded data
		/// </returns>
		///
		public byte[] Decode(char[] uu)
		{
		   lock (this)
		   {
			char[] s = new string(uu).Replace("\r", "").Replace("\n", "").ToCharArray();
			int numDecoded = s.Length / 4 * 3 + Math.Max(0, s.Length % 4 - 1);
			byte[] buf = new byte[numDecoded];
			for (int i = 0, j = 0; j < numDecoded; i += 4)
			{
				int a = byteTable[s[i]], b = byteTable[s[i+1]];
				int c = i + 2 < s.Length ? byteTable[s[i+2]] : 0, d = i + 3 < s.Length ? byteTable[s[i+3]] : 0;
				buf[j++] = (byte)((a << 2) | (b >> 4));
				if (j < numDecoded) buf[j++] = (byte)(((b << 4) & 255) | (c >> 2));
				if (j < numDecoded) buf[j++] = (byte)(((c << 6) & 255) | d);
			}
			return buf;
		   }
		}

		private void initializeTables() {
			int i, j;

			lock (this) {
				charTable = new char[64];
				for (i = 0; i < charTable.Length; ++i) {
					charTable[i] = (char) (i + 32);
				}

				// Filled aside and then swapped in, so a decoder on another instance never sees
				// a half-built table.
				byte[] table = new byte[128];
				for (j = 0; j < charTable.Length; ++j) {
					table[charTable[j]] = (byte) (j);
				}
				byteTable = table;
			}
		}
	}

}
