/*
 * Parses one sample multipart message from text, a stream and file bytes, and checks each result
 * with AssertSample against its addresses, date, preamble, part tree and decoded bodies. Other
 * tests cover saving attachments, a multibyte character split between stream reads, and a
 * multipart declaration whose body has no boundary lines.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace aspNetMime.Tests
{
	public class MessageTests : Licensed
	{
		private static void AssertSample(MimeMessage message)
		{
			Assert.Equal("Grüße from the lab", message.Subject.Value);
			Assert.Equal("ann@example.com", message.From.EmailAddress);
			Assert.Equal("Ann Lee", message.From.Name);
			Assert.Equal(2, message.To.Count);
			Assert.Equal("bob@example.com", message.To[0].EmailAddress);
			Assert.Equal("Doe, Carl", message.To[1].Name);
			Assert.Equal("dee@example.net", message.CC[0].EmailAddress);
			Assert.Equal("ann@reply.example.com", message.ReplyTo.Value);
			// Comparing in UTC keeps the check independent of the local time zone.
			Assert.Equal(new DateTime(2006, 5, 14, 18, 7, 12, DateTimeKind.Utc), message.Date.ToUniversalTime());
			Assert.Equal("This is a multi-part message.", message.Preamble);

			MimePartCollection parts = message.RetrieveAllParts();
			// Five parts against three top-level ones means two are nested, and a nested part
			// follows its parent in the list.
			Assert.Equal(5, parts.Count);
			Assert.Equal(3, message.MimeParts.Count);
			Assert.Same(message, parts[0].Parent);
			Assert.Same(parts[0], parts[1].Parent);
			Assert.Equal("Grüße, this line is soft broken.", parts[1].DecodedText());
			Assert.Equal("<html><body><p>Café <b>au lait</b></p></body></html>", parts[2].DecodedText());
			// PreviewText drops the HTML tags; with a length of 4 it keeps only "Café".
			Assert.Equal("Café au lait", parts[2].PreviewText());
			Assert.Equal("Café", parts[2].PreviewText(4));

			Assert.Single(message.Attachments);
			MimePart logo = parts[3];
			// The logo is inline with a Content-ID, so it is not an attachment and Attachments
			// holds only data.bin.
			Assert.False(logo.IsAttachment());
			Assert.True(logo.IsInline());
			Assert.Equal("logo.png", logo.InlineName());
			Assert.Equal("logo@lab", logo.EmbeddedName());
			MimePart data = message.Attachments[0];
			Assert.Equal("data.bin", data.AttachmentName());
			// InlineName is null for an attachment.
			Assert.Null(data.InlineName());
			Assert.Equal(Samples.Binary, data.Data());
		}

		[Fact]
		public void ParsesAMultipartMessageFromTextStreamAndFile()
		{
			string text = Samples.Multipart();
			AssertSample(new MimeMessage(text));

			MimeMessage fromStream = new MimeMessage();
			fromStream.Parse(new MemoryStream(Encoding.ASCII.GetBytes(text)));
			AssertSample(fromStream);

			string path = Path.Combine(Samples.Folder(), "sample.eml");
			File.WriteAllText(path, text, Encoding.ASCII);
			MimeMessage fromFile = new MimeMessage();
			fromFile.Parse(File.ReadAllBytes(path));
			AssertSample(fromFile);

			// The two bytes of the "é" fall on either side of the first 65535-byte read.
			string split = "Subject: u\r\nX-Pad: " + new string('a', 65515) + "\u00e9\r\n\r\nbody text";
			MimeMessage utf8 = new MimeMessage();
			utf8.Parse(new MemoryStream(Encoding.UTF8.GetBytes(split)), Encoding.UTF8);
			Assert.EndsWith("a\u00e9", utf8.Headers["x-pad"].Value);
			// Data returns the body bytes, read back here as UTF-8.
			Assert.Equal("body text", Encoding.UTF8.GetString(utf8.Data()));
		}

		[Fact]
		public void SavesAttachmentsAndWritesDecodedData()
		{
			MimeMessage message = new MimeMessage(Samples.Multipart());
			MimePart data = message.Attachments[0];
			string folder = Samples.Folder();

			Assert.True(data.Save(folder));
			Assert.Equal(Samples.Binary, File.ReadAllBytes(Path.Combine(folder, "data.bin")));
			// An existing file is kept unless overwriting is asked for.
			Assert.False(data.Save(folder));
			// The third argument gives the file name to use instead of the attachment name.
			Assert.True(data.Save(folder, true, "copy.bin"));
			Assert.Equal(Samples.Binary, File.ReadAllBytes(Path.Combine(folder, "copy.bin")));
			// A folder that does not exist raises MimeException and is not created.
			Assert.Throws<MimeException>(() => data.Save(Path.Combine(folder, "missing")));

			string path = Path.Combine(folder, "saved-as.bin");
			data.SaveAs(path);
			Assert.Equal(Samples.Binary, File.ReadAllBytes(path));

			MemoryStream stream = new MemoryStream();
			// WriteToStream writes the decoded body, so the quoted-printable soft break is gone.
			message.RetrieveAllParts()[1].WriteToStream(stream);
			Assert.Equal("Grüße, this line is soft broken.", Encoding.UTF8.GetString(stream.ToArray()));
		}

		[Fact]
		public void KeepsABodyWithoutBoundaryLinesAsText()
		{
			// A multipart Content-Type with no "--b" lines in the body yields no parts. The body
			// stays in RawText without its final line break.
			MimeMessage message = new MimeMessage("Content-Type: multipart/mixed; boundary=\"b\"\r\n\r\nno parts here\r\n");
			Assert.Empty(message.MimeParts);
			Assert.Equal("no parts here", message.RawText);

			MimeMessage plain = new MimeMessage();
			plain.Parse(new MemoryStream(Encoding.ASCII.GetBytes("Subject: s\r\n\r\nline one\r\nline two")));
			Assert.Equal("line one\r\nline two", plain.DecodedText());
			// A missing Date gives DateTime.MinValue, a missing From gives null and a missing To
			// gives an empty collection.
			Assert.Equal(DateTime.MinValue, plain.Date);
			Assert.Null(plain.From);
			Assert.Empty(plain.To);
		}
	}
}
