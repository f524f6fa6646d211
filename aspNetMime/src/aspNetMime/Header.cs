/*
 * Represents one mail or MIME header. It turns header text into a name, a value, a parameter
 * collection and, for some names, an address collection, and it writes the header back out through
 * ToString. The constructor that takes a complete header stores a raw copy of the value and then
 * calls Parse, which resets all parsed state. Parse then either decodes the whole remainder as one
 * value or splits trailing parameter text, merging numbered segments before SplitParameters breaks
 * it into pairs. Decoding goes through UnfoldLines, IsEncodedHeader, JoinUtf8Words and
 * encodedWordRegex, and encoding is handed to MimeHelper. Output depends on shared state: a
 * non-null address collection wins, then RawValue unless Value was assigned, then the value and
 * its parameters.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using aspNetMimeInternal;

namespace aspNetMime
{
    /// <summary>
    /// Mime Header class.
    /// </summary>
    [Serializable]
    [CLSCompliant(true)]
    public class Header : IDisposable
    {
        /// <summary>
        /// Indicates whether the value was set explicitly.
        /// </summary>
        private bool shouldParse = false;

        /// <summary>
        /// Raw header value.
        /// </summary>
        private string rawValue;

        /// <summary>
        /// Stores the character used for folded lines.
        /// </summary>
        private char newlineChar = '\t';

        /// <summary>
        /// Indicates whether the object has been disposed.
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// Header addresses.
        /// </summary>
        private AddressCollection addresses;

        /// <summary>
        /// Header value charset.
        /// </summary>
        private string charSet;

        /// <summary>
        /// Header value encoding.
        /// </summary>
        private MimeEncoding headerEncoding = MimeEncoding.None;

        /// <summary>
        /// Header name.
        /// </summary>
        protected string headerName = null;

        /// <summary>
        /// Header value.
        /// </summary>
        protected string headerValue = null;

        /// <summary>
        /// Header parameters.
        /// </summary>
        protected NameValueCollection parameters = null;

        /// <summary>
        /// Gets or sets <see cref="AddressCollection"/> object.
        /// </summary>
        public AddressCollection Addresses
        {
            // Null unless Parse, through SetAddresses, or ParseAddresses built a collection, or a
            // caller assigned one. A non-null collection makes ToString write the addresses and
            // ignore Value, RawValue and the parameters.
            get { return this.addresses; }
            set { this.addresses = value; }
        }

        /// <summary>
        /// Gets or sets header value charset.
        /// </summary>
        public string CharSet
        {
            // ToString encodes the value only when this is non-null and HeaderEncoding is not
            // None. On its decode path, Parse overwrites it with the charset of the last encoded
            // word DecodeValue looked at.
            get { return this.charSet; }
            set { this.charSet = value; }
        }

        /// <summary>
        /// Gets header parameters collection.
        /// </summary>
        /// <remarks>
        /// If the header is a MIME header then this are it's paramters. If the header has no parameters then this object will not be null , but will have 0 count.
        /// </remarks>
        public NameValueCollection HeaderParameters
        {
            // Parse replaces this collection with a new instance each time it runs, so a reference
            // taken before a reparse no longer tracks the header.
            get { return this.parameters; }
        }

        /// <summary>
        /// Gets header value encoding type.
        /// </summary>
        /// <remarks>
        /// By default this value is <b>MimeEncoding.None</b>.
        /// </remarks>
        public MimeEncoding HeaderEncoding
        {
            // Only Parse's decode path resets this, through DecodeValue's out parameter. A header
            // whose parameters are split keeps whatever value it held before.
            get { return this.headerEncoding; }
            set { this.headerEncoding = value; }
        }

        /// <summary>
        /// Gets or sets the name of the header.
        /// </summary>
        public string Name
        {
            // Setting the name does not reparse anything. ToString returns an empty string while
            // the name is null or empty.
            get
            {
                return this.headerName;
            }
            set
            {
                this.headerName = value;
            }
        }

        /// <summary>
        /// Gets or sets raw header value.
        /// </summary>
        public string RawValue
        {
            // ToString writes this verbatim when there are no addresses and Value has never been
            // assigned. ParseAddresses also reads it as its input.
            get
            {
                return this.rawValue;
            }
            set
            {
                this.rawValue = value;
            }
        }

        /// <summary>
        /// Value of the header.
        /// </summary>
        /// <remarks>
        /// MIME parameters are not part of this Value, see <see cref="ValueComplete"/>.
        /// </remarks>
        /// <example>
        /// <para>Value can be for example "text/plain" if Name of the header is "Content-Type".</para>
        /// <para>Value can be "8bit" if Name of the header is "Content-Transfer-Encoding".</para>
        /// </example>
        public string Value
        {
            get { return this.headerValue; }
            // Assigning through this setter marks the header as explicitly set, so ToString
            // formats it from Value and the parameters instead of RawValue. Parse writes the field
            // directly and does not set the flag.
            set
            {
                this.shouldParse = true;
                this.headerValue = value;
            }
        }

        /// <summary>
        /// Gets complete header value.
        /// </summary>
        /// <remarks>
        /// Complete value includes MIME parameters.
        /// </remarks>
        public string ValueComplete
        {
            // Unlike ToString, this never encodes and never consults addresses. Indexing a
            // NameValueCollection by position returns all values stored under that key joined with
            // commas, so a duplicated key shows up once.
            get
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(this.parameters.Count + 2);
                stringBuilder.Append(this.headerValue);
                if (this.parameters.Count > 0)
                {
                    for (int i = 0; i < this.parameters.Count; i++)
                    {
                        // Each pair is written as the decoded prefix, the key, the decoded
                        // separator, the value and a closing decoded character, with the value
                        // copied exactly as stored and not escaped. FormatParameters builds the
                        // same text.
                        stringBuilder.Append(StringDecoder.Decode("ᒤᑶᑳᑲ") + this.parameters.Keys[i] + StringDecoder.Decode("ᒦᒋ") + this.parameters[i] + StringDecoder.Decode("ᒋ"));
                    }
                }
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Creates new empty header.
        /// </summary>
        public Header()
        {
            // Starting with an empty name and value and a zero-count collection lets
            // ValueComplete, FormatParameters and ToString read the name and Count without null
            // checks. The shouldParse flag stays false and rawValue stays null.
            this.headerName = string.Empty;
            this.headerValue = string.Empty;
            this.parameters = new NameValueCollection(0);
        }

        /// <summary>
        /// Creates new header and sets is name and value.
        /// </summary>
        /// <remarks><see cref="Header.Name"></see>=<see cref="Header.Value"/></remarks>
        /// <param name="name">Mail header name.</param>
        /// <param name="value">Mail header value.</param>
        public Header(string name, string value) : this()
        {
            // Value goes through its property, so shouldParse becomes true and ToString writes
            // Value instead of the null RawValue. No parameters are split out of the value here.
            this.Name = name;
            this.Value = value;
        }

        /// <summary>
        /// Creates new Mime header from the specified value.
        /// </summary>
        /// <param name="completeHeader">Mime header string.</param>
        public Header(string completeHeader) : this()
        {
            // store raw(original) value of header
            if (completeHeader != null)
            {
                // The raw value is everything after the first decoded separator, minus one leading
                // decoded character if present. It is captured before Parse runs, because Parse
                // resets the other fields but not rawValue. A null argument skips this block yet
                // still reaches Parse, whose IndexOf call throws NullReferenceException.
                int index = completeHeader.IndexOf(StringDecoder.Decode("ᒣ"));
                if (index > -1)
                {
                    if (completeHeader.Length > index)
                    {
                        this.rawValue = completeHeader.Substring(index + 1);
                        if (this.rawValue.StartsWith(StringDecoder.Decode("ᒉ")))
                        {
                            this.rawValue = this.rawValue.Remove(0, 1);
                        }
                    }
                }
            }
            this.Parse(completeHeader);
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization of this
        /// object.
        /// </summary>
        ~Header()
        {
            this.Dispose();
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public virtual void Dispose()
        {
            // The flag makes every call after the first a no-op. Strings are cleared and each
            // address is disposed, but the address collection and the parameters are kept. An
            // exception thrown by an address's Dispose ends the loop and is swallowed, and the
            // finally block still marks the object disposed.
            if (!this.isDisposed)
            {
                try
                {
                    this.rawValue = null;
                    this.headerName = null;
                    this.headerValue = null;
                    if (this.Addresses != null)
                    {
                        foreach (Address Address in this.Addresses)
                        {
                            Address.Dispose();
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    this.isDisposed = true;
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Parses complete header.
        /// </summary>
        public void Parse(string completeHeader)
        {
            // Parse first resets the name, value, parameters and addresses, so a Header parsed again
            // keeps nothing from the earlier parse. An early return leaves the name and value
            // empty and the parameter collection at count 0.
            int semicolon = 0;
            int find = 0;
            this.parameters = new NameValueCollection(0);
            this.headerName = string.Empty;
            this.headerValue = string.Empty;
            this.addresses = null;
            // When there is no separator, the empty name that results makes ToString return an
            // empty string for this header.
            semicolon = completeHeader.IndexOf(StringDecoder.Decode("ᒣ"));
            if (semicolon < 0)
            {
                return;
            }
            this.headerName = completeHeader.Substring(0, semicolon).Trim();
            // This searches for the decoded parameter delimiter starting at the separator. The
            // text between the separator and the delimiter becomes the value, and everything after
            // the delimiter is parameter text.
            find = completeHeader.IndexOf(StringDecoder.Decode("ᒤ"), semicolon);
            string headerNameLower = this.headerName.ToLower().Trim();
            // Headers with no delimiter, or whose lowercased name equals one of the listed
            // HeaderKeys, keep the whole remainder as a single value. DecodeValue decodes it and
            // also fills HeaderEncoding, CharSet and the fold character, so that delimiter
            // characters inside such values stay part of the value.
            if (find < 0 || headerNameLower == aspNetMimeInternal.HeaderKeys.Key15 || headerNameLower == aspNetMimeInternal.HeaderKeys.Key16 || headerNameLower == aspNetMimeInternal.HeaderKeys.Key2 || headerNameLower == aspNetMimeInternal.HeaderKeys.Key1 || headerNameLower == aspNetMimeInternal.HeaderKeys.Key13 || headerNameLower == aspNetMimeInternal.HeaderKeys.Key14 || headerNameLower == aspNetMimeInternal.HeaderKeys.Key19 || headerNameLower == aspNetMimeInternal.HeaderKeys.Key20)
            {
                string valueText = completeHeader.Substring(semicolon + 1, completeHeader.Length - (semicolon + 1)).Trim();
                this.headerValue = Header.DecodeValue(valueText, out this.headerEncoding, out this.charSet, out this.newlineChar);
                // SetAddresses receives the trimmed text from before decoding, so any encoded
                // words are still in it when addresses are parsed.
                this.SetAddresses(valueText);
                return;
            }
            this.headerValue = completeHeader.Substring(semicolon + 1, find - (semicolon + 1)).Trim();
            // If the value slice contains the decoded sequence, it is rebuilt from the lines
            // SplitLines returns. Empty lines are dropped. A leading tab is removed and a leading
            // space is kept, on every line including the first, and the last such character seen
            // becomes the fold character. For example, lines 'a' and '\tb' join to 'ab', and 'a'
            // and ' b' join to 'a b'.
            if (this.headerValue.IndexOf(StringDecoder.Decode("ᑶᑳ")) > -1)
            {
                string[] lines = MimeHelper.SplitLines(this.headerValue);
                this.headerValue = string.Empty;
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    if (line.Length > 0)
                    {
                        if (line[0] == '\t' || line[0] == ' ')
                        {
                            this.newlineChar = line[0];
                            if (line[0] == '\t')
                            {
                                line = line.Remove(0, 1);
                            }
                        }
                        this.headerValue += line;
                    }
                }
            }
            // From here on, symbols holds everything after the first delimiter. The rebuild below
            // and SplitParameters both work on this text.
            string symbols = completeHeader.Substring(find + 1, completeHeader.Length - (find + 1));

            string quotedTextTemp = StringDecoder.Decode("ᓗᓊᓖᓎᒓᒙᒦ");
            // The search lowercases the text first, so the decoded marker is found regardless of
            // case.
            int symIndexOf = symbols.ToLower().IndexOf(quotedTextTemp);

            // A match anywhere in the parameter text, at its very start too, triggers the rebuild.
            if (symIndexOf >= 0)
            {
                StringBuilder symBuilder = new StringBuilder();
                // Each line is handled on its own. symCount holds the segment number the next line
                // must carry to continue the current numbered parameter, and it starts at 0.
                StringReader symReader = new StringReader(symbols.Trim());
                int symCount = 0;
                string line;
                while ((line = symReader.ReadLine()) != null)
                {
                    line = line.Trim();
                    string segmentValue = string.Empty;
                    string segmentName = string.Empty;
                    // A line with no decoded assignment character, or with that character first,
                    // is appended whole after the decoded prefix without any name or value
                    // handling.
                    int symIndex = line.IndexOf(StringDecoder.Decode("ᒦ"));
                    if (symIndex <= 0)
                    {
                        symBuilder.Append(StringDecoder.Decode("ᒤᑶᑳᑲ") + line);
                    }
                    else
                    {
                        segmentName = line.Substring(0, symIndex);
                        // A name holding the decoded marker followed by the current symCount, not
                        // at position 0, counts as the next segment: the counter advances and the
                        // name is cut at the marker. Any other name resets the counter to 0. For
                        // example, a name carrying the marker and '0' sets symCount to 1, so the
                        // following line must carry '1'.
                        int markerIndex = segmentName.IndexOf(StringDecoder.Decode("ᒓ") + symCount.ToString());
                        if (markerIndex > 0)
                        {
                            symCount++;
                            segmentName = segmentName.Substring(0, markerIndex);
                        }
                        else
                        {
                            symCount = 0;
                        }
                        // The value is taken only when text follows the assignment character. Then
                        // at most one trailing decoded delimiter and one decoded enclosing
                        // character on each end are removed.
                        if (symIndex < line.Length - 1)
                        {
                            segmentValue = line.Substring(symIndex + 1);
                        }
                        segmentValue = segmentValue.Trim();
                        if (segmentValue.EndsWith(StringDecoder.Decode("ᒤ")))
                        {
                            segmentValue = segmentValue.Substring(0, segmentValue.Length - 1);
                        }
                        if (segmentValue.StartsWith(StringDecoder.Decode("ᒋ")))
                        {
                            segmentValue = segmentValue.Substring(1, segmentValue.Length - 1);
                        }
                        if (segmentValue.EndsWith(StringDecoder.Decode("ᒋ")))
                        {
                            segmentValue = segmentValue.Substring(0, segmentValue.Length - 1);
                        }
                        // While symCount is 0 or 1, a new name/value pair is written, so segment 0
                        // opens the pair. From segment 1 on, symCount is 2 or more and only the
                        // bare value is appended right after the text already written. Segments 0,
                        // 1 and 2 therefore produce one pair whose value is followed by the text
                        // of segments 1 and 2.
                        if (symCount < 2)
                        {
                            symBuilder.AppendFormat(StringDecoder.Decode("ᒤᑶᑳᓤᒙᓦᒦᓤᒚᓦ"), segmentName, segmentValue);
                        }
                        else
                        {
                            symBuilder.Append(segmentValue);
                        }
                    }
                }
                symbols = symBuilder.ToString();
                // Both the prefix and the format above begin with the character tested here, so
                // one leading copy is removed before splitting.
                if (symbols.StartsWith(StringDecoder.Decode("ᒤ")))
                {
                    symbols = symbols.Substring(1, symbols.Length - 1);
                }
            }

            // The fold character found in the parameter text goes into this local and is not
            // stored. The field keeps what the value rebuild or an earlier parse set.
            char newlineChar;
            symbols = UnfoldLines(symbols, out newlineChar);
            int symbolIndex = symbols.IndexOf(StringDecoder.Decode("ᒦ"));
            // Parameter text with no assignment character holds no parameters. It is appended back
            // to the value after the decoded delimiter with trailing whitespace trimmed, and the
            // collection stays empty.
            if (symbolIndex < 0)
            {
                this.headerValue = this.headerValue + StringDecoder.Decode("ᒤ") + symbols.TrimEnd();
                return;
            }
            // Each piece is split at its first assignment character, and pieces where it is
            // missing or comes first are skipped. NameValueCollection.Add keeps repeated names
            // under one key, and HeaderParameter returns the first of them.
            string[] parameters = this.SplitParameters(symbols.Trim());
            foreach (string paramPair in parameters)
            {
                symbolIndex = paramPair.IndexOf(StringDecoder.Decode("ᒦ"));
                if (symbolIndex > 0)
                {
                    // get param
                    string paramName = paramPair.Substring(0, symbolIndex).Trim();
                    string paramValue = paramPair.Substring(symbolIndex + 1, paramPair.Length - (symbolIndex + 1)).Trim();
                    if (paramValue.StartsWith(StringDecoder.Decode("ᒋ")))
                    {
                        paramValue = paramValue.Substring(1, paramValue.Length - 1);
                    }
                    if (paramValue.EndsWith(StringDecoder.Decode("ᒋ")))
                    {
                        paramValue = paramValue.Substring(0, paramValue.Length - 1);
                    }
                    // add to collection
                    this.HeaderParameters.Add(paramName, paramValue);
                }
            }
        }

        /// <summary>
        /// Sets header value.
        /// </summary>
        public void SetHeaderValue(string value, MimeEncoding mimeEncoding, string charSet)
        {
            // Encoding and charset are set before Value. ToString encodes the value whenever
            // mimeEncoding is not None and charSet is non-null, and the Value assignment marks the
            // header as explicitly set.
            this.HeaderEncoding = mimeEncoding;
            this.CharSet = charSet;
            this.Value = value;
        }

        /// <summary>
        /// Gets complete header.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A header built with the parameterless constructor, one that failed to parse, or one
            // that has been disposed has no name and produces an empty string.
            if (this.headerName == null || this.headerName.Length == 0)
            {
                return string.Empty;
            }
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(this.parameters.Count + 2);
            // append header name.
            stringBuilder.Append(this.headerName + StringDecoder.Decode("ᒣᒉ"));
            // Addresses take priority over every other source. A collection that formats to an
            // empty string makes the whole header empty, and parameters are never written in this
            // branch.
            if (this.addresses != null)
            {
                string addresses = this.addresses.ToString(true);
                if (addresses.Length == 0)
                {
                    return string.Empty;
                }
                stringBuilder.Append(addresses);
            }
            else if (!(this.shouldParse))
            {
                // Used when Value was never assigned. Parameter changes made after parsing are not
                // reflected. A header with no raw value, such as one with only Name set, writes
                // just the name and separator.
                stringBuilder.Append(this.rawValue);
            }
            else
            {
                string parameterText = this.FormatParameters();
                // An explicitly set header with neither a value nor parameters is omitted
                // entirely.
                if (this.headerValue == null || this.headerValue.Length == 0)
                {
                    if (parameterText == null || parameterText.Length == 0)
                    {
                        return string.Empty;
                    }
                }
                // When an encoding and a charset are both set, only the encoded value is written
                // and the parameters are dropped. Otherwise the plain value is followed by the
                // formatted parameters.
                if (this.headerEncoding != MimeEncoding.None && this.charSet != null)
                {
                    string encodedHeaderValue = Header.EncodeValue(this.headerValue, this.charSet, this.headerEncoding, this.newlineChar);
                    stringBuilder.Append(encodedHeaderValue);
                }
                else
                {
                    stringBuilder.Append(this.headerValue);
                    if (parameterText != null && parameterText.Length > 0)
                    {
                        stringBuilder.Append(parameterText);
                    }
                }
            }
            // Every non-empty result ends with the same decoded sequence that Parse looks for in
            // the value slice.
            stringBuilder.Append(StringDecoder.Decode("ᑶᑳ"));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Clones this Header object to a new Header object.
        /// </summary>
        /// <returns>Returns Header object.</returns>
        public Header Clone()
        {
            // Value is copied through its property, so the clone always has shouldParse true and
            // writes Value and parameters even where the source would write RawValue. newlineChar
            // is not copied and stays a tab. Indexing by key joins duplicate values with commas
            // into one entry, and an empty address collection is left null.
            Header newHeader = new Header();
            newHeader.Name = this.Name;
            newHeader.Value = this.Value;
            newHeader.CharSet = this.CharSet;
            newHeader.RawValue = this.RawValue;
            newHeader.HeaderEncoding = this.HeaderEncoding;
            if (this.parameters != null && this.parameters.Count > 0)
            {
                newHeader.parameters = new NameValueCollection(this.parameters.Count);
                foreach (string key in this.parameters)
                {
                    newHeader.parameters.Add(key, this.parameters[key]);
                }
            }
            if (this.Addresses != null && this.Addresses.Count > 0)
            {
                newHeader.Addresses = this.Addresses.Clone();
            }
            return newHeader;
        }

        /// <summary>
        /// Gets header parameter value.
        /// </summary>
        /// <returns></returns>
        public string HeaderParameter(string parameterName)
        {
            // GetValues returns null for an absent name. Lookups in a default NameValueCollection
            // ignore case, and when a name was added more than once only the first value is
            // returned.
            if (this.HeaderParameters == null)
            {
                return null;
            }
            string[] parameters = this.HeaderParameters.GetValues(parameterName);
            if (parameters == null)
            {
                return null;
            }
            return parameters[0];
        }

        /// <summary>
        /// Deocdes header value.
        /// </summary>
        /// <param name="headerValue"></param>
        /// <returns></returns>
        public static string DeocodeHeaderValue(string headerValue)
        {
            // Keeps only the decoded text and discards the encoding and charset that were
            // detected.
            string Charset;
            MimeEncoding MimeEncoding = MimeEncoding.None;
            string strHeaderValue = Header.DeocodeHeaderValue(headerValue, out MimeEncoding, out Charset);
            return strHeaderValue;
        }

        /// <summary>
        /// Deocdes header value.
        /// </summary>
        /// <param name="headerValue"></param>
        /// <param name="encoding"></param>
        /// <param name="charset"></param>
        /// <returns></returns>
        public static string DeocodeHeaderValue(string headerValue, out MimeEncoding encoding, out string charset)
        {
            // The fold character detected during unfolding is discarded.
            char c;
            return Header.DecodeValue(headerValue, out encoding, out charset, out c);
        }

        /// <summary>
        /// Decodes the specified mail header.
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public static string DecodeHeader(Header header)
        {
            // Only Name and Value are used. Parameters, addresses and RawValue do not appear in
            // the result.
            if (header == null)
            {
                return string.Empty;
            }
            return header.Name + StringDecoder.Decode("ᒣᒉ") + Header.DeocodeHeaderValue(header.Value);
        }

        /// <summary>
        /// Decodes the specified mail header.
        /// </summary>
        /// <param name="completeHeader"></param>
        /// <returns></returns>
        public static string DecodeHeader(string completeHeader)
        {
            if (completeHeader == null)
            {
                return string.Empty;
            }
            // Text without a separator parses to an empty name and value, so the result is just
            // the decoded separator.
            Header header = new Header(completeHeader);
            return DecodeHeader(header);
        }

        /// <summary>
        /// Determines whether specified mail header value is encoded.
        /// </summary>
        /// <remarks>
        /// Generally the header value should already be decoded.
        /// In order to decode the header value use <see cref="Header.Header(string)">Header.Header(string - Complete header)</see> Contructor.
        /// </remarks>
        /// <param name="headerValue">Mail header value</param>
        public static bool IsEncodedHeader(string headerValue)
        {
            if (headerValue == null)
            {
                return false;
            }
            // Only the positions are tested: the first decoded closing pair must sit more than two
            // characters after the first decoded opening pair. When the opening pair is absent,
            // index is -1, so a closing pair at position 2 or later still passes. For example, an
            // opening at 0 and a closing at 3 gives true, while a closing at 2 gives false.
            string value = headerValue.Trim();
            // check if header value contains encoded value
            int index = value.IndexOf(StringDecoder.Decode("ᒦᒨ"));
            int index2 = value.IndexOf(StringDecoder.Decode("ᒨᒦ"));
            if (index2 > index + 2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns empty header, if specified parametar is null.
        /// </summary>
        /// <param name="header"><see cref="Header"/> object.</param>
        /// <returns><see cref="Header"/> object.</returns>
        public static Header EmptyHeader(Header header)
        {
            // For null, the returned header is parsed from the decoded separator alone, so its
            // name is empty and its ToString is an empty string.
            if (header != null)
            {
                return header;
            }
            return new Header(StringDecoder.Decode("ᒣ"));
        }

        /// <summary>
        /// Encodes header value using specified charset and mime encoding.
        /// </summary>
        /// <param name="headerValue">Mail header value.</param>
        /// <param name="charSet">Charset.</param>
        /// <param name="headerEncoding">Transfer encoding type.</param>
        /// <returns>Returns encoded header value.</returns>
        public static string EncodeHeaderValue(string headerValue, string charSet, MimeEncoding headerEncoding)
        {
            // Folds with a tab every time, whereas ToString passes the fold character captured
            // while parsing.
            char newlineChar = '\t';
            return aspNetMimeInternal.MimeHelper.EncodeHeaderValue(headerValue, charSet, headerEncoding, newlineChar);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header ContentType(string value)
        {
            // Each factory passes one HeaderKeys constant as the name and the text through Value,
            // so the header counts as explicitly set. Nothing is split out, so any parameter text
            // stays inside Value.
            return new Header(aspNetMimeInternal.HeaderKeys.Key8, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header ContentDescription(string value)
        {
            return new Header(aspNetMimeInternal.HeaderKeys.Key3, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header ContentDisposition(string value)
        {
            return new Header(aspNetMimeInternal.HeaderKeys.Key4, value);
        }
        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header ContentLocation(string value)
        {
            return new Header(aspNetMimeInternal.HeaderKeys.Key6, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header ContentID(string value)
        {
            return new Header(aspNetMimeInternal.HeaderKeys.Key5, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header ContentTransferEncoding(string value)
        {
            return new Header(aspNetMimeInternal.HeaderKeys.Key7, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header MimeVersion(string value)
        {
            return new Header(aspNetMimeInternal.HeaderKeys.Key12, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header MessageId(string value)
        {
            return new Header(aspNetMimeInternal.HeaderKeys.Key11, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header Priority(string value)
        {
            return new Header(aspNetMimeInternal.HeaderKeys.Key18, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header ReplyTo(string value)
        {
            // Key13, like Key14 below, is one of the names Parse decodes as a whole value. Built
            // here, though, no addresses are parsed, so ToString writes the value unchanged.
            return new Header(aspNetMimeInternal.HeaderKeys.Key13, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header ReturnPath(string value)
        {
            return new Header(aspNetMimeInternal.HeaderKeys.Key14, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header Subject(string value)
        {
            // Key15 is also in Parse's whole-value list, but that list only matters when a header
            // is parsed from text.
            return new Header(aspNetMimeInternal.HeaderKeys.Key15, value);
        }

        /// <summary>
        /// Returns header.
        /// </summary>
        /// <param name="value">Header value.</param>
        /// <returns></returns>
        public static Header XMailer(string value)
        {
            return new Header(aspNetMimeInternal.HeaderKeys.Key17, value);
        }

        /// <summary>
        /// Decodes an encoded header value.
        /// </summary>
        /// <param name="headerValue"></param>
        /// <param name="encoding"></param>
        /// <param name="charset"></param>
        /// <param name="newlinechar"></param>
        /// <returns></returns>
        internal static string DecodeValue(string headerValue, out MimeEncoding encoding, out string charset, out char newlinechar)
        {
            // The outputs are reset first, so a plain value reports None, a null charset and a
            // tab. The input is unfolded, then checked with IsEncodedHeader, and only then are
            // adjacent words joined and each regex match replaced. The charset is read from each
            // match before its encoding letter is checked, so a skipped match still sets it, and
            // the last match decides both outputs.
            newlinechar = '\t';
            charset = null;
            encoding = MimeEncoding.None;
            if (headerValue == null) { return string.Empty; }

            string unfolded = Header.UnfoldLines(headerValue, out newlinechar);
            // check if header contains encoded value
            if (Header.IsEncodedHeader(unfolded))
            {
                unfolded = Header.JoinUtf8Words(unfolded);
                MatchCollection matches = Header.encodedWordRegex.Matches(unfolded);
                if (matches != null && matches.Count > 0)
                {
                    foreach (Match match in matches)
                    {
                        string decodedStrValue = string.Empty;
                        // These group names must match the named groups in encodedWordRegex, or
                        // the values come back empty and the match is skipped.
                        charset = match.Groups[StringDecoder.Decode("ᓌᓑᓊᓛᓜᓎᓝ")].Value;
                        string headerEncoding = match.Groups[StringDecoder.Decode("ᓎᓝᓢᓙᓎ")].Value.ToLower();
                        string encodedString = match.Groups[StringDecoder.Decode("ᓎᓝᓎᓡᓝ")].Value;
                        if (encodedString.Length > 0)
                        {
                            // The lowercased encoding group is compared against two decoded
                            // letters, one choosing quoted-printable and the other Base64. Any
                            // other letter leaves the matched text in place.
                            if (headerEncoding == StringDecoder.Decode("ᓚ"))
                            {
                                encoding = MimeEncoding.QuotedPrintable;
                                decodedStrValue = Header.DecodeQuotedPrintable(encodedString, charset);
                            }
                            else if (headerEncoding == StringDecoder.Decode("ᓋ"))
                            {
                                encoding = MimeEncoding.Base64;
                                decodedStrValue = Utility.FromBase64String(encodedString, charset);
                            }
                            else
                            {
                                continue;
                            }
                            // replace with decoded
                            string val = match.Groups[0].Value;
                            // String.Replace swaps every occurrence, so identical encoded words
                            // are all replaced at the first match, and later identical matches
                            // find nothing left to replace.
                            unfolded = unfolded.Replace(val, decodedStrValue);
                        }
                    }
                }
            }
            return unfolded;
        }

        private static string EncodeValue(string value, string charSet, MimeEncoding encoding, char foldChar)
        {
            return MimeHelper.EncodeHeaderValue(value, charSet, encoding, foldChar);
        }
        /// <summary>
        /// Null stays null. Every occurrence of one decoded character is replaced by another before
        /// Utility.DecodeQP decodes the text with the given charset.
        /// </summary>
        private static string DecodeQuotedPrintable(string value, string charset)
        {
            if (value == null) { return null; }
            value = value.Replace(StringDecoder.Decode("ᓈ"), StringDecoder.Decode("ᒉ"));
            return Utility.DecodeQP(value, charset, true);
        }

        /// <summary>
        /// Joins the lines SplitLines returns with no separator and drops empty lines. On lines
        /// after the first, a leading tab is removed and a leading space kept, and the last such
        /// character becomes foldChar. For example, 'Hi' and '\tthere' give 'Hithere' with a tab,
        /// while 'Hi' and ' there' give 'Hi there' with a space.
        /// </summary>
        private static string UnfoldLines(string value, out char foldChar)
        {
            foldChar = '\t';
            if (value == null) { return string.Empty; }
            string[] lines = MimeHelper.SplitLines(value);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.Length != 0)
                {
                    if (i > 0)
                    {
                        char first = line[0];
                        if (first == '\t' || first == ' ')
                        {
                            foldChar = first;
                            if (first == '\t')
                            {
                                line = line.Remove(0, 1);
                            }
                        }
                    }
                    sb.Append(line);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Empty or whitespace-only input is returned unchanged. Otherwise every utf8JoinRegex
        /// match is deleted.
        /// </summary>
        private static string JoinUtf8Words(string value)
        {
            if (value == null) { return string.Empty; }
            if (value.Trim().Length == 0) { return value; }
            return Header.utf8JoinRegex.Replace(value, string.Empty);
        }

        /// <summary>
        /// Returns null rather than an empty string when there are no parameters, which is why
        /// ToString checks for both.
        /// </summary>
        private string FormatParameters()
        {
            string parameterText = null;
            if (this.parameters.Count > 0)
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                for (int i = 0; i < this.parameters.Count; i++)
                {
                    stringBuilder.Append(StringDecoder.Decode("ᒤᑶᑳᑲ") + this.parameters.Keys[i] + StringDecoder.Decode("ᒦᒋ") + this.parameters[i] + StringDecoder.Decode("ᒋ"));
                }
                parameterText = stringBuilder.ToString();
            }
            return parameterText;
        }

        /// <summary>
        /// Works from rawValue, not Value, and replaces any existing collection. Null or empty raw
        /// text returns early and leaves addresses as it was. A piece that makes the Address
        /// constructor or Add throw is skipped without any error.
        /// </summary>
        internal void ParseAddresses()
        {
            if (this.rawValue == null || this.rawValue.Length == 0) { return; }
            string[] addresses = MimeHelper.SplitAddresses(this.rawValue);
            this.addresses = new AddressCollection(addresses.Length);
            Address address;
            foreach (string completeAddress in addresses)
            {
                address = null;
                try
                {
                    address = new Address(completeAddress);
                    this.addresses.Add(address);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Only a name equal, after trimming and lowercasing, to one of the eight decoded names
        /// gets addresses. After Parse, headerValue is never null, so those names always get a
        /// collection built by AddressCollection.Parse.
        /// </summary>
        private void SetAddresses(string value)
        {
            if (this.headerName != null)
            {
                string nameLower = this.headerName.Trim().ToLower();
                if (nameLower != StringDecoder.Decode("ᓝᓘ")
                    && nameLower != StringDecoder.Decode("ᓌᓌ")
                    && nameLower != StringDecoder.Decode("ᓋᓌᓌ")
                    && nameLower != StringDecoder.Decode("ᓏᓛᓘᓖ")
                    && nameLower != StringDecoder.Decode("ᓛᓎᓙᓕᓢᒖᓝᓘ")
                    && nameLower != StringDecoder.Decode("ᓎᓛᓛᓘᓛᓜᒖᓝᓘ")
                    && nameLower != StringDecoder.Decode("ᓛᓎᓝᓞᓛᓗᒖᓙᓊᓝᓑ")
                    && nameLower != StringDecoder.Decode("ᓜᓎᓗᓍᓎᓛ"))
                {
                    return;
                }
                if (this.headerValue != null)
                {
                    this.addresses = AddressCollection.Parse(value);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns param collection.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string[] SplitParameters(string value)
        {
            // Splits on semicolons outside double quotes, without copying the quotes themselves.
            // Carriage return, line feed and tab are dropped outside quotes and kept inside, empty
            // pieces are dropped, and an unbalanced quote keeps the rest of the text in one piece.
            // For example, 'a=1; b="x;y"' gives 'a=1' and ' b=x;y', and Parse trims the name
            // afterwards.
            string[] result = new string[] { };
            if (value == null || value.Length == 0) return result;
            StringCollection pieces = new StringCollection();
            StringBuilder buffer = new StringBuilder();
            // inQuotes is true while inside double quotes. The quote characters themselves are
            // not copied.
            bool inQuotes = false;
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                switch (ch)
                {
                    case '"':
                        inQuotes = !inQuotes;
                        break;
                    case '\r':
                    case '\n':
                    case '\t':
                        if (inQuotes) { buffer.Append(ch); }
                        break;
                    case ';':
                        if (inQuotes) { buffer.Append(ch); }
                        else
                        {
                            string piece = buffer.ToString();
                            if (piece.Length > 0) { pieces.Add(piece); }
                            buffer = new StringBuilder();
                        }
                        break;
                    default:
                        {
                            buffer.Append(ch);
                            break;
                        }
                }
            }
            string lastParam = buffer.ToString();
            if (lastParam.Length > 0) { pieces.Add(lastParam); }
            if (pieces.Count > 0)
            {
                result = new string[pieces.Count];
                pieces.CopyTo(result, 0);
            }
            return result;
        }

        /// <summary>
        /// Built once for the type. IgnorePatternWhitespace means literal whitespace in the pattern
        /// is ignored, so any needed space must be escaped in it.
        /// </summary>
        static Regex encodedWordRegex = new Regex(StringDecoder.Decode("ᒦᓅᒨᒑᒨᒥᓌᓑᓊᓛᓜᓎᓝᒧᒗᒔᒨᒒᓅᒨᒑᒨᒥᓎᓝᓢᓙᓎᒧᒺᓥᒫᒒᓅᒨᒑᒨᒥᓎᓝᓎᓡᓝᒧᓄᓇᓅᒨᓆᒓᒒᓅᒨᒦ")
                                            , RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        /// <summary>
        /// Adds CultureInvariant to the same options. Only JoinUtf8Words uses it, to delete its
        /// matches before encoded words are decoded.
        /// </summary>
        static Regex utf8JoinRegex = new Regex(StringDecoder.Decode("ᓅᒨᒦᒑᓅᓛᓅᓗᒒᒨᓅᓜᒓᒑᒨᒥᓎᓗᓌᓘᓍᓒᓗᓐᓙᓛᓎᓏᓒᓡᒧᒦᓅᒨᒑᒨᒥᓌᓑᓊᓛᓜᓎᓝᒧᒗᒔᒨᒒᓅᒨᒑᒨᒥᓎᓝᓢᓙᓎᒧᒺᓥᒫᒒᓅᒨᒒ")
                                            , RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);
    }
}
