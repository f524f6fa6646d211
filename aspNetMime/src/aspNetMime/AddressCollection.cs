using System;
using System.Collections;
using System.Text;

namespace aspNetMime
{
	/// <summary>
	/// Contains a strongly typed collection of email addresses. You could use a sub-class
	/// of your own.
	///</summary>
	[Serializable, System.CLSCompliant(true)]
	public class AddressCollection: IList
	{
		/// <summary>
		/// Internal reference to the actual collection
		/// </summary>
		private ArrayList m_cCollection;

		/// <summary>
		/// Constructor
		/// </summary>
		public AddressCollection() : this(1) { }

		/// <summary>
		/// Constructor
		/// </summary>
		public AddressCollection(int initialCount)
		{
			// The license check runs before the list is created, so every constructor, including
			// the string and parameterless ones, goes through it.
			aspNetMimeInternal.LicenseValidator.EnsureLicense(ref MimeMessage.LicenseCode);
			m_cCollection = new ArrayList(initialCount);
		}

		/// <summary>
		/// Constructor. Fills the collection with values contained in <i>addressList</i>
		/// </summary>
		/// <param name="addressList">Semi colon or comma delimited email address list.</param>
		/// 
		public AddressCollection(string addressList) : this(1)
		{
			if (addressList !=null && addressList.Length > 0)
			{
				// Splitting is left to the splitter; each piece is then parsed on its own so one
				// bad entry does not stop the rest.
				string[] addresses = aspNetMimeInternal.MimeHelper.SplitAddresses(addressList);

				foreach (string emailStr in addresses)
				{
					Address add = null;
					// An entry the Address constructor rejects is dropped without notice, so the
					// final count can be lower than the number of pieces.
					try
					{
						add = new Address(emailStr);
						this.m_cCollection.Add(add);
					}
					catch
					{
						//if invalid add don't add it
					}
				}
			}
		}

		/// <summary>
		/// Determines whether the given Address exists in the collection
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public bool Contains(Address address)
		{
			return this.m_cCollection.Contains(address);
		}

		/// <summary>
		/// Determines whether the given Address exists in the collection
		/// </summary>
		/// <param name="Address"></param>
		/// <returns></returns>
		bool IList.Contains(object Address)
		{
			return this.m_cCollection.Contains(Address);
		}

		/// <summary>
		/// Determines whether the given email address exists in the collection
		/// </summary>
		/// <param name="emailAddress"></param>
		/// <returns>Returns true if the email exists in the collection. This is a case sensitive search!</returns>
		public bool Contains(string emailAddress)
		{
			// Exact, case sensitive match on EmailAddress with no trimming; use the two argument
			// overload to ignore case.
			for (int i=0; i<m_cCollection.Count; i++)
			{
				if (((Address)m_cCollection[i]).EmailAddress == emailAddress)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether the given email address exists in the collection
		/// </summary>
		/// <param name="emailAddress"></param>
		/// <param name="ignoreCase">Specify true to do a case insensitive compare.</param>
		/// <returns></returns>
		public bool Contains(string emailAddress, bool ignoreCase)
		{
			bool found = false;

			if (emailAddress != null)
			{
				if (ignoreCase == false)
				{
					found = Contains(emailAddress);
				}
				else
				{
					emailAddress = emailAddress.Trim().ToLower();

					for (int i=0; i<this.m_cCollection.Count; i++)
					{
						Address add = (Address)this.m_cCollection[i];
						if (add != null && add.EmailAddress != null)
						{
							if (add.EmailAddress.Trim().ToLower() == emailAddress)
							{
								found = true;
								break;
							}
						}
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Gets/sets the email at the specified index.
		/// </summary>
		public Address this[int index]
		{
			get
			{
				return (Address)this.m_cCollection[index];
			}
			set
			{
				this.m_cCollection[index] =value;
			}
		}

		/// <summary>
		/// Get/sets the email at the specified index.
		/// </summary>
		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				// Values that are not an Address are ignored without an exception, leaving the
				// slot unchanged.
				if (value is Address)
				{
					this[index] = (Address)value;
				}
			}
		}
        
		/// <summary>
		/// Gets the specified email. The comparison is case insensitive.
		/// </summary>
		public Address this[string emailAddress]
		{
			get
			{
				Address val = null;
				// Throws on a null key, and also if any entry scanned before the match has a null
				// EmailAddress; returns null when nothing matches.
				string addressCompare = emailAddress.ToLower();
				for (int i=0; i<this.m_cCollection.Count; i++)
				{
					if (((Address)this.m_cCollection[i]).EmailAddress.ToLower() == addressCompare)
					{
						return (Address)this.m_cCollection[i];
					}
				}
				return val;
			}
		}

		/// <summary>
		/// Copies all the email addresses to the specified array at the specified index.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index)
		{
			// The whole range must fit before anything is copied, so a short array leaves it
			// untouched; for example, length 5 with index 3 holds only 2 addresses.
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
		/// <param name="addresses"></param>
		public void CopyTo(AddressCollection addresses)
		{
			// Appends the same Address instances rather than clones, and existing entries in the
			// target are kept.
			addresses.GetAddressList().AddRange(this.GetAddressList());
		}

		/// <summary>
		/// Gets a reference to the raw collection.
		/// </summary>
		internal ArrayList GetAddressList()
		{
			// Callers get the live list, so changes made through it bypass the typed checks of
			// this class.
			return this.m_cCollection;
		}

		/// <summary>
		/// Gets the number of email addresses currently in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return this.m_cCollection.Count;
			}
		}

		/// <summary>
		/// Gets the value indicating whether this collection is synchronized (thread safe)
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return this.m_cCollection.IsSynchronized;
			}
		}

		/// <summary>
		/// Gets the object that can be used to synchronize the collection.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return this.m_cCollection.SyncRoot;
			}
		}

