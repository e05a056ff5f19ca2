/*
 * Fixed request for the root description: GetBytes writes '*D0' and then the shared
 * Message.MessageEnd bytes rather than adding end bytes itself, and makeMessage takes no input.
 */
using System.Collections.Generic;
using System.Text;
using XDOP.Level1;
using XDOP.Level2;
using XDOP.Core.Exception;

namespace XDOP.Core.Messages.Requests
{
    public class RootDescriptionRequestMessage : Message
    {
        public RootDescriptionRequestMessage() { }

        internal static Message makeMessage()
        {
            return new RootDescriptionRequestMessage();
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> ret = new List<byte>(Encoding.UTF8.GetBytes("*D0"));
            ret.AddRange(MessageEnd);
            return ret.ToArray();
        }
    }
}
