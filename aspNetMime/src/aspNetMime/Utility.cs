using System;
using System.IO;
using System.Text;
using System.Security;
using System.Text.RegularExpressions;
using aspNetMimeInternal;

namespace aspNetMime 
{	
	[ Serializable ]
	[CLSCompliant(true)]
	public class Utility 
	{
		/// <summary>
		/// Holds the 64 base64 symbols plus '=', so padding survives the filtering step.
		/// </summary>
		private static char[] base64Chars = new char[] { 'A','Q','g','w','B','R','h','x','C','S','i','y','D','T','j','z','E','U','k','0','F','V','l','1','G','W','m','2','H','X','n','3','I','Y','o','4','J','Z','p','5','K','a','q','6','L','b','r','7','M','c','s','8','N','d','t','9','O','e','u','+','P','f','v','/','='};
		private static char[] separators = new char[] { ',',';' };

		/// <summary>
		/// Not supported
		/// </summary>
		public Utility() { }

		/// <summary>
		///  Returns <strong>true</strong> if a valid QP encoded string, otherwise <strong>false</strong>
		/// </summary>
		/// <param name="qpContent">A string qp encoded content</param>
		/// <returns></returns>
		public static bool IsValidQP( string qpContent )
		{
  			return IsValidQP( qpContent, false );
		}

		/// <summary>
		///  Returns <strong>true</strong> if a valid QP encoded string, otherwise <strong>false</strong>
		/// </summary>
		/// <param name="qpContent">A string qp encoded content</param>
		/// <param name="ignoreCase">Ignore case</param>
		/// <returns></returns>
		public static bool IsValidQP( string qpContent, bool ignoreCase )
		{
			// Null, empty and whitespace-only input all count as valid.
			bool retVal = true;

			if ( qpContent == null )
                return retVal;

			if ( qpContent.Trim().Length == 0 )
				return retVal;

			RegexOptions ro = 0;
			if ( ignoreCase )
				ro = RegexOptions.IgnoreCase;

			// Only upper-case hex digits match unless ignoreCase is set, so "=3d" fails the
			// default check.
			Regex r = new Regex("^[0-9ABCDEF]{2}$", ro );

			// Soft line breaks are removed before scanning, so an '=' that ends a line is never
			// checked as an escape.
			qpContent = qpContent.Replace("=\r\n", string.Empty);
			qpContent = qpContent.Replace("=\r", string.Empty);
			qpContent = qpContent.Replace("=\n", string.Empty);

			int l = qpContent.Length;
			int i;
			for ( i = 0; i < l; i++ )
			{
				// An '=' with fewer than two characters after it is not checked, so a trailing "="
				// or "=A" still counts as valid.
				if ( qpContent[ i ] == '=' && (i + 3) <= l )
				{
					string testVal = qpContent.Substring( i + 1, 2);

					if (!r.IsMatch(testVal))
                        return false;
					
					else
						i += 2;
				}
			}
			
			return retVal;
		}

		/// <summary>
		/// Returns a decoded QP encoded string
		/// </summary>
		/// <param name="stringToDecode">A QP encoded string</param>
		/// <param name="charSet">A character set for converting the string</param>
		/// <returns></returns>
		public static string DecodeQP( 
			string stringToDecode, 
			string charSet ) 
		{
			Encoding e = GetEncoding(charSet);
			return DecodeQP(stringToDecode, e);
		}

		/// <summary>
		/// Returns a decoded QP encoded string
		/// </summary>
		/// <param name="stringToDecode">A QP encoded string</param>
		/// <param name="charSet">A character set for converting the string</param>
		/// <param name="ignoreCase">Ignore case</param>
		/// <returns></returns>
		public static string DecodeQP( 
			string stringToDecode, 
			string charSet, 
			bool ignoreCase ) 
		{
			Encoding e = GetEncoding(charSet);
			return DecodeQP(stringToDecode, e, ignoreCase);
		}

