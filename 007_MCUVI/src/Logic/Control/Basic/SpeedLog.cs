/*
 * Tracks a speed log recorded by the active MSRInterface and writes it to a USB stick once
 * recording stops. The singleton follows MSRInterface instance changes, moving its SpeedLogChanged
 * handler to the new instance. StartLog and StopLog only ask the interface to switch logging; the
 * state moves only when the interface reports back. A report that logging is on sets LOGGING, and
 * a report that it is off starts a background task that fetches the log in chunks, writes it out
 * and ends in OFF or ERROR, raising LogStateChanged at each step.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MCU_VI.Logic.Control.Basic
{
    public class SpeedLog
    {
        /// <summary>
        /// Callers here pass an empty message when there is no popup text.
        /// </summary>
        public class LogStateEventArgs : EventArgs
        {
            public LogState NewState;
            public LogState OldState;
            public string PopupMessageToShow = "";

            public LogStateEventArgs(LogState oldState, LogState newState, string messageToShow)
            {
                this.OldState = oldState;
                this.NewState = newState;
                this.PopupMessageToShow = messageToShow;
            }
        }

        public enum LogState
        {
            UNSET,
            OFF,
            LOGGING,
            FETCHINGLOG,
            ERROR
        }

        /// <summary>
        /// Starts as UNSET so the first off report after startup sets OFF without fetching
        /// anything. Written from the background task as well as from the event thread.
        /// </summary>
        public LogState CurrentLogState = LogState.UNSET;

        public event EventHandler<LogStateEventArgs> LogStateChanged;

        private void SetLogState(LogState state, string message)
        {
            LogState oldState = CurrentLogState;

            CurrentLogState = state;

            // Raised on whatever thread calls SetLogState, including the background task, so
            // handlers that touch the UI must dispatch themselves.
            LogStateChanged?.Invoke(this, new LogStateEventArgs(oldState, CurrentLogState, message));
        }


        #region inst singleton

        private static object LockMe = new object();
        private static SpeedLog MyInstance = null;

        public static SpeedLog Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (MyInstance == null)
                    {
                        MyInstance = new SpeedLog();
                    }
                }

                return MyInstance;
            }
        }

        #endregion

        private SpeedLog()
        {
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // Runs the handler once with the current instance as both old and new: it detaches,
            // then attaches, leaving one subscription on a fresh object.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));
        }

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            // Instances that are not MSRInterface, including null, are skipped.
            if (e.OldInstance is MSRInterface) ((MSRInterface)(e.OldInstance)).SpeedLogChanged -= SpeedLog_SpeedLogChanged;
            if (e.NewInstance is MSRInterface) ((MSRInterface)(e.NewInstance)).SpeedLogChanged += SpeedLog_SpeedLogChanged;
        }

        public void StartLog()
        {
            // Only requests the change; CurrentLogState updates when SpeedLogChanged reports it.
            if (MSRInterface.GetInstance is MSRInterface) ((MSRInterface)MSRInterface.GetInstance).ChangeSpeedLogging(true);
        }

        public void StopLog()
        {
            if (MSRInterface.GetInstance is MSRInterface) ((MSRInterface)MSRInterface.GetInstance).ChangeSpeedLogging(false);
        }

        private void SpeedLog_SpeedLogChanged(object sender, SpeedLogEventArgs e)
        {
            if (e.log)
            {
                SetLogState(LogState.LOGGING, "");
            }

            if (!e.log)
            {
                if (CurrentLogState != LogState.UNSET)
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            SetLogState(LogState.FETCHINGLOG, "");

                            byte[] arr = ((MSRInterface)MSRInterface.GetInstance).GetSpeedLog();

                            if (arr != null && arr.Length > 0)
                            {
                                var stickpaths = CommonFunctions.GetStickPaths();
                            
                                if (stickpaths.Count == 0)
                                {
                                    SetLogState(LogState.ERROR, GuiHelper.GetString("ScreenshotNoUSB"));
                                    return;
                                }
                            
                                // Writes to the first stick path. The name is date and time plus
                                // the target speed with one decimal and its decimal separator
                                // replaced by an underscore, e.g. 12,5 with a comma separator ends
                                // the name in 12_5_kmh.txt.
                                StreamWriter stream = new StreamWriter(Path.Combine(stickpaths.Values.First().FullName, DateTime.Now.ToString("yyyy-MM-dd mm_ss") + " " + MSRInterface.GetInstance.TargetSpeed.GetValueString(SpeedValue.UnitType.kmh, 1).Replace(DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator, "_") + "_kmh.txt"));

                                // Keeps fetching until GetSpeedLog returns null or empty, so a log
                                // spread over several chunks ends up in one file.
                                while (arr != null && arr.Length > 0)
                                {
                                    // Reads unsigned 32-bit values in the platform's byte order,
                                    // one per line; trailing bytes short of four are dropped, e.g.
                                    // a 10-byte chunk gives values at offsets 0 and 4 and skips
                                    // the last 2.
                                    for(int i = 0; i <= arr.Length - 4; i += 4)
                                    {
                                        UInt32 val = BitConverter.ToUInt32(arr, i);

                                        stream.WriteLine(val.ToString());
                                    }

                                    arr = ((MSRInterface)MSRInterface.GetInstance).GetSpeedLog();
                                }
                            
                                stream.Close();

                                SetLogState(LogState.OFF, GuiHelper.GetString("LogCaptured"));
                            }
                            else
                            {
                                // Nothing was recorded: back to OFF without a file or a message.
                                SetLogState(LogState.OFF, "");
                            }
                        }
                        catch (Exception exc)
                        {
                            // Any failure, such as fetching or writing, ends in ERROR with the
                            // exception text.
                            SetLogState(LogState.ERROR, "error at speed log " + exc.Message);
                        }
                    });
                }
                else
                {
                    // First off report after startup: set directly, so no LogStateChanged is
                    // raised.
                    CurrentLogState = LogState.OFF;
                }
            }
        }
    }
}
