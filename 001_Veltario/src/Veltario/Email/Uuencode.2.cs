/*
 * Converts bytes to printable text by packing every three input characters into four output
 * characters, each holding six bits offset by 32, and turns such text back into bytes. Encode pads
 * its input with spaces to a multiple of three, and Decode reads four characters per step, so its
 * input length must be a multiple of four.
 */
using System;
using System.Text;
using Veltario.Util;

namespace Veltario.Email {
	public class Uuencode : Codec {
		/// <summary>
		/// charTable maps each six-bit value 0..63 to the character value+32, and byteTable maps
		/// those characters back. Both are static, so every constructor call rebuilds the tables
		/// shared by all instances.
		/// </summary>
		private static char[] charTable;
		private static byte[] byteTable;

		public Uuencode() {
			initializeTables();
		}

		public char[] Encode(byte[] sBuffer) {
			String encodedString = "";
			String outText = "";
			int n = 0, i = 0;

			// ASCII decoding turns bytes above 127 into '?', so only 7-bit data round-trips.
			char[] buffer=new char[Encoding.ASCII.GetCharCount(sBuffer,0,sBuffer.Length)];
      Encoding.ASCII.GetChars(sBuffer, 0, sBuffer.Length,
        buffer, 0);

      encodedString = new String(buffer);
			outText = String.Empty;

			// Padding lets each loop step always read three characters; a 4-character input gets
			// two spaces to reach 6. Decode returns these spaces as data.
			if (encodedString.Length % 3 != 0) {
				String Sp = new string(' ', 3-encodedString.Length % 3);
				encodedString += Sp;
			}

			n = encodedString.Length;
			i = 1;

			while (i <= n) {
				// Example for "A" padded to "A  " (65,32,32): 65/4+32='0', 65%4*16+32/16+32='2',
				// 32%16*4+32/64+32=' ', 32%64+32='@', giving "02 @".
				outText += Convert.ToString((char) ((Convert.ToChar(encodedString.Substring(i - 1, 1))) / 4 + 32));
				outText += Convert.ToString((char) ((Convert.ToChar(encodedString.Substring(i - 1, 1))) % 4 * 16 + (Convert.ToChar(encodedString.Substring(i, 1))) / 16 + 32));
				outText += Convert.ToString((char) ((Convert.ToChar(encodedString.Substring(i, 1))) % 16 * 4 + (Convert.ToChar(encodedString.Substring(i + 1, 1))) / 64 + 32));
				outText += Convert.ToString((char) ((Convert.ToChar(encodedString.Substring(i + 1, 1))) % 64 + 32));
				i += 3;
			}
			return (outText.ToCharArray());
		}

		public byte[] Decode(char[] contents) {
			string stringObject = string.Empty;
			string In = new string(contents);
			int n = In.Length;

			// An input length that is not a multiple of four makes Substring throw on the last
			// group.
			for (int i = 1; i <= n; i += 4) {
				stringObject += Convert.ToString((char) (((Convert.ToChar(In.Substring(i - 1, 1)) - 32) * 4 + ((Convert.ToChar(In.Substring(i, 1))) - 32) / 16)));
				// Here the offset is not subtracted before the modulo; 32 is a multiple of 16 and
				// 4, so c%16 equals (c-32)%16.
				stringObject += Convert.ToString((char) ((Convert.ToChar(In.Substring(i, 1))) % 16 * 16 + ((Convert.ToChar(In.Substring(i + 1, 1))) - 32) / 4));
				stringObject += Convert.ToString((char) ((Convert.ToChar(In.Substring(i + 1, 1))) % 4 * 64 + (Convert.ToChar(In.Substring(i + 2, 1))) - 32));
			}
			return (Encoding.Default.GetBytes(stringObject));
		}

		private void initializeTables() {
      int i, j;
			
			lock (this) {
				charTable = new char[64];
				for (i = 0; i < charTable.Length; ++i) {
					charTable[i] = (char) (i + 32);
				}

				byteTable = new byte[128];
				for (j = 0; j < charTable.Length; ++j) {
					byteTable[charTable[j]] = (byte) (j);
				}
			}
		}
	}
}
