/*
 * Represents a request to set one variable of a service to a raw value. makeMessage takes the
 * variable index from Message.getMainIndex, the service index from Message.getServiceIndex, and
 * the value from the bytes between the first ':' and the closing '*'. GetBytes writes
 * '*U<var>s<service>:', the value bytes and Message.MessageEnd.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Core.Messages.Responses;
using XDOP.Level1;

namespace XDOP.Core.Messages.Requests
{
    internal class UpdateRequestMessage : Message
    {
        private int MyVariableIndex;
        private int MyServiceIndex;
        private XDOPValue MyVariableWert;

        public int VariableIndex { get { return MyVariableIndex; } }
        public int ServiceIndex { get { return MyServiceIndex; } }
        public XDOPValue VariableWert { get { return MyVariableWert; } }

        /// <summary>
        /// Variable index first, value second, service index last; the value itself is not checked.
        /// </summary>
        internal UpdateRequestMessage(int varIndex, XDOPValue varValue, int serviceIndex)
        {
            if (serviceIndex < 0 || varIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");

            MyServiceIndex = serviceIndex;
            MyVariableIndex = varIndex;
            MyVariableWert = varValue;
        }

        public static IMessage makeMessage(byte[] message)
        {
            try
            {
               
                int serviceIndex = -1;

                Message.getServiceIndex(message, ref serviceIndex);

                // Search start and stop for variable value
                int indexStart = Common.GetIndex(message, ":");

                // First candidate end of the value: the first '*' the search finds from the colon
                // onward.
                int indexStop = Common.GetIndex(message, "*", indexStart);

                // A '*' followed by 'X' or 'T' belongs to the value, so the search moves past it,
                // and the message is rejected if no later '*' exists; a '*' in the last byte ends
                // the loop as the value's end.
                while (indexStop > 0 && (message.Length > indexStop + 1 ? message[indexStop + 1] == (int)'X' || message[indexStop + 1] == (int)'T' : false))
                {
                    indexStop = Common.GetIndex(message, "*", indexStop + 1);
                    if (indexStop == -1)
                    {
                        throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                    }
                }

                // The value length is indexStop - indexStart - 1: for '*U2s1:ab*Z' the colon is at
                // 5 and the end '*' at 8, so the value is the bytes at 6 and 7, 'ab'.
                return new UpdateRequestMessage(Message.getMainIndex(message),
                                                           new XDOPValue(
                                                           Common.GetSubArray(message,
                                                           indexStart + 1, indexStop - (indexStart + 1))), serviceIndex);
            }
            catch (System.Exception ex)
            {
                if (ex is XDOPException)
                    throw;
                else
                    throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
            }
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> ret = new List<byte>() { 42 };
            StringBuilder sb = new StringBuilder("U" + VariableIndex);

            sb.Append("s" + ServiceIndex);
            sb.Append(":");

            ret.AddRange(Encoding.UTF8.GetBytes(sb.ToString()));

            ret.AddRange(VariableWert.RawValue);

            ret.AddRange(Message.MessageEnd);
            return ret.ToArray();
            //Request mesage ist "*U#s#:..*Z"
        }
    }
}
