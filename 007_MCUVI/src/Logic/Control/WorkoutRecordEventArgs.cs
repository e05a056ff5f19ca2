/*
 * Event data passing one workout record string, as given, to subscribers.
 */
using System;

namespace MCU_VI.Logic.Control
{
    public class WorkoutRecordEventArgs : EventArgs
    {
        public string Record;
        
        public WorkoutRecordEventArgs(string r)
        {
            Record = r;
        }
    }
}
