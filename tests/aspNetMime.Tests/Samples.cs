using System;
using System.IO;
using System.Text;

namespace aspNetMime.Tests
{
	/// <summary>
	/// Messages and files made in code for the tests.
	/// </summary>
	internal static class Samples
	{
		internal static readonly byte[] Binary = { 0, 1, 2, 127, 128, 200, 255, 13, 10, 45, 45 };

		/// <summary>
		/// multipart/mixed with a preamble, a multipart/alternative (quoted-printable UTF-8 text,
		/// base64 ISO-8859-1 HTML), an inline image with a Content-ID and a binary attachment.
		/// </summary>
		internal static string Multipart()
		{
			return "From: \"Ann Lee\" <ann@example.com>\r\n" +
				"To: bob@example.com, \"Doe, Carl\" <carl@example.org>\r\n" +
				"CC: Dee <dee@example.net>\r\n" +
				"Reply-To: ann@reply.example.com\r\n" +
				"Subject: =?utf-8?Q?Gr=C3=BC=C3=9Fe?= from\r\n the lab\r\n" +
				"Date: Mon, 15 May 2006 06:07:12 +1200\r\n" +
				"MIME-Version: 1.0\r\n" +
				"Content-Type: multipart/mixed; boundary=\"outer\"\r\n" +
				"\r\n" +
				"This is a multi-part message.\r\n" +
				"--outer\r\n" +
				"Content-Type: multipart/alternative; boundary=\"inner\"\r\n" +
				"\r\n" +
				"--inner\r\n" +
				"Content-Type: text/plain; charset=utf-8\r\n" +
				"Content-Transfer-Encoding: quoted-printable\r\n" +
				"\r\n" +
				"Gr=C3=BC=C3=9Fe, this line is soft=\r\n broken.\r\n" +
				"--inner\r\n" +
				"Content-Type: text/html; charset=iso-8859-1\r\n" +
				"Content-Transfer-Encoding: base64\r\n" +
				"\r\n" +
				Convert.ToBase64String(Encoding.GetEncoding("iso-8859-1").GetBytes("<html><body><p>Caf\u00e9 <b>au lait</b></p></body></html>")) + "\r\n" +
				"--inner--\r\n" +
				"--outer\r\n" +
				"Content-Type: image/png\r\n" +
				"Content-ID: <logo@lab>\r\n" +
				"Content-Disposition: inline; filename=\"logo.png\"\r\n" +
				"Content-Transfer-Encoding: base64\r\n" +
				"\r\n" +
				"iVBORw0KGgo=\r\n" +
				"--outer\r\n" +
				"Content-Type: application/octet-stream; name=\"data.bin\"\r\n" +
				"Content-Disposition: attachment; filename=\"data.bin\"\r\n" +
				"Content-Transfer-Encoding: base64\r\n" +
				"\r\n" +
				Convert.ToBase64String(Binary) + "\r\n" +
				"--outer--\r\n" +
				"epilogue\r\n";
		}

		/// <summary>
		/// A new empty folder under the system's temporary folder.
		/// </summary>
		internal static string Folder()
		{
			string path = Path.Combine(Path.GetTempPath(), "aspNetMime-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
