using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using aspNetMimeInternal;

namespace aspNetMime{
    /// <summary>
    /// MimePart objects can be one of three types
    /// 1. multipart/*
    /// 2. message/*
    /// 3. any other mime type
    /// </summary>
	[Serializable()]
	[CLSCompliant(true)]
	public partial class MimePart:IDisposable{
		private string defaultCharSet = MimeMessage.DefaultEncoding.WebName;
		internal MimePartCollection	partCollection;						//All of the MimePart
		private MimePart		parent;							//Parent MimePart reference.
		private string			preamble;						//Any preamble information, only used when MimePart is a multi-part object
        private Boolean disposed = false;
		private HeaderCollection headerCol;			            //Mime part headers

        private string       rawText;							//Raw mimepart text that hasn't been translated.
        internal byte[]      RawData;           //Raw MimePart bytes
        private Encoding     textEncoding;      //Text encoding used to read the raw bytes, when set

	    private bool qpFixed = false; //internal flag to check that Carriage Returns have been properly set and terminated.

		#region MimeProperties
		/// <summary>
		/// Boundary is a MIME content type parameter used by boundary field to 
		/// demarcate MIME parts.
		/// </summary>
        public String Boundary{
			get{
                return headerCol.FindParameter(HeaderKeys.Key8, ValueKeys.Key1);
            } //set Mothod member
            set { SetHeaderParameter(HeaderKeys.Key8, ValueKeys.Key1, value); }
		}
		/// <summary>
		/// String defining the character set
		/// ex: us-ascii
		/// </summary>
        public String CharSet {
            get {
                String charset = headerCol.FindParameter(HeaderKeys.Key8, ValueKeys.Key2);
                if (charset == null) { return String.Empty; }
                return charset;
            }
            set {
                SetHeaderParameter(HeaderKeys.Key8, ValueKeys.Key2, value);
            }
        }
		/// <summary>
		/// Used to specify information about the MimePart.
		/// </summary>
        public Header ContentDescription
        {
			get {return headerCol[HeaderKeys.Key3];}
            set { headerCol[HeaderKeys.Key3] = value; } //set Mothod member
		}
		/// <summary>
		/// Provides presentation information for a mime part.
		/// </summary>
        public Header ContentDisposition
        {
			get {return headerCol[HeaderKeys.Key4];}
            set { headerCol[HeaderKeys.Key4] = value; } //set Mothod member
		}
		/// <summary>
		/// Content-Location field specifies the URL of a resource.
		/// </summary>
        public Header ContentLocation
        {
			get {return headerCol[HeaderKeys.Key6];}
            set { headerCol[HeaderKeys.Key6] = value; } //set Mothod member
		}
		/// <summary>
		/// The Content-ID Mime header field contains an unique identifier for a mime part.
		/// </summary>
        public Header ContentID
        {
			get {return headerCol[HeaderKeys.Key5];}
            set { headerCol[HeaderKeys.Key5] = value; } //set Mothod member
        }
		/// <summary>
		/// Two common ways to encode content of mime part
		/// base64 or quoted-printable
		/// 
		/// Base64 
		/// The purpose of base64 is to allow binary data to be represented in 
		/// printable characters whose values are specified in Table 1.
		/// 
		/// Quoted-Printable
		/// When non-ASCII data is quoted-printable encoded, each control character, 
		/// and character delimiting the limits of a header, is encoded as a 
		/// three-character string consisting of an equal sign "=" followed by 
		/// TWO FOR HEX DIGITS representing the numeric code of the encoded character. 
		/// The intent of this RFC is to exemplify common uses of Content-Transfer-Encoding, 
		/// and wherever there is a doubt about the desireability of encoding something or not, 
		/// little effort will be spent defending either choice.
		/// </summary>
        public Header ContentTransferEncoding {
			get{return headerCol[HeaderKeys.Key7];}
			set{headerCol[HeaderKeys.Key7] = value;} //set Mothod member
		}

        /// <summary>
        /// Gets and sets the Mime Content-Type.
        /// From RFC1521 Section 5:
        /// The purpose of the Content-Type field is to describe the data contained 
        /// in the body fully enough that the receiving user agent can pick an 
        /// appropriate agent or mechanism to present the data to the user, or 
        /// otherwise deal with the data in an appropriate manner. ["text", "image","audio", "video", 
        /// "application", "message", "multipart".]
        /// </summary>
        public Header ContentType {
            get { return headerCol[HeaderKeys.Key8]; }
            set { headerCol[HeaderKeys.Key8] = value; } //set Mothod member
        }

        /// <summary>
        /// Gets subtype of the content-type header. Example: If the content-type is Application/pdf this
        /// property returns the word 'pdf'
        /// </summary>
        public String ContentSubType {
            // Returns everything after the first '/', so "application/pdf; x=y" gives "pdf; x=y"
            // only if the stored value holds parameters. It returns null when there is no slash.
            get {
                String s = this.ContentTypeString;
                String result = null;
                if (s != null && s.Length > 0) {
                   int index = s.IndexOf("/");
                   if (index > -1) {
                       result = s.Substring(index + 1);
                   }
                }
                return result;

            }
        }

        /// <summary>
        /// Gets and sets the Mime Content-Type as a string.
        /// From RFC1521 Section 5:
        /// The purpose of the Content-Type field is to describe the data contained 
        /// in the body fully enough that the receiving user agent can pick an 
        /// appropriate agent or mechanism to present the data to the user, or 
        /// otherwise deal with the data in an appropriate manner. ["text", "image","audio", "video", 
        /// "application", "message", "multipart".]
        /// </summary>
        public String ContentTypeString {
            get {
                Header header = this.ContentType;
                if (header != null) {
                    return header.Value;
                }
                return null;
            }
            // When no Content-Type header exists, an empty one is added first and then given the
            // value.
            set {
                Header header = this.ContentType;
                if (header != null) {
                    header.Value = value;
                }
                else {
                    this.ContentType = new Header(HeaderKeys.Key8, String.Empty);
                    this.ContentType.Value = value;
                }
            }
        }

        /// <summary>
        /// Character encoding to use that isn't defined in the Part Headers. 
        /// </summary>
        public string DefaultCharSet {
            get {
                return this.defaultCharSet;
            }
            set {
                this.defaultCharSet = value;
            }
        }

