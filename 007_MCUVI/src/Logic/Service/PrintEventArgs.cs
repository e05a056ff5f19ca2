/*
 * Event data carrying one progress value, Percent, stored as a byte.
 */
using System;

namespace MCU_VI.Logic.Service
{

    class PrintEventArgs : EventArgs
    {

        public byte Percent;


        public PrintEventArgs(byte percent)
        {

            Percent = percent;

        }

    }
}
