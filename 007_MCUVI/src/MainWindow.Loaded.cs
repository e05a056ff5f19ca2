using MCU_VI.GUI;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Popups;
using MCU_VI.GUI.Screens;
using MCU_VI.GUI.Screens.OptionSettings;
using MCU_VI.GUI.Screens.OptionSettings.MCU5;
using MCU_VI.GUI.Screens.ProfileSelection;
using MCU_VI.GUI.Screens.SelfChecks.GUI;
using MCU_VI.GUI.Screens.Selfchecks;
using MCU_VI.GUI.Screens.Settings;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.Protocols.External;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.HeartRate.BLED112;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Windows.Devices.Enumeration;
using XDOP.Core;
using static MCU_VI.Logic.Service.ErrorManagement;

namespace MCU_VI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
	{
		#region public methods / event handler

		/// <summary>
		/// This is the startup sequence for the window. OptionsManagement.Init is awaited before
		/// any option is read, because every IsParaControl, IsUT and IsNUC1 branch below depends on
		/// the loaded options. Each awaited Task.Delay(100) hands the dispatcher back for 100 ms,
		/// so rendering and input such as the splash animation can run between construction steps.
		/// </summary>
		private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                RemoteControl.Instance.StartConnecting();

                MyOverAndOut = new OverAndOut();

				ErrorManagement.GetInstance.Init();

				// All option-dependent branches in this method run after this await.
				await OptionsManagement.GetInstance.Init();

#if LEGACY_VERSION // written for another version: USBDeviceWatcher stands nowhere and nothing reads it
                // The USB device watcher is skipped on NUC1.
                if (!OptionsManagement.GetInstance.IsNUC1)
				{
					USBDeviceWatcher.Instance.Start();
				}
#endif

                // The info texts are loaded only in para-control mode. The load runs off the UI
                // thread, and the await keeps it ahead of the steps below.
                if (OptionsManagement.GetInstance.IsParaControl())
                {
                    await Task.Run(() =>
                    {
                        ErrorManagement.GetInstance.InitInfoTexts();
                    });
                }

                await Task.Run(() => { Logic.Service.MCU5.OptionsManagementMCU5.GetInstance.Init(); });

				Screenshot.Instance.Done += Screenshot_Done;

				OptionsManagement.GetInstance.OptionsChangedFromPC6 += GetInstance_OptionsChangedFromPC6;

				// The log is opened before the first Logger.Log call below, so the start message
				// goes to an open log.
				await Task.Run(() => { Logger.Instance.Open(); });
				Logger.Instance.LogDisplayString += Instance_LogDisplayString;

                // para stays Off if IsParaControl throws. The value is only used as text in the
                // start message.
                OptionsManagement.ParaControlMode para = OptionsManagement.ParaControlMode.Off;
                try
                {
                    para = OptionsManagement.GetInstance.IsParaControl() ? OptionsManagement.ParaControlMode.pc6 : OptionsManagement.ParaControlMode.Off;
                }
                catch (Exception ex)
                {

                }
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Software started! (" + OptionsManagement.SoftwareVersion + " build date: " + BuildSettings.GetBuildDate() + "), running on UT: " + App.IsUT + ", MSR Version: " +  MSRInterfaceLib.Common.Version+ ", XDOP Version: " + XDOP.Core.Core.Version+ ", type setting: "+ para.ToString());

                Sounds.Instance.Init();
                DisplayOptionsManagement.GetInstance.CurrentSoundVolumeChanged += DisplayOptionsManagment_CurrentSoundVolumeChanged;
				// Subscribing does not replay the current value, so the handler is invoked once to
				// apply the present volume.
				DisplayOptionsManagment_CurrentSoundVolumeChanged(this, new EventArgs());

				Sounds.Instance.StartupFinished += Instance_StartupFinished;
				DisplayOptionsManagement.GetInstance.Load();

                MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
                // The handler is called once with the current instance as both old and new, so the
                // window attaches to the instance that already exists.
                MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));

                RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
                // This is the same one-time call for the RM control instance.
                RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(RMControl.GetInstance, RMControl.GetInstance));

                // Most popups below are built for this 1280 px width.
                this.Width = 1280;

                await Task.Delay(100);

                if (OptionsManagement.GetInstance.IsParaControl(true))
                {
                    // In para-control mode the height is 1280 - 340 = 940 px instead of 800 px,
                    // leaving room for the on-screen keyboard added further down.
                    this.Height = 1280 - 340;
                }
                else
                {
                    this.Height = 800;
                }

                MySplash.StartAnimation();

                if (OptionsManagement.GetInstance.IsParaControl())
                {
                    // The last para-control connection type picks the heart-rate interface. Index
                    // 4 selects coscomv4, index 5 selects ergoline, and every other index selects
                    // the remote instance.
                    if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection))).SelectedIndex == 4)
                    {
                        HBSInterface.SetActiveInstance(HBSInterface.InstanceType.coscomv4);
                    }
                    else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection))).SelectedIndex == 5)
                    {
                        HBSInterface.SetActiveInstance(HBSInterface.InstanceType.ergoline);
                    }
                    else
                    {
                        HBSInterface.SetActiveInstance(HBSInterface.InstanceType.Remote);
                    }
                }

                if (OptionsManagement.IsBicycleErgometer)
                {
                    // The para-control branch above may already have created the heart-rate
                    // base-unit interface. In that case it is kept, and Basic_Operation_Mode_997
                    // is only consulted when nothing was created yet. Value 4 selects ergoline;
                    // any other value selects coscomv4.
                    if (!HBSInterface.InstanceCreated)
                    {
                        // create / set as active instance
                        HBSInterface.SetActiveInstance(OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_Operation_Mode_997) == 4 ? HBSInterface.InstanceType.ergoline : HBSInterface.InstanceType.coscomv4);
                    }

                    HBSInterface.Instance.InvalidHBSVersion += HBSInterface_InvalidHBSVersion;
                }


                if (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT)
				{
					MSRMini.GetInstance.PowerStateChanged += MSRMini_PowerStateChanged;
					MSRMini.GetInstance.DisplayBrightnessChanged += MSRInterface_DisplayBrightnessChanged;
				}

				ClockGenerator.GetInstance.ToSlowChanged += GetInstance_ToSlowChanged;

#if LEGACY_VERSION // written for another version: USBWatcher stands nowhere and nothing reads it
				// USBWatcher is started only when IsParaControl(true) is false. This is separate
				// from the USBDeviceWatcher check above, which depends on IsNUC1.
				if (!OptionsManagement.GetInstance.IsParaControl(true))
				{
					USBWatcher.GetInstance.StartWatcherUSB();
				}
