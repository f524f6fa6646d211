using System;
using System.Text;
using System.Data;
using System.Xml;
using System.IO;
using System.ComponentModel;
using aspNetMimeInternal;


namespace aspNetMime {

	/// <summary>
	/// Does exactly what it is called. This class represents a report of <see cref="MimeMessage"/>s.
	/// 
	/// You can save the report as Xml or as a delimited file.<br/>
	/// You can add <see cref="MimeMessage"/>s to this class for it to show up in the report.<br/>
	/// 
	/// Example:<code>
	/// // create a new in-memory report
	/// MimeReport report = new MimeReport( true, true );
	/// 
	/// // add messageStack to this report
	/// foreach ( MimeMessage msg in messageStack ) {
	/// %9report.AddToReport( msg );
	/// }
	/// 
	/// // save the report as a csv file
	/// report.SaveToFile( "report.csv", MimeReportType.ValueSeparated );
	/// 
	/// // or maybe as a xml file instead
	/// report.SaveToFile( "report.xml", MimeReportType.Xml );
	/// 
	/// </code>
	/// This class has built-in logging features. You initialize these logging features using the <see cref="MimeReport.InitializeReportStream"/>
	/// method. Once this class enter logging mode it will flush the stream for every <see cref="MimeMessage"/> it processes.
	/// Example use of the logging feature goes like this:<code>
	/// // create a new report
	/// MimeReport report = new MimeReport();
	/// 
	/// // we want to have xml output instead of csv which is default
	/// report.Type = MimeReportType.Xml;
	/// 
	/// // open a stream to a file where we can save the report.
	/// FileStream fs = new FileStream( "report.xml", System.IO.FileMode.OpenOrCreate );
	/// 
	/// // initialize logging
	/// report.ReportStream = fs;
	/// report.InitializeReportStream( System.Text.Encoding.UTF8 );
	/// 
	/// // add messageStack to report
	/// foreach ( MimeMessage msg in messageStack ) {
	/// %9report.AddToReport( msg );
	/// }
	/// 
	/// // close and save report
	/// report.CloseReportStream();
	/// fs.Flush();
	/// fs.Close();
	/// </code>
	/// </summary>
	public class MimeReport
	{
		/// <summary>
		/// Next value for the row id column; it increments even when a subscriber cancels the row,
		/// so ids can have gaps.
		/// </summary>
		int rowCount = 0;
		string mimeMessageDataTableName = StringDecoder.Decode("ᒶᓒᓖᓎᒶᓎᓜᓜᓊᓐᓎᒽᓊᓋᓕᓎ");
		StreamWriter sw;
		XmlTextWriter xmlWriter;

        #region Properties

        /// <summary>The name the <see cref="DataTable"/> within <see cref="BaseDataSet"/></summary>
        /// <value>The name of the data table</value>
		public string MimeMessageDataTableName {
			get {
				return mimeMessageDataTableName; 
			}
			set { 
				mimeMessageDataTableName = value; 
			}
		}
		
