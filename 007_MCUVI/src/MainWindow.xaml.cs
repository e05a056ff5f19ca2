using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Threading;
using XDOP.Core;
using MCU_VI.GUI;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Popups;
using MCU_VI.GUI.Screens;
using MCU_VI.GUI.Screens.ProfileSelection;
using MCU_VI.GUI.Screens.Selfchecks;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.Simulation;
using static MCU_VI.Logic.Control.RMControl;
using MCU_VI.Logic.Control.Treadmill;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using static MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation;
using MCU_VI.Logic.Control.Treadmill.PositionControl;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.HeartRate.BLED112;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
using MCU_VI.Logic.Service.Selfcheck;
using MCU_VI.Logic.Service.Update;

namespace MCU_VI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private int LastPointerId = -1;
        private Point LastTouchPoint = new Point(0, 0);

        private Timer MyShortPopupTimer;

        private SafetyNotes MySafetyNotes;
        private MainMenu MyMainMenu;
        private Countdown MyCountdownStartProfile;
        private ErrorHistory MyErrorHistoryPopup;
        private InstalledUpgrades MyInstalledUpgrades;
        private AllTimeWorkoutLog MyAllTimeWorkoutLogs;

        private EnterID MyEnterID;

        private Run MyRun;
        private GUI.Screens.Summary.Summary MySummary;
        private QuickSettings MySettings;

        private EmergencyStop MyEmergencyStop;

        private Shutdown MyShutdown;
        private InputNewSpeed MyInputNewSpeed;
        private InputNewSpeed MyInputNewElevation;
        private InputNewValueBase MyInputNewElevationRAW;
        private InputNewValueBase MyEnterLockPinCode;
        private EnterHeartRate MyEnterHeartRate;
        private EnterWeight MyEnterWeight;
        private WifiSettings MyWifiSettings;
        private ProfileToStart CurrentSelectedProfileToStart;
        private bool MySplashCanBeRemoved;
        /// <summary>
        /// Set by MainWindow_Loaded once every screen and popup exists.
        /// </summary>
        private readonly TaskCompletionSource<bool> MyScreensCreated = new TaskCompletionSource<bool>();
        private AllowPerturbation MyAllowPerturbation;
        private PerturbationWarning MyPerturbationWarning;
        private ChangeRunningDirection MyChangeRunningDirection;
        private ErrorScreen MyErrorScreen;
        private OverAndOut MyOverAndOut;
        private ErrorScreen MyServiceScreen;
        private SelectProfile MySelectProfile;
        private SelectCardio MySelectCardio;
        private FTMSSettings MyFTMS;
        private SelectHeartrateSource MySelectHeartRateSource;
        private PositionControlSettings MyPositionControlSettings;
        private GUI.Screens.OptionSettings.OptionSettings MyOptionsSettings;
        private GUI.Screens.OptionSettings.MCU5.MCU5OptionSettings MyMCU5OptionsSettings;
        private GUI.Screens.Selfchecks.SelectSelfcheck MySelectSelfCheck;
        private GUI.Screens.SelfChecks.GUI.SelfCheck MySelfCheck;
        private GUI.Screens.OptionSettings.HydraulicSettings MyHydraulicOptions;
        private ServiceView MyServiceView;
        private Personalisation MyPersonalisation;
        private GUI.Screens.Settings.Settings MySettingsView;
        private ConvertProfile MyConvertProfile;
        private AllowExternalControl MyAllowExternalControl;
        private GUI.Screens.Extern.ExternalProtocolSettings MyExternalProtocolSettings;
        private RestartOrShutdown MyShutdownPopup;
        private GUI.Screens.Update.SoftwareUpdate MySoftwareUpdateView;
        private GUI.Screens.Help.Help MyHelp;
        private TreadmillLocked MyLockScreen;
        private GUI.Screens.OptionSettings.OptionStringValue EnterPasswordServiceInterval;
        private StartBurnIn MyStartBurnIn;
        private StatusBar MyStatusBar;
        private GUI.Popups.PC6Standby MyPC6Standby;
        private ParameterDisplay ParameterDisplaySpeed;
        private ParameterDisplay ParameterDisplayHeartRate;
        private ParameterDisplay ParameterDisplayElevation;

        private bool isPressed = false;
        private bool ShortPopupIsUpdateAndShouldBeVisible;
        private Splash MySplash;
        private Ribbon MyRibbon;


        public MainWindow()
        {
           
            MyWindow = this;
            this.InitializeComponent();

            // Both due time and period are Infinite, so the timer never fires until it is given a
            // due time with Change.
            MyShortPopupTimer = new Timer(MyShortPopupTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            MyExtRemotePopup.Hide += MyExtRemotePopup_Hide;

            GuiHelper.ShowPopup += GuiHelper_ShowPopup;
            XDOP.Core.Core.GetInstance.LogMessage += GetInstance_LogMessage;
            this.Closing += MainWindow_Closing;

            DisplayOptionsManagement.GetInstance.SneekPreviewLanguage();

            MySplash = new Splash();
            UltimateMainGrid.Children.Add(MySplash);

            Common.DecimalDigitsForValues = 4;
            // Created here, as MainWindow_Loaded hooks its events before this idle-time code runs.
            MyHelp = new MCU_VI.GUI.Screens.Help.Help();

            // ApplicationIdle makes this slow load run only after the window and splash have
            // rendered and the dispatcher has nothing else queued. That keeps the splash visible
            // while the profiles, menus and popups are built.
            Dispatcher.InvokeAsync(
                // LOAD EVERYTHING THAT NEEDS A WHILE 
                async() =>
             {
                 try
                 {
#if LEGACY_VERSION // another version's start-up, see MyInit below
                     await MyInit();
#endif
                     // MainWindow_Loaded loads the options and builds the screens, and hands the
                     // dispatcher back at each of its awaits, so this code runs once it is done.
                     await MyScreensCreated.Task;
                     MyHelp.LoadHelp();
                     // Old and new state are passed as the same value so the current state's
                     // layout is applied once, now that the controls exist.
                     GuiState_GuiStateChanged(this, new GuiStateChangedEventArgs(GuiState.TheInstance.CurrentState, GuiState.TheInstance.CurrentState));

                     if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsParaControl())
                     {
                         // The online check runs on the thread pool so a slow or unreachable
                         // server never holds the UI thread during startup.
                         Task.Run(async () =>
                         {
                             var result = MCU_VI.Logic.Service.Update.Update.Instance.CheckOnlineUpdateAvailable();
                             MCU_VI.Logic.Service.Update.Update.UpdateResponse response = await result;
                             int onlinebuildnumber, buildnumber;
                             if (response.ServerFound && int.TryParse(response.Version.Substring(response.Version.LastIndexOf(".") + 1), out onlinebuildnumber) && int.TryParse(OptionsManagement.SoftwareVersion.Substring(OptionsManagement.SoftwareVersion.LastIndexOf(".") + 1), out buildnumber))
                             {
                                 if (buildnumber < onlinebuildnumber)
                                 {
                                     SetShortPopup(GuiHelper.GetString("OnlineUpdateAvailable") + " (" + response.Version + ")", 0, false, true);
                                 
                                 }
                             }
                         });
                     }
                 }
                 catch (Exception e)
                 {
                     try
                     {
                         Logger.Instance.Log(Logger.LogLevel.LongTerm, "unhandled: " + e.Message + Environment.NewLine + e.StackTrace);
                         if (e.InnerException != null)
                         {
                             Logger.Instance.Log(Logger.LogLevel.LifeTime, "Unhandled inner Exception: " + e.InnerException.Message + Environment.NewLine + "Stacktrace: " + e.InnerException.StackTrace);
                         }
                         // The logger is closed here with true before the fatal screen is shown,
                         // so whatever happens after this point is not written by this logger.
                         Logger.Instance.Close(true);
                     }
                     catch (Exception e2)
                     {
                         // This bare throw rethrows the logging failure (e2), not the original
                         // exception, so when logging fails the OverAndOut screen below is never
                         // reached.
                         throw;
                     }
                     ShowOverandOut("message: " + e.Message + ", stack: " + e.StackTrace);
                 } }, DispatcherPriority.ApplicationIdle
            );
        }

        /// <summary>
        /// This runs on a thread-pool timer thread, so the change is marshalled with Invoke. Any
        /// exception, such as one from a dispatcher that stopped while the window closes, is
        /// dropped so it never escapes on the timer thread, where it would end the process.
        /// </summary>
        private void MyShortPopupTimerCallback(object o)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    InfoPopup.Visibility = Visibility.Collapsed;
                });
            }
            catch (Exception) { }
        }

        private void GuiHelper_ShowPopup(object sender, GuiHelper.PopupEventArgs e)
        {
            SetShortPopup(e.Text, e.DurationSeconds, false, false);
        }

        /// <summary>
        /// This marshals onto the UI thread whatever thread raised Hide.
        /// </summary>
        private void MyExtRemotePopup_Hide(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                MyExtRemotePopup.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// This handler and Instance_HighAccelerationRequested share one warning popup. The second
        /// SetID argument tells them apart: false here, true for high acceleration.
        /// </summary>
        private void Instance_PerturbationRequested(object sender, PerturbationRequestEventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                MyPerturbationWarning.SetID(e.ID, false);
                AddPopup(MyPerturbationWarning);
            }, DispatcherPriority.Normal);
        }

        private void GetInstance_NewTargetValueCountdown(object sender, EventArgsNewTarget e)
        {
           // This log runs on the raising thread, before the UI work is queued.
           Logger.Instance.Log(Logger.LogLevel.ShortTerm, "new para control countdown in main: " + e.Type + ", " + e.Value + ", "+e.Seconds);

            Dispatcher.InvokeAsync(() =>
            {
                if (e.Type.Equals("Speed"))
                {
                    // A Speed payload is tab-separated: speed in m/s, then acceleration, then the
                    // acceleration unit's enum name. It looks like "2.5\t0.8\t<unit name>".
                    // Numbers are parsed with GuiHelper.ifo, so the decimal separator follows that
                    // format provider, not the machine culture. A missing field throws
                    // IndexOutOfRangeException, and an unknown unit name makes Enum.Parse throw.
                    String[] values = e.Value.Split(new String[] { "\t" }, StringSplitOptions.None);
                    MyRun.ShowNewTargetSpeedCountdown(new SpeedValue(double.Parse(values[0], GuiHelper.ifo), SpeedValue.UnitType.ms), new AccelerationValue(double.Parse(values[1], GuiHelper.ifo), (AccelerationValue.AccelerationUnitEnum)Enum.Parse(typeof(AccelerationValue.AccelerationUnitEnum), values[2])));
                }
                else if (e.Type.Equals("Power"))
                {
                    // For Power, only the first tab-separated field is read.
                    String[] values = e.Value.Split(new String[] { "\t" }, StringSplitOptions.None);
                    MyRun.ShowNewTargetCountdown(new PowerValue(double.Parse(values[0], GuiHelper.ifo)));
                }
                else if (e.Type.Equals("Summary"))
                {
                    // A Summary request carries no value to parse.
                    MySummary.DoShowResume();
                }
            }, DispatcherPriority.Normal);
        }

        private void GetInstance_StartProfileIn(object sender, StartProfileInEventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // A start request is ignored entirely when RMCanSafelyRun refuses. No profile is
                // stored and no countdown is shown.
                if (!ErrorManagement.GetInstance.RMCanSafelyRun(false, false))
                {
                    return;
                }

                // While a start countdown is running, further start requests are dropped, so the
                // first request keeps its profile and countdown.
                if (MyCountdownStartProfile.IsRunning)
                {
                    return;
                }

                SetScreenSaverVisible(false, false);
                
                // The profile, mode and position-control flag are stored before the countdown so
                // they are available when it finishes.
                CurrentSelectedProfileToStart.TheProfileToStart = e.Profile;
                CurrentSelectedProfileToStart.Mode = e.Mode;
                CurrentSelectedProfileToStart.AutoPositionControl = e.AutoPositionControl;

                LogicCountdown MyLogicCountdown = null;
                // Only the first profile step decides the values previewed in the countdown. An
                // empty ProfileSteps throws here at index 0.
                RMProfileStepStandard FirstProfileStepStandard = e.Profile.ProfileSteps[0] as RMProfileStepStandard; // First ProfileStep
                if (FirstProfileStepStandard != null)
                {
                    // Treadmill steps fill the speed, acceleration and elevation slots and leave
                    // the power, torque and gear slots null. The bike branches below do the
                    // reverse.
                    MyLogicCountdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", e.CountDownSeconds, "s", FirstProfileStepStandard.SpeedValue, FirstProfileStepStandard.AccelerationSpeedValue, FirstProfileStepStandard.ElevationValue, null, null, null, "", true, true, false, true);
                }
                else
                {
                    ProfileStepPerturbation FirstProfileStepPerturbation = e.Profile.ProfileSteps[0] as ProfileStepPerturbation; // First ProfileStep
                    if (FirstProfileStepPerturbation != null)
                    {
                        MyLogicCountdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", e.CountDownSeconds, "s", FirstProfileStepPerturbation.SpeedValue, FirstProfileStepPerturbation.AccelerationSpeedValue, null, null, null, null, "", true, true, false, true);
                    }
                    else
                    {
                        BEProfileStepStandard FirstProfileStepStandardBE = e.Profile.ProfileSteps[0] as BEProfileStepStandard; // First ProfileStep
                        if (FirstProfileStepStandardBE != null)
                        {
                            MyLogicCountdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", e.CountDownSeconds, "s", null, null, null, FirstProfileStepStandardBE.PowerValue, FirstProfileStepStandardBE.TorqueValue, FirstProfileStepStandardBE.Gear, "", true, true, false, true);
                        }
                        else 
                        {
                            BEProfileStepHeartRate FirstProfileStepHeartRate = e.Profile.ProfileSteps[0] as BEProfileStepHeartRate; // First ProfileStep
                            if (FirstProfileStepHeartRate != null)
                            {
                                MyLogicCountdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", e.CountDownSeconds, "s", null, null, null, FirstProfileStepHeartRate.StartPowerValue, null, null, "", true, true, false, true);
                            }
                            else
                            {
                                // Any first step that is none of the four types tested above must
                                // be an RMProfileStepHeartRate, or this cast throws
                                // InvalidCastException.
                                RMProfileStepHeartRate FirstProfileStepHeartRateNow = (RMProfileStepHeartRate)e.Profile.ProfileSteps[0]; // First ProfileStep
                                MyLogicCountdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", e.CountDownSeconds, "s", FirstProfileStepHeartRateNow.StartSpeedValue, FirstProfileStepHeartRateNow.StartSpeedAcceleration, null, null, null, null, "", true, true, false, true);
                            }
                        }
                    }
                }
                // The countdown is set even for zero seconds, but the popup is added only when
                // CountDownSeconds is above 0, so a zero countdown never shows it.
                MyCountdownStartProfile.SetCountdown(MyLogicCountdown, true);
                if (e.CountDownSeconds > 0)
                {
                    AddPopup(MyCountdownStartProfile);
                }
            }, DispatcherPriority.Normal);
        }
        private void LogicCountdown_CountdownChanged(object sender, LogicCountdown.CountdownInfoEventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                LogicCountdown Countdown = e.ActCountdown;
                if (Countdown.MyCountdownType == LogicCountdown.CountdownType.StartIn)
                {
                    MyCountdownStartProfile.SetCountdown(Countdown, true);
                    if (Countdown.CountdownSecs > 0)
                    {
                        // While seconds remain, the countdown popup is pushed again whenever
                        // another popup sits above it or it is not open. Returning here skips the
                        // removal step for this tick.
                        if (MyPopups.Count == 0 || MyPopups.Last() != MyCountdownStartProfile)
                        {
                            AddPopup(MyCountdownStartProfile);
                            return;
                        }
                    }
                    // Removal and the MyRun reset happen only when the countdown popup is not the
                    // topmost entry in MyPopups. MyRun is reset only while the profile is still
                    // ReadyToStart.
                    if (MyPopups.Count == 0 || MyPopups.Last() != MyCountdownStartProfile)
                    {
                        if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
                        {
                            MyRun.Reset();
                        }
                        RemovePopup(MyCountdownStartProfile);
                    }
                }
            }, DispatcherPriority.Normal);
        }
        /// <summary>
        /// XDOP levels map as follows: Information goes to LongTerm, Warning to ShortTerm, and
        /// Error, or any other level, to LifeTime, the starting value.
        /// </summary>
        private void GetInstance_LogMessage(object sender, LogEventArgs e)
        {
            Logger.LogLevel L = Logger.LogLevel.LifeTime;
            switch (e.Level)
            {
                case LogEventArgs.eLevel.Information:
                    L = Logger.LogLevel.LongTerm;
                    break;
                case LogEventArgs.eLevel.Warning:
                    L = Logger.LogLevel.ShortTerm;
                    break;
                case LogEventArgs.eLevel.Error:
                    L = Logger.LogLevel.LifeTime;
                    break;
            }
            Logger.Instance.Log(L, e.Message, "XDOP");
        }
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Listeners are told the app is closing before any connection is torn down.
            GuiHelper.FireAppIsClosing();

            NFC.Instance.Close();
            HeartRateManager.Instance.ApplicationClosing();
            // Each device and transport shutdown below sits in its own try so one failure cannot
            // stop the rest from being released.
            try
            {
                foreach (int transportId in XDOP.Core.Core.GetInstance.GetAllTransportIds())
                {
                    XDOP.Core.Core.GetInstance.DisposeTransportID(transportId);
                }
            }
            catch (Exception) { }
            // A name with no entry in MyMCU6Interfaces throws KeyNotFoundException, which is
            // caught per name so the loop goes on.
            foreach (string s in ProtocolManagement.Instance.Get_coscom_V4_Interfaces())
            {
                try
                {
                    ProtocolManagement.Instance.MyMCU6Interfaces[s].Dispose();
                }
                catch (Exception) { }
            }
            // The outer try also covers GetAllTransportIds itself throwing.
            try
            { 
                 foreach (int i in XDOP.Core.Core.GetInstance.GetAllTransportIds())
                        {
                            try
                            {
                                XDOP.Core.Core.GetInstance.DisposeTransportID(i);
                            }
                            catch (Exception) { }
                        }
                 }
                catch(Exception) { }
            BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).ApplicationClosing();
            try
            {
                // The broadcast is started in MyInit only when this option is false, so it is
                // stopped under the same condition.
                if (!((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_LockRemoteTerminal_152, typeof(OptionBool))).Value)
                {
                    UDPBroadcast.Instance.Stop();
                }
            }
            catch (Exception) { }
            // Options get their shutdown notice with false, unlike the reload path, which passes
            // true. The clock and logger stop after that, so later disposal errors here are not
            // logged.
            OptionsManagement.GetInstance.FireShutdown(false);
            ClockGenerator.GetInstance.Stop();
            Logger.Instance.Close(true);

            // The MSR simulation is closed only in debug versions.
            if (OptionsManagement.GetInstance.IsDebugVersion)
            {
                MSRSimulation.Instance.Close();
            }

            try
            {
                if (MSRInterface.GetInstance != null)
                {
                    MSRInterface.GetInstance.DisposeDevice(true, false);
                }
            }
            catch (Exception) { }

            try
            {
                // InstanceCreated is checked so disposal never goes through GetInstance when no
                // instance was ever made.
                if (HBSInterface.InstanceCreated)
                {
                    HBSInterface.GetInstance.DisposeDevice();
                }
            }
            catch (Exception) { }
            
        }

