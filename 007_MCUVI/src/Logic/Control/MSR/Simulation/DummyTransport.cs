/*
 * Simulates a transport with no device behind it: Open and Close only flip a flag, sent bytes are
 * discarded, and each Receive waits half a second, then returns an empty array.
 */
using System;
using XDOP.Transport;

namespace MCU_VI.Logic.Control.MSR.Simulation
{
    class DummyTransport : ITransport
    {
        private bool MyIsOpen = false;
        public event EventHandler<TransportMessageEventArgs> NewMessage;
        public event EventHandler TransportClosed;

        public void Close()
        {
            MyIsOpen = false;
        }

        public bool IsOpen()
        {
            return MyIsOpen;
        }

        public bool Open()
        {
            MyIsOpen = true;
            return true;
        }

        public byte[] Receive()
        {
            // The delay paces a caller that polls Receive in a loop, which would otherwise get
            // empty arrays back at once.
            System.Threading.Thread.Sleep(500);
            return new byte[] { };
        }

        public void Send(byte[] message)
        {
             
        }
    }
}
