using System;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;

namespace aspNetMime
{
	/// <summary>
	/// Represents an smtp messages address (from, to, cc, bcc)
	/// </summary>
	[Serializable()]
	[CLSCompliant(true)]
	public class Address : IDisposable
	{
		#region Properties
		/// <summary>
		/// charset to set name encoded with (2.3. Header Field Definitions; RFC 2045)
		/// </summary>
		public string CharSet
		{
			get { return m_charset; }
			set { m_charset = value; }
		}

		/// <summary>
		/// e-mail address
		/// </summary>
		public string EmailAddress
		{
			get { return m_emailaddress; }
			set { m_emailaddress = value; }
		}

		/// <summary>
		/// The name of the sender or who to send to
		/// </summary>
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		/// <summary>
		/// Encoding to encode name with (Base64 or QouotedPrintable)
		/// </summary>
		public MimeEncoding NameEncoding
		{
			get { return m_nameEncoding; }
			set { m_nameEncoding = value; }
		}

		/// <summary>
		/// pattern used for the regular expression to see if an address is valid
		/// </summary>
		public string Pattern
		{
			get { return m_pattern; }
			set { m_pattern = value; }
		}

		/// <summary>
		/// The raw address e.g. <list><item>Some Name &lt;</item><item>some.name@mail.example</item><item>&gt;</item></list>, this is what is stored on the message but is not accurate since any of the parts of the address could have been encoded 
		/// </summary>
		public string RawAddress
		{
			get { return m_rawaddress; }
			set { m_rawaddress = value; }
		}
		#endregion // properties

		#region member variables
		/// <summary>
		/// name of the sender
		/// </summary>
		private string m_name = null;
		/// <summary>
		/// email of the sender
		/// </summary>
		private string m_emailaddress = null;
		/// <summary>
		/// pattern used to validate the address
		/// </summary>
		private string m_pattern;
		/// <summary>
		/// the source address
		/// </summary>
		private string m_rawaddress;
		/// <summary>
		/// the encoding for the name part (Base64, None or QuotedPrintable)
		/// </summary>
		private MimeEncoding m_nameEncoding = MimeEncoding.None;
		/// <summary>
		/// the 'charset' used to encode the name
		/// </summary>
		private string m_charset;
		/// <summary>
		/// For IDispose
		///	Track whether Dispose has been called
		/// </summary>
		private bool disposed = false;
		#endregion // member variables

		#region Static (shared) methods and properties
		/// <summary>
		/// Validation pattern assigned to every new address
		/// </summary>
		public static string DefaultValidationPattern
		{
			get { return DEFAULT_PATTERN; }
			set { DEFAULT_PATTERN = value; }
		}

		private static string DEFAULT_PATTERN = @"^\s(\""([^\""\\]*\\[\""\\])*?[^\""\\]*\"")@(\[\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\])$|^\s([^"" ][^ ]+[^"" ])@(\[\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\])$|^\s(\""([^\""\\]*\\[\""\\])*?[^\""\\]*\"")@([\-a-z0-9\.]+)$|^\s([^ ][^\@ ]*)@([\-a-z0-9\.]+)$|^\s(\""([^\""\\]*\\[\""\\])*?[^\""\\]*\"")\s\<([a-z0-9\-_]+(\.[a-z0-9\-_]+)*(\+[a-z0-9\-_]+)*@[a-z0-9\-_]+(\.[a-z0-9\-_]+)*(\.[a-z][a-z]+))\>$|^\s([a-z0-9\-_]+(\.[a-z0-9\-_]+)*(\+[a-z0-9\-_]+)*@[a-z0-9\-_]+(\.[a-z0-9\-_]+)*(\.[a-z][a-z]+))$";

