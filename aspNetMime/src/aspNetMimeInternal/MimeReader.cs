/*
 * Wraps one ReaderBase picked by the constructor: a string source gets a StringTextReader with
 * ParseOptions.Str, and a stream gets a StreamTextReader with ParseOptions.Bin. Line, peek,
 * remaining-byte and boundary calls are forwarded to that reader unchanged. The encoding chosen
 * here is pushed into the reader, so its text and byte conversions agree with Encoding.
 * ParseHeaders reads lines up to the first empty line or the end, folding indented lines into the
 * header before them.
 */
using System.Text;
using System.IO;
using aspNetMime;

namespace aspNetMimeInternal
{
	/// <summary>
	/// Entity tying together a reader with its input encoding source.
	/// </summary>
	internal partial class MimeReader
	{
		/// <summary>
		/// An associated line reader.
		/// </summary>
		private ReaderBase reader;

		private System.Text.Encoding encoding;

		private ParseOptions parseOptions;

		public ParseOptions Options
		{
			get
			{
				return this.parseOptions;
			}
		}

		private bool forceGarbageCollection;

		public System.Text.Encoding Encoding
		{
			get
			{
				return this.encoding;
			}
		}

		public bool ForceGarbageCollection
		{
			get
			{
				return this.forceGarbageCollection;
			}
			set
			{
				// The value is kept only when a reader exists; otherwise it is dropped and the
				// getter keeps returning the old flag.
				if (this.reader != null)
				{
					this.forceGarbageCollection = value;
					this.reader.ForceGarbageCollection = this.forceGarbageCollection;
				}
			}
		}

		public int MaxBufferSize
		{
			get
			{
				if (this.reader != null)
				{
					return this.reader.MaxBufferSize;
				}
				// Int32.MaxValue is the readers' own value for an unset or non-positive limit, so
				// an absent reader reports the same.
				return System.Int32.MaxValue;
			}
			set
			{
				if (this.reader != null)
				{
					this.reader.MaxBufferSize = value;
				}
			}
		}

		public MimeReader(string contents, Encoding encoding)
		{
			this.forceGarbageCollection = false;
			this.reader = new StringTextReader(contents);
			// SetEncoding writes reader.Encoding, so the reader must be created first.
			SetEncoding(encoding);
			SetOptions(ParseOptions.Str);
		}

		public MimeReader(Stream stream, Encoding encoding)
		{
			this.forceGarbageCollection = false;
			this.reader = new StreamTextReader(stream, encoding);
			// A null encoding is replaced by MimeMessage.DefaultEncoding here, overriding the null
			// passed to the reader's constructor.
			SetEncoding(encoding);
			SetOptions(ParseOptions.Bin);
		}

		public void CloseReader()
		{
			this.reader.Close();
		}

		public string ReadLine()
		{
			return this.reader.ReadLine();
		}

		public string ReadToEnd()
		{
			return this.reader.ReadToEnd();
		}

		public void WriteRemainingTo(Stream stream)
		{
			this.reader.ToRemainingBytes(stream);
		}

		public int Peek()
		{
			return this.reader.Peek();
		}

		public byte[] ReadRemainingBytes()
		{
			return this.reader.ToRemainingBytes();
		}

		public void ToBoundary(byte[] boundaryData, out int index, System.IO.FileStream fileStream)
		{
			this.reader.ToBoundary(boundaryData, out index, fileStream);
		}

		public byte[] ToBoundary(byte[] boundaryData, out int index)
		{
			return this.reader.ToBoundary(boundaryData, out index);
		}

		public string ToBoundary(string boundary)
		{
			return this.reader.ToBoundary(boundary);
		}

		/// <summary>
		/// Removes all the starting whitespace characters in a stream
		/// </summary>
		public void SkipWhitespace()
		{
			int next = this.Peek();
			// Skips codes 1 to 32, that is control characters and space; -1 at the end of input
			// and 0 both stop the loop.
			while (next > 0 && next < 33)
			{
				this.Read();
				next = this.Peek();
			}
		}

		private int Read()
		{
			return this.reader.Read();
		}

		private void SetEncoding(Encoding value)
		{
			if (value == null)
			{
				this.encoding = MimeMessage.DefaultEncoding;
			}
			else
			{
				this.encoding = value;
			}
			this.reader.Encoding = this.encoding;
		}

		private void SetOptions(ParseOptions value)
		{
			this.parseOptions = value;
		}

		/// <summary>
		/// reads a header collection allowing each header to have linear lines.  Method is further
		/// exposed due to header and body handling being automated by the reader.
		/// </summary>
		internal static void ParseHeaders(MimeReader mimeReader, HeaderCollection headers)
		{
			string line = string.Empty;
			line = mimeReader.ReadLine();
			string current = line;
			// A null or empty first line skips the loop, and the check below then adds no header.
			while (line != null && line.Length > 0)
			{
				line = mimeReader.ReadLine();
				if (line == null || line.Length == 0)
				{
					break;
				}
				else if (line[0] == '\t' || line[0] == ' ')
				{
					// An indented line continues the pending header: it is appended behind a
					// decoded separator with its leading whitespace kept, e.g. "A: 1" then " x"
					// gives one header.
					current += StringDecoder.Decode("ᑶᑳ") + line;
				}
				else
				{
					// A non-indented line starts a new header, so the pending one is complete and
					// added.
					Header header = new Header(current);
					headers.Add(header);
					current = line;
				}
			}
			// The loop breaks before adding the last pending header, so it is added here unless
			// blank; e.g. "A: 1", "B: 2", "" yields both.
			if (current != null && current.Trim().Length > 0)
			{
				Header lastHeader = new Header(current);
				headers.Add(lastHeader);
			}
		}
	}
}
