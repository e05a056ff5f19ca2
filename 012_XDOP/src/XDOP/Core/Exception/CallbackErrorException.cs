/*
 * Exception that carries an integer error code and a separate message string beside the base
 * exception message. The message-based constructors store one fixed default code, while the (int,
 * string) constructor takes both values from the caller.
 */
using System;

namespace XDOP.Core.Exception
{
    [Serializable]
    public class CallbackErrorException : System.Exception
    {
        private int errorCode;
        private string errorMessage;

        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        public CallbackErrorException()
        {
            errorCode = 0x01BC;
            ErrorMessage = "";
        }

        public CallbackErrorException(string message)
            : base(message)
        {
            errorCode = 0x01BC;
            ErrorMessage = message;
        }

        public CallbackErrorException(string message, System.Exception e)
            : base(message, e)
        {
            errorCode = 0x01BC;
            ErrorMessage = message;
        }

        /// <summary>
        /// Passes nothing to the base constructor, so the base Message keeps its default text while
        /// ErrorMessage holds the given text, with null stored as an empty string.
        /// </summary>
        public CallbackErrorException(int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            if (errorMessage == null)
                ErrorMessage = "";
            else
                ErrorMessage = errorMessage;
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
