/*
 * Event data that passes one record string, as given, to countdown subscribers.
 */
using System;

namespace MCU_VI.Logic.Control
{
    public class CountDownInfoEventArgs : EventArgs
    {
        public string Record;
        
        public CountDownInfoEventArgs(string r)
        {
            Record = r;
        }
    }
}
