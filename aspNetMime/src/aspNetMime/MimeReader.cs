/*
 * Reads a MIME stream part by part, either into in-memory MimePart objects or straight to files in
 * a directory. A load method wraps the source in an internal reader, and ReadPart and SavePart
 * then each consume the next part, sharing the Headers property and a stack of boundary strings.
 * When a multipart part is met, its boundary is pushed, and later leaf parts are read up to the
 * innermost boundary. A closing boundary line pops that boundary and skips ahead to the next
 * delimiter of the enclosing one, and the reader is closed once the stack empties. Calls must
 * follow the stream order, since every read advances the one shared reader.
 */
using System;
using System.Collections;
using System.IO;
using aspNetMimeInternal;
using System.Text;

namespace aspNetMime
{
	public class MimeReader
	{
		#region Fields (4) 

		/// <summary>
		/// Boundary stack with the innermost boundary at index 0: Insert(0) pushes and RemoveAt(0)
		/// pops, so nested multiparts unwind in order.
		/// </summary>
		private ArrayList _boundaries;
		private HeaderCollection _headers;
		/// <summary>
		/// Created by LoadStream and null until a load, in which case ReadHeaders, ReadPart and
		/// SavePart return null.
		/// </summary>
		private aspNetMimeInternal.MimeReader _reader;
		/// <summary>
		/// Passed to the internal reader, and used by ExportPartToText when a part names no charset
		/// or an unusable one.
		/// </summary>
		private Encoding _textEncoding;
		#endregion Fields 
		#region Constructors (4) 

		bool _forceGC = false;
		/// <summary>
		/// Copied to the internal reader only at the start of ReadPart or SavePart, so a change
		/// takes effect on the next part.
		/// </summary>
		int _maxBufferSize = int.MaxValue;

		public MimeReader()
		{
			_textEncoding = Encoding.Default;
			_boundaries = new ArrayList();
		}

		public MimeReader(string path) : this()
		{
			LoadFile(path); 
		}
		
		public MimeReader(Stream stream) : this()
		{
			LoadStream(stream);
		}
		
		public MimeReader(byte[] data) : this()
		{
			LoadBinary(data);
		}

		#endregion Constructors 
		#region Properties (5) 

		public HeaderCollection Headers
		{
			get { return _headers; }
			set { _headers = value; }
		}
		
		/// <summary>
		/// A null value makes SavePart choose the part charset, then the reader's encoding, then
		/// Encoding.Default.
		/// </summary>
		public System.Text.Encoding Encoding
		{
			get { return _textEncoding; }
			set { _textEncoding = value; }
		}
		
		public bool ForceGarbageCollection
		{
			get { return _forceGC; }
			set { _forceGC = value; }
		}
		
		public int MaxBufferSize
		{
			get 
			{
				// Before any load there is no internal reader, so the value set is reported.
				if(_reader != null)
				{
					return _reader.MaxBufferSize;
				}
				return _maxBufferSize;
			}
			set { _maxBufferSize = value; }
		}

		#endregion Properties 
		#region Methods (6) 

		public void LoadFile(string path)
		{
			// A whitespace-only path is rejected the same way as null.
			if(path == null || path.Trim().Length == 0)
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᓙᓊᓝᓑ"));
			}
			LoadStream(File.OpenRead(path));
		}
		
		public void LoadStream(Stream stream)
		{
			// Each load replaces the previous reader; _boundaries and Headers are not reset here,
			// so they carry over from any earlier stream.
			_reader = new aspNetMimeInternal.MimeReader(stream, _textEncoding);
			// Puts the first header line at the read position.
			_reader.SkipWhitespace();
		}
		