        /// <summary>The <see cref="DataSet"/> holding the report table</summary>
        /// <value>The data set of this report</value>
		public DataSet BaseDataSet {
			get {
				return dataSet; 
			}
			set { 
				dataSet = value; 
			}
		}
		DataSet dataSet;
		
		
		/// <summary>The object in which this report should synchronize itself</summary>
		/// <value>Syncronization host object</value>
		/// <remarks>If <see cref="SynchronizingObject"/> is null then this object will synchronize within a context</remarks>
		public System.ComponentModel.ISynchronizeInvoke SynchronizingObject {
			get {
				return synchronizingObject;
			}
			set {
				synchronizingObject = value;
			}
		}
		ISynchronizeInvoke synchronizingObject;

		
		/// <summary>Should this report include column names in the output, works on both <see cref="MimeReportType.ValueSeparated"/> and <see cref="MimeReportType.Xml"/></summary>
		/// <value>Should this report include column names in the output</value>
		public bool IncludeColumnNames {
			get {
				return includeColumnNames;
			}
			set {
				includeColumnNames = value;
			}
		}
		private bool includeColumnNames = true;

		
		/// <summary>Should the information be stored in memory or should it be logged right away</summary>
		/// <value>Should the information be stored in memory or should it be logged right away</value>
		public bool InMemoryReport {
			get {
				return inMemoryReport;
			}
			set {
				inMemoryReport = value;
			}
		}
		private bool inMemoryReport = false;

		
		/// <summary>Gets or Sets the string used for ValueRow delimiter in ValueSeparated value reports</summary>
		/// <value>Value row delimiter string</value>
		public string ValueRowDelimiter {
			get {
				return valueRowDelimiter;
			}
			set {
				valueRowDelimiter = value;
			}
		}
		private string valueRowDelimiter = StringDecoder.Decode("ᑶᑳ");

		
		/// <summary>Gets or Sets the string used for value delimiter in ValueSeparated value reports</summary>
		/// <value>Value delimiter string</value>
		public string ValueDelimiter {
			get {
				return valueDelimiter;
			}
			set {
				valueDelimiter = value;
			}
		}
		private string valueDelimiter = StringDecoder.Decode("ᒕ");
		
		
        /// <summary>Gets or sets the report type</summary>
        /// <value>Type of report</value>
        /// <remarks>Defaults to <see cref="MimeReportType.ValueSeparated"/></remarks>
        public MimeReportType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
        private MimeReportType type = MimeReportType.ValueSeparated;


        /// <summary>Stream of report</summary>
        /// <value>Handle to report destination</value>
        public Stream ReportStream
        {
            get
            {
                return reportStream;
            }
            set
            {
                reportStream = value;
            }
        }
        private Stream reportStream;
		
		
		/// <summary><see cref="ValueQualifier"/> field variable</summary>
		private string valueQualifier = StringDecoder.Decode("ᒋ");
		/// <summary><see cref="ValueQualifier"/> property</summary>
		public string ValueQualifier {
			get {
				return valueQualifier;
			}
			set {
				valueQualifier = value;
			}
		}


		/// <summary>Raised every time a <see cref="DataRow"/> have been added to the report</summary>
		/// <remarks>
		/// <code>
		/// void myReport_ReportAddingRow(object sender, ReportAddingRowEventArgs e)
		/// {
		/// 	// Do something here
		/// }
		/// </code>
		/// </remarks>
		[NonSerialized]
		private ReportAddingRowEventHandler reportAddingRow;
		public event ReportAddingRowEventHandler ReportAddingRow
		{
			add
			{
				reportAddingRow += value;
			}
			remove
			{
				reportAddingRow -= value;
			}
		}
		protected virtual void OnReportAddingRow(ReportAddingRowEventArgs e)
		{
			// Check if SynchronizingObject is null, then we do not have to synchronize as there is no "host invocation context"
			if( reportAddingRow != null )
			{
				if( synchronizingObject != null )
				{
					// Invoke waits for the handler, so AddToReport sees its Cancel and row edits.
					synchronizingObject.Invoke( reportAddingRow, new object[2] { this, e } );
				}
				else
				{
					reportAddingRow( this, e );
				}
			}

		}

		#endregion