		/// <summary>
		/// Returns a decoded QP encoded string
		/// </summary>
		/// <param name="stringToDecode">A QP encoded string</param>
		/// <param name="encoding">An encoding requested</param>
		/// <returns></returns>
		public static string DecodeQP( 
			string stringToDecode, 
			Encoding encoding ) 
		{
			return DecodeQP(stringToDecode, encoding, false);
		}

		/// <summary>
		/// Returns a decoded QP encoded string
		/// </summary>
		/// <param name="stringToDecode">A QP encoded string</param>
		/// <param name="encoding">An encoding requested</param>
		/// <param name="ignoreCase">Ignore case</param>
		/// <returns></returns>
		public static string DecodeQP( 
			string stringToDecode, 
			Encoding encoding, 
			bool ignoreCase ) 
		{
			LicenseValidator.EnsureLicense( ref MimeMessage.LicenseCode );

			Byte[] tmpByteAry = new byte[1];

			RegexOptions ro = 0;
			if ( ignoreCase )
				ro = RegexOptions.IgnoreCase;

			Regex r = new Regex("^[0-9ABCDEF]{2}$", ro );

			// Soft line breaks must be gone before the scan, or the '=' would be read as the start
			// of an escape.
			stringToDecode = stringToDecode.Replace("=\r\n", string.Empty);
			stringToDecode = stringToDecode.Replace("=\r", string.Empty);
			stringToDecode = stringToDecode.Replace("=\n", string.Empty);

			int l = stringToDecode.Length;
			int i;
			MemoryStream ms = new MemoryStream();
			for ( i = 0; i < l; i++ )
			{
				// An '=' too near the end to hold two hex digits is treated as an ordinary
				// character.
				if ( stringToDecode[ i ] == '=' && (i + 3) <= l )
				{
					string testVal = stringToDecode.Substring(i + 1, 2);
					
					// When the two characters are not hex, nothing is written for them, but the
					// index still skips them below.
					if (r.IsMatch(testVal))
					{
						tmpByteAry[0] = Convert.ToByte( testVal, 16 );
						ms.WriteByte( tmpByteAry[0] );
					}

					i += 2;

				}
				else
				{
					try
					{
						// Each plain character is encoded alone, while escaped bytes go in raw, so
						// the stream can mix both.
						Byte[] b = encoding.GetBytes(stringToDecode.Substring(i, 1));
						ms.Write( b, 0, b.Length );
					}
					catch
					{
						// bad character; skip it
					}
				}
			}


			// now convert the bytes into a string...
			byte[] data = ms.ToArray();

			// All bytes are decoded together so that escaped multi-byte sequences join up. For
			// example, "=C3=A9" with UTF-8 gives a single 'é'.
			string retVal = encoding.GetString(data);
			
			return retVal;
		}

		/// <summary>
		/// Returns a decoded QP encoded string
		/// </summary>
		/// <param name="stringToDecode">A QP encoded string</param>
		/// <returns></returns>
		public static string DecodeQP( string stringToDecode ) 
		{
			return DecodeQP(stringToDecode, Encoding.UTF8);
		}

		/// <summary>
		/// Returns a decoded QP encoded string
		/// </summary>
		/// <param name="stringToDecode">A QP encoded string</param>
		/// <param name="ignoreCase">Ignore case</param>
		/// <returns></returns>
		public static string DecodeQP( string stringToDecode, bool ignoreCase ) 
		{
			return DecodeQP(stringToDecode, Encoding.UTF8, ignoreCase);
		}

