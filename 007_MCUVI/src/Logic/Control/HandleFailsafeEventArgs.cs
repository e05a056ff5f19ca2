/*
 * Wraps one source string for handlers of failsafe events.
 */
using MCU_VI.Logic.Service;
using System;

namespace MCU_VI.Logic.Control
{
    public class HandleFailsafeEventArgs : EventArgs
    {
        public string Source;

        public HandleFailsafeEventArgs(string source)
        {
            Source = source;
        }
    }
}