#endif

				DisplayOptionsManagement.GetInstance.LanguageChanged += DisplayOptions_LanguageChanged;

				jalveFen.StaticElvoliaV4Texts.InitDescriptions(true);

				((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_LockRemoteTerminal_152, typeof(OptionBool))).ValueChanged += (object o, EventArgs args) =>
				{
                    // Turning the remote-terminal lock off creates the para-control server, but
                    // only when IsParaControl(false) is false. Turning it on destroys the PC6 TCP
                    // listeners. Both run on the thread pool, so the option change does not wait
                    // for them.
                    if (!((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_LockRemoteTerminal_152, typeof(OptionBool))).Value)
                    {
                        Task.Run(() =>
                        {
                            if (!OptionsManagement.GetInstance.IsParaControl(false))
                            {
                                // Wird für Feature "Remote Kommando" im alten Modus benötigt
                                ProtocolManagement.Instance.CreateParaControlServer();
                            }
                        });
                    }
                    else
                    {
                        Task.Run(async () =>
                        {
							ProtocolManagement.Instance.DestroyPC6TCPListeners();
                        });
                    }
				};

                // This call is not awaited, so startup continues while it waits for the antenna.
                Task.Run(InitNFC);

				OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_NFCLocked_226, typeof(OptionBool)).ValueChanged += NFCLocked_ValueChanged;

				await Task.Delay(100);

				#region Init GUI

				MyStatusBar = new GUI.Controls.StatusBar();
				MyStatusBar.VerticalAlignment = VerticalAlignment.Top;
				// With hit testing off, touches pass through the status bar to the controls
				// beneath it.
				MyStatusBar.IsHitTestVisible = false;
				this.MainGrid.Children.Add(MyStatusBar);

				MyAllowExternalControl = new AllowExternalControl();
				MyAllowExternalControl.Done += MyAllowExternalControl_Done;

				// The handler is attached before ProtocolManagement.InitInstance runs below.
				ProtocolManagement.Instance.ExternalProtocolCreated += ProtocolManagement_ExternalProtocolCreated1;

				if (OptionsManagement.GetInstance.IsUT)
                {
                    ((MSRMini)MSRMini.GetInstance).Create();
                }

				// Protocol management is initialised only when IsParaControl(false) is false.
				if (!OptionsManagement.GetInstance.IsParaControl(false))
				{
					ProtocolManagement.InitInstance();
				}

				MyRibbon = new GUI.Controls.Ribbon();
				MyRibbon.Margin = new System.Windows.Thickness(0, 32, 0, 0);
				MyRibbon.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // The ribbon is likewise transparent to hit tests.
                MyRibbon.IsHitTestVisible = false;
				MainGrid.Children.Add(MyRibbon);

				#region Parameter Ribbon

				// Parameterdisplay und RibbonButtons bilden zusammen das obere Display
				ParameterDisplaySpeed = new ParameterDisplay();
                ParameterDisplaySpeed.CurrentParameter = OptionsManagement.IsBicycleErgometer ? ParameterDisplay.ParameterEnum.Power : ParameterDisplay.ParameterEnum.Speed;
                ParameterDisplaySpeed.Background = (ImageBrush)Resources["bgSpeed"];
				
				await Task.Delay(100);
				ParameterDisplayHeartRate = new ParameterDisplay();
				ParameterDisplayHeartRate.CurrentParameter = ParameterDisplay.ParameterEnum.HeartRate;
				ParameterDisplayHeartRate.Background = (ImageBrush)Resources["bgHeart"];
				ParameterDisplayHeartRate.Margin = new System.Windows.Thickness(11, 0, 11, 0);

				MyEnterLockPinCode = new InputNewValueBase();
				MyEnterLockPinCode.Apply += MyEnterLockPinCode_Apply;
				MyEnterLockPinCode.AbortInput += MyEnterLockPinCode_AbortInput;

				// Position control is initialised on the thread pool and not awaited. Later steps
				// do not wait for it.
				Task.Run(() => { Logic.Control.Treadmill.PositionControl.PositionControl.Instance.Init(); });

				await Task.Delay(100);

				ParameterDisplayElevation = new ParameterDisplay();
                ParameterDisplayElevation.CurrentParameter = OptionsManagement.IsBicycleErgometer ? ParameterDisplay.ParameterEnum.Cadence :
					OptionsManagement.IsLadderErgometer ? ParameterDisplay.ParameterEnum.RampAngle : ParameterDisplay.ParameterEnum.Elevation;
				ParameterDisplayElevation.Background = (ImageBrush)Resources["bgElevation"];

				ParameterRibbon.Children.Add(ParameterDisplaySpeed);
				ParameterRibbon.Children.Add(ParameterDisplayHeartRate);
				ParameterRibbon.Children.Add(ParameterDisplayElevation);

				lock (GuiHelper.HoverElementLock)
					GuiHelper.HoverElement = Hover;

				// From here on, unhandled dispatcher exceptions go to this handler. That includes
				// a startup failure rethrown from the catch at the end of this method, but only if
				// the failure happens after this point.
				Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

				EnterPasswordServiceInterval = new OptionStringValue();
				EnterPasswordServiceInterval.Margin = new System.Windows.Thickness(0, 80, 0, 0);
				EnterPasswordServiceInterval.IsHitTestVisible = false;
				EnterPasswordServiceInterval.Apply += EnterPassword_Apply;
				EnterPasswordServiceInterval.AbortInput += EnterPassword_AbortInput;
				EnterPasswordServiceInterval.SetPasswordMode(OptionsManagement.PasswortMode.Manufacturer, "");

				// The three personalisation passwords are initialised off the UI thread, and the
				// await keeps this ahead of the remaining setup.
				await Task.Run(() =>
				{
					PersonalisationSettings.Init(PersonalisationSettings.CustomPWEnum.Pertrubation);
					PersonalisationSettings.Init(PersonalisationSettings.CustomPWEnum.Unlock);
					PersonalisationSettings.Init(PersonalisationSettings.CustomPWEnum.Owner);
				});

				await Task.Delay(100);

				NewExtRequestPermission.Done += Instance_NewExtRequestPermission;
				NewExtProfile.Abort += Instance_NewExtProfile;

				await Task.Delay(100);
				NewExtProfile.Start += Instance_NewExtProfileStart;

				Print.Instance.ChangeVisualTree += Print_ChangeVisualTree;

				ErrorManagement.GetInstance.ShowElevationSystemNotReferencedErrorPopup += GetInstance_ShowElevationSystemNotReferencedErrorPopup;
				#endregion

				MyEmergencyStop = new EmergencyStop();

				await Task.Delay(100);

				// These popups sit 80 px down and are 689 px high, so they end at 769 px, inside
				// the 800 px window height.
				MyInstalledUpgrades = new InstalledUpgrades()
				{
					Width = 1280,
					Height = 689,
					Margin = new System.Windows.Thickness(0, 80, 0, 0)
				};

				MyErrorHistoryPopup = new ErrorHistory()
				{
					Width = 1280,
					Height = 689,
					Margin = new System.Windows.Thickness(0, 80, 0, 0),
					Background = (SolidColorBrush)Application.Current.Resources["BlurBrush"]
				};

				MyAllTimeWorkoutLogs = new AllTimeWorkoutLog()
				{
					Width = 1280,
					Height = 689,
					Margin = new System.Windows.Thickness(0, 80, 0, 0),
					Background = (SolidColorBrush)Application.Current.Resources["BlurBrush"]
				};

				MySafetyNotes = new SafetyNotes();
				MyMainMenu = new MainMenu();
				MyCountdownStartProfile = new Countdown();
				ProfileManagement.Instance.Init();
				RMControl.GetInstance.Reset();
				MyRun = new Run();

				await Task.Delay(100);

				MyRun.ShowEnterRAWElevation += MyRun_ShowEnterRAWElevation;
                MyRun.ShowDebugPopup += MyRun_ShowDebugPopup;
                MySummary = GUI.Screens.Summary.Summary.Instance;
				MyEnterID = new EnterID();
				MySettings = new QuickSettings();
				MyShutdown = new Shutdown();
				MyInputNewSpeed = new InputNewSpeed();
				// The elevation entry reuses the speed input control. It is switched to elevation
				// mode further down, before its range is set.
				MyInputNewElevation = new InputNewSpeed();
				MyInputNewElevationRAW = new InputNewValueBase();
				MyEnterHeartRate = new EnterHeartRate();
				MyEnterWeight = new EnterWeight();
				MyWifiSettings = new WifiSettings();
				MyWifiSettings.Done += MyWifiSettings_Done;
				// On bicycle ergometers MyChangeRunningDirection is never created and stays null.
				if (!OptionsManagement.IsBicycleErgometer)
				{
					MyChangeRunningDirection = new ChangeRunningDirection();
					MyChangeRunningDirection.Done += MyChangeRunningDirection_Done;
				}
				MyErrorScreen = new GUI.Popups.ErrorScreen();

				await Task.Delay(100);

				MyServiceScreen = new GUI.Popups.ErrorScreen();

				MySelectProfile = new SelectProfile();
				MySelectCardio = new SelectCardio();

				MyFTMS = new FTMSSettings();

				MyAllowPerturbation = new AllowPerturbation();
				MyAllowPerturbation.Done += MyAllowPerturbation_Done;

				MyPerturbationWarning = new GUI.Controls.PerturbationWarning();
				MyPerturbationWarning.Margin = new System.Windows.Thickness(24, 90, 0, 0);
				MyPerturbationWarning.AbortPerturbation += MyPerturbationWarning_AbortPerturbation;
				MyPerturbationWarning.Accepted += MyPerturbationWarning_Accepted;

				MyAllTimeWorkoutLogs.Done += MyAllTimeWorkoutLogs_Done;
				MyInstalledUpgrades.Done += MyInstalledUpgrades_Done;
				MyErrorHistoryPopup.Done += MyErrorHistoryPopup_Done;
				MyStartBurnIn = new StartBurnIn();
				MyStartBurnIn.Abort += MyStartBurnIn_Abort;
				MyStartBurnIn.StartBurnInTest += MyStartBurnIn_StartBurnInTest;

				MyPositionControlSettings = new PositionControlSettings();
				MyPositionControlSettings.Done += MyPositionControlSettings_Done;

				await Task.Delay(100);

				MySelectHeartRateSource = new SelectHeartrateSource();

				#region Options

				MyOptionsSettings = new OptionSettings();
				MyOptionsSettings.BreakOut += MinimizeWindow;
				MyOptionsSettings.StartBurnInTest += MyOptionsSettings_StartBurnInTest;

				// MyMCU5OptionsSettings exists only in para-control mode, which is why its Done
				// subscription further down checks for null.
				if (OptionsManagement.GetInstance.IsParaControl())
				{
					MyMCU5OptionsSettings = new MCU5OptionSettings();
					MyMCU5OptionsSettings.ShowErrorPopup += MyMCU5OptionsSettings_ShowErrorPopup;
				}

				#endregion

				// We precreate the self check here to avoid time delays
				MySelfCheck = new SelfCheck();
				MySelfCheck.FullScreenChanged += MySelfCheck_FullScreenChanged;
				this.MySelfCheck.Margin = new Thickness(0, 100, 0, 0);
				this.MySelfCheck.VerticalAlignment = VerticalAlignment.Top;
				this.MySelfCheck.Done += MySelectSelfCheck_Done;

				MySelectSelfCheck = new SelectSelfcheck();
				MySelectSelfCheck.ShowDisplayTest += MySelectSelfCheck_ShowDisplayTest;
				MySelectSelfCheck.Done += MySelectSelfCheck_Done;

				MyPersonalisation = new Personalisation();
				MyPersonalisation.Done += MyPersonalisation_Done;

				MyServiceView = new ServiceView();
                MySettingsView = new Settings();

				MyConvertProfile = new ConvertProfile();

				MyExternalProtocolSettings = new GUI.Screens.Extern.ExternalProtocolSettings();
				MyExternalProtocolSettings.VerticalAlignment = VerticalAlignment.Top;

				MyShutdownPopup = new RestartOrShutdown();
				MyShutdownPopup.DoShutdown += MyShutdownPopup_DoShutdown;

				MyLockScreen = new GUI.Popups.TreadmillLocked();
				MyLockScreen.EnterPinCode += MyLockScreen_EnterPinCode;
				MyExternalProtocolSettings.Done += MyExternalProtocolSettings_Done;

				if (OptionsManagement.GetInstance.IsUT)
				{
					MSRMini.GetInstance.KeyChanged += ExternalKeysChanged;
					MSRMini.GetInstance.Shutdown += MSR_Shutdown;
					MSRMini.GetInstance.PowerStateChanged += MSRInterface_PowerStateChanged;
					MSRMini.GetInstance.EmergencyStopChanged += GetInstance_EmergencyStopChanged;
				}

				await Task.Delay(100);

                // The mode is set before SetRange below, so the range applies to elevation entry.
                MyInputNewElevation.SetMode(InputNewValueBase.Mode.Elevation);
				MyInputNewElevation.UnitString = ElevationValue.GetCurrentUnitString();
				MyInputNewElevation.Reset();

                MyInputNewElevationRAW.HeaderString = GuiHelper.GetString("EnterNewElevation");
				MyInputNewElevationRAW.UnitString = GuiHelper.GetString("Increment");
				MyInputNewElevationRAW.Reset();

                DisplayOptionsManagement.GetInstance.ElevationUnitChanged += DisplayOptionsManagement_ElevationUnitChanged;

                // MyPC6Standby is created only when IsParaControl(false) is true; otherwise it
                // stays null.
                if (OptionsManagement.GetInstance.IsParaControl(false))
                {
                    MyPC6Standby = new PC6Standby();
                }

                MyHelp.ViewDone += MyHelp_ViewDone;

				MyEnterID.Done += MyEnterID_Done;


				MySettings.Done += MySettings_Done;
				MySettings.ShowSafetyNotes += MySettings_ShowSafetyNotes;
				MyMainMenu.ShowSafetyNotes += MySettings_ShowSafetyNotes;
				MySafetyNotes.ShowSafetyNotes += MySettings_ShowSafetyNotes;

				await Task.Delay(100);

				MySettings.ShowService += MySettings_ShowService;

				BasicProfile.StartSpeedQuickStartChanged += ParameterDisplaySpeed_StartSpeedQuickstartChanged;
				GuiState.TheInstance.GuiStateChanged += GuiState_GuiStateChanged;

				await Task.Delay(100);
				SpeedLog.Instance.LogStateChanged += Instance_LogStateChanged;


                //State settings at first start
                if (!OptionsManagement.IsBicycleErgometer && ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_LockDevice_200, typeof(OptionBool))).Value && !OptionsManagement.GetInstance.IsParaControl(false))
                {
                    // The device starts locked, with the ribbon hidden, when all three hold: it is
                    // not a bicycle ergometer, Basic_LockDevice_200 is set, and
                    // IsParaControl(false) is false.
                    GuiState.TheInstance.CurrentState = State.TreadmillLocked;
                    MyRibbon.Visibility = Visibility.Hidden;
                }
                else if (!OptionsManagement.IsBicycleErgometer && ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_LockDevice_200, typeof(OptionBool))).Value && OptionsManagement.GetInstance.IsParaControl(false) && OptionsManagement.GetInstance.IsUT && ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection))).SelectedIndex == 0 && ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156, typeof(OptionBool))).Value)
                {
                    // In para-control mode the lock also applies at startup, but only on a UT
                    // whose last connection index is 0 and with IsLT set. Every other combination
                    // starts with the safety messages.
                    GuiState.TheInstance.CurrentState = State.TreadmillLocked;
                    MyRibbon.Visibility = Visibility.Hidden;
                }
                else
                {
                    GuiState.TheInstance.CurrentState = State.InitialSafetyMessages;
                } 
                

                // The current quick-stop and emergency-stop state is pushed once, so the display
                // matches the machine before the first change event arrives.
                MSRInterface_QuickStopsChanged(this, new QuickStopsEventArgs(MSRInterface.GetInstance.CurrentQuickStopAndEStop));

                await Task.Delay(100);

				MCU_VI.GUI.GuiState.TheInstance.ShowScreensaver += GuiState_ShowScreensaver;

				MyMainMenu.QuickStart_Clicked += MyMainMenu_QuickStart_Clicked;
				MyMainMenu.SelectProfile_Clicked += MyMainMenu_SelectProfile_Clicked;
				MyMainMenu.Cardio_Clicked += MyMainMenu_Cardio_Clicked;
				MyMainMenu.Power_Clicked += MyMainMenu_Power_Clicked;
				MyMainMenu.Torque_Clicked += MyMainMenu_Torque_Clicked;

				MyCountdownStartProfile.CountdownDone += MyCountdown_CountdownDone;

				await Task.Delay(100);

				MyRibbon.ShowSettings += MyRibbon_ShowSettings;
				MyRibbon.ShowRunningDirectionChange += MyRibbon_ShowRunningDirectionChange;
				MyRibbon.ShowEnterWeight += MyRibbon_ShowEnterWeight;
				MyRibbon.ShowExternalSettings += MyRibbon_ShowExternalSettings;
				MyRibbon.ShowErrors += MyRibbon_ShowErrors;
				MyRibbon.ShowHRSelection += MyRibbon_ShowHRSelection;
				MyRibbon.ShowService += MyRibbon_ShowService;
				MyRibbon.ShowHelp += MyRibbon_ShowHelp;
				MyRibbon.GoBackToRun += MyRibbon_GoBackToRun;
				MyRibbon.GoBack += MyRibbon_GoBack;
				MyRibbon.ModeClicked += MyRibbon_ModeClicked;
				MyRibbon.CameraClicked += MyRibbon_CameraClicked;
				MyRibbon.IDClicked += MyRibbon_IDClicked;

				ParameterDisplaySpeed.ShowNewParameterTarget += ParameterDisplay_ShowNewParameterTarget;

				await Task.Delay(100);
				ParameterDisplayHeartRate.ShowNewParameterTarget += ParameterDisplay_ShowNewParameterTarget;
				ParameterDisplayElevation.ShowNewParameterTarget += ParameterDisplay_ShowNewParameterTarget;

				DisplayOptionsManagement.GetInstance.SpeedUnitChanged += DisplayOptionsManagement_SpeedUnitChanged;


				MyInputNewSpeed.SetRange(OptionsManagement.GetInstance.MinSpeed, OptionsManagement.GetInstance.MaxSpeed);
				MyInputNewSpeed.Apply += MyInputNewSpeed_Apply;
				MyInputNewSpeed.AbortInput += MyInputNewSpeed_AbortInput;
				MyInputNewSpeed.UnitString = SpeedValue.GetCurrentUnitString();

				// The elevation range is given in the current display unit and rounded to two
				// decimals. For example, a maximum of 15.004 becomes 15.00.
				MyInputNewElevation.SetRange(Math.Round(OptionsManagement.GetInstance.MinElevation.GetValue(DisplayOptionsManagement.GetInstance.CurrentElevationUnit), 2), Math.Round(((OptionElevation)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).Value.GetValueForCurrentUnit(), 2));

				await Task.Delay(100);

                MyInputNewElevationRAW.MinValue = 0;
                // Raw elevation entry is bounded to 0–70000 increments, whatever display unit is
                // selected.
                MyInputNewElevationRAW.MaxValue = 70000;

                ((OptionElevation)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).ValueChanged += (o, args) =>
				{
					// The range is recomputed whenever the maximum elevation option changes.
					MyInputNewElevation.SetRange(Math.Round(OptionsManagement.GetInstance.MinElevation.GetValue(DisplayOptionsManagement.GetInstance.CurrentElevationUnit), 2), Math.Round(((OptionElevation)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).Value.GetValueForCurrentUnit(), 2));
				};

				MyInputNewElevation.Apply += MyInputNewElevation_Apply;
				MyInputNewElevation.AbortInput += MyInputNewElevation_AbortInput;

				MyInputNewElevationRAW.Apply += MyInputNewElevationRAW_Apply;
				MyInputNewElevationRAW.AbortInput += MyInputNewElevationRAW_AbortInput;

				MyEnterHeartRate.Apply += MyEnterHeartRate_Apply;
				MyEnterHeartRate.AbortInput += MyEnterHeartRate_AbortInput;

				MyEnterWeight.Apply += MyEnterWeight_Apply;
				MyEnterWeight.AbortInput += MyEnterWeight_AbortInput;

                MyErrorScreen.Done += MyErrorScreen_Done;
                MyErrorScreen.TryResetE160 += MyErrorScreen_TryResetE160;
				MyErrorScreen.GoToHydraulikErrors += MyErrorScreen_GoToHydraulikErrors;

				MyServiceScreen.Done += MyServiceScreen_Done;
				MyServiceScreen.GoToHydraulikErrors += MyServiceScreen_GoToHydraulikErrors;

				MySelectProfile.Abort += MySelectProfile_Abort;
				MySelectProfile.Start += MySelectProfile_Start;

				await Task.Delay(100);
				MySelectProfile.ShowDebugPopup += MySelectProfile_ShowDebugPopup;
				MySelectCardio.AbortCardio += AbortStartMode;
				MySelectCardio.ShowHRSelection += MyRibbon_ShowHRSelection;
				MySelectCardio.StartCardio += MySelectCardio_StartCardio;

				MySelectHeartRateSource.Done += MySelectHeartRateSource_Done;

				MyOptionsSettings.Done += MyOptionsSettings_Done;
				// MyMCU5OptionsSettings is null outside para-control mode.
				if (MyMCU5OptionsSettings != null)
				{
					MyMCU5OptionsSettings.Done += MyOptionsSettings_Done;
				}
				MyOptionsSettings.ShowShutdown += MyOptionsSettings_ShowShutdown;

				MyHydraulicOptions = new HydraulicSettings();

				await Task.Delay(100);
				MyHydraulicOptions.Done += MyHydraulicOptions_Done;

				MySettingsView.HorizontalAlignment = HorizontalAlignment.Center;
				MySettingsView.ShowWifiSettings += MyServiceView_ShowWifiSettings;
                MySettingsView.ShowManufacturerOption += MyServiceView_ShowManufacturerOption;
                MySettingsView.ShowMCU5Options += MyServiceView_ShowMCU5Options;
                MySettingsView.ShowAllTimeWorkoutLogs += MySettingsView_ShowAllTimeWorkoutLogs;
                MySettingsView.ShowErrorHistory += MySettingsView_ShowErrorHistory;
                MySettingsView.ShowInstalledUpgrades += MySettingsView_ShowInstalledUpgrades;
                MySettingsView.ShowManual += MySettingsView_ShowManual;
                MySettingsView.ShowServiceChecks += MySettingsView_ShowServiceChecks;
                MySettingsView.ShowPositionControlSettings += MySettingsView_ShowPositionControlSettings;
                MySettingsView.ShowHRSelection += MyRibbon_ShowHRSelection;
                MySettingsView.ShowHydraulicOptions += MyServiceView_ShowHydraulicOptions;
                MySettingsView.ShowResetServicePassword += MyServiceView_ShowResetServicePassword;
                MySettingsView.ShowSoftwareUpdate += MyServiceView_ShowSoftwareUpdate;
                MySettingsView.ShowExternalSettings += MyRibbon_ShowExternalSettings;

				MyServiceView.Done += MyServiceView_Done;

				await Task.Delay(100);

				MyServiceView.ShowWifiSettings += MyServiceView_ShowWifiSettings;
				MyServiceView.ShowManufacturerOption += MyServiceView_ShowManufacturerOption;
                MyServiceView.ShowMCU5Options += MyServiceView_ShowMCU5Options;
				MyServiceView.ShowHydraulicOptions += MyServiceView_ShowHydraulicOptions;
				MyServiceView.ShowResetServicePassword += MyServiceView_ShowResetServicePassword;
				MyServiceView.ShowSoftwareUpdate += MyServiceView_ShowSoftwareUpdate;

				MySoftwareUpdateView = new GUI.Screens.Update.SoftwareUpdate();
				MySoftwareUpdateView.Done += MySoftwareUpdateView_Done;

				MySoftwareUpdateView.RestartDevice += MySoftwareUpdateView_RestartDevice;

				await Task.Delay(100);

				MySummary.ShowConvertProfileDistance += MySummary_ShowConvertDistanceProfile;
				MySummary.ShowConvertProfileTime += MySummary_ShowConvertTimeProfile;

				MyConvertProfile.AbortConvert += MyConvertProfile_Done;
				MyConvertProfile.Converted += MyConvertProfile_Done;

				// This is called once after all screens exist, so they receive the texts of the
				// current language. The subscription only reacts to later changes.
				DisplayOptions_LanguageChanged(this, new EventArgs());
				MyScreensCreated.TrySetResult(true);

				BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).HeartRateAvailibilityChanged += FTMS_HeartRateAvailibilityChanged;
				BLED112_API.Instance(BLED112_API.InstanceType.Sensor).HeartRateAvailibilityChanged += Sensor_HeartRateAvailibilityChanged;

				// Starts the heart-rate receivers (the BLED112 dongle and the nRF dongle's open loop).
				HeartRateManager.Instance.Open();

				if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HeartRateSourceIDSetting_213, typeof(OptionSelection))).SelectedIndex == OptionsManagement.HR_213_AUTO_HR)
				{
					HeartRateManager.Instance.SetSource(null);
				}

				await Task.Delay(100);

				// The clipboard is watched only when not running on a UT.
				if (!OptionsManagement.GetInstance.IsUT)
				{
					Windows.ApplicationModel.DataTransfer.Clipboard.ContentChanged += Clipboard_ContentChanged;
				}

				BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).RegisterFTMSWorkoutRecords();

