/*
 * Event argument types for the heart-rate events: one carries a new SingleHeartRate, the other a
 * flag for an availability change.
 */
using System;

namespace MCU_VI.Logic.HeartRate
{
    public class HeartRateEventArgs : EventArgs
    {
        public SingleHeartRate NewHeartRate;

        public HeartRateEventArgs(SingleHeartRate heartRate)
        {
            NewHeartRate = heartRate;
        }
    }

    public class AvailableChangedEventArgs : EventArgs
    {
        public bool ShowToUser;
        public AvailableChangedEventArgs(bool showToUser)
        {
            ShowToUser = showToUser;
        }
    }
}
