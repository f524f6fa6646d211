using System;
using System.Collections;
using System.Text;
using System.IO;

namespace aspNetMime
{
	// http://www.cis.ohio-state.edu/cgi-bin/rfc/rfc822.html

	/// <summary>
	/// Contains a strongly typed collection of Header objects. You could inherit
	/// and make your own collection.
	/// </summary>
	[Serializable, System.CLSCompliant(true)]
	public class HeaderCollection: IList
	{
		/// <summary>
		/// Internal reference to the collection.
		/// </summary>
		private ArrayList m_cCollection;

		/// <summary>
		/// Gets or sets the header at the specified index.
		/// </summary>
		public Header this[int index]
		{
			get
			{
				return (Header)this.m_cCollection[index];
			}
			set
			{
				this.m_cCollection[index] = value;
			}
		}

		/// <summary>
		/// Gets or sets the header at the specified index.
		/// </summary>
		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				// A null value removes the entry at the index; no Header is stored, since null is
				// not a Header.
				if (value == null)
				{
					this.RemoveAt(index);
				}
				if (value is Header)
				{
					this[index] = (Header)value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the first header that matches the specified type.
		/// </summary>
		public Header this[string name]
		{
			get
			{
				Header val = null;
				// Lookup is case insensitive and returns the first match or null; a null name
				// throws here, while the setter returns.
				string nameCompare = name.ToLower();
				for (int i=0; i<this.m_cCollection.Count; i++)
				{
					if (((Header)this.m_cCollection[i]).Name.ToLower() == nameCompare)
					{
						return (Header)this.m_cCollection[i];
					}
				}
				return val;
			}
			set
			{
				if (name == null)
				{
					return;
				}
				// Setting null removes every header with this name, not only the first one.
				if (value == null)
				{
					this.Remove(name);
					return;
				}

				string nameCompare = name.ToLower();

				//find and replace
				bool found = false;
				// Only the first header with the name is replaced, and later duplicates stay; when
				// there is no match the value is added at the end.
				for (int i=0; i<this.m_cCollection.Count; i++)
				{
					Header header = (Header)this.m_cCollection[i];

					if (header.Name.ToLower() == nameCompare)
					{
						this.m_cCollection[i] = value;
						found = true;
						break;
					}
				}
				if (found == false)
				{
					if (value != null)
					{
						this.m_cCollection.Add(value);
					}
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public HeaderCollection() : this(5) { }

		/// <summary>
		/// Constructor. Allows you to set the initial size of the collection.
		/// </summary>
		/// <param name="initialCount"></param>
		public HeaderCollection(int initialCount)
		{
			this.m_cCollection = new ArrayList(initialCount);
		}

		/// <summary>
		/// Determines whether the specified header exists in the collection.
		/// </summary>
		/// <param name="header"></param>
		/// <returns></returns>
		public bool Contains(Header header)
		{
			return this.m_cCollection.Contains(header);
		}
		/// <summary>
		/// Determines whether the specified header exists in the collection.
		/// </summary>
		/// <param name="Header"></param>
		/// <returns></returns>
		bool IList.Contains(object Header)
		{
			return this.m_cCollection.Contains(Header);
		}

		/// <summary>
		/// Determines whether the specified header exists in the collection
		/// </summary>
		/// <param name="name">The name of the header. This is case insensitive.</param>
		/// <returns></returns>
		public bool Contains(string name)
		{
			for (int i=0; i<this.m_cCollection.Count; i++)
			{
				string currentName = ((Header)this.m_cCollection[i]).Name.ToLower();
				// A null name throws on the first entry, but an empty collection returns false
				// without looking at name.
				if (currentName == name.ToLower())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Copies all the headers to the specified array at the specified index.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index)
		{
			if ((array.Length - index) >= this.Count)
			{
				for (int i=0; i<this.Count; i++)
				{
					array.SetValue(this.m_cCollection[i], index + i);
				}
			}
			else
			{
				throw new ArgumentException(aspNetMimeInternal.StringDecoder.Decode("ᒽᓑᓎᒉᒪᓛᓛᓊᓢᒉᓝᓘᒉᒬᓘᓙᓢᒉᒽᓘᒉᓖᓞᓜᓝᒉᓑᓊᓟᓎᒉᓎᓗᓘᓞᓐᓑᒉᓎᓕᓎᓖᓎᓗᓝᓜᒉᓝᓘᒉᓌᓘᓙᓢᒉᓊᓕᓕᒉᓝᓑᓎᒉᓒᓝᓎᓖᓜᒉᓏᓛᓘᓖᒉᓝᓑᓒᓜᒉᓌᓘᓕᓕᓎᓌᓝᓒᓘᓗᒗ"),aspNetMimeInternal.StringDecoder.Decode("ᒪᓛᓛᓊᓢ"));
			}
		}

		/// <summary>
		/// Copies all the header items to the specified header collection.
		/// </summary>
		/// <param name="headers"></param>
		public void CopyTo(HeaderCollection headers)
		{
			// Appends the same Header instances, not copies, so later edits show up in both
			// collections.
			headers.GetHeaderList().AddRange(this.GetHeaderList());
		}

		/// <summary>
		/// Gets a reference to the raw collection.
		/// </summary>
		internal ArrayList GetHeaderList()
		{
			return this.m_cCollection;
		}

		/// <summary>
		/// Gets the number of headers currently in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return this.m_cCollection.Count;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this collection is synchronized (thread safe)
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return this.m_cCollection.IsSynchronized;
			}
		}

		/// <summary>
		/// Gets an object that can be used to synchronize the collection.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return this.m_cCollection.SyncRoot;
			}
		}

		/// <summary>
		/// Adds a header to the end of the collection.
		/// </summary>
		/// <param name="header"></param>
		/// <returns></returns>
		public int Add(Header header)
		{
			return this.m_cCollection.Add(header);
		}

		/// <summary>
		/// Adds a header to the end of the collection.
		/// </summary>
		/// <param name="Object"></param>
		/// <returns></returns>
		int IList.Add(object Object)
		{
			if (Object is Header)
			{
				return this.Add((Header)Object);
			}
			return -1;
		}

		/// <summary>
		/// Adds a header to the end of the collection.
		/// </summary>
		/// <param name="headerName"></param>
		/// <param name="headerValue"></param>
		/// <returns></returns>
		public int Add(string headerName, string headerValue)
		{
			Header header = new Header();
			header.Name = headerName;

			header.Value = headerValue;
			return this.m_cCollection.Add(header);
		}

		/// <summary>
		/// Removes all headers from the collection.
		/// </summary>
		public void Clear()
		{
			this.m_cCollection.Clear();
		}


		/// <summary>
		/// Determines the zero-based index of the first occurrence of the specified header.
		/// </summary>
		/// <param name="header"></param>
		/// <returns></returns>
		public int IndexOf(Header header)
		{
			return this.m_cCollection.IndexOf(header);
		}

		/// <summary>
		/// Determines the zero-based index of the first occurrence of the specified header.
		/// </summary>
		/// <param name="Object"></param>
		/// <returns></returns>
		int IList.IndexOf(object Object)
		{
			return this.m_cCollection.IndexOf(Object);
		}

		/// <summary>
		/// Determines the zero-based index of the first occurrence of the specified header.
		/// </summary>
		/// <param name="name">The name of the header. This is NOT case insensitive</param>
		/// <returns></returns>
		public int IndexOf(string name)
		{
			// Unlike the other name lookups this one is case sensitive, so "content-type" does not
			// find "Content-Type".
			for (int i=0; i<this.m_cCollection.Count; i++)
			{
				if (((Header)this.m_cCollection[i]).Name == name)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Inserts aspNetMime.Header into the collection at index.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="header"></param>
		public void Insert(int index, Header header)
		{
			this.m_cCollection.Insert(index, header);
		}

		/// <summary>
		/// Inserts aspNetMime.Header into the collection at index.
		/// </summary>
		/// <param name="Index"></param>
		/// <param name="Object"></param>
		void IList.Insert(int Index, object Object)
		{
			if (Object is Header)
			{
				this.m_cCollection.Insert(Index, Object);
			}
			else
			{
				throw new ArgumentException(aspNetMimeInternal.StringDecoder.Decode("ᒽᓑᓒᓜᒉᓌᓘᓕᓕᓎᓌᓝᓒᓘᓗᒉᓌᓊᓗᒉᓘᓗᓕᓢᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᓜᓙᒷᓎᓝᒶᓒᓖᓎᒗᒱᓎᓊᓍᓎᓛᒉᓘᓋᓓᓎᓌᓝᓜᒗ"),aspNetMimeInternal.StringDecoder.Decode("ᒸᓋᓓᓎᓌᓝ"));
			}
		}

		/// <summary>
		/// Gets a value indicating whether the collection is a fixed size.
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				return this.m_cCollection.IsFixedSize;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the collection is a read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return this.m_cCollection.IsReadOnly;
			}
		}

		/// <summary>
		/// Removes the first occurrence of a specific header from the collection.
		/// </summary>
		/// <param name="header"></param>
		public void Remove(Header header)
		{
			this.m_cCollection.Remove(header);
		}
		/// <summary>
		/// Removes the first occurrence of a specific header from the collection.
		/// </summary>
		/// <param name="Object"></param>
		void IList.Remove(object Object)
		{
			if (Object is Header)
			{
				this.m_cCollection.Remove(Object);
			}
		}

		/// <summary>
		/// Removes the header with the specified name.
		/// </summary>
		/// <param name="name">The name is case insensitive.</param>
		public void Remove(string name)
		{
			if (name == null)
			{
				return;
			}
			string nameCompare = name.ToLower();
			for (int i=this.m_cCollection.Count-1; i>=0; i--)
			{
				Header header = (Header)this.m_cCollection[i];
				// Walks backwards so RemoveAt does not skip entries; headers with a null Name are
				// passed over.
				if (header.Name != null && header.Name.ToLower() == nameCompare)
				{
					this.m_cCollection.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Removed the header at the specified index.
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			this.m_cCollection.RemoveAt(index);
		}

		/// <summary>
		/// Returns an enumerator to iterate all the headers in the collection.
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator()
		{
			return this.m_cCollection.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator to iterate all the headers in the collection.
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator(int index, int count)
		{
			return this.m_cCollection.GetEnumerator(index, count);
		}

		/// <summary>
		/// Returns the headers as a string. Each header is on its own line.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			if (this.m_cCollection.Count > 0)
			{
				Header[] headers = (Header[])this.m_cCollection.ToArray(typeof(Header));
				for (int i=0; i<headers.Length; i++)
				{
					buffer.Append(headers[i].ToString());
				}
			}
			// Each Header's ToString is expected to supply its own line ending; nothing is added
			// between headers here.
			return buffer.ToString();
		}

		/// <summary>
		/// Clones the collection.
		/// </summary>
		/// <returns></returns>
		public HeaderCollection Clone()
		{
			HeaderCollection rtnCollection = new HeaderCollection();
			if (this.m_cCollection != null && this.m_cCollection.Count > 0)
			{
				for (int i=0; i<this.m_cCollection.Count; i++)
				{
					Header header = (Header)this.m_cCollection[i];
					Header newHeader = header.Clone();
					rtnCollection.Add(newHeader);
				}
			}
			return rtnCollection;
		}

		/// <summary>
		/// Gets the value of the parameter of the first header value matching headerName.
		/// </summary>
		/// <param name="headerName">Name of header to find the parameter on.</param>
		/// <param name="parameterName">Name of the parameter inside the header.</param>
		/// <returns>
		/// The value of the specified parameter inside the specified header. If the header 
		/// doesn't exist or the parameter doesn't exist it returns null.
		/// </returns>
		/// <example>
		/// <p>Given the header 'Content-Type' exists with the value of:</p>
		/// <p>&quot;text; charset=us-ascii; format='flowed'&quot;</p>
		/// <p>To get &quot;us-ascii&quot; you would do:</p>
		/// <code>
		/// HeaderCollection collection;
		/// string charset = collection.FindParameter(&quot;Content-Type&quot;,&quot;charset&quot;);
		/// </code>
		/// </example>
		public string FindParameter(string headerName, string parameterName)
		{
			if (headerName==null || parameterName == null)
			{
				return null;
			}

			// The parameter name is trimmed, but the header name is matched through the indexer,
			// which ignores case but does not trim.
			parameterName = parameterName.Trim();
			if (parameterName.Length == 0)
			{
				return null;
			}

			Header header = this[headerName];
			if (header == null)
			{
				return null;
			}

			if (header.HeaderParameters==null || header.HeaderParameters.Count==0)
			{
				return null;
			}
			
			// Only the first value is returned when the parameter appears more than once.
			string[] values = header.HeaderParameters.GetValues(parameterName);
			if (values != null && values.Length>0)
			{
				return values[0];
			}
			return null;
		}

		/// <summary>
		/// Finds the first header matching the case insensitive name specified.
		/// </summary>
		/// <param name="headerName"></param>
		/// <returns></returns>
		internal string GetHeaderValue(string headerName)
		{
			if (headerName == null)
			{
				return null;
			}
			Header header = this[headerName];
			if (header != null)
			{
				return header.Value;
			}
			return null;
		}

		/// <summary>
		/// Gets an array list of all the headers matching the case insensitive specified header name.
		/// </summary>
		/// <param name="headerName">Case insensitive name of the header value.</param>
		/// <returns>Returns an empty ArrayList if no headers match the given name.</returns>
		/// <exception cref="System.ArgumentNullException">If headerName is null or empty</exception>
		public System.Collections.ArrayList Matching(string headerName)
		{
			if (headerName == null ||  headerName.Trim().Length==0)
			{
				throw new ArgumentNullException(aspNetMimeInternal.StringDecoder.Decode("ᓑᓎᓊᓍᓎᓛᒷᓊᓖᓎ"), aspNetMimeInternal.StringDecoder.Decode("ᓑᓎᓊᓍᓎᓛᒷᓊᓖᓎᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
			}

			ArrayList rtn = new ArrayList();

			string lowerCaseHeader = headerName.ToLower();
			for (int i=0; i<this.m_cCollection.Count; i++)
			{
				string name = ((Header)this.m_cCollection[i]).Name;
				// Throws if any header has a null Name, unlike Remove(string), which skips those
				// headers.
				if (name.ToLower() == lowerCaseHeader)
				{
					rtn.Add(this.m_cCollection[i]);
				}
			}
			return rtn;
		}

		/// <summary>
		/// Takes a string containing the headers and stores them in a HeaderCollection
		/// </summary>
		/// <param name="content">Content of string to convert to header.</param>
		/// <returns>HeaderCollection of hearders. If no headers in string returns an empty collection.</returns>
		public static HeaderCollection ParseString(string content)
		{
			// Uses the platform default code page, so the same bytes can decode differently on
			// different machines.
			return ParseString(content, System.Text.Encoding.Default);
		}

		/// <summary>
		/// Takes a string containing the headers and stores them in a HeaderCollection
		/// </summary>
		/// <param name="content"></param>
		/// <param name="encoding"></param>
		/// <returns>HeaderCollection of hearders. If no headers in string returns an empty collection.</returns>
		public static HeaderCollection ParseString(string content, System.Text.Encoding encoding)
		{
			aspNetMimeInternal.MimeReader reader = new aspNetMimeInternal.MimeReader(content, encoding);
			HeaderCollection rtn = new HeaderCollection();
			aspNetMimeInternal.MimeReader.ParseHeaders(reader, rtn);
			return rtn;
		}

		/// <summary>
		/// Takes a stream containing the headers and stores them in a HeaderCollection
		/// </summary>
		public static HeaderCollection ParseStream(Stream stream, System.Text.Encoding encoding)
		{
			aspNetMimeInternal.MimeReader reader = new aspNetMimeInternal.MimeReader(stream, encoding);
			HeaderCollection rtn = new HeaderCollection();
			aspNetMimeInternal.MimeReader.ParseHeaders(reader, rtn);
			return rtn;
		}

		/// <summary>
		/// Takes a blob containing the headers and stores them in a HeaderCollection
		/// </summary>
		/// <param name="data"></param>
		/// <param name="encoding"></param>
		/// <returns></returns>
		public static HeaderCollection ParseBinary(byte[] data, System.Text.Encoding encoding)
		{
			// The header block is read from a memory stream over the array; the array is not
			// copied first.
			return ParseStream(new System.IO.MemoryStream(data), encoding);
		}

		/// <summary>
		/// Determines whether the headers given are for an attached file
		/// </summary>
		/// <param name="headers"></param>
		/// <returns></returns>
		public static bool IsAttachment(HeaderCollection headers)
		{
			if (headers == null)
			{
				return false;
			}

			bool rtn = false;

			// When the Key4 header is present it alone decides the result, and the Key8 branch is
			// never reached.
			if (headers[aspNetMimeInternal.HeaderKeys.Key4] != null)
			{
				string val = headers[aspNetMimeInternal.HeaderKeys.Key4].Value.ToLower();
				if (val != null && val.Length>0 && val.IndexOf(aspNetMimeInternal.StringDecoder.Decode("ᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝ"))> -1)
				{
					rtn = true;
				}
			}
			else if (headers[aspNetMimeInternal.HeaderKeys.Key8] != null)
			{
				// A Key8 value containing the first marker counts as an attachment even when none
				// of the other headers are present.
				string ctype = headers[aspNetMimeInternal.HeaderKeys.Key8].Value.ToLower();
				if (ctype.IndexOf(aspNetMimeInternal.StringDecoder.Decode("ᓖᓎᓜᓜᓊᓐᓎ")) > -1)
				{
					//embedded message
					rtn=true;
				}
				else if (headers[aspNetMimeInternal.HeaderKeys.Key4] == null &&
					headers[aspNetMimeInternal.HeaderKeys.Key6] == null &&
					headers[aspNetMimeInternal.HeaderKeys.Key5] == null &&
					ctype.IndexOf(aspNetMimeInternal.StringDecoder.Decode("ᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗ")) > -1)
				{
					//attachment
					rtn = true;
				}
			}

			return rtn;
		}

		private static string GetContentType(HeaderCollection headers)
		{
			if (headers == null)
			{
				return null;
			}
			Header header = headers[aspNetMimeInternal.HeaderKeys.Key8];
			if (header != null)
			{
				return header.Value;
			}
			return null;
		}

		/// <summary>
		/// Determines whether the current headers specify the content type
		/// </summary>
		/// <param name="headers"></param>
		/// <param name="contentTypeString">Contain-type string value to compare with Content-Type header.</param>
		/// <returns>If no ContentType header is not set or specified content type is not set then it returns false. 
		/// The contentTypeString is case insensitive and must match the header value exactly in order to return true.
		/// </returns>
		public static bool IsContentType(HeaderCollection headers, string contentTypeString)
		{
			if (headers == null)
			{
				return false;
			}

			if (contentTypeString == null)
			{
				return false;
			}

			bool rtn = false;
			string headerVal = GetContentType(headers);
			if (headerVal != null)
			{
				headerVal = headerVal.Trim().ToLower();
				contentTypeString = contentTypeString.Trim().ToLower();
				// This is an exact match after trimming and lowering, so any parameters after the
				// type make it return false.
				if (headerVal == contentTypeString)
				{
					return true;
				}
			}
			return rtn;
		}

		/// <summary>
		/// Determines whether the headers are for an embedded MIME part
		/// </summary>
		/// <param name="headers"></param>
		/// <returns></returns>
		public static bool IsEmbedded(HeaderCollection headers)
		{
			if (headers == null)
			{
				return false;
			}
			bool rtn = false;

			//if it is marked as an attachment it isn't embedded
			if (headers[aspNetMimeInternal.HeaderKeys.Key4] != null)
			{
				// A Key4 value with the attachment marker wins over Key5 and Key6, so the part is
				// not treated as embedded.
				string val = headers[aspNetMimeInternal.HeaderKeys.Key4].Value.ToLower();
				if (val != null && val.Length>0 && val.IndexOf(aspNetMimeInternal.StringDecoder.Decode("ᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝ"))> -1)
				{
					return false;
				}
			}

			// A header that is present but has an empty value does not count.
			if (headers[aspNetMimeInternal.HeaderKeys.Key5] != null && headers[aspNetMimeInternal.HeaderKeys.Key5].Value.Length > 0)
			{
				return true;
			}
			if (headers[aspNetMimeInternal.HeaderKeys.Key6] != null && headers[aspNetMimeInternal.HeaderKeys.Key6].Value.Length > 0)
			{
				return true;
			}
			return rtn;
		}

		/// <summary>
		/// Determines whether the headers are for an inline MIME part.
		/// </summary>
		/// <param name="headers"></param>
		/// <returns></returns>
		public static bool IsInline(HeaderCollection headers)
		{
			if (headers == null)
			{
				return false;
			}
			bool rtn = false;
			if (headers[aspNetMimeInternal.HeaderKeys.Key4] != null)
			{
				string val = headers[aspNetMimeInternal.HeaderKeys.Key4].Value.ToLower();
				if (val != null && val.Length>0 && val.IndexOf(aspNetMimeInternal.StringDecoder.Decode("ᓒᓗᓕᓒᓗᓎ"))> -1)
				{
					rtn = true;
				}
			}
			return rtn;
		}

		/// <summary>
		/// Determines whether the headers are for an image MIME part
		/// </summary>
		/// <param name="headers"></param>
		/// <returns></returns>
		public static bool IsImage(HeaderCollection headers)
		{
			if (headers == null)
			{
				return false;
			}
			return IsImage(headers, null);
		}

		/// <summary>
		/// Determines whether the headers are for an image MIME part
		/// </summary>
		/// <param name="headers"></param>
		/// <param name="subtype">Specific image subtype. Null means don't look for subtype - just look for Type value of image.</param>
		/// <returns></returns>
		public static bool IsImage(HeaderCollection headers, string subtype)
		{
			if (headers == null)
			{
				return false;
			}

			string ctval = GetContentType(headers);
			if (ctval == null || ctval.Trim().Length==0)
			{
				return false;
			}

			ctval = ctval.ToLower().Trim();
			bool ret = false;
			if (subtype == null  || subtype.Trim().Length==0)
			{
				// With no subtype, only the prefix is checked, so any subtype matches.
				if (ctval.StartsWith(aspNetMimeInternal.StringDecoder.Decode("ᓒᓖᓊᓐᓎᒘ")))
				{
					 ret = true;
				}
				else
				{
					ret = false;
				}
			}
				//compare subtype and type
			else if (ctval == aspNetMimeInternal.StringDecoder.Decode("ᓒᓖᓊᓐᓎᒘ") +  subtype.Trim().ToLower())
			{
				ret = true;
			}
			else
			{
				ret = false;
			}

			return ret;
		}


		/// <summary>
		/// Determines whether the headers are for an embedded MIME message for an email
		/// </summary>
		/// <param name="headers"></param>
		/// <returns></returns>
		public static bool IsMessage(HeaderCollection headers)
		{
			if (headers == null)
			{
				return false;
			}
			bool rtn = false;
			if (headers[aspNetMimeInternal.HeaderKeys.Key8] != null)
			{
				string val = headers[aspNetMimeInternal.HeaderKeys.Key8].Value.ToLower();
				// This is a substring test, so the marker anywhere in the value counts, including
				// inside parameters.
				if (val.IndexOf(aspNetMimeInternal.StringDecoder.Decode("ᓖᓎᓜᓜᓊᓐᓎ")) > -1)
				{
					rtn = true;
				}
			}
			return rtn;
		}

		/// <summary>
		/// Determines whether the headers are for a Multipart MIME message
		/// </summary>
		/// <param name="headers"></param>
		/// <returns></returns>
		public static bool IsMultiPart(HeaderCollection headers)
		{
			if (headers == null)
			{
				return false;
			}
			
			bool rtn = false;

			Header ctype = headers[aspNetMimeInternal.HeaderKeys.Key8];
			if (ctype != null && ctype.Value != null)
			{
				string val = ctype.Value.ToLower();
				// A substring test on the whole value, the same as IsMessage.
				if (val.IndexOf(aspNetMimeInternal.StringDecoder.Decode("ᓖᓞᓕᓝᓒᓙᓊᓛᓝ")) > -1)
				{
					rtn = true;
				}
			}

			return rtn;
		}
	}
}
