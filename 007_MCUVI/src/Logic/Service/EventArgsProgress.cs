/*
 * Event data that carries one progress value in percent, stored as a byte.
 */
using System;

namespace MCU_VI.Logic.Service
{
    public class EventArgsProgress : EventArgs
    {
        public byte Progress_Percent;

        public EventArgsProgress(byte percent)
        {
            Progress_Percent = percent;
        }
    }
}
