/*
 * Holds the service index of a subscribe response and writes it as "*S1s<service>*Z". makeMessage
 * reads nothing but that index, through Message.getServiceIndex, and checks no other bytes.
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
    /// Response message for subscribe
    /// </summary>
    internal class SubscribeResponseMessage : Message
    {
        int MyServiceIndex;
        /// <summary>
        /// Gets the service index
        /// </summary>
        /// <value>the service index</value>
        public int ServiceIndex
        {
            get { return MyServiceIndex; }
        }

        internal SubscribeResponseMessage(int serviceIndex)
        {
            if (serviceIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");
            MyServiceIndex = serviceIndex;
        }

        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                // Stays -1 if getServiceIndex does not set it, so the constructor then rejects it.
                int serviceIndex = -1;
                Message.getServiceIndex(message, ref serviceIndex);
                return new SubscribeResponseMessage(serviceIndex);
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
        /// sendDefaultIndices is not used; service 4 gives "*S1s4*Z".
        /// </summary>
        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>() { (byte)'*' };
            result.AddRange(Encoding.UTF8.GetBytes("S1s" + MyServiceIndex.ToString()));
            result.Add((byte)'*');
            result.Add((byte)'Z');
            return result.ToArray();
        }
    }
}