        /// <summary>
        /// Ctor
        /// </summary>
        public MimeReport() : this( true )
        {
        }

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="createBaseDataSet"></param>
		public MimeReport( bool createBaseDataSet ) : this( createBaseDataSet, false ) 
		{
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="createBaseDataSet"></param>
		/// <param name="inMemoryReport"></param>
		public MimeReport( bool createBaseDataSet, bool inMemoryReport ) {
			// With createBaseDataSet false, dataSet stays null and AddToReport throws until
			// BaseDataSet or BuildDataSetSchema supplies one.
			if ( createBaseDataSet )
				BuildDataSetSchema();

			this.inMemoryReport = inMemoryReport;
		}
		#region Public methods
		/// <summary>
		/// Add a <see cref="MimeMessage"/> to this report
		/// </summary>
		/// <param name="message"></param>
		public void AddToReport( MimeMessage message )
		{
			if ( message == null )
				throw new ArgumentNullException( StringDecoder.Decode("ᓖᓎᓜᓜᓊᓐᓎ"), StringDecoder.Decode("ᒽᓑᓎᒉᒶᓒᓖᓎᒶᓎᓜᓜᓊᓐᓎᒉᓘᓋᓓᓎᓌᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ") );
			if ( dataSet == null )
				throw new ArgumentNullException( StringDecoder.Decode("ᒫᓊᓜᓎᒭᓊᓝᓊᒼᓎᓝ"), StringDecoder.Decode("ᒽᓑᓎᒉᒫᓊᓜᓎᒭᓊᓝᓊᒼᓎᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ") );

			string tableName = mimeMessageDataTableName; 
			// The table is looked up by the current MimeMessageDataTableName; renaming after the
			// schema is built leaves this null and NewRow fails.
			DataTable dataTable = dataSet.Tables[tableName];
			DataRow myRow = dataTable.NewRow();

			// The id is consumed before the cancel check below, so a cancelled row still uses up a
			// number.
			myRow[Columns.RowIdColumn] = rowCount++;

			// Set To
			if ( message.To != null && message.To.Count > 0 )
				myRow[Columns.ToColumn] = message.To.ToString().Trim();
			
			// Set CC
			if ( message.CC != null && message.CC.Count > 0 )
				myRow[Columns.CcColumn] = message.CC.ToString().Trim();
			
			// Set Subject
			if ( message.Subject != null ) 
				myRow[Columns.SubjectColumn] = message.Subject.Value;

			// Set Date
			myRow[Columns.DateColumn] = message.Date;

			// Set From
			if ( message.From != null ) 
				myRow[Columns.FromColumn] = message.From.ToString().Trim();

			// Set ReplyTo
			if ( message.ReplyTo != null ) 
				myRow[Columns.ReplyToColumn] = message.ReplyTo.Value;

			// Set Attachments
			if ( message.Attachments != null && message.Attachments.Count > 0 ) 
			{
				// Names are joined with a separator; with three attachments the loop builds
				// "a;b;c;" and the trailing separator is then removed, leaving two separators.
				string att = string.Empty;
				int attCount = 0;
				for ( int i=0; i < message.Attachments.Count; i++ ) 
				{
					att += message.Attachments[i].AttachmentName() + StringDecoder.Decode("ᒤ");
					attCount++;
				}
				// Remove last separator
				if ( att.EndsWith( StringDecoder.Decode("ᒤ") ) )
					att = att.Substring( 0, att.Length - 1 );
				
				// attCount always equals Attachments.Count here, because every loop pass adds one.
				myRow[Columns.AttachmentCountColumn] = attCount;
				myRow[Columns.AttachmentNamesColumn] = att;
			}
			else 
			{
				// A message with no attachments still gets an explicit zero count and empty names,
				// so those columns are never null.
				myRow[Columns.AttachmentCountColumn] = 0;
				myRow[Columns.AttachmentNamesColumn] = string.Empty;
			}

			// Set source file
			myRow[Columns.FilenameColumn] = message.Filename;

			// The event is raised before the row is stored or logged, so a handler can edit the
			// DataRow and the changes reach both outputs.
			if ( reportAddingRow != null ) 
			{
				ReportAddingRowEventArgs e = new ReportAddingRowEventArgs();
				e.MimeMessage = message;
				e.DataRow     = myRow;
				OnReportAddingRow( e );
				if ( e.Cancel ) 
					return;
			}

			// Without in-memory mode the row is only streamed, so ToString and SaveToFile show
			// none of these messages.
			if ( inMemoryReport )
				dataTable.Rows.Add( myRow );

			// Logging runs in both modes; it writes nothing unless InitializeReportStream has
			// created a writer.
			LogRow( myRow );
		}


		/// <summary>
		/// Build the schema of this report
		/// </summary>
		public void BuildDataSetSchema() {
			// Column order here fixes the field order in every delimited output, which writes by
			// index; row id must stay first because the XML log skips column 0.
			DataTable table = new DataTable( mimeMessageDataTableName );
			table.Locale = System.Globalization.CultureInfo.InvariantCulture;
			DataColumn column;

			// Create the table schema
			column = new DataColumn( StringDecoder.Decode("ᒲᒭ"), System.Type.GetType( StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒲᓗᓝᒜᒛ") ) );
			table.Columns.Add( column );
			column = new DataColumn( Columns.FromColumn, System.Type.GetType( StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ") ) );
			table.Columns.Add( column );
			column = new DataColumn( StringDecoder.Decode("ᒽᒸ"), System.Type.GetType( StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ") ) );
			table.Columns.Add( column );
            column = new DataColumn( StringDecoder.Decode("ᒬᒬ"), System.Type.GetType( StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ") ) );
            table.Columns.Add( column );
            column = new DataColumn( Columns.SubjectColumn, System.Type.GetType( StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ") ) );
			table.Columns.Add( column );
			column = new DataColumn( Columns.DateColumn, System.Type.GetType( StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ") ) );
			table.Columns.Add( column );
			column = new DataColumn( Columns.ReplyToColumn, System.Type.GetType( StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ") ) );
			table.Columns.Add( column );

			column = new DataColumn( Columns.AttachmentCountColumn, System.Type.GetType( StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒲᓗᓝᒜᒛ") ) );
			table.Columns.Add( column );

			column = new DataColumn( Columns.AttachmentNamesColumn, System.Type.GetType( StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ") ) );
			table.Columns.Add( column );

			column = new DataColumn( Columns.FilenameColumn, System.Type.GetType( StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᒼᓝᓛᓒᓗᓐ") ) );
			table.Columns.Add( column );

			// An existing table of the same name is replaced, which drops all rows collected so
			// far.
			if ( dataSet == null ) {
				dataSet = new DataSet();
				dataSet.Locale = System.Globalization.CultureInfo.InvariantCulture;
			}
			else if ( dataSet.Tables.Contains( mimeMessageDataTableName ) ) {
				dataSet.Tables.Remove( mimeMessageDataTableName );
			}

			dataSet.Tables.Add( table );
		}


		/// <summary>
		/// Initialize the logging system using the specified <see cref="Stream"/> and <see cref="Encoding"/>
		/// </summary>
		public void InitializeReportStream() {
			InitializeReportStream( Encoding.UTF8 );
		}

		/// <summary>
		/// Initialize the logging system using the specified <see cref="Stream"/> and <see cref="Encoding"/>
		/// </summary>
		/// <param name="encoding">The encoding system used in this report</param>
		public void InitializeReportStream( Encoding encoding ) 
		{
			// A null encoding falls back to Encoding.Default here, but to UTF8 in the path
			// overload.
			if ( encoding == null ) 
				encoding = Encoding.Default;

			// The report type is read once here; changing Type later does not switch the open
			// writer.
			switch ( type ) {
				case MimeReportType.ValueSeparated:
					// Initialize writer
					sw = new StreamWriter( reportStream, encoding );
					sw.AutoFlush = true;
					// The header and rows append valueRowDelimiter themselves, so NewLine only
					// matters for any WriteLine call.
					sw.NewLine = valueRowDelimiter;

					// Write schema
					if ( includeColumnNames )
						sw.Write( GetValuesHeader() );

					break;
				case MimeReportType.Xml:
					// Initialize writer
					xmlWriter = new XmlTextWriter( reportStream, encoding ); 
					// The root element opened here stays open until CloseReportStream writes its
					// end; skipping that leaves the XML file unterminated.
					xmlWriter.WriteStartDocument( true ); 
					xmlWriter.Indentation = 1; 
					xmlWriter.IndentChar = '\t'; 
					xmlWriter.Formatting = Formatting.Indented; 
					xmlWriter.WriteStartElement( StringDecoder.Decode("ᒷᓎᓠᒭᓊᓝᓊᒼᓎᓝ") );
					xmlWriter.Flush();
					break;
				// Any unknown type is treated as ValueSeparated.
				default: // Same as ValueSeparated
					// Initialize writer
					sw = new StreamWriter( reportStream, encoding );
					sw.AutoFlush = true;
					sw.NewLine = valueRowDelimiter;

					// Write schema
					if ( includeColumnNames )
						sw.Write( GetValuesHeader() );

					break;
			}
		}


		/// <summary>
		/// Initialize logging using a standard file as output and using a <see cref="Encoding.UTF8"/> encoding
		/// </summary>
		/// <param name="path">Full path to file destination</param>
		public void InitializeReportStream( string path ) 
		{
			InitializeReportStream( path, Encoding.UTF8 );
		}


		/// <summary>
		/// Initialize the logging system with specified <see cref="Stream"/> and <see cref="Encoding"/>
		/// </summary>
		/// <param name="path">File path to save report to</param>
		/// <param name="encoding">The encoding of file</param>
		public void InitializeReportStream( string path, Encoding encoding ) 
		{
			if ( path == null || path.Trim().Length == 0 )
				throw new ArgumentNullException( StringDecoder.Decode("ᓙᓊᓝᓑ"), StringDecoder.Decode("ᓙᓊᓝᓑᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ") );

			if ( encoding == null )
				encoding = Encoding.UTF8;

			// FileMode.Create truncates an existing file at the path.
			reportStream = new FileStream( path, FileMode.Create );
			InitializeReportStream( encoding );
		}


		/// <summary>
		/// Flush the internal logging stream
		/// </summary>
		public void FlushReportStream() 
		{
			if ( sw != null ) 
				sw.Flush();
			if ( xmlWriter != null ) 
				xmlWriter.Flush();
		}


		/// <summary>
		/// Close the logging stream
		/// </summary>
		public void CloseReportStream() 
		{
			if ( sw != null ) 
			{
				sw.Flush();
				sw.Close();
				sw = null;
			}
			if ( xmlWriter != null ) 
			{
				// Closes the root element opened in InitializeReportStream before the writer is
				// closed.
				xmlWriter.WriteEndElement();
				xmlWriter.Flush();
				xmlWriter.Close();
				xmlWriter = null;
			}
		}


		/// <summary>
		/// Saves the report using specified settings
		/// </summary>
		/// <param name="path">Full path to file destination</param>
		public void SaveToFile( string path ) 
		{
			SaveToFile( path, type );
		}
		
		
		/// <summary>
		/// Saves the report using specified settings
		/// </summary>
		/// <param name="path">Full path to file destination</param>
		/// <param name="type">Report type</param>
		public void SaveToFile( string path, MimeReportType type ) {
			switch ( type ) {
				case MimeReportType.ValueSeparated:
					// Delimited files are written with Encoding.Default, not UTF8 as the stream
					// overloads use.
					SaveToFile( path, this.includeColumnNames, Encoding.Default );
					break;
				case MimeReportType.Xml:
					// In XML output IncludeColumnNames decides whether the inline schema is
					// written.
					if ( this.includeColumnNames )
						SaveToFile( path, XmlWriteMode.WriteSchema );
					else
						SaveToFile( path, XmlWriteMode.IgnoreSchema );

					break;
				default:
					SaveToFile( path, this.includeColumnNames, Encoding.Default );
					break;
			}
		}
		
		private class Columns
		{
			internal static string ToColumn = StringDecoder.Decode("ᒽᒸ");
			internal static string CcColumn = StringDecoder.Decode("ᒬᒬ");
			internal static string RowIdColumn = StringDecoder.Decode("ᒲᒭ");
			internal static string SubjectColumn = StringDecoder.Decode("ᒼᓞᓋᓓᓎᓌᓝ");
			internal static string DateColumn = StringDecoder.Decode("ᒭᓊᓝᓎ");
			internal static string FromColumn = StringDecoder.Decode("ᒯᓛᓘᓖ");
			internal static string AttachmentNamesColumn = StringDecoder.Decode("ᒪᓝᓝᓊᓌᓑᓖᓎᓗᓝᒷᓊᓖᓎᓜ");
			internal static string AttachmentCountColumn = StringDecoder.Decode("ᒪᓝᓝᓊᓌᓑᓖᓎᓗᓝᒬᓘᓞᓗᓝ");
			internal static string ReplyToColumn = StringDecoder.Decode("ᒻᓎᓙᓕᓢᒽᓘ");
			internal static string FilenameColumn = StringDecoder.Decode("ᒯᓒᓕᓎᓗᓊᓖᓎ");
		}
		
		/// <summary>
		/// Gets a string representation of this report using <see cref="MimeReport"/>s properties for settings
		/// </summary>
		/// <returns>String representation of this report</returns>
		public override string ToString() {
			return ToString( type );
		}

		
		/// <summary>
		/// Gets a string representation of this report using specified <see cref="MimeReportType"/> underlying format
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public string ToString( MimeReportType type ) {
			string returnValue = string.Empty;
			switch ( type ) {
				case MimeReportType.ValueSeparated:
					returnValue = this.ToStringInValueSeparatedFormat( this.includeColumnNames );
					break;
				case MimeReportType.Xml:
					if ( this.includeColumnNames )
						returnValue = this.ToStringInXmlFormat( XmlWriteMode.WriteSchema );
					else
						returnValue = this.ToStringInXmlFormat( XmlWriteMode.IgnoreSchema );

					break;
				default:
					returnValue = this.ToStringInValueSeparatedFormat( this.includeColumnNames );
					break;
			}
			return returnValue;
		}
		#endregion

		#region Private methods

		// this method performs the log operation if logging is initialized. 
		private void LogRow( DataRow row ) {
			if ( sw != null ) {
				StringBuilder sb = new StringBuilder();

				// Number of columns in row
				int columnCount = row.Table.Columns.Count;
				// Column 0 is written first with no leading delimiter, then each further column is
				// preceded by one, so n columns give n-1 delimiters.
				sb.Append( FormatValue( row[0] ) );
				for ( int i=1; i < columnCount; i++ ) 
				{
					sb.Append( valueDelimiter );
					sb.Append( FormatValue( row[i] ) );
				}
				sb.Append( valueRowDelimiter );
				sw.Write( sb.ToString() );
				sw.Flush();
			}

			if ( xmlWriter != null ) {
				int columnCount = row.Table.Columns.Count;
				xmlWriter.WriteStartElement( mimeMessageDataTableName );
				// Starts at 1, so the row id column never appears in the streamed XML.
				for ( int i = 1; i < columnCount; i++ ) {
					// Use .ToString() explicitly so null values can be outputted as "" instead of "0001-01-01:etc."
					xmlWriter.WriteElementString( row.Table.Columns[i].ColumnName , row[i].ToString() );
				}
				xmlWriter.WriteEndElement();
				xmlWriter.Flush();
			}
		}

		/// <summary>
		/// This function validates and formats the header fields in a csv report
		/// </summary>
		/// <returns></returns>
		private string GetValuesHeader()
		{
			StringBuilder sb = new StringBuilder();

			// Get column names
			string[] columnNames = GetColumnNames();
			// Uses columnNames[0] without a length check; if the table is missing the array is
			// empty and this throws.
			sb.Append( FormatValue( columnNames[0] ) );
			for ( int i=1; i < columnNames.Length; i++ ) 
			{
				sb.Append( valueDelimiter);
				sb.Append( FormatValue( columnNames[i] ) );
			}
			sb.Append( valueRowDelimiter );
			return sb.ToString();
		}
		
		
		/// <summary>
		/// Formats a delimited value according to <see cref="ValueQualifier"/>, <see cref="MimeReport.ValueDelimiter"/>
		/// </summary>
		/// <param name="o">Reference to object that should be represented in value qualified form</param>
		/// <returns>Delimited string representation of the object</returns>
		private string FormatValue( object o ) 
		{
			// A null row value gives two qualifiers; database nulls are DBNull, not null, and go
			// through the branches below.
			if ( o == null ) 
				return valueQualifier+valueQualifier;

			// Qualifiers inside the value are doubled, so with a qualifier of q the value aqb
			// becomes qaqqbq; line break characters become spaces so one record stays on one line.
			if ( valueQualifier != null && valueQualifier.Length > 0 )
				return valueQualifier + o.ToString().Replace( valueQualifier, valueQualifier+valueQualifier ).Replace( StringDecoder.Decode("ᑶᑳ"), StringDecoder.Decode("ᒉ") ).Replace( StringDecoder.Decode("ᑶ"), StringDecoder.Decode("ᒉ") ).Replace( StringDecoder.Decode("ᑳ"), StringDecoder.Decode("ᒉ") ) + valueQualifier;

			// With no qualifier, delimiters inside values are not escaped and can split a field.
			return o.ToString().Replace( StringDecoder.Decode("ᑶᑳ"), StringDecoder.Decode("ᒉ") ).Replace( StringDecoder.Decode("ᑶ"), StringDecoder.Decode("ᒉ") ).Replace( StringDecoder.Decode("ᑳ"), StringDecoder.Decode("ᒉ") );
		}

		/// <summary>
		/// Gets the ColumnNames of this <see cref="MimeReport"/>
		/// </summary>
		/// <returns>Column names of this MimeReport</returns>
		private string[] GetColumnNames()
		{
			DataTable dataTable = dataSet.Tables[ mimeMessageDataTableName ];
			if ( dataTable == null )
				return new string[]{};	
		
			string[] returnValue = new string[dataTable.Columns.Count];

			for ( int i = 0; i < returnValue.Length; i++ )
				returnValue[i] = dataTable.Columns[ i ].ColumnName;

			return returnValue;
		}
		#endregion
		
		#region Global private methods (redirectors)
		/// <summary>
		/// Saves this report as Xml
		/// </summary>
		private void SaveToFile( string path, XmlWriteMode xmlWriteMode ) 
		{
			if ( dataSet == null )
				throw new ArgumentNullException( StringDecoder.Decode("ᒫᓊᓜᓎᒭᓊᓝᓊᒼᓎᓝ"), StringDecoder.Decode("ᒽᓑᓎᒉᒫᓊᓜᓎᒭᓊᓝᓊᒼᓎᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ") );

			dataSet.WriteXml( path, xmlWriteMode );
		}
		
		
		/// <summary>
		/// Saves this MimeReport in a delimited form using <see cref="Encoding.Default"/> as encoding
		/// </summary>
		/// <param name="path">Full path to file destination</param>
		/// <param name="includeColumnNames">Should column names be included</param>
		private void SaveToFile( string path, bool includeColumnNames, Encoding encoding ) {
			if ( encoding == null )
				encoding = Encoding.Default;

			// FileMode.Create overwrites any existing file.
			FileStream fs = new FileStream( path, FileMode.Create );
			StreamWriter sw = new StreamWriter( fs, encoding );

			try {
				sw.Write( this.ToStringInValueSeparatedFormat( includeColumnNames ) );
				sw.Flush();
			} finally {
				sw.Close();
				fs.Close();
			}
		}
		
		
		/// <summary>Gets a value separated string representation of this report</summary>
		private string ToStringInValueSeparatedFormat( bool includeColumnNames ) 
		{
			if ( dataSet == null )
				throw new ArgumentNullException( StringDecoder.Decode("ᒫᓊᓜᓎᒭᓊᓝᓊᒼᓎᓝ"), StringDecoder.Decode("ᒽᓑᓎᒉᒫᓊᓜᓎᒭᓊᓝᓊᒼᓎᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ") );
			StringBuilder returnBuilder = new StringBuilder();

			if ( includeColumnNames )
				returnBuilder.Append( GetValuesHeader() );

			// Assumes the table exists; a renamed MimeMessageDataTableName makes this null.
			DataTable dataTable = dataSet.Tables[ mimeMessageDataTableName ];
			int columnCount = dataTable.Columns.Count;
			
			// Place data in correct rows
			foreach ( DataRow row in dataTable.Rows ) 
			{
				returnBuilder.Append( FormatValue( row[0] ) );
				for ( int i = 1; i < columnCount; i++ ) 
				{
					returnBuilder.Append( valueDelimiter );
					returnBuilder.Append( FormatValue( row[i] ) );
				}
				returnBuilder.Append( valueRowDelimiter );
			}
			return returnBuilder.ToString();
		}

		
		/// <summary>Gets a Xml string representation of this report</summary>
		private string ToStringInXmlFormat( XmlWriteMode xmlWriteMode ) {
			if ( dataSet == null )
				throw new ArgumentNullException( StringDecoder.Decode("ᒫᓊᓜᓎᒭᓊᓝᓊᒼᓎᓝ"), StringDecoder.Decode("ᒽᓑᓎᒉᒫᓊᓜᓎᒭᓊᓝᓊᒼᓎᓝᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ") );
		
			StringWriter sw = new StringWriter();
			dataSet.WriteXml( sw, xmlWriteMode );
			return sw.ToString();
		}
		#endregion
	}
}