		/// <summary>
		/// Decodes a base64 string
		/// </summary>
		/// <param name="stringToDecode">A base64-encoded string</param>
		/// <returns>A decoded base64 string as a byte[] array</returns>
		public static byte[] DecodeBase64( string stringToDecode ) 
		{
			byte[] result = null;

			if (stringToDecode != null) 
			{
				// Only CRLF pairs are removed here, so a lone '\n' or '\r' falls through to the
				// lenient decoders below.
				stringToDecode = stringToDecode.Replace("\r\n", string.Empty).Trim();
				// A trailing "====" is a whole block of padding that the strict decoder rejects,
				// so it is cut off first.
				if (stringToDecode.EndsWith("====")) 
				{
					stringToDecode = stringToDecode.Substring(0, (stringToDecode.Length - 4));
				}

				// Three decoders run in turn: strict first, then one that drops characters not in
				// the table, then one that decodes block by block and skips bad blocks.
				try 
				{
					result = Convert.FromBase64String( stringToDecode );
				} 
				catch 
				{
					// bad formatted stream
					// try to fix here...
					try
					{
						result = FromBase64CharArray( stringToDecode.ToCharArray() );
					}
					catch
					{
						try
						{
							result = DecodeBase64Bytes( stringToDecode );
						}
						catch (Exception e)
						{
							// Reached only when all three decoders fail. The message includes the
							// inner exception and the input.
							throw new Exception(StringDecoder.Decode("ᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓜᓝᓛᓒᓗᓐᒉᓒᓜᒉᓗᓘᓝᒉᓒᓗᒉᓊᒉᓌᓘᓛᓛᓎᓌᓝᒉᓋᓊᓜᓎᒟᒝᒉᓎᓗᓌᓘᓍᓎᓍᒉᓏᓘᓛᓖᓊᓝᒗᒉᓊᓜᓙᒷᓎᓝᒶᓒᓖᓎᒉᓑᓊᓜᒉᓝᓛᓒᓎᓍᒉᓝᓘᒉᓙᓊᓛᓜᓎᒉᓒᓝᒉᓝᓘᒉᓝᓑᓎᒉᓌᓕᓘᓜᓎᓜᓝᒉᓊᓕᓕᓘᓠᓊᓋᓕᓎᒉᓌᓑᓊᓛᓊᓌᓝᓎᓛᒑᓜᒒᒗᒉᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓠᓊᓜᒉᓛᓊᓒᓜᓎᓍᒉᓄ") + e.ToString() + StringDecoder.Decode("ᓆᑶᑳ") + stringToDecode);
						}
					}
				}
			}

			return result;
		}

		private static byte[] FromBase64CharArray(char[] chars) 
		{
			// clean the array first...
			char[] temp = new char[chars.Length];

			int x = 0;
            int i;
			for (i = 0; i < chars.Length; i++) 
			{
				char ch = chars[i];
				if ( Utility.IsBase64Char(ch) ) 
				{
					temp[x++] = ch;
				}
			}

			// Only the first x characters hold data. Everything after them is unused buffer.
			byte[] result = Convert.FromBase64CharArray(temp, 0, x);

			return result;
		}

		private static bool IsBase64Char(char c) 
		{
            int i;
			for (i = 0; i < base64Chars.Length; i++ ) 
			{
				if (c == base64Chars[i]) 
				{
					return true;
				}
			}
			return false;
		}

		// clean a base64 string
		internal static byte[] DecodeBase64Bytes( string base64String ) 
		{
			// create the memory stream
			System.IO.MemoryStream ms = new MemoryStream();

			WriteBase64Blocks( base64String, ms );
		
			// now convert the bytes into a byte array
			byte[] result = ms.ToArray();

			return result;
		}

		// clean a base64 string
		internal static void WriteBase64Blocks( string base64String, System.IO.Stream stream ) 
		{
			// this is a really ugly way to do this, but it will work....
			int theMod = ( base64String.Length % 4 );

			if ( theMod > 0 )
			{
				string append = new string('=', ( 4 - theMod ));
				base64String += append;
			}

			// now go through the string in chunks of 4...
			int i;
			for ( i = 0; i < base64String.Length; i += 4 )
			{
				string block = base64String.Substring( i, 4 );

				// A block that fails to decode is dropped without notice, so the output can be
				// shorter than the input suggests.
				try
				{
					Byte[] b = Convert.FromBase64String( block );
					stream.Write( b, 0, b.Length );
				}
				catch ( Exception )
				{
				}
			} // next
		}

