/*
 * Defines two EventArgs payloads: one pairs the requesting protocol with its message text, the
 * other carries a running/not-running flag for a summary timeout.
 */
using System;

namespace MCU_VI.Logic.Communication.Protocols
{
    public class ExternalControlReqeuestEventArgs : EventArgs
    {
        /// <summary>
        /// Public mutable fields, set by the constructor; null arguments are not rejected.
        /// </summary>
        public ProtocolBase ExternalInterface;
        public String Message;

        public ExternalControlReqeuestEventArgs(ProtocolBase externalInterface, String message)
        {
            ExternalInterface = externalInterface;
            Message = message;
        }
    }

    public class SummaryTimeoutRunningEventArgs : EventArgs
    {
        public bool SummaryTimeoutRunning;

        public SummaryTimeoutRunningEventArgs(bool running)
        {
            SummaryTimeoutRunning = running;
        }
    }
}
