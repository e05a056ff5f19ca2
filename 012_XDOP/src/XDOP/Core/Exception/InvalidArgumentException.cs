using System;

namespace XDOP.Core.Exception
{
	/// <summary>
	/// Exception class to represent the error that might occur when an invalid argument was sent as a parameter to a method
	/// </summary>
	[Serializable]
	public class InvalidArgumentException : System.Exception
	{
		#region Constructors

		/// <summary>
		/// Default Constructor
		/// </summary>
		public InvalidArgumentException () { }

		/// <summary>
		/// Constructor with error message
		/// </summary>
		/// <param name="message">Exception error message</param>
		public InvalidArgumentException (string message) : base (message) { }

		/// <summary>
		/// Constructor with error message and inner exception
		/// </summary>
		/// <param name="message">Exception error message</param>
		/// <param name="innerException">Inner exception (which caused this exception)</param>
		public InvalidArgumentException (string message, System.Exception innerException) : base (message, innerException) { }

		#endregion
	}
}
