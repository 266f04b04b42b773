using System.Text;
using Veltario.Email;
using Xunit;

namespace Veltario.Tests
{
	public class CodecTests
	{
		[Theory]
		[InlineData("", "")]
		[InlineData("f", "Zg==")]
		[InlineData("fo", "Zm8=")]
		[InlineData("foobar", "Zm9vYmFy")]
		public void Base64RoundTrips(string text, string encoded)
		{
			Base64 codec = new Base64();
			char[] chars = codec.Encode(Encoding.ASCII.GetBytes(text));
			Assert.Equal(encoded, new string(chars));
			Assert.Equal(text, Encoding.ASCII.GetString(codec.Decode(chars)));
		}

		[Theory]
		[InlineData("")]
		[InlineData("plain text")]
		[InlineData("caf\u00e9 = 100 \u20ac\r\nsecond line")]
		public void QuotedPrintableRoundTrips(string text)
		{
			QuotedPrintable codec = new QuotedPrintable();
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			char[] chars = codec.Encode(bytes);
			foreach (char c in chars)
				Assert.True(c < 128, "encoded output is 7-bit");
			Assert.Equal(bytes, codec.Decode(chars));
		}

		[Fact]
		public void QuotedPrintableEscapesEqualsAndEightBitBytes()
		{
			char[] chars = new QuotedPrintable().Encode(Encoding.UTF8.GetBytes("a=\u00e9"));
			Assert.Equal("a=3D=C3=A9", new string(chars));
		}

		[Fact]
		public void CodecFactoryChoosesByName()
		{
			Assert.IsType<Base64>(CodecFactory.GetCodec("B"));
			Assert.IsType<Base64>(CodecFactory.GetCodec("base64"));
			Assert.IsType<QuotedPrintable>(CodecFactory.GetCodec("Quoted-Printable"));
			Assert.IsType<Uuencode>(CodecFactory.GetCodec("uuencode"));
			Assert.Null(CodecFactory.GetCodec("7bit"));
		}
	}
}
