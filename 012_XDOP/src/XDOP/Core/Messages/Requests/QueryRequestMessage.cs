/*
 * Represents a query for one variable of one service. makeMessage reads the variable index with
 * Message.getMainIndex and the service index with Message.getServiceIndex, and GetBytes writes
 * them as '*Q<var>s<service>*Z'.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Core.Messages.Responses;
using XDOP.Level1;

namespace XDOP.Core.Messages.Requests
{
    public class QueryRequestMessage : Message
    {
        private int MyVariableIndex;
        private int MyServiceIndex;

        public int VariableIndex { get { return MyVariableIndex; } }
        public int ServiceIndex { get { return MyServiceIndex; } }

        /// <summary>
        /// The variable index comes first and the service index second; both must be 0 or more.
        /// </summary>
        internal QueryRequestMessage(int varIndex, int serviceIndex)
        {
            if (serviceIndex < 0 || varIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");

            MyServiceIndex = serviceIndex;
            MyVariableIndex = varIndex;
        }

        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                
                int serviceIndex = -1;

                Message.getServiceIndex(message, ref serviceIndex);
                return new QueryRequestMessage(Message.getMainIndex(message), serviceIndex);
            }
            catch (System.Exception ex)
            {
                // Failures other than XDOPException are reported as MessageStringError, with the
                // received bytes as text.
                if (ex is XDOPException)
                    throw;
                else
                    throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
            }
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> ret = new List<byte>() { 42 };
            // Variable 5 on service 2 gives '*Q5s2*Z'; the numbers are written in decimal with no
            // padding.
            ret.AddRange(Encoding.UTF8.GetBytes("Q" + VariableIndex));
            ret.AddRange(Encoding.UTF8.GetBytes("s" + ServiceIndex));
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
            // Request is "*Q#s#*Z
        }
    }
}
