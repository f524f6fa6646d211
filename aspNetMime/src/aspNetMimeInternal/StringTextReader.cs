using System;
using System.Text;
using System.IO;
using aspNetMime;

namespace aspNetMimeInternal
{
	/// <summary>
	///	Reads a string input source.
	/// <p>
	/// Interprets the MIME header specification allowing for linear/nested 
	/// handling of the embedded MIME bodies.
	/// </summary>
	internal class StringTextReader : ReaderBase
	{
		/// <summary>Underlying string reader.</summary>
		private StringReader reader;

		/// <summary>Stores a reference to an Encoding scheme.</summary>
		private System.Text.Encoding encoding;

		/// <summary>
		/// Stored only so the reader contract is met. Nothing in this class reads it.
		/// </summary>
		private bool forceGarbageCollection = false;

		public bool ForceGarbageCollection
		{
			get
			{
				return this.forceGarbageCollection;
			}
			set
			{
				this.forceGarbageCollection = value;
			}
		}

		/// <summary>
		/// The constructors leave this null. It must be set, as MimeReader does, before any method
		/// that produces bytes.
		/// </summary>
		public System.Text.Encoding Encoding
		{
			get
			{
				return this.encoding;
			}
			set
			{
				this.encoding = value;
			}
		}

		/// <summary>
		/// Values below 1 mean no limit. The string reader never buffers in chunks, so this is only
		/// kept.
		/// </summary>
		private int maxBufferSize = Int32.MaxValue;

		public int MaxBufferSize
		{
			get
			{
				if (this.maxBufferSize < 1)
				{
					this.maxBufferSize = Int32.MaxValue;
				}
				return this.maxBufferSize;
			}
			set
			{
				if (value < 1)
				{
					this.maxBufferSize = Int32.MaxValue;
				}
				else
				{
					this.maxBufferSize = value;
				}
			}
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		public StringTextReader()
		{
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		public StringTextReader(string contents)
		{
			this.reader = new StringReader(contents);
		}

		/// <summary>
		/// <p>Closes this object.</p><p><b>Note:</b> any further use of this object will be erroneous</p><p>
		/// Releases the reference to the underlying reader object.</p>
		/// </summary>
		public void Close()
		{
			if (this.reader != null)
			{
				reader.Close();
				this.reader = null;
			}
		}

		public int Read()
		{
			return this.reader.Read();
		}

		/// <summary>
		/// Reads a line and advances the source for a subsequent read.
		/// <p>
		/// Can be used to extract external headers and headers found within as a MIME entity.
		/// </summary>
		/// <returns>a String instance containing a single line read from the underlying source.</returns>
		public string ReadLine()
		{
			return this.reader.ReadLine();
		}

		/// <summary>
		/// Reads up to the end of the source.
		/// </summary>
		/// <returns>returns a string representing the remaining content.</returns>
		public string ReadToEnd()
		{
			return this.reader.ReadToEnd();
		}

		/// <summary>
		/// Look at the next available char (if available).
		/// </summary>
		/// <returns>Returns the next available char.</returns>
		public int Peek()
		{
			return this.reader.Peek();
		}

		/// <summary>
		/// Consumes and closes the reader. Any later call on this instance finds no reader.
		/// </summary>
		public byte[] ToBytes()
		{
			return ReadAllAndClose();
		}

		public byte[] ToRemainingBytes()
		{
			return this.encoding.GetBytes(this.reader.ReadToEnd());
		}

		/// <summary>
		/// Pipes the remaining document to the given Stream
		/// </summary>
		/// <param name="stream"></param>
		public void ToRemainingBytes(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᓜᓝᓛᓎᓊᓖ"), StringDecoder.Decode("ᓜᓝᓛᓎᓊᓖᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}
			string nextLine = this.reader.ReadLine();
			while (nextLine != null)
			{
				byte[] data = this.encoding.GetBytes(nextLine + StringDecoder.Decode("ᑶᑳ"));
				stream.Write(data, 0, data.Length);
				nextLine = this.reader.ReadLine();
			}
		}

		public byte[] ToBoundary(byte[] boundaryData, out int index)
		{
			throw new NotImplementedException(StringDecoder.Decode("ᒽᓘᒫᓘᓞᓗᓍᓊᓛᓢᒑᒉᓋᓢᓝᓎᓄᓆᒉᒒᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓌᓊᓕᓕᓎᓍᒉᓘᓗᒉᓊᒉᒽᓡᓝᒻᓎᓊᓍᓎᓛᒗ"));
		}

		public void ToBoundary(byte[] boundaryData, out int index, System.IO.FileStream fileStream)
		{
			throw new NotImplementedException(StringDecoder.Decode("ᒽᓘᒫᓘᓞᓗᓍᓊᓛᓢᒑᒉᓋᓢᓝᓎᓄᓆᒕᒉᓘᓞᓝᒉᓒᓗᓝᒕᒉᒯᓒᓕᓎᒼᓝᓛᓎᓊᓖᒉᒒᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓌᓊᓕᓕᓎᓍᒉᓘᓗᒉᓊᒉᒽᓡᓝᒻᓎᓊᓍᓎᓛᒗ"));
		}

		/// <summary>
		/// A line must equal the boundary exactly to match. The boundary line is consumed but not
		/// returned. Without a match, all remaining text comes back. It returns null only when
		/// already at the end.
		/// </summary>
		public string ToBoundary(string boundary)
		{
			string line = reader.ReadLine();
			if (line == null)
			{
				return null;
			}
			StringBuilder returnString = new StringBuilder();
			while (line != null && line != boundary)
			{
				returnString.Append(line);
				returnString.Append(StringDecoder.Decode("ᑶᑳ"));
				line = reader.ReadLine(); // read the next line
			}
			return returnString.ToString(); // output entire String, but not the boundary line
		}

		/// <summary>
		/// Removes all the starting whitespace characters in a stream
		/// </summary>
		public void SkipWhitespace()
		{
			int next = this.reader.Peek();
			while (next > 0 && next < 33)
			{
				this.reader.Read();
				next = this.reader.Peek();
			}
		}

		/// <summary>
		/// Any failure while reading or encoding yields an empty array instead of an exception.
		/// </summary>
		private byte[] ReadAllAndClose()
		{
			byte[] returnBytes = null;
			try
			{
				string restOfString = this.reader.ReadToEnd();
				returnBytes = this.encoding.GetBytes(restOfString);
			}
			catch
			{
				returnBytes = new byte[0];
			}
			// we are at our endpoint and the reader has no rewind, so close it
			this.reader.Close();
			this.reader = null;
			return returnBytes;

		}
	}
}
