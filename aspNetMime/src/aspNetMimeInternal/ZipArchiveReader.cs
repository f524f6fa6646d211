using System.Collections;
using System.IO;
using System.IO.Compression;

namespace aspNetMimeInternal
{
	/// <summary>
	/// Reads the entries of a zip archive one after another, over System.IO.Compression.
	/// </summary>
	internal class ZipArchiveReader
	{
		private IEnumerator entries;
		private Stream current;

		public ZipArchiveReader(Stream stream)
		{
			this.entries = new ZipArchive(stream, ZipArchiveMode.Read).Entries.GetEnumerator();
		}

		/// <summary>
		/// Moves to the next entry, whose data Read then gives; null after the last one.
		/// </summary>
		public ZipEntry GetNextEntry()
		{
			if (this.current != null)
			{
				this.current.Close();
				this.current = null;
			}
			if (!this.entries.MoveNext())
			{
				return null;
			}
			ZipArchiveEntry entry = (ZipArchiveEntry)this.entries.Current;
			this.current = entry.Open();
			return new ZipEntry(entry);
		}

		/// <summary>
		/// Reads the uncompressed data of the current entry; 0 at its end.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			return this.current == null ? 0 : this.current.Read(buffer, offset, count);
		}
	}

	/// <summary>
	/// One entry of a <see cref="ZipArchiveReader"/>.
	/// </summary>
	internal class ZipEntry
	{
		private ZipArchiveEntry entry;
		private ZipFileInformation fileInformation;

		internal ZipEntry(ZipArchiveEntry entry)
		{
			this.entry = entry;
		}

		/// <summary>
		/// The entry's path, filled by UpdateFileInfo.
		/// </summary>
		public ZipFileInformation FileInformation
		{
			get
			{
				return this.fileInformation;
			}
		}

		/// <summary>
		/// Fills FileInformation with the archive-relative path of the entry, its '/' and '\'
		/// separators turned into this system's separator.
		/// </summary>
		public void UpdateFileInfo()
		{
			this.fileInformation = new ZipFileInformation(this.entry.FullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
		}
	}

	/// <summary>
	/// The path of a zip entry inside its archive.
	/// </summary>
	internal class ZipFileInformation
	{
		public readonly string FullName;

		internal ZipFileInformation(string fullName)
		{
			this.FullName = fullName;
		}
	}
}
