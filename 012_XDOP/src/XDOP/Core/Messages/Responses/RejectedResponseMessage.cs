/*
 * Parses and builds the rejection response "*R1*F0:<code>[*F1:<text>]*Z", which holds only an
 * error code and an error text, with no service index. makeMessage finds the sections with
 * Common.GetIndex and never checks the header bytes. It returns an InvalidMessageMessage instead
 * of throwing on failure. GetBytes always writes the "R1" header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Responses
{
    /// <summary>
    /// Response message, if request was rejected
    /// </summary>
    public class RejectedResponseMessage : Message
    {
        string MyErrorCode;
        string MyErrorText;
        /// <summary>
        /// Gets the error code
        /// </summary>
        /// <value>the error code</value>
        public string ErrorCode
        {
            get
            {
                return MyErrorCode;
            }
        }

        /// <summary>
        /// Gets the error text
        /// </summary>
        /// <value>the error text</value>
        public string ErrorText
        {
            get
            {
                return MyErrorText;
            }
        }

        /// <summary>
        /// Nothing is checked; either string may be empty.
        /// </summary>
        internal RejectedResponseMessage(string errorCode, string errorText)
        {
            MyErrorText = errorText;
            MyErrorCode = errorCode;
        }


        //*R1*F0:103*Z
        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                int _beginErrorCodeInMessage = 0;
                // The "*F0:" marker is searched anywhere in the input; without it the message is
                // treated as invalid.
                _beginErrorCodeInMessage = Common.GetIndex(message, "*F0:");
                if (_beginErrorCodeInMessage < 0)
                    throw new XDOPException(ErrorCodeEnum.MessageStringError);
                int _beginErrorTextInMessage = 0;
                _beginErrorTextInMessage = Common.GetIndex(message, "*F1:");
                string errorcode, errortext;
                // Without "*F1:", the code runs to "*Z" and the text is empty. Example:
                // "*R1*F0:103*F1:no*Z" has F0 at 3 and F1 at 10, giving code "103" and text "no".
                if (_beginErrorTextInMessage < 0)
                {
                    errorcode = Common.GetSubString(message, _beginErrorCodeInMessage + 4, Common.GetIndex(message, "*Z") - (_beginErrorCodeInMessage + 4));
                    errortext = "";
                }
                else
                {
                    errorcode = Common.GetSubString(message, _beginErrorCodeInMessage + 4, _beginErrorTextInMessage - (_beginErrorCodeInMessage + 4));
                    errortext = Common.GetSubString(message, _beginErrorTextInMessage + 4, Common.GetIndex(message, "*Z") - (_beginErrorTextInMessage + 4));
                }
                return new RejectedResponseMessage(errorcode, errortext);
            }
            catch (System.Exception _e)
            {
                // Any failure becomes an InvalidMessageMessage carrying the input and the reason
                // prefixed with the class name.
                return InvalidMessageMessage.makeMessage(message, "make RejectedResponseMessage: " + _e.Message);
            }
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>() { (byte)'*' };
            result.AddRange(Encoding.UTF8.GetBytes("R1"));
            result.Add((byte)'*');
            result.AddRange(Encoding.UTF8.GetBytes("F0:"));
            result.AddRange(Encoding.UTF8.GetBytes(ErrorCode));
            // A null or empty text leaves out the F1 section, which makeMessage reads back as an
            // empty text.
            if (ErrorText != null && ErrorText.Length > 0)
            {
                result.Add((byte)'*');
                result.AddRange(Encoding.UTF8.GetBytes("F1:"));
                result.AddRange(Encoding.UTF8.GetBytes(ErrorText));
            }
            result.Add((byte)'*');
            result.Add((byte)'Z');
            return result.ToArray();
        }
    }
}
