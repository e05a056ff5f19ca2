/*
 * Keeps the running machine's active errors and service notes in shared lists, all guarded by
 * locking CurrentErrors, and raises change events for listeners. One instance is reached through
 * GetInstance, and Init wires it to interface, clock, options and control events. The interface's
 * system error flags are mapped bit by bit into errors or notes, while MCU5 machines report one
 * separate error value. Errors added with a nonnegative auto-reset time are retried from the
 * per-second timer, which runs TryResetError on a background task; TryResetError picks a reconnect
 * or reset strategy per code. The state can round-trip through a semicolon-separated string.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Service.Hydraulic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Singleton that owns the error state; every list and dictionary below is read and written
    /// under lock(CurrentErrors), including LastAutoResets and CurrentErrorInformations.
    /// </summary>
    public class ErrorManagement
    {
        public static string TempDef1 = "TEMPDEF1_PLACEHOLDER";
        public static string TempCe = "TEMPCE_PLACEHOLDER";
        #region static ErrorDefinitions

        /// <summary>
        /// Codes are mixed: some are single bits (E152 = 0x20), others are sequential or combined
        /// values (E153_FIV, S165), so members are compared one by one and cast to uint for reset
        /// calls rather than combined as flags. SetErrorsFromString sorts names starting with "E"
        /// into errors and all others into service notes, so a rename changes both stored strings
        /// and that sorting.
        /// </summary>
        public enum RunningMachineError
        {
            E151_FU_Error = 16,
            E152_FU_Error = 0x20,
            /// <summary>
            /// The E153 family is derived by offset: E153 is 0x10000, so E153_FIV is 0x10001 and
            /// E153_MSRMini is 0x10004.
            /// </summary>
            E153 = 0x10000,
            E153_FIV = E153 + 1,
            E153_MSRV = E153 + 2,
            E153_Option = E153 + 3,
            E153_MSRMini = E153 + 4,
            E154 = 0x20000,
            E155_SessionErrorResponse = 0x800000,
            E156_SessionGeneralError = 0x400000,
            E158_Fi_FeedbackLine_1_Error = 0x40,
            E159_Fi_FeedbackLine_2_Error = 0x80,
            E160_PC6_NoConnection_Error = 0x2000000,
            E166_HydraulicConnection_Error = 0x4000000,

            E020_ElevatorTopCrashMCU5 = 0x25,
            E121_ElevationIncrement = 0x40000,
            E130_SpeedIncrement = 4,
            E041_RTC_Initialized = 0x41,

            S102_Service_Interval = 0x200000,
            S101_Service_OilInterval = 0x100000,
            S131_Speed_Tolerance_UperLimit = 2,
            S130_SpeedIncrement = 0x800,
            S132_Speed_Tolerance_LowerLimit = 1,
            S153_No_MCU_Communication = 0x1000000,
            S165_ExtFailsafe = 0x2000005,
            S170_Hydraulic_Warning = 0x4000001,
            S180_FI_Update_Error = 0x8000001,
            E170_Hydraulic_Error = 0x4000002,
            E999_MCU5_Error = 0x10000001,
        }

        /// <summary>
        /// MSRInterface_SystemErrorsChanged casts the raw flag value straight into this enum for
        /// MCU5 machines, so a value without a member is still stored and prints as a plain number.
        /// </summary>
        public enum RunningMachineErrorMCU5
        {
            None = 0,
            #region Service Alarm
            E01_OilInterval = 1,
            E02_ServiceInterval = 2,
            #endregion
            
            #region ElevatorError MCU5
            E20_ElevatorTopCrash = 20,
            E21_ElevatorIncrement = 21,
            #endregion

            #region DriveError MCU5
            E30_DriveIncrement = 30,
            E31_DriveErrorTOL_High = 31,
            E32_DriveErrorTOL_Low = 32,
            E50_DriveErrorFU = 50,
            E51_DriveErrorRS485_FU = 51,
            E52_DriveErrorRS485_TO = 52,
            #endregion
            /// <summary>
            /// 0x29 is 41, in line with the decimal codes above it.
            /// </summary>
            E41_RTC_NEW = 0x29,
        }
        #endregion
        #region static ErrorTexts

        #region MCU 5
        /// <summary>
        /// Outer key is the "no" attribute of each Error element, inner key the language; filled
        /// once by InitInfoTexts, whose Add calls throw if a number is loaded a second time.
        /// </summary>
        internal static Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> AvailableInfoTextsMCU5 = new Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>>();
        internal static Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> AvailableHeaderTextsMCU5 = new Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>>();
        #endregion
        
        /// <summary>
        /// Created lazily by GetInstance under LockObject.
        /// </summary>
        private static ErrorManagement TheInstance = null;
        private static object LockObject = new object();

        /// <summary>
        /// Per-error auto-reset record: the time of the last attempt (or of the latest AddError)
        /// and the interval in seconds; a negative interval means the error is never retried
        /// automatically.
        /// </summary>
        public class AutoResets
        {
            public DateTime LastReset;
            public double AutoResetTime;

            public AutoResets(DateTime lastReset, double autoResetTime)
            {
                LastReset = lastReset;
                AutoResetTime = autoResetTime;
            }

            /// <summary>
            /// Whole seconds since LastReset, truncated by the int cast.
            /// </summary>
            public int TimeSinceLastTry
            {
                get
                {
                    return (int)DateTime.Now.Subtract(LastReset).TotalSeconds;
                }
            }

            /// <summary>
            /// Seconds left until the next retry, rounded up; -1 means the retry is due. Example
            /// with AutoResetTime 30: after 10.4 s d is 19.6, the cast gives 19, rounding up gives
            /// 20. After 30.5 s d is -0.5 and the cast truncates to 0, so 0 is returned; after 31.5
            /// s the cast gives -1. A value above the interval also yields -1, e.g. if the clock
            /// moved back 5 s, d is 35 and td 36.
            /// </summary>
            public int TimeToNextTry
            {
                get
                {
                    // int.MaxValue keeps non-resetting errors from ever matching the -1 check in
                    // GetInstance_SecondTimer.
                    if (AutoResetTime < 0)
                        return int.MaxValue;
                    var d = AutoResetTime - DateTime.Now.Subtract(LastReset).TotalSeconds;
                    var td = (int)d;
                    if (d > 0)
                        td++;
                    if (td < 0 || td > AutoResetTime)
                        return -1;
                    return td;
                }
            }
        }

        /// <summary>
        /// One entry per error that AddError or a retry has touched; entries are not removed when
        /// the error is reset, only by DeleteAutoResetE160Time, so the timer also checks that the
        /// error is still in CurrentErrors.
        /// </summary>
        readonly Dictionary<RunningMachineError, AutoResets> LastAutoResets = new Dictionary<RunningMachineError, AutoResets>();

        private ErrorManagement()
        {
        }

        /// <summary>
        /// Loads the embedded ErrorTexts.xml resource into the MCU5 text dictionaries. Every Error
        /// element directly under the root must carry a numeric "no" attribute, and each header and
        /// body child a "lan" attribute naming a Language member; int.Parse or Enum.Parse throw
        /// otherwise, and a repeated language within one error makes Add throw.
        /// </summary>
        public void InitInfoTexts()
        {

            Assembly _assembly = Assembly.GetExecutingAssembly();
            string filename = "MCU_VI.Assets.Settings.ErrorTexts.xml";
            System.IO.Stream f1 = _assembly.GetManifestResourceStream(filename);
            string settingsXMLContent = "";
            using (StreamReader reader = new StreamReader(f1))
            {
                settingsXMLContent = reader.ReadToEnd();
            }
            XmlDocument xmlDoc = new XmlDocument();
            var settings = new XmlReaderSettings();
            // With no resolver and DTDs prohibited, the parser resolves no external resources, and
            // a document that contains a DTD makes Load throw.
            settings.XmlResolver = null;
            settings.DtdProcessing = DtdProcessing.Prohibit;
            using (TextReader tr = new StringReader(settingsXMLContent))
            using (XmlReader reader = XmlReader.Create(tr, settings))
            {
                xmlDoc.Load(reader);
            }
            
            foreach (XmlNode err in xmlDoc.SelectNodes("/*/Error"))
            {
                Dictionary<DisplayOptionsManagement.Language, string> infolist = new Dictionary<DisplayOptionsManagement.Language, string>();
                Dictionary<DisplayOptionsManagement.Language, string> headerlist = new Dictionary<DisplayOptionsManagement.Language, string>();
                int no = int.Parse(err.Attributes["no"].Value);
                foreach (XmlNode sltn in err.SelectNodes("header"))
                {
                    DisplayOptionsManagement.Language lan = (DisplayOptionsManagement.Language)Enum.Parse(typeof(DisplayOptionsManagement.Language), sltn.Attributes["lan"].Value);
                    // The xxxnlxxx marker in the XML stands for a line break and is turned into
                    // Environment.NewLine.
                    headerlist.Add(lan, sltn.InnerText.Replace("xxxnlxxx", Environment.NewLine));
                }
                foreach (XmlNode sltn in err.SelectNodes("body"))
                {
                    DisplayOptionsManagement.Language lan = (DisplayOptionsManagement.Language)Enum.Parse(typeof(DisplayOptionsManagement.Language), sltn.Attributes["lan"].Value);
                    infolist.Add(lan, sltn.InnerText.Replace("xxxnlxxx", Environment.NewLine));
                }
                AvailableInfoTextsMCU5.Add(no, infolist);
                AvailableHeaderTextsMCU5.Add(no, headerlist);
            }

        }

        public static string GetErrorHeader(RunningMachineError error)
        {
            switch (error)
            {
                    
                default:
                    return "";
            }
        }

        public static string GetErrorInfo()
        {


            return "";
        }



        #endregion
        /// <summary>
        /// Subscribes to interface, clock, options and control events; calling it twice subscribes
        /// every handler twice. The options handler is also called once directly, so the hydraulic
        /// subscription is made when options were already initialized before Init.
        /// </summary>
        public void Init()
        {
            MSRInterface.InstanceCreated += MSRInterface_InstanceCreated;
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;
            OptionsManagement.GetInstance.OptionsInitialized += GetInstance_OptionsInitialized;
            RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
            GetInstance_OptionsInitialized(this, new EventArgs());
        }

        /// <summary>
        /// Moves the external failsafe subscription from the old control instance to the new one;
        /// NewInstance must not be null.
        /// </summary>
        private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.ExtFailsafeOccured -= GetInstance_ExtFailsafeOccured;
            }
            e.NewInstance.ExtFailsafeOccured += GetInstance_ExtFailsafeOccured;
        }

        /// <summary>
        /// Rebuilds the error state for a newly active interface. E160 and E153_MSRMini survive the
        /// clear, the rest is dropped and then rebuilt by replaying the FI and system-flag handlers
        /// against the new instance.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            lock (CurrentErrors)
            {
                Boolean containedPC6Error = CurrentErrors.Contains(RunningMachineError.E160_PC6_NoConnection_Error);
                Boolean containedMSRMiniError = CurrentErrors.Contains(RunningMachineError.E153_MSRMini);
                CurrentErrors.Clear();
                if (containedPC6Error)
                {
                    CurrentErrors.Add(RunningMachineError.E160_PC6_NoConnection_Error);
                }
                if (containedMSRMiniError)
                {
                    CurrentErrors.Add(RunningMachineError.E153_MSRMini);
                }
                else if (OptionsManagement.GetInstance.OptionsAreInitialized && OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT && !OptionsManagement.GetInstance.IsMCU5TouchPanelPC && !MCU_VI.Logic.Control.MSR.MSRMini.GetInstance.IsOnline)
                {
                    _ = Task.Run(async () =>
                    {
                        // The task runs after a one-second delay and AddError takes the lock
                        // itself, so the handler does not wait for the connection attempt.
                        await Task.Delay(1000);
                        if (!MCU_VI.Logic.Control.MSR.MSRMini.GetInstance.TryConnect("", "", out string errorM))
                            ErrorManagement.GetInstance.AddError(RunningMachineError.E153_MSRMini, "", 2.5);
                    });
                }
            }
            lock (CurrentServiceNotes)
            {
                // Service notes are rebuilt from the new instance's flags by the
                // MSRInterface_SystemErrorsChanged call below.
                CurrentServiceNotes.Clear();
            }
            if (e.OldInstance != null)
                e.OldInstance.SystemErrorsChanged -= MSRInterface_SystemErrorsChanged;
            e.NewInstance.SystemErrorsChanged += MSRInterface_SystemErrorsChanged;

            // FI events are subscribed only on instances that are not MSRMini, so they are
            // unsubscribed under the same condition.
            if (!(e.OldInstance is MCU_VI.Logic.Control.MSR.MSRMini) && e.OldInstance != null)
            {
                e.OldInstance.FiErrorChanged -= MSRInterface_FiErrorChanged;
                e.OldInstance.FIStateChanged -= GetInstance_FIStateChanged;
            }
            if (!(e.NewInstance is MCU_VI.Logic.Control.MSR.MSRMini))
            {
                MSRInterface.GetInstance.FiErrorChanged += MSRInterface_FiErrorChanged;
                // Calling the handlers directly sets E151 and E152 to match the new instance at
                // once rather than on its next change.
                MSRInterface_FiErrorChanged(this, new EventArgs());
                MSRInterface.GetInstance.FIStateChanged += GetInstance_FIStateChanged;
                GetInstance_FIStateChanged(this, new EventArgs());

            }
            MSRInterface_SystemErrorsChanged(this, new EventArgs());
            if (CurrentErrorsChanged != null)
                CurrentErrorsChanged(this, new EventArgs());
        }

        /// <summary>
        /// S165 passes through AddServiceNote, which logs it but returns before adding it to
        /// CurrentServiceNotes, so no note appears and no event is raised.
        /// </summary>
        private void GetInstance_ExtFailsafeOccured(object sender, EventArgs e)
        {
            AddServiceNote(RunningMachineError.S165_ExtFailsafe, null);
        }

        /// <summary>
        /// Hydraulic failures are only watched when options are initialized and hydraulics are in
        /// use; this can run from both Init and the options event.
        /// </summary>
        private void GetInstance_OptionsInitialized(object sender, EventArgs e)
        {
            if (OptionsManagement.GetInstance.OptionsAreInitialized && OptionsManagement.GetInstance.UseHydraulic)
            {
                HydraulicManagement.Instance.OptionsInFailChanged += Instance_OptionsInFailChanged;
            }
        }

        /// <summary>
        /// Raised on the thread that changed the state; AddError raises it while still holding the
        /// lock on CurrentErrors, so handlers run inside that lock there.
        /// </summary>
        public event EventHandler<EventArgs> CurrentErrorsChanged;
        public event EventHandler<EventArgs> CurrentServiceNotesChanged;
        public event EventHandler ShowElevationSystemNotReferencedErrorPopup;

        /// <summary>
        /// Seconds until E160 is retried, or -1 when the control type is Window, E160 is not
        /// active, a version is incompatible or no auto-reset entry exists. A due retry also reads
        /// as -1, via TimeToNextTry.
        /// </summary>
        public int SecsToNextAutoResetE160
        {
            get
            {
                lock (CurrentErrors)
                {
                    if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                    {
                        return -1;
                    }
                    if (!CurrentErrors.Contains(RunningMachineError.E160_PC6_NoConnection_Error))
                    {
                        return -1;
                    }
                    if (MSRInterface.GetInstance.IncompatibelFiVersion || MSRInterface.GetInstance.IncompatibelMSRVersion)
                    {
                        return -1;
                    }
                    var targetTime = -1;
                    if (LastAutoResets.ContainsKey(RunningMachineError.E160_PC6_NoConnection_Error))
                    {
                        targetTime = LastAutoResets[RunningMachineError.E160_PC6_NoConnection_Error].TimeToNextTry;
                    }
                    return targetTime;
                }
            }
        }

        /// <summary>
        /// Dropping the E160 entry stops the timer from retrying it, since GetInstance_SecondTimer
        /// only walks LastAutoResets keys; the next AddError for E160 creates a new entry.
        /// </summary>
        public void DeleteAutoResetE160Time()
        {
            lock (CurrentErrors)
            {
                if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                {
                    return;
                }

                if (!CurrentErrors.Contains(RunningMachineError.E160_PC6_NoConnection_Error))
                {
                    return;
                }
                if (LastAutoResets.ContainsKey(RunningMachineError.E160_PC6_NoConnection_Error))
                {
                    LastAutoResets.Remove(RunningMachineError.E160_PC6_NoConnection_Error);
                }
            }
        }

        /// <summary>
        /// Once per second, starts a retry for every active error whose wait is over, unless the FI
        /// or MSR version is incompatible. Errors added with a negative interval never qualify,
        /// because TimeToNextTry returns int.MaxValue for them.
        /// </summary>
        private void GetInstance_SecondTimer(object sender, EventArgs e)
        {
            lock (CurrentErrors)
            {
                foreach (RunningMachineError er in LastAutoResets.Keys)
                {
                    if (LastAutoResets[er].TimeToNextTry == -1 && CurrentErrors.Contains(er) && !MSRInterface.GetInstance.IncompatibelFiVersion && !MSRInterface.GetInstance.IncompatibelMSRVersion)
                    {
                        // The update-running branch only changes the existing AutoResets object,
                        // not the dictionary, so this enumeration goes on; the other branch
                        // touches the dictionary from a task after the lock is released.
                        TryAutoResetResetError(er, LastAutoResets[er].AutoResetTime);
                    }
                }
            }
        }

        /// <summary>
        /// Performs one retry for an error. While an update is running, the E153 family is not
        /// retried; its wait is restarted instead. Otherwise TryResetError runs on the thread pool
        /// and the wait restarts afterwards, whether it succeeded, failed or threw.
        /// </summary>
        private void TryAutoResetResetError(RunningMachineError errorToReset, double autoResetTime)
        {
            if ((errorToReset == RunningMachineError.E153 || errorToReset == RunningMachineError.E153_MSRMini || errorToReset == RunningMachineError.E153_MSRV || errorToReset == RunningMachineError.E153_FIV) && MCU_VI.Logic.Service.Update.Update.Instance.IsUpdateRunning)
            {
                lock (CurrentErrors)
                {
                    if (LastAutoResets.ContainsKey(errorToReset))
                    {
                        LastAutoResets[errorToReset].LastReset = DateTime.Now;
                    }
                    else
                    {
                        LastAutoResets.Add(errorToReset, new AutoResets(DateTime.Now, autoResetTime));
                    }
                }
                return;
            }
            _ = Task.Run(() =>
            {
                try
                {
                    TryResetError(errorToReset, true, out bool success, out string errorMessage);
                    // A successful E153 retry outside ParaControl leaves an S153 service note so
                    // the lost connection stays visible.
                    if (success && errorToReset == RunningMachineError.E153 && !OptionsManagement.GetInstance.IsParaControl(false))
                    {
                        AddServiceNote(ErrorManagement.RunningMachineError.S153_No_MCU_Communication, null);
                    }
                }
                catch (Exception)
                {

                }
                // Until this point is reached the entry still reads as due, so later timer ticks
                // can start further attempts while this one is running.
                lock (CurrentErrors)
                {
                    if (LastAutoResets.ContainsKey(errorToReset))
                    {
                        LastAutoResets[errorToReset].LastReset = DateTime.Now;
                    }
                    else
                    {
                        LastAutoResets.Add(errorToReset, new AutoResets(DateTime.Now, autoResetTime));
                    }
                }
            });
        }

        /// <summary>
        /// Returns TimeToNextTry, so -1 means either no entry or a retry that is due;
        /// HasAutoResetTime tells the two apart.
        /// </summary>
        public int GetAutoResetTime(RunningMachineError er)
        {
            lock (CurrentErrors)
            {
                if (LastAutoResets.ContainsKey(er))
                {
                    return LastAutoResets[er].TimeToNextTry;
                }
                return -1;
            }
        }

        public bool HasAutoResetTime(RunningMachineError er)
        {
            lock (CurrentErrors)
            {
                if (LastAutoResets.ContainsKey(er))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Treats creation as a change from the instance to itself: handlers are removed and added
        /// on the same object, so each stays subscribed once.
        /// </summary>
        private void MSRInterface_InstanceCreated(object sender, EventArgs e)
        {
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));
        }

        /// <summary>
        /// A running FI clears E152 except in simulation.
        /// </summary>
        private void GetInstance_FIStateChanged(object sender, EventArgs e)
        {
            if (!(MSRInterface.GetInstance is MSRSimulation) && MSRInterface.GetInstance.CurrentFIState == FIState.FU_STATE_ON)
            {
                ResetErrorOrServiceNote(RunningMachineError.E152_FU_Error);
            }
        }

        /// <summary>
        /// Maps the hydraulic option failures to E170 (any error) and S170 (any warning). For
        /// failures warning 3 and error 7 the log text is "W3 E7 ", E170 is added and S170 set.
        /// E170 is added with interval -1 and TryResetError refuses both codes, so they clear only
        /// through this handler when the list changes.
        /// </summary>
        private void Instance_OptionsInFailChanged(object sender, EventArgs e)
        {
            lock (HydraulicManagement.Instance.OptionsInFail)
            {
                if (HydraulicManagement.Instance.OptionsInFail.Count > 0)
                {
                    var anyWarning = false;
                    var anyError = false;
                    var errStr = "";
                    foreach (var o in HydraulicManagement.Instance.OptionsInFail)
                    {
                        if (o.IsWarning)
                        {
                            anyWarning = true;
                            errStr += "W" + o.Number + " ";
                        }
                        else
                        {
                            anyError = true;
                            errStr += "E" + o.Number + " ";
                        }
                    }

                    if (anyError)
                    {
                        // "" rather than null is passed, so an empty info entry is stored for
                        // E170.
                        AddError(RunningMachineError.E170_Hydraulic_Error, "", -1, true, errStr);
                    }
                    else
                    {
                        lock (CurrentErrors)
                        {
                            if (CurrentErrors.Contains(RunningMachineError.E170_Hydraulic_Error))
                            {
                                CurrentErrors.Remove(RunningMachineError.E170_Hydraulic_Error);
                            }
                            // Raised whether or not E170 was present.
                            CurrentErrorsChanged?.Invoke(this, new EventArgs());
                        }
                    }
                    if (anyWarning)
                    {
                        AddServiceNote(RunningMachineError.S170_Hydraulic_Warning, null);
                    }
                    else
                    {
                        ResetErrorOrServiceNote(RunningMachineError.S170_Hydraulic_Warning);
                    }
                }
                else
                {
                    // With no failures left, E170 is removed directly and S170 reset; the event is
                    // raised only if E170 was active.
                    lock (CurrentErrors)
                    {
                        if (CurrentErrors.Contains(RunningMachineError.E170_Hydraulic_Error))
                        {
                            CurrentErrors.Remove(RunningMachineError.E170_Hydraulic_Error);
                            CurrentErrorsChanged?.Invoke(this, new EventArgs());
                        }
                        ResetErrorOrServiceNote(RunningMachineError.S170_Hydraulic_Warning);
                    }
                }
            }
        }

        /// <summary>
        /// An FI error of 0 clears E151. -1, or any value while quick stop is active, leaves E151
        /// as it is; any other value adds E151 with no auto-reset.
        /// </summary>
        private void MSRInterface_FiErrorChanged(object sender, EventArgs e)
        {
            short fiError = MSRInterface.GetInstance.CurrentFiErrors;
            if (fiError == 0)
            {
                ResetErrorOrServiceNote(RunningMachineError.E151_FU_Error);
            }
            else
            if (!MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS && fiError != -1)
            {
                AddError(RunningMachineError.E151_FU_Error, null, -1);
            }
        }

        /// <summary>
        /// For MCU5 the whole flag value becomes CurrentErrorMCU5. Otherwise each bit sets or
        /// clears one code: 1 S132, 2 S131, 4 E130, 32 E152, 64 E158, 128 E159, 256 S101, 512 S102,
        /// 2048 S130; other bits are ignored. Example: 69 (64+4+1) sets S132, E130 and E158 and
        /// clears the rest.
        /// </summary>
        private void MSRInterface_SystemErrorsChanged(object sender, EventArgs e)
        {
            var err = MSRInterface.GetInstance.CurrentSystemErrorFlags;
            if (MSRInterface.GetInstance is MSRMCU5)
            {
                AddErrorMCU5((RunningMachineErrorMCU5)err);
                return;
            }
            if ((err & 1) == 1)
            {
                AddServiceNote(RunningMachineError.S132_Speed_Tolerance_LowerLimit, null);
            }
            else
            {
                ResetErrorOrServiceNote(RunningMachineError.S132_Speed_Tolerance_LowerLimit);
            }

            if ((err & 2) == 2)
            {
                AddServiceNote(RunningMachineError.S131_Speed_Tolerance_UperLimit, null);
            }
            else
            {
                ResetErrorOrServiceNote(RunningMachineError.S131_Speed_Tolerance_UperLimit);
            }

            if ((err & 4) == 4)
            {
                AddError(RunningMachineError.E130_SpeedIncrement, null, -1);
            }
            else
            {
                ResetErrorOrServiceNote(RunningMachineError.E130_SpeedIncrement);
            }

            // E152 is not cleared just because bit 32 is off; the FI must also be on, outside
            // simulation and MSRMini.
            if ((err & 32) == 32)
            {
                AddError(RunningMachineError.E152_FU_Error, null, -1);
            }
            else if (!(MSRInterface.GetInstance is MSRSimulation) && !(MSRInterface.GetInstance is MSRMini) && MSRInterface.GetInstance.CurrentFIState == FIState.FU_STATE_ON)
            {
                ResetErrorOrServiceNote(RunningMachineError.E152_FU_Error);
            }

            if ((err & 64) == 64)
            {
                AddError(RunningMachineError.E158_Fi_FeedbackLine_1_Error, null, -1);
            }
            else
            {
                ResetErrorOrServiceNote(RunningMachineError.E158_Fi_FeedbackLine_1_Error);
            }

            if ((err & 128) == 128)
            {
                AddError(RunningMachineError.E159_Fi_FeedbackLine_2_Error, null, -1);
            }
            else
            {
                ResetErrorOrServiceNote(RunningMachineError.E159_Fi_FeedbackLine_2_Error);
            }

            // The service interval notes use bits 256 and 512, which differ from their enum
            // values, while E130, E152, E158, E159 and S130 use bits equal to their values.
            if ((err & 256) == 256)
            {
                AddServiceNote(RunningMachineError.S101_Service_OilInterval, null);
            }
            else
            {
                ResetErrorOrServiceNote(RunningMachineError.S101_Service_OilInterval);
            }

            if ((err & 512) == 512)
            {
                AddServiceNote(RunningMachineError.S102_Service_Interval, null);
            }
            else
            {
                ResetErrorOrServiceNote(RunningMachineError.S102_Service_Interval);
            }


            if ((err & 2048) == 2048)
            {
                AddServiceNote(RunningMachineError.S130_SpeedIncrement, null);
            }
            else
            {
                ResetErrorOrServiceNote(RunningMachineError.S130_SpeedIncrement);
            }
        }

        /// <summary>
        /// Produces the text read by SetErrorsFromString: error names, then note names, each
        /// followed by ";", then "MCU5" plus the MCU5 value. Example: E130 and no MCU5 error give
        /// "E130_SpeedIncrement;MCU5None"; nothing active gives "MCU5None".
        /// </summary>
        internal string GetErrorsAsString()
        {
            var sb = "";
            lock (GetInstance.CurrentErrors)
            {
                foreach (var e in CurrentErrors)
                {
                    sb += e.ToString() + ";";
                }
                foreach (var e in CurrentServiceNotes)
                {
                    sb += e.ToString() + ";";
                }
            }
            sb += "MCU5" + GetInstance.CurrentErrorMCU5.ToString();
            return sb;
        }

        /// <summary>
        /// Also the lock object for all state in this class; callers outside may lock it too.
        /// </summary>
        public List<RunningMachineError> CurrentErrors = new List<RunningMachineError>();

        public List<RunningMachineError> CurrentServiceNotes = new List<RunningMachineError>();

        /// <summary>
        /// Single MCU5 error, set and cleared without the lock.
        /// </summary>
        public RunningMachineErrorMCU5 CurrentErrorMCU5;

        /// <summary>
        /// Optional extra text per code, shared by errors and service notes; a null text leaves no
        /// entry.
        /// </summary>
        public Dictionary<RunningMachineError, string> CurrentErrorInformations = new Dictionary<RunningMachineError, string>();

        /// <summary>
        /// Removes the code from errors, notes and info texts in one locked step, then raises an
        /// event only for the lists that changed, after leaving the lock. The auto-reset entry is
        /// left in place.
        /// </summary>
        internal void ResetErrorOrServiceNote(RunningMachineError error)
        {
            var changeCurrentError = false;
            var changeCurrentServiceNote = false;

            lock (GetInstance.CurrentErrors)
            {
                if (CurrentErrors.Contains(error))
                {
                    CurrentErrors.Remove(error);
                    changeCurrentError = true;
                }
                if (CurrentErrorInformations.ContainsKey(error))
                {
                    CurrentErrorInformations.Remove(error);
                }

                if (CurrentServiceNotes.Contains(error))
                {
                    CurrentServiceNotes.Remove(error);
                    changeCurrentServiceNote = true;
                }
            }
            if (changeCurrentError && CurrentErrorsChanged != null)
            {
                CurrentErrorsChanged(this, new EventArgs());
            }
            if (changeCurrentServiceNote && CurrentServiceNotesChanged != null)
            {
                CurrentServiceNotesChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Under ParaControl only E160 counts as the lost-connection error; otherwise all five E153
        /// variants do.
        /// </summary>
        public bool IsE153(RunningMachineError error)
        {
            if(OptionsManagement.GetInstance.IsParaControl(false))
                return error == RunningMachineError.E160_PC6_NoConnection_Error;
            return error == RunningMachineError.E153_MSRMini || error == RunningMachineError.E153 || error == RunningMachineError.E153_Option || error == RunningMachineError.E153_FIV || error == RunningMachineError.E153_MSRV;
        }

        /// <summary>
        /// The lock on LockObject makes concurrent first calls share one instance; event wiring
        /// still needs Init.
        /// </summary>
        public static ErrorManagement GetInstance
        {
            get
            {
                lock (LockObject)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new ErrorManagement();
                    }
                }
                return TheInstance;
            }
        }

        /// <summary>
        /// Checks only errors, not service notes.
        /// </summary>
        public bool IsErrorActive(RunningMachineError error)
        {
            lock (CurrentErrors)
            {
                return CurrentErrors.Contains(error);

            }
        }

        /// <summary>
        /// Attempts to clear one error (isError true) or service note (false) and reports success.
        /// Depending on the code it reconnects a device, asks the interface to reset flags or
        /// removes the entry locally; several branches leave the lists alone and rely on later flag
        /// updates.
        /// </summary>
        public void TryResetError(RunningMachineError error, bool isError, out bool success, out string errorMessage)
        {
            errorMessage = "";
            // Hydraulic codes cannot be reset here; Instance_OptionsInFailChanged clears them.
            if(error == RunningMachineError.E170_Hydraulic_Error || error == RunningMachineError.S170_Hydraulic_Warning)
            {
                success = false;
                return;
            }
            // On a remote interface everything but E160 and E153_MSRMini goes to the remote side,
            // and the local lists are not touched.
            if (MSRInterface.GetInstance is MSRRemote && error != RunningMachineError.E160_PC6_NoConnection_Error && error != RunningMachineError.E153_MSRMini)
            {
                MSRRemote.Instance.TryResetSystemErrors((uint)error, isError, out success);
            }
            else
            {
                success = false;

                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Try reset error: " + error.ToString());
                // S180 is cleared locally and always succeeds.
                if (error == RunningMachineError.S180_FI_Update_Error)
                {
                    success = true;
                    lock (CurrentErrors)
                    {
                        if (CurrentServiceNotes.Contains(error))
                        {
                            CurrentServiceNotes.Remove(error);
                        }
                        if (CurrentErrorInformations.ContainsKey(error))
                        {
                            CurrentErrorInformations.Remove(error);
                        }

                    }
                    if (CurrentServiceNotesChanged != null)
                    {
                        CurrentServiceNotesChanged(this, new EventArgs());
                    }
                }
                else
                {
                    if (isError)
                    {
                        lock (CurrentErrors)
                        {
                            // A code already gone counts as reset without any attempt; E999 is
                            // always sent on.
                            if (error != RunningMachineError.E999_MCU5_Error && !CurrentErrors.Contains(error))
                            {
                                success = true;
                                return;
                            }
                        }

                        switch (error)
                        {
                            case RunningMachineError.E153_MSRMini:
                                if (MCU_VI.Logic.Control.MSR.MSRMini.GetInstance.TryConnect("", "", out errorMessage))
                                {
                                    lock (CurrentErrors)
                                    {
                                        if (CurrentErrors.Contains(error))
                                        {
                                            CurrentErrors.Remove(error);

                                        }
                                        if (CurrentErrorInformations.ContainsKey(error))
                                        {
                                            CurrentErrorInformations.Remove(error);
                                        }
                                        success = true;
                                    }
                                    if (CurrentErrorsChanged != null)
                                    {
                                        CurrentErrorsChanged(this, new EventArgs());
                                    }
                                }
                                break;
                            case RunningMachineError.E160_PC6_NoConnection_Error:
                            case RunningMachineError.E153:
                            case RunningMachineError.E153_FIV:
                            case RunningMachineError.E156_SessionGeneralError:
                            case RunningMachineError.E166_HydraulicConnection_Error:
                                // For E160 the option selection picks the device to reconnect: 4
                                // uses coscomv4HBS, 5 uses ErgolineHBS, anything else reconnects
                                // the interface with the last TLS setting.
                                if (error == RunningMachineError.E160_PC6_NoConnection_Error && OptionsManagement.GetInstance.GetOption<OptionSelection>(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688).SelectedIndex == 4)
                                {
                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "try reset e160, coscomv4hbs");
                                    if (coscomv4HBS.Instance.TryConnect())
                                    {
                                        lock (CurrentErrors)
                                        {
                                            if (CurrentErrors.Contains(error))
                                            {
                                                CurrentErrors.Remove(error);
                                            }
                                            if (CurrentErrorInformations.ContainsKey(error))
                                            {
                                                CurrentErrorInformations.Remove(error);
                                            }
                                        }
                                        success = true;
                                        if (CurrentErrorsChanged != null)
                                        {
                                            CurrentErrorsChanged(this, new EventArgs());
                                        }
                                    }
                                }
                                else
                                if (error == RunningMachineError.E160_PC6_NoConnection_Error && OptionsManagement.GetInstance.GetOption<OptionSelection>(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688).SelectedIndex == 5)
                                {
                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "try reset e160, ergoline hbs");
                                    if (ErgolineHBS.Instance.TryConnect())
                                    {
                                        lock (CurrentErrors)
                                        {
                                            if (CurrentErrors.Contains(error))
                                            {
                                                CurrentErrors.Remove(error);
                                            }
                                            if (CurrentErrorInformations.ContainsKey(error))
                                            {
                                                CurrentErrorInformations.Remove(error);
                                            }
                                        }
                                        success = true;
                                        if (CurrentErrorsChanged != null)
                                        {
                                            CurrentErrorsChanged(this, new EventArgs());
                                        }
                                    }
                                }
                                else
                                {
                                    var lastConnectionWasTLS = OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.pc6_Intern_LastConnectionWasTLS_158);

                                    var connectionSuccess = MSRInterface.GetInstance.TryConnect("", "", out errorMessage, lastConnectionWasTLS);
                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "try reset e153, msr, tls: " + lastConnectionWasTLS.ToString() + ", good: " + connectionSuccess.ToString());
                                    if (connectionSuccess) // Trying to connect to MSR
                                    {
                                        if (error != RunningMachineError.E166_HydraulicConnection_Error)
                                        {
                                            lock (CurrentErrors)
                                            {
                                                // E153_FIV is not removed here; it succeeds only if
                                                // the connect attempt already removed it from the
                                                // list.
                                                if (error == RunningMachineError.E153_FIV)
                                                {
                                                    if (!CurrentErrors.Contains(error))
                                                    {
                                                        success = true;
                                                    }
                                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "try reset e153, success: " + success.ToString());
                                                }
                                                else
                                                {
                                                    if (CurrentErrors.Contains(error))
                                                    {
                                                        CurrentErrors.Remove(error);
                                                    }
                                                    if (CurrentErrorInformations.ContainsKey(error))
                                                    {
                                                        CurrentErrorInformations.Remove(error);
                                                    }
                                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "try reset e153, success fiv");
                                                    success = true;

                                                }
                                            }
                                            // After a successful reconnect the interface's UDP
                                            // device, if any, is registered for broadcasts.
                                            if (success && MSRInterface.GetInstance is MSRInterface)
                                            {
                                                var device = ((MSRInterface)MSRInterface.GetInstance).GetUDPDevice();
                                                if (device != null)
                                                {
                                                    Control.MSR.Remote.UDPBroadcast.Instance.AddUDPDevice(device);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // For E166 a working connection is not enough; it
                                            // succeeds only if E166 is no longer listed.
                                            success = !CurrentErrors.Contains(RunningMachineError.E166_HydraulicConnection_Error);
                                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "try reset e153 else, success: " + success.ToString());
                                        }
                                        // Raised after every successful connection, even if
                                        // nothing was removed.
                                        if (CurrentErrorsChanged != null)
                                        {
                                            CurrentErrorsChanged(this, new EventArgs());
                                        }
                                    }
                                }
                                break;
                            case RunningMachineError.E154:
                                if (HBSInterface.Instance.TryConnect())
                                {
                                    lock (CurrentErrors)
                                    {
                                        if (CurrentErrors.Contains(error))
                                        {
                                            CurrentErrors.Remove(error);

                                        }
                                        if (CurrentErrorInformations.ContainsKey(error))
                                        {
                                            CurrentErrorInformations.Remove(error);
                                        }
                                        success = true;
                                    }
                                    if (CurrentErrorsChanged != null)
                                    {
                                        CurrentErrorsChanged(this, new EventArgs());
                                    }
                                }
                                break;
                            // Only MCU5 resets E121; on other interfaces success stays false. If
                            // the reset call throws, the connection is treated as lost and E160 is
                            // added with its auto-reset time.
                            case RunningMachineError.E121_ElevationIncrement:
                                if ((MSRInterface.GetInstance is MSRMCU5)) // only MCU5 has this error
                                {
                                    try
                                    {
                                        success = MSRInterface.GetInstance.ResetSystemErrors((uint)error, out uint outErrors);
                                    }
                                    catch (Exception)
                                    {
                                        success = false;
                                        AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", AutoResetTimePC6_E160);
                                    }
                                }
                                if (success)
                                {
                                    lock (CurrentErrors)
                                    {
                                        if (CurrentErrors.Contains(error))
                                        {
                                            CurrentErrors.Remove(error);

                                        }
                                        if (CurrentErrorInformations.ContainsKey(error))
                                        {
                                            CurrentErrorInformations.Remove(error);
                                        }
                                        success = true;
                                    }
                                }
                                if (CurrentErrorsChanged != null)
                                {
                                    CurrentErrorsChanged(this, new EventArgs());
                                }
                                break;
                            // The interface reset counts as failed when the returned flags still
                            // equal the code, e.g. resetting E130 (4) and getting 4 back. The
                            // lists are not changed here.
                            default:
                                success = MSRInterface.GetInstance.ResetSystemErrors((uint)error, out uint outErrors2);
                                if (success && outErrors2 == (uint)error)
                                {
                                    success = false;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // S153 and S165 exist only locally and are cleared directly.
                        if (error == RunningMachineError.S153_No_MCU_Communication || error == RunningMachineError.S165_ExtFailsafe)
                        {
                            lock (CurrentErrors)
                            {
                                if (CurrentServiceNotes.Contains(error))
                                {
                                    CurrentServiceNotes.Remove(error);

                                }
                                if (CurrentErrorInformations.ContainsKey(error))
                                {
                                    CurrentErrorInformations.Remove(error);
                                }
                            }
                            success = true;
                            if (CurrentServiceNotesChanged != null)
                            {
                                CurrentServiceNotesChanged(this, new EventArgs());
                            }
                        }
                        else if (error == RunningMachineError.S102_Service_Interval || error == RunningMachineError.S101_Service_OilInterval)
                        {
                            // Service interval notes are removed and the interval reset in the
                            // options; if that reset fails, the note is added again, so the event
                            // fires but the note remains. A note that was not present returns with
                            // success false and no event.
                            lock (CurrentErrors)
                            {
                                if (CurrentServiceNotes.Contains(error))
                                {
                                    success = true;
                                    CurrentServiceNotes.Remove(error);
                                    if (CurrentErrorInformations.ContainsKey(error))
                                    {
                                        CurrentErrorInformations.Remove(error);
                                    }
                                    if (error == RunningMachineError.S101_Service_OilInterval && !OptionsManagement.GetInstance.ResetServiceintervalls(true, false))
                                    {
                                        CurrentServiceNotes.Add(error);
                                    }
                                    if (error == RunningMachineError.S102_Service_Interval && !OptionsManagement.GetInstance.ResetServiceintervalls(false, true))
                                    {
                                        CurrentServiceNotes.Add(error);
                                    }
                                }
                                else
                                {
                                    return;
                                }
                            }
                            if (CurrentServiceNotesChanged != null)
                            {
                                CurrentServiceNotesChanged(this, new EventArgs());
                            }
                        }
                        else
                        {
                            // Any other service note is sent to the interface as a flag reset.
                            success = MSRInterface.GetInstance.ResetSystemErrors((uint)error, out uint outParameter3);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Writes one code per line, errors first and then notes, replacing any existing file. E151
        /// carries the current FI error number, e.g. "E151_FU_Error (12)".
        /// </summary>
        public void SaveErrorsToFile(FileInfo file)
        {
            StreamWriter stream = new StreamWriter(file.Create());
            lock (CurrentErrors)
            {
                foreach (RunningMachineError error in CurrentErrors)
                {
                    if (error == RunningMachineError.E151_FU_Error)
                    {
                        stream.WriteLine(error.ToString() + " (" + MSRInterface.GetInstance.CurrentFiErrors + ")");
                    }
                    else
                    {
                        stream.WriteLine(error.ToString());
                    }
                }
                foreach (RunningMachineError error in CurrentServiceNotes)
                {
                    stream.WriteLine(error.ToString());
                }
            }
            stream.Flush();
            stream.Dispose();
        }

        /// <summary>
        /// 30 s for ParaControl UT, 90 s otherwise. AddError turns E160 into a non-retried error
        /// for ParaControl without UT, so 90 s applies to E160 only outside ParaControl.
        /// </summary>
        public static int AutoResetTimePC6_E160
        {
            get
            {
                if (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT)
                    return 30;
                return 90;
            }
        }

        /// <summary>
        /// Adds the lost-connection error only if none of the IsE153 codes is active: E160 with
        /// AutoResetTimePC6_E160 under ParaControl, otherwise E153 with a 2.5 s retry. AddError
        /// takes the same lock again on this thread, which a C# lock allows.
        /// </summary>
        public void AddE153ErrorIfNotAlreadyActive(bool addToLog = true)
        {
            lock (CurrentErrors)
            {
                foreach (RunningMachineError er in CurrentErrors)
                {
                    if (IsE153(er))
                    {
                        return;
                    }
                }

                AddError(OptionsManagement.GetInstance.IsParaControl(false) ? RunningMachineError.E160_PC6_NoConnection_Error : RunningMachineError.E153, null, OptionsManagement.GetInstance.IsParaControl(false) ? AutoResetTimePC6_E160 : 2.5, addToLog);
            }
        }

        public string GetErrorInfoText(RunningMachineError error)
        {
            lock (CurrentErrors)
            {
                if (CurrentErrorInformations.ContainsKey(RunningMachineError.S180_FI_Update_Error))
                {
                    return GetInstance.CurrentErrorInformations[RunningMachineError.S180_FI_Update_Error];
                }
                return "";
            }
        }

        /// <summary>
        /// Registers an active error, its info text and its auto-reset timing. Calling it for an
        /// active error still restarts the retry wait and replaces the info, so repeated calls push
        /// the next retry back: two E153 calls 2 s apart with 2.5 s mean the retry is due 2.5 s
        /// after the second.
        /// </summary>
        public void AddError(RunningMachineError error, string additionalErrorInfo = "", double autoResetTime = -1, bool addToLog = true, string E170logInfo = "")
        {
            if (error == RunningMachineError.E160_PC6_NoConnection_Error && !OptionsManagement.GetInstance.IsUT && OptionsManagement.GetInstance.IsParaControl())
                autoResetTime = -1;
            lock (CurrentErrors)
            {
                if (CurrentErrorInformations.ContainsKey(error))
                {
                    // A second E166 while info exists is ignored entirely, with no log and no
                    // timer restart.
                    if (error == RunningMachineError.E166_HydraulicConnection_Error)
                        return;
                    else
                    {
                        CurrentErrorInformations.Remove(error);
                    }
                }
                // Passing null removes any earlier info and stores none; "" stores an empty entry.
                if (additionalErrorInfo != null)
                    CurrentErrorInformations.Add(error, additionalErrorInfo);
                if (error == RunningMachineError.E160_PC6_NoConnection_Error)
                {
                    // Losing the E160 connection stops the belt if a nonzero target speed is set.
                    if (MSRInterface.GetInstance.TargetSpeed.GetValueForCurrentUnit() != 0)
                    {
                        MSRInterface.GetInstance.SetSpeedToNullDueError();
                    }
                }
                if (addToLog)
                {
                    Logger.Instance.Log(Logger.LogLevel.ErrorLog, error.ToString() + (additionalErrorInfo != null ? ", info: " + additionalErrorInfo : ""));
                    if (error == RunningMachineError.E170_Hydraulic_Error)
                    {
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "Adding error: " + error.ToString() + ", "+ E170logInfo + ", autoreset: " + autoResetTime.ToString("N1") + (additionalErrorInfo != null ? ", info: " + additionalErrorInfo : ""));
                    }
                    else
                    {
                        // The lifetime log includes the current stack trace so the caller of each
                        // new error can be traced; E170 logs the hydraulic details instead.
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "Adding error: " + error.ToString() + ", autoreset: " + autoResetTime.ToString("N1") + (additionalErrorInfo != null ? ", info: " + additionalErrorInfo : "") + Environment.StackTrace);
                    }
                }
                if (LastAutoResets.ContainsKey(error))
                {
                    LastAutoResets[error].LastReset = DateTime.Now;
                    LastAutoResets[error].AutoResetTime = autoResetTime;
                }
                else
                {
                    LastAutoResets.Add(error, new AutoResets(DateTime.Now, autoResetTime));
                }

                // A duplicate raises no event, except E151, so listeners hear of each new FI error
                // value, e.g. 3 then 5, though the list is unchanged.
                if (CurrentErrors.Contains(error))
                {
                    if (error == RunningMachineError.E151_FU_Error && CurrentErrorsChanged != null)
                    {
                        CurrentErrorsChanged(this, new EventArgs());
                    }
                    return;
                }
                CurrentErrors.Add(error);
                if (CurrentErrorsChanged != null)
                {
                    CurrentErrorsChanged(this, new EventArgs());
                }
            }
        }

        public void ClearErrorMCU5()
        {
            CurrentErrorMCU5 = RunningMachineErrorMCU5.None;
            if (CurrentErrorsChanged != null)
            {
                CurrentErrorsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Replaces the single MCU5 value and raises the event every time, None included.
        /// </summary>
        public void AddErrorMCU5(RunningMachineErrorMCU5 error)
        {
            CurrentErrorMCU5 = error;
            if (CurrentErrorsChanged != null)
            {
                CurrentErrorsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Adds a note with optional info; info is replaced even when the note is already present,
        /// but a duplicate raises no event. S165 is logged and then not added.
        /// </summary>
        public void AddServiceNote(RunningMachineError error, string additionalErrorInfo = "")
        {
            lock (CurrentErrors)
            {
                if (CurrentErrorInformations.ContainsKey(error))
                {
                    CurrentErrorInformations.Remove(error);
                }

                if (additionalErrorInfo != null)
                    CurrentErrorInformations.Add(error, additionalErrorInfo);
                if (CurrentServiceNotes.Contains(error))
                {
                    return;
                }
                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Adding service note: " + error.ToString());
                if(error == RunningMachineError.S165_ExtFailsafe)
                {
                    return;
                }
                CurrentServiceNotes.Add(error);
            }
            if (CurrentServiceNotesChanged != null)
            {
                CurrentServiceNotesChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns whether the machine may start. The checks run in order and the first failing one
        /// logs its reason and returns false: elevation not referenced, belt still stopping, MCU5
        /// without a created PDF, FI pass-through, quick stop or e-stop, an MCU5 error, and finally
        /// any entry in CurrentErrors. Service notes never block.
        /// </summary>
        public bool RMCanSafelyRun(bool ShowElevationNotReferncedPopup = true, bool excludeElevationSystem = false)
        {
            // The elevation check is skipped for bicycle and ladder ergometers, when excluded, or
            // when elevator type selection is 0; only this check raises the popup event.
            if (!OptionsManagement.IsBicycleErgometer && !OptionsManagement.IsLadderErgometer && !excludeElevationSystem && MSRInterface.GetInstance.CurrentElevationSystemState != ElevationSystemState.Referenced && OptionsManagement.GetInstance.GetOption<OptionSelection>(OptionsManagement.AvailableOptions.RM_ElevatorType_123).SelectedIndex != 0)
            {
                ShowElevationSystemNotReferencedErrorPopup?.Invoke(this, EventArgs.Empty);
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no run because elevation system not referenced");

                return false;
            }
            if (MSRInterface.GetInstance.WaitingForBeltStop)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no run because waiting for belt stop: " + MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.kmh).ToString("N7") + " km/h");
                return false;
            }

            if (MSRInterface.GetInstance is MSRMCU5 && !Print.Instance.PDFCreated)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no run because mcu5 and pdf");
                return false;
            }

            if (MSRInterface.GetInstance.FiIsInPassThrough)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no run because fi pass through");

                return false;
            }
            if (MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS || MSRInterface.GetInstance.CurrentQuickStopAndEStop.EStop)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no run because qs or estop");
                return false;
            }

            if (MSRInterface.GetInstance is MSRMCU5)
            {
                if (CurrentErrorMCU5 != RunningMachineErrorMCU5.None)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no run because mcu5 error" + CurrentErrorMCU5.ToString());
                    return false;
                }
            }
            return CurrentErrors.Count == 0;
        }

        /// <summary>
        /// Replaces errors and notes with the ones named in a GetErrorsAsString text, keeping only
        /// E153_MSRMini. A token that is not a member name makes Enum.Parse throw, leaving the
        /// lists partly rebuilt and no event raised.
        /// </summary>
        internal void SetErrorsFromString(string newValue)
        {
            lock (CurrentErrors)
            {
                var m = CurrentErrors.Contains(RunningMachineError.E153_MSRMini);
                CurrentErrors.Clear();
                CurrentServiceNotes.Clear();
                if (m)
                    CurrentErrors.Add(RunningMachineError.E153_MSRMini);
                foreach (string error in newValue.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // "MCU5None" is skipped, so an incoming None leaves CurrentErrorMCU5 at its
                    // current value.
                    if (error.StartsWith("MCU5None"))
                    {
                        continue;
                    }
                    if (error.StartsWith("MCU5E"))
                    {
                        // Substring(4) drops the "MCU5" prefix: "MCU5E20_ElevatorTopCrash" becomes
                        // E20_ElevatorTopCrash.
                        CurrentErrorMCU5 = (RunningMachineErrorMCU5)Enum.Parse(typeof(RunningMachineErrorMCU5), error.Substring(4));
                    }
                    else if (error.StartsWith("E"))
                    {
                        CurrentErrors.Add((RunningMachineError)Enum.Parse(typeof(RunningMachineError), error));
                    }
                    else
                    {
                        CurrentServiceNotes.Add((RunningMachineError)Enum.Parse(typeof(RunningMachineError), error));
                    }
                }
            }
            if (CurrentErrorsChanged != null)
            {
                CurrentErrorsChanged(this, new EventArgs());
            }
            if (CurrentServiceNotesChanged != null)
            {
                CurrentServiceNotesChanged(this, new EventArgs());
            }
        }
    }
}
