using System;

namespace aspNetMime
{
	/// <summary>
	/// Handles the BeforeLookup event on the DNSBlackList
	/// object.
	/// </summary>
	[Serializable, System.CLSCompliant(true)]
	public class BeforeLookupEventArgs: EventArgs
	{
		///<internalonly/>
		internal bool nextCalled = false;

		/// <summary>
		/// Cancel and Next are separate flags, so a handler can set either one, both or neither.
		/// </summary>
		private bool m_bCancel = false;
		private DNSBlackList m_dnsbl;

		/// <summary>
		/// Set to true to cancel this lookup and move onto the next.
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
		/// Gets the list that is about to be lookup up.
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
		public BeforeLookupEventArgs()
		{
		}

		/// <summary>
		/// Skips lookup on specified server and moves to the 
		/// next server.
		/// </summary>
		public void Next()
		{
			this.nextCalled = true;
		}
	}
}