		/// <summary>
		/// Decodes a base64 encoded string
		/// </summary>
		/// <param name="stringToDecode">An encoded string</param>
		/// <returns>An un-encoded string</returns>
		public static string FromBase64String( string stringToDecode ) 
		{
			// Encoding.Default depends on the machine's code page, so the same input can give
			// different text on different hosts.
			return FromBase64String(stringToDecode, Encoding.Default);
		}

		/// <summary>
		/// Decodes a base64 encoded string
		/// </summary>
		/// <param name="stringToDecode">An encoded string</param>
		/// <param name="charSet">A character set to convert the string to</param>
		/// <returns>An un-encoded string</returns>
		public static string FromBase64String( string stringToDecode , string charSet) 
		{
			Encoding e = GetEncoding(charSet);
			return FromBase64String(stringToDecode, e);
		}

		/// <summary>
		/// Decodes a base64 encoded string
		/// </summary>
		/// <param name="stringToDecode">An encoded string</param>
		/// <param name="encoding">An encoding to convert the string to</param>
		/// <returns>An un-encoded string</returns>
		public static string FromBase64String( string stringToDecode, Encoding encoding) 
		{
			// Null in gives null out, with no exception.
			if ( stringToDecode == null ) return null;

			Byte[] tempAry = DecodeBase64( stringToDecode );

			return encoding.GetString( tempAry );
		}

		/// <summary>
		/// Conversts an email date constructed in the RFCDAte format to a date
		///  YYYY-MM-DD HH:MM:SS [+1200][ (something in parens with -800)]
		/// </summary>
		/// <param name="emailDate">An Email Date to convert</param>
		/// <returns></returns>
		public static DateTime FromEmailDate( string emailDate )
		{
			return FromEmailDate( emailDate, TimeSpan.Zero );
		}


		/// <summary>
		/// Converts an email date constructed in the RFCDAte format to a date
		///  YYYY-MM-DD HH:MM:SS [+1200][ (something in parens with -800)]
		/// </summary>
		/// <param name="emailDate">An Email Date to convert</param>
		/// <param name="dateTimeOffset">this is the offset to the west of the date you want to convert to</param>
		/// <returns></returns>
		public static DateTime FromEmailDate( string emailDate, TimeSpan dateTimeOffset )
		{
			DateTime dt;
			
			LicenseValidator.EnsureLicense( ref MimeMessage.LicenseCode );

			// Example: Mon, 15 May 2006 06:07:12 +1200 (NZST)  
			//  => Mon, 15 May 2006 06:07:12 +1200

			emailDate = StripEmailDateOffsetAndTimeZone( emailDate.Trim() );


			//  +1200
			int i = emailDate.LastIndexOf(" ");

			// With no space there is no offset to split off, so the input is rejected.
			if ( i > 0 ) 
			{
				//   +1200
				string offsetValue = MimeHelper.DateOffsetToken( emailDate.Substring( i ) );
				string theDate = emailDate.Substring( 0, i );  

				try 
				{
					dt = DateTime.Parse( theDate ); 
				} 
				catch ( Exception e1 ) 
				{
					// try something else, we might have an offset that contains a plus char...
					DateTime dt2 = DateTime.MinValue;
					
					try
					{
						// The loose parser gets the whole string including the offset. Tokens it
						// cannot classify, such as "+1200", are ignored.
						dt2 = aspNetMime.Utility.ParseLooseDate( emailDate );
					}
					catch ( Exception e3 )
					{
						throw new MimeException(StringDecoder.Decode("ᒲᓗᓟᓊᓕᓒᓍᒉᒻᒯᒬᒉᒡᒛᒛᒉᒭᓊᓝᓎᒗᒉ") + e3.Message + " " + e1.Message );
					}

					// if DateTime.MinValue is returned, we failed....
					if ( dt2 == DateTime.MinValue )
					{
						throw new MimeException(StringDecoder.Decode("ᒲᓗᓟᓊᓕᓒᓍᒉᒻᒯᒬᒉᒡᒛᒛᒉᓎᓗᓝᓎᓛᓎᓍᒗᒉᒮᓛᓛᓘᓛᒉᓙᓊᓛᓜᓒᓗᓐᒉ") + theDate + StringDecoder.Decode("ᒗᒉᓄ") + e1.Message + StringDecoder.Decode("ᓆ") );
					}

					dt = dt2;
				}
				
				// The offset is applied with its sign reversed to get UTC. For example, 06:07
				// +1200 becomes 18:07 on the previous day.
				dt = aspNetMime.Utility.ApplyOffset( offsetValue, dt );

				// The local offset in force at the parsed date, so daylight saving is applied as of
				// that date.
				TimeSpan dateOffset =  GetOffset( dt );

				dt = dt + dateOffset;
			} 
			else 
			{
				throw new MimeException(StringDecoder.Decode("ᒲᓗᓟᓊᓕᓒᓍᒉᒻᒯᒬᒉᒡᒛᒛᒉᒭᓊᓝᓎᒉᓎᓗᓝᓎᓛᓎᓍᒗ"));
			}

			// The extra offset is added last, after the conversion to local time.
			if ( dateTimeOffset != TimeSpan.Zero )
			{
				dt = dt.Add( dateTimeOffset );
			}

			return dt;
		}

