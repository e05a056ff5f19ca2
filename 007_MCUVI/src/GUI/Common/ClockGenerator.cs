/*
 * Runs four background loops from one lazily created singleton: a timer that calls the profile
 * control about once a second and then each SecondTimer subscriber, a 750 ms session loop for the
 * connected devices, a 333 ms target-load loop started only for bicycle ergometers, and a
 * memory-stick scan every 3 seconds. Start clears Abort and creates the threads; Stop sets Abort,
 * and each loop exits after its current pass. Each loop also checks that it is still the thread
 * stored in its field, so a thread replaced by a later Start ends as well. ToSlowChanged,
 * SecondTimer and USBDriveFoundChanged are raised on these worker threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Service;
using XDOP.Core.Exception;

namespace MCU_VI.GUI.Common
{
    public class ClockGenerator
    {
        /// <summary>
        /// Durations reported by SecondTimer subscribers, keyed by the sender name they pass to the
        /// callback. It is written by SecondTimerDone and read by GetTimings, both under a lock on
        /// this dictionary. A later report from the same sender overwrites the earlier one.
        /// </summary>
        private Dictionary<string, string> timings = new Dictionary<string, string>();

        #region Singleton

        private static ClockGenerator TheInstance = null;
        /// <summary>
        /// Guards both creation of the instance and the thread setup in Start and the flag change
        /// in Stop.
        /// </summary>
        private static object LockGetInstance = new Object();

        private ClockGenerator()
        {
            // nothing to do
        }

        #endregion Singleton

        internal class EventArgsString : EventArgs
        {
            public string TimeString;

            public EventArgsString(string s)
            {
                this.TimeString = s;
            }
        }


        /// <summary>
        /// Handed to every SecondTimer subscriber. A subscriber calls Callback with its own name
        /// and elapsed time, and the clock stores that pair in timings.
        /// </summary>
        internal class EventArgsCallback : EventArgs
        {
            public delegate void FinishedCallback(string sender, string time);
            public FinishedCallback Callback;

            public EventArgsCallback(FinishedCallback callback)
            {
                this.Callback = callback;
            }
        }

        /// <summary>
        /// Raised once per timer pass after DoProfileControl, with each handler invoked one after
        /// another on the timer thread.
        /// </summary>
        internal event EventHandler<EventArgsCallback> SecondTimer;

        internal event EventHandler ToSlowChanged;

        internal event EventHandler<EventArgsString> NewTimeMeasuring;

        private Thread TaskSecondsTimer;

        private Thread TaskSession;

        private Thread TaskTargetLoadControl;

        private Thread TaskMemoryStickSearch;

        /// <summary>
        /// ToSlowChanged fires only when the value really changes. The timer sets false after every
        /// pass that kept its pace, so without this check listeners would be notified every second.
        /// </summary>
        public bool ShowToSlowPopup
        {
            get { return this.MyShowToSlowPopup; }
            set
            {
                if (value != this.MyShowToSlowPopup)
                {
                    this.MyShowToSlowPopup = value;

                    if (this.ToSlowChanged != null)
                    {
                        this.ToSlowChanged(this, new EventArgs());
                    }
                }
            }
        }

        private bool MyShowToSlowPopup;

        /// <summary>
        /// Runs the ergometer target-load control about three times a second on its own thread.
        /// </summary>
        private void DoTargetLoadControl()
        {
            DateTime loopStart = DateTime.Now;

            while (!this.Abort && Thread.CurrentThread == this.TaskTargetLoadControl)
            {
                // Any exception is swallowed, so one failing control call does not end the loop.
                try
                {
                    loopStart = DateTime.Now;

                    if (OptionsManagement.IsBicycleErgometer)
                    {
                        HBSInterface.Instance.TargetLoadControl();
                    }
                }
                catch (Exception)
                {
                }

                // The sleep fills the rest of a 333 ms period. Example: work taking 120 ms gives
                // 333 - 120 = 213 ms of sleep; work taking 400 ms gives -67, which is logged, and
                // the next pass starts at once.
                int loopTime = (int)(333 - (DateTime.Now.Subtract(loopStart).TotalMilliseconds));

                if (loopTime > 0)
                {
                    Thread.Sleep(loopTime);
                }
                else
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError,
                        "ClockGenerator Target load control was to slow! " + loopTime);
                }
            }
        }



        /// <summary>
        /// Passed to subscribers as the callback. It adds a new sender or replaces the time of a
        /// known one.
        /// </summary>
        private void SecondTimerDone(string sender, string time)
        {
            lock (this.timings)
            {
                if (this.timings.ContainsKey(sender))
                {
                    this.timings[sender] = time;
                }
                else
                {
                    this.timings.Add(sender, time);
                }
            }
        }

        /// <summary>
        /// Builds a text block with one line per sender, such as "- name: 12 ms". The lock keeps
        /// the enumeration from running while a subscriber adds a key.
        /// </summary>
        private string GetTimings()
        {
            string s = "\r\nIndividual timings: \r\n";

            lock (this.timings)
            {
                foreach (string key in this.timings.Keys)
                {
                    s = s + "- " + key + ": " + this.timings[key] + " ms" + Environment.NewLine;
                }
            }

            return s;
        }

        private void DoTimer()
        {
            int delayCounter = 0;

            DateTime loopStart = DateTime.Now;
            double loopCounter = 1;

            while (!this.Abort && Thread.CurrentThread == this.TaskSecondsTimer)
            {
                try
                {
                    loopStart = DateTime.Now;

                    // The returned value sets how long the pause after this pass is. Values above
                    // 1 shorten the pause, as traced at the pacing step below.
                    loopCounter = BasicControl.GetInstance.DoProfileControl();

                    if (this.SecondTimer != null)
                    {
                        EventArgsCallback e = new EventArgsCallback(this.SecondTimerDone);

                        // An exception from one handler jumps to the outer catch, so later
                        // handlers are skipped for that pass only.
                        Delegate[] delegeteList = this.SecondTimer.GetInvocationList();
                        foreach (EventHandler<EventArgsCallback> handler in delegeteList)
                        {
                            handler.Invoke(this, e);
                        }
                    }

                   
                }
                catch (Exception ex)
                {
                    // While stopping, exceptions are not logged as errors. Inner exceptions are
                    // logged in either case.
                    if (!this.Abort)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Clock Do Timer Exception: " + ex.Message);
                    }

                    if (ex.InnerException != null)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "inner exception: " + ex.InnerException.Message + ": " + ex.InnerException.StackTrace);
                    }
                }

                // The pause is 1000 ms minus the work time minus (loopCounter - 1) seconds.
                // Example: 200 ms of work with loopCounter 1 gives 800 ms; with 1.5 it gives 1000
                // - 200 - 500 = 300 ms; with 2 it gives -200, which counts as too slow.
                int loopTime = (int) (1000 - DateTime.Now.Subtract(loopStart).TotalMilliseconds - (((loopCounter - 1) * 1000)));

                if (loopTime > 0)
                {
                    Thread.Sleep(loopTime);
                    // A pass that kept its pace resets the overrun count and hides the popup.
                    delayCounter = 0;
                    this.ShowToSlowPopup = false;
                }
                else
                {
                    delayCounter++;

                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "ClockGenerator do timer was to slow! " + RMControl.GetInstance.CurrentProfileTime + ", delay: " + loopTime + ", diff: " + loopCounter);

                    // The popup appears only after more than 10 overruns in a row while
                    // loopCounter is above 4. Short bursts of lateness are only logged.
                    if (!this.ShowToSlowPopup && delayCounter > 10 && loopCounter > 4)
                    {
                        this.ShowToSlowPopup = true;
                    }
                }
            }
        }

        /// <summary>
        /// Taken by CountUSBPaths and CUSBStickNames while they read the stick map.
        /// </summary>
        private object LockDriveFound = new object();
        public event EventHandler USBDriveFoundChanged;

        public int CountUSBPaths
        {
            get
            {
                lock (LockDriveFound)
                {
                    return this.USBStickNames.Count;
                }
            }
        }

        private Dictionary<string, DirectoryInfo> USBStickNames = new Dictionary<string, DirectoryInfo>();

        /// <summary>
        /// Returns a copy, so callers can enumerate it without holding LockDriveFound while the
        /// scan thread swaps in a new map.
        /// </summary>
        public Dictionary<string, DirectoryInfo> CUSBStickNames
        {
            get
            {
                var map = new Dictionary<string, DirectoryInfo>();

                lock (LockDriveFound)
                {
                    foreach (var key in this.USBStickNames.Keys)
                    {
                        map.Add(key, this.USBStickNames[key]);
                    }
                }

                return map;
            }
        }

        /// <summary>
        /// Raises USBDriveFoundChanged on every set, even if the value is unchanged. The scan
        /// thread sets it only when the stick set differs.
        /// </summary>
        private bool USBDriveFound
        {
            get { return this.MyUSBDriveFound; }
            set
            {
                this.MyUSBDriveFound = value;
                if (this.USBDriveFoundChanged != null)
                {
                    this.USBDriveFoundChanged(this, new EventArgs());
                }
            }
        }

        private bool MyUSBDriveFound = false;

        /// <summary>
        /// Polls the stick paths every 3 seconds and publishes a new map only when it differs. A
        /// difference is a changed count, a key that was not there before, or a key whose
        /// DirectoryInfo.Name differs. Stop can take up to one sleep of 3 s to end this thread.
        /// </summary>
        private void DoMemoryStickSearch()
        {
            while (!this.Abort && Thread.CurrentThread == this.TaskMemoryStickSearch)
            {
                var map = CommonFunctions.GetStickPaths();

                if (map.Count != this.USBStickNames.Count)
                {
                    // The reference is replaced rather than the old dictionary being changed, so a
                    // reader copying under the lock sees either the old map or the new one.
                    this.USBStickNames = map;
                    this.USBDriveFound = map.Count > 0;
                }
                else
                {
                    bool changed = false;
                    foreach (var key in map.Keys)
                    {
                        if (!this.USBStickNames.ContainsKey(key))
                        {
                            changed = true;
                            break;
                        }

                        if (this.USBStickNames[key].Name != map[key].Name)
                        {
                            changed = true;
                            break;
                        }
                    }

                    if (changed)
                    {
                        this.USBStickNames = map;
                        this.USBDriveFound = map.Count > 0;
                    }
                }

                Thread.Sleep(3000);
            }
        }

        /// <summary>
        /// Keeps device sessions alive every 750 ms. On each pass, every online device continues
        /// its session if one is active and otherwise starts one.
        /// </summary>
        private void DoSession()
        {
            DateTime loopStart = DateTime.Now;

            Logger.Instance.Log(Logger.LogLevel.Internal, "Start Session Task");

            while (!this.Abort && Thread.CurrentThread == this.TaskSession)
            {
                try
                {
                    loopStart = DateTime.Now;

                    if (MSRInterface.GetInstance.IsOnline)
                    {
                        if (MSRInterface.GetInstance.CurrentSessionState ==
                        SessionStateEnum.InSession)
                        {
                            MSRInterface.GetInstance.ContinueSession();
                        }
                        else
                        {
                            MSRInterface.GetInstance.StartSession();
                        }
                    }

                    // The second device is driven only when the PC6 option is set.
                    if (OptionsManagement.GetInstance.IsPC6() && MSRMini.GetInstance.IsOnline)
                    {
                        if (MSRMini.GetInstance.CurrentSessionState == SessionStateEnum.InSession)
                        {
                            MSRMini.GetInstance.ContinueSession();
                        }
                        else
                        {
                            MSRMini.GetInstance.StartSession();
                        }
                    }

                    // The instance is checked for null before IsOnline is read. ResetFailafe is
                    // then called on every pass while that device is online.
                    if (coscomv4HBS.Instance != null)
                    {
                        if (coscomv4HBS.Instance.IsOnline)
                        {
                            coscomv4HBS.Instance.ResetFailafe();
                        }
                    }


                }
                catch (XDOPDeviceException exp)
                {
                    // After a device error response, E155 is raised and the loop waits 2 s. It
                    // then falls through to the pacing step. Because 2000 ms already exceeds 750,
                    // that step logs the pass as too slow instead of sleeping again.
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError,
                               "Session error response: " + exp.ErrorCode.Code + " " + exp.ErrorCode.Description);

                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E155_SessionErrorResponse, null, -1, true);
         
                    Thread.Sleep(2000);
                }
                catch (Exception exp)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError,
                               "Session error: " + exp.Message);

                    // The error raised depends on the device type. The 2 s wait plus continue
                    // skips the pacing step, so the next pass starts right after the wait.
                    if (MSRInterface.GetInstance is MSRMCU5)
                    {
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160, true);
                    }
                    else
                    {
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E156_SessionGeneralError, null, 10, true);
                    }
                    Thread.Sleep(2000);
                    continue;
                }

                // Example: 300 ms of work leaves 450 ms of sleep; 900 ms of work gives -150, which
                // is logged.
                int loopTime = (int)(750 - DateTime.Now.Subtract(loopStart).TotalMilliseconds);

                if (loopTime > 0)
                {
                    Thread.Sleep(loopTime);
                }
                else
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError,
                        "Session was to slow: " + loopTime);
                }
            }

            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Stop Session Task");
        }

        /// <summary>
        /// Does nothing in the designer, or when already running (Abort false). Each thread ends
        /// through Abort, or when a later Start has replaced its stored thread.
        /// </summary>
        public void Start()
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }

            if (!this.Abort)
            {
                return;
            }

            lock (LockGetInstance)
            {
                this.Abort = false;
                // Each thread is stored in its field before it starts, so the identity check in
                // its loop already holds on the first pass.
                this.TaskSecondsTimer = new Thread(DoTimer);
                this.TaskSecondsTimer.Start();
                this.TaskSession = new Thread(DoSession);
                this.TaskSession.Start();
                // Without the ergometer option, the field keeps any earlier thread, and that
                // thread leaves through Abort or its own option check.
                if (OptionsManagement.IsBicycleErgometer)
                {
                    this.TaskTargetLoadControl = new Thread(this.DoTargetLoadControl);
                    this.TaskTargetLoadControl.Start();
                }
                // The stick scan runs below normal priority, so polling the drives yields to the
                // timing loops.
                Thread mem = new Thread(DoMemoryStickSearch);
                mem.Priority = ThreadPriority.BelowNormal;
                this.TaskMemoryStickSearch = mem;
                mem.Start();
            }
        }

        /// <summary>
        /// Only sets the flag and does not wait for the threads. Each one ends after its current
        /// work and sleep, up to 3 s for the stick scan.
        /// </summary>
        public void Stop()
        {
            lock (LockGetInstance)
            {
                this.Abort = true;
            }
        }

        /// <summary>
        /// Creation happens under the lock, so concurrent first calls share a single instance.
        /// </summary>
        public static ClockGenerator GetInstance
        {
            get
            {
                lock (LockGetInstance)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new ClockGenerator();
                    }
                }

                return TheInstance;
            }
        }

        /// <summary>
        /// Starts as true, so the first Start passes its running check.
        /// </summary>
        private bool Abort = true;
    }
}
