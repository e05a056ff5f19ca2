/*
 * Handles device, power, quick-stop and screen events for the main window and turns them into GUI
 * state changes and popups. Handlers raised off the UI thread either re-post themselves through
 * the Dispatcher or wrap their GUI work in InvokeAsync, BeginInvoke or Invoke. Some of them stop
 * or pause the running profile before that GUI work is queued. Most navigation goes through
 * GuiState.TheInstance, whose CurrentState and OldState decide where the window returns after a
 * lock, standby or emergency stop ends. Popup controls are shown and hidden only through AddPopup
 * and RemovePopup, and some of them, such as the pin-entry and number-input controls, are reused
 * for several purposes and set up again on each use.
 */
using log4net;
using log4net.Config;
using MCU_VI.GUI;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Popups;
using static MCU_VI.GUI.Popups.RestartOrShutdown;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
using MCU_VI.Logic.Service.Update;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using static MCU_VI.Logic.Control.MSR.Remote.MSRRemote;
using static MCU_VI.Logic.Control.PowerStateEventArgs;
using static MCU_VI.Logic.HeartRate.HeartRateManager;
using static MCU_VI.Logic.Service.Logger;
using static MCU_VI.Logic.Service.OptionsManagement;
namespace MCU_VI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Mirrors the remote lock flag into the GUI state. A transition happens only when the flag
        /// and the current state disagree, so a repeated event with the same value changes nothing.
        /// </summary>
        private void Instance_DeviceLockedChanged(object sender, EventArgs e)
        {
            // When raised off the UI thread, the handler queues itself on the Dispatcher with the
            // same arguments and returns, so the body below only ever runs on the UI thread.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() => this.Instance_DeviceLockedChanged(sender, e), DispatcherPriority.Normal);
                return;
            }
            if (MSRRemote.Instance.DeviceLocked && GuiState.TheInstance.CurrentState != GUI.State.TreadmillLocked)
            {
                //Currently in this state fixed speed and elevation are not allowed. So only lock by gui without stopping motion

                GuiState.TheInstance.CurrentState = GUI.State.TreadmillLocked;
                // The ribbon is hidden so that no navigation is reachable while locked; it is
                // shown again only in the unlock branch below.
                MyRibbon.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (MSRRemote.Instance.DeviceLocked == false && GuiState.TheInstance.CurrentState == GUI.State.TreadmillLocked)
            {
                // Both the pin-entry popup and the lock screen are removed, because the unlock can
                // arrive remotely while either of them is still open.
                RemovePopup(MyEnterLockPinCode);
                RemovePopup(MyLockScreen);
                MyRibbon.Visibility = System.Windows.Visibility.Visible;
                // An OldState of InitialSafetyMessages means the lock came before the safety
                // messages were confirmed, so the window returns there instead of skipping them to
                // the main menu.
                if (GuiState.TheInstance.OldState == GUI.State.InitialSafetyMessages)//Never Locked
                    GuiState.TheInstance.CurrentState = GUI.State.InitialSafetyMessages;
                else
                    GuiState.TheInstance.CurrentState = GUI.State.MainMenu;
            }
        }
        /// <summary>
        /// Receives log strings but displays nothing.
        /// </summary>
        private void Instance_LogDisplayString(string s)
        {
        }
        /// <summary>
        /// Logs the request, then captures UltimateMainGrid, the grid passed to the capture call.
        /// </summary>
        private void MyRibbon_CameraClicked(object sender, EventArgs e)
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Make Screenshot");
            GUI.Common.Screenshot.Instance.CaptureScreen(this.UltimateMainGrid);
        }
        private void MainWindow_InvalidSWVersion(object sender, MSRRemote.InvalidPC6UTVersionEventArgs e)
        {
            // Combines the localized warning with this terminal's SoftwareVersion and the UT
            // firmware reported in the event, e.g. "(PC6: x, UT: y)".
            this.SetShortPopup(GuiHelper.GetString("InvalidPC6UTVersion") + " (PC6: " + OptionsManagement.SoftwareVersion + ", UT: " + e.FwUT + ")", 5, false, false, false);
        }
        private void GetInstance_OptionsChangedFromPC6(object sender, OptionsChangedEventArgs e)
        {
            // BeginInvoke always queues the work asynchronously on the UI thread, so the popup
            // appears after the current dispatcher work, even when this is raised on the UI
            // thread.
            this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
            {
                // The message text depends on IsParaControl(false), choosing between the terminal
                // and the PC6 wording.
                SetShortPopup(OptionsManagement.GetInstance.IsParaControl(false) ? GuiHelper.GetString("TerminalOptionsSet") : GuiHelper.GetString("PC6OptionsSet"), 10, false, false, false);
                // When the options require a restart, the shutdown popup is opened with the same
                // setMode(true, false) call that the options screen uses.
                if (e.Restart == true)
                {
                    MyShutdownPopup.setMode(true, false);
                    GuiState.TheInstance.CurrentState = GUI.State.ShutdownPopup;
                }
            }), new object[] { });
        }
        /// <summary>
        /// Re-posts itself to the UI thread if needed, then moves to the external protocol settings
        /// screen.
        /// </summary>
        private void MyErrorScreen_TryResetE160(object sender, EventArgs e)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() => this.MyErrorScreen_TryResetE160(sender, e), DispatcherPriority.Normal);
                return;
            }
            GuiState.TheInstance.CurrentState = GUI.State.ExternalProtocolSettings;
        }
        /// <summary>
        /// The service screen popup is removed before the state switch, and SetErrorCategory is
        /// called only after HydraulicOptions became the current state.
        /// </summary>
        private void MyServiceScreen_GoToHydraulikErrors(object sender, EventArgs e)
        {
            RemovePopup(MyServiceScreen);
            GuiState.TheInstance.CurrentState = GUI.State.HydraulicOptions;
            MyHydraulicOptions.SetErrorCategory();
        }
        /// <summary>
        /// Same sequence as the service screen handler, but removes the error screen popup instead.
        /// </summary>
        private void MyErrorScreen_GoToHydraulikErrors(object sender, EventArgs e)
        {
            RemovePopup(MyErrorScreen);
            GuiState.TheInstance.CurrentState = GUI.State.HydraulicOptions;
            MyHydraulicOptions.SetErrorCategory();
        }
        private void GetInstance_ExtFailsafeOccured(object sender, HandleFailsafeEventArgs e)
        {
            // The source is appended in parentheses only when it is not empty, so Source "X" gives
            // "<text> (X)".
            SetShortPopup(GuiHelper.GetString("ExtFailsafeOccured") + (e.Source != "" ? " (" + e.Source + ")" : ""), 6, false, false, false);
        }
        private void MainWindow_TreadmillWillShutdown(object sender, EventArgs e)
        {
            SetShortPopup(GuiHelper.GetString("TreadmillWillShutDown"), 4, false, false, false);
        }
        private void DisplayOptionsManagment_CurrentSoundVolumeChanged(object sender, EventArgs e)
        {
            // Invoke is synchronous, so the raising thread waits until the new general volume has
            // been applied on the UI thread.
            this.Dispatcher.Invoke(new VoidDelegate(() =>
            {
                Sounds.Instance.SetVolume(Sounds.VolumeEnum.General, DisplayOptionsManagement.GetInstance.CurrentSoundVolume);
            }));
        }
        /// <summary>
        /// Removes the startup background Grid when its is allowed (Timer trigger MySplashCanBeRemoved)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Instance_StartupFinished(object sender, EventArgs e)
        {
            lock (this.MySplash) // so that the timer trigger here cannot collide with the timertrigger in the summary screen startup!
            {
                // This event and a startup timer race. Whichever comes first only sets
                // MySplashCanBeRemoved, and the second one removes the splash. The lock keeps the
                // two from running this check together.
                if (MySplashCanBeRemoved == true)
                {
                    // The splash is hidden only while still visible. SetStartupPopups runs first
                    // so that the startup popups are in place when the main GUI is uncovered.
                    if (this.MySplash.Visibility == Visibility.Visible)
                    {
                        SetStartupPopups();
                        this.MySplash.Hide();//Make invisible only if main gui was shown where the final startup was done. In else case show() mus be done from summaryscreen where the final startup was done
                        this.MySplash.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    MySplashCanBeRemoved = true; //jepp it took so long to be initalized so the Timer expired before the timer trigger set MySplachCanBeRemoved to true. So no request it here!
                }
            }
        }
        /// <summary>
        /// Returns to whatever state GuiState recorded before the hydraulic options were opened.
        /// </summary>
        private void MyHydraulicOptions_Done(object sender, EventArgs e)
        {
            GuiState.TheInstance.GoBack();
        }
        private void MyServiceView_ShowHydraulicOptions(object sender, EventArgs e)
        {
            GuiState.TheInstance.CurrentState = GUI.State.HydraulicOptions;
        }
        private void MyRun_ShowEnterRAWElevation(object sender, EventArgs e)
        {
            // The raw elevation input is reset before being shown, so no value from an earlier
            // entry remains.
            MyInputNewElevationRAW.Reset();
            AddPopup(MyInputNewElevationRAW);
        }
        private void MyChangeRunningDirection_Done(object sender, EventArgs e)
        {
            RemovePopup(MyChangeRunningDirection);
        }
        /// <summary>
        /// Acts as a toggle: a second click while the popup is open closes it. A null control makes
        /// the click do nothing.
        /// </summary>
        private void MyRibbon_ShowRunningDirectionChange(object sender, EventArgs e)
        {
            if (MyChangeRunningDirection == null) return;
            MyChangeRunningDirection.Reset();
            if (MyPopups.Contains(MyChangeRunningDirection))
            {
                RemovePopup(MyChangeRunningDirection);
            }
            else
            {
                MyChangeRunningDirection.Reset();
                AddPopup(MyChangeRunningDirection);
            }
        }
        private void MyStartBurnIn_StartBurnInTest(object sender, EventArgs e)
        {
            // The burn-in test does not start unless ErrorManagement allows the treadmill to run
            // and no start countdown is already running.
            if (!ErrorManagement.GetInstance.RMCanSafelyRun())
                return;
            if (MyCountdownStartProfile.IsRunning == true)
                return;
            RemovePopup(MyStartBurnIn);
            // Builds the burn-in profile from the hours entered in the popup, runs it in Profile
            // mode and turns off automatic position control.
            CurrentSelectedProfileToStart.TheProfileToStart = RMStandardProfiles.GetBurnInProfile(MyStartBurnIn.Hours);
            CurrentSelectedProfileToStart.Mode = ProfileMode.Profile;
            CurrentSelectedProfileToStart.AutoPositionControl = false;
            // The first profile step supplies the speed, acceleration and elevation shown in the
            // countdown. The cast assumes that step is an RMProfileStepStandard.
            RMProfileStepStandard step = (RMProfileStepStandard)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0];
            // The value of option Basic_SkipCountdowns_138 is passed to the countdown together
            // with the unit "s".
            LogicCountdown lc = new LogicCountdown(LogicCountdown.CountdownType.StartIn,false, 6, "", "", ((OptionInt)OptionsManagement.GetInstance.GetOption(Logic.Service.OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138)).Value, "s", step.SpeedValue, step.AccelerationSpeedValue, step.ElevationValue);
            MyCountdownStartProfile.SetCountdown(lc);
            // With an option value of 0 or less the countdown is still configured, but its popup
            // is not added.
            if (((OptionInt)OptionsManagement.GetInstance.GetOption(Logic.Service.OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138)).Value > 0)
                AddPopup(MyCountdownStartProfile);
        }

        private void MyStartBurnIn_Abort(object sender, EventArgs e)
        {
            RemovePopup(MyStartBurnIn);
        }
        /// <summary>
        /// Checks the same two conditions as the start handler, so the hours popup does not open
        /// when a start would be refused anyway.
        /// </summary>
        private void MyOptionsSettings_StartBurnInTest(object sender, EventArgs e)
        {
            if (!ErrorManagement.GetInstance.RMCanSafelyRun())
                return;
            if (MyCountdownStartProfile.IsRunning == true)
                return;
            AddPopup(MyStartBurnIn);
        }
        private void MyRibbon_ShowHRSelection(object sender, EventArgs e)
        {
            // Without heart rate support a short message explains why. The text differs between
            // the simulator and real hardware, where a USB receiver is suggested.
            if (!HeartRateManager.Instance.IsHeartRateFunctionAvailable)
            {
                AddPopupMessage(GuiHelper.GetString(Logic.Control.MSRInterface.GetInstance is MSRSimulation ? "NoDigitalHRonSimulator" : "HRNotAvailableInsertUSB"), 4);
            }
            else
            {
                MySelectHeartRateSource.SetViewActive(true); // should not be neccessary, but so we are sure Instance.SetCurrentState("Idle") was made
                MySelectHeartRateSource.Reset(); // so that the current HR source is preselected.
                // PopUp tells the selection control what to do after a source has been chosen.
                MySelectHeartRateSource.MyFollowUpAction = SelectHeartrateSource.FollowUpAction.PopUp;
                AddPopup(MySelectHeartRateSource);
            }
        }
        /// <summary>
        /// Handles power-state changes from MSRMini for every device type except the bicycle
        /// ergometer, which ignores them.
        /// </summary>
        private void MSRMini_PowerStateChanged(object sender, PowerStateEventArgs e)
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm,"Power state changed: " + e.newState);
            // On standby a running profile is stopped at once on the raising thread. The GUI
            // update is only queued afterwards, so motion is stopped before the screen changes.
            if (e.newState == PowerStateEventArgs.StateEnum.Standby && OptionsManagement.IsBicycleErgometer == false)
            {
                //Stop profile when standby is not enabled
                if (RMControl.GetInstance.CurrentProfileState != ProfileState.Stopped)
                    RMControl.GetInstance.StopProfile(true);
                this.Dispatcher.InvokeAsync(() =>
                {
                    // Safety messages and the locked screen keep their state through standby, and
                    // any other screen falls back to the main menu.
                    if (GuiState.TheInstance.CurrentState != GUI.State.InitialSafetyMessages && GuiState.TheInstance.CurrentState != GUI.State.TreadmillLocked)
                        GuiState.TheInstance.CurrentState = GUI.State.MainMenu;
                    SetScreenSaverVisible(false, true);
                }, DispatcherPriority.Normal);
            }
            else if (e.newState == PowerStateEventArgs.StateEnum.AllOn && OptionsManagement.IsBicycleErgometer == false)
            {
                // On return to AllOn, the screensaver call is made only if the standby popup is
                // still visible, so a screen the user has already left stays as it is.
                this.Dispatcher.InvokeAsync(() =>
                {
                    if (MyStandbyPopup.Visibility == System.Windows.Visibility.Visible)
                        SetScreenSaverVisible(false, false);
                }, DispatcherPriority.Normal);
            }
        }
        /// <summary>
        /// A ParaControl setup or a remote MSR shows the PC6 standby popup and sets the hydraulic
        /// feedback lines. Any other setup repeats the MSRMini standby handling.
        /// </summary>
        private void MSRInterface_PowerStateChanged(object sender, PowerStateEventArgs e)
        {
            if (OptionsManagement.GetInstance.IsParaControl(true) || Logic.Control.MSRInterface.GetInstance is MSRRemote)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    // The bicycle ergometer ignores power-state changes in this branch as well.
                    if (!OptionsManagement.IsBicycleErgometer)
                    {
                        if (e.newState == PowerStateEventArgs.StateEnum.Standby)
                        {
                            HydraulicManagement.Instance.SetFeedBackLines(true);//should be set anyway in standby but just in case we set it here.
                            if (Logic.Control.MSRInterface.GetInstance is Logic.Control.MSRInterface)//Since in this case VI will not turn the device light in standby or remote
                                ((Logic.Control.MSRInterface)Logic.Control.MSRInterface.GetInstance).DisplayBrightness = 0;
                            AddPopup(MyPC6Standby);
                        }
                        else
                        {
                            // Any state other than Standby closes the PC6 standby popup and clears
                            // the feedback lines.
                            RemovePopup(MyPC6Standby);
                            HydraulicManagement.Instance.SetFeedBackLines(false);
                        }
                    }
                }, DispatcherPriority.Normal);
            }
            else
            {
                // Same standby handling as MSRMini_PowerStateChanged: stop the profile first, then
                // update the GUI on the UI thread.
                Logger.Instance.Log(Logger.LogLevel.ShortTerm,"Power state changed: " + e.newState);
                if (e.newState == PowerStateEventArgs.StateEnum.Standby && OptionsManagement.IsBicycleErgometer == false)
                {
                    //Stop profile when standby is not enabled
                    if (RMControl.GetInstance.CurrentProfileState != ProfileState.Stopped)
                        RMControl.GetInstance.StopProfile(true);
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        if (GuiState.TheInstance.CurrentState != GUI.State.InitialSafetyMessages && GuiState.TheInstance.CurrentState != GUI.State.TreadmillLocked)
                            GuiState.TheInstance.CurrentState = GUI.State.MainMenu;
                        SetScreenSaverVisible(false, true);
                    }, DispatcherPriority.Normal);
                }
                else if (e.newState == PowerStateEventArgs.StateEnum.AllOn)
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        if (MyStandbyPopup.Visibility == System.Windows.Visibility.Visible)
                            SetScreenSaverVisible(false, false);
                    }, DispatcherPriority.Normal);
                }
            }
        }
        /// <summary>
        /// Opens the password popup in owner mode. EnterPassword_Apply accepts the owner pin or the
        /// personal owner password.
        /// </summary>
        private void MyServiceView_ShowResetServicePassword(object sender, EventArgs e)
        {
            EnterPasswordServiceInterval.SetPasswordMode(PasswortMode.Owner);
            AddPopup(EnterPasswordServiceInterval);
        }
        /// <summary>
        /// Restarts the device after a software update. A ParaControl UT unit restarts through
        /// MSRMini, and every other unit restarts through the MSR interface.
        /// </summary>
        private void MySoftwareUpdateView_RestartDevice(object sender, EventArgs e)
        {
            if (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT)
            {
                if (MSRMini.GetInstance.IsOnline)
                    MSRMini.GetInstance.Restart(true);//restarting only is ment when the up has a connection to the Main ( otherwise it turned itselft off)
                else
                {
                    // If MSRMini is offline, only a shutdown is done: the second argument, which
                    // carries the restart choice as in MyShutdownPopup_DoShutdown, is false here.
                    Shutdown(false, false, true);
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Restart after Update but MSRMini is not online. Only shutdown is made. Update was pc:" + Update.Instance.LastUpdateWasParaControl);
                }
            }
            else
            {
                // If the interface is offline, Shutdown is called with the restart argument true,
                // because the update can only finish through a shutdown.
                if (Logic.Control.MSRInterface.GetInstance.IsOnline)
                    Logic.Control.MSRInterface.GetInstance.Restart(true);
                else
                { //no ip but ut:
                    //there has to be a shutdown in order to finish software update.
                    Shutdown(false, true, true);
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Restart Main Terminal after Update but MSR is not online. Only shutdown is made. Update was pc:" + Update.Instance.LastUpdateWasParaControl);
                }
            }
        }
        private void MyOptionsSettings_ShowShutdown(object sender, EventArgs e)
        {
            MyShutdownPopup.setMode(true, false);
            GuiState.TheInstance.CurrentState = GUI.State.ShutdownPopup;
        }
        private void MyShutdownPopup_DoShutdown(object sender, EventArgsShutdown e)
        {

            // The restart choice made in the popup is forwarded as the second Shutdown argument.
            Shutdown(false, e.Restart, true);
        }
        private void HBSInterface_InvalidHBSVersion(object sender, EventArgs e)
        {
            // An invalid HBS version sends the GUI straight to the software update screen.
            GuiState.TheInstance.CurrentState = GUI.State.SoftwareUpdate;
        }
        private void MSRInterface_DisplayBrightnessChanged(object sender, DisplayBrightnessEventArgs e)
        {
            // Brightness 0 is handled as a standby. It is skipped only when this is a ParaControl
            // setup and the event comes from the local MSRInterface.
            if (e.newPercent == 0)
            {
                if (!OptionsManagement.GetInstance.IsParaControl() || !(sender is Logic.Control.MSRInterface))
                {
                    // A running profile is stopped on the raising thread before the GUI work is
                    // queued, except on the bicycle ergometer.
                    if (!OptionsManagement.IsBicycleErgometer && RMControl.GetInstance.CurrentProfileState != ProfileState.Stopped)
                        RMControl.GetInstance.StopProfile(true);
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        // Option Basic_LockDevice_200 decides whether standby leaves the treadmill
                        // locked or on the main menu. Safety messages, the lock screen and the
                        // ergometer keep their state.
                        if (GuiState.TheInstance.CurrentState != GUI.State.InitialSafetyMessages && GuiState.TheInstance.CurrentState != GUI.State.TreadmillLocked && !OptionsManagement.IsBicycleErgometer)
                        {
                            //If the device lock is enabled the treadmill is locked when standby is activated
                            if (((OptionBool)OptionsManagement.GetInstance.GetOption(Logic.Service.OptionsManagement.AvailableOptions.Basic_LockDevice_200)).Value)
                                GuiState.TheInstance.CurrentState = GUI.State.TreadmillLocked;
                            else
                                GuiState.TheInstance.CurrentState = GUI.State.MainMenu;
                        }
                        // The screensaver is activated before it is made visible.
                        MyScreenSaver.ActivateScreensaver();
                        SetScreenSaverVisible(true, false);
                    }, DispatcherPriority.Normal);
                }
            }
        }
        
        /// <summary>
        /// quickstop changed from MSRInterface.
        /// If QS is removed the treadmill is not moving again. last state will be taken.
        /// But if HP treadmill is in Init malfunction the state corosponds to emergency stop and no sate transition will be done.
        /// In this case we move back to Init.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MSRInterface_QuickStopsChanged(object sender, QuickStopsEventArgs e)
        {
            // Re-posts itself to the UI thread. Logging happens only on the UI-thread pass, so
            // each change is logged once.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() => this.MSRInterface_QuickStopsChanged(sender, e), DispatcherPriority.Normal);
                return;
            }
            else
                Logger.Instance.Log(Logger.LogLevel.ShortTerm,"quick stops changed: " + e.NewValue.EStop + ", " + e.NewValue.QS + ", " + e.NewValue.QS1 + ", " + e.NewValue.QS2 + ", " + e.NewValue.QS3 + ", " + e.NewValue.DIPSW1 + ", " + e.NewValue.DIPSW2 + ", " + e.NewValue.DIPSW3 + ", gui: " + GuiState.TheInstance.CurrentState);
            // A release is acted on only when both QS and EStop are clear and the emergency screen
            // is showing. The checks run in a fixed order: locked, self check, paused profile
            // (Summary), safety messages (GoBack), and otherwise the main menu.
            if ((!e.NewValue.QS && !e.NewValue.EStop) && GuiState.TheInstance.CurrentState == GUI.State.EmergencyStop)
            {
                if (GuiState.TheInstance.OldState == GUI.State.TreadmillLocked)
                {
                    GuiState.TheInstance.CurrentState = GUI.State.TreadmillLocked;
                }
                else if (GuiState.TheInstance.OldState == GUI.State.SelfCheck)
                {
                    GuiState.TheInstance.CurrentState = GUI.State.SelfCheck;
                }
                else if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Paused)
                    GuiState.TheInstance.CurrentState = GUI.State.Summary;
                else if (GuiState.TheInstance.OldState == GUI.State.InitialSafetyMessages)
                    GuiState.TheInstance.GoBack();
                else
                {
                    GuiState.TheInstance.CurrentState = GUI.State.MainMenu;
                }
            }
            else if (e.NewValue.QS || e.NewValue.EStop)
            {
            
                if (GuiState.TheInstance.CurrentState != GUI.State.EmergencyStop)
                {
                    if (OptionsManagement.GetInstance.GetDeviceTypeOption() == 3) // should not be running if Manual, was not managed in MP6, was it??
                    {
                        // On the local MSRInterface, speed is set to 0 at once with acceleration
                        // 1.735 in Exact units. The profile is then paused with PauseProfile()
                        // without an argument.
                        if (Logic.Control.MSRInterface.GetInstance is Logic.Control.MSRInterface)
                        {
                            //MCU6 Hardware lesson: Quickstop is hold by string in MSR Controller. The actual readout of the key
                            //will done on a PWM from STM32 and it takes about 100ms to decelerate down the MSR-Motor. When we stop the profile here it is regarded to that 100ms. 
                            //But if CRM is running well it will already set the profile to standstill which coul result in restarting after async stop for a short time so that QS can be ignored
                            //this happend potentially because we are not in init sequence since the defibs are enabeled.
                            double SlowCurrent = 1.735; // at least some 
                            ((Logic.Control.MSRInterface)Logic.Control.MSRInterface.GetInstance).SetSpeedImmediatly(new SpeedValue(0.0d, SpeedValue.UnitType.kmh), new AccelerationValue(SlowCurrent, AccelerationValue.AccelerationUnitEnum.Exact));
                            BasicControl.GetInstance.PauseProfile();
                        }
                        else
                        {//MSR Remote:
                            // A remote MSR only pauses the profile with true, without an immediate
                            // speed command.
                            BasicControl.GetInstance.PauseProfile(true);

                        }
                    }
                    else
                        BasicControl.GetInstance.PauseProfile(true);
                    // The state changes only after the pause calls have returned.
                    GuiState.TheInstance.CurrentState = GUI.State.EmergencyStop;
                }
            }
            // SetMode runs on every call, including releases and repeats that changed no state, so
            // the emergency screen always shows the latest flags.
            if (MyEmergencyStop != null)//don't change order
                MyEmergencyStop.SetMode(e.NewValue);
        }
        private void MSRInterface_InvalidMSRVersion(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The speed input popup is reused for torque. It is reset before the torque mode and the
        /// range from 0 to MaxTorque are set.
        /// </summary>
        private void MyMainMenu_Torque_Clicked(object sender, EventArgs e)
        {
            MyInputNewSpeed.Reset();
            MyInputNewSpeed.SetMode(InputNewValueBase.Mode.StartTorque);
            MyInputNewSpeed.SetRange(0.0d, OptionsManagement.GetInstance.MaxTorque);
            AddPopup(MyInputNewSpeed);
        }
        /// <summary>
        /// Same reuse as for torque, with the range taken as power values from 0 to MaxPower.
        /// </summary>
        private void MyMainMenu_Power_Clicked(object sender, EventArgs e)
        {
            MyInputNewSpeed.Reset();
            MyInputNewSpeed.SetMode(InputNewValueBase.Mode.StartPower);
            MyInputNewSpeed.SetRange(new PowerValue(0.0), OptionsManagement.GetInstance.MaxPower);
            AddPopup(MyInputNewSpeed);
        }
        private void MySoftwareUpdateView_Done(object sender, EventArgs e)
        {
            // While the MSR or Fi version is still incompatible, closing the update screen keeps
            // the GUI in SoftwareUpdate. Otherwise it returns to the previous state.
            if (Logic.Control.MSRInterface.GetInstance.IncompatibelMSRVersion || Logic.Control.MSRInterface.GetInstance.IncompatibelFiVersion)
                GuiState.TheInstance.CurrentState = GUI.State.SoftwareUpdate;
            else
                GuiState.TheInstance.GoBack();
        }
        private void MyServiceView_ShowSoftwareUpdate(object sender, EventArgs e)
        {
            // A ParaControl setup that is not a UT and has no MSR connection gets a short message
            // instead of the update screen.
            if (OptionsManagement.GetInstance.IsParaControl() && !OptionsManagement.GetInstance.IsUT && !Logic.Control.MSRInterface.GetInstance.IsOnline)
                this.SetShortPopup(GuiHelper.GetString("NoUpdateWhenPC6NotConnected"), 5, false, false, false);
            else
                GuiState.TheInstance.CurrentState = GUI.State.SoftwareUpdate;
        }
        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The message and stack trace are logged at LifeTime level. An inner exception is
            // logged only one level deep.
            Logger.Instance.Log(Logger.LogLevel.LifeTime, "Unhandled Exception: " + e.Exception.Message + Environment.NewLine + "Stacktrace: " + e.Exception.StackTrace);
            if (e.Exception.InnerException != null)
            {
                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Unhandled inner Exception: " + e.Exception.InnerException.Message + Environment.NewLine + "Stacktrace: " + e.Exception.InnerException.StackTrace);
            }
                // After logging, a message box shows the message followed by the stack trace.
                MessageBox.Show("Unhandled error: " + e.Exception.Message+e.Exception.StackTrace, "Error");
        }
        #region language
        /// <summary> Sets the strings which have to be set in runtime
        /// </summary>
        private void DisplayOptions_LanguageChanged(object sender, EventArgs e)
        {
            // Re-reads the localized texts that are set in code rather than bound to resources,
            // including the elevation unit string.
            MyInputNewElevation.UnitString = ElevationValue.GetCurrentUnitString();
            PopupIgnoreText.Text = GuiHelper.GetString("IgnoreUpdate");
            PopupUpdateText.Text = GuiHelper.GetString("UpdateSW");
            PopupOKText.Text = GuiHelper.GetString("OK");
            MyInputNewElevationRAW.HeaderString = GuiHelper.GetString("EnterNewElevation");
            MyInputNewElevationRAW.UnitString = GuiHelper.GetString("Increment");
            WarningHR.Text = GuiHelper.GetString("HRDanger");
            // A language change also sets the service-interval password popup back to manufacturer
            // mode.
            EnterPasswordServiceInterval.SetPasswordMode(PasswortMode.Manufacturer);
        }
        #endregion language
        #region Password
        private void EnterPassword_AbortInput(object sender, EventArgs e)
        {
            // Only closes the popup; nothing else is reset.
            RemovePopup(EnterPasswordServiceInterval);
        }
        private void EnterPassword_Apply(object sender, EventArgs e)
        {
            // Both the fixed owner pin and the personal owner password are accepted. With a wrong
            // entry the popup stays open and nothing happens.
            if (EnterPasswordServiceInterval.CurrentValueString == OptionsManagement.OwnerPin || PersonalisationSettings.CheckPersonalPassword(PersonalisationSettings.CustomPWEnum.Owner, EnterPasswordServiceInterval.CurrentValueString))
            {
                // The popup is removed before the service interval is reset.
                RemovePopup(EnterPasswordServiceInterval);
                MyServiceView.DoResetServiceInterval();
            }
        }
        private void MyLockScreen_EnterPinCode(object sender, EventArgs e)
        {
            // The pin-entry control is shared with other uses, so it is fully set up for unlocking
            // on each call: header, password mode, expected unlock pin, custom password kind, and
            // a range from 0 to 9999999.
            MyEnterLockPinCode.HeaderString = "Pin Code";
            MyEnterLockPinCode.ResetInput();
            MyEnterLockPinCode.UnitString = "";
            MyEnterLockPinCode.IsPassword = true;
            // Only the first element of ExpectedPassword is set. The abort handler reads that
            // element to tell which use opened the control.
            MyEnterLockPinCode.ExpectedPassword = new string[] { OptionsManagement.UnlockPin };//pin for unlock
            MyEnterLockPinCode.CustomPWMode = PersonalisationSettings.CustomPWEnum.Unlock;
            MyEnterLockPinCode.MinValue = 0.0f;
            MyEnterLockPinCode.MaxValue = 9999999;
            // The lock screen is reset before the pin entry is placed on top of it.
            MyLockScreen.Reset();
            AddPopup(MyEnterLockPinCode);
        }
        private void MyEnterLockPinCode_AbortInput(object sender, EventArgs e)
        {
            // The popup is removed first. If it was opened for the perturbation pin, aborting also
            // sets both the perturbation state and the high-acceleration state to NotAllowed for
            // the warning's ID.
            RemovePopup(MyEnterLockPinCode);
            if (MyEnterLockPinCode.ExpectedPassword[0] == OptionsManagement.PerturbationPin)
            {
                Perturbation.Instance.SetPerturbationState(Perturbation.PerturbationStateEnum.NotAllowed, this.MyPerturbationWarning.ID);
                Perturbation.Instance.SetHighAccelerationState(Perturbation.PerturbationStateEnum.NotAllowed, this.MyPerturbationWarning.ID);
            }
        }
        #endregion Password
    }
}
