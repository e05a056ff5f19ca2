/*
 * Represents a client description response that carries no data and always serializes to the same
 * five bytes, "*D9*Z".
 */
using System.Collections.Generic;

namespace XDOP.Core.Messages.Responses
{
    /// <summary>
    /// Response message for the description of the client
    /// </summary>
    internal class ClientDescriptionResponseMessage : Message
    {
        public ClientDescriptionResponseMessage()
        { }

        /// <summary>
        /// Takes no input because the message has no fields to read; each call returns a new empty
        /// instance.
        /// </summary>
        public static IMessage makeMessage()
        {
            return new ClientDescriptionResponseMessage();
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            //sends: D9
            List<byte> result = new List<byte>();
            result.Add((byte)'*');
            result.Add((byte)'D');
            result.Add((byte)'9');
            result.Add((byte)'*');
            result.Add((byte)'Z');
            return result.ToArray();
        }
    }
}
