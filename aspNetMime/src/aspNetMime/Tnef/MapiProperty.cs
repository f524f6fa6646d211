/*
 * Reads one MAPI property from a BinaryReader. The property starts with a 32-bit attribute tag. A
 * named property then adds a GUID and a numeric id or a Unicode name. After that comes either one
 * value or a counted list of values, each extracted through TnefUtility.PartFinder.
 * ParseProperties reads a 32-bit property count, records it on the TnefPart when one is given, and
 * calls Parse until that count is reached or the stream runs out. Summary renders the result as
 * indented text, recursing into nested TnefMessage values, and Save writes the raw bytes to a
 * file.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

namespace aspNetMime.Tnef
{
	public class MapiProperty
	{
		// fields
		private MapiAttribute	_attribute;
		private byte[]			_bytes;
		/// <summary>
		/// Holds the count as read from the stream, before Parse clamps it, so MultiValues may hold
		/// fewer entries than this.
		/// </summary>
		private int				_expectedMultiValueCount;
		private Guid            _guid;
		
		/// <summary>
		/// These flags let the Type and Id getters derive their values from the attribute once; the
		/// Attribute setter sets both flags.
		/// </summary>
		private bool            _idInitialized = false;
		private int             _id;

		/// <summary>
		/// Starts empty so a default instance has a non-null list; Parse replaces it with whatever
		/// ExtractValue returns.
		/// </summary>
		private ArrayList		_multiValues = new ArrayList();

		/// <summary>
		/// -1 means no numeric name; Parse sets it only for a named property whose name kind is 0.
		/// </summary>
		private int				_namedId		= -1;
		private string			_namedName;

		private bool            _typeInitialized = false;
		private MapiType		_type;
		private object			_value;

		public MapiAttribute Attribute
		{
			get {return _attribute;}
			set 
			{ 
				_attribute = value; 
				// Type and Id are recomputed eagerly here so the lazy getters never return values
				// derived from an earlier attribute.
				_type = TnefUtility.PartFinder.ExtractMapiType( _attribute );
				_id = (int)TnefUtility.PartFinder.ExtractMapiId( _attribute );
				_typeInitialized = true;
				_idInitialized = true;
			}
		}

		public byte[] Data 
		{
			get {return _bytes;}
			set {_bytes = value;}
		}

		public int ExpectedMultiValueCount
		{
			get {return _expectedMultiValueCount;}
			set {_expectedMultiValueCount = value;}
		}

		public Guid Guid
		{
			get {return _guid;}
		}

		public int Id
		{
			get 
			{
				if(!_idInitialized)
				{
					_id = (int)TnefUtility.PartFinder.ExtractMapiId( _attribute );
					_idInitialized = true;
				}
				return _id;
			}
		}
		
		public ArrayList MultiValues
		{
			get {return _multiValues;}
		}
		
		public string NamedName
		{
			get {return _namedName;}
		}

		public int NamedId
		{
			get {return _namedId;}
		}

		public MapiType Type 
		{
			get
			{
				if(!_typeInitialized)
				{
					_type = TnefUtility.PartFinder.ExtractMapiType( _attribute );
					_typeInitialized = true;
				}
				return _type;
			}
		}

		public object Value 
		{
			get {return _value;}
		}

		#region Constructors

		public MapiProperty(){}

		#endregion // Constructors

		#region Instance Methods
		
		public bool IsMulitValued()
		{
			return TnefUtility.PartFinder.IsMultiValued( this.Type );
		}

		public string Summary()
		{
			return Summary(String.Empty);
		}

		public string Summary(string linePrefix)
		{
			if (linePrefix == null)
				linePrefix = String.Empty;

			StringBuilder result = new StringBuilder();
			// Casting to uint makes the enums print as unsigned hexadecimal rather than as signed
			// numbers.
			result.AppendFormat("{0}Attribute: {1};  HexValue: {2}\r\n", linePrefix, Attribute.ToString(), ((uint)this.Attribute).ToString("X"));
			result.AppendFormat("{0}Type: {1};  HexValue: {2}\r\n", linePrefix, Type.ToString(), ((uint)this.Type).ToString("X"));
			result.AppendFormat("{0}Id: {1};  HexValue: {2}\r\n", linePrefix, Id, ((uint)this.Id).ToString("X"));
			result.AppendFormat("{0}Name: {1};\r\n", linePrefix, NamedName );
			result.AppendFormat("{0}NamedId: {1};  HexValue: {2}\r\n", linePrefix, NamedId, NamedId.ToString("X") );
			result.AppendFormat("{0}IsMultiValued: {1};\r\n", linePrefix, IsMulitValued() );
			result.AppendFormat("{0}ExpectedMultiValueCount: {1};\r\n", linePrefix, ExpectedMultiValueCount );
			int dataLength = 0;
			// A null or empty Data leaves dataLength at 0, which suppresses the hex dump below.
			if(this.Data != null && this.Data.Length > 0)
				dataLength = this.Data.Length;
			result.AppendFormat("{0}Bytes: {1};\r\n", linePrefix, dataLength );
			if(dataLength > 0)
			{
				result.AppendFormat("{0}Data:\r\n", linePrefix );
				result.AppendFormat(TnefUtility.PartFinder.ToHexLines(this.Data, 0, this.Data.Length, linePrefix + "\t"));
				result.Append("\r\n");
			}
			// A single-valued property prints only Value; a multi-valued one lists each entry with
			// its type, value and bytes.
			if(!IsMulitValued())
			{
				result.AppendFormat("{0}Value: {1}", linePrefix, this.Value);
			}
			else if(this.MultiValues == null)
			{
				result.AppendFormat("{0}MultiValue Count: {1};\r\n", linePrefix, 0 );
			}
			else
			{
				result.AppendFormat("{0}MultiValue Count: {1};\r\n", linePrefix, this.MultiValues.Count );
				for(int i = 0; i < this.MultiValues.Count; i++)
				{
					result.AppendFormat("{0}MultiValue {1}\r\n", linePrefix, i );
					MapiMultiValue multi = this.MultiValues[i] as MapiMultiValue;
					if(multi != null)
					{
						if(multi.Value != null)
						{
							string multiType = multi.Value.GetType().ToString();
							result.AppendFormat("{0}Multi Type: {1}\r\n", linePrefix, multiType );	

							result.AppendFormat("{0}Multi Value: {1}\r\n", linePrefix, multi.Value.ToString() );
							
							// A nested TnefMessage is found by comparing type names and is dumped
							// with one more tab of indentation.
							if(multiType == typeof(TnefMessage).ToString() )
							{
								TnefMessage subMessage = multi.Value as TnefMessage;
								if(subMessage != null)
								{
									result.AppendFormat("{0}Submessage dump follows:\r\n", linePrefix );
									result.Append(subMessage.Summary(linePrefix + "\t"));
								}
							}
						}
						if(multi.Data == null)
							result.AppendFormat("{0}Multi bytes field is null.\r\n", linePrefix );
						else
						{
							result.AppendFormat("{0}Bytes:\r\n", linePrefix );
							result.Append(TnefUtility.PartFinder.ToHexLines(multi.Data, 0, multi.Data.Length, linePrefix + "\t"));
						}
					}
					else
						result.AppendFormat("{0}Multi instance is null.  Bytes field not accessible.\r\n", linePrefix );
				}
			}
			result.Append("\r\n");
			return result.ToString();
		}
		
		public void Save(string path)
		{
			//Open file for writing
			FileStream fileStream = File.Create(path);
			
			//Select data based on type of content this property holds
			byte[] data = this.Data;
			// When Data is empty, the first multi-value entry with non-empty bytes is written
			// instead; with entries whose Data are null and 10 bytes, the 10 bytes are written.
			if (data == null || data.Length == 0)
			{
				if(this.MultiValues != null && this.MultiValues.Count > 0)
				{
					for(int i = 0; i < this.MultiValues.Count; i++)
					{
						MapiMultiValue val = (MapiMultiValue)this.MultiValues[i];
						if(val.Data != null && val.Data.Length > 0)
						{
							data = val.Data;
							break;
						}
					}
				}
			}

			//Write binary data to disk
			if (data != null && data.Length > 0)
			{
				// If no bytes are found, the file is still created, left empty, and any existing
				// file at the path is overwritten.
				fileStream.Write(data, 0, data.Length);
				fileStream.Flush();
			}

			fileStream.Close();
		}
		#endregion // Instance Methods

		#region Static Methods

		public static MapiProperty Parse(BinaryReader reader)
		{
			MapiProperty mapiProperty = new MapiProperty();
			// A null or exhausted reader yields a default property with no attribute read.
			if(reader == null || RemainingBytes(reader) == 0)
				return mapiProperty;

			uint id = reader.ReadUInt32();

			mapiProperty.Attribute = (MapiAttribute)id;

			// A named property carries a GUID, then a name-kind integer, then either the numeric
			// id or the byte size of a UTF-16 name.
			if(TnefUtility.PartFinder.IsNamedProperty(mapiProperty.Attribute))
			{
				mapiProperty._guid = TnefUtility.PartFinder.ExtractGuid(reader);

				int nameType = reader.ReadInt32();
				int nameSize = reader.ReadInt32();

				if(nameType == 0)
				{
					// For kind 0, the second integer is the id itself, not a size.
					mapiProperty._namedId = nameSize;
				}
				else if(nameType == 1)
				{
					// Trailing NUL characters of the decoded UTF-16 name are trimmed.
					mapiProperty._namedName = System.Text.Encoding.Unicode.GetString(
						TnefUtility.PartFinder.ExtractBytes(reader, nameSize, 4) ).TrimEnd('\0');
				}
			}

			if(mapiProperty.IsMulitValued())
			{
				// The declared count is capped by the bytes left, so a count of 1000 with 40 bytes
				// remaining requests 40 values. On a non-seekable stream, remaining is
				// long.MaxValue, so no cap applies.
				mapiProperty.ExpectedMultiValueCount = (int)reader.ReadUInt32();
				uint valueCount = (uint)mapiProperty.ExpectedMultiValueCount;
				long remaining = RemainingBytes(reader);
				if(valueCount > remaining)
					valueCount = (uint)remaining;
				mapiProperty._multiValues = TnefUtility.PartFinder.ExtractValue(reader, mapiProperty.Type, valueCount);
				// Value mirrors the first entry, so callers reading Value still get a result for a
				// multi-valued property.
				if(mapiProperty._multiValues != null && mapiProperty._multiValues.Count > 0)
				{
					MapiMultiValue mmv = mapiProperty._multiValues[0] as MapiMultiValue;
					if(mmv != null)
						mapiProperty._value = mmv.Value;
				}
			}
			else
			{
				mapiProperty._value = TnefUtility.PartFinder.ExtractValue(reader, mapiProperty.Type);
			}

			return mapiProperty;
		}

		/// <summary>
		/// Wraps the array in a MemoryStream; closing the reader after parsing also closes that
		/// stream.
		/// </summary>
		public static ArrayList ParseProperties(byte[] data, TnefPart tnefPart)
		{
			ArrayList properties = new ArrayList();

			// If there is no file binary data, we're done
			if (data == null || data.Length == 0)
				return properties;

			// Create memory stream around raw data
			MemoryStream stream	= new MemoryStream(data);

			// Create a binary reader
			BinaryReader reader	= new BinaryReader(stream);

			properties = MapiProperty.ParseProperties(reader, tnefPart);

			reader.Close();

			return properties;
		}

		public static ArrayList ParseProperties(BinaryReader reader, TnefPart tnefPart)
		{
			ArrayList properties = new ArrayList();

			// If there is no file binary data, we're done
			if(reader == null || RemainingBytes(reader) == 0)
				return properties;

			// Read property count
			int count = reader.ReadInt32();
			// Records the declared count, which can exceed the number of properties actually
			// parsed.
			if(tnefPart != null)
				tnefPart.ExpectedPropertyCount = count;

			// Read mapi properties:
			for(int i = 0; i < count && RemainingBytes(reader) > 0; i++)
			{
				// The loop also stops when the stream is exhausted, so the list can be shorter
				// than the count.
				properties.Add( Parse( reader ) );
			}
			return properties;
		}

		/// <summary>
		/// Returns long.MaxValue for a non-seekable stream, meaning the remainder is unknown;
		/// otherwise the result is never negative.
		/// </summary>
		private static long RemainingBytes(BinaryReader reader)
		{
			Stream stream = reader.BaseStream;
			if(!stream.CanSeek)
				return long.MaxValue;
			return Math.Max(0L, stream.Length - stream.Position);
		}

		#endregion //Static Methods
	}
}