		/// <summary>
		/// Returns the GMT Offset for a Date String constructed in the RFC date format
		///  YYYY-MM-DD HH:MM:SS [+1200][ (something in parens with -800)]
		/// </summary>
		/// <param name="rfcDateString">An RFC Date to convert</param>
		/// <returns></returns>
		public static TimeSpan GMTOffset( string rfcDateString )
		{
			TimeSpan ts = TimeSpan.Zero;

			if ( rfcDateString == null || rfcDateString.Trim().Length == 0 )
				return ts;

			//  +1200
			int i = rfcDateString.LastIndexOf(" ");

			if ( i > 0 ) 
			{
				//   +1200
				string offsetValue = MimeHelper.DateOffsetToken( rfcDateString.Substring( i ) );

				// make sure we have an offset
				if ( offsetValue.Length == 5 )
				{
					// The sign is reversed. For example, "+0530" gives -05:30, the amount to add
					// to reach UTC.
					int multiplier = -1;
					if ( offsetValue[ 0 ] == '-' )
						multiplier = 1;
					
					// This throws FormatException if the digits are not numeric.
					int hourOffset = int.Parse( offsetValue.Substring(1, 2) ) * multiplier;
					int minutesOffset = int.Parse( offsetValue.Substring(3, 2) ) * multiplier;
					
					ts = new TimeSpan( hourOffset, minutesOffset, 0 );
				}
			}
			
			return ts;
		}


		/// <summary>
		/// Returns an encoding class based on a character Set parameter
		/// </summary>
		/// <param name="charSet">A character Set string</param>
		/// <returns>An Encoding class</returns>
		public static Encoding GetEncoding( string charSet )
		{
			return GetEncodingOrDefault( charSet, MimeMessage.DefaultEncoding );
		}

		internal static Encoding GetEncodingOrDefault( string charSet, Encoding encoding )
		{
			if ( charSet != null && charSet.Trim().Length > 0 )
			{
				try
				{
					// This tries the name first. If that fails, it strips a fixed prefix and tries
					// the rest as a numeric code page.
					encoding = Encoding.GetEncoding( charSet );
				}
				catch
				{
					try
					{
						charSet = charSet.ToLower();
						if ( charSet.StartsWith( StringDecoder.Decode("ᓌᓙ") ) )
						{
							charSet = charSet.Replace( StringDecoder.Decode("ᓌᓙ"), string.Empty );
						}

						int codePage = int.Parse( charSet );
						// Zero and negative numbers are ignored and keep the incoming default.
						if ( codePage > 0 )
						{
							encoding = Encoding.GetEncoding( codePage );
						}
					}
					catch
					{
					}
				}
			}

			// A null default passed in is replaced by MimeMessage.DefaultEncoding, so the result
			// is not null unless that is null too.
			if ( encoding == null )
			{
				encoding = MimeMessage.DefaultEncoding;
			}

			return encoding;
		}