        /// <summary>
		/// MimePart header collection
		/// </summary>
        public HeaderCollection Headers
        {
			get{return headerCol;}
			set{headerCol = value;}
		}
		/// <summary>
		/// Filename representation for the MimePart's data.
		/// </summary>
        public String Filename {
			get{
				String name = headerCol.FindParameter(HeaderKeys.Key4, ValueKeys.Key3);
				return MimeHelper.ExtractFileName(name);
			}
			// Filename is stored as a parameter of Content-Disposition, so that header is created
			// with "attachment" if it is missing.
			set{
				Header header = this.ContentDisposition;
				if(header == null){
                    this.ContentDisposition = new Header(HeaderKeys.Key4, "attachment");
				}
                this.SetHeaderParameter(HeaderKeys.Key4, ValueKeys.Key3, value);
			}
		}
		/// <summary>
		/// Values are either base64 or quoted-printable for MimePart encoded data.
		/// </summary>
        public MimeEncoding MimeEncoding
        {
			get{return GetMimeEncoding();}
			set{SetMimeEncoding(value);}
		}
        public MimePartCollection MimeParts
        {
			get{return partCollection;}
		}
		/// <summary>
		/// Name of MimePart
		/// </summary>
        public String Name {
			// The Content-Disposition parameter wins over the Content-Type parameter when both
			// exist. The setter writes only the Content-Type parameter.
			get{
				String name = headerCol.FindParameter(HeaderKeys.Key4, ValueKeys.Key4);
				if (name == null) {
					name = headerCol.FindParameter(HeaderKeys.Key8, ValueKeys.Key4);
				}
				return MimeHelper.ExtractFileName(name);
			}
            set { SetHeaderParameter(HeaderKeys.Key8, ValueKeys.Key4, value); } //set Mothod member
        }
		/// <summary>
		/// Parent MimePart reference.
		/// </summary>
        public MimePart Parent {
			get{return parent;}
			set{parent = value;}
		}
		/// <summary>
		/// Any preamble information
		/// Only used when MimePart is a multi-part object
		/// </summary>
        public String Preamble
        {
			get{return preamble;}
			set{preamble = value;}
		}
		/// <summary>
		/// Raw mime part text
		/// </summary>
        public String RawText {
			get {
                // rawText is built lazily from RawData only the first time it is needed. Later
                // reads return the cached string.
                if (rawText == null && RawData != null && RawData.Length > 0) {
                    // Special Case for utf-7 mime parts
                    if (this.ReEncodeCharset()) {
                        rawText = Encoding.ASCII.GetString(RawData);
                    } else {
						// General Case
                        if (textEncoding != null) {
                            rawText = textEncoding.GetString(RawData);
                        } else {
                            rawText = this.ResolveEncoding().GetString(RawData);
                        }
                    }
                }
				// Line endings are normalised once per instance. The qpFixed flag keeps later
				// reads from repeating the three replacements.
				if (rawText != null && !qpFixed){
					if (!MimeHelper.ContainsCrLf(rawText)) { // Not the proper format so we will fix it.
                        // The order matters: CRLF goes to LF first, then lone CR to LF, then every
                        // LF to CRLF. Running LF to CRLF first would double existing CRLF pairs
                        // into CR CR LF.
                        rawText = rawText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
					}
					qpFixed = true; // Check the flag so we don't do this again.
				}
				return rawText;
			}

			set{rawText = value;}
		}
        #endregion

        #region constructors
		/// <summary>
		/// Create an empty MimePart
		/// </summary>
        public MimePart() {
            // Runs on every construction, and the other constructors chain here.
            LicenseValidator.EnsureLicense(ref MimeMessage.LicenseCode); // Enforce the activation of the library.
			headerCol	= new HeaderCollection();
			partCollection		= new MimePartCollection();
		}
        /// <summary>
        /// Create an new instance of MimePart from a string.
        /// </summary>
        public MimePart(string text) : this(text, null) {
            LicenseValidator.EnsureLicense(ref MimeMessage.LicenseCode); // Enforce the activation of the library.
        }
        /// <summary>
        /// Create an new instance of MimePart from a string.
        /// </summary>
        public MimePart(string text, MimePart parent) : this(text, parent, Encoding.ASCII) {
        }
        /// <summary>
        /// Create an new instance of MimePart from a string using the specified encoding.
        /// </summary>
        public MimePart(string text, MimePart parent, Encoding encoding)
            : this() {
			this.parent = parent;
                // A null encoding is replaced using this part's charset lookup. The part has no
                // headers yet at this point, so the parent chain or the default decides.
                if (encoding == null) { encoding = ResolveEncoding(); }
            Parse(text, encoding);
		}

        public MimePart(System.IO.Stream stream)
            : this(stream, null) {
            LicenseValidator.EnsureLicense(ref MimeMessage.LicenseCode); // Enforce the activation of the library.
        }

        /// <summary>
        /// Create an new instance of MimePart using the supplied Stream object.
        /// </summary>
        public MimePart(System.IO.Stream stream, MimePart parent) : this() {
			this.parent = parent;
           this.Parse(stream);
		}

        /// <summary>
        /// Create an new instance of MimePart from the supplied data
        /// </summary>
        /// <param name="data">data to create the MimePart from</param>
        /// <param name="encoding">Encoding type to use</param>
        public MimePart(byte[] data, Encoding encoding): this (data, encoding, null) {
        }

        public MimePart(byte[] data, Encoding encoding, MimePart parent)
            : this() {
                this.parent = parent;
            this.Parse(data, encoding);
        }

		~MimePart(){
			this.Dispose();
		}
        #endregion

        #region methods

