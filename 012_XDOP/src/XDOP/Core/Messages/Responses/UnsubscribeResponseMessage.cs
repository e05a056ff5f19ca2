/*
 * Acknowledgement of an unsubscribe that carries only a service index; makeMessage reads it with
 * Message.getServiceIndex, and GetBytes writes '*S0s<service>*Z'.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XDOP.Core.Exception;

namespace XDOP.Core.Messages.Responses
{

    public class UnsubscribeResponseMessage : Message
    {
        private int MyServiceIndex;
        public int ServiceIndex { get { return MyServiceIndex; } }
        internal UnsubscribeResponseMessage(int serviceIndex)
        {
            if (serviceIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");

            MyServiceIndex = serviceIndex;
        }

        public static IMessage makeMessage(byte[] message)
        {
            try
            {

                int serviceIndex = -1;

                Message.getServiceIndex(message, ref serviceIndex);
                return new UnsubscribeResponseMessage(serviceIndex);
            }
            catch (System.Exception ex)
            {
                // Non-XDOP failures are raised again as MessageStringError, with the received
                // bytes decoded as UTF-8.
                if (ex is XDOPException)
                    throw;
                else
                    throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
            }
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> ret = new List<byte>() { 42 };
            // Same prefix as the unsubscribe request but with no variable list, so service 3 gives
            // '*S0s3*Z', matching a request that has no variables.
            ret.AddRange(Encoding.UTF8.GetBytes("S0s" + MyServiceIndex));
            ret.Add(42);
            ret.Add(90);
            return ret.ToArray();
        }
    }
}
