/*
 * Request for one service's description, holding only the service index and written as
 * '*D2s<service>*Z', for example '*D2s3*Z' for service 3.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XDOP.Level1;
using XDOP.Level2;

namespace XDOP.Core.Messages.Requests
{
    internal class ServiceDescriptionRequestMessage : Message
    {
        private int MyServiceIndex;
        public int ServiceIndex { get { return MyServiceIndex; } }

        public ServiceDescriptionRequestMessage(int serviceIndex)
        {
            if (serviceIndex < 0)
                throw new Exception.InvalidArgumentException("Index must be 0 or positive");

            MyServiceIndex = serviceIndex;
        }

        /// <summary>
        /// Has no try/catch, so whatever getServiceIndex or the constructor's index check throws
        /// reaches the caller as it is, not as an XDOPException with MessageStringError.
        /// </summary>
        public static IMessage makeMessage(byte[] message)
        {
            int serviceIndex = -1;

            Message.getServiceIndex(message, ref serviceIndex);
            return new ServiceDescriptionRequestMessage(serviceIndex);
            
            }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> ret = new List<byte>() { 42 };
            ret.AddRange(System.Text.Encoding.UTF8.GetBytes("D2s" + MyServiceIndex));
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
            // Request is "*D2s#*Z"
        }
    }
}
