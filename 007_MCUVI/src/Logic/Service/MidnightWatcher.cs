using System;
using System.Threading;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Raises DayChanged once the local date has changed, checked every 10 seconds.
    /// </summary>
    public static class MidnightWatcher
    {
        private static DateTime LastDay = DateTime.Today;

        private static Timer DayTimer = new Timer(CheckDay, null, 10000, 10000);

        public static event EventHandler<EventArgs> DayChanged;

        private static void CheckDay(object state)
        {
            DateTime today = DateTime.Today;
            if (today == LastDay)
            {
                return;
            }
            LastDay = today;
            DayChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
