/*
 * Reacts to GUI state changes by swapping the screen shown in MainContent, or the self check in
 * UltimateMainGrid, setting CurrentInputDialog, toggling ribbon, warning and popup visibility, and
 * adding or removing popups. GuiState_GuiStateChanged first re-queues itself on the dispatcher
 * thread when called from another thread, so every control change runs on the UI thread.
 * DoShowPowerStartCountDown fills the shared CurrentSelectedProfileToStart and shows the start
 * countdown popup. GoingHomeDisabled reads CurrentInputDialog and the current GuiState to decide
 * whether the back key is blocked.
 */
using MCU_VI.GUI;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Popups;
using MCU_VI.GUI.Screens.Extern;
using MCU_VI.GUI.Screens.OptionSettings;
using MCU_VI.GUI.Screens.Selfchecks;
using MCU_VI.GUI.Screens.SelfChecks.GUI;
using MCU_VI.GUI.Screens.Settings;
using MCU_VI.GUI.Screens.Update;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

#pragma warning disable UsedImplicitly // Controls from xaml file are only accessed via the attached class.


namespace MCU_VI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shows the countdown and then starts the profile, either power or torque.
        /// </summary>
        /// <param name="power">True if a power profile shall be used. False if torque profile shall be used.</param>
        private void DoShowPowerStartCountDown(bool power)
        {
            // If any kind of error occurred, we are not allowed to start the treadmill. So
            // return to start view.
            if (!ErrorManagement.GetInstance.RMCanSafelyRun(true))
            {
                // Returning here leaves CurrentSelectedProfileToStart unchanged and shows no
                // countdown.
                return;
            }


            // While a countdown is running, a repeated call changes neither the selected profile
            // nor the countdown, so extra presses cannot restart it.
            if (MyCountdownStartProfile.IsRunning)
            {
                return;
            }
            // Both branches turn AutoPositionControl off; only the basic profile and its mode
            // differ.
            if (power)
            {
                CurrentSelectedProfileToStart.TheProfileToStart = BasicProfile.PowerProfile;
                CurrentSelectedProfileToStart.Mode = ProfileMode.PowerBE;
                CurrentSelectedProfileToStart.AutoPositionControl = false;
            }
            else
            {
                CurrentSelectedProfileToStart.TheProfileToStart = BasicProfile.TorqueProfile;
                CurrentSelectedProfileToStart.Mode = ProfileMode.TorqueBE;
                CurrentSelectedProfileToStart.AutoPositionControl = false;
            }

            // The discarded cast throws if the first profile step is not a BEProfileStepStandard,
            // so the countdown below is only set up for profiles that start with such a step.
            _ = (Logic.Control.Bicycle.BEProfileStepStandard)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0];

            // The Basic_SkipCountdowns_138 option is read here to build the countdown and read
            // again below to decide whether it is shown at all.
            LogicCountdown lc = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, "s", null, null, null);
            MyCountdownStartProfile.SetCountdown(lc);
            // With the option at 0 or below, the countdown is configured but never added as a
            // popup, so nothing appears on screen.
            if (((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value > 0)
            {
                AddPopup(MyCountdownStartProfile);
            }
        }

        /// <summary>
        /// Backkey is disabled when pressing back leads to restart necesarry or shutdown
        /// </summary>
        /// <returns></returns>
        public static bool GoingHomeDisabled()
        {
            // The is check makes sure the as cast is not null, so RestartNecessary is only read on
            // an OptionSettings dialog.
            if (CurrentInputDialog is OptionSettings && (CurrentInputDialog as OptionSettings).RestartNecessary)
            {
                return true;
            }
            if (GuiState.TheInstance.CurrentState == State.ShutdownPopup)
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// Triggered on change of GUI state, including all required consequences, e.g. activating
        /// and deactivating GUI elements.
        /// </summary>
        private void GuiState_GuiStateChanged(object sender, GuiStateChangedEventArgs e)
        {
            // When the event is raised on another thread, the handler queues a call to itself with
            // the same arguments and returns at once; the work below then runs later on the
            // dispatcher thread.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(new Action(() =>
                {
                    GuiState_GuiStateChanged(sender, e);
                }));
                return;
            }
            if (ShortPopupIsUpdateAndShouldBeVisible)
            {
                // The update info popup is shown only in the main menu and collapsed in every
                // other state.
                InfoPopup.Visibility = (e.NewState == State.MainMenu) ? Visibility.Visible : Visibility.Collapsed;
            }

            //Remove PIN Code entry and Lock Screen if it is not locked. Used to cancel unlock, by long pressing language or timeout etc
            if (e.OldState == State.TreadmillLocked && e.NewState != State.TreadmillLocked)
            {
                RemovePopup(MyEnterLockPinCode);
                RemovePopup(MyLockScreen);
                MyRibbon.Visibility = Visibility.Visible;
            }


            // Uses GuiState.TheInstance.CurrentState rather than e.NewState. It runs before the
            // switch adds or removes popups, so MyPopups.Count still holds the popups open before
            // this change; entering Run with one popup open gives false.
            MyRun.IsHitTestVisible = (MyPopups.Count == 0 && GuiState.TheInstance.CurrentState == State.Run) ? true : false;

            // Each case below adds at most one screen. TreadmillLocked, Shutdown, EmergencyStop
            // and the default case add none, so MainContent stays empty in those states.
            MainContent.Children.Clear();

            // The self check is hosted in UltimateMainGrid, not MainContent, so the Clear above
            // does not reach it and it is removed here. The SelfCheck case adds it back.
            if (UltimateMainGrid.Children.Contains(MySelfCheck))
            {
                UltimateMainGrid.Children.Remove(MySelfCheck);
            }


            // Popups are shown by default. QuickSettings keeps them hidden, and Personalisation
            // collapses them again in its case.
            if (e.NewState != State.QuickSettings)
            {
                Popups.Visibility = Visibility.Visible;
            }

            // Many cases below collapse both elements again; leaving them visible here restores
            // them for states that don't.
            ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Visible; // Make the extra ui elements visible by default

            if (e.OldState == State.EmergencyStop)
            {
                RemovePopup(MyEmergencyStop); // Should be an overlay, so always remove when emergency stop is left
                RemovePopup(MyCountdownStartProfile); // Also remove countdown before start


                // If this branch returns, the switch is skipped for e.NewState, MainContent stays
                // cleared, and Focus is not called. The new state is set to TreadmillLocked only
                // on devices that are not bicycle ergometers and have the lock option enabled.
                if (!OptionsManagement.IsBicycleErgometer && OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_LockDevice_200))
                {
                    GuiState.TheInstance.CurrentState = State.TreadmillLocked;
                    return;
                }
            }



            // Pressing start while the screensaver is visible switches the screensaver off before
            // the Run screen is built.
            if (e.NewState == State.Run && MyScreenSaver.IsVisible)
            {
                MyScreenSaver.DisableScreensaver();
                SetScreenSaverVisible(false, false); // Do get away from this dialog when user presses the start button
            }

            switch (e.NewState)
            {


                case State.TreadmillLocked:
                    MyLockScreen.Reset();
                    AddPopup(MyLockScreen);
                    // The MCU5 lock state is set only when the MSR interface is an MSRMCU5; other
                    // interfaces get just the lock screen popup.
                    if (MSRInterface.GetInstance is MSRMCU5)
                    {
                        MSRMCU5.Instance.SetMCU5LockState(true, false);
                    }

                    break;



                case State.CardioSelection:
                    if (e.OldState != State.QuickSettings) // When we go back from settings, the state remains active
                    {
                        // Resetting only on a fresh entry keeps the cardio selection intact when
                        // returning from QuickSettings.
                        MySelectCardio.Reset();
                    }
                    MainContent.Children.Add(MySelectCardio);
                    CurrentInputDialog = MySelectCardio;

                    break;

                case State.FTMSSettings:
                    MyFTMS.Reset();
                    MainContent.Children.Add(MyFTMS);
                    CurrentInputDialog = MyFTMS;
                    break;


                case State.QuickSettings:
                    MainContent.Children.Add(MySettings);
                    CurrentInputDialog = MySettings;
                    Popups.Visibility = Visibility.Collapsed; // Disable all popups
                    break;

                case State.Personalisation:
                    // Personalisation hides the parameter ribbon, the heart rate warning and all
                    // popups, the same popup hiding used for QuickSettings.
                    ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Collapsed;
                    MyPersonalisation.Reset();
                    MainContent.Children.Add(MyPersonalisation);
                    CurrentInputDialog = MyPersonalisation;
                    Popups.Visibility = Visibility.Collapsed;
                    break;

                case State.WIFISettings:
                    CurrentInputDialog = MyWifiSettings;
                    MainContent.Children.Add(MyWifiSettings);
                    ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Collapsed;
                    MyWifiSettings.Reset();
                    break;


                case State.ProfileSelection:
                    MySelectProfile.Reset();
                    CurrentInputDialog = MySelectProfile;
                    MainContent.Children.Add(MySelectProfile);
                    break;


                case State.ServiceView:
                    CurrentInputDialog = MySettingsView;
                    MySettingsView.Reset();
                    ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Collapsed;
                    MainContent.Children.Add(MySettingsView);

                    break;

                case State.SoftwareUpdate:
                    // Coming back from QuickSettings skips the Reset, so an update view already in
                    // progress keeps its state.
                    if (e.OldState != State.QuickSettings) // When we go back from settings, the state remains active
                    {
                        MySoftwareUpdateView.Reset();
                    }
                    CurrentInputDialog = MySoftwareUpdateView;

                    ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Collapsed;
                    MainContent.Children.Add(MySoftwareUpdateView);

                    break;

                case State.ShutdownPopup:
                    CurrentInputDialog = MyShutdownPopup;
                    MainContent.Children.Add(MyShutdownPopup);
                    break;

                case State.ExternalProtocolSettings:
                    CurrentInputDialog = MyExternalProtocolSettings;
                    MyExternalProtocolSettings.Reset();
                    MainContent.Children.Add(MyExternalProtocolSettings);
                    break;






                case State.InitialSafetyMessages:
                    ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Collapsed;

                    // The initial safety messages hide the ribbon and warning; the later
                    // SafetyMessages case shows the same view with them visible.
                    CurrentInputDialog = MySafetyNotes;
                    MainContent.Children.Add(MySafetyNotes);
                    break;
                case State.SafetyMessages:
                    CurrentInputDialog = MySafetyNotes;
                    MainContent.Children.Add(MySafetyNotes);
                    break;


                case State.MainMenu:
                    // Leaving the summary removes the convert-profile popup and resets the run
                    // screen before the main menu is shown.
                    if (e.OldState == State.Summary)
                    {
                        RemovePopup(MyConvertProfile);
                        MyRun.Reset();
                    }
                    // The main menu speed display is chosen again only after Options or
                    // ServiceView: speed on a treadmill, ergometer level otherwise.
                    if (e.OldState == State.Options || e.OldState == State.ServiceView)
                    {
                        // Update speed parameter in main menu
                        if (OptionsManagement.IsTreadmill)
                        {
                            ParameterDisplaySpeed.CurrentParameter = ParameterDisplay.ParameterEnum.MainMenuSpeed;
                        }
                        else
                        {
                            ParameterDisplaySpeed.CurrentParameter = ParameterDisplay.ParameterEnum.MainMenuErgoLevel;
                        }
                    }
                    CurrentInputDialog = MyMainMenu;


                    // The loop runs until MyPopups is empty, removing the newest popup on each
                    // pass.
                    while (MyPopups.Count > 0)
                    {
                        RemovePopup(MyPopups.Last());
                    }


                    MainContent.Children.Add(MyMainMenu);

                    if (!isPressed)
                    {
                        GuiState.TheInstance.SetLastInteraction(false);
                    }

                    break;





                case State.Options:
                    MyOptionsSettings.Reset(true);
                    CurrentInputDialog = MyOptionsSettings;
                    MainContent.Children.Add(MyOptionsSettings);
                    ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Collapsed;

                    break;



                case State.HydraulicOptions:
                    MyHydraulicOptions.Reset();
                    CurrentInputDialog = MyHydraulicOptions;
                    MainContent.Children.Add(MyHydraulicOptions);
                    ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Collapsed;
                    break;

                case State.MCU5Options:
                    MyMCU5OptionsSettings.Reset();
                    CurrentInputDialog = MyMCU5OptionsSettings;
                    MainContent.Children.Add(MyMCU5OptionsSettings);
                    ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Collapsed;
                    break;



                case State.SelfCheck:
                    if (e.OldState != State.EmergencyStop) // When we come back from an emergency stop, the self check remains active
                    {
                        MySelfCheck.Reset();
                    }
                    CurrentInputDialog = MySelfCheck;
                    // Added to UltimateMainGrid instead of MainContent, which is why the top of
                    // this handler removes it on the next state change.
                    UltimateMainGrid.Children.Add(MySelfCheck);
                    ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Collapsed;
                    break;

                case State.SelectSelfChecks:
                    MySelectSelfCheck.Reset();
                    CurrentInputDialog = MySelectSelfCheck;
                    MainContent.Children.Add(MySelectSelfCheck);
                    ParameterRibbon.Visibility = WarningHR.Visibility = Visibility.Collapsed;
                    break;

                case State.Run:
                    CurrentInputDialog = MyRun;
                    // The chart's RunControlGrid is taken from MyRun only while it is still null;
                    // later entries keep the grid already attached.
                    if (GUI.Screens.Run.GetChart().RunControlGrid == null)
                    {
                        GUI.Screens.Run.GetChart().RunControlGrid = MyRun.GetChartGrid();
                    }
                    MyRun.Reset(false);
                    // The chart is added after MyRun.Reset(false) so the reset run screen can take
                    // it before the profile starts.
                    GUI.Screens.Run.GetChart().AddToRunDialogIfNeeded(); // If chart should be added, since time is limited until profile run starts
                    MainContent.Children.Add(MyRun);
                    break;

                case State.Summary:
                    // Summary values are set before the view is shown. The heart rate, elevation
                    // and speed input popups are removed so none stays on top of the summary.
                    MySummary.SetValues();
                    CurrentInputDialog = MySummary;
                    MainContent.Children.Add(MySummary);
                    RemovePopup(MyEnterHeartRate);
                    RemovePopup(MyInputNewElevation);
                    RemovePopup(MyInputNewElevationRAW);
                    RemovePopup(MyInputNewSpeed);
                    break;

                case State.Shutdown:
                    // Shutdown only adds its popup; CurrentInputDialog keeps its previous value
                    // and MainContent stays empty.
                    AddPopup(MyShutdown);
                    break;

                case State.EmergencyStop:
                    // The emergency stop popup is removed again at the top of this handler when
                    // the state leaves EmergencyStop, along with any start countdown.
                    CurrentInputDialog = MyEmergencyStop;
                    AddPopup(MyEmergencyStop);
                    break;


                // Unlisted states add no screen, so MainContent stays empty after the Clear above.
                default:
                    break;
            }

            // Focus is returned to the window after its content has been replaced; the early
            // returns above skip this call.
            Focus();
        }



    }
}
