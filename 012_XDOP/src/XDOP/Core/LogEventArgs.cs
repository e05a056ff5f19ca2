using System;

namespace XDOP.Core
{
    /// <summary>
    /// A log line of the protocol core, raised through Core.LogMessage.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public enum eLevel
        {
            Information,
            Warning,
            Error,
            /// <summary>kept for a short time</summary>
            Short,
            /// <summary>kept for a long time</summary>
            Long
        }

        public eLevel Level { get; private set; }
        public string Message { get; private set; }

        public LogEventArgs(eLevel level, string message)
        {
            Level = level;
            Message = message;
        }
    }
}
