/*
 * Tests MessageProcessor over folders, file lists and mailbox files. It checks which files are
 * picked up and the ParseMessage event raised per message with its file name, data, parsed message
 * and error. It also checks how a listener's ThrowException and Cancel change the run, delimiter
 * detection for three mailbox styles, and extraction to numbered .eml files. Events are raised
 * through an ISynchronizeInvoke in the last test. Message builds a small message whose number
 * appears in the sender, subject and body.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Xunit;

namespace aspNetMime.Tests
{
	public class ProcessorTests : Licensed
	{
		private static string Message(int number)
		{
			return "From: sender" + number + "@example.com\r\nTo: to@example.com\r\nSubject: message " + number +
				"\r\nDate: Tue, 16 May 2006 10:00:00 +0000\r\n\r\nbody " + number + "\r\n";
		}

		[Fact]
		public void ProcessesADirectoryIntoTheReportAndRaisesAnEventPerFile()
		{
			string folder = Samples.Folder();
			// The subfolder and the .txt file check recursion and the file pattern.
			Directory.CreateDirectory(Path.Combine(folder, "sub"));
			File.WriteAllText(Path.Combine(folder, "a.eml"), Message(1));
			File.WriteAllText(Path.Combine(folder, "b.eml"), Message(2));
			File.WriteAllText(Path.Combine(folder, "skip.txt"), Message(3));
			File.WriteAllText(Path.Combine(folder, "sub", "c.eml"), Message(4));

			MessageProcessor processor = new MessageProcessor();
			processor.Report = new MimeReport(true, true);
			List<ParseMessageEventArgs> events = new List<ParseMessageEventArgs>();
			processor.ParseMessage += (sender, e) => events.Add(e);

			processor.ProcessDirectory(folder);
			// By default only *.eml files at the top level are read: two events.
			Assert.Equal(2, events.Count);
			processor.ProcessDirectory(folder, true);
			// Events accumulate across runs; the recursive run reads three .eml files including
			// sub/c.eml, giving 2 + 3 = 5.
			Assert.Equal(5, events.Count);
			processor.ProcessDirectory(folder, "*.txt");
			// The *.txt pattern adds skip.txt, giving 6.
			Assert.Equal(6, events.Count);

			ParseMessageEventArgs last = events[5];
			Assert.Equal(Path.Combine(folder, "skip.txt"), last.Filename);
			Assert.Equal(last.Filename, last.MimeMessage.Filename);
			Assert.Equal("message 3", last.MimeMessage.Subject.Value);
			// Data holds the raw file bytes.
			Assert.Equal(Encoding.ASCII.GetBytes(Message(3)), last.Data);
			Assert.Null(last.ProcessingException);
			Assert.Contains(events, e => e.MimeMessage.Subject.Value == "message 4");
			// The report gets one row per message over all three runs: 2 + 3 + 1 = 6.
			Assert.Equal(6, processor.Report.BaseDataSet.Tables[0].Rows.Count);
		}

		[Fact]
		public void RethrowsErrorsUnlessTheListenerClearsThrowExceptionAndStopsOnCancel()
		{
			string folder = Samples.Folder();
			string good = Path.Combine(folder, "good.eml");
			File.WriteAllText(good, Message(1));
			// The missing file comes first, so the run fails before the good files are read.
			string[] files = { Path.Combine(folder, "missing.eml"), good, good };

			MessageProcessor silent = new MessageProcessor();
			// With no listener, the FileNotFoundException propagates at once.
			Assert.Throws<FileNotFoundException>(() => silent.ProcessFiles(files));

			MessageProcessor processor = new MessageProcessor();
			List<ParseMessageEventArgs> events = new List<ParseMessageEventArgs>();
			processor.ParseMessage += (sender, e) => events.Add(e);
			Assert.Throws<FileNotFoundException>(() => processor.ProcessFiles(files));
			// The listener receives one event carrying the error, and the processor then rethrows
			// it.
			Assert.Single(events);
			Assert.IsType<FileNotFoundException>(events[0].ProcessingException);

			events.Clear();
			MessageProcessor tolerant = new MessageProcessor();
			// Clearing ThrowException lets the run continue, so all three files raise events and
			// the failed one has null Data.
			tolerant.ParseMessage += (sender, e) => { e.ThrowException = false; events.Add(e); };
			tolerant.ProcessFiles(files);
			Assert.Equal(3, events.Count);
			Assert.Null(events[0].Data);
			Assert.Equal("message 1", events[2].MimeMessage.Subject.Value);

			events.Clear();
			MessageProcessor cancelling = new MessageProcessor();
			// Setting Cancel in the first event ends the run after that file, and the error is not
			// rethrown.
			cancelling.ParseMessage += (sender, e) => { e.Cancel = true; events.Add(e); };
			cancelling.ProcessFiles(files);
			Assert.Single(events);
		}

		[Fact]
		public void ProcessesAndExtractsAMailbox()
		{
			string folder = Samples.Folder();
			string mailbox = Path.Combine(folder, "inbox.mbx");
			// A blank line comes before the first delimiter, and each delimiter line opens a
			// message.
			File.WriteAllText(mailbox, "\r\nFrom MAILER-DAEMON Mon May 15 06:07:12 2006\r\n" + Message(1) +
				"From MAILER-DAEMON Mon May 15 06:07:13 2006\r\n" + Message(2) +
				"From MAILER-DAEMON Mon May 15 06:07:14 2006\r\n" + Message(3));

			MessageProcessor processor = new MessageProcessor();
			processor.DetectMBXDelimiter = true;
			List<ParseMessageEventArgs> events = new List<ParseMessageEventArgs>();
			processor.ParseMessage += (sender, e) => events.Add(e);
			processor.ProcessMBXFile(mailbox);
			// The detected delimiter is the leading "From MAILER-DAEMON" without the rest of the
			// line.
			Assert.Equal("From MAILER-DAEMON", processor.MBXDelimiter);
			Assert.Equal(3, events.Count);
			Assert.Equal("message 2", events[1].MimeMessage.Subject.Value);
			// The delimiter line is not part of a message, so the last body runs to the end of the
			// file with its line break.
			Assert.Equal("body 3\r\n", events[2].MimeMessage.RawText);
			// Messages are named from the mailbox file name with a zero-based index, so the second
			// is inbox_1.eml.
			Assert.Equal("inbox_1.eml", events[1].Filename);

			string output = Path.Combine(folder, "out");
			// Each message is written without its delimiter line, and the run works here without
			// DetectMBXDelimiter being set.
			new MessageProcessor().ExtractMBXFile(mailbox, output, Encoding.ASCII);
			string[] files = Directory.GetFiles(output);
			Array.Sort(files);
			Assert.Equal(3, files.Length);
			Assert.Equal(Message(1), File.ReadAllText(Path.Combine(output, "inbox_0.eml")));
			Assert.Equal(Message(3), File.ReadAllText(Path.Combine(output, "inbox_2.eml")));
		}

		[Fact]
		public void DetectsAPlainFromDelimiterAndReportsEachMailboxMessageByName()
		{
			string mailbox = Path.Combine(Samples.Folder(), "tb.mbx");
			// The "From - " delimiter must be told apart from the "From:" headers and the body
			// line "fromage".
			File.WriteAllText(mailbox, "From - Mon Dec 14 10:00:00 2026\r\nFrom: ann@example.com\r\nSubject: one\r\n\r\nfromage\r\n" +
				"From - Mon Dec 14 10:00:01 2026\r\nFrom: bob@example.com\r\nSubject: two\r\n\r\nbody\r\n");
			MessageProcessor processor = new MessageProcessor();
			processor.DetectMBXDelimiter = true;
			processor.Report = new MimeReport(true, true);
			processor.ProcessMBXFile(mailbox);
			System.Data.DataRowCollection rows = processor.Report.BaseDataSet.Tables[0].Rows;
			Assert.Equal(2, rows.Count);
			// The From column holds the address in angle brackets, and Filename uses the mailbox
			// name with a zero-based index.
			Assert.Equal("<ann@example.com>", rows[0]["From"]);
			Assert.Equal("<bob@example.com>", rows[1]["From"]);
			Assert.Equal("tb_0.eml", rows[0]["Filename"]);
			Assert.Equal("tb_1.eml", rows[1]["Filename"]);
		}

		/// <summary>
		/// Like a form on its own thread: Invoke runs the delegate while the caller waits, and
		/// BeginInvoke returns before the delegate has run (here it never runs).
		/// </summary>
		internal class FormThread : ISynchronizeInvoke
		{
			/// <summary>
			/// Always true, so the processor must pass each event through this object.
			/// </summary>
			public bool InvokeRequired { get { return true; } }
			/// <summary>
			/// Never runs the delegate, so if the processor used BeginInvoke, no handler would run
			/// and count would stay zero.
			/// </summary>
			public IAsyncResult BeginInvoke(Delegate method, object[] args) { return null; }
			public object EndInvoke(IAsyncResult result) { return null; }
			/// <summary>
			/// Runs the handler before returning, so changes it makes to the event arguments are
			/// visible when Invoke returns.
			/// </summary>
			public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
		}

		[Fact]
		public void DetectsAMailServerDelimiterAndRaisesEventsThroughTheSynchronizingObject()
		{
			string mailbox = Path.Combine(Samples.Folder(), "server.mbx");
			File.WriteAllText(mailbox, "From ann@example.com Mon May 15 06:07:12 2006\r\n" + Message(1) +
				"From bob@example.org Mon May 15 06:07:13 2006\r\n" + Message(2));
			MessageProcessor processor = new MessageProcessor();
			processor.DetectMBXDelimiter = true;
			processor.SynchronizingObject = new FormThread();
			int count = 0;
			processor.ParseMessage += (sender, e) => count++;
			processor.ProcessMBXFile(mailbox, Encoding.ASCII);
			// With a different sender on each delimiter line, detection yields a
			// regular-expression delimiter.
			Assert.NotNull(processor.MBXRegexDelimiter);
			Assert.Equal(2, count);
			// The handler has run before the processor reads its Cancel back.
			processor.ParseMessage += (sender, e) => e.Cancel = true;
			processor.ProcessMBXFile(mailbox, Encoding.ASCII);
			// Both handlers run for the first message and the second sets Cancel, so the run stops
			// after one message and count rises from 2 to 3.
			Assert.Equal(3, count);
		}
	}
}
