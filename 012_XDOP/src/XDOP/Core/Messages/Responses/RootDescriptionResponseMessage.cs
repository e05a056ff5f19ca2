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
        /// The whole received message becomes the text without any checks, so a later GetBytes
        /// frames it a second time.
        /// </summary>
        internal static Message makeMessage(byte[] message)
        {
            return new RootDescriptionResponseMessage(message);
        }
    }
}
