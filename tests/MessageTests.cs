/*
 * Tests for building, writing and reading e-mail. Most tests write a message with GetMessage,
 * parse the bytes with the EmailMessage or MimeMessage constructor, and compare headers, bodies
 * and parts with what went in. AssertSevenBitShortLines holds every written message to 7-bit bytes
 * and CRLF lines of at most 76 characters. Further tests cover attachments, HTML messages with
 * embedded images, header folding, the RFC 2047 encoder, uuencode, quoted-printable, address lists
 * and the ByteBuffer helpers.
 */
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
		/// <summary>
		/// The byte cast wraps past 255, so AllBytes(256) holds every byte value exactly once, in
		/// order 0 to 255.
		/// </summary>
		static byte[] AllBytes(int n)
		{
			byte[] b = new byte[n];
			for (int i = 0; i < n; i++)
				b[i] = (byte) i;
			return b;
		}

		/// <summary>
		/// Splitting on CRLF leaves any bare CR or LF inside a piece, where the IndexOf checks
		/// catch it.
		/// </summary>
		static void AssertSevenBitShortLines(byte[] message)
		{
			string text = Encoding.ASCII.GetString(message);
			foreach (byte b in message)
				Assert.True(b < 128, "message is 7-bit");
			foreach (string line in text.Split(new string[] { "\r\n" }, StringSplitOptions.None))
				Assert.True(line.Length <= 76 && line.IndexOf('\n') == -1 && line.IndexOf('\r') == -1, "line: " + line);
		}

		[Fact]
		public void PlainMessageRoundTripsWithoutBcc()
		{
			// The non-ASCII characters force encoded words, and the length forces more than one.
			string subject = "Gr\u00fc\u00dfe aus K\u00f6ln: \u00e4\u00f6\u00fc \u20ac and a subject long enough to take more than one encoded word";
			string body = "Hallo Welt,\r\nzweite Zeile mit \u00fc und \u20ac.\r\n";
			// As the assertions below show, the first argument is To and the second is From.
			EmailMessage msg = new EmailMessage("Ann <ann@example.org>", "bob@example.org");
			msg.Cc = "carl@example.org";
			msg.Bcc = "dora@example.org";
			// The subject is stored encoded, which is why the check after parsing decodes it with
			// RFC2047Encoder.
			msg.SetSubject(subject, "utf-8");
			msg.SetBody(body, "utf-8");

			// Handled as a MimeMessage, as a sender holds it, the message still drops its Bcc.
			byte[] bytes = ((MimeMessage) msg).GetMessage();
			AssertSevenBitShortLines(bytes);
			Assert.DoesNotContain("dora", Encoding.ASCII.GetString(bytes));

			// Parsing the written bytes back checks that every header except Bcc survives.
			EmailMessage back = new EmailMessage(bytes);
			Assert.Equal("Ann <ann@example.org>", back.To);
			Assert.Equal("bob@example.org", back.From);
			Assert.Equal("carl@example.org", back.Cc);
			Assert.Null(back.Bcc);
			Assert.Equal(subject, RFC2047Encoder.Decode(back.Subject));
			Assert.Equal(body, back.GetBody());
			Assert.Equal("text/plain", back.GetContentType());

			// The content type of an e-mail message is its header, also when handled as a MimeMessage.
			MimeMessage mime = new EmailMessage();
			mime.SetContentType("text/html");
			Assert.Equal("us-ascii", mime.GetHeader("Content-Type").GetAttribute("charset").Value);
			// Replacing the header changes what GetContentType returns, so the type is read from
			// the header.
			mime.AddReplaceHeader("Content-Type", "text/enriched");
			Assert.Equal("text/enriched", mime.GetContentType());
		}

		[Fact]
		public void AttachmentsRoundTripByteForByte()
		{
			string dir = Path.Combine(Path.GetTempPath(), "veltario-msg-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string png = Path.Combine(dir, "picture.png");
				// Every byte value is present, so any transfer encoding must keep all of them.
				File.WriteAllBytes(png, AllBytes(256));
				// A line that looks like a boundary, followed by a blank line, must stay inside
				// the attachment and must not split the message.
				byte[] data = Encoding.ASCII.GetBytes("--not a boundary\r\n\r\nsecond\r\n");

				// The arguments are To, From, subject and body.
				EmailMessage msg = new EmailMessage("ann@example.org", "bob@example.org", "files", "see the files");
				msg.Bcc = "dora@example.org";
				msg.AddAttachment(new Attachment(png));
				msg.AddAttachment(new Attachment("data.bin", data));

				// A Bcc makes GetMessage parse and regenerate the multipart message.
				byte[] bytes = msg.GetMessage();
				AssertSevenBitShortLines(bytes);
				EmailMessage back = new EmailMessage(bytes);
				Assert.Null(back.Bcc);
				Assert.Equal("see the files", back.GetBody());

				// GetAttachments returns a non-generic enumerator; the attachments come back in
				// the order they were added.
				ArrayList list = new ArrayList();
				IEnumerator e = back.GetAttachments();
				while (e.MoveNext())
					list.Add(e.Current);
				Assert.Equal(2, list.Count);
				Attachment a = (Attachment) list[0], b = (Attachment) list[1];
				Assert.Equal("picture.png", a.GetFilename());
				Assert.Equal("image/png", a.GetContentType());
				Assert.Equal(AllBytes(256), a.GetFileData());
				Assert.Equal("data.bin", b.GetFilename());
				Assert.Equal("application/octet-stream", b.GetContentType());
				Assert.Equal(data, b.GetFileData());

				// A received message without a transfer encoding takes an attachment too.
				EmailMessage received = new EmailMessage(Encoding.ASCII.GetBytes("From: ann@example.org\r\nContent-Type: text/plain\r\n\r\nhello"));
				received.AddAttachment(new Attachment("data.bin", data));
				// After the attachment is added, the original text is still the body.
				Assert.Equal("hello", new EmailMessage(received.GetMessage()).GetBody());

				// A part without a name has no file name.
				Assert.Null(new Attachment(new byte[] { 1, 2 }).GetFilename());

				// A binary type with "text" past its main type is still sent in BASE64.
				Attachment odt = new Attachment("report.odt", AllBytes(256));
				// Only the main type decides whether the content is text, so "text" in the subtype
				// does not change the encoding.
				odt.SetContentType("application/vnd.oasis.opendocument.text");
				Assert.Equal("BASE64", odt.GetContentEncoding());
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void HtmlMessageKeepsItsBodyAsMimeMessage()
		{
			string dir = Path.Combine(Path.GetTempPath(), "veltario-html-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string png = Path.Combine(dir, "logo.png");
				File.WriteAllBytes(png, AllBytes(100));
				// A text body, an HTML body and an image that the HTML refers to as "cid:logo".
				HtmlEmailMessage html = new HtmlEmailMessage();
				html.To = "ann@example.org";
				html.From = "bob@example.org";
				html.Subject = "news";
				html.SetTextBody("plain text version, Gr\u00fc\u00dfe");
				html.SetHtmlBody("<p>html \u20ac <img src=\"cid:logo\"></p>");
				html.Embed(new FileInfo(png), "logo");

				MimeMessage mime = html;
				byte[] bytes;
				// The image is read also while it is open for reading elsewhere.
				using (new FileStream(png, FileMode.Open, FileAccess.Read, FileShare.Read))
					bytes = mime.GetMessage();
				AssertSevenBitShortLines(bytes);
				// GetBody on the whole message gives the plain text version, the first leaf part.
				MimeMessage back = new EmailMessage(bytes);
				Assert.Equal("plain text version, Gr\u00fc\u00dfe", back.GetBody());

				// Expected layout: part 0 is multipart/alternative with the text part first and
				// the HTML part second, and part 1 is the image.
				MimeMessage alternative = back.GetPart(0);
				Assert.Equal("multipart/alternative", alternative.GetContentType());
				Assert.Equal("text/plain", alternative.GetPart(0).GetContentType());
				Assert.Equal("<p>html \u20ac <img src=\"cid:logo\"></p>", alternative.GetPart(1).GetBody());
				MimeMessage image = back.GetPart(1);
				// The name given to Embed becomes the Content-ID, wrapped in angle brackets.
				Assert.Equal("<logo>", image.GetHeaderValue("Content-ID"));
				Assert.Equal("image/png", image.GetContentType());
				Assert.Equal(AllBytes(100), image.GetBodyData());
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void HtmlMessageFailsOnAnImageItCannotRead()
		{
			// The path does not exist yet.
			string png = Path.Combine(Path.GetTempPath(), "veltario-logo-" + Guid.NewGuid().ToString("N") + ".png");
			HtmlEmailMessage html = new HtmlEmailMessage();
			html.SetHtmlBody("<img src=\"cid:logo\">");
			html.Embed(new FileInfo(png), "logo");
			// The missing file is noticed when GetMessage runs, not when Embed is called.
			Assert.ThrowsAny<Exception>(() => html.GetMessage());

			// Once the image is there, the message is built whole, its parts once.
			File.WriteAllBytes(png, AllBytes(10));
			try
			{
				// A second GetMessage after the failed one yields exactly two parts, so index 2 is
				// out of range and the failure left no part behind twice.
				MimeMessage back = new MimeMessage(html.GetMessage());
				Assert.Equal("multipart/alternative", back.GetPart(0).GetContentType());
				Assert.Equal(AllBytes(10), back.GetPart(1).GetBodyData());
				Assert.Throws<ArgumentOutOfRangeException>(() => back.GetPart(2));
			}
			finally
			{
				File.Delete(png);
			}
		}

		[Fact]
		public void ReceivedMessageWithFoldedAndEncodedHeaders()
		{
			// Headers folded with a space and with a tab, B- and Q-encoded words, a quoted
			// boundary on a continuation line, a preamble, and a UTF-8 text part sent as 8bit.
			string raw = "Date: Fri, 18 Dec 2026 10:30:00 +0000\r\n" +
				"From: =?iso-8859-1?Q?Andr=E9?= <andre@example.org>\r\n" +
				"Bcc: dora@example.org\r\n" +
				"Subject: =?utf-8?B?R3LDvMOfZQ==?=\r\n =?utf-8?Q?_aus_K=C3=B6ln?= and\r\n\tmore\r\n" +
				"Content-Type: multipart/alternative;\r\n\tboundary=\"b1\"\r\n" +
				"\r\n" +
				"preamble\r\n--b1\r\n" +
				"Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\nK\u00f6ln\r\n--b1\r\n" +
				"Content-Type: text/html\r\n\r\n<b>K</b>\r\n--b1--\r\n";
			// UTF8 is used because the text part holds a non-ASCII character.
			EmailMessage msg = new EmailMessage(Encoding.UTF8.GetBytes(raw));
			// Unfolding removes the CRLF but keeps the whitespace after it, so the tab survives;
			// the space between the two encoded words is dropped.
			Assert.Equal("Gr\u00fc\u00dfe aus K\u00f6ln and\tmore", RFC2047Encoder.Decode(msg.Subject));
			Assert.Equal("Andr\u00e9 <andre@example.org>", RFC2047Encoder.Decode(msg.From));
			Assert.Equal(new DateTime(2026, 12, 18, 10, 30, 0, DateTimeKind.Utc), msg.GetDate(CultureInfo.InvariantCulture).ToUniversalTime());
			EmailMessage cet = new EmailMessage(Encoding.ASCII.GetBytes("Date: Fri, 18 Dec 2026 10:30:00 +0100\r\n\r\nhi"));
			// With the offset +0100, 10:30 local time is 9:30 UTC.
			Assert.Equal(new DateTime(2026, 12, 18, 9, 30, 0, DateTimeKind.Utc), cet.GetDate(CultureInfo.InvariantCulture).ToUniversalTime());
			// A day of one digit, as many mailers write it.
			cet = new EmailMessage(Encoding.ASCII.GetBytes("Date: Tue, 8 Dec 2026 10:30:00 +0100\r\n\r\nhi"));
			Assert.Equal(new DateTime(2026, 12, 8, 9, 30, 0, DateTimeKind.Utc), cet.GetDate(CultureInfo.InvariantCulture).ToUniversalTime());
			Assert.Equal("multipart/alternative", msg.GetContentType());
			// GetBody of the multipart message gives its first text part, decoded as UTF-8.
			Assert.Equal("K\u00f6ln", msg.GetBody());

			// Without its Bcc the message is written anew, its preamble kept apart from the first part.
			msg = new EmailMessage(msg.GetMessage());
			Assert.Null(msg.Bcc);
			Assert.Equal("K\u00f6ln", msg.GetBody());
			Assert.Equal("<b>K</b>", msg.GetPart(1).GetBody());

			// A multipart message without parts gives its preamble as its body.
			msg = new EmailMessage(Encoding.ASCII.GetBytes("Content-Type: multipart/mixed; boundary=b\r\n\r\npreamble only"));
			// There is no boundary line, so nothing separates parts and the whole text after the
			// headers counts as the body.
			Assert.Equal("preamble only", msg.GetBody());

			// A charset without a value leaves the body in the default one.
			Assert.Equal("hello", new MimeMessage(Encoding.ASCII.GetBytes("Content-Type: text/plain; charset\r\n\r\nhello")).GetBody());
		}

		[Fact]
		public void ChangedPartIsWrittenWithItsParent()
		{
			string raw = "Content-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nold\r\n--b--\r\n";
			MimeMessage msg = new MimeMessage(Encoding.ASCII.GetBytes(raw));
			// An unchanged parsed message is written back byte for byte.
			Assert.Equal(raw, Encoding.ASCII.GetString(msg.GetMessage()));
			// A body change in a part must reach the parent's output, so the parent cannot reuse
			// its parsed bytes once a part has changed.
			msg.GetPart(0).SetBody(Encoding.ASCII.GetBytes("new"));
			Assert.Equal("new", new MimeMessage(msg.GetMessage()).GetPart(0).GetBody());
		}

		[Fact]
		public void ByteBufferFindsAndCountsEveryMatch()
		{
			// The search starts again after a partial match, so an overlapping match is found.
			Assert.Equal(4, new ByteBuffer(Encoding.ASCII.GetBytes("x--a--a--b")).IndexOf("--a--b", "US-ASCII"));
			// Without skipping, an empty token between two delimiters counts as a token.
			ByteBufferTokenizer tokens = new ByteBufferTokenizer(new ByteBuffer(Encoding.ASCII.GetBytes("a,,b")), new byte[] { 44 }, false, false);
			Assert.Equal(3, tokens.CountTokens());
			Assert.Equal("a", tokens.NextToken().ToString("US-ASCII"));
		}

		[Fact]
		public void LongHeadersAreFoldedAndUnfoldedWithTheirSpace()
		{
			string words = "one two three four five six seven eight nine ten eleven twelve thirteen fourteen fifteen";
			MimeMessage msg = new MimeMessage();
			// The subject is far longer than 76 characters, so it must be folded. The name
			// parameter holds a ';' inside quotes, which must not end the parameter.
			msg.AddHeader("Subject", words);
			msg.AddHeader("Content-Type", "text/plain; charset=us-ascii; name=\"a; b.txt\"");
			msg.SetBody(new byte[] { 65 });
			byte[] bytes = msg.GetMessage();
			AssertSevenBitShortLines(bytes);
			MimeMessage back = new MimeMessage(bytes);
			// Unfolding gives back the exact words, with their single spaces.
			Assert.Equal(words, back.GetHeaderValue("Subject"));
			Assert.Equal("text/plain", back.GetContentType());
			// Header and attribute lookups ignore case, and the quoted value comes back with its
			// quotes.
			Assert.Equal("\"a; b.txt\"", back.GetHeader("content-type").GetAttribute("NAME").Value);
		}

		[Fact]
		public void Rfc2047DecodesBAndQWordsAndLeavesAsciiAlone()
		{
			// In Q encoding '_' stands for a space and =E9 for the ISO-8859-1 byte of é.
			Assert.Equal("caf\u00e9 au lait", RFC2047Encoder.Decode("=?ISO-8859-1?Q?caf=E9_au_lait?="));
			// White space between two encoded words is dropped, around plain text it stays.
			Assert.Equal("\u00e9\u00e9 x \u00e9", RFC2047Encoder.Decode("=?utf-8?B?w6k=?= \r\n =?utf-8*en?q?=C3=A9?= x =?utf-8?B?w6k=?="));
			// Text that only resembles an encoded word is left as it is.
			Assert.Equal("a=?b? = c?=", RFC2047Encoder.Decode("a=?b? = c?="));
			// Pure ASCII comes back unencoded.
			Assert.Equal("plain (ascii) = text", RFC2047Encoder.Encode("plain (ascii) = text", "utf-8", 0));
			// Sixty two-byte UTF-8 characters and one character outside the BMP, written as a
			// surrogate pair.
			string text = new string('\u00e9', 60) + "\ud83d\ude00";
			string encoded = RFC2047Encoder.Encode(text, "utf-8", 9);
			// Each word is at most 75 characters and B-encoded in UTF-8. Decoding must give back
			// the exact text, so no split between words may lose a multi-byte sequence or the
			// surrogate pair.
			foreach (string word in encoded.Split(' '))
				Assert.True(word.Length <= 75 && word.StartsWith("=?utf-8?B?"), word);
			Assert.Equal(text, RFC2047Encoder.Decode(encoded));
		}

		[Fact]
		public void UuencodeRoundTripsAllByteValues()
		{
			Uuencode uu = new Uuencode();
			// Encoded lines are at most 60 characters and use only '!' to '`', so zero is written
			// as '`' rather than a space.
			char[] chars = uu.Encode(AllBytes(256));
			foreach (string line in new string(chars).Split(new string[] { "\r\n" }, StringSplitOptions.None))
			{
				Assert.True(line.Length <= 60);
				foreach (char c in line)
					Assert.InRange(c, '!', '`');
			}
			Assert.Equal(AllBytes(256), uu.Decode(chars));
			// Lengths 1 to 5 include the ones that are not multiples of three.
			for (int n = 1; n <= 5; n++)
				Assert.Equal(AllBytes(n), uu.Decode(uu.Encode(AllBytes(n))));
			// "Cat" in the space form and the '`' form of zero.
			Assert.Equal(Encoding.ASCII.GetBytes("Cat"), uu.Decode("0V%T".ToCharArray()));
			// Four characters decode to three zero bytes, whether zero is written as a space or as
			// '`'.
			Assert.Equal(new byte[3], uu.Decode("    ".ToCharArray()));
			Assert.Equal(new byte[3], uu.Decode("````".ToCharArray()));

			// Through a MIME part with that transfer encoding.
			MimeMessage msg = new MimeMessage();
			// The header is set before SetBody, so the body is stored uuencoded.
			msg.AddHeader("Content-Transfer-Encoding", "uuencode");
			msg.SetBody(AllBytes(256));
			AssertSevenBitShortLines(msg.GetMessage());
			Assert.Equal(AllBytes(256), new MimeMessage(msg.GetMessage()).GetBodyData());
		}

		[Fact]
		public void QuotedPrintableWritesAndReadsCrlfLineBreaks()
		{
			QuotedPrintable qp = new QuotedPrintable();
			// A space before the line break is written as =20, and the CRLF is kept.
			Assert.Equal("one=20\r\ntwo", new string(qp.Encode(Encoding.ASCII.GetBytes("one \r\ntwo"))));
			// Trailing spaces before a line break are dropped when decoding.
			Assert.Equal(Encoding.ASCII.GetBytes("one\r\ntwo\r\n"), qp.Decode("one\r\ntwo   \r\n".ToCharArray()));
			// A bare LF is read as CRLF, and "=" followed by CRLF is a soft break that joins "tw"
			// and "o".
			Assert.Equal(Encoding.ASCII.GetBytes("one\r\ntwo"), qp.Decode("one\ntw=\r\no".ToCharArray()));
		}

		[Fact]
		public void QuotedPrintableQuotesWhiteSpaceAtTheEnd()
		{
			QuotedPrintable qp = new QuotedPrintable();
			// White space at the end of the data is quoted as well: a space as =20 and a tab as
			// =09.
			Assert.Equal("total: 5=20", new string(qp.Encode(Encoding.ASCII.GetBytes("total: 5 "))));
			Assert.Equal("a=09", new string(qp.Encode(Encoding.ASCII.GetBytes("a\t"))));
		}

		[Fact]
		public void AddressHeaderEncodesNamesAndKeepsAddresses()
		{
			string to = "J\u00f6rg M\u00fcller <joerg@example.org>, ann@example.org";
			EmailMessage msg = new EmailMessage();
			// SetTo encodes the display names in UTF-8; the addresses must stay readable for
			// EmailAddressList.
			msg.SetTo(to, "utf-8");
			IEnumerator e = new EmailAddressList(msg.To).GetEmailAddresses();
			Assert.True(e.MoveNext());
			Assert.Equal("joerg@example.org", ((EmailAddress) e.Current).Address);
			Assert.True(e.MoveNext());
			Assert.Equal("ann@example.org", ((EmailAddress) e.Current).Address);
			Assert.False(e.MoveNext());
			// Decoding gives back the exact input.
			Assert.Equal(to, RFC2047Encoder.Decode(msg.To));
		}

		[Fact]
		public void AddressListParsesNamesQuotesAndComments()
		{
			// The four entries are a quoted name holding a comma, a bare display name, a name in a
			// trailing comment, and a bare address; one comma has no space after it.
			IEnumerator e = new EmailAddressList("\"Doe, John\" <jd@example.org>, Ann Lee <ann@example.org>,bob@example.org (Bob Smith), carl@example.org").GetEmailAddresses();
			// Each entry is "address|name"; the bare address has an empty name.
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