#if LEGACY_VERSION // written for another version: FTMS, WifiControl, AirControl, ActivationControl ... stand nowhere
        private async Task MyInit()
        {
            // The FTMS login is tried only when ParaControl is on, FTMS is enabled and profile
            // transfer is Active. A failed login shows an 8-second popup, and startup continues.
            if (
                MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsParaControl()
                && MCU_VI.Logic.Service.OptionsManagement.GetInstance.FTMS.Value
                && MCU_VI.Logic.Service.OptionsManagement.GetInstance.FTMS_TransferProfiles.Value == FTMSTransferMode.Active
            )
            {
                if (!http.Instance.Init(FTMS_Manager.Instance.URL, "/Port80/json=auth_session", FTMS_Manager.Instance.Login, FTMS_Manager.Instance.Pass, FTMS_Manager.Instance.Cookie, 80))
                {
                    SetShortPopup(GuiHelper.GetString("FTMSLoginFail"), 8, false);
                }
            }
            
            

            MyShutdownPopup = new RestartOrShutdown();
            // On reload, the configured executable is started before this instance shuts down.
            // Options then get their shutdown notice with true.
            MyShutdownPopup.Reload += (osender, oe) =>
            {
                Instance_ShutdownSetVisibility(false);
                SetScreenSaverVisible(true, true);
                ProtocolManagement.Instance.StopMCU5();
                Process.Start(((OptionFile)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ApplicationExecutable_150, typeof(OptionFile))).Value);
                OptionsManagement.GetInstance.FireShutdown(true);
                Shutdown();
            };
            // BeforeShutdown runs before the screen is hidden and before GuestControl is asked to
            // shut the PC down.
            MyShutdownPopup.Shutdown += (osender, oe) =>
            {
                BeforeShutdown();
                
                Instance_ShutdownSetVisibility(false);
                SetScreenSaverVisible(true, true);
                GuestControl.Instance.ShutdownPC();

                Shutdown();

            };



            MyRibbon.SetWifiLevel(WifiControl.Instance.InterfaceState, WifiControl.Instance.CurrentWifiPower);

            MySplashCanBeRemoved = true;

            MySafetyNotes = new SafetyNotes();
            MyMainMenu = new MainMenu();

            // Awaiting here yields to the dispatcher. The event subscriptions further down come
            // after every popup is built, so handlers such as GetInstance_StartProfileIn never
            // find these fields null.
            await MyMainMenu.InitMenuAsync();
            MyCountdownStartProfile = new Countdown();
            MyErrorHistoryPopup = new ErrorHistory();
            MyEnterID = new EnterID();
            MyMainMenu.UnLockFullMenu();
            MyRun = new Run();
            
            MySummary = new GUI.Screens.Summary.Summary();
            
            MySettings = new QuickSettings();
            MyEmergencyStop = new EmergencyStop();
            MyShutdown = new Shutdown();
            MyEnterLockPinCode = new InputNewValueBase();
            MyEnterLockPinCode.SetTitle(GuiHelper.GetString("EnterPinCode"), GuiHelper.GetString("Send"));
            MyEnterLockPinCode.RoundCorners();
            MyInputNewSpeed = new InputNewSpeed();
            MyInputNewSpeed.SetTitle(GuiHelper.GetString("EnterSpeed") + " " + GuiHelper.GetSpeedUnitStringFull(OptionsManagement.GetInstance.IsStandardUnit_km), GuiHelper.GetString("Set"));
            MyInputNewSpeed.RoundCorners();
            // The incline dialog reuses the InputNewSpeed control, with an incline title and
            // percent unit.
            MyInputNewElevation = new InputNewSpeed();
            MyInputNewElevation.SetTitle(GuiHelper.GetString("EnterIncline") + " " + GuiHelper.GetString("InclinePercent"), GuiHelper.GetString("Set"));
            MyInputNewElevation.RoundCorners();
            MyInputNewElevationRAW = new InputNewValueBase();
            MyInputNewElevationRAW.SetTitle(GuiHelper.GetString("EnterInclineRaw"), GuiHelper.GetString("Set"));
            MyInputNewElevationRAW.RoundCorners();
            MyEnterHeartRate = new EnterHeartRate();
            MyEnterWeight = new EnterWeight();
            MyWifiSettings = new WifiSettings();
            CurrentSelectedProfileToStart = new ProfileToStart();
            MyAllowPerturbation = new AllowPerturbation();
            MyPerturbationWarning = new PerturbationWarning();
            MyChangeRunningDirection = new ChangeRunningDirection();
            MyErrorScreen = new ErrorScreen();
            MyOverAndOut = new OverAndOut();
            // The service screen is an ErrorScreen shown with an orange brush.
            MyServiceScreen = new ErrorScreen("Service", Brushes.Orange);
            MySelectProfile = new SelectProfile();
            MySelectCardio = new SelectCardio();
            MyFTMS = new FTMSSettings();
            MySelectHeartRateSource = new SelectHeartrateSource();
            MyHelp = new GUI.Screens.Help.Help();
            MyStartBurnIn = new StartBurnIn();
            MyStatusBar = new StatusBar();
            MyPC6Standby = new PC6Standby();
            




            MyMainMenu.ShowDebugTempRunning += (s, e) =>
            {
                GuiState.TheInstance.CurrentState = State.DebugTemp_Running;
            };
            

            NFC.Instance.NewRFID += Instance_NewRFID;

            // Children of the same Grid with equal ZIndex are drawn in the order added, so popups
            // added later cover earlier ones when both are visible.
            Popups.Children.Add(MyMainMenu);
            Popups.Children.Add(MyCountdownStartProfile);
            Popups.Children.Add(MyErrorHistoryPopup);
            Popups.Children.Add(MyEnterID);
            Popups.Children.Add(MyRun);
            Popups.Children.Add(MySummary);
            Popups.Children.Add(MySettings);
            Popups.Children.Add(MyEmergencyStop);
            Popups.Children.Add(MyShutdown);
            Popups.Children.Add(MyInputNewSpeed);
            Popups.Children.Add(MyInputNewElevation);
            Popups.Children.Add(MyInputNewElevationRAW);
            Popups.Children.Add(MyEnterLockPinCode);
            Popups.Children.Add(MyEnterHeartRate);
            Popups.Children.Add(MyEnterWeight);
            Popups.Children.Add(MyWifiSettings);
            Popups.Children.Add(MyAllowPerturbation);
            Popups.Children.Add(MyPerturbationWarning);
            Popups.Children.Add(MyChangeRunningDirection);
            Popups.Children.Add(MyErrorScreen);
            Popups.Children.Add(MyOverAndOut);
            Popups.Children.Add(MyServiceScreen);
            Popups.Children.Add(MySelectProfile);
            Popups.Children.Add(MySelectCardio);
            Popups.Children.Add(MyFTMS);
            Popups.Children.Add(MySelectHeartRateSource);
            Popups.Children.Add(MyHelp);
            Popups.Children.Add(MyStartBurnIn);
            Popups.Children.Add(MyPC6Standby);

            MyMainMenu.ShowSafety += new EventHandler(MyMainMenu_ShowSafety);

            MyPersonalisation = new Personalisation();

            MyPositionControlSettings = new PositionControlSettings();
            MyPositionControlSettings.Done += MyPositionControlSettings_Done;
            Popups.Children.Add(MyPositionControlSettings);

            MyOptionsSettings = new GUI.Screens.OptionSettings.OptionSettings();
            MyMCU5OptionsSettings = new GUI.Screens.OptionSettings.MCU5.MCU5OptionSettings();
            MyMCU5OptionsSettings.Done += (o, oe) => { RemovePopup(MyMCU5OptionsSettings); };

            Popups.Children.Add(MyMCU5OptionsSettings);
            MySelectSelfCheck = new SelectSelfcheck();
            MySelectSelfCheck.Done += MySelectSelfCheck_Done;
            MySelectSelfCheck.ShowDisplayTest += MySelectSelfCheck_ShowDisplayTest;
            MySelfCheck = new GUI.Screens.SelfChecks.GUI.SelfCheck();
            Popups.Children.Add(MySelfCheck);
            MySelfCheck.FullScreenChanged += MySelfCheck_FullScreenChanged;

            Popups.Children.Add(MyOptionsSettings);
            Popups.Children.Add(MySelectSelfCheck);
            MyHydraulicOptions = new GUI.Screens.OptionSettings.HydraulicSettings();
            MyHydraulicOptions.Close += (o, oe) => { RemovePopup(MyHydraulicOptions); };
            Popups.Children.Add(MyHydraulicOptions);

            MyConvertProfile = new ConvertProfile();
            MyConvertProfile.Close += (o, oe) => { RemovePopup(MyConvertProfile); };
            MyAllowExternalControl = new AllowExternalControl();
            EnterPasswordServiceInterval = new GUI.Screens.OptionSettings.OptionStringValue(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ServiceIntervall_155, typeof(OptionInt)) as OptionInt, false);
            EnterPasswordServiceInterval.SetTitle(GuiHelper.GetString("ServiceInterval"));

            MyServiceView = new ServiceView();

            MyLockScreen = new TreadmillLocked();

            
            AirControl.Instance.AirconPcState += AirControl_AirconChanged;

            MySettingsView = new GUI.Screens.Settings.Settings();
            // Power changes made in the service view are forwarded to the settings view's handler.
            MyServiceView.PowerChanged += MySettingsView.MyPower_ValueChanged;
            ProtocolConverterManagement.Instance.Changed += Instance_LDRPlusChanged;

            MySoftwareUpdateView = new GUI.Screens.Update.SoftwareUpdate();

            MySelectSelfCheck.SelfChecksUpdated += MySettingsView_SelfChecksUpdated;


            SendGUIFeatures();
            OptionsManagement.GetInstance.SelfcheckOptionChanged += GetInstance_SelfcheckOptionChanged;


            MyMainMenu.ShowSettingView += new EventHandler(MyMainMenu_ShowSettingView);
            MySettings.ShowSettingView += new EventHandler(MyMainMenu_ShowSettingView);
            MyRibbon.Init(MainContent);
            MyRibbon.NextProfile += MyMainMenu_NextProfile;



            MyMainMenu.ServiceIntervallNotOk += new EventHandler(MyMainMenu_ServiceIntervallNotOk);
            Popups.Children.Remove(MyHelp);
            MainContent.Children.Add(MyHelp);

            MyPersonalisation.Done += MyPersonalisation_Done;


            MySettingsView.ShowServiceChecks += MySettingsView_ShowServiceChecks;
            MySettingsView.ShowInstalledUpgrades += MySettingsView_ShowInstalledUpgrades;
            MySettingsView.ShowAllTimeWorkoutLogs += MySettingsView_ShowAllTimeWorkoutLogs;
            NewExtProfile.ProfileToStartCancel += NewExtProfile_ProfileToStartCancel;

            MyInstalledUpgrades = new InstalledUpgrades();
            MyInstalledUpgrades.Done += MyInstalledUpgrades_Done;
            MyAllTimeWorkoutLogs = new AllTimeWorkoutLog();
            MyAllTimeWorkoutLogs.Done += MyAllTimeWorkoutLogs_Done;

            RMControl.GetInstance.RMCalibrationDone += GetInstance_RMCalibrationDone;
            Instance.LockLocked += Instance_LockLocked;
            Instance.LockRemoved += Instance_LockRemoved;
            Instance.ForceUnlock += Instance_ForceUnlock;
            Instance.ForceService += Instance_ForceService;

            NewExtProfile.PermissionProfileSelected += NewExtProfile_PermissionProfileSelected;
            NewExtRequestPermission.RequestPermission += NewExtRequestPermission_RequestPermission;
            GuestControl.Instance.GuestChanged += GuestControl_GuestChanged;

            

            // The run-count checkbox and the shutdown button are enabled only on an activated
            // unit.
            if (ActivationControl.GetInstance.IsActivated == ActivationControl.ActivationFlag.ACTIVATED)
            {
                MySettingsView.EnableRunCountCheckbox(true);
                MySettingsView.EnableShutdownButton(true);
            }

            NewExtProfile.BodyWeightValuePressed += NewExtProfile_BodyWeightValuePressed;
            NewExtProfile.HeartRateValuePressed += NewExtProfile_HeartRateValuePressed;
            ClockGenerator.GetInstance.NewClockTickOneSecond += GetInstance_NewClockTickOneSecond;
            ErrorManagement.GetInstance.ErrorInformationEvent += GetInstance_ErrorInformationEvent;
            Instance.PerturbationRequested += Instance_PerturbationRequested;
            Instance.HighAccelerationRequested += Instance_HighAccelerationRequested;
            RMControl.GetInstance.NewTargetValueCountdown += GetInstance_NewTargetValueCountdown;
            LogicCountdown.CountdownChanged += LogicCountdown_CountdownChanged;
            BasicControl.GetInstance.StartProfileIn += GetInstance_StartProfileIn;

            MyMainMenu.ShowInterval += MyMainMenu_ShowInterval;
            MySettingsView.ShowPositionControlSettings += MySettingsView_ShowPositionControlSettings;

            MySelfCheck.Handle_ExitButton += (s, args) => GuiState.TheInstance.GoBack();
            GuiState.TheInstance.GuiStateChanged += GuiState_GuiStateChanged;

            MyShutdownPopup.Close += MyShutdownPopup_Close;

            MyPersonalisation.EnableSimulation();

            MyMCU5OptionsSettings.ValueChanged += (s, e) => { SetOptionStandbyComboBoxItemSource(); };
            MyHelp.HideHelp += MyHelp_HideHelp;
            // These replacement values are handed to the help texts as a list. The last entry
            // joins the high and low motor temperature limits, for example 80 and 70 become
            // "80/70°C".
            MyHelp.SetStringReplaceValues = new List<string>()
            {
                OptionsManagement.SoftwareVersion,
                GuiHelper.GetString("slugtext"),
                OptionsManagement.GetInstance.IsStandardUnit_km? GuiHelper.GetString("In-Km") : GuiHelper.GetString("In-Miles"),
                OptionsManagement.GetInstance.IsStandardUnit_km? GuiHelper.GetString("Out-Km") : GuiHelper.GetString("Out-Miles"),
                OptionsManagement.GetInstance.IsStandardUnit_km? (GuiHelper.GetString("kmh-short") + "<br>" + GuiHelper.GetString("Hydraulic_Incline_Line_1p5")) : (GuiHelper.GetString("mph-short") + "<br>" + GuiHelper.GetString("Hydraulic_Incline_Line_1p5")),
                GuiHelper.GetString("Hydraulic_Incline_Line_15"),
                GuiHelper.GetString("Hydraulic_Incline_Line_1"),
                GuiHelper.GetString("Hydraulic_Incline_Line_0p5"),
                ((Temperature)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_MotorHighTemperatureLimit_132, typeof(Temperature))).Value.ToString() + "/" +((Temperature)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_MotorLowTemperatureLimit_133, typeof(Temperature))).Value.ToString() + "°C"
            };
            MyPersonalisation.Done += MyPersonalisation_Done1;
            MyMCU5OptionsSettings.RequestShutdown += MyMCU5OptionsSettings_RequestShutdown;
            // Startup popups are set only after every control and handler exists.
            SetStartupPopups();

            MyStatusBar.ShowBar += MyStatusBar_ShowBar;

            ShutdownControl.GetInstance.CancelMoveToPowerSave += GetInstance_CancelMoveToPowerSave;
            ShutdownControl.GetInstance.Move += GetInstance_Move;
            MySettingsView.ShowLanguageInfo += MySettingsView_ShowLanguageInfo;
            MyStartBurnIn.BurnInRequest += MyStartBurnIn_BurnInRequest;
            MyStartBurnIn.BurnInFakeRequest += MyStartBurnIn_BurnInFakeRequest;
            OptionsManagement.GetInstance.IsAboutToShutdown += GetInstance_IsAboutToShutdown;


            MyAllowPerturbation.Init();

            MyErrorHistoryPopup.ShowCCPopup += MyErrorHistoryPopup_ShowCCPopup;
            MyErrorHistoryPopup.ShowEelPopup += MyErrorHistoryPopup_ShowEelPopup;

            MySettingsView.PowerUnitChanged += MyMainMenu.MyPowerUnitChanged;
            MySettingsView.SpeedUnitChanged += MyMainMenu.MySpeedUnitChanged;
            MySettingsView.InclineUnitChanged += MyMainMenu.MyInclineUnitChanged;

            MyRibbon.InclineUnitChanged += MyMainMenu.MyInclineUnitChanged;
            MyRibbon.SpeedUnitChanged += MyMainMenu.MySpeedUnitChanged;

            NewExtRequestPermission.CancelRequestPermission += NewExtRequestPermission_CancelRequestPermission;

            MyAllowExternalControl.SelectProfileManual += MyAllowExternalControl_SelectProfileManual;
            MyAllowExternalControl.DoShowIDPopup += MyAllowExternalControl_DoShowIDPopup;
            MyAllowExternalControl.SelectProfileRFID += MyAllowExternalControl_SelectProfileRFID;

            // With the remote lock option off, the broadcast starts and reports Locked and PC7
            // heart rate is switched on. With it on, the status is Unlocked and nothing is
            // broadcast.
            if (!((Logic.Service.OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_LockRemoteTerminal_152, typeof(Logic.Service.OptionBool))).Value)
            {
                UDPBroadcast.Instance.LockStatus = Logic.Control.MSR.Remote.MSRRemote.LockControl.Locked;
                PC7Control.GetInstance.RunningPC7HR = true;
                UDPBroadcast.Instance.Start();
            }
            else
            {
                UDPBroadcast.Instance.LockStatus = Logic.Control.MSR.Remote.MSRRemote.LockControl.Unlocked;
            }

            // MySelectCardio is initialised last, after the remote lock state and broadcast are
            // settled.
            MySelectCardio.Init();
        }