		/// <summary>
		/// Converts an HTML-formatted parameter to a readable form parameter
		/// </summary>
		/// <param name="htmlContent">An HTML-formatted parameter</param>
		/// <returns>A readable text form</returns>
		public static string ConvertHtmlToText( string htmlContent ) 
		{
			return MimePart.StripHTMLTags( htmlContent );
		}
        
		/// <summary>
		/// Returns a base64 encoded string from a byte[] array
		/// </summary>
		/// <param name="data">A byte[] array</param>
		/// <returns>A base64 encoded string</returns>
		public static string EncodeBase64(byte[] data) 
		{
			return MimeHelper.ToBase64Lines( data );
		}

		/// <summary>
		/// Returns a base64 encoded string
		/// </summary>
		/// <param name="text">A string to be encoded to base64</param>
		/// <param name="charSet">A character set for conversion</param>
		/// <returns>A base64 encoded string</returns>
		public static string EncodeBase64( string text, string charSet )
		{
			return EncodeBase64(text, GetEncoding( charSet ) );
		}

		/// <summary>
		/// Returns a base64 encoded string
		/// </summary>
		/// <param name="text">A string to be encoded to base64</param>
		/// <param name="encoding">An encoding requested</param>
		/// <returns>A base64 encoded string</returns>
		public static string EncodeBase64( string text, Encoding encoding )
		{
			if ( encoding == null )
			{
				encoding = Encoding.Default;
			}

			byte[] tmpByte = encoding.GetBytes( text );
			
			return MimeHelper.ToBase64Lines( tmpByte );
		}


		/// <summary>
		/// Returns a QP encoded string
		/// </summary>
		/// <param name="text">A string to be converted</param>
		/// <param name="charSet">A character Set string</param>
		/// <returns>A QP encoded string</returns>
		public static string EncodeQP( string text, string charSet )
		{
			Encoding e = GetEncoding( charSet );
			// This overload wraps at 76, while the Encoding overload below wraps at 72.
			return MimeHelper.ToQuotedPrintable( text, e, 76 );
		}

		/// <summary>
		/// Returns a QP encoded string
		/// </summary>
		/// <param name="text">A string to convert</param>
		/// <param name="encoding">An encoding requested</param>
		/// <returns>A QP encoded string</returns>
		public static string EncodeQP( string text, Encoding encoding )
		{
			int maxLineLength = 72;
			return MimeHelper.ToQuotedPrintable( text, encoding, maxLineLength );
		}
        
		/// <summary>
		/// Returns a MimePartCollection containing embedded items...
		/// </summary>
		/// <param name="zippedMimePart">A MimePart containing a zipped attachment</param>
		/// <returns>A MimePartCollection for all of the zipped MimeParts</returns>
		public static MimePartCollection ZipToMimePartCollection( MimePart zippedMimePart ) 
		{
			
			MimePartCollection retVal = new MimePartCollection();

			if (zippedMimePart == null) 
			{
				return retVal;
			}

			System.IO.Stream zipStream = zippedMimePart.DataStream();

			if ( zipStream == null )
			{
				return retVal;
			}

			ZipArchiveReader zin = new ZipArchiveReader( zipStream );

			ZipEntry entry;
			while ( (entry = zin.GetNextEntry() ) != null ) 
			{
                
				entry.UpdateFileInfo();
				string fileName = System.IO.Path.GetFileName( entry.FileInformation.FullName );

				// Entries whose path has no file-name part, such as directory entries, are
				// skipped.
				if (fileName != string.Empty) 
				{
					// you have to read the entire binary for the entry...
					using ( MemoryStream ms = new MemoryStream() ) 
					{
						int size = 2048;
						byte[] data1 = new byte[2048];
                    
						while (true) 
						{
							// The entry is read in chunks until Read returns zero or less.
							size = zin.Read(data1, 0, data1.Length);
							if (size <= 0) 
							{
								break;
							}
							ms.Write(data1, 0, size);
						}

						// Rewound so CreateFromStream reads from the start, not from the end just
						// written.
						ms.Position = 0;
						MimePart mp = MimePart.CreateFromStream(ms, MimeEncoding.Base64);
						mp.Filename = fileName;
						mp.Name = fileName;
						mp.ContentTypeString = MimeHelper.ContentType( fileName );

						retVal.Add( mp );
					}
				}
			}

			return retVal;
		}

