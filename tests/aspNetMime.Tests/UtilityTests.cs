/*
 * Tests the static Utility helpers for quoted-printable and base64 encoding, email date parsing
 * and offsets, charset lookup and HTML-to-text conversion. Each helper is tried with a charset
 * name and with an Encoding object, and checked for round trips and for malformed input. The date
 * test changes TZ and restores it in a finally block, clearing cached zone data both times so the
 * change takes effect and does not reach other tests.
 */
using System;
using System.Text;
using Xunit;

namespace aspNetMime.Tests
{
	public class UtilityTests : Licensed
	{
		[Fact]
		public void QuotedPrintableRoundTripsAndWrapsLines()
		{
			// Non-ASCII letters, an equals sign, a space before CRLF, a 100-character run and a
			// trailing tab together reach every escaping rule.
			string text = "Grüße = Straße \r\n" + new string('x', 100) + "\t";
			string encoded = Utility.EncodeQP(text, "utf-8");
			// Each UTF-8 byte becomes its own =XX escape and the equals sign becomes =3D. The
			// space before the line break is written as =20 so it is not lost as trailing
			// whitespace.
			Assert.StartsWith("Gr=C3=BC=C3=9Fe =3D Stra=C3=9Fe=20\r\n", encoded);
			Assert.EndsWith("=09", encoded);
			// The 100 x's force soft line breaks, and every line must stay within 76 characters.
			foreach (string line in encoded.Split(new[] { "\r\n" }, StringSplitOptions.None))
			{
				Assert.True(line.Length <= 76);
			}
			Assert.True(Utility.IsValidQP(encoded));
			Assert.Equal(text, Utility.DecodeQP(encoded, "utf-8"));
			Assert.Equal(text, Utility.DecodeQP(Utility.EncodeQP(text, Encoding.UTF8), Encoding.UTF8));

			// Lower-case escapes are valid and decoded only when case is ignored.
			Assert.False(Utility.IsValidQP("caf=c3=a9"));
			Assert.True(Utility.IsValidQP("caf=c3=a9", true));
			Assert.Equal("café", Utility.DecodeQP("caf=c3=a9", "utf-8", true));
			// Without ignoring case the lower-case escapes are dropped from the result, leaving
			// caf.
			Assert.Equal("caf", Utility.DecodeQP("caf=c3=a9", "utf-8", false));
			Assert.False(Utility.IsValidQP("bad=ZZ"));
		}

		[Fact]
		public void Base64EncodesInLinesAndDecodesBadInput()
		{
			byte[] data = new byte[100];
			for (int i = 0; i < data.Length; i++)
			{
				// i * 7 wraps past 255 when cast to byte, so i = 37 gives 259 and stores 3.
				data[i] = (byte)(i * 7);
			}
			string encoded = Utility.EncodeBase64(data);
			// 100 bytes make 34 groups of 3, or 136 base64 characters, so the output is split and
			// the first CRLF follows 76 characters.
			Assert.Equal(76, encoded.IndexOf("\r\n"));
			Assert.Equal(data, Utility.DecodeBase64(encoded));
			Assert.Equal("Grüße", Utility.FromBase64String(Utility.EncodeBase64("Grüße", "utf-8"), "utf-8"));
			Assert.Equal("Grüße", Utility.FromBase64String(Utility.EncodeBase64("Grüße", Encoding.UTF8), Encoding.UTF8));
			// Characters outside the base64 alphabet are dropped.
			Assert.Equal(Encoding.ASCII.GetBytes("hello"), Utility.DecodeBase64("aGVs*bG8=\n"));
			// Null input returns null instead of throwing.
			Assert.Null(Utility.DecodeBase64(null));
		}

		[Fact]
		public void ReadsEmailDatesAndOffsets()
		{
			// +1200 is twelve hours ahead of GMT, so 06:07:12 on 15 May is 18:07:12 on 14 May UTC.
			// Subtracting the machine's UTC offset turns the local result back to UTC, and the
			// zone name in parentheses is ignored.
			DateTime local = Utility.FromEmailDate("Mon, 15 May 2006 06:07:12 +1200 (NZST)");
			Assert.Equal(new DateTime(2006, 5, 14, 18, 7, 12), local - TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));
			// -0530 adds five and a half hours, giving 11:37:12 UTC, and the weekday may be left
			// out.
			DateTime west = Utility.FromEmailDate("15 May 2006 06:07:12 -0530");
			Assert.Equal(new DateTime(2006, 5, 15, 11, 37, 12), west - TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));
			// The result is the correction needed to reach GMT, the negation of the written zone:
			// +1200 gives -12 hours and -0530 gives +5:30.
			Assert.Equal(new TimeSpan(-12, 0, 0), Utility.GMTOffset("Mon, 15 May 2006 06:07:12 +1200"));
			Assert.Equal(new TimeSpan(5, 30, 0), Utility.GMTOffset("Mon, 15 May 2006 06:07:12 -0530"));
			Assert.Equal(TimeSpan.Zero, Utility.GMTOffset("Mon, 15 May 2006 06:07:12 GMT"));
			// Text that is not a date throws MimeException.
			Assert.Throws<MimeException>(() => Utility.FromEmailDate("nonsense"));

			// Local time takes the offset in force at the date itself, summer or winter.
			string zone = Environment.GetEnvironmentVariable("TZ");
			try
			{
				Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
				TimeZoneInfo.ClearCachedData();
				// Noon UTC is 14:00 in July, two hours ahead, but 13:00 in December, one hour
				// ahead.
				Assert.Equal(new DateTime(2026, 7, 15, 14, 0, 0), Utility.FromEmailDate("Wed, 15 Jul 2026 12:00:00 +0000"));
				Assert.Equal(new DateTime(2026, 12, 15, 13, 0, 0), Utility.FromEmailDate("Tue, 15 Dec 2026 12:00:00 +0000"));
			}
			finally
			{
				// The previous TZ value is restored, and the cache is cleared again so later tests
				// see the original zone.
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void FindsEncodingsAndConvertsHtml()
		{
			Assert.Equal(Encoding.UTF8.CodePage, Utility.GetEncoding("utf-8").CodePage);
			// A cp-prefixed name, a bare code page number and a charset name are all accepted. An
			// unknown name or null falls back to MimeMessage.DefaultEncoding.
			Assert.Equal(1252, Utility.GetEncoding("cp1252").CodePage);
			Assert.Equal(28591, Utility.GetEncoding("28591").CodePage);
			Assert.Equal(MimeMessage.DefaultEncoding, Utility.GetEncoding("no-such-charset"));
			Assert.Equal(MimeMessage.DefaultEncoding, Utility.GetEncoding(null));

			// Scripts go with their content; tags, line breaks and entities become single spaces.
			Assert.Equal("Hello World more", Utility.ConvertHtmlToText("<html><script>var x;</script><p>Hello\r\n<b>World</b></p> &amp; more</html>"));
		}
	}
}
