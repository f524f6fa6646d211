/*
 * Tests uuencoded-file extraction from strings, files, streams and message bodies, unpacking zip
 * attachments to disk and to parts, and saving part collections and attached messages. UUEncode
 * builds the uuencoded input by hand, so the decoder is checked against text the library did not
 * write. ZipPart builds zip parts in memory with System.IO.Compression.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace aspNetMime.Tests
{
	public class AttachmentTests : Licensed
	{
		/// <summary>
		/// Uuencodes data as a "begin 644 name" block.
		/// </summary>
		private static string UUEncode(string name, byte[] data)
		{
			StringBuilder sb = new StringBuilder("begin 644 " + name + "\r\n");
			// Each line carries at most 45 bytes; Long has 65 bytes, so it is written as a 45-byte
			// line and a 20-byte line.
			for (int offset = 0; offset < data.Length; offset += 45)
			{
				int count = Math.Min(45, data.Length - offset);
				// The length character is 32 plus the byte count, so a full line starts with 'M'
				// (32 + 45 = 77).
				sb.Append((char)(32 + count));
				for (int i = offset; i < offset + count; i += 3)
				{
					// Bytes past the end of the data count as zero, so every group yields four
					// characters even when it holds only one or two bytes.
					int b0 = data[i], b1 = i + 1 < data.Length ? data[i + 1] : 0, b2 = i + 2 < data.Length ? data[i + 2] : 0;
					foreach (int six in new[] { b0 >> 2, ((b0 & 3) << 4) | (b1 >> 4), ((b1 & 15) << 2) | (b2 >> 6), b2 & 63 })
					{
						// A six-bit value of zero is written as a backquote rather than a blank,
						// so no line ends in spaces.
						sb.Append(six == 0 ? '`' : (char)(32 + six));
					}
				}
				sb.Append("\r\n");
			}
			// The backquote line is a zero-length data line, which comes before the end line.
			return sb.Append("`\r\nend\r\n").ToString();
		}

		private static readonly byte[] Long = Encoding.ASCII.GetBytes("A somewhat longer file of text, more than forty-five bytes long.\n");

		private static string UUText()
		{
			// Plain lines come before, between and after the two blocks, and the decoder must keep
			// them as remaining text.
			return "Hello,\r\n" + UUEncode("one.bin", Samples.Binary) + "between\r\n" + UUEncode("two.txt", Long) + "bye\r\n";
		}

		[Fact]
		public void DecodesUuencodedFiles()
		{
			UUDecode decoder = new UUDecode();
			decoder.ParseString(UUText());
			// Parts follow the order of the begin lines, and their content types match the .bin
			// and .txt names.
			Assert.Equal(2, decoder.DecodedParts.Count);
			Assert.Equal("one.bin", decoder.DecodedParts[0].AttachmentName());
			Assert.Equal("application/octet-stream", decoder.DecodedParts[0].ContentTypeString);
			Assert.Equal(Samples.Binary, decoder.DecodedParts[0].Data());
			Assert.Equal("text/plain", decoder.DecodedParts[1].ContentTypeString);
			Assert.Equal(Long, decoder.DecodedParts[1].Data());
			// The encoded blocks are cut out and only the surrounding lines remain.
			Assert.Equal("Hello,\r\nbetween\r\nbye\r\n", decoder.RemainingContents);

			string path = Path.Combine(Samples.Folder(), "uu.txt");
			File.WriteAllText(path, UUText());
			UUDecode fromFile = new UUDecode();
			fromFile.ParseFile(path);
			Assert.Equal(Long, fromFile.DecodedParts[1].Data());
			UUDecode fromStream = new UUDecode();
			fromStream.ParseStream(new MemoryStream(Encoding.ASCII.GetBytes(UUText())));
			Assert.Equal(Samples.Binary, fromStream.DecodedParts[0].Data());

			MimeMessage message = new MimeMessage();
			// The flag must be set before Parse; the message parsed by the constructor below,
			// without the flag, gets no uuencoded attachments.
			message.CheckUUEncoding = true;
			message.Parse("Subject: files\r\n\r\n" + UUText());
			Assert.Equal(2, message.Attachments.Count);
			Assert.Equal(Long, message.Attachments[1].Data());
			Assert.Equal("Hello,\r\nbetween\r\nbye\r\n", message.DecodedText());
			Assert.Empty(new MimeMessage("Subject: files\r\n\r\n" + UUText()).Attachments);

			// The second line holds 37 bytes, so it starts "END"; the end line itself has blanks.
			byte[] endLike = new byte[82];
			endLike[45] = 0xBA;
			endLike[46] = 0x41;
			UUDecode edge = new UUDecode();
			// The closing line becomes " END " with blanks and is followed by an extra line. The
			// decoder must still find the end line, and the text after it stays in
			// RemainingContents.
			edge.ParseString(UUEncode("e.bin", endLike).Replace("end\r\n", " END \r\nafter\r\n"));
			Assert.Equal(endLike, edge.DecodedParts[0].Data());
			Assert.Equal("after\r\n", edge.RemainingContents);

			// "!2" holds one byte; its group lacks the trailing blanks that some mailers strip.
			UUDecode shortGroup = new UUDecode();
			shortGroup.ParseString("begin 644 h.txt\r\n!2\r\nend\r\n");
			Assert.Equal(Encoding.ASCII.GetBytes("H"), shortGroup.DecodedParts[0].Data());
		}

		/// <summary>
		/// Every entry, including a name ending in "/", gets the text "content of " followed by its
		/// own name.
		/// </summary>
		private static MimePart ZipPart(params string[] entries)
		{
			MemoryStream zip = new MemoryStream();
			// leaveOpen keeps the MemoryStream usable after the archive is disposed. The archive
			// is disposed before ToArray, so the bytes read there include the completed archive.
			using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
			{
				foreach (string entry in entries)
				{
					using (Stream stream = archive.CreateEntry(entry).Open())
					{
						byte[] data = Encoding.ASCII.GetBytes("content of " + entry);
						stream.Write(data, 0, data.Length);
					}
				}
			}
			MimePart part = MimePart.CreateFromBinary(zip.ToArray());
			part.ContentTypeString = "application/zip";
			return part;
		}

		[Fact]
		public void UnzipsAttachmentsIntoFoldersAndParts()
		{
			string folder = Samples.Folder();
			// Nested entry names create the matching subfolders under the target folder.
			Assert.True(ZipPart("top.txt", "docs/", "docs/inner/deep.pdf").UnZip(folder));
			Assert.Equal("content of top.txt", File.ReadAllText(Path.Combine(folder, "top.txt")));
			Assert.Equal("content of docs/inner/deep.pdf", File.ReadAllText(Path.Combine(folder, "docs", "inner", "deep.pdf")));

			// An entry name that climbs out of the target folder makes UnZip throw IOException,
			// and nothing is written to the parent folder.
			Assert.Throws<IOException>(() => ZipPart("../escape.txt").UnZip(folder));
			Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(folder), "escape.txt")));

			// Only file entries become parts, so three entries give two. The part's Filename drops
			// the folder path, and its content type follows the .pdf extension.
			MimePartCollection parts = Utility.ZipToMimePartCollection(ZipPart("a.txt", "docs/", "docs/b.pdf"));
			Assert.Equal(2, parts.Count);
			Assert.Equal("b.pdf", parts[1].Filename);
			Assert.Equal("application/pdf", parts[1].ContentTypeString);
			Assert.Equal("content of docs/b.pdf", Encoding.ASCII.GetString(parts[1].Data()));
		}

		[Fact]
		public void SavesCollectionsAndAttachedMessages()
		{
			MimeMessage message = new MimeMessage(Samples.Multipart());
			MimePartCollection parts = message.MimeParts;
			string folder = Samples.Folder();
			string path = Path.Combine(folder, "parts.txt");
			// SaveToFile, ToString and WriteToStream with the same separator give the same text;
			// the stream bytes read back as ASCII.
			Assert.True(parts.SaveToFile(path, "sep"));
			string text = parts.ToString("sep");
			Assert.Equal(text, File.ReadAllText(path));
			MemoryStream stream = new MemoryStream();
			parts.WriteToStream(stream, "sep");
			Assert.Equal(text, Encoding.ASCII.GetString(stream.ToArray()));

			MimeMessage wrapper = new MimeMessage("Content-Type: multipart/mixed; boundary=w\r\n\r\n--w\r\n" +
				"Content-Type: message/rfc822\r\n\r\nSubject: Re: a/b\r\n\r\ninner body\r\n--w--\r\n");
			MimePart attached = wrapper.Attachments[0];
			// An attached message is named from its Subject with "/" replaced by "_" and ".eml"
			// added. The saved file holds the inner message without the line break that precedes
			// the closing boundary.
			Assert.Equal("Re: a_b.eml", attached.AttachmentName());
			Assert.True(attached.Save(folder));
			Assert.Equal("Subject: Re: a/b\r\n\r\ninner body", File.ReadAllText(Path.Combine(folder, "Re: a_b.eml")));
		}
	}
}