		private static Regex regex = new Regex(@"^\s(\""([^\""\\]*\\[\""\\])*?[^\""\\]*\"")@(\[\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\])|^\s([^\"" ][^ ]+[^\"" ])@(\[\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\])|^\s(\""([^\""\\]*\\[\""\\])*?[^\""\\]*\"")@([\-a-z0-9\.]+)|^\s([^ ][^\@ ]*)@([\-a-z0-9\.]+)|^\s(\""([^\""\\]*\\[\""\\])*?[^\""\\]*\"")\s\<([a-z0-9][\w]*(\.[a-z0-9\-_]+)*(\+[a-z0-9\-_]+)*@[a-z0-9][\w]*(\.[a-z0-9\-_]+)*(\.[a-z][a-z]+))\>|^\s([a-z0-9][\w]*(\.[a-z0-9\-_]+)*(\+[a-z0-9\-_]+)*@[a-z0-9][\w]*(\.[a-z0-9\-_]+)*(\.[a-z][a-z]+))", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
		#endregion // static methods and properties

		#region constructors and destructors
		/// <summary>
		/// Instantiates a new MimeAddress
		/// </summary>
		public Address()
		{
			// initialize check
			aspNetMimeInternal.LicenseValidator.EnsureLicense(ref MimeMessage.LicenseCode);
			// Each instance copies the static default at construction, so later changes to
			// DefaultValidationPattern do not affect existing addresses.
			this.m_pattern = Address.DefaultValidationPattern;
		}
		/// <summary>
		/// Instantiates a new mime address and parses a raw smtp formatted address into its required components
		/// </summary>
		/// <param name="rawAddress">raw smtp address</param>
		public Address(string rawAddress)
			: this()
		{
			// Null is rejected before parsing; an empty string is accepted and parses to an empty
			// name and address.
			if (rawAddress == null)
			{
				throw new MimeException("Cannot create MimeAddress with a null raw address.");
			}
			this.m_rawaddress = rawAddress;
			this.Parse();
		}
		/// <summary>
		/// Dispose called via destruction
		/// </summary>
		~Address()
		{
			// Runs only if Dispose was never called, because Dispose suppresses finalization.
			Dispose();
		}
		#endregion //constructors / destructors

		#region Methods
		/// <summary>
		/// Disposes of the MimeAddress instance
		/// </summary>
		public virtual void Dispose()
		{
			// The guard makes repeated calls, including the finalizer after an explicit Dispose,
			// do nothing.
			if (!this.disposed)
			{
				// Guarantees memory cleanup, even if processing problems exist.
				try
				{
					// Cleanup here, set field values to null
					// Always handle each independantly!
					try
					{
						m_charset = null;
					}
					catch { };
					try
					{
						m_emailaddress = null;
					}
					catch { };
					try
					{
						m_name = null;
					}
					catch { };
					try
					{
						m_pattern = null;
					}
					catch { };
					try
					{
						m_rawaddress = null;
					}
					catch { };
				}
				catch { }
				finally
				{
					// Track that Dispose has been called.
					this.disposed = true;

					// If this is called once, we won't need the destructor run!
					System.GC.SuppressFinalize(this);
				}
			}
		}

		/// <summary>
		/// returns only the alias (the part before the @ sign) of my.address@domain.com
		/// </summary>
		/// <returns>returns my.address from my.address@domain.com, or the whole address if it has no @ sign</returns>
		public string Alias()
		{
			// A null address gives an empty string rather than throwing.
			if (this.m_emailaddress == null)
			{
				return string.Empty;
			}
			int at = this.m_emailaddress.IndexOf("@");
			if (at == -1)
			{
				return this.m_emailaddress;
			}
			return this.m_emailaddress.Substring(0, at);
		}

		/// <summary>
		/// Creates a new copy of this address
		/// </summary>
		/// <returns>A new copy where all members are the same</returns>
		public Address Clone()
		{
			// Uses the parameterless constructor, so the raw address is copied but not parsed
			// again; the parsed fields are copied directly.
			Address temp = new Address();
			temp.Name = this.Name;
			temp.EmailAddress = this.EmailAddress;
			temp.CharSet = this.CharSet;
			temp.Pattern = this.Pattern;
			temp.RawAddress = this.RawAddress;
			temp.NameEncoding = this.NameEncoding;
			return temp;
		}

