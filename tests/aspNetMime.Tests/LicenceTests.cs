/*
 * Checks that clearing MimeMessage.LicenseCode makes constructors and a utility method throw with
 * a message, and that the failed construction leaves the code null.
 */
using System;
using Xunit;

namespace aspNetMime.Tests
{
	public class LicenceTests
	{
		[Fact]
		public void ConstructorsThrowWithoutALicence()
		{
			MimeMessage.LicenseCode = null;
			Exception error = Assert.ThrowsAny<Exception>(() => new MimeMessage());
			Assert.NotEmpty(error.Message);
			Assert.Null(MimeMessage.LicenseCode);
			Assert.ThrowsAny<Exception>(() => new Address());
			Assert.ThrowsAny<Exception>(() => new AddressCollection());
			Assert.ThrowsAny<Exception>(() => Utility.DecodeQP("a=3Db"));
		}
	}
}
