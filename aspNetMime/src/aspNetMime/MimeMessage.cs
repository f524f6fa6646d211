using System;
using System.Text;
using aspNetMimeInternal;

namespace aspNetMime{
	/// <summary>
	/// A whole e-mail message: the top MimePart, with its envelope headers read as typed values.
	/// </summary>
	[Serializable()]
	[CLSCompliant(true)]
	public class MimeMessage:MimePart{
		/// <summary>
		/// The licence, loaded by the first constructor of a part or address that runs.
		/// </summary>
		internal static MessageEnvelope LicenseCode;

		private static Encoding defaultEncoding = Encoding.GetEncoding("iso-8859-1");
		private string filename;
		private bool checkUUEncoding = false;

		/// <summary>
		/// Encoding used where a part names no charset. iso-8859-1 maps every byte to one
		/// character, so raw bytes read as text keep their values.
		/// </summary>
		public static Encoding DefaultEncoding {
			get { return defaultEncoding; }
		}

		/// <summary>
		/// Create an empty MimeMessage
		/// </summary>
		public MimeMessage() {
		}

		/// <summary>
		/// Create a MimeMessage by parsing the whole message text.
		/// </summary>
		public MimeMessage(string text) {
			Parse(text);
		}

		/// <summary>
		/// The file the message was read from, as set by the MessageProcessor.
		/// </summary>
		public new string Filename {
			get { return filename; }
			set { filename = value; }
		}

		/// <summary>
		/// When set before parsing, uuencoded files in a text body become attachment parts.
		/// </summary>
		public bool CheckUUEncoding {
			get { return checkUUEncoding; }
			set { checkUUEncoding = value; }
		}

		/// <summary>
		/// The Subject header; null when missing.
		/// </summary>
		public Header Subject {
			get { return Headers[HeaderKeys.Key15]; }
		}

		/// <summary>
		/// The Reply-To header; null when missing.
		/// </summary>
		public Header ReplyTo {
			get { return Headers[HeaderKeys.Key13]; }
		}

		/// <summary>
		/// The first address of the From header; null when missing.
		/// </summary>
		public Address From {
			get {
				AddressCollection addresses = HeaderAddresses(HeaderKeys.Key10);
				return addresses.Count > 0 ? addresses[0] : null;
			}
		}

		/// <summary>
		/// The addresses of the To header.
		/// </summary>
		public AddressCollection To {
			get { return HeaderAddresses(HeaderKeys.Key16); }
		}

		/// <summary>
		/// The addresses of the CC header.
		/// </summary>
		public AddressCollection CC {
			get { return HeaderAddresses(HeaderKeys.Key2); }
		}

		/// <summary>
		/// The Date header as local time; DateTime.MinValue when missing.
		/// </summary>
		public DateTime Date {
			get {
				Header header = Headers[HeaderKeys.Key9];
				if (header == null || header.Value == null || header.Value.Trim().Length == 0) {
					return DateTime.MinValue;
				}
				return Utility.FromEmailDate(header.Value);
			}
		}

		/// <summary>
		/// Every attachment part in the message tree.
		/// </summary>
		public MimePartCollection Attachments {
			get {
				MimePartCollection result = new MimePartCollection();
				foreach (MimePart part in RetrieveAllParts()) {
					if (part.IsAttachment()) {
						result.Add(part);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Every part below the message, depth first, in the order they stand in the message.
		/// </summary>
		public MimePartCollection RetrieveAllParts() {
			MimePartCollection result = new MimePartCollection();
			AddParts(this, result);
			return result;
		}

		private static void AddParts(MimePart parent, MimePartCollection result) {
			foreach (MimePart part in parent.MimeParts) {
				result.Add(part);
				AddParts(part, result);
			}
		}

		private AddressCollection HeaderAddresses(string name) {
			Header header = Headers[name];
			if (header == null || header.Addresses == null) {
				return new AddressCollection();
			}
			return header.Addresses;
		}
	}
}
