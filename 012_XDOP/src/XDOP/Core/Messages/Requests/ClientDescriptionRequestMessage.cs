/*
 * Carries a client description as raw bytes. makeMessage stores the whole received buffer as the
 * text, framing included, and GetBytes wraps the text as '*D9', a CR LF line break, the text and
 * '*Z'.
 */
using System.Collections.Generic;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Level1;
using XDOP.Level2;
using XDOP.Core.Messages.Responses;

namespace XDOP.Core.Messages.Requests
{
    public class ClientDescriptionRequestMessage : DescriptionResponseMessage
    {
        internal ClientDescriptionRequestMessage(byte[] text)
        {
            MyText = text;
        }
        public new static IMessage makeMessage(byte[] message)
        {
            return new ClientDescriptionRequestMessage(message);
        }

            public override byte[] GetBytes(bool sendDefaultIndices)
            {
            List<byte> ret = new List<byte>() {42};
            ret.AddRange(Encoding.UTF8.GetBytes(@"D9" + "\r\n"));
            ret.AddRange(MyText);
            ret.Add(42);
            ret.Add(90);
            return ret.ToArray();
            }
         }
}
