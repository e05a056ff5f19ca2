/*
 * Result of reading the PLC clock: adds a time, set internally through SetClockTime and
 * DateTime.MinValue until then, to the inherited quality, message and log handling.
 */
using System;
namespace PLCcom
{
    public class PLCClockTimeResult : OperationResult
    {

        private DateTime myPLCClockTime = DateTime.MinValue;
        public PLCClockTimeResult()
            : base()
        {
        }

        public DateTime PLCClockTime
        {
            get
            {
                return this.myPLCClockTime;
            }
        }

        internal void SetClockTime(DateTime plcTime)
        {
            this.myPLCClockTime = plcTime;
        }
    }
}
