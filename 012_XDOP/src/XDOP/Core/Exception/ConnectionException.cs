using System;
using System.Runtime.Serialization;

namespace XDOP.Core.Exception
{
	/// <summary>
	/// Exception class for CXDOP-Related Exceptions
	/// </summary>
	[Serializable]
	public class ConnectionException : System.Exception
	{
		#region Error Codes for XDOP-Stream-Related Problems

		/// <summary>
		/// Codes for stream problems. Constructors that take no code use Unknown.
		/// </summary>
		public enum ErrorCodes
		{
			Unknown = 0,
			ObjectDisposed = 0x000000001,
			ConnectionTimeoutOccured = 0x00000085
		}

		#endregion

		private ErrorCodes MyErrorCode;


		#region Constructors

		/// <summary>
		/// Default Constructor with error code
		/// </summary>
		public ConnectionException()
		{
			MyErrorCode = ErrorCodes.Unknown;
		}

		/// <summary>
		/// Constructor with error code and error message
		/// </summary>
		/// <param name="errorCode">Error code</param>
		/// <param name="message">Exception error message</param>
		public ConnectionException(ErrorCodes errorCode, string message) :
			base(message)
		{
			MyErrorCode = errorCode;
		}

		/// <summary>
		/// Constructor with error code, error message and inner exception
		/// </summary>
		/// <param name="errorCode">Error code</param>
		/// <param name="message">Exception error message</param>
		/// <param name="innerException">Inner exception (which caused this exception)</param>
		public ConnectionException(ErrorCodes errorCode, string message, System.Exception innerException) :
			base(message, innerException)
		{
			MyErrorCode = errorCode;
		}

		/// <summary>
		/// Constructor with error message
		/// </summary>
		/// <param name="message">Exception error message</param>
		public ConnectionException(string message) :
			base(message)
		{
			MyErrorCode = ErrorCodes.Unknown;
		}

		/// <summary>
		/// Constructor with error message and inner exception
		/// </summary>
		/// <param name="message">Exception error message</param>
		/// <param name="innerException">Inner exception (which caused this exception)</param>
		public ConnectionException(string message, System.Exception innerException) :
			base(message, innerException)
		{
			MyErrorCode = ErrorCodes.Unknown;
		}

		#endregion


		#region Error code accessor property

		/// <summary>
		/// Error code of the ConnectionException
		/// </summary>
		public ErrorCodes ErrorCode
		{
			get
			{
				return this.MyErrorCode;
			}
		}

		#endregion
	

		#region Methods

		/// <summary>
		/// Method to return string representation of the exception object
		/// </summary>
		/// <returns>String representation of the exception object</returns>
		public override string ToString()
		{
			// base.ToString() already includes Message, which carries the code. The code text
			// therefore appears twice in the result.
			return base.ToString () + ", error code: '" + ErrorCode.ToString () + "'";
		}

		/// <summary>
		/// Method to return user error message
		/// </summary>
		/// <returns>User error message string</returns>
		public override string Message
		{
			get
			{
				// Example: base message "Timeout" gives "Timeout, error code:
				// 'ConnectionTimeoutOccured'".
				return base.Message + ", error code: '" + ErrorCode.ToString () + "'";
			}
		}

		/// <summary>
		/// GetObjectData redefinition
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Streaming context</param>
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// MyErrorCode is not added to the serialization info.
			base.GetObjectData (info, context);
		}

		#endregion
	}
}
