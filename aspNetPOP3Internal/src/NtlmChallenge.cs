/*
 * Reads an NTLM Type 2 (challenge) message, given either as base64 text or as raw bytes, and keeps
 * both the full message and its 8-byte server challenge. SetBuffer checks the eight-byte "NTLMSSP"
 * signature and the little-endian 32-bit message type 2 in bytes 8 to 11. It then copies the
 * challenge from bytes 24 to 31. Both constructors go through SetBuffer, so the checks are the
 * same for either input form.
 */
using System;

namespace aspNetPOP3Internal
{
	/// <summary>
	/// Parses NTLM Type2 (challenge) message.
	/// </summary>
	internal class NtlmChallenge
	{
		/// <summary>
		/// The complete decoded message exactly as received, stored by reference.
		/// </summary>
		public byte[] Message;
		public byte[] Challenge;

		/// <summary>
		/// Converts base64 encoded NTLM Msg to NtlmChallenge object.
		/// </summary>
		/// <param name="base64String">NTLM Message encoded using base64.</param>
		public NtlmChallenge(string base64String)
		{
			// For null text, neither field is set and no exception is thrown, unlike the byte[]
			// constructor.
			if(base64String != null)
			{
				// A leading 'A' is dropped before the text is decoded.
				if(base64String.StartsWith("A"))
				{
					base64String = base64String.Substring(1);
				}
				// Surrounding whitespace and any CR or LF inside the text are removed before
				// decoding. Text that is not valid base64 makes Convert.FromBase64String throw
				// FormatException.
				byte[] m = Convert.FromBase64String(base64String.Trim().Replace("\r","").Replace("\n",""));
				this.SetBuffer(m);
			}
		}
		/// <summary>
		/// Copies NTLM message from byte[] to NtlmChallenge object.
		/// </summary>
		/// <param name="data">byte[] array that contains NTLM Msg.</param>
		public NtlmChallenge(byte[] data)
		{
			this.SetBuffer(data);
		}

		// Sets NtlmChallenge content from byte[].
		private void SetBuffer(byte[] data)
		{
			if(data == null)
			{
				throw new System.ArgumentNullException("param_data","Parameter data can't be null.");
			}
			// Check off msg protocol text.
			int i = 0;
			// Each failed check throws with a message that gives the byte index, the value found
			// and the value required.
			if(data[i] != 78) // N
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],78));
			}
			i++;
			
			if(data[i] != 84) // T
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],84));
			}
			i++;

			if(data[i] != 76) // L
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],76));
			}
			i++;

			if(data[i] != 77) // M
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],77));
			}
			i++;

			if(data[i] != 83) // S
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],83));
			}
			i++;

			if(data[i] != 83) // S
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],83));
			}
			i++;

			if(data[i] != 80) // P
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],80));
			}
			i++;
			
			if(data[i] != 0) // End of string.
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],0));
			}
			i++;

			// Bytes 8 to 11 hold the message type as a little-endian 32-bit integer, so the
			// expected bytes are 2, 0, 0, 0.
			if(data[i] != 2) // Type 2 message.
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],2));
			}
			i++;

			// Type should be 2
			if(data[i] != 0)
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],0));
			}				
			i++;
			
			if(data[i] != 0)
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],0));
			}
			i++;
			
			if(data[i] != 0)
			{
				throw new System.ArgumentOutOfRangeException(string.Format(
					"Error in NTLM message! Error in byte[i={0}]={1}. Required value for that " +
					"byte[] is {2}.",i,data[i],0));
			}

			this.Challenge = new byte[8];
			// The challenge occupies bytes 24 to 31, so input shorter than 32 bytes makes the
			// indexing throw IndexOutOfRangeException.
			int k = 24;
			for(int n = 0;n < 8;n++)
			{
				this.Challenge[n] = data[k++];
			}
			this.Message = data;
		}
	}
}
