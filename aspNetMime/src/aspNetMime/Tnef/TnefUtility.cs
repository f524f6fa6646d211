using System;
using System.Collections;
using System.IO;
using System.Text;
using aspNetMimeInternal;

namespace aspNetMime.Tnef
{
	/// <summary>
	/// Conversions of TNEF attribute data (MS-OXTNEF), and PartFinder, which reads MAPI
	/// property values and finds parts, properties and attachments in a <see cref="TnefMessage"/>.
	/// </summary>
	internal class TnefUtility
	{
		/// <summary>
		/// An atpDate record: seven WORDs for year, month, day, hour, minute, second and day of
		/// the week. A short or invalid record gives DateTime.MinValue.
		/// </summary>
		internal static DateTime ToDateTime(byte[] data)
		{
			try
			{
				return new DateTime(BitConverter.ToUInt16(data, 0), BitConverter.ToUInt16(data, 2), BitConverter.ToUInt16(data, 4),
					BitConverter.ToUInt16(data, 6), BitConverter.ToUInt16(data, 8), BitConverter.ToUInt16(data, 10));
			}
			catch (ArgumentException)
			{
				return DateTime.MinValue;
			}
		}

		internal static TnefRendData ToRendData(byte[] data)
		{
			return new TnefRendData(data);
		}

		internal static class PartFinder
		{
			private const uint MV_FLAG = 0x1000;
			internal const uint TNEF_SIGNATURE = 0x223E9F78;

			internal static MapiType ExtractMapiType(MapiAttribute attribute)
			{
				return (MapiType)((uint)attribute & 0xFFFF);
			}

			internal static ushort ExtractMapiId(MapiAttribute attribute)
			{
				return (ushort)((uint)attribute >> 16);
			}

			/// <summary>
			/// Multi-valued types, and the variable-size types that TNEF stores as a counted
			/// list of values.
			/// </summary>
			internal static bool IsMultiValued(MapiType type)
			{
				return ((uint)type & MV_FLAG) != 0 || type == MapiType.PT_BINARY || type == MapiType.PT_STRING8
					|| type == MapiType.PT_UNICODE || type == MapiType.PT_OBJECT;
			}

			internal static bool IsNamedProperty(MapiAttribute attribute)
			{
				return ExtractMapiId(attribute) >= 0x8000;
			}

			internal static Guid ExtractGuid(BinaryReader reader)
			{
				return new Guid(reader.ReadBytes(16));
			}

			/// <summary>
			/// Reads count bytes, then skips the padding up to a multiple of alignment.
			/// </summary>
			internal static byte[] ExtractBytes(BinaryReader reader, int count, int alignment)
			{
				byte[] data = reader.ReadBytes(count);
				reader.ReadBytes((alignment - count % alignment) % alignment);
				return data;
			}

			/// <summary>
			/// Reads count values of the type's single-value type into MapiMultiValue objects.
			/// Variable-size values are a length, the bytes and padding to 4; their Data holds
			/// the bytes.
			/// </summary>
			internal static ArrayList ExtractValue(BinaryReader reader, MapiType type, uint count)
			{
				ArrayList values = new ArrayList();
				MapiType single = (MapiType)((uint)type & ~MV_FLAG);
				for (uint i = 0; i < count; i++)
				{
					byte[] data;
					object value;
					if (single == MapiType.PT_BINARY || single == MapiType.PT_STRING8 || single == MapiType.PT_UNICODE || single == MapiType.PT_OBJECT)
					{
						data = ExtractBytes(reader, reader.ReadInt32(), 4);
						value = VariableValue(single, data);
					}
					else
					{
						long start = reader.BaseStream.Position;
						value = ExtractValue(reader, single);
						long end = reader.BaseStream.Position;
						reader.BaseStream.Position = start;
						data = reader.ReadBytes((int)(end - start));
					}
					MapiMultiValue multiValue = new MapiMultiValue(single, value);
					multiValue.Data = data;
					values.Add(multiValue);
				}
				return values;
			}

			/// <summary>
			/// An 8-bit string's bytes without its terminating NULs, a Unicode string, the bytes
			/// of a binary value, or for an object a TnefMessage when it holds one after its
			/// 16-byte interface id.
			/// </summary>
			private static object VariableValue(MapiType type, byte[] data)
			{
				switch (type)
				{
					case MapiType.PT_STRING8:
						int length = data.Length;
						while (length > 0 && data[length - 1] == 0)
						{
							length--;
						}
						byte[] text = new byte[length];
						Buffer.BlockCopy(data, 0, text, 0, length);
						return text;
					case MapiType.PT_UNICODE:
						return TrimString(Encoding.Unicode.GetString(data));
					case MapiType.PT_OBJECT:
						if (data.Length > 20 && BitConverter.ToUInt32(data, 16) == TNEF_SIGNATURE)
						{
							byte[] embedded = new byte[data.Length - 16];
							Buffer.BlockCopy(data, 16, embedded, 0, embedded.Length);
							return new TnefMessage(embedded);
						}
						break;
				}
				return data;
			}

			/// <summary>
			/// Reads one fixed-size value; 16-bit, 32-bit and boolean values take 4 bytes.
			/// </summary>
			internal static object ExtractValue(BinaryReader reader, MapiType type)
			{
				switch (type)
				{
					case MapiType.PT_I2:
						return (short)reader.ReadInt32();
					case MapiType.PT_LONG:
					case MapiType.PT_ERROR:
						return reader.ReadInt32();
					case MapiType.PT_BOOLEAN:
						return reader.ReadInt32() != 0;
					case MapiType.PT_R4:
						return reader.ReadSingle();
					case MapiType.PT_DOUBLE:
					case MapiType.PT_APPTIME:
						return reader.ReadDouble();
					case MapiType.PT_CURRENCY:
					case MapiType.PT_I8:
						return reader.ReadInt64();
					case MapiType.PT_SYSTIME:
						return DateTime.FromFileTimeUtc(reader.ReadInt64());
					case MapiType.PT_CLSID:
						return ExtractGuid(reader);
				}
				return reader.ReadBytes(4);
			}

