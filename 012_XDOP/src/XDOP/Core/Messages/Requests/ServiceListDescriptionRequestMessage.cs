/*
 * Fixed request for the list of services, with no fields; GetBytes always yields '*D2*Z'.
 */
using System.Collections.Generic;
using System.Text;
using XDOP.Level1;
using XDOP.Level2;
using XDOP.Core.Exception;

namespace XDOP.Core.Messages.Requests
{
    internal class ServiceListDescriptionRequestMessage : Message
    {
        public ServiceListDescriptionRequestMessage() {}

        public static IMessage makeMessage()
        {
            return new ServiceListDescriptionRequestMessage();
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> ret = new List<byte>(){42};
            // Shares the 'D2' code with the service description request; the missing 's<service>'
            // part tells the two apart.
            ret.AddRange(System.Text.Encoding.UTF8.GetBytes("D2"));
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
            //REquest is "*D2*Z"
        }
    }
}
