using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel; // ISynchronizeInvoke

using aspNetMimeInternal;

namespace aspNetMime {
	#region MessageProcessor

	/// <summary>
	/// Class that can parse MIME messages and MBX files.
	/// </summary>
	/// <example><code>
	/// private void Form1_Load(object sender, System.EventArgs e) {
	/// MessageProcessor MP = new MessageProcessor();
	/// // Set the input directory to the bin directory.
	/// string inputDirectory = Directory.GetCurrentDirectory();
	/// // Ask the user for an inputDirectory.
	/// DialogResult result = folderBrowserDialog1.ShowDialog();
	/// if(result == DialogResult.OK) {
	/// 	// Use the users inputDirectory.
	/// 	inputDirectory = folderBrowserDialog1.SelectedPath.ToString();
	/// }
	/// // Ask the user for a ReportFilename.
	/// result = saveReportFileDialog.ShowDialog();
	/// string reportFilename = Application.ProductCode + ".xml";
	/// if(result == DialogResult.OK) {
	/// 	// Use the users filename.
	/// 	reportFilename = saveReportFileDialog.FileName.ToString();
	/// }
	/// // Make the MesageProcessor create a MIMEReport.
	/// MP.Report = new aspNetMime.MimeReport();
	/// // Process all the files in the directory including all sub-directories.
	/// MP.ProcessDirectory(inputDirectory,null,true);
	/// // Save the report.
	/// MP.Report.SaveToXMLFile(reportFilename);
	/// }
	/// </code></example>
	public class MessageProcessor {
		private ISynchronizeInvoke _synchronizingObject = null;
		private bool _detectMBXDelimiter = false;
		private string _mBXDelimiter = "From ";
		private Regex _mBXRegexDelimiter = null;
		//Specifies that line begins with "From " End of "From " may be new line or pattern defined by MBXRegexDelimiter
		private Regex _mBXRegexDelimiter_MailServer = new Regex(@"^(?!mime\-version|\t|\s)(((from (mailer\-daemon|postmaster)|" +
				@"from (""|.*<|)[a-z0-9_\-\.]+(@|%40)((\[(\d{1,3}\.){3}\d{1,3}])|([a-z0-9_\-]+)(\.[a-z]{2,4})*)(>|''|"")?(\s.+|)))" +
				@"|(^from (\d+\-)+(\d+\@[a-z0-9_\-]+)+(\.[a-z]{2,4})+.*))$",
				RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Gets or sets the object used to marshal the event handler calls thrown by the 
		/// MessageProcessor. 
		/// </summary>
		public ISynchronizeInvoke SynchronizingObject {
			get { return _synchronizingObject; }
			set { _synchronizingObject = value; }
		}
		/// <summary>
		/// Gets or sets a flag whether to detect MBX file delimiter (default: false)
		/// </summary>
		public bool DetectMBXDelimiter {
			get { return _detectMBXDelimiter; }
			set { _detectMBXDelimiter = value; }
		}

		#region Event

		/// <summary>
		/// MessageProcessor receives a ParseMessageEventHandler that you are able to use to get a notification of the progress while
		/// ProcessDirectory() or ProcessMBXFile() is running in the form of a System.Exception and/or aspNetMime.MimeMessage object.
		/// </summary>
		public event ParseMessageEventHandler ParseMessage;
		/// <summary>
		/// MessageProcessor uses OnParseMessage to invoke its ParseMessage event.
		/// </summary>
		/// <param name="e"><see cref="aspNetMime.ParseMessageEventArgs"/></param>
		protected virtual void OnParseMessage(ParseMessageEventArgs e) {
			// Nothing is raised when no listener is attached; ProcessParse then rethrows any
			// stored processing exception itself.
			if (ParseMessage != null) {
				if (this.SynchronizingObject != null) {
					// Invoke waits for the handler, so ProcessParse reads back the Cancel and
					// ThrowException values that it set.
					this.SynchronizingObject.Invoke(ParseMessage, new object[] { this, e });
				}
				else {
					ParseMessage(this, e);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the MBX file "From" delimiter.
		/// </summary>
		public string MBXDelimiter {
			get { return _mBXDelimiter; }
			set { _mBXDelimiter = value; }
		}
		/// <summary>
		/// Gets or sets the MBX file "From" delimiter compiled Regex object.
		/// </summary>
		public Regex MBXRegexDelimiter {
			get { return _mBXRegexDelimiter; }
			set { _mBXRegexDelimiter = value; }
		}
		private MimeReport _report;
		/// <summary>
		/// Gets or sets the report to which ProcessDirectory(), ProcessFiles() and ProcessMBXFile() add each processed message.
		/// </summary>
		public MimeReport Report {
			get { return _report; }
			set { _report = value; }
		}

		/// <summary>
		/// Initalizes an instance of the <see cref="aspNetMime.MessageProcessor"/>.
		/// </summary>
		public MessageProcessor() {
		}
		/// <summary>
		/// Method used by ProcesDirectory() and ProcessMBXFile() that allows it to add the processed MimeMessage type to the MimeReport object.
		/// </summary>
		/// <param name="message">aspNetMime.MimeMessage object to be added to the MimeReport object.</param>
		public void AddToReport(MimeMessage message) {
			// Without a report, messages are only passed to listeners.
			if (_report != null) {
				_report.AddToReport(message);
			}
		}
		/// <summary>
		/// Processess all *.EML MIME messages in the directory.
		/// </summary>
		/// <param name="path">Directory to be examined.</param>
		public void ProcessDirectory(string path) {
			ProcessDirectory(path, "*.eml");
		}
		/// <summary>
		/// Processess all *.EML MIME messages in the directory.
		/// </summary>
		/// <param name="path">Directory to be examined.</param>
		/// <param name="recurseDirectory">When true all subdirectories are processed including the current. When false only the current directory is processed.</param>
		public void ProcessDirectory(string path, bool recurseDirectory) {
			ProcessDirectory(path, "*.eml", recurseDirectory);
		}
		/// <summary>
		/// Processess the MIME messages in the directory. Matching the search pattern given.
		/// </summary>
		/// <param name="path">Directory to be examined.</param>
		/// <param name="searchPattern">Pattern used to filter the files e.g. "*.eml" or "CPO-*.eml"</param>
		public void ProcessDirectory(string path, string searchPattern) {
			ProcessDirectory(path, searchPattern, false);

		}
		/// <summary>
		/// Processess the MIME messages in the directory. Matching the search pattern given.
		/// </summary>
		/// <param name="path">Directory to be examined.</param>
		/// <param name="searchPattern">Pattern used to filter the files e.g. "*.eml" or "CPO-*.eml"</param>
		/// <param name="recurseDirectory">When true all subdirectories are processed including the current. When false only the current directory is processed.</param>
		public void ProcessDirectory(string path, string searchPattern, bool recurseDirectory) {
			// A whitespace-only path is treated the same as null.
			if (path == null || path.Trim().Length == 0) {
				throw new ArgumentNullException("path", "Parameter 'path' is null or empty.");
			}
			if (searchPattern == null) {
				searchPattern = "*.eml";
			}
			string[] files = null;
			if (!recurseDirectory) {
				files = Directory.GetFiles(path, searchPattern);
			}
			else {
				StringCollection coll = new StringCollection();
				GetRecursiveFiles(path, coll, searchPattern);
				files = new string[coll.Count];
				coll.CopyTo(files, 0);
			}
			ProcessFiles(files);
		}
		/// <summary>
		/// Processes a list of files.
		/// </summary>
		/// <param name="files">Array of filenames to be processed.</param>
		public void ProcessFiles(string[] files) {
			if (files == null || files.Length == 0) {
				return;
			}
			for (int i = 0; i < files.Length; i++) {
				// Reset per file so an error from an earlier file is never reported against this
				// one.
				Exception ex = null;
				string filename = files[i];
				byte[] data = null;
				var message = new MimeMessage();
				try {
					data = MimeHelper.DataFromFile(filename);
					message.Filename = filename;
					message.Parse(new MemoryStream(data));
					AddToReport(message);
				}
				catch (Exception exc) {
					ex = exc;
				}
				//Setup event
				bool cancel;
				// The listener always gets the filename; message and data may be partly filled or
				// null when reading or parsing failed. Returning on cancel skips the remaining
				// files.
				ProcessParse(filename, data, ref message, ref ex, out cancel);
				// Drop the reference so each message can be collected before the next file is
				// read.
				message = null;
				if (cancel) {
					return;
				}
			}
		}
		/// <summary>
		/// Processes all messages in a mailbox type text file. Which uses multiple MIME formatted messages, separated by "From ".
		/// </summary>
		/// <param name="mailboxPath">Mailbox types look like this ex: "From MAILER-DAEMON...\r\nContent-Type: Multipart"</param>
		public void ProcessMBXFile(string mailboxPath) {
			ProcessMBXFile(mailboxPath, UnicodeEncoding.Default);
		}
		/// <summary>
		/// Processes all messages in a mailbox type text file. Which uses multiple MIME formatted messages, separated by "From ".
		/// <example>
		///	ProcessMBXFile(aFileName, System.Text.Encoding.Default);
		///	</example>
		///	</summary>
		///	<param name="mailboxPath">Mailbox types look like this ex: "From MAILER-DAEMON...\r\nContent-Type: Multipart"</param>
		///	<param name="encoding">Encoding used to read the mailbox file; the system default when null.</param>
		public void ProcessMBXFile(string mailboxPath, Encoding encoding) {
			if (encoding == null) {
				encoding = Encoding.Default;
			}
			if (mailboxPath == null || mailboxPath.Trim().Length == 0) {
				throw new ArgumentNullException("mailboxPath", "Parameter 'mailboxPath' is null or empty.");
			}
			var reader = new StreamReader(mailboxPath, encoding);
			try {
				int messageNumber = 0;
				string filenameFormat = Path.GetFileNameWithoutExtension(mailboxPath);
				filenameFormat += "_{0}.eml";
				string messageText = null;
				var sb = new StringBuilder();
				bool isAbort = false;
				// Leading blank lines are skipped, so the first non-empty line decides delimiter
				// detection.
				string line = reader.ReadLine();
				while (line != null && line.Length == 0) {
					line = reader.ReadLine();
				}
				if (line != null) {
					if (DetectMBXDelimiter) {
						// Detection runs once, on the first non-empty line, and may replace
						// MBXDelimiter or MBXRegexDelimiter for this and later calls.
						DetectMBXRegexDelimiter(line);
					}
					// The plain delimiter is compared in lower case, because every line is lowered
					// before matching.
					string lowerDelimiter = MBXDelimiter.ToLower();
					Regex mbxDelimiter = MBXRegexDelimiter;
					string currentLine;
					do {
						string lowerLine = line.ToLower(CultureInfo.CurrentCulture);
						// A delimiter line ends the message gathered so far and is not itself part of
						// any message.
						if (IsMBXDelimiter(lowerLine, mbxDelimiter, lowerDelimiter)) {
							messageText = sb.ToString();
							// A delimiter at the very start of the file, or two in a row, gives an
							// empty buffer and produces no message or event.
							if (messageText.Length > 0) {
								Exception exc = null;
								MimeMessage msg = new MimeMessage();
								string filename = null;
								byte[] data = null;
								try {
									// Each message is named after the mailbox and its number; for
									// "inbox.mbx" the first is "inbox_0.eml".
									filename = string.Format(filenameFormat, messageNumber);
									msg.Filename = filename;
									msg.Parse(messageText, encoding);
									AddToReport(msg);
									// Data is set only after a successful load and report add, so it
									// is null for a message that failed.
									data = encoding.GetBytes(messageText);
								}
								catch (Exception exc2) {
									exc = exc2;
								}
								ProcessParse(filename, data, ref msg, ref exc, out isAbort);
								msg = null;
								if (isAbort) {
									break;
								}
								messageNumber++;
							}
							sb = new StringBuilder();
						}
						else {
							sb.Append(line);
							// Lines are rejoined with CRLF whatever line ending the file used, so each
							// message text ends with "\r\n".
							sb.Append("\r\n");
						}
						currentLine = reader.ReadLine();
						line = currentLine;
					} while (currentLine != null);
				}
				// The last message has no closing delimiter and is flushed here, unless a listener
				// cancelled.
				if (!isAbort) {
					messageText = sb.ToString();
					if (messageText.Length > 0) {
						MimeMessage msg = new MimeMessage();
						Exception exc = null;
						string filename = null;
						byte[] data = null;
						try {
							filename = string.Format(filenameFormat, messageNumber);
							msg.Filename = filename;
							msg.Parse(messageText, encoding);
							AddToReport(msg);
							data = encoding.GetBytes(messageText);
						}
						catch (Exception exc2) {
							exc = exc2;
						}
						ProcessParse(filename, data, ref msg, ref exc, out isAbort);
						msg = null;
						messageNumber++;
					}
				}
			}
			finally {
				// Closed also when ProcessParse rethrows a processing error.
				reader.Close();
			}
			reader = null;
		}
		/// <summary>
		/// Splits a mailbox type text file into separate message files written to the output directory.
		/// </summary>
		/// <param name="mailboxPath">Mailbox file to be split.</param>
		/// <param name="outputDirectory">Directory the message files are written to; created when missing.</param>
		/// <param name="encoding">Encoding used to read and write the files; the system default when null.</param>
		public void ExtractMBXFile(string mailboxPath, string outputDirectory, Encoding encoding) {
			if (encoding == null) {
				encoding = UnicodeEncoding.Default;
			}
			if (mailboxPath == null || mailboxPath.Trim().Length == 0) {
				throw new ArgumentNullException("mailboxPath", "Parameter 'mailboxPath' is null or empty.");
			}
			if (outputDirectory == null || outputDirectory.Trim().Length == 0) {
				throw new ArgumentNullException("outputDirectory", "Parameter 'outputDirectory' is null or empty.");
			}
			outputDirectory = outputDirectory.Trim();
			// The output directory is created before the mailbox is opened, so it exists even if
			// reading fails.
			if (!Directory.Exists(outputDirectory)) {
				Directory.CreateDirectory(outputDirectory);
			}
			var reader = new StreamReader(mailboxPath, encoding);
			try {
				int messageNumber = 0;
				string filenameFormat = Path.GetFileNameWithoutExtension(mailboxPath);
				filenameFormat += "_{0}.eml";
				string messageText;
				var sb = new StringBuilder();
				bool isAbort = false;
				string line = reader.ReadLine();
				while (line != null && line.Length == 0) {
					line = reader.ReadLine();
				}
				if (line != null) {
					if (DetectMBXDelimiter) {
						DetectMBXRegexDelimiter(line);
					}
					string lowerDelimiter = MBXDelimiter.ToLower();
					Regex mbxDelimiter = MBXRegexDelimiter;
					string currentLine;
					string filename;
					byte[] data;
					Exception exc;
					do {
						string lowerLine = line.ToLower(CultureInfo.CurrentCulture);
						if (IsMBXDelimiter(lowerLine, mbxDelimiter, lowerDelimiter)) {
							messageText = sb.ToString();
							if (messageText.Length > 0) {
								exc = null;
								filename = null;
								data = null;
								var msg = new MimeMessage();
								StreamWriter writer;
								try {
									filename = string.Format(filenameFormat, messageNumber);
									msg.Filename = filename;
									msg.Parse(messageText, encoding);
									writer = new StreamWriter(Path.Combine(outputDirectory, filename), false, encoding);
									writer.Write(messageText);
									writer.Flush();
									writer.Close();
								}
								catch (Exception exc2) {
									exc = exc2;
								}							
								// Data is never filled in this method, so listeners always receive
								// null data here.
								ProcessParse(filename, data, ref msg, ref exc, out isAbort);
								msg = null;
								if (isAbort) {
									break;
								}
								messageNumber++;
							}
							sb = new StringBuilder();
						}
						else {
							sb.Append(line);
							sb.Append("\r\n");
						}
						currentLine = reader.ReadLine();
						line = currentLine;
					} while (currentLine != null);
					if (!isAbort) {
						messageText = sb.ToString();
						if (messageText.Length > 0) {
							var msg = new MimeMessage();
							exc = null;
							filename = null;
							data = null;
							StreamWriter writer;
							try {
								filename = string.Format(filenameFormat, messageNumber);
								msg.Filename = filename;
								msg.Parse(messageText, encoding);
								writer = new StreamWriter(Path.Combine(outputDirectory, filename), false, encoding);
								writer.Write(messageText);
								writer.Flush();
								writer.Close();
							}
							catch (Exception exc2) {
								exc = exc2;
							}
							ProcessParse(filename, data, ref msg, ref exc, out isAbort);
							msg = null;
							messageNumber++;
						}
					}
				}
			}
			finally {
				// Closed also when ProcessParse rethrows a processing error.
				reader.Close();
			}
			reader = null;
		}
		private bool IsMBXDelimiter(string line, Regex delimRegex, string delimString) {
			if (delimRegex != null) {
				// A regex delimiter, when set, takes precedence over the plain string delimiter.
				return delimRegex.IsMatch(line);
			}
			else if (delimString != null) {
				// StartsWith here uses culture-sensitive comparison on already lowered text.
				return line.StartsWith(delimString);
			}
			return false;
		}
		private void DetectMBXRegexDelimiter(string line) {
			if (line == null) {
				return;
			}
			// Guard kept so the method does nothing when detection is switched off, even if called
			// directly.
			if (!DetectMBXDelimiter) {
				return;
			}
			string lowerLine = line.ToLower(CultureInfo.CurrentCulture);
			Regex mbxDelimiter = MBXRegexDelimiter;
			// An existing regex that already matches the first line is kept unchanged.
			if (mbxDelimiter == null || !mbxDelimiter.IsMatch(lowerLine)) {
				// The line is lowered, so these literals are compared in lower case.
				if (lowerLine.StartsWith("mailer-daemon")) {
					_mBXDelimiter = "From ";
					_mBXRegexDelimiter = null;
				}
				else if (lowerLine.StartsWith("from mailer-daemon")) {
					_mBXDelimiter = "From MAILER-DAEMON";
					_mBXRegexDelimiter = null;
				}
				else {
					Regex mailserver = _mBXRegexDelimiter_MailServer;
					// The built-in mail server pattern is used only when it matches the first
					// line; otherwise a line starting with "from" falls back to the plain "From"
					// prefix.
					if (mailserver.IsMatch(lowerLine)) {
						this.MBXRegexDelimiter = mailserver;
					}
					else if (lowerLine.StartsWith("from")) {
						// The trailing space keeps "From:" headers and text such as "fromage" from
						// matching.
						MBXDelimiter = "From ";
						_mBXRegexDelimiter = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Recursively gathers all the files in the path and all subdirectories.
		/// </summary>
		/// <param name="path">Directory to be examined.</param>
		/// <param name="files">Collection the found filenames are added to.</param>
		/// <param name="searchPattern">Pattern used to filter the files.</param>
		private void GetRecursiveFiles(string path, StringCollection files, string searchPattern) {
			if (searchPattern == null) {
				searchPattern = "*.eml";
			}
			// Files of a directory are added before its subdirectories are searched, so parent
			// entries come first.
			string[] currentFiles = Directory.GetFiles(path, searchPattern);
			files.AddRange(currentFiles);
			string[] dirs = Directory.GetDirectories(path);
			foreach (string str in dirs) {
				GetRecursiveFiles(str, files, searchPattern);
			}
		}
		/// <summary>
		/// Sets cancel from the listener's Cancel. A cancel returns at once and never rethrows;
		/// otherwise the stored exception is rethrown unless a listener cleared ThrowException.
		/// </summary>
		private void ProcessParse(string filename, byte[] data, ref MimeMessage message, ref Exception ex, out bool cancel) {
			// With no listener every processing error is rethrown, which stops the whole run.
			bool throwException = true;
			cancel = false;
			if (ParseMessage != null) {
				ParseMessageEventArgs args = new ParseMessageEventArgs(filename, message);
				args.Data = data;
				args.ProcessingException = ex;
				OnParseMessage(args);
				throwException = args.ThrowException;
				cancel = args.Cancel;
				if (args.Cancel) {
					cancel = true;
					return;
				}
			}
			if (throwException && ex != null) {
				// Rethrowing with throw ex resets the stack trace to this method.
				throw ex;
			}
		}
	}
	#endregion
}
