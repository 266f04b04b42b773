using System;
using System.Text;

namespace Veltario.Licensing
{
	/// <summary>
	/// Encodes license data as dash separated hexadecimal text.
	/// </summary>
	public class DashedHexCodec : TextCodecBase
	{
		private const string Separator = "-";
		private const string HexFormat = "X2";

		private static readonly Encoding e_encoding = Encoding.Unicode;

		/// <summary>
		/// Encode the license buffer.
		/// </summary>
		/// <param name="buffer">The buffer to encode.</param>
		/// <returns>String that represents the license</returns>
		public string Serialize(byte[] buffer)
		{
			Veltario.Util.Preconditions.ThrowIfNullDefault(buffer);
			
			StringBuilder b = new StringBuilder();
			for(int i = 0; i < buffer.Length; i++)
			{
				if(i > 0) b.Append(Separator);
				b.Append(buffer[i].ToString(HexFormat));
			}
			
			return b.ToString();
		}
		
		/// <summary>
		/// Decode a string into a license buffer (byte[]).
		/// </summary>
		/// <param name="data">The string to decode.</param>
		/// <returns>byte[] that represents the decoded license</returns>
		public byte[] Deserialize(string data)
		{
			Veltario.Util.Preconditions.ThrowIfNullDefault(data);
			
			string[] elements = data.Split("-".ToCharArray());
			byte[] byteArray = new byte[elements.Length];

			for(int i = 0; i < byteArray.Length; i++)
				byteArray[i] = byte.Parse(elements[i], System.Globalization.NumberStyles.HexNumber);
			
			return byteArray;
		}

		/// <summary>
		/// Encode the license buffer, as IBinaryDataFormat names it.
		/// </summary>
		public string Format(byte[] buffer)
		{
			return Serialize(buffer);
		}

		/// <summary>
		/// Decode the license string, as IBinaryDataFormat names it.
		/// </summary>
		public byte[] Parse(string data)
		{
			return Deserialize(data);
		}
	}
}
