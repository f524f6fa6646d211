/*
 * Decodes a fixed-layout rendering record from raw bytes into type, position, width, height and
 * flags, and prints them as labelled hexadecimal lines.
 */
using System;
using System.Text;

namespace aspNetMime.Tnef {
	public class TnefRendData {
		private TnefRendDataType _type;
		private long _position;
		private short _width;
		private short _height;
		private byte _flags;

		public TnefRendDataType Type {
			get { return this._type; }
			set { this._type = value; }
		}

		public long Position {
			get { return this._position; }
			set { this._position = value; }
		}

		public short Width {
			get { return this._width; }
			set { this._width = value; }
		}

		public short Height {
			get { return this._height; }
			set { this._height = value; }
		}

		public byte Flags {
			get { return this._flags; }
			set { this._flags = value; }
		}

		public TnefRendData(byte[] data) {
			if(data == null)
				return;
			// Null input, or input shorter than 14 bytes, leaves every field at its default of
			// zero.
			if(data.Length < 14)
				return;
			// Layout is WORD type, DWORD position, WORD width, WORD height and DWORD flags, of
			// which the low byte is kept, read in machine byte order.
			this._type = (TnefRendDataType)data[0];
			// Position reads bytes 2-5 as a signed 32-bit int before widening to long, so bytes FF
			// FF FF FF give -1, not 0xFFFFFFFF.
			this._position = BitConverter.ToInt32(data, 2);
			// Width comes from bytes 6-7 and height from bytes 8-9; the type keeps only byte 0 and
			// the flags only byte 10.
			this._width = BitConverter.ToInt16(data, 6);
			this._height = BitConverter.ToInt16(data, 8);
			this._flags = data[10];
		}

		public override string ToString() {
			return this.ToString(string.Empty);
		}

		public string ToString(string linePrefix) {
			if(linePrefix == null)
				linePrefix = string.Empty;

			// print "attribute" with name and value
			StringBuilder results = new StringBuilder();
			results.AppendFormat("{0}Type:\t{1}\t[{2:X}]\r\n", linePrefix, Enum.GetName(typeof(TnefRendDataType), this._type), ((byte)this._type).ToString("X"));

			const string prefix = "{0}{1}:\t{2:X}\r\n";
			// Each value is turned into hex text before formatting, so a width of 200 prints as
			// C8.
			results.AppendFormat(prefix, linePrefix, "Position", this._position.ToString("X"));
			results.AppendFormat(prefix, linePrefix, "Width", this._width.ToString("X"));
			results.AppendFormat(prefix, linePrefix, "Height", this._height.ToString("X"));
			results.AppendFormat(prefix, linePrefix, "Flags", this._flags.ToString("X"));

			return results.ToString();
		}
	}
}
