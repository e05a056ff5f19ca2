/*
 * Parses and builds error responses. The layout is a header made of a main char, a main index and
 * a service index, then "*F0:" with the error code, an optional "*F1:" with the error text, and
 * "*Z". makeMessage reads the header fields through Message's helpers and finds the sections with
 * Common.GetIndex. It returns an InvalidMessageMessage instead of throwing when anything fails.
 * GetBytes writes the same layout back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Responses
{
    public class ErrorResponseMessage : Message
    {
        string MyErrorCode;
        string MyErrorText;
        int MyServiceIndex;
        /// <summary>
        /// Together with the main index this forms the header GetBytes writes; for example 'A' and
        /// 3 give "A3".
        /// </summary>
        char MyMainChar;
        int myMainIndex;

        /// <summary>
        /// Gets the main char of the error message
        /// </summary>
        /// <value>the main char</value>
        public char MainChar
        {
            get { return MyMainChar; }
        }

        /// <summary>
        /// Gets the main char index of the error message
        /// </summary>
        /// <value>the main char index</value>
        public int MainIndex
        {
            get { return myMainIndex; }
        }

        /// <summary>
        /// Gets the service index
        /// </summary>
        /// <value>the service index</value>
        public int ServiceIndex
        {
            get { return MyServiceIndex; }
        }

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
        /// Only the service index is checked; main index, code and text are stored as given.
        /// </summary>
        internal ErrorResponseMessage(int serviceIndex, string errorCode, string errorText, char mainchar, int mainindex)
        {
            if (serviceIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");
            MyMainChar = mainchar;
            myMainIndex = mainindex;

            MyServiceIndex = serviceIndex;
            MyErrorText = errorText;
            MyErrorCode = errorCode;
        }

        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                int serviceIndex = -1;
                char mainchar = Message.getMainChar(message);
                int mainindex = Message.getMainIndex(message);
                Message.getServiceIndex(message, ref serviceIndex);
                int _beginErrorCodeInMessage = 0;
                // "*F0:" is four bytes, so the code starts four past this position. Example: in
                // "*A3s0*F0:103*F1:bad*Z" F0 is at 5 and F1 at 12, so the code spans 9 to 11
                // ("103"); the text starts at 16 and runs to "*Z" at 19 ("bad").
                _beginErrorCodeInMessage = Common.GetIndex(message, "*F0:");
                if (_beginErrorCodeInMessage < 0)
                    throw new XDOPException(ErrorCodeEnum.MessageStringError);
                int _beginErrorTextInMessage = 0;
                _beginErrorTextInMessage = Common.GetIndex(message, "*F1:");
                string errorcode, errortext;
                if (_beginErrorTextInMessage < 0)
                {
                    // Without "*F1:", the error code runs up to "*Z" and the text stays empty.
                    errorcode = Common.GetSubString(message, _beginErrorCodeInMessage + 4, Common.GetIndex(message, "*Z") - (_beginErrorCodeInMessage + 4));
                    errortext = "";
                }
                else
                {
                    // With both markers, the code's length is the distance between them, which
                    // relies on "*F1:" coming after "*F0:".
                    errorcode = Common.GetSubString(message, _beginErrorCodeInMessage + 4, _beginErrorTextInMessage - (_beginErrorCodeInMessage + 4));
                    errortext = Common.GetSubString(message, _beginErrorTextInMessage + 4, Common.GetIndex(message, "*Z") - (_beginErrorTextInMessage + 4));
                }
                return new ErrorResponseMessage(serviceIndex, errorcode, errortext, mainchar, mainindex);
            }
            catch (System.Exception _e)
            {
                // Every failure, including a missing "*F0:" or the constructor's index check,
                // becomes an InvalidMessageMessage that carries the input and the reason.
                return InvalidMessageMessage.makeMessage(message, "make ErrorResponseMessage: " + _e.Message);
            }

        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>() { (byte)'*' };
            // sendDefaultIndices is not used; for example main char 'A', main index 3 and service
            // 0 give the header "*A3s0".
            result.AddRange(Encoding.UTF8.GetBytes(MyMainChar.ToString() + myMainIndex.ToString() + "s" + MyServiceIndex.ToString()));
            result.Add((byte)'*');
            result.Add((byte)'F');
            result.Add((byte)'0');
            result.Add((byte)':');
            result.AddRange(Encoding.UTF8.GetBytes(MyErrorCode.ToString()));
            // A null or empty text leaves out the F1 section, which makeMessage reads back as an
            // empty text.
            if (MyErrorText != null && MyErrorText.Length > 0)
            {
                result.Add((byte)'*');
                result.Add((byte)'F');
                result.Add((byte)'1');
                result.Add((byte)':');
                result.AddRange(Encoding.UTF8.GetBytes(MyErrorText.ToString()));
            }
            result.Add((byte)'*');
            result.Add((byte)'Z');

            return result.ToArray();
        }
    }
}
