using System;
using System.Text;
using System.IO;
using aspNetMime;

namespace aspNetMimeInternal
{
	/// <summary>
	///	Reads an input source in a scalable manner.
	/// <p>
	/// Does not load the entire content into memory.
	/// Interprets the MIME header specification allowing for linear/nested 
	/// handling of the embedded MIME bodies efficiently.
	/// </summary>
	internal partial class StreamTextReader : ReaderBase
	{
		/// <summary>Reserves a section of memory space to buffer input from the underlying stream.</summary>
		private char[] charBuffer = new char[0];

		/// <summary>Stores a value for the operation of reading from the underlying stream.</summary>
		private byte[] byteBuffer = new byte[0];

		/// <summary>Number of bytes held in the byte buffer.</summary>
		private int bytesRead = 0;

		/// <summary>Index of the next char to be read from the char buffer.</summary>
		private int charIndex = 0;

		/// <summary>Base read buffer size.</summary>
		private int baseBufferSize = 65535;

		/// <summary>Stores a reference to the underlying Stream.</summary>
		private System.IO.Stream stream;

		/// <summary>Stores a reference to an Encoding scheme.</summary>
		private System.Text.Encoding encoding;

		/// <summary>
		/// When set, ToBoundary forces a full collection after each read step, trading speed for
		/// lower peak memory on large parts.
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
		/// Caps how many bytes one FillBuffer call may request. Values below 1 mean no cap.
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
		/// Class constructor.
		/// </summary>
		public StreamTextReader()
		{
			// The char buffer starts empty, so charIndex 0 equals its length and the first Peek,
			// Read or ReadLine triggers FillBuffer.
			byteBuffer = new byte[this.baseBufferSize];
			this.encoding = Encoding.Default;
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		public StreamTextReader(Stream stream) : this()
		{
			this.stream = stream;
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		public StreamTextReader(Stream stream, Encoding encoding)
			: this(stream)
		{
			this.encoding = encoding;
		}

		/// <summary>
		/// <p>Closes this object.</p><p><b>Note:</b> any further use of this object will be erroneous</p><p>
		/// Releases the reference to the underlying stream object.</p>
		/// </summary>
		public void Close()
		{
			// Once the fields are nulled, Read and ReadLine return -1 and null, and Peek returns
			// -1.
			stream.Close();
			this.stream = null;
			this.encoding = null;
			this.charBuffer = null;
			this.byteBuffer = null;
		}

		/// <summary>
		/// Look at the next available char (if available).
		/// </summary>
		/// <returns>Returns the next available char.</returns>
		public int Peek()
		{
			if (this.charBuffer == null)
			{
				return -1;
			}
			// FillBuffer resets charIndex to 0, so indexing the buffer right after a successful
			// refill is in range.
			if (this.charIndex == this.charBuffer.Length && FillBuffer() == 0)
			{
				return -1;
			}
			return this.charBuffer[this.charIndex];
		}

		public int Read()
		{
			if (this.stream == null)
			{
				return -1;
			}

			if (this.charIndex == this.charBuffer.Length && FillBuffer() == 0)
			{
				return -1;
			}
			return this.charBuffer[charIndex++];
		}

		/// <summary>
		/// Reads a line in a scalable manner, and resets the input stream source for a subsequent read.
		/// <p>
		/// Can be used to extract external headers and headers found within as a MIME entity.
		/// </summary>
		/// <returns>a String instance containing a single line read from the underlying source.</returns>
		public string ReadLine()
		{
			if (this.stream == null)
			{
				return null;
			}
			else if (this.charBuffer == null)
			{
				return null;
			}
			else if (this.charIndex == this.charBuffer.Length && FillBuffer() == 0)
			{
				return null;
			}
			// Created only when a line runs past the end of the current char buffer. Short lines
			// avoid the extra copy.
			StringBuilder lineBuilder = null;  // keep var if we need to read multiple buffer segments
			do
			{
				int start = this.charIndex;
				do
				{
					char cc = this.charBuffer[start];
					if (cc == '\r' || cc == '\n')
					{
						string line;
						if (lineBuilder != null)
						{
							lineBuilder.Append(this.charBuffer, this.charIndex, start - this.charIndex);
							line = lineBuilder.ToString();
						}
						else
						{
							line = new string(this.charBuffer, this.charIndex, start - this.charIndex);
						}
						this.charIndex = start + 1;
						if (cc == '\r')
						{   // skip a line feed that follows the carriage return
							// A carriage return may be the last char of the buffer. The buffer is
							// then refilled so a following line feed is still skipped and CRLF
							// counts as one line end.
							if (this.charIndex < this.charBuffer.Length || FillBuffer() > 0)
							{
								if (this.charBuffer[this.charIndex] == '\n')
								{
									this.charIndex++;
								}
							}
						}
						return line;
					}
					start++;
				}
				while (start < this.charBuffer.Length);
				// start is reused here as the count of unconsumed chars left in the buffer.
				start = this.charBuffer.Length - this.charIndex;
				if (lineBuilder == null)
				{
					lineBuilder = new StringBuilder(start + 80);
				}
				lineBuilder.Append(this.charBuffer, this.charIndex, start);
			}
			while (FillBuffer() > 0);
			// End of input without a line terminator still returns the partial last line.
			return lineBuilder.ToString();
		}

		/// <summary>
		/// Reads up to the end of the stream.
		/// </summary>
		/// <returns>returns a string representing the remaining content of the stream.</returns>
		public string ReadToEnd()
		{
			return Encoding.GetString(ToRemainingBytes());
		}

		/// <summary>
		/// Pipes the remaining document to the given Stream
		/// </summary>
		/// <param name="ioStream"></param>
		public void ToRemainingBytes(Stream ioStream)
		{
			if (this.stream == null)
			{
				throw new ArgumentNullException(StringDecoder.Decode("ᓜᓝᓛᓎᓊᓖ"), StringDecoder.Decode("ᓜᓝᓛᓎᓊᓖᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
			}
			// Bytes already read from the stream but not yet consumed as chars go out first, so
			// the output continues exactly at the current position.
			byte[] pendingBuffered = TakeBufferedBytes();

			ioStream.Write(pendingBuffered, 0, pendingBuffered.Length);
			byte[] sourceBuffer = new byte[this.baseBufferSize];
			int read = this.stream.Read(sourceBuffer, 0, sourceBuffer.Length);
			while (read > 0)
			{
				ioStream.Write(sourceBuffer, 0, read);
				read = this.stream.Read(sourceBuffer, 0, sourceBuffer.Length);
			}
		}

		public byte[] ToRemainingBytes()
		{
			MemoryStream memory = new MemoryStream();
			ToRemainingBytes(memory);
			return memory.ToArray();
		}

		/// <summary>
		/// Writes everything before the boundary to fileStream and leaves the boundary and what
		/// follows in the buffers, so the next ReadLine starts at the boundary. If no boundary is
		/// found, index stays -1.
		/// </summary>
		public void ToBoundary(byte[] boundaryData, out int index, System.IO.FileStream fileStream)
		{
			index = -1;
			if (boundaryData == null || boundaryData.Length == 0)
			{
				return;
			}
			if (this.stream == null)
			{
				return;
			}
			else if (this.charBuffer == null)
			{
				return;
			}
			else if (this.charIndex == this.charBuffer.Length && FillBuffer() == 0)
			{
				return;
			}
			byte[] remaining = TakeBufferedBytes();
			index = MimeHelper.IndexOf(remaining, boundaryData, 0);
			if (index == -1)
			{
				// A tail of boundary length plus 2 bytes is kept between reads so a boundary split
				// across two reads is still found. For a 40-byte boundary, the last 42 bytes carry
				// over.
				int carryLength = boundaryData.Length + 2;
				int readSize = this.baseBufferSize;
				while (index == -1)
				{
					byte[] tail = new byte[0];
					int copyPos = 0;
					if (carryLength > remaining.Length)
					{
						tail = new byte[remaining.Length];
						copyPos = 0;
					}
					else
					{
						tail = new byte[carryLength];
						copyPos = remaining.Length - carryLength;
					}
					Buffer.BlockCopy(remaining, copyPos, tail, 0, tail.Length);

					// Only bytes in front of the carried tail go to the file. The tail may be the
					// start of the boundary.
					if (copyPos > 0)
					{
						fileStream.Write(remaining, 0, copyPos);
						fileStream.Flush();
					}
					// Each read doubles in size: 131070, then 262140, and so on. FillBuffer clamps
					// this to MaxBufferSize and to at least the base size.
					readSize = readSize * 2;
					if (FillBuffer(readSize) == 0)
					{
						// Without a boundary the carried tail is the end of the part.
						fileStream.Write(tail, 0, tail.Length);
						fileStream.Flush();
						break;
					}
					byte[] readSequence = TakeBufferedBytes();
					remaining = new byte[tail.Length + readSequence.Length];
					Buffer.BlockCopy(tail, 0, remaining, 0, tail.Length);
					Buffer.BlockCopy(readSequence, 0, remaining, tail.Length, readSequence.Length);
					index = MimeHelper.IndexOf(remaining, boundaryData, 0);
					readSequence = null;
					if (this.ForceGarbageCollection)
					{
						GC.Collect();
						GC.WaitForPendingFinalizers();
						GC.Collect();
					}
				}
			}
			if (index >= 0)
			{
				fileStream.Write(remaining, 0, index);
				fileStream.Flush();
				// The remainder is decoded again from the boundary on, so the char and byte
				// buffers agree for later reads.
				this.byteBuffer = new byte[remaining.Length - index]; // keep the bytes from the boundary on
				Buffer.BlockCopy(remaining, index, this.byteBuffer, 0, this.byteBuffer.Length);
				this.bytesRead = this.byteBuffer.Length;
				this.charIndex = 0;
				this.charBuffer = new char[encoding.GetDecoder().GetCharCount(this.byteBuffer, 0, this.byteBuffer.Length)];
				encoding.GetDecoder().GetChars(this.byteBuffer, 0, this.byteBuffer.Length, this.charBuffer, 0);
			}
			remaining = null;
		}

		/// <summary>
		/// Memory version of the boundary search. It returns the bytes before the boundary, or all
		/// remaining bytes when the boundary is absent or empty.
		/// </summary>
		public byte[] ToBoundary(byte[] boundaryData, out int index)
		{
			index = -1;
			if (boundaryData == null || boundaryData.Length == 0)
			{
				return ToRemainingBytes();
			}
			byte[] returnBytes = new byte[0];
			if (this.stream == null)
			{
				return returnBytes;
			}
			else if (this.charBuffer == null)
			{
				return returnBytes;
			}
			else if (this.charIndex == this.charBuffer.Length && FillBuffer() == 0)
			{
				return returnBytes;
			}
			MemoryStream collected = new MemoryStream();
			byte[] remaining = TakeBufferedBytes();
			collected.Write(remaining, 0, remaining.Length);
			index = MimeHelper.IndexOf(remaining, boundaryData, 0);
			int carryLength = boundaryData.Length + 2;
			int searchedLength = remaining.Length;
			int readSize = this.baseBufferSize;
			while (index == -1)
			{
				readSize = readSize * 2;
				int bytesRead = FillBuffer(readSize);
				if (bytesRead == 0)
				{
					break;
				}
				remaining = TakeBufferedBytes();
				collected.Write(remaining, 0, remaining.Length);
				// The search restarts boundary length plus 2 bytes before the end of the previous
				// data to catch a boundary straddling two reads. With 65535 bytes so far and a
				// 40-byte boundary, it starts at 65493.
				int searchStart = searchedLength - carryLength;
				if (searchStart < 0)
				{
					searchStart = 0;
				}
				index = MimeHelper.IndexOf(collected.ToArray(), boundaryData, searchStart);
				searchedLength += remaining.Length;
			}
			if (index == -1)
			{
				returnBytes = collected.ToArray();
			}
			else
			{
				byte[] allBytes = collected.ToArray();
				returnBytes = new byte[index];
				Buffer.BlockCopy(allBytes, 0, returnBytes, 0, returnBytes.Length);
				this.byteBuffer = new byte[allBytes.Length - index]; // keep the bytes from the boundary on
				Buffer.BlockCopy(allBytes, index, this.byteBuffer, 0, this.byteBuffer.Length);
				this.bytesRead = this.byteBuffer.Length;
				this.charIndex = 0;
				this.charBuffer = new char[encoding.GetDecoder().GetCharCount(this.byteBuffer, 0, this.byteBuffer.Length)];
				encoding.GetDecoder().GetChars(this.byteBuffer, 0, this.byteBuffer.Length, this.charBuffer, 0);
				allBytes = null;
			}
			remaining = null;
			collected = null;
			return returnBytes;
		}

		public string ToBoundary(string boundary)
		{
			throw new NotImplementedException(StringDecoder.Decode("ᒽᓘᒫᓘᓞᓗᓍᓊᓛᓢᒑᒉᓜᓝᓛᓒᓗᓐᒉᒒᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓌᓊᓕᓕᓎᓍᒉᓘᓗᒉ") + GetType().Name);
		}

		/// <summary>
		/// Loads the internal char[] buffer if necessary.
		/// </summary>
		/// <returns>returns the amount of chars available.</returns>
		private int FillBuffer()
		{
			return FillBuffer(0);
		}

		/// <summary>
		/// Refills the buffers, reading at least the base buffer size and at most the maximum buffer size.
		/// </summary>
		/// <param name="sizeToRead"></param>
		/// <returns></returns>
		private int FillBuffer(int sizeToRead)
		{
			if (this.stream == null)
			{
				this.charIndex = 0;
				this.charBuffer = new char[0];
			}
			else
			{
				this.charIndex = 0;
				if (sizeToRead > this.MaxBufferSize)
				{
					sizeToRead = this.MaxBufferSize;
				}
				if (sizeToRead < this.baseBufferSize)
				{
					sizeToRead = this.baseBufferSize;
				}
				// Bytes of a character split by the previous read were not decoded; they go in
				// front of the new bytes, so each buffer starts on a character.
				int carried = Math.Max(0, this.bytesRead - this.encoding.GetByteCount(this.charBuffer));
				byte[] previous = this.byteBuffer;
				this.byteBuffer = new byte[carried + sizeToRead];
				Buffer.BlockCopy(previous, this.bytesRead - carried, this.byteBuffer, 0, carried);
				this.bytesRead = carried + this.stream.Read(this.byteBuffer, carried, sizeToRead);
				if (this.bytesRead == 0)
				{
					this.charBuffer = new char[0];
				}
				else
				{
					this.charBuffer = new char[this.encoding.GetDecoder().GetCharCount(this.byteBuffer, 0, this.bytesRead)];
					this.encoding.GetDecoder().GetChars(this.byteBuffer, 0, this.bytesRead, this.charBuffer, 0);
				}
			}
			return this.charBuffer.Length;
		}

		/// <summary>
		/// returns the unconverted remainder of the read buffer.
		/// </summary>
		/// <returns></returns>
		private byte[] TakeBufferedBytes()
		{
			if (this.charBuffer == null)
			{
				return null;
			}
			byte[] returnBytes = new byte[0];
			int requiredBytes = this.encoding.GetEncoder().GetByteCount(this.charBuffer, 0, this.charIndex, false);
			if (requiredBytes > -1 && requiredBytes < this.bytesRead)
			{
				this.charIndex = this.charBuffer.Length;
				returnBytes = new byte[this.bytesRead - requiredBytes];
				Buffer.BlockCopy(this.byteBuffer, requiredBytes, returnBytes, 0, returnBytes.Length);
				// The bytes are handed out, so the next FillBuffer carries none of them over.
				this.bytesRead = requiredBytes;
			}
			return returnBytes;
		}
	} // end class
}