		public void LoadBinary(byte[] data)
		{
			if(data == null || data.Length == 0)
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᓍᓊᓝᓊ"));
			}
			LoadStream(new MemoryStream(data));
		}

		public HeaderCollection ReadHeaders()
		{
			// Peek returning -1 means the input is exhausted.
			if(_reader == null || _reader.Peek() == -1)
			{
				return null;
			}
			MimePart part = new MimePart();
			// Parses the header block from the current position and advances the reader past it.
			aspNetMimeInternal.MimeReader.ParseHeaders(_reader, part.Headers);
			
			Headers = part.Headers.Clone();
			if(part.Headers == null)
			{
				Headers = null;
			}else
			{
				Headers = part.Headers.Clone();
			}
			// The result is also kept in Headers, which ReadPart(false) or SavePart(false) later
			// gives to its part.
			return Headers;
		}

		public MimePart ReadPart()
		{
			return ReadPart(true);
		}
		
		public MimePart ReadPart(bool readHeaders)
		{
			if(_reader == null || _reader.Peek() == -1)
			{
				return null;
			}
			// Settings are pushed to the internal reader before each part is read.
			_reader.MaxBufferSize = this._maxBufferSize;
			_reader.ForceGarbageCollection = this.ForceGarbageCollection;
			
			MimePart part = new MimePart();
			// When readHeaders is false, the part takes the headers from the last ReadHeaders
			// call, for callers that read headers first on their own.
			part.Headers = Headers;
			
			// if we are reading from the current pointer
			// then ignore the headers
			if(readHeaders)
			{				
				part.Headers = ReadHeaders();
			}

			//read content
			if(part.IsMultiPart())
			{					
				// This boundary parameter is pushed, so the child parts that follow stop at it.
				string boundary	= part.Headers[HeaderKeys.Key8].HeaderParameter(ValueKeys.Key1);
				// push the boundary onto the collection
				_boundaries.Insert(0,boundary);
				string delimiter	= StringDecoder.Decode("ᒖᒖ") + boundary;
				string data		= _reader.ReadLine();
				StringBuilder _builder = new StringBuilder(); 
				// Lines before the first delimiter become the preamble, joined with the decoded
				// separator. The delimiter line is consumed but not kept, so the next call starts
				// at the first child's headers.
				while(data != null)
				{
					if(data.StartsWith(delimiter))
					{						
						break;
					}
					_builder.Append(data);
					_builder.Append(StringDecoder.Decode("ᑶᑳ"));

					data = _reader.ReadLine();
				}
				part.Preamble = _builder.ToString();
				_builder = null;
			}else
			{
				if(_boundaries.Count > 0)
				{
					// read part
					string boundary = StringDecoder.Decode("ᒖᒖ") + _boundaries[0].ToString();
					byte [] boundaryData = System.Text.Encoding.ASCII.GetBytes(boundary);
					int length = 0;
					// Reads bytes up to the innermost delimiter, which is built as ASCII, so that
					// delimiter must be matched as raw bytes.
					byte [] buffer		 = _reader.ToBoundary(boundaryData, out length);
					
					part.LoadData(buffer);
					part.RawText = ExportPartToText(part,buffer);

					/**
						Find if boundary is being used for this part
						if so then pop the boundary off and look for more 
						parts.
					*/
					string s = _reader.ReadLine();
					// The line after the part is tested for the delimiter followed by the same
					// prefix again, which ends this multipart level.
					if(s != null && s.StartsWith(boundary + StringDecoder.Decode("ᒖᒖ")))
					{
						//pop boundary
						_boundaries.RemoveAt(0);

						// check to see if we have more boundaries
						if(_boundaries.Count == 0)
						{
							// we are done
							_reader.CloseReader();
						}else
						{
							//read until we find a new part
							boundary = StringDecoder.Decode("ᒖᒖ") + _boundaries[0].ToString();
							s = _reader.ReadLine();
							// Skips the closed level's epilogue until the enclosing boundary's
							// next delimiter is reached.
							while(s != null)
							{
								if(s.StartsWith(boundary))
								{
									break;
								}
								s = _reader.ReadLine();
							}
						}
					}
				}else
				{
					// With no boundary on the stack, the part takes whatever the reader still
					// holds.
					part.LoadFromReader(_reader);
				}
			}
			return part;
		}		

		public string SavePart(string directory)
		{
			return SavePart(directory,true);
		}

		public string SavePart(string directory,bool readHeaders)
		{
			string file = null;
			
			if(directory == null)
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᓍᓒᓛᓎᓌᓝᓘᓛᓢ"),StringDecoder.Decode("ᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉᓌᓊᓗᓗᓘᓝᒉᓗᓞᓕᓕᒗ"));
			}
			if(_reader == null || _reader.Peek() == -1)
			{
				return file;
			}			
			_reader.MaxBufferSize = this._maxBufferSize;
			_reader.ForceGarbageCollection = this.ForceGarbageCollection;
			MimePart part = new MimePart();
			part.Headers = Headers;

			// if we are reading from the current pointer
			// then ignore the headers
			if(readHeaders)
			{				
				part.Headers = ReadHeaders();
			}
			// If the headers used up the input, no file is created and null is returned.
			if(_reader.Peek() == -1)
			{
				return file;
			}			

            // An explicit Encoding is used as is; only null triggers the fallback chain.
            Encoding encoding = this.Encoding;
			
			if(encoding == null)
			{
				try
				{
					if(part.CharSet != null)
					{
						encoding = System.Text.Encoding.GetEncoding(part.CharSet) ;
					}
					else
					{
						encoding = _reader.Encoding;
					}
				}catch
				{
					try
					{
						encoding = _reader.Encoding;
					}catch
					{
						encoding = System.Text.Encoding.Default;
					}
				}
			}

			// as a last resort
			if(encoding == null)
			{
				encoding = System.Text.Encoding.Default;
			}

			// get attach name
			string attachmentName = FileNameOnly(part.AttachmentName());

			// If the attachment name is missing or made only of dots and spaces, a name is
			// resolved from the content type string.
			if(attachmentName == null || attachmentName.Trim().Length == 0)
			{
				attachmentName  = FileNameOnly(part.ResolveFileName(null,part.ContentTypeString));
			}

			//read content
			if(part.IsMultiPart())
			{					
				string boundary		= part.Headers[HeaderKeys.Key8].HeaderParameter(ValueKeys.Key1);
				// push the boundary onto the collection
				_boundaries.Insert(0,boundary);
				string delimiter	= StringDecoder.Decode("ᒖᒖ") + boundary;
				string data			= _reader.ReadLine();

				string baseName = System.IO.Path.GetFileNameWithoutExtension(attachmentName);

				// Multipart lines are written as text under the base name plus a fixed suffix,
				// using the chosen encoding, and flushed after each line.
				file = System.IO.Path.Combine(directory,baseName + StringDecoder.Decode("ᒗᓝᓡᓝ"));
				StreamWriter swriter = new StreamWriter(file,false,encoding);


				try
				{
					while(data != null)
					{
						if(data.StartsWith(delimiter))
						{						
							break;
						}
						swriter.WriteLine(data);
						swriter.Flush();
						data = _reader.ReadLine();

					}
				}catch
				{
					swriter.Close();
					throw;
				}
				
				swriter.Flush();
				swriter.Close();
				swriter = null;
			}
			else
			{
				// we know if boundaries exists
				if(_boundaries.Count > 0)
				{
					// read part
					string boundary = StringDecoder.Decode("ᒖᒖ") + _boundaries[0].ToString();
					byte [] boundaryData = System.Text.Encoding.ASCII.GetBytes(boundary);

					file = System.IO.Path.Combine(directory,attachmentName);
					// FileMode.Create overwrites any existing file with the same name.
					FileStream stream = System.IO.File.Open(file, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);

					try
					{
						// save buffer to disk
						int length = 0;
						// Bytes go straight to the file stream, so the part is not held in memory
						// as it is in ReadPart.
						_reader.ToBoundary(boundaryData, out length, stream);
						/**
							Find if boundary is being used for this part
							if so then pop the boundary off and look for more 
							parts.
						*/
						string	s = _reader.ReadLine();
						if(s != null && s.StartsWith(boundary + StringDecoder.Decode("ᒖᒖ")))
						{
							//pop boundary
							_boundaries.RemoveAt(0);

							// check to see if we have more boundaries						
							if(_boundaries.Count == 0)
							{												
								// we are done
								_reader.CloseReader();
							}else
							{						
								//read until we find a new part
								boundary = StringDecoder.Decode("ᒖᒖ") + _boundaries[0].ToString();
								s		 = _reader.ReadLine();
								while(s != null)
								{
									if(s.StartsWith(boundary))
									{
										break;
									}
									s = _reader.ReadLine();
								}
							}
						}
					}catch
					{
						throw;
					}
					finally
					{
						// The file is flushed and closed even when reading throws, and the
						// exception still propagates.
						if(stream != null)
						{
							stream.Flush();
							stream.Close();
							stream = null;
						}
					}					
				}
				else
				{
					file = System.IO.Path.Combine(directory, attachmentName);
					Stream stream = null;
					try
					{
						stream = System.IO.File.Open(file, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
						_reader.WriteRemainingTo(stream);

					}catch
					{
						throw;
					}finally
					{
						if(stream != null)
						{
							stream.Flush();
							stream.Close();
							stream = null;
						}
					}
				}
			}

			// Decoding happens in place on the closed file, chosen by this header's trimmed,
			// lowercased value; any other value leaves the file as written.
			Header cte = Headers[HeaderKeys.Key7];

			if(cte != null && cte.Value != null && cte.Value.Trim().Length > 0)
			{
				string data = cte.Value.Trim().ToLower();

				if(data == StringDecoder.Decode("ᓋᓊᓜᓎᒟᒝ"))
				{
					MimeHelper.DecodeFile(file);
				}
				else if(data == StringDecoder.Decode("ᓚᓞᓘᓝᓎᓍᒖᓙᓛᓒᓗᓝᓊᓋᓕᓎ"))
				{
					// This transfer value also needs the charset parameter taken from the header.
					string charset = Headers.FindParameter(HeaderKeys.Key8,ValueKeys.Key2);
					MimeHelper.DecodeFileWithCharset(file,charset);
				}
			}

			return file;
		}
		
		
		
		#endregion Methods 

		/// <summary>
		/// Keeps only the last path component. For example, "dir/report.pdf" gives "report.pdf" and
		/// ".." gives an empty string, which sends SavePart to its resolved-name fallback.
		/// </summary>
		private static string FileNameOnly(string name)
		{
			if(name == null)
			{
				return null;
			}
			string fileName = System.IO.Path.GetFileName(name);
			if(fileName == null || fileName.Trim('.', ' ').Length == 0)
			{
				return string.Empty;
			}
			return fileName;
		}

		/// <summary>
		/// Decodes the part bytes with the part's charset via Utility.GetEncoding, falling back to
		/// _textEncoding if that call throws.
		/// </summary>
		private string ExportPartToText(MimePart part, byte [] data)
		{
			// try to use encoding
			System.Text.Encoding enc	= _textEncoding;
			if(part != null && part.CharSet != null)
			{
				try
				{
					enc = Utility.GetEncoding(part.CharSet);
				}catch
				{
					enc = _textEncoding;
				}
			}
			return enc.GetString(data);
		}
		
	}
}
