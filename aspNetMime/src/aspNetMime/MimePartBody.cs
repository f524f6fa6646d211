using System;
using System.Text;
using aspNetMimeInternal;

namespace aspNetMime{
	/// <summary>
	/// Loading and decoding of a MimePart's body.
	/// </summary>
	public partial class MimePart{
		/// <summary>
		/// Loads the part's data. Base64 and quoted-printable parts (by their
		/// Content-Transfer-Encoding header) store it encoded; other parts keep the bytes as
		/// they are.
		/// </summary>
		/// <param name="data">The decoded data.</param>
		internal void LoadData(byte[] data) {
			MimeEncoding enc = this.MimeEncoding;
			if (enc == MimeEncoding.Base64 || enc == MimeEncoding.QuotedPrintable) {
				this.RawData = null;
				this.SetRawText(data, enc);
			} else {
				this.rawText = null;
				this.RawData = data;
			}
		}

		/// <summary>
		/// The rest of the reader is the part's content.
		/// </summary>
		internal void LoadFromReader(aspNetMimeInternal.MimeReader rdr) {
			this.rawText = null;
			this.RawData = rdr.ReadRemainingBytes();
		}

		/// <summary>
		/// Return the MimePart's data decoded per its Content-Transfer-Encoding. Text that is
		/// not transfer-encoded and has no raw bytes is turned into bytes with the given encoding.
		/// </summary>
		public byte[] Data(Encoding encoding) {
			String text = this.RawText;
			switch (GetEncoding()) {
				case MimeEncoding.Base64:
					return Utility.DecodeBase64(text);
				case MimeEncoding.QuotedPrintable:
					return text == null ? null : DecodeQuotedPrintableToBytes(text);
			}
			if (this.RawData != null) {
				return this.RawData;
			}
			return text == null ? null : encoding.GetBytes(text);
		}

		/// <summary>
		/// Return the decoded text, if this is a base64 or quoted-printable MimePart, in the
		/// part's charset.
		/// </summary>
		/// <param name="ignoreCase">Also decode lower-case quoted-printable escapes.</param>
		public String DecodedText(bool ignoreCase) {
			String text = this.RawText;
			if (text == null) {
				return null;
			}
			switch (GetEncoding()) {
				case MimeEncoding.Base64:
					return Utility.FromBase64String(text, this.GetCharSet());
				case MimeEncoding.QuotedPrintable:
					return Utility.DecodeQP(text, this.GetCharSet(), ignoreCase);
			}
			return text;
		}

		/// <summary>
		/// Reads the body after the headers. A multipart body is split on its boundary into child
		/// parts, with the text before the first boundary kept as the preamble; any other body is
		/// the part's raw data. A text body may give uuencoded attachments.
		/// </summary>
		private void parseBody(aspNetMimeInternal.MimeReader rdr) {
			String boundary = this.Boundary;
			if ((boundary == null || boundary.Length == 0) && this.ContentType != null) {
				boundary = ExtractBoundary(this.ContentType.ValueComplete);
			}
			if (this.IsMultiPart() && boundary.Length > 0) {
				if (rdr.Options == ParseOptions.Str) {
					parseTextParts(rdr, "--" + boundary);
				} else {
					parseBinaryParts(rdr, "--" + boundary);
				}
				// Without any boundary line the body stays as the part's text.
				if (this.partCollection.Count == 0 && this.preamble != null) {
					this.rawText = this.preamble;
					this.preamble = null;
				}
				return;
			}
			if (rdr.Options == ParseOptions.Str) {
				this.rawText = rdr.ReadToEnd();
			} else {
				LoadFromReader(rdr);
			}
			if (CheckUUEncoding() && (this.ContentType == null || this.IsContentType("text/plain"))) {
				UUDecode uu = new UUDecode();
				uu.ParseString(this.RawText);
				if (uu.DecodedParts != null && uu.DecodedParts.Count > 0) {
					this.RawData = null;
					this.rawText = uu.RemainingContents;
					foreach (MimePart part in uu.DecodedParts) {
						part.Parent = this;
						this.partCollection.Add(part);
					}
				}
			}
		}

		/// <summary>
		/// Splits text on lines equal to the delimiter. The close delimiter ("--boundary--")
		/// ends the last part; what follows it is dropped.
		/// </summary>
		private void parseTextParts(aspNetMimeInternal.MimeReader rdr, String delimiter) {
			this.preamble = TrimLineEnd(rdr.ToBoundary(delimiter));
			String text;
			while ((text = rdr.ToBoundary(delimiter)) != null) {
				int close = text.StartsWith(delimiter + "--") ? 0 : text.IndexOf("\r\n" + delimiter + "--");
				if (close > -1) {
					text = text.Substring(0, close);
				}
				MimePart part = new MimePart();
				part.parent = this;
				part.Parse(TrimLineEnd(text) ?? String.Empty, rdr.Encoding);
				this.partCollection.Add(part);
				if (close > -1) {
					break;
				}
			}
		}

		/// <summary>
		/// Splits bytes on the delimiter, reading each part only up to the next one. The close
		/// delimiter ("--boundary--") ends the last part.
		/// </summary>
		private void parseBinaryParts(aspNetMimeInternal.MimeReader rdr, String delimiter) {
			byte[] delimiterData = Encoding.ASCII.GetBytes(delimiter);
			int index;
			this.preamble = TrimLineEnd(rdr.Encoding.GetString(rdr.ToBoundary(delimiterData, out index)));
			if (index == -1) {
				return;
			}
			String line = rdr.ReadLine();
			while (line != null && !line.StartsWith(delimiter + "--")) {
				byte[] data = rdr.ToBoundary(delimiterData, out index);
				int length = data.Length;
				// The line end before a delimiter belongs to the delimiter.
				if (index > -1 && length > 0 && data[length - 1] == '\n') {
					length -= (length > 1 && data[length - 2] == '\r') ? 2 : 1;
				}
				MimePart part = new MimePart();
				part.parent = this;
				part.ParseBytes(data, 0, length, rdr.Encoding);
				this.partCollection.Add(part);
				if (index == -1) {
					break;
				}
				line = rdr.ReadLine();
			}
		}

		/// <summary>
		/// Drops one trailing line end; an empty result is null.
		/// </summary>
		private static String TrimLineEnd(String text) {
			if (text == null) {
				return null;
			}
			if (text.EndsWith("\r\n")) {
				text = text.Substring(0, text.Length - 2);
			} else if (text.EndsWith("\n")) {
				text = text.Substring(0, text.Length - 1);
			}
			return text.Length == 0 ? null : text;
		}
	}
}
