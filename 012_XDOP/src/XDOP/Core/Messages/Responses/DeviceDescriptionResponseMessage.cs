using System.Collections.Generic;
using System.Linq;
using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Responses
{
    /// <summary>
    /// Device description response message
    /// </summary>
    internal class DeviceDescriptionResponseMessage : DescriptionResponseMessage
    {
        internal DeviceDescriptionResponseMessage(byte[] text)
        {
            MyText = text;
        }

        /// <summary>
        /// A framed message "*D1:...*Z" has its 4-byte prefix (plus a following "\r\n", if present)
        /// and 2-byte "*Z" removed; anything else is taken as the bare text. Empty input throws.
        /// </summary>
        internal static Message makeMessage(byte[] message)
        {
            if (message[0] == '*')
            {
                // For example, "*D1:ab*Z" has length 8, so the text starts at 4 with length
                // 8-4-2=2, giving "ab".
                int start = (message.Length >= 8 && message[4] == '\r' && message[5] == '\n') ? 6 : 4;
                return new DeviceDescriptionResponseMessage(Common.GetSubArray(message, start, message.Length - start - 2));

            }
            else
                return new DeviceDescriptionResponseMessage(message);
        }

        /// <summary>
        /// The output adds "\r\n" after the colon, which makeMessage strips when parsing.
        /// </summary>
        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>();
            result.Add((byte)'*');
            result.Add((byte)'D');
            result.Add((byte)'1');
            result.Add((byte)':');
            result.Add((byte)'\r');
            result.Add((byte)'\n');
            result.AddRange(MyText);
            result.Add((byte)'*');
            result.Add((byte)'Z');

            return result.ToArray();
        }
    }
}
