using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using Veltario.Email;
using Veltario.Util;
using Xunit;
using Assert = Xunit.Assert;

namespace Veltario.Tests
{
	public class MessageTests
	{
		static byte[] AllBytes(int n)
		{
			byte[] b = new byte[n];
			for (int i = 0; i < n; i++)
				b[i] = (byte) i;
			return b;
		}

		static void AssertSevenBitShortLines(byte[] message)
		{
			string text = Encoding.ASCII.GetString(message);
			foreach (byte b in message)
				Assert.True(b < 128, "message is 7-bit");
			foreach (string line in text.Split(new string[] { "\r\n" }, StringSplitOptions.None))
				Assert.True(line.Length <= 76 && line.IndexOf('\n') == -1 && line.IndexOf('\r') == -1, "line: " + line);
		}

		[Fact]
		public void Rfc2047DecodesBAndQWordsAndLeavesAsciiAlone()
		{
			Assert.Equal("caf\u00e9 au lait", RFC2047Encoder.Decode("=?ISO-8859-1?Q?caf=E9_au_lait?="));
			// White space between two encoded words is dropped, around plain text it stays.
			Assert.Equal("\u00e9\u00e9 x \u00e9", RFC2047Encoder.Decode("=?utf-8?B?w6k=?= \r\n =?utf-8*en?q?=C3=A9?= x =?utf-8?B?w6k=?="));
			Assert.Equal("a=?b? = c?=", RFC2047Encoder.Decode("a=?b? = c?="));
			Assert.Equal("plain (ascii) = text", RFC2047Encoder.Encode("plain (ascii) = text", "utf-8", 0));
			string text = new string('\u00e9', 60) + "\ud83d\ude00";
			string encoded = RFC2047Encoder.Encode(text, "utf-8", 9);
			foreach (string word in encoded.Split(' '))
				Assert.True(word.Length <= 75 && word.StartsWith("=?utf-8?B?"), word);
			Assert.Equal(text, RFC2047Encoder.Decode(encoded));
		}

		[Fact]
		public void UuencodeRoundTripsAllByteValues()
		{
			Uuencode uu = new Uuencode();
			char[] chars = uu.Encode(AllBytes(256));
			foreach (string line in new string(chars).Split(new string[] { "\r\n" }, StringSplitOptions.None))
			{
				Assert.True(line.Length <= 60);
				foreach (char c in line)
					Assert.InRange(c, '!', '`');
			}
			Assert.Equal(AllBytes(256), uu.Decode(chars));
			for (int n = 1; n <= 5; n++)
				Assert.Equal(AllBytes(n), uu.Decode(uu.Encode(AllBytes(n))));
			// "Cat" in the space form and the '`' form of zero.
			Assert.Equal(Encoding.ASCII.GetBytes("Cat"), uu.Decode("0V%T".ToCharArray()));
			Assert.Equal(new byte[3], uu.Decode("    ".ToCharArray()));
			Assert.Equal(new byte[3], uu.Decode("````".ToCharArray()));

			// Through a MIME part with that transfer encoding.
			MimeMessage msg = new MimeMessage();
			msg.AddHeader("Content-Transfer-Encoding", "uuencode");
			msg.SetBody(AllBytes(256));
			Assert.Equal(AllBytes(256), new MimeMessage(msg.GetMessage()).GetBodyData());
		}

		[Fact]
		public void AddressListParsesNamesQuotesAndComments()
		{
			IEnumerator e = new EmailAddressList("\"Doe, John\" <jd@example.org>, Ann Lee <ann@example.org>,bob@example.org (Bob Smith), carl@example.org").GetEmailAddresses();
			string[] expected = { "jd@example.org|Doe, John", "ann@example.org|Ann Lee", "bob@example.org|Bob Smith", "carl@example.org|" };
			foreach (string x in expected)
			{
				Assert.True(e.MoveNext());
				EmailAddress a = (EmailAddress) e.Current;
				Assert.Equal(x, a.Address + "|" + a.Name);
			}
			Assert.False(e.MoveNext());
		}
	}
}
