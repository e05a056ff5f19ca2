/*
 * Byte-level transport contract with open, state check, close, send and receive, plus events for
 * closing and incoming messages.
 */
using System;

namespace XDOP.Transport
{
    public interface ITransport
    {
        event EventHandler TransportClosed;
        event EventHandler<TransportMessageEventArgs> NewMessage;
        void Send(byte[] message);
        byte[] Receive();
        bool Open();
        bool IsOpen();
        void Close();
    }
}
