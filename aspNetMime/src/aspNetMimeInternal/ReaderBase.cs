using System.IO;

namespace aspNetMimeInternal
{
	/// <summary>
	/// The reader contract that <see cref="MimeReader"/> works through, met by the string and the
	/// stream reader.
	/// </summary>
	internal interface ReaderBase
	{
		bool ForceGarbageCollection { get; set; }

		System.Text.Encoding Encoding { get; set; }

		int MaxBufferSize { get; set; }

		void Close();

		int Read();

		string ReadLine();

		string ReadToEnd();

		int Peek();

		byte[] ToRemainingBytes();

		void ToRemainingBytes(Stream stream);

		byte[] ToBoundary(byte[] boundaryData, out int index);

		void ToBoundary(byte[] boundaryData, out int index, FileStream fileStream);

		string ToBoundary(string boundary);
	}

	/// <summary>
	/// How a <see cref="MimeReader"/> reads its input: as text (Str) or as bytes (Bin).
	/// </summary>
	internal enum ParseOptions
	{
		Str,
		Bin
	}
}
