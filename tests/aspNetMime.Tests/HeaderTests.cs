/*
 * Checks header parsing from a string, a stream and a byte array, including unfolding,
 * Content-Type parameters, RFC 2047 encoded words and RFC 2231 split parameters. It round trips
 * values through EncodeHeaderValue in base64 and quoted-printable under a 76-character line limit.
 * It also checks the static helpers that classify a part by Content-Type and Content-Disposition.
 */
using System.IO;
using System.Text;
using Xunit;

namespace aspNetMime.Tests
{
	public class HeaderTests : Licensed
	{
		/// <summary>
		/// Content-Type continues on a tab-indented line and X-Long on a space-indented one. The
		/// Subject puts a plain word between two encoded words that use different charsets and
		/// encodings.
		/// </summary>
		private const string Block = "Content-Type: text/plain;\r\n\tcharset=\"utf-8\"; format=flowed\r\n" +
			"X-Long: one\r\n two\r\n" +
			"Subject: =?utf-8?B?R3LDvMOfZQ==?= und =?iso-8859-1?Q?K=F6ln_Dom?=\r\n" +
			"\r\nbody\r\n";

		[Fact]
		public void ParsesParametersFoldedLinesAndEncodedWords()
		{
			HeaderCollection fromString = HeaderCollection.ParseString(Block, Encoding.ASCII);
			HeaderCollection fromStream = HeaderCollection.ParseStream(new MemoryStream(Encoding.ASCII.GetBytes(Block)), Encoding.ASCII);
			HeaderCollection fromBinary = HeaderCollection.ParseBinary(Encoding.ASCII.GetBytes(Block), Encoding.ASCII);
			foreach (HeaderCollection headers in new[] { fromString, fromStream, fromBinary })
			{
				// The blank line ends the block, so "body" is never read as a header and three
				// headers remain.
				Assert.Equal(3, headers.Count);
				Assert.Equal("text/plain", headers["content-type"].Value);
				Assert.Equal("utf-8", headers.FindParameter("Content-Type", "charset"));
				Assert.Equal("flowed", headers.FindParameter("Content-Type", "format"));
				// A missing parameter gives null, not an empty string.
				Assert.Null(headers.FindParameter("Content-Type", "boundary"));
				// Unfolding joins "one" and "two" with a single space.
				Assert.Equal("one two", headers["X-Long"].Value);
				Assert.Equal("Grüße und Köln Dom", headers["subject"].Value);
			}
			// RFC 2231 segments are joined when the first one opens the parameter text.
			Header segmented = new Header("Content-Type: application/pdf;name*0=\"long \";\r\n name*1=\"file.pdf\"");
			// The name*0 and name*1 segments, split across a folded line, are joined in order
			// without their quotes.
			Assert.Equal("long file.pdf", segmented.HeaderParameters["name"]);
		}

		[Theory]
		[InlineData("utf-8", MimeEncoding.Base64)]
		[InlineData("iso-8859-1", MimeEncoding.QuotedPrintable)]
		public void EncodedHeaderValuesRoundTrip(string charset, MimeEncoding encoding)
		{
			string value = "Grüße aus Köln, eine recht lange Betreffzeile mit Umlauten äöü und noch mehr Text";
			string encoded = Header.EncodeHeaderValue(value, charset, encoding);
			// A long value is split into several encoded words. Each continuation line starts with
			// CRLF, a tab and a new encoded word in the same charset.
			Assert.Contains("\r\n\t=?" + charset + "?", encoded);
			foreach (string line in encoded.Split('\n'))
			{
				// No line, less its CR, may exceed 76 characters.
				Assert.True(line.TrimEnd('\r').Length <= 76, line);
			}
			Header header = new Header("Subject: " + encoded);
			Assert.Equal(value, header.Value);
			// The parsed header reports the encoding and charset the value was written with.
			Assert.Equal(encoding, header.HeaderEncoding);
			Assert.Equal(charset, header.CharSet);
		}

		[Fact]
		public void ClassifiesPartsByTheirHeaders()
		{
			HeaderCollection attachment = HeaderCollection.ParseString("Content-Type: image/gif\r\nContent-Disposition: attachment; filename=a.gif\r\n");
			Assert.True(HeaderCollection.IsAttachment(attachment));
			Assert.False(HeaderCollection.IsInline(attachment));
			Assert.True(HeaderCollection.IsImage(attachment));
			// With a subtype, IsImage also compares the part after "image/", so gif matches and
			// png does not.
			Assert.True(HeaderCollection.IsImage(attachment, "gif"));
			Assert.False(HeaderCollection.IsImage(attachment, "png"));

			HeaderCollection inline = HeaderCollection.ParseString("Content-Type: text/plain\r\nContent-Disposition: inline\r\n");
			Assert.True(HeaderCollection.IsInline(inline));
			Assert.False(HeaderCollection.IsAttachment(inline));

			HeaderCollection message = HeaderCollection.ParseString("Content-Type: message/rfc822\r\n");
			Assert.True(HeaderCollection.IsMessage(message));
			// A message/rfc822 part counts as an attachment even without Content-Disposition.
			Assert.True(HeaderCollection.IsAttachment(message));
			Assert.False(HeaderCollection.IsMultiPart(message));

			HeaderCollection multi = HeaderCollection.ParseString("Content-Type: multipart/related; boundary=x\r\n");
			Assert.True(HeaderCollection.IsMultiPart(multi));
			Assert.False(HeaderCollection.IsMessage(multi));
			// The header name is matched in any letter case.
			Assert.Equal("x", multi.FindParameter("content-type", "boundary"));
		}
	}
}
