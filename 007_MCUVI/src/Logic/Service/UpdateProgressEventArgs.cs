/*
 * Carries one update progress report as event data: percent, message, error flag, loop count and
 * the running update mode.
 */
namespace MCU_VI.Logic.Service
{
    using System;

    internal class UpdateProgressEventArgs : EventArgs
    {
        /// <summary>
        /// These are public mutable fields, so any handler can change them after construction.
        /// </summary>
        public UpdateMode CurrentUpdateMode;
        public uint Percent;
        public string Message;
        public bool UpdateError;
        public int UpdateLoopCount;

        public UpdateProgressEventArgs(uint percent, string message, UpdateMode updateSW, int updateLoopCount, bool updateError)
        {
            UpdateLoopCount = updateLoopCount;
            CurrentUpdateMode = updateSW;
            Percent = percent;
            Message = message;
            UpdateError = updateError;
        }

        /// <summary>
        /// The members have explicit values, so casting them to int gives 200 through 800, not 0
        /// through 3.
        /// </summary>
        public enum UpdateMode
        {
            SW = 200,
            FI_Write = 400,
            FI_Read = 600,
            FI_Verify = 800,
        }
    }
}
