/*
 * Checks that one address string splits into display name, address, alias and domain, and that an
 * encoded-word name is decoded with its encoding and charset kept. It also checks that a list
 * splits on commas and semicolons only outside quotes and angle brackets.
 */
using Xunit;

namespace aspNetMime.Tests
{
	public class AddressTests : Licensed
	{
		[Fact]
		public void ParsesNamesAddressesAndEncodedNames()
		{
			Address plain = new Address("\"Ann Lee\" <ann.lee@mail.example.com>");
			Assert.Equal("Ann Lee", plain.Name);
			Assert.Equal("ann.lee@mail.example.com", plain.EmailAddress);
			Assert.Equal("ann.lee", plain.Alias());
			Assert.Equal("mail.example.com", plain.Domain());
			Assert.Equal("\"Ann Lee\" <ann.lee@mail.example.com>", plain.ToString());

			Address encoded = new Address("=?utf-8?B?SsO2cmc=?= <jorg@example.de>");
			Assert.Equal("Jörg", encoded.Name);
			Assert.Equal(MimeEncoding.Base64, encoded.NameEncoding);
			Assert.Equal("utf-8", encoded.CharSet);

			// Without brackets the address is matched against Pattern, in any letter case.
			Assert.Equal("ann@Mail.Example.COM", new Address(" ann@Mail.Example.COM").EmailAddress.Trim());

			// With no @, the whole bracketed text is returned as both alias and domain.
			Address noAt = new Address("<postmaster>");
			Assert.Equal("postmaster", noAt.Alias());
			Assert.Equal("postmaster", noAt.Domain());
		}

		[Fact]
		public void SplitsListsOutsideQuotesAndBrackets()
		{
			// Four separators lie outside quotes, giving five pieces; the blank piece from ", ;"
			// is dropped, so four addresses remain.
			AddressCollection list = AddressCollection.Parse("a@b.com; \"Doe, J\" <j@d.org>,Bob <bob@x.net>, ;\"x;y\" <q@r.io>");
			Assert.Equal(4, list.Count);
			Assert.Equal("a@b.com", list[0].EmailAddress);
			Assert.Equal(string.Empty, list[0].Name);
			Assert.Equal("Doe, J", list[1].Name);
			Assert.Equal("j@d.org", list[1].EmailAddress);
			Assert.Equal("Bob", list[2].Name);
			Assert.Equal("x;y", list[3].Name);
			// The constructor splits the same way as Parse.
			Assert.Equal(4, new AddressCollection("a@b.com; \"Doe, J\" <j@d.org>,Bob <bob@x.net>, ;\"x;y\" <q@r.io>").Count);
			Assert.Empty(AddressCollection.Parse(""));
		}
	}
}
