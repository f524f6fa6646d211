using System;

namespace aspNetMime
{
	/// <summary>
	/// Contains the file and message that a <see cref="MessageProcessor"/> has just parsed, with
	/// any error that the parse raised. Clear ThrowException to go on after an error; set Cancel
	/// to stop the run.
	/// </summary>
	[Serializable, System.CLSCompliant(true)]
	public class ParseMessageEventArgs: EventArgs
	{
		private string m_filename;
		private MimeMessage m_mimeMessage;
		private byte[] m_data;
		private Exception m_processingException;
		private bool m_throwException = true;
		private bool m_cancel;

		/// <summary>
		/// The file the message was read from.
		/// </summary>
		public string Filename
		{
			get
			{
				return this.m_filename;
			}
		}

		/// <summary>
		/// The parsed message; partly filled when parsing failed.
		/// </summary>
		public MimeMessage MimeMessage
		{
			get
			{
				return this.m_mimeMessage;
			}
		}

		/// <summary>
		/// The raw bytes of the message; null when they could not be read.
		/// </summary>
		public byte[] Data
		{
			get
			{
				return this.m_data;
			}
			set
			{
				this.m_data = value;
			}
		}

		/// <summary>
		/// The error raised while the message was read or parsed; null when there was none.
		/// </summary>
		public Exception ProcessingException
		{
			get
			{
				return this.m_processingException;
			}
			set
			{
				this.m_processingException = value;
			}
		}

		/// <summary>
		/// Whether the ProcessingException is thrown after the event (default: true).
		/// </summary>
		public bool ThrowException
		{
			get
			{
				return this.m_throwException;
			}
			set
			{
				this.m_throwException = value;
			}
		}

		/// <summary>
		/// Set to true to stop processing the remaining messages.
		/// </summary>
		public bool Cancel
		{
			get
			{
				return this.m_cancel;
			}
			set
			{
				this.m_cancel = value;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ParseMessageEventArgs(string filename, MimeMessage message)
		{
			this.m_filename = filename;
			this.m_mimeMessage = message;
		}
	}
}