        /// <summary>
        /// Dispose method implementation
        /// </summary>
        public virtual void Dispose()
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource. 
            if (this.disposed == false)
            {
                try
                {
                    // Releases headers and child parts recursively, then drops the raw text and
                    // data references.
                    if (headerCol != null)
                    {
                        // Release  resources    
                        foreach (Header h in headerCol)
                        {
                            if (h != null)
                            {
                                h.Dispose();
                            }
                        }
                    }
                    if (partCollection != null)
                    {
                        foreach (MimePart  m in partCollection)
                        {
                            if (m != null)
                            {
                                m.Dispose();
                            }
                        }
                    }
                    this.preamble = null;
                    this.rawText = null;
                    this.RawData = null;

                }
                catch
                {
                }
                finally
                {
                    // Indicate that the instance has been disposed.  
                    this.disposed = true;

                    // Take yourself off the Finalization queue  
                    // to prevent finalization code for this object  
                    // from executing a second time. 
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
		/// Appends to a MimePart's raw text.
		/// Encodes the text passed in based off the MimePart's encoding header.
		/// NOTE:  Use this method only on a single MimePart.  Multi-part messages should be
		/// constructed manually by appending new MimePart objects and their raw text.
		/// </summary>
        public void AppendText(string text) {
            // Null or blank text is ignored, so whitespace alone is never appended.
            if (text == null || text.Trim().Length == 0) {
                return;
            }
            MimeEncoding enc = this.MimeEncoding;
            string charset = this.GetCharSet();

            // The text is encoded according to the part's current transfer encoding before it is
            // appended. Other encodings append it unchanged.
            switch (enc) {
                case MimeEncoding.Base64 :
                    text = Utility.EncodeBase64(text, charset);
                    break;
                case MimeEncoding.QuotedPrintable :
                    text= Utility.EncodeQP(text,charset);
                    break;

                default:
                    break;
            }
            // Reading RawText here can fill rawText from RawData first, so new text is appended
            // after any existing body.
            if (this.RawText == null) {
                this.rawText = text;
            } else {
                this.rawText += text;
            }
        }

		/// <summary>
		/// Return the name of the Attachment.
		/// Return null if it isn't an attachment.
		/// </summary>
        public String AttachmentName() {
            // Filename and Name are read before anything else. If either is non-null it is
            // returned as is, even when the part is not an attachment.
            string filename = this.Filename; string name = this.Name;
			if (filename != null) {
                return filename;
			}
			if ( name != null ) {
				return name;
			}

			if (!this.IsAttachment()) {
				return null;
			}
			String result = String.Empty;
			bool isMessage = false;
			// Any Content-Type containing "message" is treated as an embedded message. Its Subject
			// becomes the name, with invalid file-name characters replaced by '_'.
			if (ContentType != null && ContentType.Value != null && ContentType.Value.ToLower().IndexOf("message") > -1) {
				isMessage = true;
				MimeMessage msg = new MimeMessage(this.RawText);
				if (msg.Subject != null && msg.Subject.Value != null && msg.Subject.Value.Trim().Length > 0) { 
					result = msg.Subject.Value;
					if (result.IndexOfAny(MimeHelper.INVALID_CHARS) > -1) {
						for (int i=0; i < MimeHelper.INVALID_CHARS.Length; i++) {
							result = result.Replace(MimeHelper.INVALID_CHARS[i], '_');
						}

					}
					 
				}
			}

			// With no usable subject, the name becomes the part's zero-padded position among all
			// parts of the top message. For example, index 7 gives "007".
			if (result.Trim().Length == 0 ) { 
				MimeMessage msg = this.ParentMessage() as MimeMessage;
				if (msg != null) {
					MimePartCollection mimeParts = msg.RetrieveAllParts();
					for (int i=0;i<mimeParts.Count;i++) {
						if (this == mimeParts[i]) {
							result = i.ToString("000");
							break;
						}
					}
				}
			}
			
			// A message name always ends in ".eml". For other parts, an extension from the content
			// type is added only when the name has no dot.
			if (isMessage && !result.ToLower().EndsWith(".eml")) {
				result = result + ".eml";
			} else if (!isMessage && result.Length > 0 && result.IndexOf(".") == -1) {
				result = result + MimeHelper.FileExtensionFromContentType(this.ContentTypeString);
			}

			return result;
		}


        /// <summary>
        /// Creates a copy of this MimePart object.
        /// </summary>
        public MimePart Clone() {
            // Headers are cloned, and the copy gets no parent or child parts. RawText is read
            // through the property, so line endings are already normalised.
            MimePart part = new MimePart();
            if (this.Headers != null) {
                part.headerCol = this.Headers.Clone();
            }
            part.RawText = this.RawText;
            return part;
        }

		/// <summary>
		/// Return the MimeParts data in raw bytes format. 
		/// Depending on the message, it may still need decoding
		/// </summary>
        public byte[] Data() {
            string charset = this.GetCharSet();
            System.Text.Encoding encoding =System.Text.Encoding.UTF8;
            // UTF8 is used when the charset cannot be turned into an Encoding.
            try { encoding = Utility.GetEncoding(charset);} catch {}
            return this.Data(encoding);
        }
		/// <summary>
		/// Retrieves the MimePart data as a Stream object.
		/// </summary>
        public Stream DataStream() {
            byte[] data;
            data = this.Data();
            // Returns null, not an empty stream, when Data gives no bytes.
            if (data != null) {
                return new System.IO.MemoryStream(data);
            }
            return null;
        }
		/// <summary>
		/// Return the decoded text, if this is a base64 or quoted-printable MimePart.
		/// </summary>
        public String DecodedText() {
			return this.DecodedText(false);
		}

        /// <summary>
        /// Returns the name of the MimePart if embedded.
        /// Returns null if the MimePart has no name.
        /// </summary>
        public String EmbeddedName() {
            // Angle brackets are stripped from Content-ID, so "<img1>" becomes "img1".
            // Content-Location is used only when no Content-ID value exists.
            if (this.ContentID != null && this.ContentID.Value.Length > 0) {
                return this.ContentID.Value.Replace("<", String.Empty).Replace(">", String.Empty);
            }
            if (this.ContentLocation != null && this.ContentLocation.Value.Length > 0) {
                return this.ContentLocation.Value;
            }
            return null;
        }

        /// <summary>
        /// Return the character encoding being used to parse the MimeParts.
        /// Looks up the tree if there isn't a character encoding specified and 
        /// uses the top users specified default character set if one was found, 
        /// otherwise it uses DefaultCharSet.
        /// </summary>
        /// <returns>Character encoding name</returns>
        public string GetCharSet() {
            // CharSet returns an empty string, never null, when the parameter is missing. Because
            // of that, the loop tests for both null and an empty string.
            string charset = this.CharSet;
            
            MimePart currnode = this.parent;
            // Walks up Parent links until an ancestor has a charset. If none does, the part's
            // DefaultCharSet is used.
            while (charset == null || charset.Length == 0) {
                if (currnode == null) {
                    break;
                }
                charset = currnode.CharSet;
                currnode = currnode.Parent; // Move up the tree.
            }
            
            if (charset != null && charset.Length > 0) {
                return charset;
            }

            return this.defaultCharSet;        
        }
		/// <summary>
		/// Return name of inline attachment, if it is an inline attachment.
		/// Return null if it isn't an inline attachment.
		/// </summary>
        public String InlineName() {
            // Non-inline parts give null. Inline parts without any name give String.Empty, so
            // callers can tell the two cases apart.
            if (!this.IsInline()) {
                return null;
            }
            string filename = this.Filename; string name = this.Name;
			if (filename != null && filename.Length > 0) {
                return filename;
            } 
            if (name != null && name.Length >0) {
				return name;
			}
            return String.Empty;
        }
		/// <summary>
		/// Checks if MimePart is an attachment.
		/// </summary>
		public bool IsAttachment() {
			return HeaderCollection.IsAttachment(this.headerCol);
		}

        /// <summary>
        /// Checks the MimePart Content-Type
        /// </summary>
        /// <returns>Returns the boolean result is the Content-Type equals contentTypeSting</returns>
        public bool IsContentType(String contentTypeString) {
            return HeaderCollection.IsContentType(this.headerCol, contentTypeString);
        }

		/// <summary>
		/// Checks if MimePart is an embedded resource. 
		/// </summary>
        public bool IsEmbedded() {
            return HeaderCollection.IsEmbedded(this.headerCol);
        }
		/// <summary>
		/// Checks if MimePart is an inline attachment.
		/// </summary>
		public bool IsInline() {
            return HeaderCollection.IsInline(this.headerCol);
		}

        /// <summary>
        /// Returns true if the MimePart is an image.
        /// This calss checthe content-type to see if it is an image type
        /// </summary>
        public bool IsImage() {
            return IsImage(null);
        }
        /// <summary>
        /// Returns true   if the MimePart is an image.
        /// This calss checthe content-type to see if it is an image type
        /// and is of a spcific subtype. Like JPEG, GIF, etc..
        /// </summary>
        /// <param name="subtype">Image's specific subtype. Like JPEG, GIF, etc..</param>
        public bool IsImage(String subtype) {
            return HeaderCollection.IsImage(this.headerCol, subtype);
        }

		/// <summary>
		/// Checks if MimePart is a message.
		/// </summary>
		public bool IsMessage() {
            return HeaderCollection.IsMessage(this.headerCol);
		}

		/// <summary>
		/// Checks if the MimePart has sub MimeParts.
		/// </summary>
        public Boolean IsMultiPart() {
            return HeaderCollection.IsMultiPart(this.headerCol);
		}

        public void MarkAsAttachment() {
            // Creates the header when missing. Any existing disposition value is replaced.
            if (ContentDisposition == null) {
                Header h = new Header();
                h.Name = "content-disposition";
                ContentDisposition = h;
            }
            ContentDisposition.Value = "attachment";
        }
        
        public void MarkAsInLine() {
            if (ContentDisposition == null) {
                Header h = new Header();
                h.Name = "content-disposition";
                ContentDisposition = h;
            }
            ContentDisposition.Value = "inline";
        }

		/// <summary>
		/// Returns the parent MimeMessage of this MimePart
		/// </summary>
        public MimePart ParentMessage() {
            // Follows Parent links to the root. The root is returned even when it is not a
            // MimeMessage.
            MimePart part = this;
            while (part.Parent != null) {
                part = part.Parent;
            }
            return part;
        }

		/// <summary>
		/// Creates and returns a preview of the current MimePart.
		/// Returns up to the first 512 characters of the MimePart.
		/// WARNING: Do not use this on messages that are too large.
		/// </summary>
        public String PreviewText() {
            return this.PreviewText(512);
        }
        /// <summary>
        /// Creates and returns a preview of the current MimePart.
        /// Returns up to the specified number of characters of the MimePart.
        /// WARNING: Do not use this on messages that are too large.
        /// </summary>
        /// <param name="characterCount">How many characters of the MimePart to return.</param>
        public String PreviewText(int characterCount) {
            string result = this.DecodedText();
            if (result == null || result.Trim().Length == 0) {
                return String.Empty;
            }

			// EmptyHeader is used so a missing Content-Type does not throw here. Only types
			// containing "html" get full tag stripping.
			if (Header.EmptyHeader(this.ContentType).Value.ToLower().IndexOf("html") > -1) {
                result = StripHTMLTags(result);
            } else {
                result = StripHTML(result);
            }

            result = result.Trim();

            // The cut is made after stripping and trimming, so characterCount counts visible text
            // and not markup.
            if (result.Length > characterCount) {
                result = result.Substring(0, characterCount);
            }

            return result;
        }

		/// <summary>
		/// Save the MimePart contents to the specified directory.
		/// The Attachment's name will be automatically generated. Use Save(String directoryPath, String fileName); to
		/// specify a name.
		/// </summary>
		/// <param name="directoryPath">A valid directory path to save the attchment to. The directory must exist. No Write permissions to the directory will throw an exception.</param>
        public bool Save(String directoryPath) {
            return this.Save(directoryPath, false, null);
        }
		/// <summary>
		/// Save the MimePart contents to the specified directory.
		/// The Attachment's name will be automatically generated. Use Save(String directoryPath, String fileName); to
		/// specify a name.
		/// </summary>
		/// <param name="directoryPath">A valid directory path to save the attchment to. The directory must exist. No Write permissions to the directory will throw an exception.</param>
		/// <param name="overwriteFile">If true, will overwrite file if it exists</param>
        public bool Save(string directoryPath, bool overwriteFile) {
            return this.Save(directoryPath, overwriteFile, null);


        }

        /// <summary>
        /// Save the MimePart contents to the specified directory.
        /// </summary>
        /// <param name="directoryPath">A valid directory path to save the attchment to. The directory must exist. No Write permissions to the directory will throw an exception.</param>
        /// <param name="overwriteFile">If true, will overwrite file if it exists.</param>
        /// <param name="filename">Filename to save the contents as.</param>
		public bool Save(string directoryPath , bool overwriteFile , string filename) {
			return Save(directoryPath, overwriteFile, filename, null);
		}

        /// <summary>
        /// Save the MimePart contents to the specified directory.
        /// Used internally
        /// </summary>
        /// <param name="directoryPath">A valid directory path to save the attachment to. The directory must exist. No Write permissions to the directory will throw an exception.</param>
        /// <param name="overwriteFile">If true, will overwrite file if it exists</param>
        /// <param name="filename">Filename to save the contents as.</param>
		public bool Save(string directoryPath, bool overwriteFile, string filename, string suggestedName){
			// A separator is appended so that FullName ends with one and the file name can be
			// joined by plain concatenation below.
			DirectoryInfo di = new DirectoryInfo(directoryPath + Path.DirectorySeparatorChar);
            if (!Directory.Exists(di.FullName)) {
				throw new MimeException("Unable to locate directory '" + di.FullName + "'");
            }

            // Name order: an explicit filename, then AttachmentName, then Filename, then Name,
            // then a generated name from ResolveFileName.
            String chosenName = null;
            if (filename != null && filename.Trim().Length > 0) {
                chosenName = filename;
            } else {
				string attachName = this.AttachmentName();
                if (attachName != null && attachName.Length > 0) {
                    chosenName = attachName;
                } else if (this.Filename != null && this.Filename.Length > 0) {
                    chosenName = this.Filename;
                } else if (this.Name != null && this.Name.Length > 0) {
                    chosenName = this.Name;
                } else {
                    chosenName = this.ResolveFileName(suggestedName, this.ContentTypeString);
                }
            }

            string fullPath = di.FullName + chosenName;
			// When overwriting is not allowed and the file exists, the method returns false
			// without writing anything.
			if (!overwriteFile && File.Exists(fullPath))
            {
				return false;
			}
			FileStream fs;
			
                // If the chosen name is rejected as a path (ArgumentException or
                // NotSupportedException), the save is retried once with a generated name. The
                // exception is rethrown only when the generated name is the same one that failed.
                try
                {
					fs = File.Create(fullPath);
                } catch (ArgumentException ae)
                {
                    String newFilename = this.ResolveFileName(suggestedName, this.ContentTypeString);
                    if (chosenName != newFilename)
                    {
                        fullPath = di.FullName + newFilename;
                        fs = File.Create(fullPath);
                    }
					else
					{
						throw ae;
					}
                } catch (NotSupportedException nse)
				{
                    String newFilename = this.ResolveFileName(suggestedName, this.ContentTypeString);
					if (chosenName != newFilename)
					{
                        fullPath = di.FullName + newFilename;
                        fs = File.Create(fullPath);
					} else {
						throw nse;
					}
				}  
            try {
                this.WriteToStream(fs);
            } finally {
                fs.Close();
            }
			fs = null;
			return true;
		}

        /// <summary>
        /// Saves the MimePart to a file.
        /// </summary>
        /// <param name="path">File to save the Decoded file content to.</param>
		public bool SaveAs(String path) {
            // Creates or truncates the file at path and writes the bytes from Data(), unlike Save
            // which picks a name inside a folder.
            FileStream fs = File.Create(path);
            try {
                byte[] data = this.Data();
                fs.Write(data, 0, data.Length);
            } finally {
                fs.Close();
            }
            fs = null;
            return true;
        }
		/// <summary>
		/// Adds and/or replaces a Header for this MimePart.
		/// </summary>
		/// <param name="header">The message header.</param>
        public void SetHeader(Header header) {
            if (header == null) {
                return;
            }

            // A blank value removes the existing header first. The header is then still added or
            // replaced below, so the part ends up with the blank header.
            if (header.Value == null || header.Value.Trim().Length == 0) {
                this.headerCol.Remove(header.Name);
            }

            // Headers without a name are never stored.
            if (header.Name != null && header.Name.Trim().Length > 0) {
                if (headerCol.Contains(header.Name)) {
                    headerCol[header.Name] = header;
                }else {
                    headerCol.Add(header);
                }
            } 
        }
        /// <summary>
        /// Adds and/or replaces a Header for this MimePart.
        /// </summary>
        /// <param name="name">The message header field name.</param>
        /// <param name="value">The message header value.</param>
        public void SetHeader(String name, String value) {
            if (name == null) {
                return;
            }

            // As with the Header overload, a blank value removes the header and then sets it again
            // with the blank value.
            if (value == null || value.Trim().Length == 0) {
                this.headerCol.Remove(name);
            }

            Header h = new Header(name, value);
            this.headerCol[name] = h;
        }
        
		/// <summary>
		/// Sets the raw text of the MimePart with the input text.
		/// The method will take care of setting the Content-Transfer-Encoding header to be equal to the
		/// specified encoding and will be able to be parsed by mail clients.
		/// </summary>
        public void SetRawText(String text, MimeEncoding encoding) {
            if (text == null) {
                this.RawText = String.Empty;
                return;
            }

            String charset = this.GetCharSet();
            // Content-Transfer-Encoding is set from the encoding before the body is encoded. The
            // branches below then overwrite it with their own header text.
            this.ContentTransferEncoding = Header.ContentTransferEncoding(MimeHelper.EncodingText(encoding));
            if (encoding == MimeEncoding.Base64) {
                // Base64 encodes the bytes of the text in the resolved charset, so non-ASCII text
                // survives as those bytes.
                Encoding enc = Utility.GetEncoding(charset);
                byte[] data = enc.GetBytes(text);
                this.rawText = Utility.EncodeBase64(data);
                this.SetHeader(HeaderKeys.Key7, "base64");

            } else if (encoding == MimeEncoding.QuotedPrintable) {
                this.rawText = Utility.EncodeQP(text, charset);
                this.SetHeader(HeaderKeys.Key7, "Quoted-Printable");
            } else {
                this.rawText = text;
            }
        }

		/// <summary>
		/// Sets the raw data of the MimePart with the input data.
		/// The method will take care of setting the Content-Transfer-Encoding header to be equal to the
		/// specified encoding and will be able to be parsed by mail clients.
		/// </summary>
        public void SetRawText(byte[] data, MimeEncoding encoding) {
            if (data == null || data.Length == 0) {
                this.rawText = String.Empty;
                return;
            }

            if (encoding == MimeEncoding.Base64) {
                this.rawText = Utility.EncodeBase64(data);
                this.SetHeader(HeaderKeys.Key7, "base64");
            } else if (encoding == MimeEncoding.QuotedPrintable) {
                String charset = this.GetCharSet();
                Encoding enc = Utility.GetEncoding(charset);
                // Quoted-printable and plain paths turn the bytes back into text using the part's
                // charset before storing them.
                String text = enc.GetString(data);
                this.rawText = Utility.EncodeQP(text, charset);
                this.SetHeader(HeaderKeys.Key7, "Quoted-Printable");
            } else {
				String charset = this.GetCharSet();
				Encoding enc = Utility.GetEncoding(charset);
				String text = enc.GetString(data);
				this.rawText = text;
            }
        }

		/// <summary>
		/// Returns the MimePart in text form.
		/// </summary>
		public override String ToString() {
			StringBuilder sb = new StringBuilder();

			if (headerCol != null && headerCol.Count > 0) {
                sb.Append(headerCol.ToString());
            }

			// The blank line always follows the headers, even when there are none. This marks
			// where the body starts.
			sb.Append("\r\n"); // Separates the Headers with the Body

            if (this.partCollection != null && partCollection.Count > 0) {
                String boundary = this.Boundary;
                // The preamble, when present, comes before the first boundary line.
                if (preamble != null) {
                    sb.Append(preamble);
                    sb.Append("\r\n");
                }
                for (int i=0;i<partCollection.Count;i++) {
                    // Parts after the first are preceded by CRLF, so each "--boundary" starts on
                    // its own line.
                    if (i>0) {
                        sb.Append("\r\n");
                    }
                    MimePart part = (MimePart)partCollection[i];
                    sb.Append("--");
                    sb.Append(boundary);
                    sb.Append("\r\n");
                    sb.Append(part.ToString());
                }
                // The closing delimiter is "--boundary--" on its own line, which ends the
                // multipart body.
                sb.Append("\r\n--");
				sb.Append(boundary);
				sb.Append("--\r\n");
			} else if (this.RawText != null) {
                // An empty RawText falls back to RawData read as iso-8859-1. That charset maps
                // each byte to one character, so any byte sequence converts.
                if (this.RawText != String.Empty) {
                    sb.Append(this.RawText);
                } else if (this.RawData != null && this.RawData.Length > 0) {
                    try {
                        System.Text.Encoding enc = Utility.GetEncoding("iso-8859-1");
                        sb.Append(enc.GetString(this.RawData));
                    }
                    catch {}
                }              
            }

			return sb.ToString();
        }

		/// <summary>
		/// UnZips/UnCompress an attachment that is zipped.
		/// Will throw various IOExceptions if you don't have enough
		/// permissions to write to the specified directory
		/// </summary>
		/// <param name="directoryPath">Directory to place UnZipped/UnCompressed MimePart</param>
        public bool UnZip(string directoryPath) {
            bool result = true;
			if (directoryPath == null  || directoryPath.Trim().Length == 0) { 
				throw new ArgumentNullException("directoryPath","directoryPath cannot be null or a zero length string.");
			}

			directoryPath = directoryPath.Trim();
			if (!Directory.Exists(directoryPath)) {
				throw new DirectoryNotFoundException("Unable to locate " + directoryPath);
			}
			Stream s = this.DataStream();
			if (s == null){
				return false;
			}
			// basePath always ends with a separator so IsWithinDirectory compares whole folder
			// names, not partial ones.
			string basePath = Path.GetFullPath(directoryPath);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				basePath += Path.DirectorySeparatorChar;
			}
			ZipArchiveReader storage = new ZipArchiveReader(s);

			ZipEntry entry;
			while ((entry = storage.GetNextEntry()) != null) {
				entry.UpdateFileInfo();
                // Every entry's folder is resolved to a full path and checked against basePath
                // before anything is created. A name containing ".." segments that climbs out of
                // the target folder throws instead of writing.
                string dirs = Path.GetDirectoryName(entry.FileInformation.FullName);
                dirs = Path.GetFullPath(Path.Combine(directoryPath, dirs));
                if (!IsWithinDirectory(basePath, dirs))
                {
                    throw new IOException("Zip entry '" + entry.FileInformation.FullName + "' is outside of " + directoryPath);
                }
                if (!Directory.Exists(dirs))
                {
                    Directory.CreateDirectory(dirs);
                }

                String filename = Path.GetFileName(entry.FileInformation.FullName);
				// An empty file name means the entry is a folder only. The folder was already
				// created above, so no file is written.
				if (filename != String.Empty) {		
					// The file path is checked again after combining, because the file name can
					// carry its own relative segments apart from the folder part.
					string filePath = Path.GetFullPath(Path.Combine(dirs, filename));
					if (!IsWithinDirectory(basePath, filePath)) {
						throw new IOException("Zip entry '" + entry.FileInformation.FullName + "' is outside of " + directoryPath);
					}
					// Copies in 2048-byte chunks until Read returns zero, which marks the end of
					// the current entry.
					using (FileStream fs = File.Create(filePath)) {
	                    int size = 2048;
						byte[] data = new byte[2048];
						while (true) {
							size = storage.Read(data, 0, data.Length);
							if (size > 0) {
								fs.Write(data, 0, size);
							} else {
								break;
							}
						}
					}
				}
				
			}
			return result;
		}

		/// <summary>
		/// Writes the decoded data to the specified Stream object.
		/// </summary>
        public void WriteToStream(Stream stream) {
            byte[] data = this.Data();
            if (data != null) {
                stream.Write(data, 0, data.Length);
            }
        }

		/// <summary>
		/// Writes the decoded data to the specified Stream object using the specified Encoding text encoding.
		/// </summary>
        public void WriteToStream(Stream stream, Encoding encoding) {
            byte[] data = this.Data(encoding);
            if (data != null) {
                stream.Write(data, 0, data.Length);
            }
        }
        #endregion

		#region encodingMethods
		/// <summary>
		/// Convert the text into a MimePart.
		/// The Text parameter is the mime part including headers.
		/// </summary>
        public void Parse(String text) {
            this.Parse(text, ResolveEncoding());
        }

		/// <summary>
		/// Convert the text into a MimePart.
		/// The Text parameter is the mime part including headers.
		/// </summary>
        public void Parse(String text, Encoding encoding) {
            aspNetMimeInternal.MimeReader rdr = new aspNetMimeInternal.MimeReader(text, encoding);
            this.parse(rdr);
        }

		/// <summary>
		/// Parse a MimePart from a Stream object
		/// </summary>
        public void Parse(Stream stream) {
            this.Parse(stream, ResolveEncoding());
        }

		/// <summary>
		/// Parse a MimePart from a Stream object using the specified encoding
		/// </summary>
        public void Parse(Stream stream, Encoding encoding) {
            aspNetMimeInternal.MimeReader rdr = new aspNetMimeInternal.MimeReader(stream, encoding);
            this.parse(rdr);
        }

		/// <summary>
		/// Parse byte array -> MimePart.
		/// This array must be the whole MimePart including headers, etc.
		/// </summary>
        public void Parse(byte[] data) {
            this.Parse(data, ResolveEncoding());
        }

        /// <summary>
        /// Convert the data into a MimePart.
        /// The data parameter is the raw mime part including headers.
        /// </summary>
        public void Parse(byte[] data, Encoding encoding) {
			ParseBytes(data, 0, data.Length, encoding);
        }

		/// <summary>
		/// Parses a slice of data without copying it. The MemoryStream is read-only over the given
		/// range.
		/// </summary>
		internal void ParseBytes(byte[] data, int start, int length, Encoding encoding) {
			MemoryStream ms = new MemoryStream(data, start, length, false);
			aspNetMimeInternal.MimeReader rdr = new aspNetMimeInternal.MimeReader(ms, encoding);

            parse(rdr);
			ms.Close();
			ms = null;
		}

		/// <summary>
		/// Headers must be parsed first. Decoding the body depends on the charset and transfer
		/// encoding found there.
		/// </summary>
		private void parse(aspNetMimeInternal.MimeReader rdr) {
			aspNetMimeInternal.MimeReader.ParseHeaders(rdr, headerCol);
			parseBody(rdr);
		}

        #endregion

        #region static methods
        /// <summary>
        /// Creates a new MimePart from the supplied binary.
        /// Header created using MimeEncoding.Base64 for encoding.
        /// </summary>
        /// <param name="data">Data to create the MimePart from.</param>
        /// <returns>New MimePart object with the specified data.</returns>
        public static MimePart CreateFromBinary(byte[] data) {
            return CreateFromBinary(data, MimeEncoding.Base64);
        }

        /// <summary>
        /// Creates a new MimePart from the supplied binary.
        /// </summary>
        /// <param name="data">Data to create mimepart from. Binary format.</param>
        /// <param name="mimeEncoding">Encoding type to use.</param>
        public static MimePart CreateFromBinary(byte[] data, MimeEncoding mimeEncoding) {
            MimePart part = new MimePart();

            // The transfer-encoding header is set before LoadData, so the data can be loaded
            // according to that encoding.
            Header header = new Header();
            header.Name = HeaderKeys.Key7;
            header.Value = MimeHelper.EncodingText(mimeEncoding);
            part.ContentTransferEncoding = header;

            part.LoadData(data);
            return part;
        }

        /// <summary>
        /// Creates a new MimePart from the supplied file. Will attempt to determine
        /// content-type and create necessary headers based off the file's name.
        /// Assumes MimeEncoding.Base64 as the encoding scheme.
        /// </summary>
        /// <param name="path">Path to the file being attached</param>
        public static MimePart CreateFromFile(String path) {
            return CreateFromFile(path, MimeEncoding.Base64);
        }

        /// <summary>
        /// Creates a new MimePart from the supplied file. Will attempt to determine
        /// content-type and create necessary headers based off the file's name.
        /// </summary>
        /// <param name="path">Path to the file being attached</param>
        /// <param name="mimeEncoding">Encoding type to use</param>
        public static MimePart CreateFromFile(String path, MimeEncoding mimeEncoding) {
            MimeHelper.RequiresString("path", path);
            byte[] data = MimeHelper.DataFromFile(path);
            MimePart part = CreateFromBinary(data, mimeEncoding);

            String filename = MimeHelper.ExtractFileName(path);
            String contentType = MimeHelper.ContentType(filename);

            Header header = new Header();
            header.Name = HeaderKeys.Key8;
            header.Value = contentType;
            part.ContentType = header;

            // Name and Filename are both set, so readers that look at either the Content-Type or
            // the Content-Disposition parameter find the file name.
            part.Name = filename;
            // Setting Filename creates an "attachment" Content-Disposition header when none
            // exists.
            part.Filename = filename;
            // MimeEncoding is set again after the headers are built, so the final
            // transfer-encoding header text comes from SetMimeEncoding.
            part.MimeEncoding = mimeEncoding;
            return part;
        }

        /// <summary>
        /// Creates a new MimePart from the supplied Stream object.
		/// Uses the default of base64 encoding.
        /// </summary>
        /// <param name="stream">Stream object to import data from.</param>
        public static MimePart CreateFromStream(Stream stream) {
            return CreateFromStream(stream, MimeEncoding.Base64);
        }

        /// <summary>
        /// Creates a new MimePart from the supplied Stream object using the specified encoding scheme.
        /// </summary>
        /// <param name="stream">Stream object to import data from.</param>
        /// <param name="mimeEncoding">Encoding scheme to use to generate headers.</param>
        public static MimePart CreateFromStream(Stream stream, MimeEncoding mimeEncoding) {
            byte[] data = MimeHelper.DataFromStream(stream);
            return CreateFromBinary(data, mimeEncoding);
        }

        /// <summary>
        /// Creates a new MimePart from the supplied String object.
        /// </summary>
        public static MimePart CreateFromString(String contents) {
			// Defaults to US-ASCII and quoted-printable.
			return CreateFromString(contents, "US-ASCII", MimeEncoding.QuotedPrintable);
        }

        /// <summary>
        /// Creates a new MimePart from the supplied String object.
        /// </summary>
        /// <param name="contents">String to create MimePart from</param>
        /// <param name="characterSet">Character encoding</param>
        /// <param name="mimeEncoding">Mime Encoding</param>
        public static MimePart CreateFromString(String contents, String characterSet, MimeEncoding mimeEncoding) {
            MimePart part = new MimePart();
            // CharSet is assigned first, because SetRawText encodes the body in the part's charset.
            if (characterSet != null) {
                part.CharSet = characterSet;
            }
            part.SetRawText(contents, mimeEncoding);
            part.MimeEncoding = mimeEncoding;
            return part;
        }
        #endregion

        #region helper functions
        /// <summary>
        /// Appends a trailing separator before the prefix test. This keeps the base folder itself
        /// inside, because its own path then equals basePath. It also stops a sibling such as
        /// "out2" from matching a base of "out".
        /// </summary>
        private static bool IsWithinDirectory(String basePath, String fullPath) {
            String path = fullPath;
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                path += Path.DirectorySeparatorChar;
            }
            // The comparison ignores case, so "C:\Out\" and "c:\out\" count as the same folder on
            // a case-insensitive file system.
            return path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A suggested name is used verbatim. Otherwise the name is a GUID without dashes plus an
        /// extension taken from the content type.
        /// </summary>
        internal String ResolveFileName(String suggestedName, String contentType) {
            String uniqueFileName = String.Empty;
            if (suggestedName != null) {
                uniqueFileName = suggestedName;
            } else {
                String ext = MimeHelper.FileExtensionFromContentType(contentType);
                // The GUID gives a 32-character hex name, so generated files in one folder do not
                // collide in practice.
                uniqueFileName = System.Guid.NewGuid().ToString().Replace("-", String.Empty) + ext;
            }
            return uniqueFileName;
        }

        private String ExtractBoundary(String text) {
            // Only a quoted boundary parameter matches. An unquoted value gives String.Empty.
            string pattern = "boundary\\s*?=\\s*?\"(?<boundary>[^\"]*?)\"";
            Match m = Regex.Match(text, pattern);
            if (m.Groups["boundary"].Captures.Count > 0) {
                return m.Groups["boundary"].Captures[0].Value;
            }
            return String.Empty;
        }

        private MimeEncoding GetEncoding() {
            MimeEncoding enc = MimeEncoding.Bit7;
            // Uses ValueComplete, and a substring test rather than an exact match. Any value
            // containing "quoted-printable" or "base64" counts, and anything else is treated as
            // 7bit.
            if (this.ContentTransferEncoding != null && this.ContentTransferEncoding.Value.Length > 0) {
                string temp = ContentTransferEncoding.ValueComplete.ToLower();
                if (temp.IndexOf("quoted-printable") > -1) {
                    enc = MimeEncoding.QuotedPrintable;
                } else if (temp.IndexOf("base64") > -1) {
                    enc = MimeEncoding.Base64;
                }
            }
            return enc;
        }

        private MimeEncoding GetMimeEncoding() {
            MimeEncoding enc = MimeEncoding.None;
            Header h = this.ContentTransferEncoding;
            if (h == null || h.Value == null) {
                return enc;
            }
            // Unlike GetEncoding, this needs an exact match after trimming and lower-casing.
            // Unknown values map to MimeEncoding.None.
            String value = h.Value.Trim().ToLower();
            if (value.Length == 0) {
                return enc;
            }
            switch (value) {
                case "quoted-printable":
                    enc = MimeEncoding.QuotedPrintable;
                    break;
                case "7bit":
                    enc = MimeEncoding.Bit7;
                    break;
                case "base64":
                    enc = MimeEncoding.Base64;
                    break;
                case "8bit":
                    enc = MimeEncoding.Bit8;
                    break;
                case "binary":
                    enc = MimeEncoding.Binary;
                    break;
            }
            return enc;
        }

        private void SetMimeEncoding(MimeEncoding mimeEncoding) {
            switch (mimeEncoding) {
                // None removes the header, so the part carries no Content-Transfer-Encoding at
                // all.
                case MimeEncoding.None :
                    this.headerCol.Remove(HeaderKeys.Key7);
                    break;
                case MimeEncoding.Base64:
                    SetHeader(HeaderKeys.Key7, "Base64");
                    break;
                case MimeEncoding.QuotedPrintable:
                    SetHeader(HeaderKeys.Key7, "Quoted-Printable");
                    break;
                case MimeEncoding.Bit7:
                    SetHeader(HeaderKeys.Key7, "7Bit");
                    break;
                case MimeEncoding.Bit8:
                    SetHeader(HeaderKeys.Key7, "8Bit");
                    break;
                case MimeEncoding.Binary:
                    SetHeader(HeaderKeys.Key7, "Binary");
                    break;
            }
        }

        internal static String StripHTMLTags(String text) {
            if (text == null || text.Trim().Length == 0) {
                return String.Empty;
            }
            // Script blocks are removed with their contents first. Stripping tags first would
            // leave the script body behind as text.
            text = Regex.Replace(text, "<script[^>]*?>.*?</script>", String.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Tags become a space, not nothing, so words on either side of a tag do not run
            // together.
            text = Regex.Replace(text, "<[^>]*>", " ");
            // These common entities become spaces rather than their characters. The result is only
            // for preview.
            text = Regex.Replace(text, "&(copy|#169);|&(quot|#34);|&(amp|#38);|&(lt|#60);|&(gt|#62);|&(nbsp|#160);|&(iexcl|#161);|&(cent|#162);|&(pound|#163);|&middot;", " ");
            text = text.Replace("\t", " ");
            // Line breaks collapse to single spaces, and the next step merges any remaining runs
            // of whitespace.
            text = Regex.Replace(text, "([\\r\\n])+", " ");
            text = Regex.Replace(text, "\\s\\s+", " ");
            return text.Trim();
        }
        private String StripHTML(String text) {
            if (text == null || text.Trim().Length == 0) {
                return String.Empty;
            }
            text = text.Trim();
            text = Regex.Replace(text, "\\s\\s+", " ");
            return text;
        }

        private byte[] DecodeQuotedPrintableToBytes(String text) {
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < text.Length; i++) {
                char ch = text[i];
                if (ch == '=') {
                    try {
                        // Reads the two characters after '='. If the text ends early, indexing
                        // past the end throws and the catch skips the incomplete escape.
                        char ch1 = text[++i];
                        char ch2 = text[++i];
                        // "=" followed by CRLF is a soft line break. It is dropped, so the lines
                        // are joined without writing any bytes.
                        if (ch1 != '\r' || ch2 != '\n') {
                            String hex = Convert.ToString(ch1) + Convert.ToString(ch2);
                            // Parses the pair as hex, so "=3D" becomes byte 0x3D. A non-hex pair
                            // throws in Convert.ToByte and is skipped by the catch.
                            byte b = Convert.ToByte(hex, 16);
                            ms.WriteByte(b);
                        }
                    }
                    catch {}
                } else {
                    try {
                        // Other characters are written as their low byte, so the input is expected
                        // to hold only single-byte characters.
                        ms.WriteByte((byte)ch);
                    }
                    catch { }
                    }
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Falls back to MimeMessage.DefaultEncoding when the charset matches it or when looking up
        /// the charset throws, for example on an unknown name.
        /// </summary>
        internal Encoding ResolveEncoding() {
            Encoding enc = MimeMessage.DefaultEncoding;
            try {
                String charset = this.GetCharSet();
                // The comparison trims and lower-cases the charset, so " UTF-8" still counts as
                // the default.
                if (charset.ToLower().Trim() != MimeMessage.DefaultEncoding.WebName.ToLower()) {
                    enc = Utility.GetEncoding(charset);
                }
            }
            catch {
                enc = MimeMessage.DefaultEncoding;
            }
            return enc;
        }

        /// <summary>
        /// Only a charset named exactly "utf-7" (in any letter case) triggers this. It has the side
        /// effect of rewriting every header through ReEncodeHeaders.
        /// </summary>
        private Boolean ReEncodeCharset() {
            bool result = false;
            if (this.CharSet != null && this.CharSet.ToLower() == "utf-7") {
                result = true;
                ReEncodeHeaders();
            }
            return result;
        }

        private void ReEncodeHeaders() {
            for (int i = 0; i < this.headerCol.Count; i++) {
                Header h = this.headerCol[i];
                String headerString = h.ToString();
                // Each header's text is turned into ASCII bytes and decoded as UTF-7, so
                // modified-base64 runs in the header become normal characters. The header is then
                // re-parsed from the result.
                Byte[] headerBytes = Encoding.ASCII.GetBytes(headerString);
                headerString = Encoding.UTF7.GetString(headerBytes);
                h.Parse(headerString);
            }
        }

        /// <summary>
        /// Reads the setting from the root message. It is false when the root is a plain MimePart.
        /// </summary>
        private Boolean CheckUUEncoding()
        {
            Boolean result = false;
            MimePart tempPart = this.ParentMessage();
            MimeMessage msg = tempPart as MimeMessage;
            if (msg != null) { 
                result = msg.CheckUUEncoding;
            }
            return result;
        }


        /// <summary>
        /// A header is created only when a non-empty value is being set. Clearing a parameter on a
        /// header that does not exist adds nothing.
        /// </summary>
        internal void SetHeaderParameter (String header, String paramName, String paramValue) {
            if (header == null || header.Trim().Length == 0) {
                return;
            }
            Header h = headerCol[header];
            if (h == null) {
                if (paramValue == null || paramValue.Trim().Length == 0) {
                    return;
                }
            }
            if (h == null) {
                h = new Header(header, String.Empty);
                headerCol.Add(h);
            }
            // A null or blank value removes the parameter instead of storing an empty one.
            if (paramValue != null && paramValue.Trim().Length > 0) {
                h.HeaderParameters[paramName] = paramValue;
            } else {
                h.HeaderParameters.Remove(paramName);
            }
        }

        #endregion

    }
}
