using System;

namespace aspNetMime
{
	/// <summary>
	/// MimeException is the exception that is thrown if an error or 
	/// exception occurs inside of the component. For example when
	/// an exception is raised when calling a web service.
	/// </summary>
	[Serializable, System.CLSCompliant(true)]
	public class MimeException: ApplicationException
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public MimeException(string errorMessage) : base(errorMessage) {}

		/// <summary>
		/// Constructor.
		/// </summary>
		public MimeException() { }

		/// <summary>
		/// Serialization Constructor for the exception
		/// </summary>
		public MimeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info, context) { }
	}
}
