#pragma warning disable 1718

using System;

namespace Veltario.Email
{
	/// <summary>
	/// Convenience class. <BR>
	/// <BLOCKQUOTE><B>Sample code:</B></BLOCKQUOTE>
	/// <BLOCKQUOTE><PRE>
	/// Codec codec = CodecFactory.getCodec("base64");
	/// 
	/// char[] encodedData = codec.encode("some data to be encoded".getBytes());
	/// byte[] decodedData = codec.decode(encodedData);
	/// </PRE></BLOCKQUOTE>
	/// </summary>
	/// 
	[Serializable]
	public class CodecFactory
	{
		/// <summary>
		/// A private default class constructor to prevent instantiation
		/// </summary>
		///
		private CodecFactory() {}

		/// <summary>
		/// Constructs a new instance of Codec.
		/// </summary>
		/// 
		public static Codec GetCodec(string name)
		{
			if (name == null) return null;
			switch (name.ToLower())
			{
				case "b":
				case "base64":
					return new Base64();

				case "q":
				case "quoted-printable":
					return new QuotedPrintable();

				case "uuencode":
					return new Uuencode();

				default:
					return null;
			}
		}
	}
}
