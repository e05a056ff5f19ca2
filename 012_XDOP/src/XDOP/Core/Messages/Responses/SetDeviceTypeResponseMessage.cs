/*
 * Represents the set-device-type response, which carries no data and always serializes to "*D1*Z".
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
    /// SetDeviceTypeResponseMessage
    /// </summary>
    internal class SetDeviceTypeResponseMessage : Message
    {
        internal SetDeviceTypeResponseMessage()
        { }

        /// <summary>
        /// The input is not parsed; it is only used for the text of the XDOPException if creating
        /// the instance fails.
        /// </summary>
        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                return new SetDeviceTypeResponseMessage();
            }
            catch (System.Exception)
            {
                throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
            }
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>() { (byte)'*' };
            result.AddRange(Encoding.UTF8.GetBytes("D1"));
            result.Add((byte)'*');
            result.Add((byte)'Z');
            return result.ToArray();
        }
    }
}
