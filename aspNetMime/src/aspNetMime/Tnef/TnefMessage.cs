/*
 * Parses a TNEF blob from a file, a byte array or a seekable stream into a flat list of TnefPart
 * records, then answers queries over them: MAPI properties, plain and HTML bodies, attachments,
 * RTF and text summaries. Reading reads the signature first, then calls ReadPart repeatedly until
 * the stream ends. ReadToEnd drives that loop, and ReadPart reads the signature itself if that
 * step was skipped. Every part read is appended to the shared Parts list, and a code-page part met
 * along the way sets the encoding later used to decode bodies. The query methods hand the search
 * to TnefUtility.PartFinder and only filter or convert what it returns, so they find nothing until
 * parsing has run.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

namespace aspNetMime.Tnef
{
	/// <summary>
	/// Represents a Microsoft Transport Neutral Envelope format aka TNEF (a.k.a. winmaintnef or LookOutMail) object.
	/// </summary>
	/// 
	public class TnefMessage
	{
		#region private variables

			/// <summary>
			/// Holds the first four bytes of the stream once ReadSignature has run; zero until
			/// then.
			/// </summary>
			private int mnSignature = 0;
			private bool mbValidateSignature = true;
			/// <summary>
			/// Holds the two bytes that follow the signature; they are stored but not otherwise
			/// used here.
			/// </summary>
			private ushort mnKeyValue = 0;
			/// <summary>
			/// Set by ReadSignature so that ReadToEnd and ReadPart read the header only once per
			/// stream.
			/// </summary>
			private bool mbHasParsedSignature = false;
			private System.IO.BinaryReader mBinaryReader = null;
			/// <summary>
			/// Stays null until the first part is read, so Parts is null for a message whose
			/// parsing was deferred and never started.
			/// </summary>
			private ArrayList mParts = null;
			/// <summary>
			/// Stays -1 (length unknown) unless the byte-array constructor sets it. ReadPart's
			/// recovery for a truncated last part runs only when this is known.
			/// </summary>
			private long mDataLength = -1;
			/// <summary>
			/// Caches the encoding taken from an attOemCodepage part. It is filled during reading
			/// or lazily by the Encoding property.
			/// </summary>
			private System.Text.Encoding mEncodingCodepage = null;
			/// <summary>
			/// Shared by all instances and built on first use by MapiOfficeDataHeader.
			/// </summary>
			private static byte[] mOfficeDataHeader = null;

		#endregion

		#region public members

			public bool ValidateSignature
			{
				get { return mbValidateSignature; }
				set { mbValidateSignature = value; }
			}
			public ArrayList Parts
			{
				get { return mParts; }
			}
		#endregion

		#region constructors

		/// <summary>
			/// Instantiates and parses <see cref="TnefMessage"/> from a file path.
			/// </summary>
			/// <param name="path">Valid, non-empty path to file containing Tnef data to read and parse.</param>
			public TnefMessage(string path)
			{
				// The reader and the file are closed in the finally block as soon as parsing
				// finishes, so all parts must be read here.
				System.IO.FileStream fs = System.IO.File.OpenRead(path);
				mBinaryReader = new System.IO.BinaryReader(fs);
				try
				{
					ReadToEnd();
				}
				finally
				{
					mBinaryReader.Close();
					fs.Close();
				}
			}
			/// <summary>
			/// Instantiates and parses TNEF data bytes.
			/// </summary>
			/// <param name="data">Array of bytes from a valid TNEF blob.</param>
			public TnefMessage(byte[] data) : this(new System.IO.MemoryStream(data, false))
			{
				// Runs after the chained stream constructor, which does not parse, so the length
				// is known before ReadToEnd. This lets ReadPart recover a truncated final part.
				if (data != null) mDataLength = data.Length;
				ReadToEnd();
			}

			/// <summary>
			/// Instantiates a new TNEF object from a stream (parsing deffered).
			/// </summary>
			/// <param name="stream">Seekable stream of TNEF data.</param>
			public TnefMessage(System.IO.Stream stream) : this(stream, false)
			{
			}

			/// <summary>
			/// Instatiate a new TNEF object from a stream, and (optionally) parse the data.
			/// </summary>
			/// <param name="stream">Seekable stream of TNEF data.</param>
			/// <param name="parse">Set to <c>false</c> to defer reading and parsing of the data.</param>
			public TnefMessage(System.IO.Stream stream, bool parse)
			{
				// Position and Length are read from the base stream on every ReadPart call, so the
				// stream must support seeking.
				mBinaryReader = new System.IO.BinaryReader(stream);
				if (parse) ReadToEnd();
			}

		#endregion

		#region public members

			/// <summary>
			/// Orovides the ability to parse deferred/unparsed <see cref="TnefMessage"/>.
			/// </summary>
			
			public void Parse()
			{
				// Parsing again on the same reader continues from the current position and appends
				// to Parts; it does not start over.
				ReadToEnd();
			}

			/// <summary>
			/// Retrieves all <see cref="MapiProperty"/> objects with the specified <see cref="MapiAttribute"/>.
			/// </summary>
			/// <param name="attribute">MAPI attribute to search Tnef and child parts for.</param>
			/// <param name="recurseTnefChildren">When <c>true</c>, recurses <see cref="TnefPart"/> children and finds all matching <see cref="MapiProperty"/>
			/// objects in the entire family of parts.</param>
			/// <returns>Array of <see cref="MapiProperty"/> objects with each item implicitly cast from the <see cref="System.Collections.ArrayList"/>.</returns>
			public ArrayList FindMapiProperties(MapiAttribute attribute, bool recurseTnefChildren)
			{
				ArrayList arReturnVal = new ArrayList();
				// Collects every property first, then filters it. Entries that are not
				// MapiProperty objects are skipped rather than cast.
				ArrayList arProps = this.RetrieveMapiProperties(recurseTnefChildren);
				for (int i=0;i<arProps.Count;i++)
				{
					MapiProperty prop = arProps[i] as MapiProperty;
					if (prop != null)
					{
						if (prop.Attribute == attribute)
						{
							arReturnVal.Add(prop);
						}
					}
				}
				return arReturnVal;
			}

			/// <summary>
			/// Finds <see cref="TnefPart"/> objects with the specifed <see cref="TnefAttribute"/> aka AttachTag.
			/// </summary>
			/// <param name="attribute">AttachTag of part(s) to search for.</param>
			/// <param name="recurseTnefChildren">When <c>true</c>, finds the part above and all children of the specified type in all child <see cref="TnefMessage"/> objects.</param>
			/// <returns>Collecdtion of all matching <see cref="TnefPart"/> objects.</returns>
			public ArrayList FindTnefParts(TnefAttribute attribute, bool recurseTnefChildren)
			{
				ArrayList arReturnVal = new ArrayList();
				TnefUtility.PartFinder.GetTnefParts(this, attribute, arReturnVal, recurseTnefChildren);
				return arReturnVal;

			}

			/// <summary>
			/// Finds <see cref="TnefPart"/> object(s) of the specfied <see cref="TnefType"/>.
			/// </summary>
			/// <param name="type"><see cref="TnefType"/> to search for.</param>
			/// <param name="recurseTnefChildren">When <c>true</c>, finds the part above and all children of the specified type in all child <see cref="TnefMessage"/> objects.</param>
			/// <returns>Collecdtion of all matching <see cref="TnefPart"/> objects.</returns>
			public ArrayList FindTnefParts(TnefType type, bool recurseTnefChildren)
			{
				ArrayList arReturnVal = new ArrayList();
				TnefUtility.PartFinder.GetTnefParts(this, type, arReturnVal, recurseTnefChildren);
				return arReturnVal;
			}

			/// <summary>
			/// Plain text value of the body from the Tnef object per <see cref="MapiAttribute"/> type of <see cref="MapiAttribute.PR_BODY"/>.
			/// </summary>
			/// <returns>String value of the body.</returns>
			public string PlainBody()
			{
				string sReturn = null;
				// Searches child messages too and takes the first property with a non-null value.
				// The bytes are decoded with this message's code page, so a child's own code page
				// is not used.
				ArrayList arProps = FindMapiProperties(MapiAttribute.PR_BODY, true);
				if (arProps != null)
				{
					if (arProps.Count>0)
					{
						for (int i=0; i<arProps.Count; i++)
						{
							MapiProperty prop = arProps[i] as MapiProperty;
							if (prop != null && prop.Value != null)
							{
								// The value is cast to a byte array; a property whose value is any
								// other type makes this throw InvalidCastException.
								sReturn = this.Encoding.GetString((byte[])prop.Value);
								break;
							}
						}
					}
				}
				return sReturn;
			}

			/// <summary>
			/// HTML value of the body from the Tnef object per <see cref="MapiAttribute"/> type of <see cref="MapiAttribute.PR_HTML"/>.
			/// </summary>
			/// <returns>String value of the body.</returns>
			public string HtmlBody()
			{
				string sReturn = null;
				// Works the same way as PlainBody, but for the HTML body property.
				ArrayList arProps = FindMapiProperties(MapiAttribute.PR_HTML, true);
				if (arProps != null)
				{
					if (arProps.Count>0)
					{
						for (int i=0; i<arProps.Count; i++)
						{
							MapiProperty prop = arProps[i] as MapiProperty;
							if (prop != null && prop.Value != null)
							{
								sReturn = this.Encoding.GetString((byte[])prop.Value);
								break;
							}
						}
					}
				}
				return sReturn;
			}

			/// <summary>
			/// Signatures should always be '0x223E9F78'.
			/// </summary>
			/// <returns>Value of the <see cref="TnefMessage.mnSignature"/>.</returns>
			public int ReadSignature()
			{
				// Reads the first four bytes as a little-endian Int32. The flag below is set
				// before the check, so a rejected signature is not read again by later calls.
				mnSignature = mBinaryReader.ReadInt32();
				mbHasParsedSignature = true;
				if (ValidateSignature)
				{
					if (mnSignature != TnefUtility.PartFinder.TNEF_SIGNATURE)
					{
						throw new System.ArgumentOutOfRangeException(aspNetMimeInternal.StringDecoder.Decode("ᒼᓒᓐᓗᓊᓝᓞᓛᓎ"), aspNetMimeInternal.StringDecoder.Decode("ᒼᓒᓐᓗᓊᓝᓞᓛᓎᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓖᓊᓝᓌᓑᒉᓊᒉᓟᓊᓕᓒᓍᒉᒽᒷᒮᒯᒉᓙᓊᓛᓝᒗ"));
					}
				}
				// Reads the two bytes that sit between the signature and the first part. After
				// this the stream is positioned at the first part record.
				mnKeyValue = mBinaryReader.ReadUInt16();
				return mnSignature;
			}

			/// <summary>
			/// If one exists, retrieves the embedded or encapsulated RTF field from the <see cref="TnefMessage"/>.
			/// </summary>
			/// <returns>Array of bytes for the field.</returns>
			public byte[] RtfData()
			{
				return this.GetRtfData();
			}

			/// <summary>
			/// Main "parsing" method. Will read parts until no more data is present.
			/// </summary>
			/// <returns>Collection (<see cref="System.Collections.ArrayList"/>) of <see cref="TnefPart"/> objects.</returns>
			public ArrayList ReadToEnd()
			{
				if (!mbHasParsedSignature)
				{
					this.ReadSignature();
				}
				// This list holds only the parts read by this call. The Parts property keeps every
				// part read over the object's life.
				ArrayList arParts = new ArrayList();
				TnefPart part;
				// Stops when ReadPart returns null. That happens at the end of the stream and also
				// when a part fails to parse, so the parts after a bad one are never read.
				while ((part = this.ReadPart()) != null)
				{
					arParts.Add(part);
				}
				return arParts;
			}

			/// <summary>
			/// Helper method. Attachments can be encapsulted in a <see cref="TnefMessage"/>; this method will "harvest" all the TNEF attachments and
			/// return <see cref="MimePart"/> objects representing those attachments in a <see cref="MimePartCollection"/>.
			/// </summary>
			/// <returns><see cref="MimePartCollection"/> containing <see cref="MimePart"/> objects representing attachments in the TNEF.</returns>
			public MimePartCollection RetrieveAttachments()
			{
				// PartFinder fills the list with MimeAttachment objects. Each one is converted to
				// a MimePart and flagged as an attachment before it is returned.
				ArrayList arAttach = new ArrayList();
				TnefUtility.PartFinder.GetTnefAttachmentParts(this, arAttach);
				MimePartCollection mpcReturn = new MimePartCollection();
				MimePart mpTemp;
				foreach (aspNetMimeInternal.MimeAttachment tnfAttach in arAttach)
				{
					mpTemp = tnfAttach.ToMimePart();
					mpTemp.MarkAsAttachment();
					mpcReturn.Add(mpTemp);
				}
				return mpcReturn;
			}

			/// <summary>
			/// Save attachments to the specified directory.
			/// </summary>
			/// <param name="directoryPath">Path of the directory to save attachments to.</param>
			/// <param name="overwriteFiles">When <c>true</c> will overwrite filess with the same filename.</param>
			public void SaveAttachments(string directoryPath, bool overwriteFiles)
			{
				// Rejects null, empty and whitespace-only paths, and checks that the directory
				// exists, all before any attachment is extracted.
				if (directoryPath == null || directoryPath.Trim().Length==0)
				{
					throw new System.ArgumentNullException(aspNetMimeInternal.StringDecoder.Decode("ᓍᓒᓛᓎᓌᓝᓘᓛᓢᒹᓊᓝᓑ"), aspNetMimeInternal.StringDecoder.Decode("ᓍᓒᓛᓎᓌᓝᓘᓛᓢᒹᓊᓝᓑᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"));
				}
				if (!System.IO.Directory.Exists(directoryPath))
				{
					throw new System.IO.DirectoryNotFoundException(aspNetMimeInternal.StringDecoder.Decode("ᒽᓑᓎᒉᓍᓒᓛᓎᓌᓝᓘᓛᓢᒉᓄ") + directoryPath + aspNetMimeInternal.StringDecoder.Decode("ᓆᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓎᓡᓒᓜᓝᒗ"));
				}
				MimePartCollection mpColl = this.RetrieveAttachments();
				if (mpColl.Count > 0)
				{
					for (int i=0;i<mpColl.Count;i++)
					{
						MimePart mp = mpColl[i];
						// Each attachment chooses its own file name inside the directory. The
						// overwrite flag is passed through to MimePart.Save.
						mp.Save(directoryPath, overwriteFiles);
					}
				}
			}
			/// <summary>
			/// Parses a single part of a <see cref="TnefMessage"/>.
			/// </summary>
			/// <returns>One <see cref="TnefPart"/> object.</returns>
			public TnefPart ReadPart()
			{
				if (mBinaryReader == null) return null; // disposed
				// The end of the stream ends parsing cleanly. This check needs a seekable stream.
				if (mBinaryReader.BaseStream.Position >= mBinaryReader.BaseStream.Length) return null; // end
				if (!mbHasParsedSignature)
				{
					this.ReadSignature();
				}
				if (mParts == null)
				{
					mParts = new System.Collections.ArrayList();
				}
				TnefPart part = null;
				// Each record is laid out as a one-byte level, a four-byte attribute, a four-byte
				// data length, the data, then a two-byte checksum. These header reads sit outside
				// the try block, so a header cut short throws to the caller.
				TnefPartLevel parentLevel = (TnefPartLevel)mBinaryReader.ReadByte();
				TnefAttribute attribute = (TnefAttribute)mBinaryReader.ReadUInt32();
				int lengthByte = mBinaryReader.ReadInt32();
				long start = mBinaryReader.BaseStream.Position;
				try
				{
					// ReadBytes returns fewer bytes than asked for when the stream runs out. The
					// checksum read that follows is what throws EndOfStreamException on a
					// truncated record.
					byte[] data = mBinaryReader.ReadBytes(lengthByte);
					ushort nChecksumValue = mBinaryReader.ReadUInt16();
					part = new TnefPart(parentLevel, attribute, data, true);

					// The checksum is stored on the part for later use; it is not compared against
					// the data here.
					part.ExpectedChecksum = (short)nChecksumValue;
					mParts.Add(part);
					// A code-page part seen while reading sets the encoding right away. A value
					// that cannot be used leaves the earlier encoding in place.
					if (part.Attribute == aspNetMime.Tnef.TnefAttribute.attOemCodepage)
					{
						Encoding enc = GetEncodingFromAttOemCodepage(part);
						if (enc != null)
						{
							mEncodingCodepage = enc;
						}
					}
				}
				catch (System.IO.EndOfStreamException)
				{
					try
					{
						if (mDataLength > -1)
						{
							// read the rest of the file, and see if it contains something first
							mBinaryReader.BaseStream.Position = start;
							// Rewinds to the start of the data and keeps whatever bytes remain as
							// the part's data. For example, with a 100-byte blob and data starting
							// at 90, the part gets the last 10 bytes, checksum included.
							long remain = mDataLength - start;
							if (remain>0)
							{
								byte[] data = mBinaryReader.ReadBytes((int)remain);
								part = new TnefPart(parentLevel, attribute, data, true);
								mParts.Add(part);
							}
						}
					}
					catch {}
				}
				catch (System.Exception)
				{
				}
				// Null here means either the end of the stream or a part that failed to parse.
				return part;
			}

			/// <summary>
			/// Retrieves the <c>Value</c> of all <see cref="TnefMessage"/> objects with a type of <see cref="TnefType.PropertyType"/>.
			/// </summary>
			/// <param name="recurseTnefChildren">Set to <c>true</c> to expand attached or encapsulated Tnef children collections.</param>
			/// <returns></returns>
			public ArrayList RetrieveMapiProperties(bool recurseTnefChildren)
			{
				ArrayList arReturnVal = new ArrayList();
				TnefUtility.PartFinder.GetTnefProperties(this, arReturnVal, recurseTnefChildren);
				return arReturnVal;
			}

			/// <summary>
			/// Saves the "RTF" or encapsulated or embedded RTF field to the specifed path (or directory).
			/// </summary>
			/// <param name="path">Path to save the RTF to.</param>
			public void SaveRtf(string path)
			{
				if (path == null)
				{
					throw new System.ArgumentNullException(aspNetMimeInternal.StringDecoder.Decode("ᒹᓊᓝᓑ"), aspNetMimeInternal.StringDecoder.Decode("ᒹᓊᓝᓑᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒗ"));
				}
				// When the path is a directory, a file name built from the current time is added
				// to it.
				if (System.IO.Directory.Exists(path))
				{
					string filename = System.DateTime.Now.ToString(aspNetMimeInternal.StringDecoder.Decode("ᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍᒗᒱᒱᒗᓖᓖᒗᓜᓜᒗᓏᓏᓏᓏᒗᓛᓅᓝᓅᓏ"));
					path = System.IO.Path.Combine(path, filename);
				}
				byte[] data = this.RtfData();
				// The file is created even when there is no RTF, so a message without RTF produces
				// an empty file.
				System.IO.FileStream fs = System.IO.File.Create(path);
				try
				{
					if (data != null)
					{
						fs.Write(data, 0, data.Length);
						fs.Flush();
					}
				}
				finally
				{
					fs.Close();
				}
			}

			/// <summary>
			/// Retrieves summary information about the <see cref="TnefMessage"/>.
			/// </summary>
			/// <returns>Returns a string containing information about this Tnef and all contained child objects.</returns>
			public string Summary()
			{
				return this.Summary(string.Empty);
			}

			/// <summary>
			/// Retrieves summary information about the <see cref="TnefMessage"/> with specified line-prefix.
			/// </summary>
			/// <param name="linePrefix">Prefix to be applied to each line of the summary.</param>
			/// <returns>Returns a string containing information about this Tnef and all contained child objects.</returns>
			public string Summary(string linePrefix)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Part summaries are joined in the order the parts were read, each line starting
				// with the given prefix.
				if (mParts != null && mParts.Count>0)
				{
					for (int i=0;i<mParts.Count;i++)
					{
						TnefPart tnPart = mParts[i] as TnefPart;
						if (tnPart != null)
						{
							sb.Append(tnPart.Summary(linePrefix));
						}
					}
				}
				return sb.ToString();
			}
			/// <summary>
			/// Saves a summary of the <see cref="TnefMessage"/> to the specified path, optionally using the filename with the system time.
			/// </summary>
			/// <param name="path">Path to save the output to.</param>
			public void SaveSummary(string path)
			{
				this.SaveSummary(string.Empty, path);
			}

			/// <summary>
			/// Saves a summary of the <see cref="TnefMessage"/> to the specified path and with the specified line-prefix, optionally using the filename with the system time.
			/// </summary>
			/// <param name="linePrefix">Prefix to be applied to each line of the summary.</param>
			/// <param name="path">Path to save the output to.</param>
			public void SaveSummary(string linePrefix, string path)
			{
				if (path == null || path.Length == 0)
				{
					throw new System.ArgumentException(aspNetMimeInternal.StringDecoder.Decode("ᒹᓊᓝᓑᒉᓌᓊᓗᓗᓘᓝᒉᓋᓎᒉᓗᓞᓕᓕᒉᓘᓛᒉᓊᒉᓣᓎᓛᓘᒉᓕᓎᓗᓐᓝᓑᒉᓜᓝᓛᓒᓗᓐᒗ"), aspNetMimeInternal.StringDecoder.Decode("ᒹᓊᓝᓑ"));
				}
				if (System.IO.Directory.Exists(path))
				{
					string filename = System.DateTime.Now.ToString(aspNetMimeInternal.StringDecoder.Decode("ᓢᓢᓢᓢᒖᒶᒶᒖᓍᓍᒗᒱᒱᒗᓖᓖᒗᓜᓜᒗᓏᓏᓏᓏᒗᓕᓘᓅᓐ"));
					path = System.IO.Path.Combine(path, filename);
				}
				// Writes with StreamWriter's default encoding and overwrites any existing file.
				// The writer is not closed if Write throws.
				System.IO.StreamWriter sw = new System.IO.StreamWriter(path);
				string summary = Summary(linePrefix);
				sw.Write(summary);
				sw.Flush();
				sw.Close();
			}

		#endregion

		#region protected
			private Encoding Encoding
			{
				get
				{
					// Looks in this order: a cached value, then the first top-level code-page
					// part, then the system default encoding. A failed lookup is tried again on
					// the next call, because null is never cached.
					if (mEncodingCodepage!=null) return mEncodingCodepage;
					ArrayList arList = this.FindTnefParts(TnefAttribute.attOemCodepage, false);
					if (arList!=null && arList.Count>0)
					{
						TnefPart part = arList[0] as TnefPart;
						mEncodingCodepage = this.GetEncodingFromAttOemCodepage(part);
					}
					if (mEncodingCodepage != null) return mEncodingCodepage;
					return System.Text.Encoding.Default;
				}
			}

			private Encoding GetEncodingFromAttOemCodepage(TnefPart part)
			{
				Encoding enc = null;
				if (part != null && part.Attribute == aspNetMime.Tnef.TnefAttribute.attOemCodepage)
				{
					try
					{
						// Unboxes the part value as an int. A value of any other type, or an
						// unknown code page, is caught, and null is returned.
						enc = System.Text.Encoding.GetEncoding((int)part.Value);
					}
					catch {}
				}
				return enc;
			}

			private static byte[] MapiOfficeDataHeader
			{
				get 
				{
					// Built once and then shared. This is not synchronized, so two threads can
					// each build it on first use, which gives the same bytes.
					if (mOfficeDataHeader == null)
					{
						string str = aspNetMimeInternal.StringDecoder.Decode("ᓤᓅᓛᓝᓏᒚᓅᓊᓗᓜᓒᓅᓖᓊᓌᓅᓍᓎᓏᓏᒙᓅᓍᓎᓏᓝᓊᓋᒠᒛᒙᓤᓅᓏᓘᓗᓝᓝᓋᓕᒤᓦᓤᓅᓏᒙᓅᓏᓗᓒᓕᒉᓅᓏᓛᓘᓖᓊᓗᒉᓅᓏᓜᓠᓒᓜᓜᒉᓅᓏᓖᓘᓍᓎᓛᓗᒉᓅᓏᓜᓌᓛᓒᓙᓝᒉᓅᓏᓍᓎᓌᓘᓛᒉᒶᒼᒉᒼᓊᓗᓜᒉᒼᓎᓛᓒᓏᒼᓢᓖᓋᓘᓕᒪᓛᓒᓊᓕᒽᓒᓖᓎᓜᒉᒷᓎᓠᒉᒻᓘᓖᓊᓗᒬᓘᓞᓛᓒᓎᓛᓤᓅᓌᓘᓕᓘᓛᓝᓋᓕᓅᓛᓎᓍᒙᓅᓐᓛᓎᓎᓗᒙᓅᓋᓕᓞᓎᒙᑳᑶᓅᓙᓊᓛᒉᓅᓙᓊᓛᓍᓅᓙᓕᓊᓒᓗᓅᓏᒙᓅᓏᓜᒛᒙᓅᓋᓅᓒᓅᓞᓅᓝᓊᓋᓅᓝᓡ");
						// These bytes are copied ahead of the decompressed output, so that early
						// dictionary references have data to point back into.
						mOfficeDataHeader = System.Text.Encoding.ASCII.GetBytes(str);
					}
					return mOfficeDataHeader;
				}
			}

			private byte[] GetRtfData()
			{
				byte[] compRtf = RetrieveCompressedRtfData();
				if (compRtf == null) return null;

				byte[] resultrtf = null;
				// Needs the 16-byte header plus at least two more bytes; shorter data yields null.
				if (compRtf!=null && compRtf.Length > 17)
				{
					int bytesConsumed = 0;
					// The header holds four little-endian 32-bit values in turn: a size, the raw
					// RTF length, the compression magic and a CRC. The CRC is read but not
					// checked.
					UInt32 nMagic = System.BitConverter.ToUInt32(compRtf, bytesConsumed); bytesConsumed+= 4;
					UInt32 nRawLength = System.BitConverter.ToUInt32(compRtf,bytesConsumed); bytesConsumed += 4;
					Int32 nCompressionMagic = System.BitConverter.ToInt32(compRtf, bytesConsumed); bytesConsumed += 4;
					Int32 nCRC = System.BitConverter.ToInt32(compRtf, bytesConsumed); bytesConsumed += 4;
					int MAGIC_COMPRESSED = 0x75465a4c; // "LZFu"
					int MAGIC_UNCOMPRESSED = 0x414c454d; // "MELA"

					if (MAGIC_UNCOMPRESSED == nCompressionMagic)
					{
						// the raw RTF follows the 16-byte header.
						resultrtf = new byte[Math.Min((long)nRawLength, compRtf.Length - bytesConsumed)];
						System.Buffer.BlockCopy(compRtf, bytesConsumed, resultrtf, 0, resultrtf.Length);
					}
					else if (MAGIC_COMPRESSED == nCompressionMagic)
					{
						// allocate the result buffer; a flag byte followed by eight
						// references of two bytes each expands to at most 136 bytes,
						// so the raw length can never exceed nine times the input.
						long maxRawLength = (long)(compRtf.Length - bytesConsumed) * 9;
						// The output is capped at this bound, so a huge stated length cannot force
						// a huge allocation.
						long rawLength = Math.Min((long)nRawLength, maxRawLength);
						System.Byte[] output = new byte[rawLength + MapiOfficeDataHeader.Length];
						System.Buffer.BlockCopy(MapiOfficeDataHeader, 0, output, 0, MapiOfficeDataHeader.Length);
						int outputIdx = MapiOfficeDataHeader.Length;
						// Counts the tokens read. Every eighth token pulls a new flag byte, whose
						// bits are then used from lowest to highest.
						int flagCount = 0;
						int flagBits = 0;
						while (outputIdx < output.Length)
						{
							if (flagCount++ % 8 == 0)
							{
								if (bytesConsumed >= compRtf.Length)
								{
									break;
								}
								flagBits = compRtf[bytesConsumed++];
							}
							else
							{
								// each flag bit is 1 if the following two-byte sequence
								// is a dictionary reference, or 0 if it is a literal char
								// that should be copied.
								flagBits >>= 1;
							}
							if ((flagBits & 1) == 1)
							{
								if (bytesConsumed + 1 >= compRtf.Length)
								{
									break;
								}
								// dictionary pointer.
								int offset = compRtf[bytesConsumed++];
								int length = compRtf[bytesConsumed++];
								// The two bytes form a 12-bit offset and a 4-bit length. For
								// example, bytes 0x12 and 0x34 give offset 0x123 and length 4 + 2
								// = 6, so one reference copies 2 to 17 bytes.
								offset = offset << 4 | length >> 4;
								length = (length & 0xf) + 2;
								// Places the 12-bit offset inside the current 4096-byte window of
								// the output. For example, at outputIdx 5000 an offset of 100
								// gives 4196; an offset of 1000 gives 5096, which lies ahead of
								// the output, so the window before it is used and the result is
								// 1000.
								offset = outputIdx / 4096 * 4096 + offset;
								if (offset >= outputIdx)
								{
									// take bytes from the previous line.
									offset -= 4096;
								}
								// Only possible inside the first window. The loop stops rather
								// than read before the buffer.
								if (offset < 0)
								{
									break;
								}
								int referenceEnd = offset + length;
								while (offset < referenceEnd && outputIdx < output.Length)
								{
									// Copies one byte at a time, so a reference that overlaps the
									// bytes it is writing repeats them. For example, offset =
									// outputIdx - 1 with length 5 writes the last byte five more
									// times.
									output[outputIdx++] = output[offset++];
								}
							}
							else
							{
								if (bytesConsumed >= compRtf.Length)
								{
									break;
								}
								// literal, just copy the literal byte.
								output[outputIdx++] = compRtf[bytesConsumed++];
							}
						}
						compRtf = output;

						// trim trailing 0's
						int end = 0;
						for (int i = compRtf.Length - 1; i >= 0; i--)
						{
							if (compRtf[i] != 0)
							{
								break;
							}
							end++;
						}
						resultrtf = new byte[Math.Max(0L, rawLength - end)];
						// Skips the prefix bytes, so only the decoded RTF is returned.
						System.Buffer.BlockCopy(compRtf, MapiOfficeDataHeader.Length, resultrtf, 0, resultrtf.Length);
					}
					else
					{
						// Any magic other than the two known values is rejected.
						throw new System.ArgumentOutOfRangeException(aspNetMimeInternal.StringDecoder.Decode("ᒶᓊᓐᓒᓌᒉᒷᓞᓖᓋᓎᓛ"), aspNetMimeInternal.StringDecoder.Decode("ᒽᓑᓎᒉᒶᓊᓐᓒᓌᒉᒷᓞᓖᓋᓎᓛᒉᓏᓘᓛᒉᓝᓑᓎᒉᒻᒽᒯᒉᓍᓊᓝᓊᒉᓍᓘᓎᓜᒉᓗᓘᓝᒉᓖᓊᓝᓌᓑᒉᓝᓑᓎᒉᒬᒸᒶᒹᒻᒮᒼᒼᒮᒭᒉᓘᓛᒉᒾᒷᒬᒸᒶᒹᒻᒮᒼᒼᒮᒭᒉᓏᓘᓛᓖᓊᓝᒗ"));
					}
				}
				return resultrtf;
			}

			private byte[] RetrieveCompressedRtfData()
			{
				// Searches only the top-level parts and returns the data of the first multi-value
				// of the first compressed-RTF property found.
				foreach (TnefPart part in this.Parts)
				{
					if (part.MapiProperties != null)
					{
						foreach (MapiProperty prop in part.MapiProperties)
						{
							if (prop.Attribute == MapiAttribute.PR_RTF_COMPRESSED)
							{
								MapiMultiValue mmv = prop.MultiValues[0] as MapiMultiValue;
								byte[] data = mmv.Data;
								return data;
							}
						}
					}
				}
				return null;
			}
		#endregion

	}
}
