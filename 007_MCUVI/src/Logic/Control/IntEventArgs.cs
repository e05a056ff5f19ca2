/*
 * Carries a single integer as event data, set by the constructor.
 */
using System;

namespace MCU_VI.Logic.Control
{
    public class IntEventArgs : EventArgs
    {
        public int IntValue;

        public IntEventArgs(int intValue)
        {
            this.IntValue = intValue;
        }
    }
}
