/*
 * Parses and builds the response that carries one variable's value, laid out as
 * "*Q<variable>s<service>:<value>*Z". makeMessage takes the variable index from
 * Message.getMainIndex and the service index from Message.getServiceIndex. The value is the bytes
 * after the first ':' that follows the first '*', up to the next '*' not followed by 'X' or 'T'.
 * GetBytes writes the value through GetValueAsBinaryData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Responses
{
    public class QueryResponseMessage : Message
    {
        int MyVariableIndex;
        XDOPValue MyVariableWert;
        int MyServiceIndex;

        /// <summary>
        /// Gets the service index
        /// </summary>
        /// <value>the service index</value>
        public int ServiceIndex
        {
            get { return MyServiceIndex; }
        }

        /// <summary>
        /// Gets the variable index
        /// </summary>
        /// <value>the variable index</value>
        public int VariableIndex
        {
            get { return MyVariableIndex; }
        }

        /// <summary>
        /// Gets the variable value
        /// </summary>
        /// <value>the variable value</value>
        public XDOPValue VariableValue
        {
            get { return MyVariableWert; }
        }

        /// <summary>
        /// The variable index comes first here, and the service index last; both must be 0 or more.
        /// </summary>
        internal QueryResponseMessage(int varIndex, XDOPValue varValue, int serviceIndex)
        {
            if (serviceIndex < 0 || varIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");
            MyServiceIndex = serviceIndex;
            MyVariableWert = varValue;
            MyVariableIndex = varIndex;
        }

        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                int ServiceIndex = -1;
                Message.getServiceIndex(message, ref ServiceIndex);
                // Example: in "*Q5s0:12*Z" the first '*' is at 0, ':' at 5 and the closing '*' at
                // 8, so the value is bytes 6 to 7, "12".
                int _beginWert = Common.GetIndex(message, "*");
                int _posFirstDoppelpunkt = Common.GetIndex(message, ":", _beginWert);
                int _posEndWert = Common.GetIndex(message, "*", _posFirstDoppelpunkt);
                // A '*' followed by 'X' or 'T' belongs to the value, so the search moves past it;
                // "*Q5s0:1*X2*Z" gives the value "1*X2", and finding no further '*' throws.
                while (_posEndWert > 0 && (message.Length > _posEndWert + 1 && (message[_posEndWert + 1] == 'X' || message[_posEndWert + 1] == 'T')))
                {
                    _posEndWert = Common.GetIndex(message, "*", _posEndWert + 1);
                    if (_posEndWert == -1)
                    {
                        throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                    }
                }
                XDOPValue variableValue = new XDOPValue(Common.GetSubArray(message, _posFirstDoppelpunkt + 1, _posEndWert - (_posFirstDoppelpunkt + 1)));
                return new QueryResponseMessage(Message.getMainIndex(message), variableValue, ServiceIndex);
            }
            catch (System.Exception _e)
            {
                // Non-XDOP errors are rewrapped as MessageStringError with the message text;
                // XDOPExceptions are rethrown unchanged.
                if (!(_e is XDOPException))
                    throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                throw;
            }
        }

        /// <summary>
        /// sendDefaultIndices is not used; the indices are written in decimal, then ':' and the
        /// value bytes.
        /// </summary>
        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>() { (byte)'*' };
            result.AddRange(Encoding.UTF8.GetBytes("Q" + MyVariableIndex));
            result.AddRange(Encoding.UTF8.GetBytes("s" + MyServiceIndex));
            result.Add((byte)':');
            result.AddRange(MyVariableWert.GetValueAsBinaryData());
            result.Add((byte)'*');
            result.Add((byte)'Z');
            return result.ToArray();
        }
    }
}
