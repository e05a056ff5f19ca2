/*
 * Byte transport contract: open, close, flush and write, with incoming data delivered through the
 * DataReceived event.
 */
using System;

namespace Valvorix.OptoJump.Transport
{
    public interface ITransport: IDisposable
    {
        event EventHandler<TransportDataReceivedEventArgs> DataReceived;

        bool IsOpen { get; }

        void Open();
        void Close();

        void Flush();

        uint Write(byte[] data);
    }
}
