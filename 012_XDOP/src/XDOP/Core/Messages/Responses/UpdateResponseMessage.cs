/*
 * Acknowledgement of an update holding a service index and a main index, read with
 * Message.getServiceIndex and Message.getMainIndex and written as '*U<main>s<service>*Z'.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Responses
{
    internal class UpdateResponseMessage : Message
    {
        private int MyMainIndex;
        private int MyServiceIndex;

        public int MainIndex { get { return MyMainIndex; } }
        public int ServiceIndex { get { return MyServiceIndex; } }

        /// <summary>
        /// Only the service index must be 0 or more; mainIndex is stored without a check.
        /// </summary>
        internal UpdateResponseMessage(int serviceIndex, int mainIndex)
        {
            if (serviceIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");

            MyMainIndex = mainIndex;
            MyServiceIndex = serviceIndex;
        }

        public static IMessage makeMessage(byte[] message)
        {
            try
            {
               

                int serviceIndex = -1;

                Message.getServiceIndex(message, ref serviceIndex);

                return new UpdateResponseMessage(serviceIndex, Message.getMainIndex(message));
            }
            catch (System.Exception)
            {
                // Every exception, an XDOPException included, is replaced by a new one with
                // MessageStringError and the received bytes as text, whereas the other parsers let
                // XDOPException through.
                throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
            }
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> ret = new List<byte>() { 42 };

            // Main index 5 on service 2 gives '*U5s2*Z', the update request's header without the
            // ':' and value.
            ret.AddRange(System.Text.Encoding.UTF8.GetBytes("U" + MyMainIndex));
            ret.AddRange(Encoding.UTF8.GetBytes("s" + ServiceIndex));
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
        }
    }
}
