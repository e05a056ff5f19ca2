/*
 * Builds and reads the '*S1s' subscribe request for one service and a list of variable indices,
 * which GetBytes writes each after its own '*'.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Requests
{
    internal class SubscribeRequestMessage : Message
    {
        private int MyServiceIndex;
        public int ServiceIndex { get { return MyServiceIndex; } }

        /// <summary>
        /// Kept by reference from the constructor; it must not be null when GetBytes runs, since it
        /// is iterated there.
        /// </summary>
        private List<int> MyVariables;

        internal SubscribeRequestMessage(int serviceIndex, List<int> variables)
        {
            if (serviceIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");


            MyVariables = variables;
            MyServiceIndex = serviceIndex;
        }

        public static IMessage makeMessage(byte[] message)
        {
            try
            {

                int serviceIndex = -1;

                Message.getServiceIndex(message, ref serviceIndex);

                // Only the service index is taken from the received bytes; the variable list of a
                // parsed request is always empty.
                return new SubscribeRequestMessage(serviceIndex, new List<int>());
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
            ret.AddRange(System.Text.Encoding.UTF8.GetBytes("S1s" + MyServiceIndex));
            foreach(int index in MyVariables)
            {
                // Service 2 with variables 1 and 4 gives '*S1s2*1*4*Z'; an empty list gives
                // '*S1s2*Z'.
                ret.Add(42); ret.AddRange(Encoding.UTF8.GetBytes(index.ToString()));
            }
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
        }
        // Request message is: "*S1s#*...*Z"
    }
}
