/*
 * Wraps the service list description text as "*D2:<text>*Z", with no CRLF after the colon.
 */
using System.Collections.Generic;
using System.Linq;
using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Responses
{
    /// <summary>
    /// ServiceListDescriptionResponseMessage
    /// </summary>
    internal class ServiceListDescriptionResponseMessage : DescriptionResponseMessage
    {
        internal ServiceListDescriptionResponseMessage(byte[] text)
        {
            MyText = text;
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>();
            result.Add((byte)'*');
            result.Add((byte)'D');
            result.Add((byte)'2');
            result.Add((byte)':');
            result.AddRange(MyText);
            result.Add((byte)'*');
            result.Add((byte)'Z');

            return result.ToArray();
        }

        internal static Message makeMessage(byte[] message)
        {
            // An input starting with '*' loses the four-byte "*D2:" prefix and the two-byte
            // suffix; "*D2:ab*Z" has length 8, so 8-4-2 = 2 bytes, "ab", remain. Any other input
            // is the text as is, and empty input fails on message[0].
            if (message[0] == '*')
            {
                return new ServiceListDescriptionResponseMessage(Common.GetSubArray(message, 4, message.Length - 4 - 2));

            }
            else
                return new ServiceListDescriptionResponseMessage(message);
        }
    }
}
