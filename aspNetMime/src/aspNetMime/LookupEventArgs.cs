using System;

namespace aspNetMime
{
	/// <summary>
	/// Handles the before lookup event of a DNS black list
	/// server.
	/// </summary>
	[Serializable, System.CLSCompliant(true)]
	public class LookupEventArgs: EventArgs
	{
		private bool m_bCancel = false;
		private DNSBlackList m_dnsbl;

		/// <summary>
		/// Set to true to cancel further lookup on servers and get out of the loop
		/// of servers.
		/// </summary>
		public bool Cancel
		{
			get
			{
				return this.m_bCancel;
			}
			set
			{
				this.m_bCancel = value;
			}
		}

		/// <summary>
		/// Gets the current list.
		/// </summary>
		public DNSBlackList DNSBlackList
		{
			get 
			{
				return this.m_dnsbl;
			}
			set
			{
				this.m_dnsbl = value;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public LookupEventArgs()
		{
		}
	}
}
