/*
 * Builds a multipart message from parts made from a file, quoted-printable text, base64 bytes and
 * a stream, then writes it with ToString and parses the result back. The round trip checks that
 * headers, preamble, decoded bodies and attachment names survive. The second test covers
 * string-built parts, re-encoding, cloning, blanking a header and writing the charset.
 */
using System.IO;
using System.Text;
using Xunit;

namespace aspNetMime.Tests
{
	public class BuildTests : Licensed
	{
		[Fact]
		public void BuiltMultipartParsesBackToTheSameContent()
		{
			string folder = Samples.Folder();
			string path = Path.Combine(folder, "report.pdf");
			File.WriteAllBytes(path, Samples.Binary);

			// CreateFromFile takes the file name, gives a content type matching the .pdf extension
			// and marks the part as an attachment.
			MimePart file = MimePart.CreateFromFile(path);
			Assert.Equal("application/pdf", file.ContentTypeString);
			Assert.Equal("report.pdf", file.Filename);
			Assert.True(file.IsAttachment());

			MimePart text = new MimePart();
			text.ContentTypeString = "text/plain";
			// The charset is set before SetRawText encodes the text.
			text.CharSet = "utf-8";
			text.SetRawText("Grüße\r\nzweite Zeile", MimeEncoding.QuotedPrintable);
			// AppendText adds to the decoded text, which reads back as three lines.
			text.AppendText("\r\nmehr");

			MimePart binary = MimePart.CreateFromBinary(Samples.Binary, MimeEncoding.Base64);
			binary.ContentTypeString = "application/octet-stream";
			binary.MarkAsAttachment();
			binary.Filename = "raw.bin";

			MimePart stream = MimePart.CreateFromStream(new MemoryStream(Encoding.ASCII.GetBytes("from a stream")));
			stream.ContentTypeString = "text/plain";

			MimeMessage message = new MimeMessage();
			message.SetHeader("Subject", "Built");
			message.SetHeader(new Header("X-Tag", "one"));
			message.ContentTypeString = "multipart/mixed";
			message.Boundary = "=_b1";
			message.Preamble = "preamble";
			message.MimeParts.Add(text);
			message.MimeParts.Add(file);
			message.MimeParts.Add(binary);
			message.MimeParts.Add(stream);

			// Only the file part and the binary part marked as attachment count as attachments,
			// giving two; the text and stream parts do not.
			MimeMessage back = new MimeMessage(message.ToString());
			Assert.Equal("Built", back.Subject.Value);
			// Header lookup by name ignores letter case.
			Assert.Equal("one", back.Headers["x-tag"].Value);
			Assert.Equal("preamble", back.Preamble);
			Assert.Equal(4, back.MimeParts.Count);
			Assert.Equal("Grüße\r\nzweite Zeile\r\nmehr", back.MimeParts[0].DecodedText());
			Assert.Equal(Samples.Binary, back.MimeParts[1].Data());
			Assert.Equal("report.pdf", back.MimeParts[1].AttachmentName());
			Assert.Equal(Samples.Binary, back.MimeParts[2].Data());
			Assert.Equal("raw.bin", back.MimeParts[2].AttachmentName());
			Assert.Equal("from a stream", back.MimeParts[3].DecodedText());
			Assert.Equal(2, back.Attachments.Count);
		}

		[Fact]
		public void BuildsPartsFromStringsAndClones()
		{
			MimePart part = MimePart.CreateFromString("plain text");
			// CreateFromString picks quoted-printable when no encoding is given.
			Assert.Equal(MimeEncoding.QuotedPrintable, part.MimeEncoding);
			Assert.Equal("plain text", part.DecodedText());

			part.SetRawText(Encoding.ASCII.GetBytes("bytes"), MimeEncoding.Base64);
			Assert.Equal(MimeEncoding.Base64, part.MimeEncoding);
			// RawText holds the encoded body, and Trim allows for a line break after it.
			Assert.Equal("Ynl0ZXM=", part.RawText.Trim());
			Assert.Equal("bytes", Encoding.ASCII.GetString(part.Data()));

			part.SetHeader("Content-ID", "<id1>");
			// The clone does not share headers with the original, so changing the copy's
			// Content-ID leaves the original's unchanged.
			MimePart copy = part.Clone();
			// EmbeddedName is the Content-ID without its angle brackets.
			Assert.Equal("id1", copy.EmbeddedName());
			Assert.Equal("bytes", Encoding.ASCII.GetString(copy.Data()));
			copy.SetHeader("Content-ID", "<id2>");
			Assert.Equal("id1", part.EmbeddedName());

			// A blank value removes the header and stores a blank one.
			part.SetHeader("Content-ID", "");
			Assert.Equal(string.Empty, part.ContentID.Value);
			part.MarkAsInLine();
			Assert.True(part.IsInline());
			// With the blank Content-ID, the inline name is empty rather than null.
			Assert.Equal(string.Empty, part.InlineName());

			// The charset is set before the body is encoded, and a new Content-Type writes it.
			MimePart german = MimePart.CreateFromString("Grüße ä", "utf-8", MimeEncoding.Base64);
			Assert.Equal("Grüße ä", german.DecodedText());
			MimePart reread = new MimePart(german.ToString());
			Assert.Equal("utf-8", reread.CharSet);
			Assert.Equal("Grüße ä", reread.DecodedText());
			MimeMessage message = new MimeMessage();
			message.Boundary = "=_b2";
			// A boundary set on an empty message is written into its Content-Type and read back on
			// parsing.
			Assert.Equal("=_b2", new MimeMessage(message.ToString()).Boundary);
		}
	}
}
