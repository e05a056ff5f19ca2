using System;

namespace XDOP.Core.Exception
{
    /// <summary>
    /// Exception class for XDOPDevice-Related Exceptions
    /// </summary>
    [Serializable]
    public class XDOPDeviceException : XDOPException
    {
        #region Constructors

        /// <summary>
        /// Constructor with error code
        /// </summary>
        /// <param name="errorCode">Error code</param>
        public XDOPDeviceException(XDOPErrorCode code)
            : base(code)
        {
        }

        /// <summary>
        /// Constructor with error code and description
        /// </summary>
        /// <param name="errorCode">Error code</param>
        /// <param name="description">Description of error</param>
        public XDOPDeviceException(ErrorCodeEnum errorCode, string description)
            : base(errorCode, description)
        {
        }

        /// <summary>
        /// Constructor with a device error code and its description
        /// </summary>
        public XDOPDeviceException(uint errorCode, string description)
            : base(errorCode, description)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public XDOPDeviceException() : base() { }

        /// <summary>
        /// The description goes into the error code with Unknown, not to the base exception. In
        /// contrast, (string, Exception) passes the text to the base and gets the default 444 code.
        /// </summary>
        public XDOPDeviceException(string description)
            : base(ErrorCodeEnum.Unknown, description)
        {
        }

        /// <summary>
        /// Constructor with error message
        /// </summary>
        /// <param name="message">Exception error message</param>
        /// <param name="innerException">Inner exception (which caused this exception)</param>
        public XDOPDeviceException(string s, System.Exception e)
            : base(s, e)
        {
        }


        #endregion
    }
}
