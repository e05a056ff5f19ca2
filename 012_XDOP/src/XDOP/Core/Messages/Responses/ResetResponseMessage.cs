/*
 * Represents the reset response, which has no fields and always serializes to "*R0*Z".
 */
using System.Collections.Generic;
using System.Text;

namespace XDOP.Core.Messages.Responses
{
    /// <summary>
    /// Response message for a reset request
    /// </summary>
    internal class ResetResponseMessage : Message
    {
        internal ResetResponseMessage()
        { }

        /// <summary>
        /// The string argument is never read, so every input gives the same new empty instance.
        /// </summary>
        internal static Message makeMessage(string message)
        {
            return new ResetResponseMessage();
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>() { (byte)'*' };
            result.AddRange(Encoding.UTF8.GetBytes("R0"));
            result.Add((byte)'*');
            result.Add((byte)'Z');
            return result.ToArray();
        }
    }
}
