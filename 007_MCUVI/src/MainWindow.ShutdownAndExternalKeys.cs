using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MCU_VI.GUI;
using MCU_VI.Logic;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.Logic.Communication.Protocols.ExtendedRemote;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Service;
using XDOP.Transport;

namespace MCU_VI
{
    /// <summary>
    ///     Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        private void MyEnterLockPinCode_Apply(object sender, EventArgs e)
        {
            // The popup is closed before the PIN is checked, so a wrong PIN also closes it; only
            // the lock screen is marked invalid.
            RemovePopup(MyEnterLockPinCode);
            // Both PIN checks below are separate ifs, not else-if, so a PIN equal to both runs
            // both branches. ExpectedPassword must hold at least one entry, since index 0 on an
            // empty one throws.
            if (MyEnterLockPinCode.ExpectedPassword[0] == OptionsManagement.UnlockPin)
            {
                if (MyEnterLockPinCode.CurrentValueString == OptionsManagement.UnlockPin || (MyEnterLockPinCode.CustomPWMode == PersonalisationSettings.CustomPWEnum.Unlock && PersonalisationSettings.CheckPersonalPassword(PersonalisationSettings.CustomPWEnum.Unlock, MyEnterLockPinCode.CurrentValueString)))
                {
                    // On MCU5 the unlock is sent to the hardware and the lock screen is left in
                    // place here; other devices unlock directly in the GUI.
                    if (MSRInterface.GetInstance is MSRMCU5)
                    {
                        MSRMCU5.Instance.SetMCU5LockState(false);
                    }
                    else
                    {
                        RemovePopup(MyLockScreen);
                        MyRibbon.Visibility = Visibility.Visible;
                        // Return target after unlocking: first start (no previous state) goes to
                        // the safety messages, a paused summary goes back to the summary, anything
                        // else goes to the main menu.
                        if (GuiState.TheInstance.OldState == State.Unset)
                        {
                            GuiState.TheInstance.CurrentState = State.InitialSafetyMessages;
                        }
                        else if (GuiState.TheInstance.OldState == State.Summary && RMControl.GetInstance.CurrentProfileState == ProfileState.Paused)
                        {
                            GuiState.TheInstance.CurrentState = State.Summary;
                        }
                        else
                        {
                            GuiState.TheInstance.CurrentState = State.MainMenu;
                        }
                    }
                }
                else
                {
                    MyLockScreen.SetInvalid();
                }
            }
            if (MyEnterLockPinCode.ExpectedPassword[0] == OptionsManagement.PerturbationPin)
            {
                // A refused perturbation start returns silently, with no message to the user; the
                // PIN popup is already gone.
                if (!ErrorManagement.GetInstance.RMCanSafelyRun())
                {
                    return;
                }

                if (MyCountdownStartProfile.IsRunning)
                {
                    return;
                }

                if (MyPerturbationWarning.isHighAccelMode)
                {
                    // starts high accel profile and enables it to be used
                    if (RMControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
                    {
                        RMControl.GetInstance.StartProfile(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.HighAccelerationProfile), ProfileMode.Profile, 0);
                    }
                    else if(RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.HighAcceleration)
                    {
                        RMControl.GetInstance.StartProfile(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.HighAccelerationProfile), ProfileMode.Profile, 0);
                    }
                    // The state is set to Allowed twice, first for -99 and then for the warning's
                    // ID, after the profile start above.
                    Perturbation.Instance.SetHighAccelerationState(Perturbation.PerturbationStateEnum.Allowed, -99);
                    Perturbation.Instance.SetHighAccelerationState(Perturbation.PerturbationStateEnum.Allowed, MyPerturbationWarning.ID);
                }
                else
                {
                    if (RMControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
                    {
                        RMControl.GetInstance.StartProfile(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.PerturbationProfile), ProfileMode.Profile, 0);
                    }
                    else if(RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.Perturbation)
                    {
                        RMControl.GetInstance.StartProfile(RMStandardProfiles.GetProfile(RMStandardProfiles.AvailableProfiles.PerturbationProfile), ProfileMode.Profile, 0);
                    }
                    Perturbation.Instance.SetPerturbationState(Perturbation.PerturbationStateEnum.Allowed, -99);
                    Perturbation.Instance.SetPerturbationState(Perturbation.PerturbationStateEnum.Allowed, MyPerturbationWarning.ID);
                }
            }
            return;
        }

        private void MSR_Shutdown(object sender, ShutdownEventArgs e)
        {
            // Hardware events can arrive on another thread; InvokeAsync marshals without blocking
            // the sender.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => MSR_Shutdown(sender, e));
                return;
            }

            SetScreenSaverVisible(false, false);
            Shutdown(e.Emergency, e.Restart, false);
        }

        private void ProtocolManagement_ExternalProtocolCreated1(object sender, ExternalProtocolCreatedEventArgs protocol)
        {
            protocol.Protocol.ExternalControlRequested += MyMCU6Interface_ExternalControlRequested;
            if (protocol.Protocol is coscomv4_Service_DeviceImplementation)
            {
                ((coscomv4_Service_DeviceImplementation) protocol.Protocol).MyExtendedRemote.ShowUserMessageChanged += MyExtendedRemote_ShowUserMessageChanged;
                ((coscomv4_Service_DeviceImplementation) protocol.Protocol).MyExtendedRemote.ShowUserImageChanged += MyExtendedRemote_ShowUserImageChanged;
                ((coscomv4_Service_DeviceImplementation) protocol.Protocol).MyExtendedRemote.StartProfileChanged += MyExtendedRemote_StartProfileChanged; 
                ((coscomv4_Service_DeviceImplementation)protocol.Protocol).MyExtendedRemote.NewPermissionsRequested += MyExtendedRemote_NewPermissionsRequested;
            }
        }

        void MyExtendedRemote_NewPermissionsRequested(object sender, ExtendedRemote_Service_IDevice.NewPermissionRequestEventArgs e)
        {
            // The requested permissions are set before the popup is made visible.
            NewExtRequestPermission.SetRequestedPermissions(e.Name, e.Request);
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.Invoke((Action) (() => { NewExtRequestPermission.Visibility = Visibility.Visible; }));
            }
        }

        private void MyExtendedRemote_StartProfileChanged(object sender, ExtendedRemote_Service_IDevice.StartProfileEventArgs e)
        {
            // The profile and callback are set before the popup is made visible.
            NewExtProfile.SetProfileToShow(e.ProfileToStart, e.ResultCallback);
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.Invoke((Action) (() => { NewExtProfile.Visibility = Visibility.Visible; }));
            }
        }

        private void MyExtendedRemote_ShowUserImageChanged(object sender, ExtendedRemote_Service_IDevice.ShowUserMessageEventArgs e)
        {
            SetExtendedRemotePopup(e.ExtSourceName, e.NewImageSource, (uint)e.SecondsToShow);
        }

        public void SetExtendedRemotePopup(string extSourceName, System.Windows.Media.ImageSource source, uint secsToShow, bool ToSlowMessage = false)
        {
            // Popups are suppressed while in Run. While the too-slow popup is active, only the
            // too-slow message itself gets through.
            if (GuiState.TheInstance.CurrentState == State.Run)
                return;
            //especially for options with a lower priority, like radio message pop up when its not used
            if (ClockGenerator.GetInstance.ShowToSlowPopup && !ToSlowMessage)
            return;
            
            // Invoke is synchronous, so a caller off the UI thread waits until the popup is shown.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.Invoke((Action) (() => { SetExtendedRemotePopup(extSourceName, source, secsToShow, ToSlowMessage); }));
                return;
            }
            MyExtRemotePopup.SetExtendedRemotePopup(extSourceName, source, secsToShow, ToSlowMessage);
            MyExtRemotePopup.Visibility = Visibility.Visible;
        }

        private void MyExtendedRemote_ShowUserMessageChanged(object sender, ExtendedRemote_Service_IDevice.ShowUserMessageEventArgs e)
        {
            SetExtendedRemotePopup(e.ExtSourceName, e.Message, (uint)e.SecondsToShow);
        }

        private void MinimizeWindow(object sender, EventArgs e)
        {
            WindowState = WindowState.Minimized;
           // Starts the Windows shell after minimizing the window.
           System.Diagnostics.Process.Start("explorer");
        }

        private void Shutdown(bool emergency, bool restart, bool sendRestartToMSR)
        {
            // Re-entry guard. The state is set synchronously below, before any async work, so a
            // second shutdown request during the sequence is ignored.
            if (GuiState.TheInstance.CurrentState == State.Shutdown)
            {
                return;
            }

            MyShutdown.Reset();
            MyShutdown.SetIsEmergencyOff(emergency);
            GuiState.TheInstance.CurrentState = State.Shutdown;

#if LEGACY_VERSION // written for another version: AudioPlayer, Cadence, SystemInfo, TreadmillInformation ... stand nowhere
            // The first steps run on the UI thread. The 1 s delay is awaited, so the UI stays
            // responsive while the shutdown screen shows.
            Dispatcher.InvokeAsync(async () =>
            {
                MSRInterface.GetInstance.StopDataTransmission(false);
                RMControl.GetInstance.BeforeStopAction();
                await Task.Delay(1000);

                // An audio failure is swallowed so that it cannot stop the shutdown.
                try
                {
                    AudioPlayer.Instance.SetPowerState(AudioPlayer.State.Off);
                }
                catch
                {
                }

                // The remaining steps block with Wait(), so they run on a pool thread rather than
                // the dispatcher.
                await Task.Run(() =>
                {
                    try
                    {
                        System.Threading.Thread.CurrentThread.IsBackground = true;

                        Task.Delay(3000).Wait();
                        if (!emergency)
                        {
                            System.Windows.Controls.Button btnEmergencyStop = (System.Windows.Controls.Button)MyRibbon.btnEmergencyStop;
                            if (Dispatcher.Invoke(() => btnEmergencyStop.IsEnabled))
                            {
                                MSRInterface.GetInstance.EnableStop(false);
                            }
                        }
                        // Only a running profile is stopped, followed by a 400 ms wait before the
                        // clock and connections are closed.
                        if (RMControl.GetInstance.CurrentProfileState == ProfileState.Running)
                        {
                            RMControl.GetInstance.StopProfile();
                            Task.Delay(400).Wait();
                        }
                        if (OptionsManagement.IsCRPM)
                        {
                            ClockGenerator.GetInstance.Stop();
                            Cadence.Instance.Reset();
                        }
                        ClockGenerator.GetInstance.Stop();
                        if (sendRestartToMSR)
                        {
                            MSRInterface.GetInstance.Restart();
                        }
                        String mcu5Serial = SystemInfo.MCU5Serial;
                        String mcu6Serial = SystemInfo.MCU6Serial;
                        TreadmillInformation.SerializeTreadmillInformations(restart, mcu5Serial, mcu6Serial);
                        var logger = Logger.Instance;
                        logger.Log(Logger.LogLevel.LongTerm, "Shutdown MCU6");
                        if (logger.LoggingEnabled)
                        {
                            logger.Close();
                        }

                        if (OptionsManagement.IsTreadmill && OptionsManagement.SrcType != OptionsManagement.SrcTypeEnum.LT170)
                            CloseMCU5();
                        else
                            MSRInterface.GetInstance.CloseConnection();
                        ClockGenerator.GetInstance.Stop();
                        XDOP.Base.XDOPTransportManagerBase.Instance.Destroy();
                        // An emergency off never issues an OS shutdown. Otherwise Windows is
                        // powered off (-s) or rebooted (-r) with zero delay.
                        if (!emergency)
                        {
                            if (!restart)
                                System.Diagnostics.Process.Start("shutdown", "-s -t 0");
                            else
                                System.Diagnostics.Process.Start("shutdown", "-r -t 0");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the sequence shows the exception text and asks the
                        // operator to switch off by hand.
                        MessageBox.Show("Shutdown fehlgeschlagen, bitte manuell ausschalten!" + Environment.NewLine + ex.ToString());
                    }

                    // After a normal power-off this task never completes; it sleeps in a loop so
                    // the app stays on the shutdown screen until Windows ends it. Restart and
                    // emergency let it finish.
                    if (!restart && !emergency)
                    {
                        Task.Delay(2000).Wait();
                        while (true)
                        {
                            Task.Delay(60000).Wait();
                        }
                    }
                });
            });
#else
            Dispatcher.InvokeAsync(new ShutdownRequest { emergency = emergency, restart = restart, sendRestartToMSR = sendRestartToMSR }.ShutdownAsync);
#endif
        }

        private sealed class ShutdownRequest
        {
            public bool emergency;
            public bool restart;
            public bool sendRestartToMSR;

            #pragma warning disable CS1998
            internal async Task ShutdownAsync()
            #pragma warning restore CS1998
            {
                // The belt and elevation are stopped before anything else. Each later stage has
                // its own try block, so a failure there cannot skip this stop or the steps that
                // follow it.
                try
                {
                    Perturbation.Instance.Stop();
                    // Bicycle ergometer setups send no belt or elevation commands.
                    if (!OptionsManagement.IsBicycleErgometer)
                    {
                        MSRInterface.GetInstance.StopBelt();
                        MSRInterface.GetInstance.HoldElevation();
                    }
                }
                catch (Exception)
                {
                    // Logging gets its own guard so that a logger failure cannot escape the catch
                    // and abort the shutdown.
                    try
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Shutdown stop belt was not possible!");
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    if (emergency)
                    {
                        Logger.Instance.Log(Logger.LogLevel.LongTermError, "Emergency Shutdown!, restart: " + restart.ToString());
                    }
                    else
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Shutting system down. restart:" + restart.ToString());
                    }

                    try
                    {
                        // A failure in FireShutdown is only logged, so the clock generator is
                        // still stopped afterwards.
                        OptionsManagement.GetInstance.FireShutdown(restart);
                    }
                    catch (Exception f)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Shutting system error fire: "+f.Message);
                    }
                    ClockGenerator.GetInstance.Stop();
                }
                catch (Exception)
                {
                }
                try
                {
                    Logger.Instance.Close();


                    try
                    {
                        // The MSRMini restart is sent only for ParaControl with UT, and only when
                        // the request asked for it.
                        if (sendRestartToMSR && OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT)
                        {
                            MSRMini.GetInstance.Restart(restart);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Debug builds and ParaControl setups without UT only exit this application.
                    // All other setups shut down or restart Windows itself.
                    if (OptionsManagement.GetInstance.IsDebugVersion || (OptionsManagement.GetInstance.IsParaControl() && !OptionsManagement.GetInstance.IsUT))
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                    else
                    {
                        // The PC reboots only when both sendRestartToMSR and restart are set.
                        // Every other combination powers it off, and "/t 0" means there is no
                        // delay.
                        Process.Start(new ProcessStartInfo("shutdown", (sendRestartToMSR & restart ? "/r" : "/s") + " /t 0") { CreateNoWindow = true, UseShellExecute = false });
                    }
                }
                catch (Exception exc)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Shutting system error restart: " + exc.Message);
                }
            }
        }


        private void MyRibbon_GoBackToRun(object sender, EventArgs e)
        {
            GuiState.TheInstance.CurrentState = State.Run;
        }

        private void MyRibbon_ModeClicked(object sender, EventArgs e)
        {
            if (GuiState.TheInstance.CurrentState == State.Run)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Main menu while running");
                GuiState.TheInstance.CurrentState = State.MainMenu;
            }
        }

        private void ParameterDisplaySpeed_StartSpeedQuickstartChanged(object sender, EventArgsQuickStartSpeed e)
        {
            MyMainMenu.SetQuickstartBorderVisible(!e.IsReset);
        }

        private async void Print_ChangeVisualTree(object sender, VisualTreeEventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                await Dispatcher.InvokeAsync(() =>
                {
                    if (e.AddToVisualTree)
                    {
                        MainGrid.Children.Add(MyRun);
                    }
                    else
                    {
                        if (MainGrid.Children.Contains(MyRun))
                        {
                            MainGrid.Children.Remove(MyRun);
                        }
                    }
                });
            }
        }

        private void MyHelp_ViewDone(object sender, EventArgs e)
        {
            RemovePopup(MyHelp);
            // The popup layer only takes input while help is shown.
            Popups.IsHitTestVisible = false;

        }

        private void MyRibbon_ShowHelp(object sender, EventArgs e)
        {
            MyHelp.Reset();
            AddPopup(MyHelp);
            Popups.IsHitTestVisible = true;
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Show help screen");
            MyHelp.MyFocus();
        }

        private void MyExternalProtocolSettings_Done(object sender, EventArgs e)
        {
            GuiState.TheInstance.GoBack();
            MyRibbon.UpdateRemoteControlIcon();
        }

        private void MyRibbon_ShowExternalSettings(object sender, EventArgs e)
        {
            GuiState.TheInstance.CurrentState = State.ExternalProtocolSettings;
        }

        private void MyAllowExternalControl_Done(object sender, EventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => MyAllowExternalControl_Done(sender, e));
                return;
            }
            RemovePopup(MyAllowExternalControl);
        }

        private void MyMCU6Interface_ExternalControlRequested(object sender, ExternalControlReqeuestEventArgs e)
        {
            if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_QueryRequestControl_311))
            {
                // With the query option off, every request is allowed at once and no popup is
                // shown.
                ProtocolManagement.Instance.SetExternalControlAllowed(e.ExternalInterface.Id, RequestControlState.Allowed, true);
                return;
            }
            // new logic to allow remote control, when already enabled
            if (ProtocolManagement.Instance.Get_ControlAllowed(e.ExternalInterface.Id))
            {
                return;
            }
            // Three or more earlier declines refuse control without asking. The decline counter is
            // raised on every request that gets past here, including ones later allowed by a
            // trusted IP.
            if (e.ExternalInterface.LastRequestControlDecline.Count > 2)
            {
                ProtocolManagement.Instance.SetExternalControlAllowed(e.ExternalInterface.Id, RequestControlState.NotAllowed, true);
                return;
            }
            e.ExternalInterface.AddRequestControlDecline();
            //check if we can trust the ip (UI only)
            if (e.ExternalInterface is coscomv4_Service_DeviceImplementation && ((coscomv4_Service_DeviceImplementation)e.ExternalInterface).TransportParameter is TCPServerTransport)
            {
                TCPServerTransport tcpServer = (TCPServerTransport)((coscomv4_Service_DeviceImplementation)e.ExternalInterface).TransportParameter;
                // A trusted IP skips the popup only if one of its permissions is PC6Window with
                // the value Allowed; any other permission set still shows the popup.
                if (tcpServer.getClienIP() != null && ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs.ContainsKey(tcpServer.getClienIP().ToString()))
                {
                    foreach (ProtocolManagement.ExtendedRemoteServicePermissions permission in ProtocolManagement.Instance.ExtendedRemoteServiceTrustedIPs[tcpServer.getClienIP().ToString()])
                    {
                        if (permission.Flag == ProtocolManagement.ExtendedRemoteServicePermissionsFlag.PC6Window
                            && permission.FlagValue == ProtocolManagement.ExtendedRemoteServicePermissionsFlagValue.Allowed)
                        {
                            ProtocolManagement.Instance.SetExternalControlAllowed(e.ExternalInterface.Id, RequestControlState.Allowed, true);
                            return;
                        }
                    }
                }
            }
            // set details before SetExternalControl is executed!
            MyAllowExternalControl.SetDetails(e.ExternalInterface, e.Message);
            // The pending state is set before the popup is queued on the dispatcher, so the
            // interface is pending while the popup is not yet visible.
            ProtocolManagement.Instance.SetExternalControlAllowed(e.ExternalInterface.Id, RequestControlState.RequestPending, true);
            this.Dispatcher.InvokeAsync(() =>
            {
                SetScreenSaverVisible(false, false);
                AddPopup(MyAllowExternalControl);
            });
        }

        private void MyConvertProfile_Done(object sender, EventArgs e)
        {
            RemovePopup(MyConvertProfile);
        }

        /// <summary>
        /// Sets the visibility of the screensaver and other elements
        /// </summary>
        /// <param name="screensaver">screensaver</param>
        /// <param name="standbyPopup">standbyPopup disables more elements e.g. ExternalKeysChanged</param>
        private void SetScreenSaverVisible(bool screensaver, bool standbyPopup = false)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                // InvokeAsync returns at once, so callers off the UI thread do not wait for the
                // change.
                Dispatcher.InvokeAsync(() => SetScreenSaverVisible(screensaver, standbyPopup));
                return;
            }

            // check if device gets locked. Else itsn't possible to perform WM_DEVICECHANGE if prev state is standby
            if (MyScreenSaver.Visibility == Visibility.Visible && screensaver == false && !OptionsManagement.IsBicycleErgometer && ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_LockDevice_200, typeof(OptionBool))).Value)
            {
                if (MSRInterface.GetInstance.DeviceWakeUpCheckLock)
                {
                    GuiState.TheInstance.CurrentState = State.TreadmillLocked;
                }
                MSRInterface.GetInstance.DeviceWakeUpCheckLock = true;
            }

            MyScreenSaver.Visibility = screensaver ? Visibility.Visible : Visibility.Collapsed;
            MyHelp.SetScreenSaverVisible(screensaver | standbyPopup);
            // The ribbon is hidden while either the screensaver or the standby popup shows.
            MyRibbon.Visibility = (screensaver | standbyPopup) ? Visibility.Collapsed : Visibility.Visible;
            MyStandbyPopup.Visibility = standbyPopup ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ExternalKeysChanged(object sender, KeyboardKeyChangedEventArgs er)
        {
            // Keys are ignored until the GUI has left its initial state; this is checked before
            // marshalling.
            if (GuiState.TheInstance.CurrentState == State.Unset)
            {
                return;
            }
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => ExternalKeysChanged(sender, er));
                return;
            }

            //Idea: every time keyboard is used and popup visible just forward it
            if(UltimateMainGrid.Children.Contains(MyOverAndOut))
            {
                MyOverAndOut.ExternalKeysChanged(er);
                return;
            }

            //Bugfix: if screensaver is visible and new key is down do nothing except
            //disable screensaver
            if (MyScreenSaver.Visibility == Visibility.Visible)
            {
                // While the screensaver shows, a key press never wakes it. Down events are
                // swallowed (Stop or Pause only hold elevation), and the screensaver is dismissed
                // only by a batch with no key down, in practice the release. If either display
                // brightness is 0, keys are ignored entirely and the screensaver stays.
                if ((MSRInterface.GetInstance.DisplayBrightness == 0) || (MSRMini.GetInstance.DisplayBrightness == 0))
                    return;

                bool tmpUsedKey = false;
                foreach (KeyboardKeyChangedEventArgs.KeyEvent keyEvent in er.ChangedKeys)
                {
                    if (keyEvent.IsDown)
                    {
                        if ((keyEvent.Key == KeyboardKey.Stop) || (keyEvent.Key == KeyboardKey.Pause))
                            MSRInterface.GetInstance.HoldElevation();

                        tmpUsedKey = true;
                    }
                }
                if (tmpUsedKey)
                    return;

                SetScreenSaverVisible(false, false);
                MyScreenSaver.DisableScreensaver();
                GuiState.TheInstance.SetLastInteraction(false);
                return;
            }
            if (GuiState.TheInstance.CurrentState == State.EmergencyStop)
            {
                return;
            }
            if (GuiState.TheInstance.CurrentState == State.TreadmillLocked)
            {
                return;
            }
            if (GuiState.TheInstance.CurrentState == State.SoftwareUpdate)
            {
                return;
            }
            // The service view is left on any key, and the key is then processed normally, without
            // returning.
            if (GuiState.TheInstance.CurrentState == State.ServiceView)
            {
                GuiState.TheInstance.GoBack();
            }
            if (GuiState.TheInstance.CurrentState == State.SelfCheck)
            {
                return;
            }

            foreach (KeyboardKeyChangedEventArgs.KeyEvent keyEvent in er.ChangedKeys)
            {
                if (keyEvent.IsDown)
                {
                    GuiState.TheInstance.SetLastInteraction(true);
                    Sounds.Instance.Beep(false);
                }
                else
                {
                    GuiState.TheInstance.SetLastInteraction(false);
                }


                //bool isPauseButtonStyle Pause pressed
                if (keyEvent.Key == KeyboardKey.Stop)
                {
                    if (Popups.Children.Contains(MyAllowExternalControl))
                    {
                        MyAllowExternalControl.ExternalKeysChanged(er);
                    }
                    if (keyEvent.IsDown)
                    {
                        if (OptionsManagement.IsTreadmill && MSRInterface.GetInstance.CurrentElevationSystemState == ElevationSystemState.Referencing)
                        {
                            MSRInterface.GetInstance.AbortElevationReference();
                        }
                        if (GuiState.TheInstance.CurrentState != State.Run)
                        {
                            if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Running || 
                                BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen ||
                                BasicControl.GetInstance.CurrentProfileState == ProfileState.FrozenNullSpeed)
                            {
                                //Pause profile on Treadmill or reduce speed immediately - this is now handled in PauseProfile
                                BasicControl.GetInstance.PauseProfile(true);
                                return;
                            }
                        }

                        // On a treadmill, elevation is held on Stop whenever the RM profile is not
                        // running.
                        if (OptionsManagement.IsTreadmill)
                        {
                            //Lower elevation even in RM_IF_Extended
                            if (RMControl.GetInstance.CurrentProfileState != ProfileState.Running)
                                MSRInterface.GetInstance.HoldElevation();
                        }
                    }
                    else
                    {
                        // A Stop release while the start countdown is the top popup goes to the
                        // countdown only.
                        if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyCountdownStartProfile)
                        { 
                            MyCountdownStartProfile.ExternalKeysChanged(er);
                            return;
                        } 

                    }
                }

                // A Start release goes to the countdown first if it is on top; otherwise it raises
                // acceleration in Run or while a profile runs.
                if (keyEvent.Key == KeyboardKey.Start && !keyEvent.IsDown)
                {
                        if (Popups.Visibility == Visibility.Visible && MyPopups.LastOrDefault() == MyCountdownStartProfile)
                        {
                            MyCountdownStartProfile.ExternalKeysChanged(er);
                            return;
                        }
                    
                    
                    if (GuiState.TheInstance.CurrentState == State.Run ||
                        RMControl.GetInstance.CurrentProfileState == ProfileState.Running)
                    {
                        MSRInterface.GetInstance.IncreaseAcceleration();
                    }
                }
                // There is no IsDown check here, so the key release also reaches this branch.
                if (keyEvent.Key == KeyboardKey.CoolDown)
                {
                        if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Running || 
                            BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen||
                            BasicControl.GetInstance.CurrentProfileState == ProfileState.FrozenNullSpeed)
                        {
                        if (!BasicControl.GetInstance.IsInCoolDown)
                        {
                            MyRun.StartCooldown();
                        }
                    }
                }
                // Menu, when paused or stopped, ends the summary by stopping the profile, or else
                // goes to the main menu. The continue goes on with the next key instead of
                // forwarding to the ribbon.
                if (keyEvent.Key == KeyboardKey.Menu)
                {
                    if (GuiState.TheInstance.CurrentState == State.Summary)
                    {
                        // reset treadmill after summary when paused and stop is pushed
                        if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Paused || BasicControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
                        {
                            BasicControl.GetInstance.StopProfile(false, null, false);
                            continue;
                        }
                    }
                    // During the safety messages, Menu is always forwarded to the ribbon.
                    if(GuiState.TheInstance.CurrentState != State.InitialSafetyMessages)
                    {
                        if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Paused || BasicControl.GetInstance.CurrentProfileState == ProfileState.Stopped)
                        {
                            GuiState.TheInstance.CurrentState = State.MainMenu;
                            continue;
                        }
                    }
                    MyRibbon.ExternalKeysChanged(er);
                } 
                else if(keyEvent.Key == KeyboardKey.SpeedMinus || keyEvent.Key == KeyboardKey.SpeedPlus)
                {
                    // Speed keys go to the speed display while the parameter ribbon shows, and to
                    // the current input dialog otherwise.
                    if (ParameterRibbon.Visibility == Visibility.Visible)
                    {
                        ParameterDisplaySpeed.ExternalKeysChanged(er);
                        continue;
                    }
                    CurrentInputDialog.ExternalKeysChanged(er);
                }
                else if (keyEvent.Key == KeyboardKey.ElevationDown || keyEvent.Key == KeyboardKey.ElevationUp)
                {
                    // Elevation keys are dropped during the safety messages.
                    if (GuiState.TheInstance.CurrentState != State.InitialSafetyMessages)
                    {
                        ParameterDisplayElevation.ExternalKeysChanged(er);
                    }
                }
                else
                {
                    // Stop, Start and CoolDown events that did not return above also land here,
                    // because the if/else chain starts at Menu.
                    CurrentInputDialog.ExternalKeysChanged(er);
                }
                }
        }
      
        private void DisplayOptionsManagement_ElevationUnitChanged(object sender, EventArgs e)
        {
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "elevation unit changed");
            MyInputNewElevation.UnitString = Logic.BaseUnits.ElevationValue.GetCurrentUnitString();
            // Both limits are rounded to two decimals in the current unit, e.g. 12.3456 becomes
            // 12.35. The maximum comes from option 222.
            MyInputNewElevation.SetRange(Math.Round(MCU_VI.Logic.Service.OptionsManagement.GetInstance.MinElevation.GetValue(DisplayOptionsManagement.GetInstance.CurrentElevationUnit),2), 
                Math.Round(((OptionElevation)OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).Value.GetValueForCurrentUnit(), 2));
        }

        private void DisplayOptionsManagement_SpeedUnitChanged(object sender, EventArgs e)
        {
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "speed unit changed");
            MyInputNewSpeed.UnitString = Logic.BaseUnits.SpeedValue.GetCurrentUnitString();
            // Unlike elevation, the speed limits are passed unrounded.
            MyInputNewSpeed.SetRange(MCU_VI.Logic.Service.OptionsManagement.GetInstance.MinSpeed, MCU_VI.Logic.Service.OptionsManagement.GetInstance.MaxSpeed);
        }

        private void MyServiceView_ShowManufacturerOption(object sender, EventArgs e)
        {
            GuiState.TheInstance.CurrentState = State.Options;
        }

        private void MyServiceView_Done(object sender, EventArgs e)
        {
            GuiState.TheInstance.GoBack();
        }

        private void MySettings_ShowService(object sender, EventArgs e)
        {
            GuiState.TheInstance.CurrentState = State.ServiceView;
        }
    }
}