		internal static char[] GetSeparators()
		{
			return separators;
		}


		// these are private fuctions...

		private static DateTime ApplyOffset( string offset, DateTime dt ) 
		{
			
			try 
			{
				// Any offset that is not exactly five characters leaves the time unchanged.
				if ( offset.Length == 5 ) 
				{
					int multiplier = -1;
					if ( offset[0] == '-' ) 
					{
						multiplier = 1;
					}

					int hourOffset = int.Parse( offset.Substring( 1, 2 ) ) * multiplier;
					int minutesOffset = int.Parse( offset.Substring( 3, 2 ) ) * multiplier;

					// The sign is reversed as in GMTOffset, so a positive offset moves the time
					// earlier.
					dt = dt.AddMinutes( minutesOffset );
					dt = dt.AddHours( hourOffset );
				}
			} 
			catch ( Exception e ) 
			{
				throw new MimeException( StringDecoder.Decode("ᒲᓗᓟᓊᓕᓒᓍᒉᒻᒯᒬᒉᒡᒛᒛᒉᓝᓒᓖᓎᒉᓣᓘᓗᓎᒉᓘᓏᓏᓜᓎᓝᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒗᒉᓄ") + e.Message + StringDecoder.Decode("ᓆ") );
			}
			return dt;
		}

		private static string StripEmailDateOffsetAndTimeZone( string emailDate ) 
		{
			// Example: Mon, 15 May 2006 06:07:12 +1200 (NZST)  
			//  => Mon, 15 May 2006 06:07:12 +1200

			string startString = "(";
			string endString = ")";

			string retVal = emailDate;

			// This adds and subtracts the length of the one-character start string, so it equals
			// IndexOf, and is -1 when there is no '('.
			int startIndex = emailDate.IndexOf( startString ) + startString.Length - 1;
			int endIndex = emailDate.LastIndexOf( endString );

			int diff = endIndex - startIndex - 1;

			// do we have at least something in the parens?
			if (startIndex > -1 && endIndex > -1 && diff > 0)
			{
				retVal = emailDate.Substring( 0, startIndex ).Trim();
			}
	
			return retVal;
		}
        
		private static TimeSpan GetOffset( DateTime utcDate ) 
		{
			TimeZoneInfo tz = TimeZoneInfo.Local;
			TimeSpan dtOffset = tz.GetUtcOffset( DateTime.SpecifyKind( utcDate, DateTimeKind.Utc ) );
			return dtOffset;
		}

