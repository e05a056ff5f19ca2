/*
 * Holds only a service index for the '*S2s' request: makeMessage takes the index from
 * Message.getServiceIndex, and GetBytes writes it back between '*S2s' and '*Z'.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XDOP.Core.Exception;

namespace XDOP.Core.Messages.Requests
{

    public class GetSubscriptionRequestMessage : Message
    {
        private int MyServiceIndex;
        public int ServiceIndex { get { return MyServiceIndex; } }

        internal GetSubscriptionRequestMessage(int serviceIndex)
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

                // serviceIndex stays -1 unless getServiceIndex sets it, and -1 fails the
                // constructor check.
                Message.getServiceIndex(message, ref serviceIndex);
                return new GetSubscriptionRequestMessage(serviceIndex);
            }
            catch (System.Exception ex)
            {
                // Any other failure is replaced by an XDOPException with MessageStringError whose
                // text is the whole received message decoded as UTF-8, not the original
                // exception's message.
                if (ex is XDOPException)
                    throw;
                else
                    throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
            }
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> ret = new List<byte>() { 42 };
            // Output is "*S2s<service>*Z", e.g. service 4 gives "*S2s4*Z".
            ret.AddRange(Encoding.UTF8.GetBytes("S2s" + MyServiceIndex));
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
        }
        //Request message is: "*S2s#*Z"
    }
}
