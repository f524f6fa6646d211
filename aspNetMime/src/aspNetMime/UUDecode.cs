using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using aspNetMimeInternal;

namespace aspNetMime
{
	/// <summary>
	/// Class containing methods for Decoding UUEncoded Emails
	/// </summary>
	public class UUDecode
	{
		private static Regex beginLineRegex = new Regex(StringDecoder.Decode("ᓇᓋᓎᓐᓒᓗᓅᓜᒔᒑᒨᒥᓙᓎᓛᓖᓒᓜᓜᓒᓘᓗᓜᒧᓅᓍᒔᒒᓅᓜᒔᒑᒨᒥᓏᓒᓕᓎᓗᓊᓖᓎᒧᒗᒔᒨᒒᓅᓜᒓᒍ"), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

		StringBuilder sb = new StringBuilder();
		MimePartCollection mimeParts;

		/// <summary>
		/// Returns any non-decodable contents
		/// </summary>
		public string RemainingContents
		{
			get
			{
				return sb.ToString();
			}
		}

		/// <summary>
		/// Returns a collection of decoded UU encoded files
		/// </summary>
		public MimePartCollection DecodedParts
		{
			get
			{
				return mimeParts;
			}
		}

		/// <summary>
		/// Initializes an instance of the UUDecode class
		/// </summary>
		public UUDecode()
		{
			
		}	

		/// <summary>
		/// Decodes a uuencoded file
		/// </summary>
		/// <param name="path">The path of a file to decode</param>
		public void ParseFile( string path )
		{
			if ( path == null || path.Length == 0 )
			{
				throw new ArgumentNullException("path", StringDecoder.Decode("ᓙᓊᓝᓑᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
			}

			StreamReader sr = new StreamReader( path );
			
			ParseStream( sr );

			sr.Close();
		}

		/// <summary>
		/// Decodes a string contents as UU Encoded...
		/// </summary>
		/// <param name="contents">The contents to decode</param>
		public void ParseString( string contents ) 
		{
			if ( contents == null || contents.Length == 0 )
			{
				return;
			}

			byte[] tempBytes = Encoding.UTF8.GetBytes( contents );

			MemoryStream ms = new MemoryStream( tempBytes );

			ParseStream( ms );

			ms.Close();
		}

		/// <summary>
		/// Decodes a stream as uuEncoded
		/// </summary>
		/// <param name="stream">The stream to decode</param>
		public void ParseStream( Stream stream ) 
		{
			StreamReader sr = new StreamReader( stream );
			
			ParseStream( sr );

			sr.Close();
		}

		private void ParseStream( StreamReader reader ) 
		{
			// The leftover text is reset on each parse, but decoded parts build up across calls on
			// the same instance.
			sb = new StringBuilder();
			
			if ( mimeParts == null ) 
			{
				mimeParts = new MimePartCollection();
			}		

			string line = reader.ReadLine();

			MemoryStream tempStream = new MemoryStream();

			while ( line != null ) 
			{
				Match m = beginLineRegex.Match( line );

				if ( m.Length > 0 ) 
				{
					// sweet!
					string fileName = m.Groups["filename"].Value;
					string permissions = m.Groups["permissions"].Value;

					bool keepGoing = true;

					while ( keepGoing ) 
					{
						line = reader.ReadLine();

						if ( line == null )
						{
							break;
						}
							

						// Blank lines inside a block are skipped. Only the end line itself, "end" in
						// any case with blanks around it, closes the block.
						if ( line.Length == 0 ) continue;
						
						if ( line.Trim().ToLower() == "end" )
						{
							keepGoing = false;
							break;
						}
							

						byte[] b = System.Text.Encoding.ASCII.GetBytes( line );

						// The first character gives the byte count for the line. For example, 'M'
						// (77) gives 45, and '`' gives 0.
						int lineLength = DecodeChar( b[ 0 ] );

						// take four bytes at a time
						//  convert each of those to six bit bytes
						//  re-combine to form 3 8-bit bytes
						//  write that to stream...

						int a = 0;
						int x = 1;
						while ( a < lineLength && x < b.Length ) 
						{
							byte[] group = new byte[ 4 ] { 32, 32, 32, 32 };

							group[ 0 ] = b[ x ];

							// A short final group leaves the missing slots holding a space, which
							// decodes to zero.
							if ( ( x + 1 ) < b.Length )
							{
								group[ 1 ] = b[ x + 1 ];

								if ( ( x + 2 ) < b.Length )
								{
									group[ 2 ] = b[ x + 2 ];
									
									if ( ( x + 3 ) < b.Length )
									{
										group[ 3 ] = b[ x + 3 ];
									}
								}
							}

							x += 4;

							group = DecodeChars( group );

							int b1 = group[ 0 ];
							int b2 = group[ 1 ];
							int b3 = group[ 2 ];
							int b4 = group[ 3 ];

							byte[] final = new byte[ 3 ];

							// Four 6-bit values are packed into three bytes: 6+2, 4+4 and 2+6
							// bits.
							final[ 0 ] = (byte)( ( b1 << 2 ) + ( b2 >> 4 ) );
							final[ 1 ] = (byte)( ( b2 << 4 ) + ( b3 >> 2 ) );
							final[ 2 ] = (byte)( ( b3 << 6 ) + b4 );

							// The last group may hold fewer than three real bytes, so the write is
							// clamped to what the count says remains.
							tempStream.Write( final, 0, Math.Min( final.Length, lineLength - a ) );

							a += 3;
						} // end byte loop  

					} // end lines loop

					MimePart part = new MimePart();

					part.ContentDisposition = new Header( HeaderKeys.Key4, StringDecoder.Decode("ᓊᓝᓝᓊᓌᓑᓖᓎᓗᓝ") );
					part.Headers.Add( StringDecoder.Decode("ᒹᓎᓛᓖᓒᓜᓜᓒᓘᓗᓜ"), permissions );

					if ( fileName != null && fileName.Length > 0 ) 
					{
						part.Filename = fileName;
						part.Name = fileName;
						part.ContentTypeString = MimeHelper.ContentType( fileName );
					}

					part.LoadData(tempStream.ToArray());

					mimeParts.Add( part );

					// A fresh stream is needed per file so bytes from one block do not carry into
					// the next.
					tempStream = new MemoryStream(); // creates a new stream
				} 
				else 
				{
					// Lines outside any begin block are kept with CRLF endings as the remaining
					// contents.
					sb.Append( line );
					sb.Append( "\r\n" );
				}
		
				line = reader.ReadLine();
			} // end line = readline loop
		}

		private byte DecodeChar( byte b ) 
		{
			// A backtick stands for zero, the same as a space.
			if ( b == 96 ) 
			{
				b = 32;
			}

			b = (byte)(b - 32);

			return b;
		}

		private byte[] DecodeChars( byte[] b ) 
		{
			for ( int i = 0; i < b.Length; i++ ) 
			{
				if ( b[ i ] == 96 ) 
				{
					b[ i ] = 32;
				}

				b[ i ] = (byte)(b[ i ] - 32);
			}

			return b;
		}
	}
}
