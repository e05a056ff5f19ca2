using System;

namespace XDOP.Core
{
    /// <summary>
    /// A date or time value together with the offset to UTC it was given with.
    /// </summary>
    public class DateTimeAndTimeZone
    {
        public DateTime DateTime { get; private set; }
        public TimeSpan TimeZone { get; private set; }

        public DateTimeAndTimeZone(DateTime dateTime, TimeSpan timeZone)
        {
            DateTime = dateTime;
            TimeZone = timeZone;
        }
    }
}
