using System;

namespace aspNetMime
{
	/// <summary>
	/// A DNS black list server named in the lookup events.
	/// </summary>
	[Serializable, System.CLSCompliant(true)]
	public class DNSBlackList
	{
	}
}
