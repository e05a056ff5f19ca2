/*
 * Event data carrying one received byte chunk; Length reads Data's length, so Data must be
 * non-null.
 */
using System;

namespace Valvorix.OptoJump.Transport
{
    public class TransportDataReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }
        public int Length { get { return Data.Length; } }

        public TransportDataReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
