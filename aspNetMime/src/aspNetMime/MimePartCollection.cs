namespace aspNetMime
{
	using System;
	using System.Collections;
	using System.Text;

	/// <summary>
	/// Contains a strongly-typed collection of MimePart objects. These are the
	/// parts contained by a MimeMessage.
	/// </summary>
	[Serializable, System.CLSCompliant(true)]
	public class MimePartCollection : CollectionBase
	{
		/// <summary>
		/// Gets or sets the part at the specified index.
		/// </summary>
		public MimePart this[int index] 
		{
			get 
			{
				return (MimePart)base.InnerList[index];
			}
			set 
			{
				// The cast is a no-op because value is already typed, and a null value is stored
				// as it is.
				base.InnerList[index] = (MimePart)value;
			}
		}

		/// <summary>
		/// Adds an object to the end of the collection.
		/// </summary>
		public int Add(MimePart mimePart) 
		{
			return base.InnerList.Add(mimePart);
		}

		/// <summary>
		/// Inserts an element into the collection at the specified index.
		/// </summary>
		public void Insert(int index, MimePart mimePart) 
		{
			base.InnerList.Insert(index, mimePart);
		}

		/// <summary>
		/// Removes every attachment with the given name from the collection.
		/// </summary>
		/// <param name="name">Case insensitive name of the attachment to be removed.</param>
		public void Remove(string name)
		{
			if (name == null || name.Trim().Length ==0)
			{
				return;
			}
			name = name.Trim().ToLower();
			for (int i=base.InnerList.Count-1; i>=0; i--)
			{
				MimePart part = (MimePart)base.InnerList[i];
				// Only parts that IsAttachment reports are compared; other parts with the same
				// name stay. Walks backwards so removals are safe.
				if (part.IsAttachment() && part.AttachmentName().Trim().ToLower() == name)
				{
					base.InnerList.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Determines whether the collection contains the specified MIME message part.
		/// </summary>
		/// <param name="mimePart"></param>
		/// <returns></returns>
		public bool Contains(MimePart mimePart) 
		{
			// A null argument is looked up as it is, since Add stores null as well.
			if (mimePart == null)
			{
				return base.InnerList.Contains(null);
			}

			for (int i=base.InnerList.Count-1; i>=0; i--)
			{
				MimePart part = (MimePart)base.InnerList[i];
				if (part.Equals(mimePart))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Saves the MIME part collection to a file. The collection part is done using 
		/// the ToString method. You can just call this method on the Parts for your MimeMessage 
		/// object. 
		/// </summary>
		/// <param name="path">Path to file or directory to save parts to. If the Path is a directory a 
		/// file named after the current date and time is created in it.
		/// </param>
		/// <returns></returns>
		public bool SaveToFile(string path)
		{
			return SaveToFile(path, null);
		}

		/// <summary>
		/// Saves the MIME part collection to a file. The collection part is done using 
		/// the ToString method. You can just call this method on the Parts for your MimeMessage 
		/// object. 
		/// </summary>
		/// <param name="path">Path to file or directory to save parts to. If the Path is a directory a 
		/// file named after the current date and time is created in it.
		/// </param>
		/// <param name="boundary"></param>
		/// <returns></returns>
		public bool SaveToFile(string path, string boundary)
		{
			return SaveToFile(path,false,boundary);
		}

		/// <summary>
		/// Saves the MIME part collection to a file. The collection part is done using 
		/// the ToString method. You can just call this method on the Parts for your MimeMessage 
		/// object. 
		/// </summary>
		/// <param name="path">Path to file or directory to save parts to. If the Path is a directory a 
		/// file named after the current date and time is created in it.
		/// </param>
		/// <param name="overwriteFile">
		/// Specify true to overwrite existing files if they exist. False prevents overwriting
		/// and will return success = false.
		/// </param>
		/// <param name="boundary"></param>
		/// <returns></returns>
		public bool SaveToFile(string path, bool overwriteFile, string boundary)
		{
			if (path == null || path.Trim().Length==0)
			{
				throw new ArgumentNullException(aspNetMimeInternal.StringDecoder.Decode("ᓙᓊᓝᓑ"),aspNetMimeInternal.StringDecoder.Decode("ᓙᓊᓝᓑᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
			}

			// The existence check runs on the path as given, before a directory path gets a file
			// name added, so a file that already exists in that directory is still overwritten.
			if (overwriteFile == false && System.IO.File.Exists(path))
			{
				//don't overwrite
				return false;
			}
			if (System.IO.Directory.Exists(path))
			{
				//it's a directory
				string fileName =  System.DateTime.Now.ToString(aspNetMimeInternal.StringDecoder.Decode("ᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍᒗᒱᒱᒗᓖᓖᒗᓜᓜᒗᓏᓏᓏᓏᒗᓅᓝᓡᓅᓝ"));
				path = System.IO.Path.Combine(path, fileName);
			}

			System.Text.Encoding encoding = System.Text.Encoding.Default;
			// The default code page is always used and the boundary comes from the caller, so the
			// file may not match a ToString call that uses a different encoding.
			System.IO.StreamWriter file = new System.IO.StreamWriter(path, false, encoding);
			file.AutoFlush=true;
			file.Write(ToString(boundary));
			file.Flush();
			file.Close();
			file = null;
			return true;
		}

		///<internalonly/>
		/// <summary>
		/// Returns the parts as raw string.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return ToString(GenerateBoundary());
		}

		///<internalonly/>
		/// <summary>
		/// Returns the parts as raw string.
		/// </summary>
		/// <returns></returns>
		public string ToString(string boundary)
		{
			return ToString(boundary, System.Text.Encoding.Default);
		}

		/// <summary>
		/// Gets the raw MIME parts as a string.
		/// </summary>
		/// <param name="boundary"></param>
		/// <param name="encoding"></param>
		/// <returns></returns>
		public string ToString(string boundary, System.Text.Encoding encoding)
		{
			if (encoding == null)
				encoding = System.Text.Encoding.Default;
			
			// A null boundary gets a fresh one, so two calls with null give different output.
			if (boundary == null)
				boundary = GenerateBoundary();
			
			System.IO.MemoryStream memStream = new System.IO.MemoryStream();
			this.WriteToStream(memStream, boundary, encoding);
			// ToArray returns the whole buffer whatever the position, so this reset is not needed
			// for the result.
			memStream.Position = 0;
			byte[] data = memStream.ToArray();
			return encoding.GetString(data);
		}

		/// <summary>
		/// Writes the MIME parts to specified stream.
		/// </summary>
		/// <param name="stream"></param>
		public void WriteToStream(System.IO.Stream stream)
		{
			WriteToStream(stream, null);
		}

		/// <summary>
		/// Writes the parts to specified stream.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="boundary"></param>
		public void WriteToStream(System.IO.Stream stream, string boundary)
		{
			this.WriteToStream(stream, boundary, null);
		}

		/// <summary>
		/// Writes the MIME parts to the specified stream.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="boundary"></param>
		/// <param name="encoding"></param>
		public void WriteToStream(System.IO.Stream stream, string boundary, System.Text.Encoding encoding)
		{
			if (stream == null)
				throw new ArgumentNullException(aspNetMimeInternal.StringDecoder.Decode("ᓜᓝᓛᓎᓊᓖ"),aspNetMimeInternal.StringDecoder.Decode("ᓜᓝᓛᓎᓊᓖᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));

			if (encoding == null)
				encoding = System.Text.Encoding.Default;

			if (boundary == null)
				boundary = GenerateBoundary();

			// An empty collection writes nothing at all, not even the closing boundary.
			if (this.InnerList!=null && this.InnerList.Count > 0)
			{
				// Each part starts with a dash dash prefix and ends with a CRLF; the closing
				// marker adds a trailing dash dash.
				byte[] partBoundary = encoding.GetBytes(aspNetMimeInternal.StringDecoder.Decode("ᒖᒖ") + boundary + aspNetMimeInternal.StringDecoder.Decode("ᑶᑳ"));
				byte[] endBoundary = encoding.GetBytes(aspNetMimeInternal.StringDecoder.Decode("ᒖᒖ") + boundary + aspNetMimeInternal.StringDecoder.Decode("ᒖᒖᑶᑳ"));
				// A CRLF is written after every part, so the next boundary starts on its own line.
				byte[] crlf = new byte[]{13,10};

				for (int i=0; i<this.InnerList.Count; i++)
				{
					//write boundary
					stream.Write(partBoundary,0, partBoundary.Length);

					//write part value
					MimePart part = (MimePart)this.InnerList[i];
					// A null entry still gets its boundary and CRLF, which gives an empty part.
					if (part != null)
					{
						string text = part.ToString();
						byte[] partData = encoding.GetBytes(text);
						stream.Write(partData, 0, partData.Length);
					}

					//write crlf
					stream.Write(crlf,0, crlf.Length);
				}
				//write ending boundary
				stream.Write(endBoundary,0, endBoundary.Length);
			}
		}

		/// <summary>
		/// Generates a unique MIME boundary.
		/// </summary>
		/// <returns></returns>
		private string GenerateBoundary()
		{
			// A new Guid with its separators removed, giving a 32 character hex string that is
			// unlikely to appear in part content.
			return System.Guid.NewGuid().ToString().Replace(aspNetMimeInternal.StringDecoder.Decode("ᒖ"),string.Empty);
		}
	}
}
