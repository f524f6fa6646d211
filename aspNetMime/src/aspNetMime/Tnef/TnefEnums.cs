using System;

namespace aspNetMime.Tnef
{
	/// <summary>
	/// Type of a MAPI property value: the low 16 bits of its tag (MS-OXCDATA). Multi-valued
	/// types add the MV_FLAG bit 0x1000.
	/// </summary>
	public enum MapiType : uint
	{
		PT_I2 = 0x0002,
		PT_LONG = 0x0003,
		PT_R4 = 0x0004,
		PT_DOUBLE = 0x0005,
		PT_CURRENCY = 0x0006,
		PT_APPTIME = 0x0007,
		PT_ERROR = 0x000A,
		PT_BOOLEAN = 0x000B,
		PT_OBJECT = 0x000D,
		PT_I8 = 0x0014,
		PT_STRING8 = 0x001E,
		PT_UNICODE = 0x001F,
		PT_SYSTIME = 0x0040,
		PT_CLSID = 0x0048,
		PT_BINARY = 0x0102
	}

	/// <summary>
	/// A MAPI property tag: the property id in the high 16 bits, its <see cref="MapiType"/> in
	/// the low 16 bits. Ids from 0x8000 on are named properties.
	/// </summary>
	public enum MapiAttribute : uint
	{
		PR_BODY = 0x1000001E,
		PR_RTF_COMPRESSED = 0x10090102,
		PR_HTML = 0x10130102,
		PR_ATTACH_DATA_BIN = 0x37010102,
		PR_ATTACH_DATA_OBJ = 0x3701000D,
		PR_ATTACH_FILENAME = 0x3704001E,
		PR_ATTACH_LONG_FILENAME = 0x3707001E,
		PR_ATTACH_MIME_TAG = 0x370E001E,
		PR_ATTACH_CONTENT_ID = 0x3712001E
	}

	/// <summary>
	/// A TNEF attribute id (MS-OXTNEF): its <see cref="TnefType"/> in the high 16 bits, the id
	/// in the low 16 bits.
	/// </summary>
	public enum TnefAttribute : uint
	{
		attOwner = 0x00060000,
		attSentFor = 0x00060001,
		attAttachData = 0x0006800F,
		attAttachTitle = 0x00018010,
		attAttachTransportFilename = 0x00069001,
		attRenddata = 0x00069002,
		attMapiProperties = 0x00069003,
		attRecipientTable = 0x00069004,
		attAttachment = 0x00069005,
		attOemCodepage = 0x00069007,
		/// <summary>The same attribute as attOemCodepage: its data is read as a number.</summary>
		attOptionData = attOemCodepage
	}

	/// <summary>
	/// Data type of a TNEF attribute.
	/// </summary>
	public enum TnefType : uint
	{
		atpString = 0x0001,
		atpText = 0x0002,
		atpDate = 0x0003,
		atpShort = 0x0004,
		atpLong = 0x0005,
		atpByte = 0x0006,
		atpWord = 0x0007,
		atpDword = 0x0008
	}

	/// <summary>
	/// Whether a TNEF attribute belongs to the message or to an attachment.
	/// </summary>
	public enum TnefPartLevel
	{
		LVL_MESSAGE = 0x01,
		LVL_ATTACHMENT = 0x02
	}

	/// <summary>
	/// Kind of attachment in an attachment's rendering data.
	/// </summary>
	public enum TnefRendDataType
	{
		atypNull = 0x0000,
		atypFile = 0x0001,
		atypOle = 0x0002,
		atypPicture = 0x0003
	}
}
