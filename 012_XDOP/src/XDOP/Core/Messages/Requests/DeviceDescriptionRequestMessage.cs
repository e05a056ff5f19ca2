/*
 * Fixed request for the device description with no fields; makeMessage takes no bytes, and
 * GetBytes always yields the five bytes '*D1*Z'.
 */
using System.Collections.Generic;
using System.Text;
using XDOP.Level1;
using XDOP.Level2;
using XDOP.Core.Exception;

namespace XDOP.Core.Messages.Requests
{
    internal class DeviceDescriptionRequestMessage : Message
    {
        public DeviceDescriptionRequestMessage() { }
        public static IMessage makeMessage()
        {
                return new DeviceDescriptionRequestMessage();
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> ret = new List<byte>() { 42 };
            // No service index is written, unlike the 'D2s' service description request.
            ret.AddRange(System.Text.Encoding.UTF8.GetBytes("D1"));
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
            //REquest is "*D1*Z"
        }
    }
}