		// returns a DateTime from a loosely formatted date string, e.g.
		// Mon, 15 May 2006 06:07:12 +1200
		private static DateTime ParseLooseDate( string input ) 
		{
			// Tokens are classified in this order: time, month, day, year. Each slot takes the
			// first token that fits.
			string[] parts = Regex.Split( input, @"\s+" );

			// find the day...
			string theYear = string.Empty;
			string theMonth = string.Empty;
			string theDay = string.Empty;
			string theTime = string.Empty;
			string monthValue = string.Empty;
            
			int i;
			for ( i = 0; i < parts.Length; i++ )
			{
				string part = parts[ i ];
                
				if ( theTime == string.Empty && IsTime( part ) )
				{
					theTime = part;
				}
				else if ( theMonth == string.Empty && IsMonth( part.ToLower(), out monthValue ) ) 
				{
					theMonth = monthValue;
				}
				else if ( theDay == String.Empty && IsDay( part ) )
				{
					theDay = part;
				}
				else if ( theYear == string.Empty && IsYear( part ) ) 
				{
					theYear = part;
				}
			}

			DateTime retVal;
			try 
			{
				string dateFormat = StringDecoder.Decode("ᓤᒛᓦᒖᓤᒚᓦᒖᓤᒙᓦᒉᓤᒜᓦ");
				// If a slot was never filled, the empty value goes into the format and usually
				// makes the parse throw.
				retVal = DateTime.Parse( string.Format( dateFormat, theDay, theMonth, theYear, theTime ) );
			} 
			catch ( Exception e1 ) 
			{
				throw new MimeException(StringDecoder.Decode("ᒲᓗᓟᓊᓕᓒᓍᒉᒻᒯᒬᒉᒡᒛᒛᒉᓍᓊᓝᓎᒉᓠᓊᓜᒉᓏᓘᓞᓗᓍᒕᒉᓊᓗᓍᒉᓠᓊᓜᒉᓞᓗᓊᓋᓕᓎᒉᓝᓘᒉᓋᓎᒉᓙᓊᓛᓜᓎᓍᒗᒉᓄ") + e1.Message + StringDecoder.Decode("ᓆ") );
			}
			
			return retVal;
		}

		private static bool IsTime( string testFor ) 
		{
			// is it time?

			string timeFormat = StringDecoder.Decode("ᓅᓍᓅᓍᒣᓅᓍᓅᓍᒣᓅᓍᓅᓍ");

			bool retVal = Regex.IsMatch( testFor, timeFormat );

			return retVal;
		}

		private static bool IsYear( string testFor )
		{
			// is it a year?
			bool retVal = false;
			
			if (testFor.Length == 4 && IsSomeSortOfNumber( testFor ) )
			{
				int tens = int.Parse( testFor.Substring(0, 2));
				// Only years whose first two digits are above 18 qualify, so the earliest is 1900.
				if ( tens > 18 )
				{
					retVal = true;
				}
			}

			return retVal;
		}

		private static bool IsDay( string testFor )
		{
			// is it a day?
			bool retVal = false;

			if ( testFor.Length == 1 || testFor.Length == 2 )
			{
				retVal = IsSomeSortOfNumber( testFor );
			}

			return retVal;
		}

		private static bool IsSomeSortOfNumber( string testFor )
		{
			bool hasPeriod = false;
            int i;
			for( i=0 ; i < testFor.Length ; i++ )
			{
				// At most one '.' is allowed. Digits are tested with char.IsNumber, which accepts
				// Unicode numerals as well as ASCII digits.
				if ( testFor[ i ] == '.' )
				{
					if ( hasPeriod == true ) 
					{
						return false;
					}
	
					hasPeriod = true;
				}
				else if ( !char.IsNumber( testFor[ i ] ) ) 
				{
					return false;
				}
			}

			return true;
		}

		private static bool IsMonth( string testFor, out string month ) 
		{
			// is it a month?
			bool retVal = false;
			string res = string.Empty;
			
			switch ( testFor ) 
			{
				case "jan":
					retVal = true;
					res = "1";
					break;	
				case "feb":
					retVal = true;
					res = "2";
					break;	
				case "mar":
					retVal = true;
					res = "3";
					break;	
				case "apr":
					retVal = true;
					res = "4";
					break;	
				case "may":
					retVal = true;
					res = "5";
					break;	
				case "jun":
					retVal = true;
					res = "6";
					break;	
				case "jul":
					retVal = true;
					res = "7";
					break;	
				case "aug":
					retVal = true;
					res = "8";
					break;	
				case "sep":
					retVal = true;
					res = "9";
					break;	
				case "oct":
					retVal = true;
					res = "10";
					break;	
				case "nov":
					retVal = true;
					res = "11";
					break;	
				case "dec":
					retVal = true;
					res = "12";
					break;	
				default:
					retVal = false;
					res = string.Empty;
					break;	
			}

			month = res;

			return retVal;
		}
	}
}
