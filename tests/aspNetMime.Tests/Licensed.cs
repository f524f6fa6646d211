using System.Reflection;
using aspNetMime;
using aspNetMimeInternal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace aspNetMime.Tests
{
	/// <summary>
	/// Tests begin behind the licence check: each test class derives from this one, which puts
	/// a licence in the library's cache field before the library is called.
	/// </summary>
	public abstract class Licensed
	{
		protected Licensed()
		{
			MimeMessage.LicenseCode = new MessageEnvelope {
				recipient = "tests",
				body = typeof(MimeMessage).Assembly.GetName().Version.Major.ToString()
			};
		}
	}
}