#endif

        private void Instance_HighAccelerationRequested(object sender, PerturbationRequestEventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                MyPerturbationWarning.SetID(e.ID, true);
                AddPopup(MyPerturbationWarning);
            }, DispatcherPriority.Normal);
        }

        private void Instance_NewRFID(object sender, RFIDChangedEventArgs e)
        {
            // In standby, a non-empty RFID wakes the device, and a failed wake-up is dropped. An
            // empty ID, or any ID when not in standby, only hides the screensaver.
            if (MSRInterface.GetInstance.CurrentPowerState == PowerStateEventArgs.StateEnum.Standby && e.ID != "")
            {
                try
                {
                    MSRInterface.GetInstance.WakeUp(true);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                SetScreenSaverVisible(false);
            }
        }

        private void SetStartupPopups()
        {
            // Each boot flag is tested on its own, so after an image update and a GUI update, both
            // messages are set with 40 seconds each.
            if ((OptionsManagement.BootInfo & BootInfoLog.WasPE) == BootInfoLog.WasPE)
            {
                SetShortPopup(GuiHelper.GetString("FirstBootAfterImageUpdate") + " " + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ImageVersion_004, typeof(OptionString))).Value, 40);
            }
            if ((OptionsManagement.BootInfo & BootInfoLog.GUIUpdate) == BootInfoLog.GUIUpdate)
            {
                SetShortPopup(GuiHelper.GetString("FirstBootAfterSWUpdate") + " " + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001, typeof(OptionString))).Value, 40);
            }
        }

        private void MySelfCheck_FullScreenChanged(object sender, EventArgs e)
        {
            // Outside full screen, the self-check sits 100 below the top and is 669 high. In full
            // screen it starts at the top and is 800 high. The width is always 1280.
            MySelfCheck.Margin = new Thickness(0, MySelfCheck.FullScreenNeeded ? 0 : 100, 0, 0);
            MySelfCheck.Height = MySelfCheck.FullScreenNeeded ? 800 : 669;
            MySelfCheck.HorizontalAlignment = HorizontalAlignment.Stretch;
            MySelfCheck.VerticalAlignment = VerticalAlignment.Stretch;
            MySelfCheck.Width = 1280;
        }

        private void MySelectSelfCheck_ShowDisplayTest(object sender, EventArgs e)
        {
            // The self-check screen opens only when at least one check is selected.
            if (SelfCheckManagement.Instance.ChecksToDo.Count == 0)
            {
                SetShortPopup(GuiHelper.GetString("SelectAtLeastOne"), 4);
                return;
            }
            GuiState.TheInstance.CurrentState = MCU_VI.GUI.State.SelfCheck;
        }

        private void MySelectSelfCheck_Done(object sender, EventArgs e)
        {
            GuiState.TheInstance.GoBack();
        }

        private void MySettingsView_ShowServiceChecks(object sender, EventArgs e)
        {
            GuiState.TheInstance.CurrentState = MCU_VI.GUI.State.SelectSelfChecks;
        }

        private void Instance_LockRemoved(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                RemovePopup(MyLockScreen);
                MyRibbon.Visibility = Visibility.Visible;
            });
        }

        private void MyAllTimeWorkoutLogs_Done(object sender, EventArgs e)
        {
            RemovePopup(MyAllTimeWorkoutLogs);
        }

        private void MySettingsView_ShowAllTimeWorkoutLogs(object sender, EventArgs e)
        {
            AddPopup(MyAllTimeWorkoutLogs);
            // Reset is called after the popup is added, so the log is refreshed on every opening.
            MyAllTimeWorkoutLogs.Reset();
        }

        private void MyInstalledUpgrades_Done(object sender, EventArgs e)
        {
            RemovePopup(MyInstalledUpgrades);
        }

        private void MySettingsView_ShowInstalledUpgrades(object sender, EventArgs e)
        {
            AddPopup(MyInstalledUpgrades);
        }

        private void MyEnterID_Done(object sender, EventArgs e)
        {
            RemovePopup(MyEnterID);
        }

        private void MyRibbon_IDClicked(object sender, EventArgs e)
        {
            MyEnterID.Reset();
            AddPopup(MyEnterID);
        }

        /// <summary>
        /// The debug window is built and shown only for elevator type selection 0x10, and v stays
        /// null otherwise. Closing the main window also closes it.
        /// </summary>
        private static void ShowHydraulikDebug(Window w, out HydraulicDebugView v)
        {
            v = null;
            if (OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_ElevatorType_123) == 0x10)
            {
                v = new HydraulicDebugView();
                v.Init();
                w.Content = v;
                w.Height = 600;
                w.Width = 450;
                w.Title = "Hydraulik Simulation";
                w.Topmost = true;
                w.Show();
                App.Current.MainWindow.Closing += (s, e) =>
                {
                    w.Close();
                };
            }
        }

        private void MyPositionControlSettings_Done(object sender, EventArgs e)
        {
            // Hit testing on Popups is switched on when these settings open and off again here
            // when they close.
            Popups.IsHitTestVisible = false;
            RemovePopup(MyPositionControlSettings);
            MCU_VI.Logic.Control.Treadmill.PositionControl.PositionControl.Instance.Save();
        }

        private void MySettingsView_ShowPositionControlSettings(object sender, EventArgs e)
        {
            Popups.IsHitTestVisible = true;
            MyPositionControlSettings.Reset();
            AddPopup(MyPositionControlSettings);
        }
    }
}
