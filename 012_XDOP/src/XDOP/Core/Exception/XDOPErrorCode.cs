using System;

namespace XDOP.Core.Exception
{
    /// <summary>
    /// Class which represents the XDOP Errorcode
    /// </summary>
    public class XDOPErrorCode
    {
        /// <summary>
        /// A plain holder with mutable, unchecked code and description. Description may be null.
        /// </summary>
        uint code;

        public uint Code
        {
            get { return code; }
            set { code = value; }
        }

        string description;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Constructor with uint coded errorCode as parameter
        /// </summary>
        /// <param name="code">errorCode</param>
        public XDOPErrorCode(uint code, string description)
        {
            this.Code = code;
            this.Description = description;
        }

        /// <summary>
        /// Constructor with enum coded XDOPErrorCode as parameter
        /// </summary>
        /// <param name="code">Error Code</param>
        /// <param name="description">Error description</param>
        public XDOPErrorCode(ErrorCodeEnum code, string description)
        {
            // The enum value is cast to uint, so a negative value would wrap to a large number.
            this.Code = (uint)code;
            this.Description = description;
        }

        /// <summary>
        /// String representation of Error code
        /// </summary>
        public override string ToString()
        {
            // Example: code 444 with description "x" gives "444: x".
            return Code.ToString() + ": " + Description;
        }
    }
}
