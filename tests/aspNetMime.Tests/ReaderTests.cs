/*
 * Tests MimeReader, which reads a message one part at a time from bytes, a stream or a file. The
 * tests cover ReadPart until it returns null, a UTF-8 header crossing the read buffer edge, and
 * reading headers before the body. SavePart writes each decoded part to a folder and returns its
 * path, including over existing files and for a multipart missing its closing boundary.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace aspNetMime.Tests
{
	public class ReaderTests : Licensed
	{
		[Fact]
		public void WalksAMultipartMessagePartByPart()
		{
			MimeReader reader = new MimeReader(Encoding.ASCII.GetBytes(Samples.Multipart()));
			reader.MaxBufferSize = 100000;
			reader.ForceGarbageCollection = true;
			List<MimePart> parts = new List<MimePart>();
			MimePart part;
			while ((part = reader.ReadPart()) != null)
			{
				parts.Add(part);
			}
			// The top message comes first as a part with its headers and preamble, so six parts
			// are returned where RetrieveAllParts lists five.
			Assert.Equal(6, parts.Count);
			Assert.Equal("Grüße from the lab", parts[0].Headers["subject"].Value);
			// The reader keeps the line break at the end of the preamble and of each body.
			Assert.Equal("This is a multi-part message.\r\n", parts[0].Preamble);
			Assert.True(parts[1].IsMultiPart());
			Assert.Equal("Grüße, this line is soft broken.\r\n", parts[2].DecodedText());
			Assert.Equal("<html><body><p>Café <b>au lait</b></p></body></html>", parts[3].DecodedText().Trim());
			// Reading leaves MaxBufferSize unchanged.
			Assert.Equal(100000, reader.MaxBufferSize);

			// After the first boundary, the "é" of the next part's header straddles the first read.
			string head = "Content-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\n\r\none\r\n--b\r\nX-Pad: ";
			MimeReader utf8 = new MimeReader();
			utf8.Encoding = Encoding.UTF8;
			// Padding the ASCII text to 65534 characters before the é puts its first byte at
			// offset 65534.
			utf8.LoadBinary(Encoding.UTF8.GetBytes(head + new string('a', 65534 - head.Length) + "\u00e9\r\n\r\nbody text\r\n--b--\r\n"));
			utf8.ReadPart();
			utf8.ReadPart();
			// The first two calls return the top message and the part "one", so the third returns
			// the part with the padded header.
			part = utf8.ReadPart();
			Assert.EndsWith("a\u00e9", part.Headers["x-pad"].Value);
			Assert.Equal("body text\r\n", Encoding.UTF8.GetString(part.Data()));
		}

		[Fact]
		public void ReadsHeadersThenTheBody()
		{
			MimeReader reader = new MimeReader(new MemoryStream(Encoding.ASCII.GetBytes("Subject: one\r\nX-A: b\r\n\r\nthe body")));
			HeaderCollection headers = reader.ReadHeaders();
			Assert.Equal("one", headers["subject"].Value);
			// After ReadHeaders, ReadPart(false) still returns a part holding those headers and
			// the body, and the next ReadPart returns null at the end.
			MimePart part = reader.ReadPart(false);
			Assert.Equal("b", part.Headers["x-a"].Value);
			Assert.Equal("the body", Encoding.ASCII.GetString(part.Data()));
			Assert.Null(reader.ReadPart());
		}

		[Fact]
		public void SavesEachPartDecoded()
		{
			string folder = Samples.Folder();
			string path = Path.Combine(folder, "sample.eml");
			File.WriteAllText(path, Samples.Multipart(), Encoding.ASCII);
			// An existing data.bin with other content is replaced by the decoded attachment at the
			// same path.
			File.WriteAllText(Path.Combine(folder, "data.bin"), new string('x', 4000));
			MimeReader reader = new MimeReader(path);
			reader.MaxBufferSize = 70000;
			List<string> files = new List<string>();
			string file;
			while ((file = reader.SavePart(folder)) != null)
			{
				files.Add(file);
			}
			Assert.Equal(6, files.Count);
			// The first file holds the top message's preamble.
			Assert.Equal("This is a multi-part message.\n", File.ReadAllText(files[0]).Replace("\r\n", "\n"));
			Assert.Equal("Grüße, this line is soft broken.\r\n", File.ReadAllText(files[2], Encoding.UTF8));
			// Each text part is saved in its own charset: the plain part in UTF-8 and the HTML
			// part in ISO-8859-1.
			Assert.Equal("<html><body><p>Café <b>au lait</b></p></body></html>", File.ReadAllText(files[3], Encoding.GetEncoding("iso-8859-1")).Trim());
			Assert.Equal(Path.Combine(folder, "data.bin"), files[5]);
			Assert.Equal(Samples.Binary, File.ReadAllBytes(files[5]));
			Assert.Equal(70000, reader.MaxBufferSize);

			File.WriteAllText(Path.Combine(folder, "note.txt"), new string('x', 4000));
			MimeReader single = new MimeReader(Encoding.ASCII.GetBytes("Content-Type: text/plain; name=\"note.txt\"\r\n\r\nshort"));
			// note.txt already exists, and SavePart writes "short" to the path it returns.
			Assert.Equal("short", File.ReadAllText(single.SavePart(folder)));

			// A multipart cut off before its closing boundary: the last part runs to the end.
			MimeReader cut = new MimeReader(Encoding.ASCII.GetBytes("Content-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\n" +
				"Content-Type: text/plain; name=\"cut.txt\"\r\n\r\nno closing line"));
			// The first call handles the top multipart part, and the second saves the cut part,
			// whose body runs to the end of the input.
			cut.SavePart(folder);
			Assert.Equal("no closing line", File.ReadAllText(cut.SavePart(folder)));
		}
	}
}
