/*
 * Event handlers of the main window that open and close popups (help, service, errors, elevation,
 * heart rate, weight, profile conversion) and start workout profiles. Most handlers either reset a
 * popup and show it with AddPopup, or close it with RemovePopup and then read the values it still
 * holds. Starting a profile or cardio workout follows one path: check
 * ErrorManagement.RMCanSafelyRun, refuse while MyCountdownStartProfile is running, store the
 * chosen profile in CurrentSelectedProfileToStart, then either start it on a control directly or
 * set up the start countdown from the first profile step. A cardio start with no heart rate yet
 * goes through MySelectHeartRateSource first; its Done handler reads the stored FollowUpAction and
 * resumes the matching start method.
 */
using MCU_VI.Logic;
using System;
using System.Windows;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using MCU_VI.GUI;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Recording;
using System.Collections.ObjectModel;
using MCU_VI.GUI.Screens.ProfileSelection;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.Treadmill;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.GUI.Popups;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.Remote;
using System.Runtime.InteropServices.WindowsRuntime;


namespace MCU_VI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Safety messages from settings should be displayed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MySettings_ShowSafetyNotes(object sender, EventArgs e)
        {
            // Reset first so the help popup opens at the safety section rather than wherever it
            // was left; it is focused only after it is in the popup layer, and the layer is made
            // hit-test visible so it takes touch and mouse input.
            MyHelp.Reset();
            MyHelp.JumpToSafety();
            AddPopup(MyHelp);
            Popups.IsHitTestVisible = true;
            Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.LongTerm, "Show safety messages in help");
            MyHelp.MyFocus();
        }


        private void GuiState_ShowScreensaver(object sender, EventArgs e)
        {
            // InvokeAsync queues the work on the window's dispatcher, so the screensaver calls run
            // on the UI thread whatever thread raises this event.
            Dispatcher.InvokeAsync(
                () =>
                {
                    MyScreenSaver.ActivateScreensaver();
                    SetScreenSaverVisible(true, false);
                }, DispatcherPriority.Normal);
        }


        private void MyServiceScreen_Done(object sender, EventArgs e)
        {
            RemovePopup(MyServiceScreen);
        }


        private void MyInputNewElevation_AbortInput(object sender, EventArgs e)
        {
            RemovePopup(MyInputNewElevation);
        }


        private void MyInputNewElevation_Apply(object sender, EventArgs e)
        {
            // The popup is closed before the value is used; the entered value stays readable on
            // the control afterwards.
            RemovePopup(MyInputNewElevation);

            // A null NewElevation means nothing was entered, so the popup closes with no elevation
            // sent.
            if (MyInputNewElevation.NewElevation != null)
            {
                Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.LongTerm, "Set new target elevation set");
                // The target is only sent when an elevation system is present; the speed is looked
                // up from the acceleration index chosen in the popup and wrapped in an
                // ElevationSpeed.
                if (ElevationSystem.Instance.HasElevationSystem)
                    MSRInterface.GetInstance.SetElevation(MyInputNewElevation.NewElevation, new ElevationSpeed(ElevationSpeed.GetElevationSpeed(MyInputNewElevation.CurrentAccelerationIndex)));
            }
        }


        private void MyInputNewElevationRAW_AbortInput(object sender, EventArgs e)
        {
            RemovePopup(MyInputNewElevationRAW);
        }


        private void MyInputNewElevationRAW_Apply(object sender, EventArgs e)
        {
            RemovePopup(MyInputNewElevationRAW);

            // Unlike the normal elevation input, the raw value goes straight to MSRInterface as a
            // uint, with no HasElevationSystem check and no elevation speed.
            if (MyInputNewElevationRAW.CurrentValue != null)
            {
                Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.LongTerm, "Set new target elevation set RAW");
                MSRInterface.GetInstance.SetElevationRAW((uint)MyInputNewElevationRAW.CurrentValue.Value);
            }
        }

        private void MyRibbon_ShowService(object sender, EventArgs e)
        {
            // Reset before showing, so the service screen starts fresh on every opening; the error
            // screen below is handled the same way.
            MyServiceScreen.Reset();
            AddPopup(MyServiceScreen);
        }


        private void MyRibbon_ShowErrors(object sender, EventArgs e)
        {
            MyErrorScreen.Reset();
            AddPopup(MyErrorScreen);
        }

        private void MyOptionsSettings_Done(object sender, EventArgs e)
        {
            // GoBack returns the GUI state machine to the state that was active before the options
            // screen.
            GuiState.TheInstance.GoBack();
        }

        private void MySelectHeartRateSource_Done(object sender, EventArgs e)
        {
            // once we close this popup, we might not have a heart rate set
            // in logic. Therefore, this popup can only be used if we can
            // really set one.
            MySelectHeartRateSource.SetViewActive(false);

            // Removal comes after SetViewActive(false) and before any follow-up, so a countdown
            // popup added by a start method is not covered by this one.
            RemovePopup(MySelectHeartRateSource);
            // The follow-up was stored when the popup was opened. PopUp leaves the GUI state as it
            // is, Nothing steps back, and every other value resumes the start flow that opened
            // this popup.
            if (MySelectHeartRateSource.MyFollowUpAction == SelectHeartrateSource.FollowUpAction.PopUp)
            {
                // do nothing
            }
            else if (MySelectHeartRateSource.MyFollowUpAction == SelectHeartrateSource.FollowUpAction.Nothing)
            {
                GuiState.TheInstance.GoBack();
            }
            else if (MySelectHeartRateSource.MyFollowUpAction == SelectHeartrateSource.FollowUpAction.Quickstart)
            {
                // Quick start continues with its countdown.
                DoShowQuickStartCountDown();
            }
            else if (MySelectHeartRateSource.MyFollowUpAction == SelectHeartrateSource.FollowUpAction.PowerBE)
            {
                // True selects the bicycle-ergometer power start, false the treadmill one.
                DoShowPowerStartCountDown(true);
            }
            else if (MySelectHeartRateSource.MyFollowUpAction == SelectHeartrateSource.FollowUpAction.PowerRM)
            {
                DoShowPowerStartCountDown(false);
            }
            else if (MySelectHeartRateSource.MyFollowUpAction == SelectHeartrateSource.FollowUpAction.Profile)
            {
                // False here means the profile starts without automatic position control.
                DoMySelectProfile_Start(false); // this is different as overload of the next method
            }
            else if (MySelectHeartRateSource.MyFollowUpAction == SelectHeartrateSource.FollowUpAction.Cardio)
            {
                // The Do variant skips the heart-rate check of MySelectCardio_StartCardio, so it
                // cannot reopen this popup and loop.
                DoMySelectCardio_StartCardio(); // this is different as overload of the next method
            }
        }


        private void MyEnterHeartRate_AbortInput(object sender, EventArgs e)
        {
            RemovePopup(MyEnterHeartRate);
        }


        private void MyEnterHeartRate_Apply(object sender, EventArgs e)
        {
            // The popup is closed first; CurrentAction and NewHeartRate are then read from it to
            // decide what the entered value means.
            RemovePopup(MyEnterHeartRate);
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "set heart rate " + MyEnterHeartRate.CurrentAction.ToString());
            switch (MyEnterHeartRate.CurrentAction)
            {
                case EnterHeartRate.HeartRateParameter.Cardio:
                    // Without an entered value no cardio profile is built and nothing starts.
                    if (MyEnterHeartRate.NewHeartRate.HasValue)
                    {
                        // Names and descriptions are keyed by language code, and the profile holds
                        // a single main-phase step.
                        Dictionary<string, string> n = new Dictionary<string, string>();
                        Dictionary<string, string> desc = new Dictionary<string, string>();
                        ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();

                        n.Add("de", "Cardioprofil");
                        n.Add("en", "Cardio profile");
                        desc.Add("de", "??");
                        desc.Add("en", "??");

                        // The step is built as a heart-rate band of the entered value plus and
                        // minus the Basic_CardioRange_218 option, computed in long and cast to
                        // uint; for example 130 with a range of 10 gives 120 to 140. The bicycle
                        // step runs for int.MaxValue, and the treadmill step runs for 24 * 60 * 60
                        // = 86400, starts at MyEnterHeartRate.MaxSpeed and sets elevation to 0.
                        if (OptionsManagement.IsBicycleErgometer)
                            steps.Add(new BEProfileStepHeartRate(
                                new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue, null, null),
                                BasicProfileStep.PhaseEnum.Main,
                                false,
                                null,
                                (uint)((long)MyEnterHeartRate.NewHeartRate.Value - OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Basic_CardioRange_218)),
                                (uint)((long)MyEnterHeartRate.NewHeartRate.Value + OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Basic_CardioRange_218))));
                        else
                            steps.Add(new RMProfileStepHeartRate(
                                new IntervalType(IntervalType.TypeEnum.Time, 24 * 60 * 60, null, null),
                                BasicProfileStep.PhaseEnum.Main,
                                false,
                                MyEnterHeartRate.MaxSpeed,
                                null,
                                null,
                                new ElevationValue(0),
                                (uint)((long)MyEnterHeartRate.NewHeartRate.Value - OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Basic_CardioRange_218)),
                                (uint)((long)MyEnterHeartRate.NewHeartRate.Value + OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Basic_CardioRange_218))));

                        // The max-heart-rate limit is switched off before the cardio profile
                        // starts. This path starts at once, with 0 as the countdown argument and
                        // no countdown popup.
                        BasicControl.GetInstance.SetMaxHeartRate(0, false);
                        BasicControl.GetInstance.StartProfile(
                            new BasicProfile(n, desc, steps, "galnera", "2017", BasicProfile.SpecialProfile.Cardio, -1, null, true, false),
                            ProfileMode.Cardio, 0, false);
                    }
                    break;
                case EnterHeartRate.HeartRateParameter.ActivateMaxHeartRate:
                    if (MyEnterHeartRate.NewHeartRate.HasValue)
                    {
                        // Activating stores the entered value as the max heart rate; deactivating
                        // below passes 0 with the flag false, and needs no entered value.
                        BasicControl.GetInstance.SetMaxHeartRate(MyEnterHeartRate.NewHeartRate.Value, true);
                    }
                    break;
                case EnterHeartRate.HeartRateParameter.DeactivateMaxHeartRate:
                    BasicControl.GetInstance.SetMaxHeartRate(0, false);
                    break;
            }
        }

        private void MySelectCardio_StartCardio(object sender, EventArgs e)
        {
            // starting of cardio profile has differnt outcome depending of selected heart rate source

            // strip has no larger function

            if (!ErrorManagement.GetInstance.RMCanSafelyRun(true, false))
                return;

            // While the start countdown is running a second start is ignored, so one press cannot
            // start two profiles.
            if (MyCountdownStartProfile.IsRunning)
                return;

            // A current heart rate of 0 is taken as having no source yet, so the user picks one
            // first and the start resumes from MySelectHeartRateSource_Done.
            if (HeartRateManager.Instance.CurrentHeartRate.Value == 0)
            {
                // The follow-up is set before the popup is shown so the Done handler knows to
                // continue with the cardio start; SetViewActive(true) is undone by
                // SetViewActive(false) in that handler.
                MySelectHeartRateSource.MyFollowUpAction = SelectHeartrateSource.FollowUpAction.Cardio;
                MySelectHeartRateSource.SetViewActive(true);
                MySelectHeartRateSource.Reset();
                AddPopup(MySelectHeartRateSource);
            }
            else
            {
                // a heart rate source has already be selected...its either automatically from a cardio set or FTMS
                DoMySelectCardio_StartCardio();
            }
        }

        private void DoMySelectCardio_StartCardio()
        {
            // The checks are repeated because this method is also reached from
            // MySelectHeartRateSource_Done, after the popup has closed.
            if (!ErrorManagement.GetInstance.RMCanSafelyRun(true, false))
                return;

            if (MyCountdownStartProfile.IsRunning)
                return;

            // The cardio profile comes from the cardio selection screen and always starts in
            // Cardio mode without automatic position control.
            CurrentSelectedProfileToStart.TheProfileToStart = MySelectCardio.GetCurrentProfile();
            CurrentSelectedProfileToStart.Mode = ProfileMode.Cardio;
            CurrentSelectedProfileToStart.AutoPositionControl = false;

            // With IsParaControl(false) true, the profile goes straight to BEControl or RMControl,
            // depending on the machine type. The Basic_SkipCountdowns_138 option value is cast to
            // byte and passed along, and no local countdown popup is built.
            if ((OptionsManagement.GetInstance.IsParaControl(false)))
            {
                if (OptionsManagement.IsBicycleErgometer)
                    BEControl.GetInstance.StartProfile(CurrentSelectedProfileToStart.TheProfileToStart, CurrentSelectedProfileToStart.Mode, (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, false);
                else
                    RMControl.GetInstance.StartProfile(CurrentSelectedProfileToStart.TheProfileToStart, CurrentSelectedProfileToStart.Mode, (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, false);
            }
            else
            {
                // show countdown
                if (CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0] is RMProfileStepHeartRate)
                {
                    // A treadmill heart-rate step gives the countdown its start speed and
                    // acceleration.
                    RMProfileStepHeartRate currentProfileStep = (RMProfileStepHeartRate)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0];
                    LogicCountdown countdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, "s",
                        currentProfileStep.StartSpeedValue, currentProfileStep.StartSpeedAcceleration, null, null, null, null, "", true, true, false, true, LogicCountdown.HoldHandRailsEnum.None);
                    MyCountdownStartProfile.SetCountdown(countdown, true);
                }
                else
                {
                    // Any first step that is not an RMProfileStepHeartRate must be a
                    // BEProfileStepHeartRate; the cast throws InvalidCastException for any other
                    // type. Its start power goes into the countdown.
                    BEProfileStepHeartRate currentProfileStep = (BEProfileStepHeartRate)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0];
                    LogicCountdown countdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, "s",
                        null, null, null, currentProfileStep.StartPowerValue, null, null, "", true, true, false, true, LogicCountdown.HoldHandRailsEnum.None);
                    MyCountdownStartProfile.SetCountdown(countdown, true);
                }

                // The countdown is always set up, but it is only shown as a popup when the option
                // value is above 0.
                if (((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value > 0)
                    AddPopup(MyCountdownStartProfile);
            }
        }


        private void AbortStartMode(object sender, EventArgs e)
        {
            // Aborting any start mode returns straight to the main menu rather than to the
            // previous state.
            GuiState.TheInstance.CurrentState = State.MainMenu;
        }



        private void MyMainMenu_Cardio_Clicked(object sender, EventArgs e)
        {
            GuiState.TheInstance.CurrentState = State.CardioSelection;
        }



        private void MySummary_ShowConvertTimeProfile(object sender, EventArgs e)
        {
            MyConvertProfile.Reset();
            // Bicycle ergometers convert the recording as a power profile and treadmills as a time
            // profile; the distance variant below uses Distance on both.
            if (OptionsManagement.IsBicycleErgometer)
                MyConvertProfile.ShowProfile(WorkoutRecording.ShowProfileMode.Power);
            else
                MyConvertProfile.ShowProfile(WorkoutRecording.ShowProfileMode.Time);
            AddPopup(MyConvertProfile);
        }



        private void MySummary_ShowConvertDistanceProfile(object sender, EventArgs e)
        {
            MyConvertProfile.Reset();
            MyConvertProfile.ShowProfile(WorkoutRecording.ShowProfileMode.Distance);
            AddPopup(MyConvertProfile);
        }



        private void MySelectProfile_Start(object sender, SelectProfile.EventArgsStartPosition e)
        {
            // The start-position flag chosen on the selection screen decides whether automatic
            // position control is used.
            DoMySelectProfile_Start(e.StartWithPositionControl);
        }



        /// <summary>
        /// Use this method to start profile after pressing the start button
        /// </summary>
        /// <param name="withAutomaticPositionControl"></param>
        private void DoMySelectProfile_Start(bool withAutomaticPositionControl)
        {
            // strip has no larger function

            if (!ErrorManagement.GetInstance.RMCanSafelyRun(true, false))
                return;

            if (MyCountdownStartProfile.IsRunning)
                return;

            ProfileMode currentProfileMode;
            // The selected profile and its mode both come from the selection screen; the mode
            // arrives through the out parameter.
            CurrentSelectedProfileToStart.TheProfileToStart = MySelectProfile.GetSelectedProfileToStart(out currentProfileMode);
            CurrentSelectedProfileToStart.AutoPositionControl = withAutomaticPositionControl;
            // An empty profile is dropped here, before ProfileSteps[0] is read below.
            if (CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps.Count == 0)
                return;

            // A remote treadmill or bicycle control gets the profile at once, with the countdown
            // option value as a byte. No local countdown is built, and
            // CurrentSelectedProfileToStart.Mode is only stored on the local path below.
            if ((RMControl.GetInstance is RMRemote) || (RMControl.GetInstance is BERemoteControl))
                RMControl.GetInstance.StartProfile(CurrentSelectedProfileToStart.TheProfileToStart, currentProfileMode, (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, withAutomaticPositionControl);
            else
            {
                CurrentSelectedProfileToStart.Mode = currentProfileMode;
                // show countdown
                if (CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0] is RMProfileStepStandard)
                {
                    // The countdown's start values follow the first step's type. A standard step
                    // supplies speed, acceleration and elevation, a perturbation step only speed
                    // and acceleration, and a heart-rate step its start speed and acceleration.
                    RMProfileStepStandard currentProfileStep = (RMProfileStepStandard)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0];
                    LogicCountdown countdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, "s",
                        currentProfileStep.SpeedValue, currentProfileStep.AccelerationSpeedValue, currentProfileStep.ElevationValue, null, null, null, "", true, true, false, true, LogicCountdown.HoldHandRailsEnum.None);
                    MyCountdownStartProfile.SetCountdown(countdown, true);
                }
                else if (CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0] is ProfileStepPerturbation)
                {
                    ProfileStepPerturbation currentProfileStep = (ProfileStepPerturbation)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0];
                    LogicCountdown countdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, "s",
                        currentProfileStep.SpeedValue, currentProfileStep.AccelerationSpeedValue, null, null, null, null, "", true, true, false, true, LogicCountdown.HoldHandRailsEnum.None);
                    MyCountdownStartProfile.SetCountdown(countdown, true);
                }
                else if (CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0] is RMProfileStepHeartRate)
                {
                    RMProfileStepHeartRate currentProfileStep = (RMProfileStepHeartRate)CurrentSelectedProfileToStart.TheProfileToStart.ProfileSteps[0];
                    LogicCountdown countdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, "s",
                        currentProfileStep.StartSpeedValue, currentProfileStep.StartSpeedAcceleration, null, null, null, null, "", true, true, false, true, LogicCountdown.HoldHandRailsEnum.None);
                    MyCountdownStartProfile.SetCountdown(countdown, true);
                }
                else
                {
                    // Any other first-step type gets a countdown with no start values.
                    LogicCountdown countdown = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, "", "", ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, "s",
                        null, null, null, null, null, null, "", true, true, false, true, LogicCountdown.HoldHandRailsEnum.None);
                    MyCountdownStartProfile.SetCountdown(countdown, true);
                }

                // When the option value is above 0, the GUI first returns to the main menu and the
                // countdown is then shown over it. Otherwise the countdown is set but not shown,
                // and the GUI state is left unchanged.
                if (((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value > 0)
                {
                    GuiState.TheInstance.CurrentState = State.MainMenu;
                    AddPopup(MyCountdownStartProfile);
                }
            }
        }



        private void MySelectProfile_Abort(object sender, EventArgs e)
        {
            // Aborting profile selection always returns to the main menu.
            GuiState.TheInstance.CurrentState = State.MainMenu;
        }


        private void MyMainMenu_SelectProfile_Clicked(object sender, EventArgs e)
        {
            GuiState.TheInstance.CurrentState = State.ProfileSelection;
        }



        private void MyErrorScreen_Done(object sender, EventArgs e)
        {
            // The error screen is only removed from the popup layer; it is reset the next time it
            // is opened from the ribbon.
            RemovePopup(MyErrorScreen);
        }


        private void MyEnterWeight_AbortInput(object sender, EventArgs e)
        {
            // Aborting drops the entered weight and sex; the user data is only changed in Apply.
            RemovePopup(MyEnterWeight);
        }



        private void MyEnterWeight_Apply(object sender, EventArgs e)
        {
            // The popup is closed first; the entered weight and sex are then read from it.
            RemovePopup(MyEnterWeight);

            // The weight is rounded to one decimal in the currently selected weight unit, so an
            // entry of 72.46 is stored as 72.5.
            DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = new WeightValue(Math.Round(MyEnterWeight.CurrentWeight, 1), DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
            DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex = MyEnterWeight.SelectedSex;

            // Data is not travelling to MCU if we don't explicitly set it
            // So to avoid too much logic in the setters, we are doing it manually
            if (OptionsManagement.GetInstance.IsParaControl(false))
                MSRRemote.Instance.SetUserData(DisplayOptionsManagement.GetInstance.CurrentUserData);
            else
                DisplayOptionsManagement.GetInstance.CurrentUserData.FireChanged();
        }


        private void MyRibbon_ShowEnterWeight(object sender, EventArgs e)
        {
            // The weight popup is reset before each opening, as the other popups are, and then
            // added to the popup layer.
            MyEnterWeight.Reset();
            AddPopup(MyEnterWeight);
        }


        private void MyInputNewSpeed_AbortInput(object sender, EventArgs e)
        {
            // Aborting only closes the speed input popup; nothing is sent.
            RemovePopup(MyInputNewSpeed);
        }
    }
}
