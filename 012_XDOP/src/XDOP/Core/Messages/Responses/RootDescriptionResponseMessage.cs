using System.Collections.Generic;
using XDOP.Core.Exception;
using XDOP.Level1;
using XDOP.Level2;

namespace XDOP.Core.Messages.Responses
{
    internal class RootDescriptionResponseMessage : DescriptionResponseMessage
    {
        internal RootDescriptionResponseMessage(byte[] text)
        {
            MyText = text;
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            // Bytes are "*D0:" then CR LF (42 68 48 58 13 10), then the text and "*Z".
            List<byte> ret = new List<byte>();
            ret.Add(42);
            ret.Add(68);
            ret.Add(48);
            ret.Add(58);
            ret.Add(13);
            ret.Add(10);
            ret.AddRange(MyText);
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
            // Response is "*D0:text*Z"
        }

        /// <summary>
        /// A framed message "*D0:...*Z" loses its 4-byte prefix (plus a following "\r\n", if
        /// present) and its "*Z", as in the device description response; anything else is taken
        /// as the bare text.
        /// </summary>
        internal static Message makeMessage(byte[] message)
        {
            int start = (message.Length >= 8 && message[4] == '\r' && message[5] == '\n') ? 6 : 4;
            if (message[0] == '*')
                return new RootDescriptionResponseMessage(Common.GetSubArray(message, start, message.Length - start - 2));
            return new RootDescriptionResponseMessage(message);
        }
    }
}
