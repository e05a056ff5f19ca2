using System;

namespace XDOP.Core.Exception
{
    /// <summary>
    /// Exception class for XDOPClient-Related Exceptions
    /// </summary>
    [Serializable]
    public class XDOPClientException : XDOPException
    {
        #region Constructors

        /// <summary>
        /// Constructor with error code
        /// </summary>
        /// <param name="errorCode">Error code</param>
        public XDOPClientException(XDOPErrorCode code)
            : base(code)
        {
        }

        /// <summary>
        /// Constructor with error code and description
        /// </summary>
        /// <param name="errorCode">Error code</param>
        /// <param name="description">Description of error</param>
        public XDOPClientException(ErrorCodeEnum errorCode, string description)
            : base(errorCode, description)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public XDOPClientException() : base() { }

        /// <summary>
        /// Constructor with error message
        /// </summary>
        /// <param name="message">Exception error message</param>
        public XDOPClientException(string s)
            : base(s)
        {
        }

        /// <summary>
        /// Constructor with error message and inner exception
        /// </summary>
        /// <param name="message">Exception error message</param>
        /// <param name="innerException">Inner exception (which caused this exception)</param>
        public XDOPClientException(string s, System.Exception e)
            : base(s, e)
        {
        }

        #endregion
    }
}