		/// <summary>
		/// returns only the domain of my.address@domain.com
		/// </summary>
		/// <returns>returns domain.com from my.address@domain.com, or the whole address if it has no domain part</returns>
		public string Domain()
		{
			if (this.m_emailaddress == null)
			{
				return string.Empty;
			}
			// IndexOf returns -1 when there is no '@', making this 0; a trailing '@' makes it
			// equal to Length, and both cases return the whole address.
			int atPlusOne = this.m_emailaddress.IndexOf("@") + 1;
			if (atPlusOne <= 0 || atPlusOne == this.m_emailaddress.Length)
			{
				return this.m_emailaddress;
			}
			// For "a@ b.c" this yields "b.c", since the domain is trimmed while Alias is not.
			string domain = this.m_emailaddress.Substring(atPlusOne).Trim();
			return domain;
		}

		/// <summary>
		/// Parses the raw address, assigning members defining the parts of an address. Modifies Name, EmailAddress.
		/// </summary>
		public void Parse()
		{
			if (this.m_rawaddress == null)
			{
				throw new MimeException("Cannot parse address with a null raw address");
			}

			string address = string.Empty;
			string name = string.Empty;
			// LastIndexOf picks the final angle brackets, so a display name that itself contains
			// '<' or '>' still leaves the mailbox as the last bracketed part.
			int indexOfBracketOpen = this.m_rawaddress.LastIndexOf("<");
			int indexOfBracketClose = this.m_rawaddress.LastIndexOf(">");
			// Built from the per-instance Pattern, not the static compiled regex, so changing
			// Pattern before Parse changes the match; a null Pattern makes this constructor throw.
			Regex pattern = new Regex(this.m_pattern, RegexOptions.IgnoreCase);

			// check if there are the brackets; if so, the part before them is the name
			if (indexOfBracketOpen > 0)
			{
				name = this.m_rawaddress.Substring(0, indexOfBracketOpen).Trim();
				if (name.StartsWith("\""))
				{
					name = name.Remove(0, 1);
				}
				if (name.EndsWith("\""))
				{
					name = name.Remove(name.Length - 1, 1);
				}

				// deal with any charset encoded e-name
				if (Header.IsEncodedHeader(name))
				{
					name = Header.DeocodeHeaderValue(name, out this.m_nameEncoding, out this.m_charset);
				}
			}

			// address
			if (indexOfBracketOpen > -1 && indexOfBracketClose > -1 && indexOfBracketClose > indexOfBracketOpen && (indexOfBracketClose - indexOfBracketOpen) > 2)
			{
				address = this.m_rawaddress.Substring(indexOfBracketOpen + 1, indexOfBracketClose - indexOfBracketOpen - 1);
			}

			// if no bracket notation, then match the raw address against the pattern
			if (address.Length == 0 && name.Length == 0)
			{
				Match match = pattern.Match(this.m_rawaddress);
				// Group 0 is the whole match; on no match both name and address stay empty and are
				// stored as such.
				if (match != null && match.Groups.Count > 0 && match.Groups[0] != null && match.Groups[0].Length > 0)
				{
					address = match.Groups[0].Value;
					// get the left if it needs it
					if (name.Length == 0)
					{
						// wipe out the address and then the quotes and brackets
						name = this.m_rawaddress.Replace(address, string.Empty).Replace("\"", string.Empty).Replace("&lt;", string.Empty).Trim();
					}
				}
			}

			// assign to properties
			this.m_emailaddress = address;
			this.m_name = name;
		}

		/// <summary>
		/// Returns the header string for an email address
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			string data = string.Empty;
			// A null or all-whitespace name is left out, giving just "<mailbox>".
			if (this.m_name != null && this.m_name.Trim().Length > 0)
			{
				// Encoding is applied only when both an encoding and a charset are set; otherwise
				// the name is written in plain quotes.
				if (this.m_nameEncoding != MimeEncoding.None && this.m_charset != null)
				{
					string encodedName = "\"" + Header.EncodeHeaderValue(this.m_name, this.m_charset, this.m_nameEncoding) + "\"";
					data += encodedName + " ";
				}
				else
				{
					data += "\"" + this.m_name + "\" ";
				}
			}
			// A null address still produces "<>" because string concatenation treats null as
			// empty.
			data += "<" + this.m_emailaddress + ">";
			return data;
		}
		#endregion // methods
	}
}
