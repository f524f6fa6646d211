namespace aspNetPOP3Internal
{
	internal class NtlmAuthenticateMessage
	{
		private byte[] m_protocol = new byte[]
			{78,84,76,77,83,83,80,0}; // NTLMSSP
		private byte[] m_type     = new byte[] {1,0,0,0}; // 1
		private byte[] m_flags    = new byte[] {3,178,0,0}; 
		private byte[] m_userOffset = new byte[]{32,0}; // 32	
		private byte[] m_offsetHigh = new byte[]{0,0}; // 0
		private byte[] m_domain;
		private byte[] m_user;
		private ushort m_domainOffset;
		private ushort m_domainLength;
		private ushort m_userLength;
		public string  Domain;
		public string  User;
		
		public NtlmAuthenticateMessage()
		{
		}
		/// <summary>
		/// Creates NTLM Type1 message.
		/// </summary>
		/// <returns>Returns Type1 message.</returns>
		public byte[] GetBytes()
		{
			this.PrepareFields();
			// A fixed 32-byte header, then user bytes, then domain bytes. User "BOB" with no
			// domain gives 32 + 3 + 1 = 36 bytes.
			ushort ui = (ushort)(32 + this.m_userLength + this.m_domainLength);
			byte[] mBuffer  = new byte[ui];
			int    i        = 0;

			// Copy protocol text to buffer.
			this.m_protocol.CopyTo(mBuffer,i);
			i += m_protocol.Length;
			// Copy type flag to buffer.
			this.m_type.CopyTo(mBuffer,i);
			i += m_type.Length;
			// Copy flags to buffer.
			this.m_flags.CopyTo(mBuffer,i);
			i += m_flags.Length;
			// Copy length of domain to buffer.
			byte[] u = System.BitConverter.GetBytes(this.m_domainLength);
			u.CopyTo(mBuffer,i);
			i += u.Length;
			u.CopyTo(mBuffer,i);
			i += u.Length;
			// Copy domain offset to buffer.
			u = System.BitConverter.GetBytes(this.m_domainOffset);
			u.CopyTo(mBuffer,i);
			i += u.Length;
			// Two zero bytes widen the 2-byte offset to 4.
			this.m_offsetHigh.CopyTo(mBuffer,i);
			i += this.m_offsetHigh.Length;
			// Copy length of user to buffer.
			u = System.BitConverter.GetBytes(this.m_userLength);
			u.CopyTo(mBuffer,i);
			i += u.Length;
			u.CopyTo(mBuffer,i);
			i += u.Length;
			// Copy user offset to buffer.
			this.m_userOffset.CopyTo(mBuffer,i);
			i += this.m_userOffset.Length;
			this.m_offsetHigh.CopyTo(mBuffer,i);
			i += this.m_offsetHigh.Length;
			// Copy data.
			this.m_user.CopyTo(mBuffer,i);
			i += this.m_user.Length;
			this.m_domain.CopyTo(mBuffer,i);
			i += this.m_domain.Length;			
			
			return mBuffer;
		}
		internal void PrepareFields()
		{
			// A missing or empty name is sent as one zero byte with length 1, never with length 0.
			this.m_domain = new byte[1];
			this.m_domain[0] = 0;
			this.m_domainLength = 1;
			if(this.Domain != null && this.Domain.Length > 0)
			{
				// Names are sent uppercase in Windows-1252.
				this.m_domain = System.Text.Encoding.GetEncoding("Windows-1252").GetBytes(
					this.Domain.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
				this.m_domainLength = (ushort)this.m_domain.Length;
			}
			this.m_user = new byte[1];
			this.m_user[0] = 0;
			this.m_userLength = 1;
			if(this.User != null && this.User.Length > 0)
			{
				this.m_user = System.Text.Encoding.GetEncoding("Windows-1252").GetBytes(
					this.User.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
				this.m_userLength = (ushort)this.m_user.Length;
			}
			// Domain data follows the user data, which starts at byte 32.
			this.m_domainOffset = (ushort)(32 + this.m_userLength);
		}
	}
}
