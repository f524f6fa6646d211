/*
 * Decodes an address blob in the platform default encoding: a 16-bit length and a display name,
 * then a 16-bit length and a value, with nulls removed through RemoveNulls. A value shaped
 * "TYPE:rest" is split at its first colon into Type and Value. Summary prints the three fields,
 * one per line.
 */
using System;
using System.IO;
using System.Text;

namespace aspNetMime.Tnef	
{
	/// <summary>
	/// Used to hold an address.
	/// </summary>
	public class TnefAddress
	{
		private byte[]	_data;
		private string	_displayName;
		private string	_type;
		private string	_value;

		/// <summary>Binary TnefAddress</summary>
		public byte[] Data
		{
			get {return _data;}
		}

		/// <summary>Final display name of the address</summary>
		public string DisplayName
		{
			get {return _displayName;}
		}

		public string Type
		{
			get {return _type;}
		}

		/// <summary>
		/// e-mail address of this address(if it exists).
		/// </summary>
		public string Value
		{
			get {return _value;}
		}

		#region Constructors

		/// <summary>
		/// Leaves every field null.
		/// </summary>
		public TnefAddress(){}

		public TnefAddress(byte[] data)
		{
			Parse(data);
		}

		#endregion // Constructors

		#region Instance Methods

		private void Parse(byte[] data)
		{
			if(data == null || data.Length == 0)
				return;

			_data = data;

			BinaryReader reader = new BinaryReader(new MemoryStream(data));

			//Read size of DisplayName:
			ushort byteCount = reader.ReadUInt16();
			// The value is read only after a non-empty display name, so a zero-length name leaves
			// Value and Type null.
			if(byteCount > 0)
			{
				//Read DisplayName
				byte[] bytes = reader.ReadBytes(byteCount);
				this._displayName = System.Text.Encoding.Default.GetString(bytes);
				_displayName = TnefUtility.PartFinder.RemoveNulls(_displayName);

				//Read size of Value
				byteCount = reader.ReadUInt16();
				if(byteCount > 0)
				{
					//Read Value
					bytes = reader.ReadBytes(byteCount);			
					_value = System.Text.Encoding.Default.GetString(bytes);
					_value = TnefUtility.PartFinder.RemoveNulls(_value);

					//Parse type
					int index = _value.IndexOf(":");
					// "TYPE:rest" becomes Type "TYPE" and Value "rest". If the colon is the last
					// character, Value keeps the whole string, colon included.
					if(index > -1)
					{
						_type = _value.Substring(0, index);
						if(index < _value.Length - 1)
							_value = _value.Substring(index + 1);
					}
				}
			}

			reader.Close();
		}

		public string Summary()
		{
			return Summary(String.Empty);
		}

		public string Summary(string linePrefix)
		{
			if (linePrefix == null)
				linePrefix = String.Empty;

			// Fields that are null print as empty text after the label.
			string format = "{0}{1}: {2}\r\n";
			StringBuilder result = new StringBuilder();
			result.AppendFormat(format, linePrefix, "Type", Type);
			result.AppendFormat(format, linePrefix, "DisplayName", DisplayName);
			result.AppendFormat(format, linePrefix, "Value", Value);
			return result.ToString();
		}

		#endregion //Instance Methods
	}
}
