/*
 * Tests the TNEF reader: parsing attribute streams into typed parts, reading bodies in the stored
 * code page, compressed and uncompressed RTF, attachments, MAPI properties inside embedded
 * messages, and the text summary. Each test builds its input in memory with TnefBuilder at message
 * or attachment level, so every expected value follows directly from the bytes written. Words and
 * Simple are shared helpers for packing 16-bit values and for a small three-attribute message.
 * Files are written to the folder given by Samples.Folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using aspNetMime.Tnef;
using Xunit;
using static aspNetMime.Tests.TnefBuilder;

namespace aspNetMime.Tests
{
	public class TnefTests : Licensed
	{
		/// <summary>
		/// Each value is cut to an unsigned 16-bit word and written in BitConverter's byte order,
		/// two bytes per value, so Words(2006, 5) gives four bytes.
		/// </summary>
		private static byte[] Words(params int[] values)
		{
			byte[] data = new byte[values.Length * 2];
			for (int i = 0; i < values.Length; i++)
			{
				BitConverter.GetBytes((ushort)values[i]).CopyTo(data, i * 2);
			}
			return data;
		}

		/// <summary>
		/// Builds a 32-bit value, a NUL-terminated ASCII subject, and a date of seven words. The
		/// seventh word does not appear in the parsed DateTime.
		/// </summary>
		private static byte[] Simple()
		{
			return new TnefBuilder()
				.Attribute(Message, 0x00089006, BitConverter.GetBytes(0x00010000))
				.Attribute(Message, AttSubject, Encoding.ASCII.GetBytes("Hello\0"))
				.Attribute(Message, AttDateSent, Words(2006, 5, 15, 6, 7, 12, 1))
				.ToArray();
		}

		[Fact]
		public void ParsesPartsFromBytesFilesAndStreams()
		{
			byte[] tnef = Simple();
			string path = Path.Combine(Samples.Folder(), "winmail.dat");
			File.WriteAllBytes(path, tnef);
			// Passing false defers parsing, so Parts stays null until Parse is called.
			TnefMessage deferred = new TnefMessage(new MemoryStream(tnef), false);
			Assert.Null(deferred.Parts);
			deferred.Parse();
			// The same bytes read from an array, from a file path and through the deferred stream
			// must all give identical parts.
			foreach (TnefMessage message in new[] { new TnefMessage(tnef), new TnefMessage(path), deferred })
			{
				Assert.Equal(3, message.Parts.Count);
				TnefPart version = (TnefPart)message.Parts[0];
				Assert.Equal(TnefPartLevel.LVL_MESSAGE, version.Level);
				Assert.Equal(TnefType.atpDword, version.Type);
				// A 32-bit value comes back as an unsigned int, and a string part loses its
				// trailing NUL.
				Assert.Equal(0x00010000u, version.Value);
				TnefPart subject = (TnefPart)message.Parts[1];
				Assert.Equal(AttSubject, (uint)subject.Attribute);
				Assert.Equal(TnefType.atpString, subject.Type);
				Assert.Equal("Hello", subject.Value);
				// With undamaged data, the checksum computed over the value matches the one stored
				// with it.
				Assert.Equal(subject.ExpectedChecksum, subject.Checksum());
				Assert.Equal(new DateTime(2006, 5, 15, 6, 7, 12), ((TnefPart)message.Parts[2]).Value);
			}

			// Flipping the final byte of the stream changes the last part, so its computed and
			// expected checksums differ.
			tnef[tnef.Length - 1] ^= 0xFF;
			TnefPart damaged = (TnefPart)new TnefMessage(tnef).Parts[2];
			Assert.NotEqual(damaged.ExpectedChecksum, damaged.Checksum());

			// Zeroing the first byte breaks the signature, and the constructor then throws. A
			// deferred message with ValidateSignature turned off before Parse still loads all
			// three parts.
			byte[] foreign = Simple();
			foreign[0] = 0;
			Assert.Throws<ArgumentOutOfRangeException>(() => new TnefMessage(foreign));
			TnefMessage lenient = new TnefMessage(new MemoryStream(foreign), false);
			lenient.ValidateSignature = false;
			lenient.Parse();
			Assert.Equal(3, lenient.Parts.Count);
		}

		[Fact]
		public void ReadsBodiesInTheMessageCodePage()
		{
			// The plain body holds byte 0xE9 and a trailing NUL. PlainBody reads it as Café in
			// code page 1252 and drops the NUL, while the HTML body comes back exactly as written,
			// plus signs included.
			byte[] properties = Properties(
				Counted((uint)MapiAttribute.PR_BODY, new byte[] { (byte)'C', (byte)'a', (byte)'f', 0xE9, 0 }),
				Counted((uint)MapiAttribute.PR_HTML, Encoding.ASCII.GetBytes("<p>C++ notes: 1+1=2, a+b=c.</p>")));
			TnefMessage message = new TnefMessage(new TnefBuilder()
				.Attribute(Message, (uint)TnefAttribute.attOemCodepage, TnefBuilder.Join(BitConverter.GetBytes(1252), BitConverter.GetBytes(0)))
				.Attribute(Message, (uint)TnefAttribute.attMapiProperties, properties)
				.ToArray());
			Assert.Equal("Café", message.PlainBody());
			Assert.Equal("<p>C++ notes: 1+1=2, a+b=c.</p>", message.HtmlBody());
			Assert.Equal(1252, ((TnefPart)message.Parts[0]).Value);
		}

		/// <summary>
		/// Wraps the content in four 32-bit header fields: content length plus 12, rawSize, the
		/// magic value that selects the format, and zero.
		/// </summary>
		private static TnefMessage WithRtf(uint magic, int rawSize, byte[] content)
		{
			byte[] rtf = TnefBuilder.Join(BitConverter.GetBytes(content.Length + 12), BitConverter.GetBytes(rawSize), BitConverter.GetBytes(magic), BitConverter.GetBytes(0), content);
			return new TnefMessage(new TnefBuilder()
				.Attribute(Message, (uint)TnefAttribute.attMapiProperties, Properties(Counted((uint)MapiAttribute.PR_RTF_COMPRESSED, rtf)))
				.ToArray());
		}

		[Fact]
		public void ReadsCompressedAndUncompressedRtf()
		{
			// "{\rtf1" from the initial dictionary, four literals, "abc" again from offset 214,
			// and a literal brace.
			byte[] compressed = { 0x21, 0x00, 0x04, (byte)' ', (byte)'a', (byte)'b', (byte)'c', 0x0D, 0x61, (byte)'}' };
			// With this magic value the content is decompressed to rawSize bytes, and 14 is the
			// length of the expected text.
			TnefMessage lzfu = WithRtf(0x75465a4c, 14, compressed);
			Assert.Equal("{\\rtf1 abcabc}", Encoding.ASCII.GetString(lzfu.RtfData()));

			byte[] plain = Encoding.ASCII.GetBytes("{\\rtf1 plain text}");
			// With this magic value the content is returned unchanged, and SaveRtf writes exactly
			// those bytes.
			TnefMessage mela = WithRtf(0x414c454d, plain.Length, plain);
			Assert.Equal(plain, mela.RtfData());
			string path = Path.Combine(Samples.Folder(), "body.rtf");
			mela.SaveRtf(path);
			Assert.Equal(plain, File.ReadAllBytes(path));

			// Any other magic value throws when RtfData is called, and a message with no RTF
			// property returns null.
			Assert.Throws<ArgumentOutOfRangeException>(() => WithRtf(0x12345678, plain.Length, plain).RtfData());
			Assert.Null(new TnefMessage(Simple()).RtfData());
		}

		/// <summary>
		/// Two attachments, each opened by attRenddata and followed by its title, data and a MAPI
		/// property block. The second has no long filename or MIME tag.
		/// </summary>
		private static byte[] WithAttachments()
		{
			byte[] rend = TnefBuilder.Join(Words(1), BitConverter.GetBytes(-1), Words(0, 0), BitConverter.GetBytes(0));
			return new TnefBuilder()
				.Attribute(Attachment, (uint)TnefAttribute.attRenddata, rend)
				.Attribute(Attachment, (uint)TnefAttribute.attAttachTitle, Encoding.ASCII.GetBytes("a.txt\0"))
				.Attribute(Attachment, (uint)TnefAttribute.attAttachData, Encoding.ASCII.GetBytes("first file"))
				.Attribute(Attachment, (uint)TnefAttribute.attAttachment, Properties(
					String8((uint)MapiAttribute.PR_ATTACH_LONG_FILENAME, "long name a.txt"),
					String8((uint)MapiAttribute.PR_ATTACH_MIME_TAG, "text/plain"),
					String8((uint)MapiAttribute.PR_ATTACH_CONTENT_ID, "cid-a")))
				.Attribute(Attachment, (uint)TnefAttribute.attRenddata, rend)
				.Attribute(Attachment, (uint)TnefAttribute.attAttachTitle, Encoding.ASCII.GetBytes("b.bin\0"))
				.Attribute(Attachment, (uint)TnefAttribute.attAttachData, Samples.Binary)
				.Attribute(Attachment, (uint)TnefAttribute.attAttachment, Properties(String8((uint)MapiAttribute.PR_ATTACH_CONTENT_ID, "cid-b")))
				.ToArray();
		}

		[Fact]
		public void RetrievesAndSavesAttachments()
		{
			TnefMessage message = new TnefMessage(WithAttachments());
			// Each attachment becomes one MimePart: the long filename goes to Filename and the
			// title to Name, and the content type falls back to application/octet-stream when no
			// tag is stored.
			MimePartCollection parts = message.RetrieveAttachments();
			Assert.Equal(2, parts.Count);
			Assert.Equal("long name a.txt", parts[0].Filename);
			Assert.Equal("a.txt", parts[0].Name);
			Assert.Equal("text/plain", parts[0].ContentTypeString);
			Assert.Equal("cid-a", parts[0].EmbeddedName());
			Assert.Equal("first file", Encoding.ASCII.GetString(parts[0].Data()));
			Assert.Equal("b.bin", parts[1].AttachmentName());
			Assert.Equal("application/octet-stream", parts[1].ContentTypeString);
			Assert.Equal("cid-b", parts[1].EmbeddedName());
			Assert.Equal(Samples.Binary, parts[1].Data());

			string folder = Samples.Folder();
			// Files are named by the long filename when there is one, otherwise by the title, and
			// a folder that does not exist raises DirectoryNotFoundException.
			message.SaveAttachments(folder, true);
			Assert.Equal("first file", File.ReadAllText(Path.Combine(folder, "long name a.txt")));
			Assert.Equal(Samples.Binary, File.ReadAllBytes(Path.Combine(folder, "b.bin")));
			Assert.Throws<DirectoryNotFoundException>(() => message.SaveAttachments(Path.Combine(folder, "missing"), true));
		}

		[Fact]
		public void FindsPropertiesAndPartsInEmbeddedMessages()
		{
			byte[] inner = new TnefBuilder()
				.Attribute(Message, AttSubject, Encoding.ASCII.GetBytes("inner\0"))
				.Attribute(Message, (uint)TnefAttribute.attMapiProperties, Properties(String8((uint)MapiAttribute.PR_BODY, "inner body")))
				.ToArray();
			// The inner TNEF stream follows 16 leading bytes inside PR_ATTACH_DATA_OBJ, and it is
			// read from there as a nested message.
			byte[] embedded = TnefBuilder.Join(new byte[16], inner);
			TnefMessage message = new TnefMessage(new TnefBuilder()
				.Attribute(Message, (uint)TnefAttribute.attMapiProperties, Properties(
					String8((uint)MapiAttribute.PR_BODY, "outer body"),
					Fixed(0x0E080003, BitConverter.GetBytes(1234))))
				.Attribute(Attachment, (uint)TnefAttribute.attAttachment, Properties(Counted((uint)MapiAttribute.PR_ATTACH_DATA_OBJ, embedded)))
				.ToArray());

			// The flag chooses whether embedded messages are searched. PR_BODY occurs once at the
			// top level and twice with the inner message included, outer first.
			Assert.Single(message.FindMapiProperties(MapiAttribute.PR_BODY, false));
			ArrayList bodies = message.FindMapiProperties(MapiAttribute.PR_BODY, true);
			Assert.Equal(2, bodies.Count);
			Assert.Equal("inner body", Encoding.ASCII.GetString((byte[])((MapiProperty)bodies[1]).Value));
			Assert.Equal("outer body", message.PlainBody());
			// At the top level there are three properties, two in the message block and one in the
			// attachment block. The inner PR_BODY makes four, and index 1 is the fixed 1234 value.
			Assert.Equal(3, message.RetrieveMapiProperties(false).Count);
			Assert.Equal(4, message.RetrieveMapiProperties(true).Count);
			Assert.Equal(1234, ((MapiProperty)message.RetrieveMapiProperties(false)[1]).Value);
			Assert.Single(message.FindTnefParts(TnefAttribute.attMapiProperties, false));
			Assert.Equal(2, message.FindTnefParts(TnefAttribute.attMapiProperties, true).Count);
			// The inner subject is the only string part, so it is found only by the recursive
			// search.
			Assert.Empty(message.FindTnefParts(TnefType.atpString, false));
			Assert.Equal("inner", ((TnefPart)message.FindTnefParts(TnefType.atpString, true)[0]).Value);
			Assert.Single(((TnefPart)message.Parts[1]).RetrieveTnefMessages());
			// The embedded message is not returned as an attachment, so the result is empty.
			Assert.Empty(message.RetrieveAttachments());
		}

		[Fact]
		public void SummarisesAddressesRenderingRecipientsAndProperties()
		{
			// A length-prefixed display name (8 bytes with NUL), then a length-prefixed address: 5
			// bytes for the type and colon, 15 for the address and 2 NULs make 22. The type and
			// value come back separately.
			byte[] owner = TnefBuilder.Join(Words(8), Encoding.ASCII.GetBytes("Ann Lee\0"), Words(22), Encoding.ASCII.GetBytes("SMTP:ann@example.com\0\0"));
			// A row count of 1, followed by that row's properties.
			byte[] recipients = TnefBuilder.Join(BitConverter.GetBytes(1), Properties(String8(0x3001001E, "Bob Roe"), String8(0x3003001E, "bob@example.org")));
			// A named property: tag, GUID, a count of 1, the length 18 of Keywords in UTF-16 with
			// its NUL, 2 bytes padding it to 20, then one value 4 bytes long.
			byte[] named = TnefBuilder.Join(BitConverter.GetBytes(0x8001001Eu), new Guid("00020329-0000-0000-C000-000000000046").ToByteArray(),
				BitConverter.GetBytes(1), BitConverter.GetBytes(18), Encoding.Unicode.GetBytes("Keywords\0"), new byte[2],
				BitConverter.GetBytes(1), BitConverter.GetBytes(4), Encoding.ASCII.GetBytes("red\0"));
			// A multi-valued property with a count of 2, followed by the values 7 and 9.
			byte[] multi = Fixed(0x36001003, BitConverter.GetBytes(2), BitConverter.GetBytes(7), BitConverter.GetBytes(9));
			// Rendering data with type 1, position 100, width 32 and height 16.
			byte[] rend = TnefBuilder.Join(Words(1), BitConverter.GetBytes(100), Words(32, 16), BitConverter.GetBytes(0));
			TnefMessage message = new TnefMessage(new TnefBuilder()
				.Attribute(Message, (uint)TnefAttribute.attOwner, owner)
				.Attribute(Message, (uint)TnefAttribute.attRecipientTable, recipients)
				.Attribute(Message, (uint)TnefAttribute.attMapiProperties, Properties(named, multi))
				.Attribute(Attachment, (uint)TnefAttribute.attRenddata, rend)
				.ToArray());

			TnefAddress address = (TnefAddress)((TnefPart)message.Parts[0]).Value;
			Assert.Equal("Ann Lee", address.DisplayName);
			Assert.Equal("SMTP", address.Type);
			Assert.Equal("ann@example.com", address.Value);
			TnefRendData rendering = (TnefRendData)((TnefPart)message.Parts[3]).Value;
			Assert.Equal(TnefRendDataType.atypFile, rendering.Type);
			Assert.Equal(100, rendering.Position);
			Assert.Equal(32, rendering.Width);
			Assert.Equal(16, rendering.Height);
			TnefPart table = (TnefPart)message.Parts[1];
			Assert.Single(table.RecipientRows);
			MapiProperty keywords = (MapiProperty)((TnefPart)message.Parts[2]).MapiProperties[0];
			Assert.Equal("Keywords", keywords.NamedName);
			Assert.Equal(new Guid("00020329-0000-0000-C000-000000000046"), keywords.Guid);
			MapiProperty numbers = (MapiProperty)((TnefPart)message.Parts[2]).MapiProperties[1];
			Assert.Equal(2, numbers.MultiValues.Count);
			Assert.Equal(9, ((MapiMultiValue)numbers.MultiValues[1]).Value);

			// The width of 32 appears as 20 in the summary, its hexadecimal form. Recipient
			// counts, named property names and each multi value are listed as well.
			string summary = message.Summary();
			foreach (string expected in new[] { "DisplayName: Ann Lee", "Value: ann@example.com", "Count: 1 recipient rows found!",
				"Name: Keywords", "MultiValue Count: 2;", "Width:\t20", "Attribute = attRecipientTable", "Multi Value: 9" })
			{
				Assert.Contains(expected, summary);
			}
			string folder = Samples.Folder();
			message.SaveSummary(Path.Combine(folder, "summary.txt"));
			Assert.Equal(summary, File.ReadAllText(Path.Combine(folder, "summary.txt")));

			// The file is first filled with 157 bytes, so the check shows Save replaces the old
			// contents. Afterwards it holds only the first value, 7.
			File.WriteAllBytes(Path.Combine(folder, "numbers.bin"), new byte[157]);
			numbers.Save(Path.Combine(folder, "numbers.bin"));
			Assert.Equal(BitConverter.GetBytes(7), File.ReadAllBytes(Path.Combine(folder, "numbers.bin")));
			((TnefPart)message.Parts[0]).Save(Path.Combine(folder, "owner.bin"));
			Assert.Equal(owner, File.ReadAllBytes(Path.Combine(folder, "owner.bin")));
		}
	}
}
