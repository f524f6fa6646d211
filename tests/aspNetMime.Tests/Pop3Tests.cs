/*
 * Tests the NTLM helpers from aspNetPOP3Internal: the type 1 message built from a user and domain,
 * the parsing and checking of a type 2 challenge, and Md4Digest against known digests. Each digest
 * is checked for a whole buffer and again for a slice at an offset.
 */
using System;
using System.Text;
using aspNetPOP3Internal;
using Xunit;

namespace aspNetMime.Tests
{
	public class Pop3Tests
	{
		[Fact]
		public void BuildsTheNtlmType1Message()
		{
			NtlmAuthenticateMessage message = new NtlmAuthenticateMessage();
			message.User = "bob";
			message.Domain = "lab";
			byte[] expected = {
				78, 84, 76, 77, 83, 83, 80, 0, 1, 0, 0, 0, 3, 178, 0, 0,
				3, 0, 3, 0, 35, 0, 0, 0, 3, 0, 3, 0, 32, 0, 0, 0,
				66, 79, 66, 76, 65, 66 };
			// The expected array fixes every byte of the message, so any change to field layout or
			// flags fails here.
			Assert.Equal(expected, message.GetBytes());
			Assert.Equal(34, new NtlmAuthenticateMessage().GetBytes().Length);
		}

		[Fact]
		public void ParsesTheNtlmType2Challenge()
		{
			// A minimal 32-byte type 2 message: the signature at offset 0, the type at offset 8
			// and eight challenge bytes at offsets 24 to 31.
			byte[] data = new byte[32];
			Encoding.ASCII.GetBytes("NTLMSSP").CopyTo(data, 0);
			data[8] = 2;
			for (int i = 0; i < 8; i++)
			{
				data[24 + i] = (byte)(0xA0 + i);
			}
			// The string constructor takes base64 and keeps the decoded bytes as Message.
			NtlmChallenge challenge = new NtlmChallenge(Convert.ToBase64String(data));
			Assert.Equal(new byte[] { 0xA0, 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6, 0xA7 }, challenge.Challenge);
			Assert.Equal(data, challenge.Message);

			data[3] = (byte)'X';
			// A wrong signature byte throws, and the message names its index, here 3.
			Assert.Contains("byte[i=3]", Assert.Throws<ArgumentOutOfRangeException>(() => new NtlmChallenge(data)).Message);
			data[3] = (byte)'M';
			// A message type other than 2 also throws.
			data[8] = 1;
			Assert.Throws<ArgumentOutOfRangeException>(() => new NtlmChallenge(data));
			Assert.Throws<ArgumentNullException>(() => new NtlmChallenge((byte[])null));
		}

		[Theory]
		[InlineData("", "31d6cfe0d16ae931b73c59d7e0c089c0")]
		[InlineData("abc", "a448017aaf21d8525fc10ae87aa6729d")]
		[InlineData("12345678901234567890123456789012345678901234567890123456789012345678901234567890", "e33b4ddc9c38f2199c3e7b164fcc0536")]
		[InlineData("1234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890", "479b75aa4f793321dd4892a22bc8eb75")]
		public void Md4DigestsKnownInputs(string input, string digest)
		{
			// The 80- and 160-character inputs span more than one 64-byte block.
			byte[] hash = new Md4Digest().ComputeHash(Encoding.ASCII.GetBytes(input));
			Assert.Equal(digest, BitConverter.ToString(hash).Replace("-", "").ToLower());
			// The same bytes three places into a larger buffer.
			byte[] shifted = Encoding.ASCII.GetBytes("abc" + input + "xyz");
			// The offset-and-count overload must hash only the slice, so it gives the same digest.
			hash = new Md4Digest().ComputeHash(shifted, 3, input.Length);
			Assert.Equal(digest, BitConverter.ToString(hash).Replace("-", "").ToLower());
		}
	}
}