#if LEGACY_VERSION // written for another version: XDOPManager, XDOPConstants and the MSRMini OptoJump names stand nowhere
                Task.Run(async () =>
                {
                    // The buffer clearing starts 600 + 200 = 800 ms after this task is queued. The
                    // log suppression for both OptoJump names is set before the clear commands are
                    // posted.
                    await Task.Delay(600);

					await Task.Delay(200);

                    if (!OptionsManagement.GetInstance.IsMCU5TouchPanelPC)
                    {
                        try
                        {
                            XDOP.Core.Core.DontWriteLogForX(MCU_VI.Logic.Control.MSR.MSRMini.OptoJumpApiName);
                            XDOP.Core.Core.DontWriteLogForX(MCU_VI.Logic.Control.MSR.MSRMini.OptoJumpApiNameDrive);
                            // Each post runs on its own task. This try/catch therefore covers only
                            // the DontWriteLogForX calls and the log line, not exceptions raised
                            // inside the posted tasks.
                            Task.Run(() => XDOPManager.Instance.PostMessage(MCU_VI.Logic.Control.MSR.MSRMini.OptoJumpApiName, XDOPConstants.COMMAND_ClearBuffers));
                            Task.Run(() => XDOPManager.Instance.PostMessage(MCU_VI.Logic.Control.MSR.MSRMini.OptoJumpApiNameDrive, XDOPConstants.COMMAND_ClearBuffers));

                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Clearing Buffers for OJ");
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error clearing buffers for OJ " + ex.Message);
                        }
                    }
                });
