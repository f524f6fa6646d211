using System;

namespace aspNetMime
{
	/// <summary>
	/// Contains information related to an event where a row is being
	/// added to the report. Change values to modify the content of the
	/// row.
	/// </summary>
	[Serializable, System.CLSCompliant(true)]
	public class ReportAddingRowEventArgs: EventArgs
	{
		/// <summary>
		/// A plain holder; the handler edits DataRow in place and sets Cancel, and the code raising
		/// the event reads both back.
		/// </summary>
		private aspNetMime.MimeMessage m_mimeMessage;
		private System.Data.DataRow m_dataRow;
		private bool m_cancel;

		/// <summary>
		/// The MimeMessage associated with the data row.
		/// </summary>
		public aspNetMime.MimeMessage MimeMessage
		{
			get 
			{
				return this.m_mimeMessage;
			}
			set
			{
				this.m_mimeMessage = value;
			}
		}

		/// <summary>
		/// The data row where you can modify the values of the columns for the current MimeMessage.
		/// </summary>
		public System.Data.DataRow DataRow
		{
			get 
			{
				return this.m_dataRow; 
			}
			set
			{
				this.m_dataRow = value;
			}
		}

		/// <summary>
		/// Set to true to prevent the row from being added to the dataset.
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
		public ReportAddingRowEventArgs()
		{
		}

		///<internalonly/>
		public ReportAddingRowEventArgs(aspNetMime.MimeMessage message, System.Data.DataRow dataRow, bool cancel)
		{
			this.m_mimeMessage = message;
			this.m_dataRow = dataRow;
			this.m_cancel = cancel;
		}
	}
}
