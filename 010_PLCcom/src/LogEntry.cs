using System;
using System.Text;

namespace PLCcom
{
    /// <summary>
    /// Diese Klasse kann als Baustein, welcher direkt aus einer DLL zur Verfügung steht, verwendet werden.
    /// Diese beschreibt einen logischen Eintrag. z.B. Fehlermeldung, Debug-Meldung, Warnungsmeldung. 
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    public class LogEntry : EventArgs
    {
        /// <summary>
        /// Stays null for entries built without raw data.
        /// </summary>
        private string rawDataText;
        private DateTime timeStamp;
        private string message;
        private string sender;
        private eLogLevel logLevel;

        private enum RawDataState
        {
            no,
            yes
        }

        private RawDataState rawDataState = RawDataState.no;
        
        /// <summary>
        /// Entries are made only through the internal constructors.
        /// </summary>
        private LogEntry()
        {
        }

        internal LogEntry(DateTime TimeStamp, string Sender, string Message, eLogLevel LogLevel)
        {
            logLevel = LogLevel;

            timeStamp = TimeStamp;
            message = Message;
            sender = Sender;
            rawDataState = RawDataState.no;
        }
        /// <summary>
        /// rawData must not be null, since the loop reads it directly. Each byte is written as
        /// lowercase hex without padding and followed by a space, e.g. 0x0A and 0xFF give "0xa 0xff
        /// ".
        /// </summary>
        internal LogEntry(DateTime TimeStamp, string Sender, string Message, byte[] rawData, eLogLevel LogLevel)
        {
            logLevel = LogLevel;

            timeStamp = TimeStamp;
            message = Message;
            sender = Sender;
            rawDataState = RawDataState.yes;
            System.Text.StringBuilder sb = new StringBuilder();
            foreach(var item in rawData)
            {
                sb.Append("0x");
                sb.Append(item.ToString("x"));
                sb.Append(' ');
            }
            rawDataText = sb.ToString();
        }

        /// <summary>
        /// Diese Methode gibt den Inhalt des LogEntries als string zurück. 
        /// </summary>
        public override string ToString()
        {
            // The raw-data text is appended only for entries built with raw data.
            switch (rawDataState)
            {
                case RawDataState.no:
                    { return timeStamp.ToString() + "  " + logLevel.ToString() + "  " + sender + "  " + message; }
                case RawDataState.yes:
                    { return timeStamp.ToString() + "  " + logLevel.ToString() + "  " + sender + "  " + message + "  " + rawDataText; }
                default:
                    return timeStamp.ToString() + "  " + logLevel.ToString() + "  " + message;
            }
        }

        /// <summary>
        /// Diese Methode liefert den Zeitstempel des LogEntry. 
        /// </summary>
        public DateTime getTimeStamp()
        {
            return timeStamp;
        }

        /// <summary>
        /// Diese Methode liefert den Sender des LogEntry. 
        /// </summary>
        public string getSender()
        {
            return sender;
        }

        /// <summary>
        /// Diese Methode liefert den Text des LogEntry. 
        /// </summary>
        public string getText()
        {
            // Without raw data the null text concatenates as empty, so the result ends in two
            // spaces.
            return message + "  " + rawDataText;
        }

        /// <summary>
        /// Diese Methode liefert das LogLevel des LogEntry. 
        /// </summary>
        public eLogLevel getLogLevel()
        {
            return logLevel;
        }

    } //Klassendefinition LogEntry

}
