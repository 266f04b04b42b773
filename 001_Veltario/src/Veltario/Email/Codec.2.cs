namespace Veltario.Email
{
	/// <summary>
	/// Decode contents.
	/// </summary>
	public interface Codec
	{
		/// <summary>
		/// Encodes the data in the given byte array into characters.
		/// </summary>
		/// <param name="contents">The array of bytes to encode.</param>
		char[] Encode(byte[] contents);

		/// <summary>
		/// Decodes the provided data into a byte array of decoded contents.
		/// </summary>
		/// <param name="contents">The array of encoded characters to decode.</param>
		byte[] Decode(char[] contents);
	}
}
