/*
 * A WPF touch control showing service and debug data in three panes (Speed, FTMS, Timings); one
 * pane is visible at a time and the matching button is highlighted. The constructor subscribes to
 * several singletons (speed log, clock generator, language settings, the FTMS BLE instance,
 * perturbation); handlers that may run off the UI thread pass their work to the Dispatcher.
 * Release(Point) handles every tap: it hit-tests controls and gates most actions on which pane is
 * visible. FTMS traffic logging shares IsLogging and MyLogWriter between the BLE message handlers
 * and Release, with lock(this) guarding the writer.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.HeartRate.BLED112;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for ServiceDebugView.xaml
    /// </summary>
    public partial class ServiceDebugView : UserControl, IGuiDialog
    {
        /// <summary>
        /// Event data for ShowDebugPopup, carrying the text the host should show, such as "No usb
        /// found" or "Log saved to: ...".
        /// </summary>
        public class DebugEventArgs : EventArgs
        {
            /// <summary>
            /// Starts as an empty string, so a handler never sees null unless null is passed to the
            /// constructor.
            /// </summary>
            public string MessageToShow = "";
            public DebugEventArgs(string message)
            {
                this.MessageToShow = message;
            }
        }
        /// <summary>
        /// Selects which of the three grids SetMode makes visible.
        /// </summary>
        public enum Views
        {
            Speed,
            FTMS,
            Timings,
        }

        /// <summary>
        /// Raised from Release to report the outcome of a log copy; the host decides how to display
        /// it.
        /// </summary>
        public event EventHandler<DebugEventArgs> ShowDebugPopup;
        /// <summary>
        /// Raised when the target-elevation field is tapped in the Speed pane, leaving the entry
        /// dialog to the host.
        /// </summary>
        public event EventHandler ShowNewTargetElevation;
        /// <summary>
        /// Open only while IsLogging is true: Release creates it on start and closes it and sets it
        /// to null on stop. Every access is inside lock(this).
        /// </summary>
        StreamWriter MyLogWriter;
        /// <summary>
        /// Toggled only by the Start/Stop log button; the message handlers and the FTMS update
        /// handler do nothing while it is false.
        /// </summary>
        bool IsLogging = false;

        /// <summary>
        /// Runs only while logging and updates the label on the UI thread. The text has the form
        /// "time (sent/requested)", e.g. "10:15:03 (12/14)".
        /// </summary>
        private void ServiceDebugView_FTMSUpdateSent(object sender, EventArgs e)
        {
            if (IsLogging)
            {
                this.Dispatcher.InvokeAsync(delegate
                {
                    // DateTime.MinValue means no FTMS update has been recorded yet, so "-"
                    // replaces the time and only the counters are shown.
                    if (BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).LastFTMSUddate == DateTime.MinValue)
                    {
                        LastFTMSUpdate.SetValueText("- (" + BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).CountFTMSUpdatesSent.ToString() + "/" + BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).CountFTMSUpdatesRequested.ToString() + ")");
                    }
                    else
                    {
                        LastFTMSUpdate.SetValueText(BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).LastFTMSUddate.ToString("hh:mm:ss") + " (" + BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).CountFTMSUpdatesSent.ToString() + "/" + BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).CountFTMSUpdatesRequested.ToString() + ")");
                    }
                });
            }
        }


        /// <summary>
        /// Each grid is visible only when it matches the chosen view and collapsed otherwise, so
        /// exactly one pane shows; the three button backgrounds follow the same rule.
        /// </summary>
        public void SetMode(Views view)
        {
            GridFTMS.Visibility = (view == Views.FTMS) ? Visibility.Visible : Visibility.Collapsed;
            GridSpeed.Visibility = (view == Views.Speed) ? Visibility.Visible : Visibility.Collapsed;
            GridTimings.Visibility = (view == Views.Timings) ? Visibility.Visible : Visibility.Collapsed;

            // Backgrounds mark the active tab; Release calls SetMode when one of these buttons is
            // tapped.
            ViewSpeed.Background = (view == Views.Speed) ? GuiHelper.BrushActiveButtonBackround : GuiHelper.BrushInactiveButtonBackround;
            ViewFTMS.Background = (view == Views.FTMS) ? GuiHelper.BrushActiveButtonBackround : GuiHelper.BrushInactiveButtonBackround;
            ViewTimes.Background = (view == Views.Timings) ? GuiHelper.BrushActiveButtonBackround : GuiHelper.BrushInactiveButtonBackround;
        }
        /// <summary>
        /// Registered with the FTMS BLE instance in the constructor. While logging, it writes each
        /// received message as one timestamped "Rec:" line.
        /// </summary>
        public void MessageReceived(object sender, BLED112_.EventArgsBLE args)
        {
            if (IsLogging)
            {
                // Shares the lock with Release, which may close the writer and set it to null at
                // the same moment.
                lock (this)
                {
                    try
                    {
                        string value = args.MyMessage.ToDebugString();
                        // The null check covers logging being stopped between the IsLogging test
                        // and taking the lock.
                        if (MyLogWriter != null)
                        {
                            // The timestamp has millisecond resolution, e.g. "09:41:07:123 Rec:
                            // ...". Any exception here is caught and discarded, so a failed write
                            // does not reach the BLE caller.
                            MyLogWriter.WriteLine(args.TimeStamp.ToString("hh:mm:ss:fff") + " Rec:  " + value);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Same as MessageReceived but for outgoing messages, tagged "Send:" in the same file, so
        /// both directions appear in one timeline.
        /// </summary>
        public void MessageSend(object sender, BLED112_.EventArgsBLE args)
        {
            if (IsLogging)
            {
                lock (this)
                {
                    try
                    {
                        string value = args.MyMessage.ToDebugString();
                        if (MyLogWriter != null)
                        {
                            MyLogWriter.WriteLine(args.TimeStamp.ToString("hh:mm:ss:fff") + " Send:  " + value);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Wires the control to its event sources and opens on the FTMS pane.
        /// </summary>
        public ServiceDebugView()
        {
            InitializeComponent();

            // Keeps the Log Speed button in step with the speed log's state.
            SpeedLog.Instance.LogStateChanged += new EventHandler<SpeedLog.LogStateEventArgs>(Instance_LogStateChanged);
            ClockGenerator.GetInstance.SecondTimer += new EventHandler<ClockGenerator.EventArgsCallback>(GetInstance_SecondTimer);
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(GetInstance_LanguageChanged);
            // Fills in the localized labels before the FTMS fields below are initialised.
            GetInstance_LanguageChanged(this, null);
            BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).FTMSConnectionCountChanged += FTMSSettings_FTMSConnectionCountChanged;
            // Drives the last-update label; the handler ignores calls while logging is off.
            BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).FTMSUpdateSent += ServiceDebugView_FTMSUpdateSent;

            LastFTMSUpdate.SetValueText("-");

            FTMSConnections.SetValueText(BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).GetFTMSConnectionCount>0? GuiHelper.GetString("FTMSConnected") : GuiHelper.GetString("FTMSDisconnected"));
            // These two handlers do the file logging, gated by IsLogging.
            BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).AddEventHandlerSend(MessageSend);
            BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).AddEventHandlerReceived(MessageReceived);
            ClockGenerator.GetInstance.NewTimeMeasuring += GetInstance_NewTimeMeasuring;
            // The FTMS pane is the one shown at start-up.
            SetMode(Views.FTMS);
            GetInstance_LanguageChanged(this, new EventArgs());
            Perturbation.Instance.IsRunningChanged += Instance_IsRunningChanged;
        }

        /// <summary>
        /// Runs only while the control is visible. It appends BLE sensor and FTMS counters to the
        /// timing text, then resets them, so each display shows counts since the last visible
        /// update.
        /// </summary>
        private void GetInstance_NewTimeMeasuring(object sender, ClockGenerator.EventArgsString e)
        {
            if (this.Visibility==Visibility.Visible)
            {
                string addInfo = "";
                try
                {
                    if (BLED112_API.Instance(BLED112_API.InstanceType.Sensor) != null)
                    {
                        // Format is "scan responses/events" for each BLE instance; each block is
                        // added only if that instance exists.
                        addInfo = "\r\nBLE Sensor: " + BLED112_API.Instance(BLED112_API.InstanceType.Sensor).NoOfScanResponses.ToString() + "/" + BLED112_API.Instance(BLED112_API.InstanceType.Sensor).NoOfEvents.ToString() + "    ";
                        // Because reset happens only here, counters keep accumulating while the
                        // control is hidden.
                        BLED112_API.Instance(BLED112_API.InstanceType.Sensor).ResetNoOf();
                    }
                    if (BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster) != null)
                    {
                        addInfo += "-    BLE FTMS: " + BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).NoOfScanResponses.ToString() + "/" + BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).NoOfEvents.ToString() + "; No Updates: " + BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).NoOfUpdateMessages.ToString();
                        BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).ResetNoOf();
                    }
                }
                catch (Exception)
                {

                }
                // Counters are read on the calling thread, and only the text assignment goes to
                // the UI thread. If an exception interrupted the block above, addInfo holds
                // whatever was built before it.
                this.Dispatcher.InvokeAsync(delegate
                {
                    TimingsText.Text = e.TimeString + addInfo;
                });
                
            }
        }

        /// <summary>
        /// Shows "connected" whenever the FTMS connection count is above zero and "disconnected" at
        /// zero; updates only while the control is visible.
        /// </summary>
        private void FTMSSettings_FTMSConnectionCountChanged(object sender, EventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Dispatcher.InvokeAsync(delegate 
                {
                    FTMSConnections.SetValueText(BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).GetFTMSConnectionCount > 0 ? GuiHelper.GetString("FTMSConnected") : GuiHelper.GetString("FTMSDisconnected"));
                });
            }
        }

        private void Instance_LogStateChanged(object sender, SpeedLog.LogStateEventArgs e)
        {
            this.Dispatcher.InvokeAsync(delegate
            {
                // Transitions that start from UNSET or OFF are ignored. A change away from
                // LOGGING or FETCHINGLOG refreshes the button.
                if (e.OldState == SpeedLog.LogState.UNSET || e.OldState == SpeedLog.LogState.OFF)
                {
                    return;
                }
                SetLogSpeedText();
            });
        }

        /// <summary>
        /// Event callers may be on any thread; a call from another thread queues itself again on
        /// the Dispatcher and returns, so the text is set only on the UI thread.
        /// </summary>
        private void Instance_IsRunningChanged(bool isRunning)
        {
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() => Instance_IsRunningChanged(isRunning), System.Windows.Threading.DispatcherPriority.Normal);
            return;
            }
            PerIsRunning.Text = isRunning.ToString();
        }

        /// <summary>
        /// Resets all localized labels. The Expand/Reduce label uses the same height threshold as
        /// the toggle in Release: above 100 counts as expanded.
        /// </summary>
        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            if (this.Height > 100)
            {
                ExpandReduceText.Text = GuiHelper.GetString("Reduce");
            }
            else
            {
                ExpandReduceText.Text = GuiHelper.GetString("Expand");
            }
            ElevationActual.SetHeader(GuiHelper.GetString("ActualElevation"));
            GetIntervalValuesText.Text = GuiHelper.GetString("GetIntervalValues");
            ElevationReal.SetHeader(GuiHelper.GetString("RealElevation"));
            MCU5ProtocolErrors.SetHeader(GuiHelper.GetString("MCU5ChecksumErrors"));
            ElevationTarget.SetHeader(GuiHelper.GetString("TargetElevation"));
            OilInterval.SetHeader(GuiHelper.GetString("OilInterval"));
            ServiceInterval.SetHeader(GuiHelper.GetString("ServiceInterval"));
            MeasuredSpeed1.SetHeader(GuiHelper.GetString("MeasuredSpeed1"));

            OilInterval.SetUnitText(Logic.BaseUnits.DistanceValue.GetUnitString(Logic.BaseUnits.DistanceValue.DistanceUnitEnum.km));
            ServiceInterval.SetUnitText(GuiHelper.GetString("Days"));

            LastFTMSUpdate.SetHeader(GuiHelper.GetString("LastFTMSUpdate"));
            FTMSConnections.SetHeader(GuiHelper.GetString("FTMSConnectionState"));

            ResetFTMSText.Text = GuiHelper.GetString("CloseAll");
            // The start/stop label reflects the current logging state, not a fixed text.
            StartStopLogText.Text = IsLogging ? GuiHelper.GetString("StopLog") : GuiHelper.GetString("StartLog");
            ViewSpeedText.Text = GuiHelper.GetString("Speed");
            CopyFTMSLogsText.Text = GuiHelper.GetString("CopyLogs");
            SetLogSpeedText();

        }

        /// <summary>
        /// Maps the speed-log state to the button. LOGGING disables it and shows it as busy,
        /// FETCHINGLOG keeps it enabled in red, and every other state restores the grey idle look.
        /// </summary>
        private void SetLogSpeedText()
        {
            switch (SpeedLog.Instance.CurrentLogState)
            {
                case SpeedLog.LogState.LOGGING:
                    LogSpeedText.Text = GuiHelper.GetString("CollectingData");
                    // Disabling blocks a second start, since Release only acts on LogSpeed while
                    // it is enabled.
                    LogSpeed.IsEnabled = false;
                    LogSpeed.Background = System.Windows.Media.Brushes.Chocolate;
                    break;
                case SpeedLog.LogState.FETCHINGLOG:
                    LogSpeed.Background = System.Windows.Media.Brushes.IndianRed;
                    LogSpeed.IsEnabled = true;
                    LogSpeedText.Text = GuiHelper.GetString("FetchingData");
                    break;
                default:
                    LogSpeed.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(164, 168, 170));
                    LogSpeed.IsEnabled = true;
                    LogSpeedText.Text = GuiHelper.GetString("LogSpeed");
                    break;
            }
        }



        #region NotNeeded
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
        }

        public void Press(Point p)
        {

        }
        #endregion
        /// <summary>
        /// The tap dispatcher. The first if/else-if chain handles logging, interval values and
        /// speed logging. The ElevationTarget and TestPerturbation checks below run whatever that
        /// chain did. The final else (tabs, expand, FTMS reset) runs whenever neither
        /// TestPerturbation nor CopyFTMSLogs matched.
        /// </summary>
        public void Release(Point p)
        {
            // Only acts in the FTMS pane; each tap flips logging on or off.
            if (GuiHelper.IsPointInControl(p, StartStopLog, true) && GridFTMS.Visibility == Visibility.Visible)
            {
                IsLogging = !IsLogging;
                if (IsLogging)
                {
                    lock (this)
                    {
                        // The name has minute resolution and the file opens in append mode, so
                        // restarting within the same minute appends to the same file.
                        MyLogWriter = new StreamWriter(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + "FTMS_Log.txt"), true);
                    }
                }
                else
                {
                    lock (this)
                    {
                        // The file name is read from the stream before Close. The file is then
                        // deleted, so a log survives only if CopyFTMSLogs copied it while logging
                        // was active.
                        string fileName = ((FileStream)MyLogWriter.BaseStream).Name  ;
                        MyLogWriter.Close();
                        File.Delete(fileName);
                        MyLogWriter = null;
                    }
                }
                StartStopLogText.Text = IsLogging ? GuiHelper.GetString("StopLog") : GuiHelper.GetString("StartLog");

            }
            else if (BeltSlipTest.IsVisible && GuiHelper.IsPointInControl(p, BeltSlipTest, false) && GridSpeed.Visibility == Visibility.Visible)
            {
            }
            else if (GuiHelper.IsPointInControl(p, GetIntervalValues, false) && (GridSpeed.Visibility == Visibility.Visible))
            {
                // double.MinValue is the sentinel for "no value", shown as "n/a"; otherwise days
                // are shown with two decimals.
                if (OptionsManagement.GetInstance.getDaysLeftofServiceIntervall() == double.MinValue)
                {
                    ServiceInterval.SetValueText("n/a");
                }
                else
                {
                    ServiceInterval.SetValueText(OptionsManagement.GetInstance.getDaysLeftofServiceIntervall().ToString("N2"));
                }

                // In C#, int minus uint is computed as long, so an overrun gives a negative value
                // rather than wrapping; e.g. 3000 - 3200 shows "-200". uint.MaxValue is the
                // sentinel for "unknown".
                int oilIntervall = ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_OilIntervall_130, typeof(OptionInt))).Value;
                uint kmbeforeoil = OptionsManagement.GetInstance.KmSinceLastOilService;
                if (kmbeforeoil == uint.MaxValue)
                {
                    OilInterval.SetValueText("n/a");
                }
                else
                {
                    OilInterval.SetValueText((oilIntervall - kmbeforeoil).ToString("N0"));
                }
            }
            else if (GuiHelper.IsPointInControl(p, LogSpeed, true) && LogSpeed.IsEnabled && GridSpeed.Visibility == Visibility.Visible && (MSRInterface.GetInstance is MSRInterface))
            {
                ((MSRInterface)MSRInterface.GetInstance).ChangeSpeedLogging(true);
            }
            // Returns after raising the event, so nothing below runs for this tap.
            if (GuiHelper.IsPointInControl(p, ElevationTarget, true) && GridSpeed.Visibility == Visibility.Visible)
            {
                ShowNewTargetElevation?.Invoke(this, new EventArgs());
                return;
            }
            if (GuiHelper.IsPointInControl(p, TestPerturbation, true) && GridSpeed.Visibility == Visibility.Visible)
            {
                // Looks for PerturbationProfile.xml on a USB stick and starts it if it loads.
                foreach (DirectoryInfo dir in CommonFunctions.GetStickPaths().Values)
                {
                    try
                    {
                        if (System.IO.File.Exists(Path.Combine(dir.FullName, "PerturbationProfile.xml")))
                        {
                            BasicProfile performingPerturbationProfile = BasicProfile.Load(Path.Combine(dir.FullName, "PerturbationProfile.xml"));


                            if (performingPerturbationProfile != null)
                            {
                                Perturbation.Instance.StartProfile(performingPerturbationProfile, -1);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // The break makes only the first stick directory count, whether or not the
                    // file was found there or loading failed.
                    break;
                }

            }
            else if (GuiHelper.IsPointInControl(p, CopyFTMSLogs, false) && GridFTMS.Visibility == Visibility.Visible)
            {
                // The copy is refused when no stick is present or no log writer is open, with a
                // popup saying which.
                Dictionary<string, DirectoryInfo> stickPahts = CommonFunctions.GetStickPaths();
                if (stickPahts.Count == 0)
                {
                    ShowDebugPopup?.Invoke(this, new DebugEventArgs("No usb found"));
                }
                else if (MyLogWriter == null)
                {
                    ShowDebugPopup?.Invoke(this, new DebugEventArgs("Logging not active"));

                }
                else
                {
                    try
                    {
                        foreach (DirectoryInfo dir in stickPahts.Values)
                        {
                            // The copy gets its own timestamped name, so repeated copies to the
                            // same stick do not overwrite each other.
                            string fileName = System.DateTime.Now.ToString("yyyy-MM-dd hh_mm_ss") + "FTMSLog.txt";
                            // Flushing under the lock ensures buffered lines reach the file before
                            // it is copied; only the first stick directory is used.
                            lock (this)
                            {
                                if (MyLogWriter!=null)
                                {
                                    MyLogWriter.Flush();
                                    File.Copy(((FileStream)MyLogWriter.BaseStream).Name, Path.Combine(dir.FullName, fileName), true);
                                }
                            }
                            ShowDebugPopup?.Invoke(this, new DebugEventArgs("Log saved to: " + fileName));
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        ShowDebugPopup?.Invoke(this, new DebugEventArgs("Error copy FTMS log"));
                    }
                }
            }
            else
            {
                // Tab buttons need no pane check; each switches the pane and ends the tap.
                if (GuiHelper.IsPointInControl(p, ViewSpeed, false))
                {
                    SetMode(Views.Speed);
                    return;
                }
                if (GuiHelper.IsPointInControl(p, ViewFTMS, false))
                {
                    SetMode(Views.FTMS);
                    return;
                }
                if (GuiHelper.IsPointInControl(p, ViewTimes, false))
                {
                    SetMode(Views.Timings);
                    return;
                }
                // Toggles between a collapsed height of 75 and an expanded height of 407, using
                // the same 100 threshold as GetInstance_LanguageChanged.
                if (GuiHelper.IsPointInControl(p, ExpandReduce, false))
                {
                    if (this.Height > 100)
                    {
                        this.Height = 75;
                        ExpandReduceText.Text = GuiHelper.GetString("Expand");
                    }
                    else
                    {
                        this.Height = 407;
                        ExpandReduceText.Text = GuiHelper.GetString("Reduce");
                    }
                    return;
                }
                if (GuiHelper.IsPointInControl(p, ResetFTMS, false) && GridFTMS.Visibility == Visibility.Visible)
                {
                    // The FTMS disconnect runs on the thread pool so the UI thread is not held up,
                    // and the returned task is discarded.
                    _ = Task.Run(async () =>
                     {
                         BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).InitDisconnect();
                     });
                }
            }
            }

        public void Reset()
        {
        }
//GetInstance.SecondTimer event handler
        private void GetInstance_SecondTimer(object sender, EventArgs e)
        {
            // Runs once per second while visible; a call from another thread re-queues itself on
            // the Dispatcher, so the updates below always run on the UI thread.
            if (this.Visibility == Visibility.Visible)
            {
                if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                {
                    this.Dispatcher.InvokeAsync(() => GetInstance_SecondTimer(sender, e), System.Windows.Threading.DispatcherPriority.Normal);
                    return;
                }
            ElevationReal.SetValueText(MSRInterface.GetInstance.ActualElevationIncrements.ToString());
                MCU5ProtocolErrors.SetValueText(MSRMCU5.CountMCU5ProtokollErrors.ToString());

                Logic.BaseUnits.SpeedValue measSpeed = MSRInterface.GetInstance.DisplayMeasuredSpeed;
                Logic.BaseUnits.SpeedValue actSpeed = MSRInterface.GetInstance.ActualSpeed;


                // Percent deviation of measured from actual speed: measured 10.2 against actual
                // 10.0 gives (1.02 - 1) * 100 = 2.00. An actual speed of 0 skips the division and
                // shows "-".
                double diffSpeed = actSpeed.GetValueForCurrentUnit() == 0 ? 0 : ((Math.Abs(measSpeed.GetValueForCurrentUnit() / actSpeed.GetValueForCurrentUnit())) - 1)*100;
                MeasuredSpeed1.SetValueText(measSpeed.GetValueStringForCurrentUnit(2) + " " + Logic.BaseUnits.SpeedValue.GetCurrentUnitString() + " (" + (actSpeed.GetValueForCurrentUnit() == 0 ? "-" : diffSpeed.ToString("N2")) + "%)");
            // For a non-bicycle para-control device whose MSR instance is not MSRInterface itself,
            // the service and oil fields are overwritten with "-" every second.
            if (!OptionsManagement.IsBicycleErgometer && OptionsManagement.GetInstance.IsParaControl(true) && !(MSRInterface.GetInstance is MSRInterface))
                {
                    this.ServiceInterval.SetValueText("-");
                    this.OilInterval.SetValueText("-");
                }
            }
        }

        public void KeyboardInput(Key key,bool isDown=true)
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
