using System.IO;


namespace aspNetMimeInternal
{
    /// <summary>
    /// Attachment content that can be saved to disk or turned into a <see cref="aspNetMime.MimePart"/>
    /// </summary>
    internal class MimeAttachment
    {
        #region Properties
        public string ContentTypeString
        {
            get
            {
                return this.contentTypeString;
            }
            set
            {
                this.contentTypeString = value;
                this.IsDirty = true;
            }
        }
        private string contentTypeString;

        public string Filename
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
                this.IsDirty = true;
            }
        }
        private string fileName;


        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                this.IsDirty = true;
            }
        }
        private string name;


        public string ContentId
        {
            get
            {
                return this.contentId;
            }
            set
            {
                this.contentId = value;
                this.IsDirty = true;
            }
        }
        private string contentId;


        /// <summary>Binary content of this attachment</summary>
        public byte[] Value
        {
            get
            {
                return this.binaryValue;
            }
            set
            {
                this.binaryValue = value;
                this.IsDirty = true;
            }
        }
        private byte[] binaryValue;
        #endregion


        /// <summary>True once any property has been set</summary>
        internal bool IsDirty = false;

        /// <summary>
        /// Saves the attachment content to the disk
        /// </summary>
        /// <remarks>Uses the 'Filename' property to build the name of the file, if that property is null, then the 'Name' property.
        /// If the final result is null, then use the 'defaultFileName' argument</remarks>
        public void SaveTo(string dir, string defaultFileName)
        {
            // Filename wins over Name; the argument is used only when both are absent or reduce to
            // no usable name.
            string saveFileName = this.Filename;

            if (saveFileName == null)
            {
                saveFileName = this.Name;
            }

            if (saveFileName != null)
            {
                // Only the file name part is used, so the file always lands in 'dir'
                saveFileName = System.IO.Path.GetFileName(saveFileName);
                // Empty, current and parent names would not name a file inside dir, so they fall
                // back to the default.
                if (saveFileName.Length == 0 || saveFileName == "." || saveFileName == "..")
                {
                    saveFileName = null;
                }
            }

            if (saveFileName == null)
            {
                saveFileName = defaultFileName;
            }

            // Path.Combine returns saveFileName alone if it is rooted; GetFileName above strips
            // roots from Filename and Name, but defaultFileName is used as given.
            string fullFilename = System.IO.Path.Combine(dir, saveFileName);

            // Save content to disk
            if (this.Value != null)
            {
                // Flush(save) content to disk
                FileStream output = System.IO.File.Create(fullFilename);
                try
                {
                    output.Write(this.Value, 0, this.Value.Length);
                    output.Flush();
                }
                finally
                {
                    output.Close();
                }
            }
        }

        /// <summary>
        /// Builds the mime part of this attachment
        /// </summary>
        /// <returns></returns>
        internal aspNetMime.MimePart ToMimePart()
        {
            aspNetMime.MimePart returnPart = new aspNetMime.MimePart();

            // The part is always marked base64 before the data is loaded, whatever the content
            // type.
            returnPart.ContentTransferEncoding = new aspNetMime.Header(HeaderKeys.Key7, StringDecoder.Decode("ᓋᓊᓜᓎᒟᒝ"));
            returnPart.LoadData(this.binaryValue);

            if (this.contentTypeString != null)
            {
                returnPart.ContentTypeString = this.contentTypeString;
            }

            if (this.name != null)
            {
                returnPart.Name = this.name;
            }
            if (this.fileName != null)
            {
                returnPart.Filename = this.fileName;
            }

            if (this.contentId != null)
            {
                // Adds the content id as the Content-ID header; the value is passed through
                // unchanged.
                returnPart.Headers.Add(HeaderKeys.Key5, this.contentId);
            }

            return returnPart;
        }
    }
}
