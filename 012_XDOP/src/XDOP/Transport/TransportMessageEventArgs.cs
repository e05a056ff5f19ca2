using System;

namespace XDOP.Transport
{
    /// <summary>
    /// Custom event arguments for transport messages
    /// </summary>
    public class TransportMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Transferred message
        /// </summary>
        public byte[] Message;

        /// <summary>
        /// true: SendMessage, false: ReceiveMessage
        /// </summary>
        public bool Send;

        /// <summary>
        /// Creates a new instance of customized eventargs
        /// </summary>
        /// <param name="message"></param>
        /// <param name="send"></param>
        public TransportMessageEventArgs(Byte[] message, bool send)
        {
            // The array is stored as given, not copied, so later changes by the caller show
            // through to handlers.
            Message = message;
            Send = send;
        }
    }
}
