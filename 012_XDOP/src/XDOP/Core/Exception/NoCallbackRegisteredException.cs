using System;

namespace XDOP.Core.Exception
{
    /// <summary>
    /// Exception class used in case that no callback was registered
    /// </summary>
    public class NoCallbackRegisteredException : System.Exception
    {
        #region constructors

        /// <summary>
        /// Constructor with message
        /// </summary>
        /// <param name="message">Exception error message</param>
        public NoCallbackRegisteredException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public NoCallbackRegisteredException()
            : base()
        {
        }

        /// <summary>
        /// Constructor with error message and inner exception
        /// </summary>
        /// <param name="s">Exception error message</param>
        /// <param name="e">Inner exception (which caused this exception)</param>
        public NoCallbackRegisteredException(string s, System.Exception e)
            : base(s, e)
        {
        }

        #endregion
    }
}
