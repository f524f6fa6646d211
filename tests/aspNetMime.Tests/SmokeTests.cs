using System.IO;
using System.Text;
using Xunit;

namespace aspNetMime.Tests
{
	public class SmokeTests : Licensed
	{
		[Fact]
		public void Parses()
		{
			string text = "From: \"Ann Lee\" <ann@example.com>\r\nTo: bob@example.com, \"Doe, Carl\" <carl@example.org>\r\nSubject: Hi\r\nDate: Mon, 15 May 2006 06:07:12 +1200\r\nContent-Type: multipart/mixed; boundary=\"XX\"\r\n\r\npre\r\n--XX\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\nh=C3=A9llo\r\n--XX\r\nContent-Type: application/octet-stream; name=\"a.bin\"\r\nContent-Transfer-Encoding: base64\r\nContent-Disposition: attachment; filename=\"a.bin\"\r\n\r\nAAECAw==\r\n--XX--\r\nepilogue\r\n";
			MimeMessage m = new MimeMessage(text);
			System.Console.WriteLine(m.Subject.Value + "|" + m.From + "|" + m.To.Count + "|" + m.To + "|" + m.Date + "|" + m.MimeParts.Count + "|" + m.Preamble);
			foreach (MimePart p in m.RetrieveAllParts()) System.Console.WriteLine(p.ContentTypeString + "|" + p.DecodedText() + "|" + p.AttachmentName() + "|" + string.Join(",", p.Data()));
			MimeMessage m2 = new MimeMessage(); m2.Parse(new MemoryStream(Encoding.ASCII.GetBytes(text)));
			System.Console.WriteLine(m2.Subject.Value + "|" + m2.From + "|" + m2.To.Count + "|" + m2.Date + "|" + m2.MimeParts.Count + "|" + m2.Preamble);
			foreach (MimePart p in m2.RetrieveAllParts()) System.Console.WriteLine(p.ContentTypeString + "|" + p.DecodedText() + "|" + p.AttachmentName() + "|" + string.Join(",", p.Data()));
			System.Console.WriteLine(m2.ToString());
		}
	}
}
