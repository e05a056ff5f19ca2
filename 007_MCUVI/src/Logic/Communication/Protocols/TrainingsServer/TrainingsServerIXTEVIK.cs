/*
 * Keeps a single logged-in user ID, set by NFC card taps or from outside, and reports login and
 * reader-open changes through events. Tapping the card that is already logged in logs it out, and
 * tapping another card logs that one in. A one-shot 15-minute timer, started at login while no
 * profile runs, logs the user out in Window mode. The NFC reader closing also ends the login.
 */
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

using System;
using System.Linq;

namespace MCU_VI.Logic.Communication.Protocols.TrainingsServer
{
    public class TrainingsServerIXTEVIK : ITrainingsServer
    {
        static object LockMe = new object();
        static TrainingsServerIXTEVIK MyInstance = null;

        System.Timers.Timer Mytimer;
        bool MyIsOpen;

        DateTime MyLoginTimeStamp = DateTime.MinValue;
        string MyID;

        private TrainingsServerIXTEVIK()
        {
            Mytimer = new System.Timers.Timer();
            Mytimer.Elapsed += Mytimer_Elapsed;
            // 15 minutes; with AutoReset false the timer fires once per Start.
            Mytimer.Interval = 15 * 60 * 1000;
            Mytimer.AutoReset = false;

            NFC.NFC.Instance.NewRFID += Instance_NewRFID;

            NFC.NFC.Instance.IsOpenChanged += Instance_IsOpenChanged;
            // Both handlers run once at construction, so the reader's open state and any card
            // already present are taken over without waiting for an event.
            Instance_IsOpenChanged(this, EventArgs.Empty);
            Instance_NewRFID(this, new NFC.RFIDChangedEventArgs(NFC.NFC.CardTypeEnum.dd, NFC.NFC.Instance.CurrentID));
        }

        private void Mytimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Outside Window mode the timeout does nothing; in Window mode the user is logged out
            // only if the profile is stopped at that moment.
            if (OptionsManagement.GetInstance.ParaControlType != OptionsManagement.ParaControlTypeEnum.Window)
                return;

            if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
            {
                Logout();
            }
        }

        private void Instance_IsOpenChanged(object sender, EventArgs e)
        {
            MyIsOpen = NFC.NFC.Instance.IsOpen;

            IsOpenChanged?.Invoke(this, new EventArgs());

            if (!MyIsOpen && IsLoggedIn)
            {
                Logout();
            }
        }

        public event EventHandler LoggInChanged;
        public event EventHandler IsOpenChanged;

        public bool IsOpen => MyIsOpen;
        #region Interface
        /// <summary>
        /// Unlike LogIn, this leaves the timeout timer alone, neither starting nor stopping it.
        /// </summary>
        public void SetNewExternalID(string newID)
        {
            MyID = newID;
            MyLoginTimeStamp = System.DateTime.Now;

            LoggInChanged?.Invoke(this, new EventArgs());
        }

        private void Instance_NewRFID(object sender, NFC.RFIDChangedEventArgs e)
        {
            // Taps count only in Window mode (IDs from a remote terminal), para control with UT, or option 997 set to 2.
            if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window
                || (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT)
                || OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_Operation_Mode_997) == 2) // OP Mode from PLC
            {
                // An empty ID is ignored; the same ID again works as a logout toggle, and a
                // different one replaces the current login.
                if (e.ID != "")
                {
                    if (MyID == e.ID)
                    {
                        Logout();
                    }
                    else
                    {
                        LogIn(e.ID);
                    }
                }
            }
        }

        public static ITrainingsServer Instance
        {
            get
            {
                // Creation happens under the lock, so concurrent first calls build only one
                // instance.
                lock (LockMe)
                {
                    if (MyInstance == null)
                        MyInstance = new TrainingsServerIXTEVIK();
                }
                return MyInstance;
            }
        }

        public void Dispose()
        {
        }

        public bool IsLoggedIn
        {
            // Both null (never logged in) and empty (after Logout) count as logged out.
            get { return (MyID != null && MyID != ""); }
        }

        public string ID
        {
            get { return MyID; }
        }

        public DateTime LoginTimeStamp
        {
            get { return MyLoginTimeStamp; }
        }

        public void LogIn(string id)
        {
            MyID = id;
            MyLoginTimeStamp = System.DateTime.Now;

            // Stopping first restarts the 15-minute count from now; if a profile is running, no
            // timeout is armed.
            Mytimer.Stop();
            if(BasicControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
            Mytimer.Start();

            LoggInChanged?.Invoke(this, new EventArgs());
        }

        public void Logout()
        {
            if (IsLoggedIn)
            {
                // Does nothing when nobody is logged in, so LoggInChanged is raised only on a real
                // change.
                MyID = "";
                Mytimer.Stop();

                LoggInChanged?.Invoke(this, new EventArgs());
            }
        }
        #endregion
    }
}
