using System;
namespace aspNetMimeInternal {
	/// <summary>
	/// Holds the subject, identifier, date, addresses, body and charset of a message.
	/// </summary>
	internal class MessageEnvelope {
		internal string subject;
		internal string messageId;
		internal DateTime sentDate;
		internal string sender;
		internal string recipient;
		internal string body;
		internal string charset;

		public string GetSender() {
			return sender;
		}
		public string GetRecipient() {
			return recipient;
		}
		public string GetBody() {
			return body;
		}
		public string GetCharset() {
			return charset;
		}

		public MessageEnvelope() {
		}
	}
}