		/// <summary>
		/// Adds an email address to the end of the collection.
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public int Add(Address address)
		{
			return this.m_cCollection.Add(address);
		}

		/// <summary>
		/// Adds an email address to the end of the collection.
		/// </summary>
		/// <param name="Object"></param>
		/// <returns></returns>
		int IList.Add(object Object)
		{
			if (Object is Address)
			{
				return this.Add((Address)Object);
			}
			// Returns -1 instead of throwing for values that are not an Address, and nothing is
			// added.
			return -1;
		}

		/// <summary>
		/// Adds an email address to the end of the collection.
		/// </summary>
		/// <param name="emailAddress"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public int Add(string emailAddress , string name)
		{
			// A null or empty address adds nothing and returns -1.
			if (emailAddress == null || emailAddress.Length == 0)
			{
				return -1;
			}

			if (name == null)
			{
				name = String.Empty;
			}

			// Builds one display string from the name and the address and lets the Address
			// constructor parse it, so its parse errors reach the caller.
			Address add = new Address(name + aspNetMimeInternal.StringDecoder.Decode("ᒉᒥ") + emailAddress + aspNetMimeInternal.StringDecoder.Decode("ᒧ"));
			return this.m_cCollection.Add(add);
		}

		/// <summary>
		/// Adds an email address to the end of the collection.
		/// </summary>
		/// <param name="emailAddress"></param>
		/// <returns></returns>
		public int Add(string emailAddress)
		{
			return Add(emailAddress,String.Empty);
		}

		/// <summary>
		/// Removes all email addresses from the collection.
		/// </summary>
		public void Clear()
		{
			this.m_cCollection.Clear();
		}

		/// <summary>
		/// Searches for the specified email address and returns the zero-based index of the first occurrence.
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public int IndexOf(Address address)
		{
			return this.m_cCollection.IndexOf(address);
		}

		/// <summary>
		/// Searches for the specified email address and returns the zero-based index of the first occurrence.
		/// </summary>
		/// <param name="Object"></param>
		/// <returns></returns>
		int IList.IndexOf(object Object)
		{
			return this.m_cCollection.IndexOf(Object);
		}