#endif

                Task.Run(async () =>
                {
                    try
                    {
                        // The FTMS master is opened about 3 s after this task is queued. Any
                        // exception from Open ends the task without further handling.
                        await Task.Delay(3000);
                        BLED112_API.Instance(BLED112_API.InstanceType.FTMSMaster).Open();
                    }
                    catch (Exception ex)
                    {

                    }
                });

				#endregion

				#region Window Settings

                // On a machine that is neither the MCU5 touch panel PC nor a UT, debug builds and
                // IsParaControl(true) get a resizable 775 × 720 window. Every other case shows the
                // content at native size without stretching.
                if (!OptionsManagement.GetInstance.IsMCU5TouchPanelPC && !OptionsManagement.GetInstance.IsUT)
				{
					if (OptionsManagement.GetInstance.IsDebugVersion || OptionsManagement.GetInstance.IsParaControl(true))
					{
						this.WindowStyle = WindowStyle.ThreeDBorderWindow;
						this.ResizeMode = ResizeMode.CanResize;
						this.WindowState = WindowState.Normal;
						this.SizeToContent = SizeToContent.Manual;
						this.Width = 775;
						this.Height = 720;
					}
					else
					{
						MyViewBox.Stretch = Stretch.None;
					}
				}
				else
				{
					MyViewBox.Stretch = Stretch.None;
				}

				#endregion

				#region DEBUG: Simulation

				if (OptionsManagement.GetInstance.IsDebugVersion)
				{
					MSRSimulation.Instance.Start();
					MSRSimulation.Instance.SetNewHeartRate(80);

					if (MSRSimulation.Instance.KeyboardSimulation != null)
					{
						MSRSimulation.Instance.KeyboardSimulation.CoscomV4Simulation.ExternalControlRequested += MyMCU6Interface_ExternalControlRequested;
						MSRSimulation.Instance.KeyboardSimulation.ShowMessageToUser += KeyboardSimulation_ShowMessageToUser;
						MSRSimulation.Instance.KeyboardSimulation.VerticalAlignment = VerticalAlignment.Bottom;
						MSRSimulation.Instance.KeyboardSimulation.HorizontalAlignment = HorizontalAlignment.Center;

						// Keyboard is always rendered below the standard treadmill
						UltimateMainGrid.Children.Add(MSRSimulation.Instance.KeyboardSimulation);
						// The grid height grows to 1200 so the simulated keyboard fits below the
						// normal display.
						UltimateMainGrid.Height = 1200;
                    }

                    Window w = null;
					HydraulicDebugView hydraulicDebugView;
					// The hydraulic debug window opens at startup only when RM_ElevatorType_123
					// equals 16. The handler below follows later changes of that option.
					if (OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_ElevatorType_123) == 16)
					{
						w = new Window();
						ShowHydraulikDebug(w, out hydraulicDebugView);
					}

                    // The closure variable w is reassigned on every switch back to elevator type
                    // 16. Leaving 16 closes only the window opened most recently.
                    OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123).ValueChanged += (object o, EventArgs args) => {

                        if (OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_ElevatorType_123) != 16)
                        {
                            if (w != null)
                            {
                                try
                                {
                                    w.Close();
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                        else
                        {
                            w = new Window();
                            hydraulicDebugView = new HydraulicDebugView();
                            hydraulicDebugView.Init();
                            w.Content = hydraulicDebugView;
                            w.Width = 450;
                            w.Height = 600;
                            w.Title = "Hydraulik Simulation";
                            w.Topmost = true;
                            w.Show();
                            // Every reopen attaches another Closing handler to the main window,
                            // one for each debug window created.
                            Application.Current.MainWindow.Closing += (s1, e1) =>
                            {
                                w.Close();
                            };
                        }
                    };
				}

				#endregion

				if (OptionsManagement.GetInstance.IsParaControl(false))
				{
					// attach all events to the MSR
                    MSRMCU5.Instance.LockRemoved += Instance_LockRemoved;
					MSRRemote.Instance.DeviceLockedChanged += Instance_DeviceLockedChanged;
                    MSRRemote.Instance.ShowPopupMessageChanged += Instance_ShowPopupMessageChanged;

					// We preinit the error, because the first connection must set it or at least try
					ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160);

                    if (OptionsManagement.GetInstance.IsUT && !OptionsManagement.GetInstance.IsMCU5TouchPanelPC)
                    {
						try
						{
							await Task.Run(() =>
							{
								// A failed MSRMini connection raises E153 and does not stop the
								// remaining setup.
								if (!MSRMini.GetInstance.TryConnect("", "", out string couldntOpenMSR, false))
								{
									ErrorManagement.GetInstance.AddError(RunningMachineError.E153_MSRMini, "", 2.5);
								}
							});
						}
						catch (Exception r)
						{

						}

						// The last connection type chooses how the machine is reached. Index 3
						// uses the simulation, 2 uses MCU5 on a serial port, 1 uses a remote IP
						// (only if IsLT is off), and 0 uses the MSR over IP (only if IsLT is on).
						// On success E160 is reset and the device is announced over UDP broadcast.
						// On failure E160 is added again.
						if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection))).SelectedIndex == 3)
						{
							await Task.Run(() =>
							{
								Logger.Instance.Log(Logger.LogLevel.ShortTerm, "try using auto simulation on pc6");
								ErrorManagement.GetInstance.ClearErrorMCU5();
								OptionsManagement.GetInstance.SetDeviceTypeOption(0);
								MSRInterface.SetActiveInstance(MSRInterface.InstanceType.Simulation);
								RMControl.SetActiveInstance(RMControl.InstanceType.RMcontrol);
								ErrorManagement.GetInstance.TryResetError(RunningMachineError.E160_PC6_NoConnection_Error, true, out bool resetSucceeded, out string resetError);
								Logger.Instance.Log(Logger.LogLevel.ShortTerm, "try using auto simulation on pc6 result: " + resetSucceeded + " error: " + (resetError ?? ""));
							});
						}
						else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection))).SelectedIndex == 2)
						{
							// An index of -1 means no port is selected, and no connection is
							// tried. The port name is read from the English entry. If it is
							// missing or empty, the connection is also skipped, and the E160
							// preset above stays active.
							int serialPortIndex = ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection))).SelectedIndex;
							if (serialPortIndex != -1)
							{
								string selectedName = "";
								try
								{
									selectedName = ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection))).AvailableValues[serialPortIndex][DisplayOptionsManagement.Language.en];
								}
								catch (Exception ex)
								{
								}

								if (selectedName != "")
								{
									MSRInterface.SetActiveInstance(MSRInterface.InstanceType.MSRMCU5);
									RMControl.SetActiveInstance(RMControl.InstanceType.RMcontrol);

									await Task.Run(() =>
									{
										if (MSRMCU5.Instance.TryConnect(null, selectedName, true, out string connectError))
										{
											ErrorManagement.GetInstance.ResetErrorOrServiceNote(RunningMachineError.E160_PC6_NoConnection_Error);
											string firmwareVersion = MSRMCU5.Instance.GetFirmwareVersion(out string firmwareError);
											UDPBroadcast.Instance.AddUDPDevice(new UDPBroadcast.UDPDevice(selectedName, false, "TreadmillMCU5", MSRMCU5.Instance.CurrentSerialText, firmwareVersion, "", UDPBroadcast.GetModelName(MSRMCU5.Instance.CurrentSerialText), UDPBroadcast.UDPDevice.Type.None, false));
											return;
										}

										ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160);
									});
								}
							}
						}
						else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection))).SelectedIndex == 1 && !((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156, typeof(OptionBool))).Value)
						{
							MSRInterface.SetActiveInstance(MSRInterface.InstanceType.MSRRemote);
							RMControl.SetActiveInstance(RMControl.InstanceType.RemoteControl);
							string ipToConnect = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(OptionString))).Value;

							await Task.Run(() =>
							{
								bool useTLS = OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.pc6_Intern_LastConnectionWasTLS_158);
								// When the last connection used TLS, port "10015" is used;
								// otherwise "10005" is used.
								if (MSRRemote.Instance.TryConnect(ipToConnect, useTLS ? "10015" : "10005", out string connectError, OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.pc6_Intern_LastConnectionWasTLS_158)))
								{
									ErrorManagement.GetInstance.ResetErrorOrServiceNote(RunningMachineError.E160_PC6_NoConnection_Error);
									MSRRemote.Instance.GetFirmwareVersion(out string firmwareVersion);
									UDPBroadcast.Instance.AddUDPDevice(new UDPBroadcast.UDPDevice(ipToConnect, false, "Treadmill", ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value, firmwareVersion, "", UDPBroadcast.GetModelName(MSRMCU5.Instance.CurrentSerialText), UDPBroadcast.UDPDevice.Type.None, useTLS));
									return;
								}

								ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160);
							});
						}
						else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Intern_Last_pc_connection_was_MCU5_688, typeof(OptionSelection))).SelectedIndex == 0 && ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156, typeof(OptionBool))).Value)
						{
							await Task.Run(() =>
							{
								MSRInterface.SetActiveInstance(MSRInterface.InstanceType.MSR);
								RMControl.SetActiveInstance(RMControl.InstanceType.RMcontrol);
								string ipAddress = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_IPAddress_ParaControl_154, typeof(OptionString))).Value;
								// This branch always connects on port "10006".
								if (MSRInterface.GetInstance.TryConnect(ipAddress, "10006", out string connectError, true))
								{
									ErrorManagement.GetInstance.ResetErrorOrServiceNote(RunningMachineError.E160_PC6_NoConnection_Error);
									string firmwareVersion;
									if (MSRInterface.GetInstance is MSRInterface)
									{
										firmwareVersion = MSRInterface.GetInstance.GetFirmwareVersion(out string firmwareError);
									}
									else
									{
										MSRRemote.Instance.GetFirmwareVersion(out firmwareVersion);
									}
									UDPBroadcast.Instance.AddUDPDevice(new UDPBroadcast.UDPDevice(ipAddress, true, "Treadmill", ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value, firmwareVersion, "", UDPBroadcast.GetModelName(MSRMCU5.Instance.CurrentSerialText), UDPBroadcast.UDPDevice.Type.None, false));
									return;
								}

								ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, null, ErrorManagement.AutoResetTimePC6_E160);
							});
						}
					}
				}
				else if (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT && !OptionsManagement.GetInstance.IsMCU5TouchPanelPC)
				{
					// This branch is reached when IsParaControl() is true but IsParaControl(false)
					// is false, on a UT that is not the MCU5 touch panel PC. E160 is preset, and
					// the MSRMini connection runs in the background without being awaited.
					ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160);

					Task.Run(async () =>
					{
						if (!MSRMini.GetInstance.TryConnect("", "", out string couldntOpenMSR, false))
						{
							ErrorManagement.GetInstance.AddError(RunningMachineError.E153_MSRMini, "", 2.5);
						}
					});
				}
				else
				{
					// This is the default path. The active MSR instance connects in the
					// background. On a UT where the active instance turns out to be the
					// simulation, the MSRMini is connected as well.
					Task.Run(async () =>
					{
						if (!MSRInterface.GetInstance.TryConnect("", "", out string couldntOpenMSR, true))
						{
							ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive(false);
						}

                        if (OptionsManagement.GetInstance.IsUT && !OptionsManagement.GetInstance.IsMCU5TouchPanelPC && MSRInterface.GetInstance is MSRSimulation)
                        {
                            try
                            {
                                await Task.Run(() =>
                                   {
                                       if (!MSRMini.GetInstance.TryConnect("", "", out string couldntOpenMSRMini, false))
                                       {
                                           ErrorManagement.GetInstance.AddError(RunningMachineError.E153_MSRMini, "", 2.5);
                                       }
                                   });
                            }
                            catch (Exception r)
                            {

                            }
                        }
                    });
				}

				// The clock generator starts while some connection attempts may still be running
				// on the thread pool. Only the branches inside IsParaControl(false) await their
				// attempts before this line.
				ClockGenerator.GetInstance.Start();
				_ = CheckSplash();

				// A popup tells whether the options came from the backup or whether no options
				// could be loaded. It is shown only when the initial import failed.
				if (!OptionsManagement.GetInstance.InitialOptionImportSucces)
				{
					if (OptionsManagement.GetInstance.InitialOptionImportBackupSuccess)
					{
						SetShortPopup(GuiHelper.GetString("BackupOptionsLoaded"), 5, false, false, false);
					}
					else
					{
						SetShortPopup(GuiHelper.GetString("NoOptionsLoaded"), 5, false, false, false);
					}
				}

				Perturbation.Instance.PerturbationRequested += Instance_PerturbationRequested;
				Perturbation.Instance.HighAccelerationRequested += Instance_HighAccelerationRequested;

				// At startup the server is created only once, when IsParaControl(true) is false
				// and the terminal is unlocked. Later toggles of the lock are handled by the
				// ValueChanged handler attached earlier, which checks IsParaControl(false)
				// instead.
				if (!OptionsManagement.GetInstance.IsParaControl(true) && !((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_LockRemoteTerminal_152, typeof(OptionBool))).Value)
				{
                    // Wird für Feature "Remote Kommando" im alten Modus benötigt
                    ProtocolManagement.Instance.CreateParaControlServer();
                }

				// UDP broadcast is initialised in para-control mode or when the remote terminal is
				// not locked.
				if (OptionsManagement.GetInstance.IsParaControl() || !((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_LockRemoteTerminal_152, typeof(OptionBool))).Value)
				{
					UDPBroadcast.Instance.Init();
				}

				// On a non-UT para-control PC an on-screen keyboard is added, and the grid height
				// is set to 1280 - 340 = 940 px.
				if (OptionsManagement.GetInstance.IsParaControl(true) && !OptionsManagement.GetInstance.IsUT)
				{
					Title = "para control 6";

					// Show the Keyboard
					VirtualKeyboard kk = new VirtualKeyboard();
					kk.VerticalAlignment = VerticalAlignment.Bottom;
					kk.HorizontalAlignment = HorizontalAlignment.Center;

					UltimateMainGrid.Children.Add(kk);
					UltimateMainGrid.Height = 1280 - 340;
				}
				else if (OptionsManagement.GetInstance.IsParaControl(false) && OptionsManagement.GetInstance.IsMCU5TouchPanelPC)
				{
					// Show the Keyboard
					VirtualKeyboard kk = new VirtualKeyboard();
					kk.VerticalAlignment = VerticalAlignment.Bottom;
					kk.HorizontalAlignment = HorizontalAlignment.Center;

					UltimateMainGrid.Children.Add(kk);
					UltimateMainGrid.Height = 1280 - 340;

                    // On the MCU5 touch panel PC the content is scaled uniformly, so the 940 px
                    // grid including the keyboard fits the screen.
                    MyViewBox.Stretch = Stretch.Uniform;
                }


