/*
 * Event data carrying one ControlAllowedState value, set once by the constructor for subscribers.
 */
using System;

namespace MCU_VI.Logic.Control
{
    public class ControlAllowedStateEventArgs : EventArgs
    {
        public ControlAllowedState State;

        public ControlAllowedStateEventArgs(ControlAllowedState state)
        {
            State = state;
        }
    }
}
