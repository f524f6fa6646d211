using System;
using System.Collections;
using System.IO;
using System.Text;
using aspNetMime;

namespace aspNetMimeInternal
{
	/// <summary>
	/// Text, byte and file helpers shared by the parser and the builders: address and line
	/// splitting, header, base64 and quoted-printable encoding, byte search and file names.
	/// </summary>
	internal static class MimeHelper
	{
		/// <summary>
		/// Characters that may not stand in a file name on this system.
		/// </summary>
		internal static readonly char[] INVALID_CHARS = Path.GetInvalidFileNameChars();

		/// <summary>
		/// Extension and content type pairs, used in both directions.
		/// </summary>
		private static readonly string[,] contentTypes = new string[,] {
			{ ".txt", "text/plain" }, { ".htm", "text/html" }, { ".html", "text/html" }, { ".csv", "text/csv" },
			{ ".xml", "text/xml" }, { ".rtf", "application/rtf" }, { ".eml", "message/rfc822" },
			{ ".pdf", "application/pdf" }, { ".zip", "application/zip" }, { ".doc", "application/msword" },
			{ ".xls", "application/vnd.ms-excel" }, { ".dat", "application/octet-stream" },
			{ ".gif", "image/gif" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" },
			{ ".bmp", "image/bmp" }, { ".tif", "image/tiff" }, { ".wav", "audio/wav" }, { ".mp3", "audio/mpeg" }
		};

		/// <summary>
		/// Reads a whole file.
		/// </summary>
		internal static byte[] DataFromFile(string path)
		{
			return File.ReadAllBytes(path);
		}

		/// <summary>
		/// Reads a stream from its current position to its end.
		/// </summary>
		internal static byte[] DataFromStream(Stream stream)
		{
			MemoryStream ms = new MemoryStream();
			stream.CopyTo(ms);
			return ms.ToArray();
		}

		/// <summary>
		/// Splits an address list on the separators of <see cref="Utility.GetSeparators"/> that
		/// stand outside quotes and angle brackets. A bare mailbox is put in angle brackets, so
		/// that Address.Parse takes it as the address.
		/// </summary>
		internal static string[] SplitAddresses(string addressList)
		{
			ArrayList pieces = new ArrayList();
			if (addressList == null)
			{
				return new string[0];
			}
			char[] separators = Utility.GetSeparators();
			bool quoted = false;
			int brackets = 0;
			int start = 0;
			for (int i = 0; i <= addressList.Length; i++)
			{
				if (i < addressList.Length)
				{
					char c = addressList[i];
					if (c == '"')
					{
						quoted = !quoted;
					}
					else if (!quoted && c == '<')
					{
						brackets++;
					}
					else if (!quoted && c == '>' && brackets > 0)
					{
						brackets--;
					}
					if (quoted || brackets > 0 || Array.IndexOf(separators, c) == -1)
					{
						continue;
					}
				}
				string piece = addressList.Substring(start, i - start).Trim();
				start = i + 1;
				if (piece.Length == 0)
				{
					continue;
				}
				if (piece.IndexOf('<') == -1 && piece.IndexOf('@') > -1)
				{
					piece = "<" + piece + ">";
				}
				pieces.Add(piece);
			}
			return (string[])pieces.ToArray(typeof(string));
		}

		/// <summary>
		/// Splits text on CRLF, LF or CR line ends.
		/// </summary>
		internal static string[] SplitLines(string text)
		{
			return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
		}

		/// <summary>
		/// True when the text holds at least one CRLF line end.
		/// </summary>
		internal static bool ContainsCrLf(string text)
		{
			return text != null && text.IndexOf("\r\n") > -1;
		}

		/// <summary>
		/// Encodes a header value as RFC 2047 encoded words ("=?charset?B?...?=" or Q), at most
		/// 75 characters each, folding between words with CRLF and the fold character. Other
		/// encodings give the value unchanged.
		/// </summary>
		internal static string EncodeHeaderValue(string value, string charSet, MimeEncoding encoding, char foldChar)
		{
			if (value == null || (encoding != MimeEncoding.Base64 && encoding != MimeEncoding.QuotedPrintable))
			{
				return value;
			}
			Encoding enc = Utility.GetEncoding(charSet);
			string prefix = "=?" + charSet + (encoding == MimeEncoding.Base64 ? "?B?" : "?Q?");
			ArrayList words = new ArrayList();
			string word = string.Empty;
			int i = 0;
			while (i < value.Length)
			{
				// A surrogate pair is kept in one word, so no word splits a character.
				int count = char.IsHighSurrogate(value[i]) && i + 1 < value.Length ? 2 : 1;
				string longer = word + value.Substring(i, count);
				if (word.Length > 0 && prefix.Length + EncodeWordText(enc.GetBytes(longer), encoding).Length + 2 > 75)
				{
					words.Add(prefix + EncodeWordText(enc.GetBytes(word), encoding) + "?=");
					longer = value.Substring(i, count);
				}
				word = longer;
				i += count;
			}
			words.Add(prefix + EncodeWordText(enc.GetBytes(word), encoding) + "?=");
			return string.Join("\r\n" + foldChar, (string[])words.ToArray(typeof(string)));
		}

		/// <summary>
		/// The text of one encoded word: base64, or Q with '_' for space and =XX for anything but
		/// letters and digits.
		/// </summary>
		private static string EncodeWordText(byte[] data, MimeEncoding encoding)
		{
			if (encoding == MimeEncoding.Base64)
			{
				return Convert.ToBase64String(data);
			}
			StringBuilder sb = new StringBuilder();
			foreach (byte b in data)
			{
				if (b == ' ')
				{
					sb.Append('_');
				}
				else if ((b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9'))
				{
					sb.Append((char)b);
				}
				else
				{
					sb.Append('=').Append(b.ToString("X2"));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Index of the first occurrence of pattern in data at or after startIndex; -1 if none.
		/// </summary>
		internal static int IndexOf(byte[] data, byte[] pattern, int startIndex)
		{
			for (int i = startIndex; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The file name without any folder part, in '/' or '\' form; null stays null.
		/// </summary>
		internal static string ExtractFileName(string path)
		{
			if (path == null)
			{
				return null;
			}
			return path.Substring(path.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
		}

		/// <summary>
		/// The file extension, with its dot, for a content type; ".dat" when it is unknown.
		/// </summary>
		internal static string FileExtensionFromContentType(string contentType)
		{
			if (contentType != null)
			{
				string type = contentType.Split(';')[0].Trim().ToLower();
				for (int i = 0; i < contentTypes.GetLength(0); i++)
				{
					if (contentTypes[i, 1] == type)
					{
						return contentTypes[i, 0];
					}
				}
			}
			return ".dat";
		}

		/// <summary>
		/// The content type for a file name, by its extension; application/octet-stream when it
		/// is unknown.
		/// </summary>
		internal static string ContentType(string fileName)
		{
			string ext = fileName == null ? string.Empty : Path.GetExtension(fileName).ToLower();
			for (int i = 0; i < contentTypes.GetLength(0); i++)
			{
				if (contentTypes[i, 0] == ext)
				{
					return contentTypes[i, 1];
				}
			}
			return "application/octet-stream";
		}

		/// <summary>
		/// The Content-Transfer-Encoding header text of an encoding; empty for None.
		/// </summary>
		internal static string EncodingText(MimeEncoding encoding)
		{
			switch (encoding)
			{
				case MimeEncoding.Base64:
					return "base64";
				case MimeEncoding.QuotedPrintable:
					return "quoted-printable";
				case MimeEncoding.Bit7:
					return "7bit";
				case MimeEncoding.Bit8:
					return "8bit";
				case MimeEncoding.Binary:
					return "binary";
			}
			return string.Empty;
		}

		/// <summary>
		/// Throws when a required string argument is null or empty.
		/// </summary>
		internal static void RequiresString(string paramName, string value)
		{
			if (value == null || value.Length == 0)
			{
				throw new ArgumentNullException(paramName, paramName + " cannot be null or a zero length string.");
			}
		}

		/// <summary>
		/// Decodes a saved base64 file in place.
		/// </summary>
		internal static void DecodeFile(string path)
		{
			File.WriteAllBytes(path, Utility.DecodeBase64(File.ReadAllText(path, Encoding.ASCII)));
		}

		/// <summary>
		/// Decodes a saved quoted-printable file in place, writing the text in its charset.
		/// </summary>
		internal static void DecodeFileWithCharset(string path, string charset)
		{
			Encoding encoding = Utility.GetEncoding(charset);
			File.WriteAllBytes(path, encoding.GetBytes(Utility.DecodeQP(File.ReadAllText(path, Encoding.ASCII), encoding)));
		}

		/// <summary>
		/// The time zone offset token at the end of a date, such as "+1200", from the text that
		/// starts at its last space.
		/// </summary>
		internal static string DateOffsetToken(string text)
		{
			return text.Trim();
		}

		/// <summary>
		/// Base64 text of the data in lines of 76 characters.
		/// </summary>
		internal static string ToBase64Lines(byte[] data)
		{
			return Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks);
		}

		/// <summary>
		/// Quoted-printable text of the text's bytes in the encoding. Line ends stay CRLF line
		/// ends, trailing blanks are encoded, and lines longer than maxLineLength are broken with
		/// soft line breaks ("=" CRLF).
		/// </summary>
		internal static string ToQuotedPrintable(string text, Encoding encoding, int maxLineLength)
		{
			byte[] data = encoding.GetBytes(text);
			StringBuilder sb = new StringBuilder();
			int lineLength = 0;
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b == '\n' || (b == '\r' && i + 1 < data.Length && data[i + 1] == '\n'))
				{
					if (b == '\r')
					{
						i++;
					}
					sb.Append("\r\n");
					lineLength = 0;
					continue;
				}
				bool lineEnds = i + 1 == data.Length || data[i + 1] == '\r' || data[i + 1] == '\n';
				string token = ((b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !lineEnds))
					? ((char)b).ToString()
					: "=" + b.ToString("X2");
				if (lineLength + token.Length > maxLineLength - 1)
				{
					sb.Append("=\r\n");
					lineLength = 0;
				}
				sb.Append(token);
				lineLength += token.Length;
			}
			return sb.ToString();
		}
	}
}
