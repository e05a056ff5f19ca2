/*
 * Fixed reset request without fields: makeMessage ignores the bytes it is given and always returns
 * a new instance, and GetBytes always yields '*R0*Z'.
 */
using System.Collections.Generic;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Requests
{
    public class ResetRequestMessage : Message
    {
        public static IMessage makeMessage(byte[] message)
        {
           
            return new ResetRequestMessage();
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> ret = new List<byte>() { 42 };
            ret.AddRange(Encoding.UTF8.GetBytes("R0"));
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
            // Request is "*R0*Z
        }
    }
}
