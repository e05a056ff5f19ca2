/*
 * Event data carrying a QuickStopsAndEStop object by reference to quick-stop subscribers.
 */
using System;

namespace MCU_VI.Logic.Control
{
    public class QuickStopsEventArgs : EventArgs
    {
        public QuickStopsAndEStop NewValue;

        public QuickStopsEventArgs(QuickStopsAndEStop newValue)
        {
            NewValue = newValue;
        }
    }
}