			/// <summary>
			/// Hex dump with linePrefix before every line of 16 bytes.
			/// </summary>
			internal static string ToHexLines(byte[] data, int offset, int length, string linePrefix)
			{
				return linePrefix + ToHexString(data, offset, length, linePrefix) + "\r\n";
			}

			/// <summary>
			/// Hex bytes, 16 to a line; each line after the first starts with linePrefix.
			/// </summary>
			internal static string ToHexString(byte[] data, int offset, int length, string linePrefix)
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < length; i++)
				{
					if (i > 0)
					{
						sb.Append(i % 16 == 0 ? "\r\n" + linePrefix : " ");
					}
					sb.Append(data[offset + i].ToString("X2"));
				}
				return sb.ToString();
			}

			internal static string RemoveNulls(string text)
			{
				return text.TrimEnd('\0');
			}

			/// <summary>
			/// TNEF strings end at their first NUL.
			/// </summary>
			internal static string TrimString(string text)
			{
				int end = text.IndexOf('\0');
				return end < 0 ? text : text.Substring(0, end);
			}

			/// <summary>
			/// The 16-bit sum of the bytes, as TNEF checksums them.
			/// </summary>
			internal static short ChecksumWithoutOverflow(byte[] data)
			{
				int sum = 0;
				if (data != null)
				{
					foreach (byte b in data)
					{
						sum += b;
					}
				}
				return unchecked((short)sum);
			}

			internal static void GetTnefParts(TnefMessage message, TnefAttribute attribute, ArrayList result, bool recurse)
			{
				GetTnefParts(message, delegate(TnefPart part) { return part.Attribute == attribute; }, result, recurse);
			}

			internal static void GetTnefParts(TnefMessage message, TnefType type, ArrayList result, bool recurse)
			{
				GetTnefParts(message, delegate(TnefPart part) { return part.Type == type; }, result, recurse);
			}

			private static void GetTnefParts(TnefMessage message, Predicate<TnefPart> match, ArrayList result, bool recurse)
			{
				foreach (TnefPart part in PartsOf(message))
				{
					if (match(part))
					{
						result.Add(part);
					}
					if (recurse)
					{
						foreach (TnefMessage child in part.RetrieveTnefMessages())
						{
							GetTnefParts(child, match, result, true);
						}
					}
				}
			}

			/// <summary>
			/// Every MAPI property of every part, and with recurse those of embedded messages.
			/// </summary>
			internal static void GetTnefProperties(TnefMessage message, ArrayList result, bool recurse)
			{
				foreach (TnefPart part in PartsOf(message))
				{
					result.AddRange(part.MapiProperties);
					if (recurse)
					{
						foreach (TnefMessage child in part.RetrieveTnefMessages())
						{
							GetTnefProperties(child, result, true);
						}
					}
				}
			}

			/// <summary>
			/// One MimeAttachment per attachment: each begins with its rendering data, and takes
			/// its name from the title, data from the attachment data, and long file name, MIME
			/// tag, content id and data from its MAPI properties.
			/// </summary>
			internal static void GetTnefAttachmentParts(TnefMessage message, ArrayList result)
			{
				MimeAttachment attachment = null;
				foreach (TnefPart part in PartsOf(message))
				{
					if (part.Level != TnefPartLevel.LVL_ATTACHMENT)
					{
						continue;
					}
					if (attachment == null || part.Attribute == TnefAttribute.attRenddata)
					{
						attachment = new MimeAttachment();
						result.Add(attachment);
					}
					if (part.Attribute == TnefAttribute.attAttachTitle)
					{
						attachment.Name = (string)part.Value;
						attachment.Filename = attachment.Filename ?? attachment.Name;
					}
					else if (part.Attribute == TnefAttribute.attAttachData)
					{
						attachment.Value = part.Data;
					}
					foreach (MapiProperty property in part.MapiProperties)
					{
						object value = property.Value;
						if (value is byte[] && property.Type != MapiType.PT_BINARY)
						{
							value = Encoding.Default.GetString((byte[])value);
						}
						if (property.Id == ExtractMapiId(MapiAttribute.PR_ATTACH_LONG_FILENAME))
						{
							attachment.Filename = (string)value;
						}
						else if (property.Id == ExtractMapiId(MapiAttribute.PR_ATTACH_FILENAME))
						{
							attachment.Name = attachment.Name ?? (string)value;
						}
						else if (property.Id == ExtractMapiId(MapiAttribute.PR_ATTACH_MIME_TAG))
						{
							attachment.ContentTypeString = (string)value;
						}
						else if (property.Id == ExtractMapiId(MapiAttribute.PR_ATTACH_CONTENT_ID))
						{
							attachment.ContentId = (string)value;
						}
						else if (property.Attribute == MapiAttribute.PR_ATTACH_DATA_BIN && attachment.Value == null)
						{
							attachment.Value = (byte[])value;
						}
					}
				}
				// An attachment without data, such as an embedded message, gives no part.
				for (int i = result.Count - 1; i >= 0; i--)
				{
					MimeAttachment found = (MimeAttachment)result[i];
					if (found.Value == null)
					{
						result.RemoveAt(i);
					}
					else if (found.ContentTypeString == null)
					{
						found.ContentTypeString = MimeHelper.ContentType(found.Filename ?? found.Name);
					}
				}
			}

			private static ArrayList PartsOf(TnefMessage message)
			{
				return message.Parts ?? new ArrayList();
			}
		}
	}
}
