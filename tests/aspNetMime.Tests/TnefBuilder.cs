using System;
using System.IO;
using System.Text;

namespace aspNetMime.Tests
{
	/// <summary>
	/// Writes TNEF streams per MS-OXTNEF for the tests: signature and key, then attributes of
	/// level, id, length, data and checksum; MAPI property lists for attMsgProps and attAttachment.
	/// </summary>
	internal class TnefBuilder
	{
		internal const byte Message = 1, Attachment = 2;
		internal const uint AttSubject = 0x00018004, AttDateSent = 0x00038005;
		private readonly MemoryStream stream = new MemoryStream();
		private readonly BinaryWriter writer;

		internal TnefBuilder(uint signature = 0x223E9F78)
		{
			writer = new BinaryWriter(stream);
			writer.Write(signature);
			writer.Write((ushort)0x0102);
		}

		internal TnefBuilder Attribute(byte level, uint id, byte[] data)
		{
			writer.Write(level);
			writer.Write(id);
			writer.Write(data.Length);
			writer.Write(data);
			int sum = 0;
			foreach (byte b in data)
			{
				sum += b;
			}
			writer.Write((ushort)sum);
			return this;
		}

		internal byte[] ToArray()
		{
			writer.Flush();
			return stream.ToArray();
		}

		/// <summary>
		/// A property list: the count, then the properties.
		/// </summary>
		internal static byte[] Properties(params byte[][] properties)
		{
			MemoryStream ms = new MemoryStream();
			ms.Write(BitConverter.GetBytes(properties.Length), 0, 4);
			foreach (byte[] property in properties)
			{
				ms.Write(property, 0, property.Length);
			}
			return ms.ToArray();
		}

		/// <summary>
		/// A variable-size property: tag, value count 1, length, bytes, padding to 4.
		/// </summary>
		internal static byte[] Counted(uint tag, byte[] value)
		{
			return Join(BitConverter.GetBytes(tag), BitConverter.GetBytes(1), BitConverter.GetBytes(value.Length), value, new byte[(4 - value.Length % 4) % 4]);
		}

		internal static byte[] String8(uint tag, string value)
		{
			return Counted(tag, Encoding.ASCII.GetBytes(value + "\0"));
		}

		internal static byte[] Fixed(uint tag, params byte[][] values)
		{
			return Join(BitConverter.GetBytes(tag), Join(values));
		}

		internal static byte[] Join(params byte[][] parts)
		{
			MemoryStream ms = new MemoryStream();
			foreach (byte[] part in parts)
			{
				ms.Write(part, 0, part.Length);
			}
			return ms.ToArray();
		}
	}
}
