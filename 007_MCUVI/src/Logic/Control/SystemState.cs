/*
 * Tracks the latest system state and the time it was recorded, and raises
 * CurrentSystemStateChanged only when the state value actually changes. getXDOPString writes the
 * state as a number followed by an OLE Automation date; UpdateSystemStateForPC6 reads that same
 * layout back.
 */
using log4net;
using MCU_VI.GUI.Common;
using System;
using System.Timers;

namespace MCU_VI.Logic.Control
{
    public class SystemState
    {
        public SystemStateEnum LatestState;
        public DateTime TimeSet;
        public event EventHandler<SystemStateChangedEventArgs> CurrentSystemStateChanged;
        public SystemState(SystemStateEnum state)
        {
            LatestState = state;
            TimeSet = DateTime.Now;
        }
        public void SetState(SystemStateEnum state)
        {
            // Setting the same state again changes neither the timestamp nor raises the event.
            if (state == LatestState)
                return;

            LatestState = state;
            TimeSet = DateTime.Now;
            if (CurrentSystemStateChanged != null)
            {
                CurrentSystemStateChanged(this, new SystemStateChangedEventArgs(this));
            }
        }

        public void UpdateSystemStateForPC6(string state)
        {
            // Takes only the first character as the state number; the rest is parsed as an OA date
            // with GuiHelper.ifo.
            SystemStateEnum SystemStateAsString = (SystemStateEnum)(uint.Parse(state.Substring(0, 1)));
            DateTime date1 = DateTime.FromOADate(double.Parse(state.Substring(1), GuiHelper.ifo));

            // The timestamp is refreshed even when the state is unchanged, but the event fires
            // only on a change.
            TimeSet = DateTime.Now;

            if (SystemStateAsString == LatestState)
                return;

            LatestState = SystemStateAsString;

            if (CurrentSystemStateChanged != null)
            {
                CurrentSystemStateChanged(this, new SystemStateChangedEventArgs(this));
            }
        }

        public string getXDOPString()
        {
            return ((uint)LatestState).ToString() + TimeSet.ToOADate().ToString(GuiHelper.ifo);
        }
    }
}
