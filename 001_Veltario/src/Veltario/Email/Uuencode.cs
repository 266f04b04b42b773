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
		/// Table for decoding values
		/// </summary>
		///
		private static byte[] decTable = {99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61, 62, 63};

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
			int numChars = contents.Length/3;

			int mod = contents.Length%3;
			if (mod != 0) numChars++;

			char[] uu = new char[numChars*4];

			numChars = 0;
			for (int i=0;i<3*(contents.Length/3);i+=3)
			{
				uu[numChars] = encTable[(contents[i] >> 2) & 63];
				uu[numChars+1] = encTable[((contents[i] << 4) & 48) | ((contents[i+1] >> 4) & 15)];
				uu[numChars+2] = encTable[(((contents[i+2] >> 6) & 3) | ((contents[i+1] << 2) & 60))];
				uu[numChars+3] = encTable[contents[i+2] & 63];
				numChars+=4;

				if (bytesPerLine == numChars)
				{
					uu[numChars]= '\r';
					uu[numChars+1]='\n';

				}
			}//for

			switch (mod)
			{
				case 0 :
				{
					break;
				}
				case 1 :
				{
					uu[numChars] = encTable[(contents[contents.Length-1]>>2)&63];
					uu[numChars+1] = encTable[((contents[contents.Length-1]<<4)&48)];
					break;
				}
				case 2:
				{
					uu[numChars] = encTable[(contents[contents.Length-2]>>2)&63];
					uu[numChars+1] = encTable[((contents[contents.Length-2]<<4)&48)+((contents[contents.Length-1] >> 4) & 15)];
										uu[numChars+2] = encTable[((contents[contents.Length-1]<<2)&60)];
										break;
				}
								
			}//switch

			return uu;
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
			int a, b, c, d;
			int aa, bb, cc;
			int i, numDecoded;

			numDecoded = uu.Length;

			byte[] buf, temp;


			temp = new byte[numDecoded];

			buf = new byte[temp.Length];

			for (i=0;i<3*(uu.Length/4);i+=3)
			{
				a = decTable[uu[i]];
				b = decTable[uu[i+1]];
				c = decTable[uu[i+2]];
				d = decTable[uu[i+3]];

				aa = ((a << 2) & 255) | ((b >> 4) & 3);
				bb = ((b << 4) & 255) | ((c >> 2) & 15);
				cc = ((c << 6) & 255) | (d & 63);


				buf[i] = (byte)aa;
				buf[i+1] = (byte)bb;
				buf[i+2] = (byte)cc;
			}
			for (;i<numDecoded;i++) buf[i] = 0;

			return buf;
		   }
		}
	}

}
