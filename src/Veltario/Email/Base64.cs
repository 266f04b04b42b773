#pragma warning disable 1718

using Veltario.Util;

using System;

namespace Veltario.Email
{
	/// <summary>
	/// This class performs BASE64 encoding and decoding
	/// <P>
	/// <B>Sample code:</B>
	/// <BLOCKQUOTE><PRE>
	/// Base64 base64 = CodecFactory.GetCodec("base64");
	/// 
	/// String data =
	///         "This data will be encoded using the Base64 " +
	///         "algorithm and then will be decoded back into " +
	///         "its original state.";
	/// 
	/// char[] encodedData = base64.Encode(data.getBytes());
	/// byte[] decodedData = base.Decode(encodedData);
	/// 
	/// System.out.println("encoded data: " + new string(encodedData));
	/// System.out.println("decoded data: " + new string(decodedData));
	/// </PRE></BLOCKQUOTE>
	/// </summary>
	/// 
	[Serializable]
	public class Base64 : Codec
	{
		private static char[] ALPHABET =
			"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/="
			.ToCharArray();
		
		private static int[] TRANSLATION_TABLE = new int[256];
		
		private int MAX_LINE = 72;

		static Base64()
		{
			// Initialize translation table
			for (int i = 0; i < 256; i++) TRANSLATION_TABLE[i] = -1;
			for (int i = 'A'; i <= 'Z'; i++) TRANSLATION_TABLE[i] = i - 'A';
			for (int i = 'a'; i <= 'z'; i++) TRANSLATION_TABLE[i] = 26 + i - 'a';
			for (int i = '0'; i <= '9'; i++) TRANSLATION_TABLE[i] = 52 + i - '0';
			TRANSLATION_TABLE['+'] = 62;
			TRANSLATION_TABLE['/'] = 63;
		}

		/// <summary>
		/// Class constructor
		/// </summary>
		/// 
		public Base64()
		{
		}
		
		/// <summary>
		/// Encodes the specified array of bytes using Base64.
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
		public char[] Encode(byte[] data)
		{
		   lock (this)
		   {
			char[] result = new char[((data.Length + 2) / 3) * 6];

			int count = 0, lineLength = 0;
			bool b1, b2;
			int value;

			for (int i = 0; i < data.Length; i += 3)
			{
				// Convert 24 bits data into 4 bytes (6 bits each)
				value = 0xff & data[i];
				b1 = false;
				b2 = false;

				value <<= 8;
				if (i + 1 < data.Length)
				{
					value |= (0xff & data[i + 1]);
					b1 = true;
				}

				value <<= 8;
				if (i + 2 < data.Length)
				{
					value |= (0xff & data[i + 2]);
					b2 = true;
				}

				// Produce a 6 bits encoded value
				result[count + 3] = ALPHABET[(b2) ? (value & 0x3f) : 64];
				value >>= 6;
				result[count + 2] = ALPHABET[(b1) ? (value & 0x3f) : 64];
				value >>= 6;
				result[count + 1] = ALPHABET[value & 0x3f];
				value >>= 6;
				result[count] = ALPHABET[value & 0x3f];

				lineLength += 4;
				if (lineLength == MAX_LINE)
				{
					result[count + 4] = '\r';
					result[count + 5] = '\n';
					count += 2;
					lineLength = 0;
				}
				count += 4;
			}

			char[] encoded = new char[count];
			System.Array.Copy(result, 0, encoded, 0, count);
			return encoded;
		   }
		}

		/// <summary>
		/// Decodes the specified array of characters, which
		/// should be encoded using Base64 algorithm.
		/// </summary>
		/// 
		/// <param="data">
		/// an array of characters representing the encoded data
		/// </param>
		/// 
		/// <returns>
		/// the data decoded into an array of bytes
		/// </returns>
		///
		public byte[] Decode(char[] data)
		{
			int validChars = data.Length;
			for (int t = 0;  t < data.Length;  t++)
			{
				if (data[t] > 255 || TRANSLATION_TABLE[data[t]] < 0)
					validChars--;
			}
			
			int result_length;
			
			switch (validChars % 4)
			{
				case 0:
					result_length = (validChars / 4) * 3;
					break;
				
				case 2:
					result_length = ((validChars / 4) * 3) + 1;
					break;
				
				case 3:
					result_length = ((validChars / 4) * 3) + 2;
					break;
				
				default:
					// Empty data or bad data length
					result_length = ((validChars / 4) * 3);
					break;
			}
			
			// Prepare space for the decoded data
			byte[] result = new byte[result_length];
			
			int offset = 0;
			int shift = 0;
			int bits = 0;
			int value;

			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] > 255) value = -1;
				else value = TRANSLATION_TABLE[data[i]];

				if (value >= 0)
				{
					bits <<= 6;
					shift += 6;
					bits |= value;
					if (shift >= 8)
					{
						shift -= 8;
						result[offset++] = (byte)((bits >> shift) & 0xff);
					}
				}
			}

			if (offset != result.Length)
			{
				throw new Exception("Miscalculated data length (wrote " +
					offset + " instead of " + result.Length + ")");
			}
			return result;
		}
	}
}
