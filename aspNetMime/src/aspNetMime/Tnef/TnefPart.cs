/*
 * Holds one attribute read from a TNEF stream and turns its raw bytes into a typed value. The
 * caller supplies the level, attribute id, raw bytes, checksum and property count. Parse works in
 * two passes: first by the type taken from the attribute's upper 16 bits, then by the attribute
 * itself. It fills Value, MapiProperties or RecipientRows, and runs from the constructor when
 * asked or later by hand. RetrieveTnefMessages and the Summary methods only read what Parse left,
 * so they show raw or stale results if Parse was not run after Data changed. Save writes the raw
 * bytes to a file.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace aspNetMime.Tnef {
	public class TnefPart {
		/// <summary>
		/// Private members
		/// </summary>
		private TnefPartLevel _level;
		private TnefAttribute _attribute;
		private short _ExpectedChecksum;
		private int _ExpectedPropertyCount;
		private byte[] _Data;
		private ArrayList _MapiProperties = new ArrayList();
		private ArrayList _RecipientRows = new ArrayList();
		/// <summary>
		/// Result of Parse: null until Parse runs on non-null Data, then the raw Data array unless
		/// a case below replaces it.
		/// </summary>
		private object _Value;

		/// <summary>
		/// Public properties
		/// </summary>
		public TnefPartLevel Level {
			get { return this._level; }
			set { this._level = value; }
		}

		public TnefAttribute Attribute {
			get { return this._attribute; }
			set { this._attribute = value; }
		}

		public TnefType Type {
			// The type is the upper 16 bits of the attribute id: for an attribute of 0x00061234
			// the shift gives 0x0006 and the low half is dropped.
			get { return (TnefType)((uint)this._attribute >> 16); }
		}

		public short ExpectedChecksum {
			get { return this._ExpectedChecksum; }
			set { this._ExpectedChecksum = value; }
		}

		public int ExpectedPropertyCount {
			get { return this._ExpectedPropertyCount; }
			set { this._ExpectedPropertyCount = value; }
		}

		public byte[] Data {
			get { return this._Data; }
			set { this._Data = value; }
		}

		public ArrayList MapiProperties {
			get { return this._MapiProperties; }
		}

		public ArrayList RecipientRows {
			get { return this._RecipientRows; }
		}

		public object Value {
			get { return this._Value; }
		}

		/// <summary>
		/// Public methods
		/// </summary>
		
        public TnefPart() { }

		/// <summary>
		/// With parse false, Value stays null and both property lists stay empty until Parse is
		/// called.
		/// </summary>
		public TnefPart(TnefPartLevel level, TnefAttribute attribute, byte[] data, bool parse) {
			this.Level = level;
			this.Attribute = attribute;
			this._Data = data;
			if(parse)
				this.Parse();
		}


		public short Checksum() {
			return TnefUtility.PartFinder.ChecksumWithoutOverflow(this.Data);
		}

		public void Parse() {
			// Null Data leaves Value and the lists untouched, so earlier results survive.
			if(this.Data==null)
				return;
			// save raw value as a starting point
			this._Value = this.Data;
			string stringValue;

			// do basic parsing based on type
			switch(this.Type) {
				// The type switch runs first and the attribute switch after it may overwrite
				// Value, so an attribute case wins over its type case.
				case TnefType.atpByte:
					break;

				case TnefType.atpString:
				case TnefType.atpText:
					// simple string
					stringValue = Encoding.Default.GetString(this.Data);
					stringValue = TnefUtility.PartFinder.TrimString(stringValue);
					this._Value = stringValue;
					break;

				case TnefType.atpLong:
					// With fewer than 4 bytes, Value stays the raw byte array rather than becoming
					// an int.
					if(this.Data.Length >= 4)
						this._Value = BitConverter.ToInt32(this.Data, 0);
					break;

				// Only the first byte is read, so data {0x34, 0x12} gives 0x34 (52), never 0x1234.
				case TnefType.atpShort:
				case TnefType.atpWord:
					// don't simply use BitConverter.ToUInt16 because it expects 16-bit value
					// instead sometimes the value is 8-bit in the property list
					if(this.Data.Length > 0)
						this._Value = (short)this.Data[0];
					break;

				case TnefType.atpDword:
					if(this.Data.Length >= 4)
						this._Value = BitConverter.ToUInt32(this.Data, 0);
					break;
				
				case TnefType.atpDate:
					this._Value = TnefUtility.ToDateTime(this.Data);
					break;

				default:
					break;
			}

			// do specific parsing based on name
			switch(this.Attribute) {
					// address data
				case TnefAttribute.attOwner:
				// These attributes replace any value from the type switch with a TnefAddress built
				// from the same bytes.
				case TnefAttribute.attSentFor:
					this._Value = new TnefAddress(this.Data);
					break;

				case TnefAttribute.attRenddata:
					this._Value = TnefUtility.ToRendData(this.Data);
					break;

				// The list returned by ParseProperties, given this part, replaces the previous
				// list outright.
				case TnefAttribute.attMapiProperties:
					this._MapiProperties = MapiProperty.ParseProperties(this.Data, this);
					break;

				case TnefAttribute.attOptionData:
					if(this.Data.Length >= 4)
						this._Value = BitConverter.ToInt32(this.Data, 0);
					break;

				case TnefAttribute.attAttachment:
					this._MapiProperties = MapiProperty.ParseProperties(this.Data, this);
					break;
				
				case TnefAttribute.attRecipientTable:
					// Fewer than 4 bytes cannot hold the row count, so the table is skipped and
					// any earlier rows stay.
					if(this.Data.Length < 4)
						break;
					using(BinaryReader reader = new BinaryReader(new MemoryStream(this.Data))) {
						int rowCount = reader.ReadInt32();
						// A zero or negative count leaves both lists as they were.
						if(rowCount>0) {
							ArrayList properties;
							// A new Parse replaces the rows and properties of an earlier one.
							this._MapiProperties = new ArrayList();
							this._RecipientRows = new ArrayList();
							// The loop ends at rowCount or once the reader reaches the end of
							// Data, whichever comes first. Rows that parse to null or nothing are
							// dropped: a count of 3 whose second row is empty leaves 2 entries in
							// RecipientRows. MapiProperties receives every kept row's properties
							// in one flat list.
							for(int row=0; row<rowCount && reader.BaseStream.Position<reader.BaseStream.Length; row++) {
								properties = MapiProperty.ParseProperties(reader, this);
								if(properties!=null && properties.Count>0) {
									this._MapiProperties.AddRange(properties);
									this._RecipientRows.Add(properties);
								}
							}
						}
						reader.Close();
					}
					break;
				
				case TnefAttribute.attAttachTransportFilename:
					// simple string
					stringValue = Encoding.Default.GetString(this.Data);
					this._Value = TnefUtility.PartFinder.TrimString(stringValue);
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Scans the flat MapiProperties list and collects each property whose Value is a
		/// TnefMessage. Entries that are not MapiProperty are skipped, and an empty list comes back
		/// when nothing matches. For a recipient table this covers the properties of all rows.
		/// </summary>
		public ArrayList RetrieveTnefMessages() {
			// look for any properties containing TnefMessages (should only ever be 0-1)
			ArrayList messages = new ArrayList();
			if(this._MapiProperties!=null && this._MapiProperties.Count>0) {
				for(int i = 0; i < this._MapiProperties.Count; i++) {
					MapiProperty property = this._MapiProperties[i] as MapiProperty;
					if(property != null) {
						TnefMessage message = property.Value as TnefMessage;
						if(message != null)
							messages.Add(message);
					}
				}
			}
			return messages;
		}

		public string Summary() {
			return this.Summary(string.Empty);
		}

		/// <summary>
		/// Builds a multi-line text dump: header lines, a hex dump of Data, then a value section
		/// between two dash rules. Lines start with linePrefix, with null treated as empty.
		/// </summary>
		public string Summary(string linePrefix) {
			string pre = string.Empty;
			if(linePrefix!=null)
				pre = linePrefix;

			// print "attribute" with name and value
			StringBuilder builder = new StringBuilder();
			// Enum.GetName returns null for ids not defined in the enum, and AppendFormat prints
			// that as empty text.
			builder.AppendFormat("{0}Attribute = {1:X} [{2:X}]\r\n", pre, Enum.GetName(typeof(TnefAttribute), this.Attribute), ((uint)this.Attribute).ToString(aspNetMimeInternal.StringDecoder.Decode("ᓁᒟ")));
			builder.AppendFormat("{0}Type = {1}\r\n", pre, Enum.GetName(typeof(TnefType), this.Type));
			builder.AppendFormat("{0}Level = {1:X} [{2:X}]\r\n", pre, Enum.GetName(typeof(TnefPartLevel), this.Level), ((int)this.Level).ToString(aspNetMimeInternal.StringDecoder.Decode("ᓁᒛ")));
			builder.AppendFormat("{0}Expected Checksum = {1:X}\r\n", pre, this.ExpectedChecksum);
			// The actual checksum is recomputed from Data on each call, so it can differ from the
			// expected value stored by the caller.
			builder.AppendFormat("{0}Actual Checksum = {1:X}\r\n", pre, this.Checksum());
			
			// print data
			if(this.Data==null)
				builder.Append(pre + "Data=null");
			else {
				// print length
				builder.AppendFormat("{0}Data.Length = {1:X4} [{1}]\r\n", pre, this.Data.Length);
				// print data
				builder.Append("\r\n");
				builder.Append(pre);
				builder.Append("   ");
				builder.Append(TnefUtility.PartFinder.ToHexString(this.Data, 0, this.Data.Length, pre + "   "));
				builder.Append("\r\n");
				// print other properties
				builder.AppendFormat("{0}".PadRight(64, '-') + "\r\n", pre);

				// add name/value for special numbers
				switch(this.Type) {
					// The value section is chosen by Type first; the attribute-specific output
					// below appears only for parts whose type is atpByte.
					case TnefType.atpString:
					case TnefType.atpText:
						if(this.Value!=null) {
							builder.Append(pre);
							builder.Append(this.Value);
						}
						break;

					case TnefType.atpByte:
						switch(this.Attribute) {
							case TnefAttribute.attOwner:
							case TnefAttribute.attSentFor:
								TnefAddress address = this.Value as TnefAddress;
								if(address != null)
									builder.Append(address.Summary(linePrefix));
								break;
							case TnefAttribute.attRenddata:
								string bodyString = this.Value.ToString().Replace("\r", "\r\n");
								builder.Append(pre);
								builder.Append("   " + bodyString.Trim());
								builder.Append("\r\n");
								break;

							case TnefAttribute.attRecipientTable:
								// RecipientRows holds one ArrayList of properties per row that
								// Parse kept.
								if(this._RecipientRows==null)
									break;
								// list recipients
								builder.AppendFormat("{0}   Count: {1} recipient rows found!\r\n", pre, this._RecipientRows.Count);
								for(int i = 0; i < this._RecipientRows.Count; i++) {
									builder.AppendFormat("{0}   Begining row {1}...\r\n", pre, i);
									ArrayList row = this._RecipientRows[i] as ArrayList;
									if(row != null) {
										builder.AppendFormat("{0}   Summary of row {1}...\r\n", pre, row.Count);
										this.Summary(builder, row, pre);
									}
								}
								break;
								
							case TnefAttribute.attMapiProperties:
							case TnefAttribute.attAttachment:
								// list properties
								builder.AppendFormat("{0}   Count: {1} MAPI properties found!\r\n", pre, this.ExpectedPropertyCount);
								if(this.MapiProperties==null)
									break;

								// print properties
								this.Summary(builder, this.MapiProperties, pre);
								break;

							case TnefAttribute.attOptionData:
								builder.Append(pre);
								builder.AppendFormat(aspNetMimeInternal.StringDecoder.Decode("ᑲᒬᓘᓍᓎᓙᓊᓐᓎᒣᒉᓤᒙᓦᑶᑳ"), this.Value);
								break;
	
							default:
								break;
						}
						break;

					case TnefType.atpDate:
						DateTime date = (DateTime)this.Value;
						builder.Append(pre);
						builder.Append("   " + date.ToLongDateString() + " " + date.ToLongTimeString() + "\r\n");
						break;

					default:
						break;
				}
				builder.AppendFormat("{0}".PadRight(64, '-') + "\r\n", pre);
			}
			builder.Append("\r\n");
			return builder.ToString();
		}

        /// <summary>
        /// Appends each MapiProperty in list under its index, indented three spaces beyond pre.
        /// Entries of other types are skipped but still use up an index, so the numbering can have
        /// gaps.
        /// </summary>
        private void Summary(StringBuilder builder, ArrayList list, string pre) {
            if (list == null)
                return;
            // print all properties
            for (int i = 0; i < list.Count; i++) {
                MapiProperty property = list[i] as MapiProperty;
                if (property != null) {
                    builder.AppendFormat("{0}      MAPI Property {1}...\r\n", pre, i);
                    builder.Append(property.Summary(pre + "   "));
                    builder.Append("\r\n");
                }
            }
        }

		/// <summary>
		/// File.Create replaces any existing file, so null or empty Data leaves a zero-length file.
		/// The finally block closes the stream even when Write throws.
		/// </summary>
		public void Save(string path) {
			FileStream fs = File.Create(path);
			try {
				if(this.Data!=null && this.Data.Length>0) {
					fs.Write(this.Data, 0, this.Data.Length);
					fs.Flush();
				}
			} finally {
				fs.Close();
			}
		}
	}
}