		/// <summary>
		/// Searches for the specified email address and returns the zero-based index of the first occurrence.
		/// </summary>
		/// <param name="emailAddress"></param>
		/// <returns>Returns -1 if email cannot be found.</returns>
		public int IndexOf(string emailAddress)
		{
			for (int i=0; i<this.m_cCollection.Count; i++)
			{
				if (((Address)this.m_cCollection[i]).EmailAddress == emailAddress)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Inserts an email address into the collection at the specified index.
		/// </summary>
		/// <param name="index">Location to add the header into.</param>
		/// <param name="address"></param>
		public void Insert(int index, Address address)
		{
			this.m_cCollection.Insert(index, address);
		}
		/// <summary>
		/// Inserts an email address into the collection at the specified index.
		/// </summary>
		/// <param name="Index"></param>
		/// <param name="Object"></param>
		void IList.Insert(int Index, object Object)
		{
			if (Object is Address)
			{
				// Unlike the IList indexer setter, a value of the wrong type throws here instead
				// of being ignored.
				this.m_cCollection.Insert(Index, Object);
			}
			else
			{
				throw new ArgumentException(aspNetMimeInternal.StringDecoder.Decode("ᒽᓑᓒᓜᒉᓌᓘᓕᓕᓎᓌᓝᓒᓘᓗᒉᓌᓊᓗᒉᓘᓗᓕᓢᒉᓌᓘᓗᓝᓊᓒᓗᒉᓊᓜᓙᒷᓎᓝᒶᓒᓖᓎᒗᒪᓍᓍᓛᓎᓜᓜᒉᓘᓋᓓᓎᓌᓝᓜᒗ"),aspNetMimeInternal.StringDecoder.Decode("ᒸᓋᓓᓎᓌᓝ"));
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
		/// Removes the first occurrence of a specific email address from the collection.
		/// </summary>
		/// <param name="address"></param>
		public void Remove(Address address)
		{
			this.m_cCollection.Remove(address);
		}
		/// <summary>
		/// Removes the first occurrence of a specific email address from the collection.
		/// </summary>
		/// <param name="Object"></param>
		void IList.Remove(object Object)
		{
			if (Object is Address)
			{
				// Values that are not an Address are ignored without an exception.
				this.m_cCollection.Remove(Object);
			}
		}

		/// <summary>
		/// Removes all occurrences of the specified email address.
		/// </summary>
		/// <param name="emailAddress"></param>
		public void Remove(string emailAddress)
		{
			// Walks backwards so that RemoveAt does not shift entries that have not been checked
			// yet; matching is case sensitive.
			for (int i=this.m_cCollection.Count-1; i>=0; i--)
			{
				if (((Address)this.m_cCollection[i]).EmailAddress == emailAddress)
				{
					this.m_cCollection.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Removes the email address at the specified index
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			this.m_cCollection.RemoveAt(index);
		}

		/// <summary>
		/// Returns an enumerator for the email address in the collection.
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator()
		{
			return this.m_cCollection.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator for the email address in the collection, starting from index and iterating through count elements.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public IEnumerator GetEnumerator(int index, int count)
		{
			return this.m_cCollection.GetEnumerator(index, count);
		}

		///<internalonly/>
		/// <summary>
		/// Gets delimited email addresses from the collection
		/// </summary>
		/// <returns>If not addresses exist in the collection an empty 
		/// string is returned. String.Empty.</returns>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();

			if (this.m_cCollection.Count > 0)
			{
				// Throws if any entry is not an Address, which can happen when items are added
				// through GetAddressList.
				Address[] addresses = (Address[])this.m_cCollection.ToArray(typeof(Address));

				for (int i=0; i<addresses.Length; i++)
				{
					buffer.Append(addresses[i].ToString());
					buffer.Append(aspNetMimeInternal.StringDecoder.Decode("ᒕᑶᑳ"));
				}

				// Removes the last three character separator so there is no trailing separator;
				// this assumes the separator written above is exactly three characters.
				buffer.Remove(buffer.Length - 3,3);
			}

			if (buffer != null)
			{
				return buffer.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Gets email addresses from the collection as a string. 
		/// </summary>
		/// <param name="formatForHeaderUse">True to continue each address on the next line. 
		/// This allows the string to be used for SMTP header purposes.</param>
		public string ToString(bool formatForHeaderUse)
		{
			string outStr = ToString();
			if (formatForHeaderUse)
			{
				// Replaces every line break from the plain form, turning it into a header
				// continuation so each address goes on its own folded line.
				outStr = outStr.Replace(aspNetMimeInternal.StringDecoder.Decode("ᑶᑳ"), aspNetMimeInternal.StringDecoder.Decode("ᑶᑳᑲ"));
			}
			return outStr;
		}

		/// <summary>
		/// Returns a clone of this collection.
		/// </summary>
		/// <returns></returns>
		public AddressCollection Clone()
		{
			AddressCollection rtn = new AddressCollection();
			foreach (Address add in this)
			{
				// Each Address is cloned, so editing the copy does not change the addresses in
				// this collection.
				rtn.Add(add.Clone());
			}
			return rtn;
		}

		/// <summary>
		/// Parses emailAddresses into an AddressCollection
		/// </summary>
		/// <param name="emailAddresses">The addresses can be semi colon or coma delimited.</param>
		public static AddressCollection Parse(string emailAddresses)
		{
			AddressCollection addresses = new AddressCollection();

			if (emailAddresses == null || emailAddresses.Length == 0)
			{
				return addresses;
			}

			// Uses the same splitter as the string constructor, and entries that fail to parse are
			// dropped in the same way.
			string[] splitAddress = aspNetMimeInternal.MimeHelper.SplitAddresses(emailAddresses);

			foreach (string address in splitAddress)
			{
				Address add = null;
				try
				{
					add = new Address(address);
					addresses.Add(add);
				}
				catch
				{
					//failed to create right address - don't add it
				}
			}

			return addresses;
		}
	}
}