#if LEGACY_VERSION // written for another version: OpticalReadingDeviceMCU1, UsbDeviceDefinitions and IsERGOELECTRO2 stand nowhere
                #region Check if XRD and OJS2 is there
                // The optical device check runs on the thread pool and is not awaited, so the
                // window finishes loading while it polls.
                Task.Run(CheckIfOpticalMeasureUnitIsInstalled);

                async Task CheckIfOpticalMeasureUnitIsInstalled()
                {
                    //Checks for XRD and OJS2 (OJS2 special case)
                    if (!(OpticalReadingDeviceMCU1.OpticalReading.OpticalReadingDeviceDoesNotExist() &&
                        !OptionsManagement.IsERGOELECTRO2))
                    {
                        // Polling only runs when no optical reading device exists and the machine
                        // is not ERGOELECTRO2. In every other case the check returns immediately.
                        return;
                    }

                    // There is no timeout. The USB device list is scanned every 5 s until some
                    // device's hardware IDs contain "VID_2A0E", and a log line is written on every
                    // miss.
                    while (true)
                    {
                        bool couldnotFindAnyDevice = true;

                        DeviceInformationCollection collection = await DeviceInformation.FindAllAsync(UsbDeviceDefinitions.ClassGuids.GUID_DEVINTERFACE_USB_DEVICE);

                        if (collection != null)
                        {
                            foreach (DeviceInformation v in collection)
                            {
                                foreach (string t in v.Properties.Keys)
                                {
                                    // Only a string value stored under the
                                    // "System.Devices.HardwareIds" key is checked; other
                                    // properties are ignored.
                                    if (v.Properties[t] is string && t == "System.Devices.HardwareIds")
                                    {
                                        string s = v.Properties[t] as string;

                                        if (s.Contains("VID_2A0E"))
                                        {
                                            couldnotFindAnyDevice = false;
                                            // After a match the flag stays false for the rest of
                                            // this pass, and the remaining keys and devices are
                                            // still scanned before the loop ends.
                                            continue;
                                        }
                                    }
                                }
                            }
                        }

                        if (couldnotFindAnyDevice)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "XRD SPI Driver cant be found, waiting 5 seconds and check again.");
                        }


                        if (!couldnotFindAnyDevice)
                        {
                            break;
                        }
                        else
                        {
                            await Task.Delay(5000);
                        }
                    }
                }
                #endregion
#endif
            }
            catch (Exception exx)
            {
				// The message and stack trace are logged before the exception is rethrown.
				Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error: " + exx.Message + " Stack: " + exx.StackTrace);
                throw;
            }
        }

		#endregion
	}
}
