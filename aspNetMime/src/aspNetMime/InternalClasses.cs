using System;

namespace aspNetMime
{
	/// <summary>
	/// Defines an event that is raised when a source is encountered during a DNSbl lookup
	/// </summary>
	[ System.Serializable ]
	[ CLSCompliant(true) ]
	public delegate void BeforeLookupEventHandler( object sender, BeforeLookupEventArgs e );

	/// <summary>
	/// Defines an event that is raised when a positive result is encountered during a DNSbl lookup
	/// </summary>
	[ System.Serializable ]
	[ CLSCompliant(true) ]
	public delegate void LookupEventHandler( object sender, LookupEventArgs e );

	/// <summary>
	/// Defines a list of available Mime Encodings
	/// </summary>
	public enum MimeEncoding 
	{
		/// <summary>
		/// No Encoding
		/// </summary>
		None		= 0,
		/// <summary>
		/// Base 64 Encoding
		/// </summary>
		Base64		= 1,
		/// <summary>
		/// QuotedPrintable Encoding
		/// </summary>
		QuotedPrintable	= 2,
		/// <summary>
		/// 7bit encoding
		/// </summary>
		Bit7			= 4,
		/// <summary>
		/// 8bit encoding
		/// </summary>
		Bit8			= 8,
		/// <summary>
		/// Binary data encoding
		/// </summary>
		Binary			= 16
	}

	/// <summary>
	/// Defines a list of email priorities
	/// </summary>
	public enum MimePriority 
	{
		/// <summary>
		/// A high priority email (1)
		/// </summary>
		High	= 1,
		/// <summary>
		/// A Normal priority email (3)
		/// </summary>
		Medium	= 3,
		/// <summary>
		/// A low priority email (5)
		/// </summary>
		Low		= 5
	}

	/// <summary>
	/// Defines the behavior of DNSbl lookups
	/// </summary>
	public enum DNSblLookupBehavior
	{
		/// <summary>
		/// Specifies that a DNSbl lookup should return the first positive hit
		/// </summary>
		FirstLocated	= 2,

		/// <summary>
		/// Specifies that a DNSbl lookup should return all of the sources that are positive listings
		/// </summary>
		CheckAll		= 1
	}

	/// <summary>
	/// Defines values used to create a Dsn Report string...
	/// </summary>
	public enum MimeReportType
	{
		/// <summary>
		/// Value Separated Returned Reports
		/// </summary>
		ValueSeparated	= 1,
		/// <summary>
		/// Xml Formatted Data for Reports
		/// </summary>
		Xml				= 2
	}
}
