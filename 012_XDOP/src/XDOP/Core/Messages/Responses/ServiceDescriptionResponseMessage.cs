/*
 * Holds a service description's text with its service index and frames it as
 * "*D2s<service>:\r\n<text>*Z". makeMessage removes that framing when the input starts with '*'
 * and otherwise takes the whole input as the text. The service index always comes from
 * Message.getServiceIndex, and the constructor rejects a negative one.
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
    /// Service description response message
    /// </summary>
    internal class ServiceDescriptionResponseMessage : DescriptionResponseMessage
    {
        private int MyServiceIndex;
        /// <summary>
        /// Gets the service index
        /// </summary>
        /// <value>the service index</value>
        public int ServiceIndex
        {
            get { return MyServiceIndex; }
        }

        /// <summary>
        /// Only the index is checked; the text is stored as given.
        /// </summary>
        internal ServiceDescriptionResponseMessage(byte[] message, int serviceIndex)
        {
            if (serviceIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");
            MyText = message;
            MyServiceIndex = serviceIndex;
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>();
            result.Add((byte)'*');
            result.Add((byte)'D');
            result.Add((byte)'2');
            result.Add((byte)'s');
            result.AddRange(Encoding.UTF8.GetBytes(ServiceIndex.ToString()));
            result.Add((byte)':');
            result.Add((byte)'\r');
            result.Add((byte)'\n');
            result.AddRange(MyText);
            result.Add((byte)'*');
            result.Add((byte)'Z');

            return result.ToArray();
        }

        internal static Message makeMessage(byte[] message)
        {
            int si = -1;
            // Stays -1 if getServiceIndex does not set it, which makes the constructor throw.
            Message.getServiceIndex(message, ref si);
            if (message[0] == '*')
            {
                // The text starts after the first "\r\n" and stops before the last two bytes.
                // Example: "*D2s3:\r\nabc*Z" has CRLF at 6, so the text is bytes 8 to 10, "abc".
                // Without a CRLF, IndexOf gives -1 and the text starts at byte 1.
                int posCRLF = Encoding.UTF8.GetString(message).IndexOf("\r\n");
                return new ServiceDescriptionResponseMessage(Common.GetSubArray(message, posCRLF + 2, message.Length - (posCRLF + 2) - 2), si);

            }
            else
                return new ServiceDescriptionResponseMessage(message, si);
        }
    }
}
