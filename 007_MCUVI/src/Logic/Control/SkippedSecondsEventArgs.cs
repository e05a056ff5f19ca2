/*
 * Holds a count of skipped seconds.
 */
using System;

namespace MCU_VI.Logic.Control
{
    public class SkippedSecondsEventArgs : EventArgs
    {
        public int SkippedSeconds;

        /// <summary>
        /// The constructor sets nothing, so SkippedSeconds stays 0 until the public field is
        /// assigned.
        /// </summary>
        public SkippedSecondsEventArgs()
        {
        }
    }
}
