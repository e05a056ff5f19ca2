/*
 * Carries one update progress report (mode, percent, message, error flag, loop count) as public
 * fields filled by the constructor.
 */
using System;


namespace MCU_VI.Logic.Service.Update
{
    class UpdateProgressEventArgs : EventArgs
    {
        public enum UpdateMode
        {
            SW = 200,
            FI_Write = 400,
            FI_Read = 600,
            FI_Verify = 800,
        };
        public UpdateMode CurrentUpdateMode;
        /// <summary>
        /// Unsigned, so never negative, but nothing here caps it at 100.
        /// </summary>
        public uint Percent;
        public string Message;
        public bool UpdateError;
        public int UpdateLoopCount;

        /// <summary>
        /// Callers that omit the last two arguments get a loop count of 0 and no error.
        /// </summary>
        public UpdateProgressEventArgs(uint percent, string message, UpdateMode updateSW, int updateLoopCount = 0, bool updateError = false)
        {
            this.UpdateLoopCount = updateLoopCount;
            this.CurrentUpdateMode = updateSW;
            this.Percent = percent;
            this.Message = message;
            this.UpdateError = updateError;
        }
    }
}
