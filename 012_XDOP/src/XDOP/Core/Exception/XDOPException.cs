using System;

namespace XDOP.Core.Exception
{
    /// <summary>
    /// Generic XDOP Exception
    /// </summary>
    [Serializable]
    public class XDOPException : System.Exception
    {
        /// <summary>
        /// This code is used by Message and ToString, which read Code and Description without a
        /// null check.
        /// </summary>
        private XDOPErrorCode errorCode;

        public XDOPErrorCode ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
       public XDOPException()
        {
            // Default code 444 with an empty description.
            ErrorCode = new XDOPErrorCode(444u, "");
        }

        /// <summary>
        /// Constructor with error message
        /// </summary>
        /// <param name="message">Exception error message</param>
        /// <param name="innerException">Inner exception (which caused this exception)</param>
        public XDOPException(string s, System.Exception e)
            : base(s, e)
        {
            ErrorCode = new XDOPErrorCode(444u, "");
        }

       /// <summary>
       /// Constructor with XDOPErrorCode
       /// </summary>
       /// <param name="code">XDOPErrorCode</param>
        public XDOPException(XDOPErrorCode code)
        {
            // code must not be null, otherwise Message and ToString throw NullReferenceException.
            ErrorCode = code;
        }

       /// <summary>
       /// Constructor with error message string
       /// </summary>
       /// <param name="message">errormessage</param>
        public XDOPException(string message)
        {
            // The message is stored as the code's description, not passed to the base. Message
            // therefore shows the default base text followed by this text.
            ErrorCode = new XDOPErrorCode(444u, message);
        }

       public override string Message
       {
           get
           {
               // Example: base text, then "; Code: 444, " and the description.
               return base.Message + "; Code: " + errorCode.Code.ToString() + ", " + errorCode.Description;
           }
       }

        /// <summary>
        /// Constructor with enum coded XDOPErrorCode as parameter
        /// </summary>
        /// <param name="code">Error Code</param>
        /// <param name="description">Error description</param>
        public XDOPException(ErrorCodeEnum errorCode, string description)
        {
            ErrorCode = new XDOPErrorCode((uint)errorCode, description);
        }

        /// <summary>
        /// Constructor with uint coded errorCode as parameter
        /// </summary>
        /// <param name="code">errorCode</param>
        public XDOPException(uint errorCode, string description)
        {
            this.ErrorCode = new XDOPErrorCode(errorCode, description);
        }

        /// <summary>
        /// Constructor with errorCodeEnum as parameter
        /// </summary>
        /// <param name="errorCode">Error Code</param>
        public XDOPException(ErrorCodeEnum errorCode)
        {
            ErrorCode = new XDOPErrorCode((uint)errorCode,"");
        }

        /// <summary>
        /// String representation of an XDOP Errorcode
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // base.ToString() already contains Message, so the code and description appear twice.
            return base.ToString() + "; Code: " + errorCode.Code.ToString () + ", " + errorCode.Description;
        }

        /// <summary>
        /// Equals redefinition, checks for errorcode only
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>true if equal</returns>
        public override bool Equals(object obj)
        {
            // Two XDOPExceptions are compared through their ErrorCode objects only. Message and
            // inner exception are ignored.
            if (obj is XDOPException)
            {
                return ((XDOPException)obj).ErrorCode.Equals(ErrorCode);
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Hascode to implement in the case the Equals() function as redefined (because both must be implemented together)
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// GetObjectData redefinition
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // ErrorCode is not added to the serialization info.
            base.GetObjectData(info, context);
        }
    }
}
