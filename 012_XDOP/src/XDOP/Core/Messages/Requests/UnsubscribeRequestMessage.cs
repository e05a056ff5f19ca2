/*
 * Counterpart of the subscribe request using the '*S0s' code: it holds a service index and a list
 * of variable indices, of which makeMessage fills only the service index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XDOP.Core.Exception;

namespace XDOP.Core.Messages.Requests
{

    public class UnsubscribeRequestMessage : Message
    {
        private int MyServiceIndex;
        public int ServiceIndex { get { return MyServiceIndex; } }

        /// <summary>
        /// Stored by reference as given and iterated by GetBytes, so it must not be null there; a
        /// parsed request holds an empty list.
        /// </summary>
        List<int> MyVariables;

        /// <summary>
        /// Only the service index is checked; variable indices are written as they are, negative
        /// ones included.
        /// </summary>
        internal UnsubscribeRequestMessage(int serviceIndex, List<int> variables)
        {
            if (serviceIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");

            MyServiceIndex = serviceIndex;
            MyVariables = variables;
        }

        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                int serviceIndex = -1;

                Message.getServiceIndex(message, ref serviceIndex);
                return new UnsubscribeRequestMessage(serviceIndex, new List<int>());
            }
            catch (System.Exception ex)
            {
                // XDOPException passes through unchanged; every other exception becomes
                // MessageStringError, with the received bytes as UTF-8 text.
                if (ex is XDOPException)
                    throw;
                else
                    throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
            }
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            // Uses the "S0s" prefix the device reads as unsubscribe, and adds each variable after
            // a '*'. Service 1 with variable 4 gives "*S0s1*4*Z".
            List<byte> ret = new List<byte>() { 42 };
            ret.AddRange(Encoding.UTF8.GetBytes("S0s" + MyServiceIndex));
            foreach(int index in MyVariables)
            {
                ret.Add(42); ret.AddRange(Encoding.UTF8.GetBytes(index.ToString()));
            }
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
        }
        //Request message ist: "*S0s#*...*Z"

        }
}
