/*
 * Tests MimeReport, which turns parsed messages into rows of a DataSet table and writes them as
 * delimited text or XML, either held in memory or streamed. Each test builds its messages with
 * Sample, which wraps the shared multipart sample and sets a filename so the Filename column has a
 * known value. The first test fills rows in memory and checks the output options. The second
 * streams rows straight to a file or stream between InitializeReportStream and CloseReportStream.
 * The third checks that a ReportAddingRow handler can edit or cancel a row before it is stored.
 */
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace aspNetMime.Tests
{
	public class ReportTests : Licensed
	{
		/// <summary>
		/// Gives a fresh message on every call, so changing one message's filename leaves the
		/// others alone, and the Date can be compared against a second instance.
		/// </summary>
		private static MimeMessage Sample()
		{
			MimeMessage message = new MimeMessage(Samples.Multipart());
			message.Filename = "sample.eml";
			return message;
		}

		[Fact]
		public void AddsRowsAndWritesThemSeparatedOrAsXml()
		{
			MimeReport report = new MimeReport(true, true);
			report.AddToReport(Sample());
			DataRow row = report.BaseDataSet.Tables[0].Rows[0];
			// In the row, several To addresses are joined by a comma and CRLF, while the
			// value-separated output below shows them joined by a comma and a space.
			Assert.Equal("<bob@example.com>,\r\n\"Doe, Carl\" <carl@example.org>", row["To"]);
			Assert.Equal("\"Dee\" <dee@example.net>", row["CC"]);
			Assert.Equal("Grüße from the lab", row["Subject"]);
			Assert.Equal("\"Ann Lee\" <ann@example.com>", row["From"]);
			Assert.Equal("ann@reply.example.com", row["ReplyTo"]);
			Assert.Equal(1, row["AttachmentCount"]);
			Assert.Equal("data.bin", row["AttachmentNames"]);
			Assert.Equal("sample.eml", row["Filename"]);
			Assert.Equal(Sample().Date.ToString(), row["Date"]);

			string csv = report.ToString(MimeReportType.ValueSeparated);
			// The header row uses a fixed column order with ID first, and quotes inside a
			// qualified value are doubled, as in the From display name.
			Assert.StartsWith("\"ID\",\"From\",\"TO\",\"CC\",\"Subject\",\"Date\",\"ReplyTo\",\"AttachmentCount\",\"AttachmentNames\",\"Filename\"\r\n\"0\",\"\"\"Ann Lee\"\" <ann@example.com>\",", csv);
			Assert.Contains(",\"<bob@example.com>, \"\"Doe, Carl\"\" <carl@example.org>\",", csv);

			// Changing the delimiter, qualifier and header flag changes what the parameterless
			// ToString returns, which here is still value-separated text.
			report.IncludeColumnNames = false;
			report.ValueDelimiter = ";";
			report.ValueQualifier = "'";
			Assert.StartsWith("'0';'\"Ann Lee\" <ann@example.com>';", report.ToString());

			XmlDocument plain = new XmlDocument();
			plain.LoadXml(report.ToString(MimeReportType.Xml));
			Assert.Equal("data.bin", plain.SelectSingleNode("//MimeMessageTable/AttachmentNames").InnerText);
			// With IncludeColumnNames false the XML carries no inline schema element, and turning
			// it back on adds one.
			Assert.Null(plain.SelectSingleNode("//*[local-name()='schema']"));
			report.IncludeColumnNames = true;
			Assert.Contains("schema", report.ToString(MimeReportType.Xml));

			string folder = Samples.Folder();
			// Reading the saved file back into a plain DataSet shows the XML is a loadable DataSet
			// document.
			report.SaveToFile(Path.Combine(folder, "report.xml"), MimeReportType.Xml);
			DataSet loaded = new DataSet();
			loaded.ReadXml(Path.Combine(folder, "report.xml"));
			Assert.Equal("sample.eml", loaded.Tables[0].Rows[0]["Filename"]);
			report.SaveToFile(Path.Combine(folder, "report.csv"), MimeReportType.ValueSeparated);
			// Two non-empty lines are one header and one data row, since IncludeColumnNames was
			// set back to true before saving.
			Assert.Equal(2, File.ReadAllText(Path.Combine(folder, "report.csv"), Encoding.Default).Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries).Length);
		}

		[Fact]
		public void StreamsRowsToAPathOrAStreamInBothTypes()
		{
			string path = Path.Combine(Samples.Folder(), "log.csv");
			MimeReport csv = new MimeReport();
			csv.InitializeReportStream(path);
			csv.AddToReport(Sample());
			csv.AddToReport(Sample());
			csv.CloseReportStream();
			string[] lines = File.ReadAllText(path).Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
			// Three lines are the header and two rows, and the second row's ID is 1, so IDs count
			// from zero across the stream.
			Assert.Equal(3, lines.Length);
			Assert.StartsWith("\"1\",", lines[2]);
			// Streamed only: nothing is kept in memory.
			Assert.Empty(csv.BaseDataSet.Tables[0].Rows);

			MemoryStream stream = new MemoryStream();
			MimeReport xml = new MimeReport();
			// The type and the target stream are set before InitializeReportStream is called with
			// only an encoding.
			xml.Type = MimeReportType.Xml;
			xml.ReportStream = stream;
			xml.InitializeReportStream(Encoding.UTF8);
			xml.AddToReport(Sample());
			xml.CloseReportStream();
			XmlDocument doc = new XmlDocument();
			// Any leading byte order mark is trimmed so the string starts at the XML itself.
			doc.LoadXml(Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'));
			Assert.Equal("Grüße from the lab", doc.SelectSingleNode("/NewDataSet/MimeMessageTable/Subject").InnerText);
		}

		[Fact]
		public void ListenersEditAndCancelRows()
		{
			MimeReport report = new MimeReport(true, true);
			// A FormThread from the processor tests is assigned as the synchronizing object before
			// the handler is attached.
			report.SynchronizingObject = new ProcessorTests.FormThread();
			report.ReportAddingRow += (sender, e) => {
				if (e.MimeMessage.Filename == "skip.eml")
				{
					e.Cancel = true;
				}
				// The subject is edited even on the cancelled row, yet only one row remains, so
				// cancelling discards the row together with the edit.
				e.DataRow["Subject"] = "edited";
			};
			report.AddToReport(Sample());
			MimeMessage skipped = Sample();
			skipped.Filename = "skip.eml";
			report.AddToReport(skipped);
			Assert.Single(report.BaseDataSet.Tables[0].Rows);
			Assert.Equal("edited", report.BaseDataSet.Tables[0].Rows[0]["Subject"]);
		}
	}
}
