/*
 * Mirrors a bike workout that runs on a remote unit reached through MSRRemote, and gives the rest
 * of the program the usual BasicControl surface for it. Commands such as start, pause, freeze,
 * step moves, counter resets and cooldown go to the remote only while it reports online; if a call
 * throws, an E160 connection error is recorded instead. In the other direction, each
 * WorkoutInfoChanged event refreshes a local CurrentWorkoutInfo. Differences from the previous
 * snapshot are turned into step, profile, state and cooldown events. All incoming handlers do
 * nothing until SetActive(true), and MCU errors or a session interrupt make the control stop the
 * running profile.
 */
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Service;
using System;
using System.Linq;
using System.Windows;

namespace MCU_VI.Logic.Control.Bicycle
{
    /// <summary>
    /// Most read-only members just return fields of MyCurrentWorkoutInfo, so their values are only
    /// as fresh as the last WorkoutInfoChanged event that arrived while the control was active.
    /// </summary>
    public class BERemoteControl : BasicControl, IBEControl, IDControl
    {
        #region variables
        /// <summary>
        /// Created on first use by GetInstance, under LockGetInstance, and kept for the life of the
        /// process.
        /// </summary>
        private static BERemoteControl Instance = null;
        private static object LockGetInstance = new object();

        /// <summary>
        /// Updated in place through SetInfo. The CurrentWorkoutInfo property hands out this same
        /// object, so callers see later updates without asking again.
        /// </summary>
        private CurrentWorkoutInfo MyCurrentWorkoutInfo = new CurrentWorkoutInfo();
        /// <summary>
        /// Gate checked by the countdown, workout-info, session-interrupt and error handlers. It
        /// stays false until SetActive(true), so a new instance ignores remote traffic until then.
        /// </summary>
        private bool MyIsActive = false;
        private bool MyIsInCoolDown = false;

        /// <summary>
        /// Set and reported only through SetMaxHeartRate and its getters; nothing else in this
        /// class uses the stored value.
        /// </summary>
        private uint MyMaxHeartRateSetting;
        private bool MyMaxHeartRateActive = false;
        #endregion

        #region constructor / init
        /// <summary>
        /// Private so that GetInstance is the only way to create the control. The event
        /// subscriptions made here therefore exist once.
        /// </summary>
        private BERemoteControl()
        {
            // -1 means "not known yet" for the remaining times and step distance.
            // DistanceLeftInProfile passes -1 through instead of adding to it.
            MyCurrentWorkoutInfo.TimeLeftInProfile = MyCurrentWorkoutInfo.TimeToNextProfileStep  = -1;
            MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1;
            MyCurrentWorkoutInfo.StartOfCurrentProfile = MyCurrentWorkoutInfo.StartOfRun = null;
            MyCurrentWorkoutInfo.ProfileIsFinished = false;
            MyCurrentWorkoutInfo.SetProfile(null);
            MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            MyCurrentWorkoutInfo.CurrentLadderSteps = 0;
            MyCurrentWorkoutInfo.CurrentAltitudeDifference = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(0);

            // Lets MCU errors stop a running profile; see ErrorManagement_CurrentErrorsChanged.
            ErrorManagement.GetInstance.CurrentErrorsChanged += new EventHandler<EventArgs>(ErrorManagement_CurrentErrorsChanged);

            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // Calls the handler once by hand with no old instance. This hooks SessionInterrupt on
            // the interface that already exists, instead of waiting for the next
            // ActiveInstanceChanged.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));

            // Both remote events are subscribed for the whole lifetime of the instance. Whether
            // they have any effect is decided later by IsActive inside each handler.
            MSRRemote.Instance.WorkoutInfoChanged += Instance_WorkoutInfoChanged;
            MSRRemote.Instance.NewCountDownInfo += Instance_NewCountDownInfo;
            
            // The phase lists are static and shared with BEControl. Only the to-high list is
            // tested for emptiness, and that test decides whether both lists are seeded, so
            // construction adds no duplicate entries once they are filled.
            lock (BEControl.HeartRateControlPhasesToHigh)
            {
                if (BEControl.HeartRateControlPhasesToHigh.Count == 0)
                {
                    // Each list runs from its largest first argument down to 0. The to-low entries
                    // pair non-positive first values with positive power values, and the to-high
                    // entries pair positive first values with negative power values.
                    BEControl.HeartRateControlPhasesToLow.Add(new BEHeartRateControlPhase(-50, new PowerValue(10), 20));
                    BEControl.HeartRateControlPhasesToLow.Add(new BEHeartRateControlPhase(-30, new PowerValue(8), 20));
                    BEControl.HeartRateControlPhasesToLow.Add(new BEHeartRateControlPhase(-15, new PowerValue(6), 25));
                    BEControl.HeartRateControlPhasesToLow.Add(new BEHeartRateControlPhase(-5, new PowerValue(4), 25));
                    BEControl.HeartRateControlPhasesToLow.Add(new BEHeartRateControlPhase(0, new PowerValue(2), 25));
                    
                    BEControl.HeartRateControlPhasesToHigh.Add(new BEHeartRateControlPhase(50, new PowerValue(-20), 7));
                    BEControl.HeartRateControlPhasesToHigh.Add(new BEHeartRateControlPhase(30, new PowerValue(-15), 8));
                    BEControl.HeartRateControlPhasesToHigh.Add(new BEHeartRateControlPhase(15, new PowerValue(-10), 10));
                    BEControl.HeartRateControlPhasesToHigh.Add(new BEHeartRateControlPhase(5, new PowerValue(-8), 12));
                    BEControl.HeartRateControlPhasesToHigh.Add(new BEHeartRateControlPhase(0, new PowerValue(-3), 12));
                }
            }
        }
        #endregion

        #region FailSafe
        public override event EventHandler<HandleFailsafeEventArgs> ExtFailsafeOccured;
        public override void HandleFailsafe(string source)
        {

        }
        #endregion

        #region LogicCountdown
        /// <summary>
        /// Hands the raw countdown record to LogicCountdown for parsing, but only while the control
        /// is active.
        /// </summary>
        private void Instance_NewCountDownInfo(object sender, CountDownInfoEventArgs e)
        {
            if (!IsActive)
                return;

            LogicCountdown.FromXDOPString(e.Record);
        }
        #endregion

        #region MSR interaction
        /// <summary>
        /// Takes a copy of the old snapshot before SetInfo overwrites the shared object, then
        /// compares old and new. The steps run in this order: step change or manual-start check,
        /// profile change, state change, cooldown change. One update can therefore raise several
        /// events in that sequence.
        /// </summary>
        private void Instance_WorkoutInfoChanged(object sender, EventArgs e)
        {
            if (!IsActive)
                return;

            // Handle step changes            
            CurrentWorkoutInfo lastInfos = MyCurrentWorkoutInfo.Copy();

            // Update info
            MyCurrentWorkoutInfo.SetInfo(MSRRemote.Instance.CurrentWorkoutInfo);
            // Compare last step with current step, to check step change
            if (lastInfos.CurrentProfileStepIndex != MyCurrentWorkoutInfo.CurrentProfileStepIndex)
            {
                // Notify skipped seconds of last step (the one closed)
                if (MyCurrentWorkoutInfo.CurrentProfile != null)
                {
                    // Raised only when a profile is loaded, with empty event arguments.
                    if (SecondsSkipped != null)
                    {
                        SecondsSkipped(this, new SkippedSecondsEventArgs());
                    }
                }

                // Notify profile step changed
                if (ProfileStepChanged != null)
                {
                    // Raised on any change of step index, even when no profile is loaded.
                    ProfileStepChanged(this, new EventArgs());
                }
            }
            // Step itself
            else
            {               
                // Same step as before: checks whether it has run out while the next step waits for
                // a manual start, so the user can be asked to start it.
                if(MyCurrentWorkoutInfo.CurrentProfile != null)
                {
                    BasicProfileStep stepNext = null;
                    // A next step exists only below the last index. With 4 steps, index 3 gives
                    // stepNext = null and nothing is shown.
                    if(MyCurrentWorkoutInfo.CurrentProfileStepIndex < MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps.Count - 1)
                        stepNext = MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1];

                    if (stepNext != null && stepNext.StartManual)
                    {
                        // Only Time and Distance intervals are checked; any other interval type
                        // never raises ShowStartNextStep.
                        switch (MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex].Interval.Type)
                        {
                            case IntervalType.TypeEnum.Time:
                                // Matches exactly 0 seconds left. Every further update that still
                                // reports 0 raises the event again.
                                if (MyCurrentWorkoutInfo.TimeToNextProfileStep == 0)
                                {
                                    if (ShowStartNextStep != null)
                                    {
                                        ShowStartNextStep(this, new ProfileStepEventArgs(stepNext));
                                    }
                                }
                                break;
                            case IntervalType.TypeEnum.Distance:
                                // Compares the metres covered since the step began with the
                                // interval value. Example: current 1500 m, step start 1000 m,
                                // interval 500 gives 500 >= 500, so the event fires, and it keeps
                                // firing on later updates.
                                if (MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - MyCurrentWorkoutInfo.StartDistanceOfCurrentStep >= MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex].Interval.Value)
                                {
                                    if (ShowStartNextStep != null)
                                    {
                                        ShowStartNextStep(this, new ProfileStepEventArgs(stepNext));
                                    }
                                }
                                break;
                        }
                    }
                }              
            }

            // When the profile itself changed, that single event, with its flag set to true, also
            // covers any state change. This flag suppresses a second CurrentProfileStateChanged in
            // the same update.
            bool stateAndProfileChange = false;

            // Check current profile changed
            if(lastInfos.CurrentProfile != MyCurrentWorkoutInfo.CurrentProfile)
            {
                // Notify current profile changed
                stateAndProfileChange = true;
                // The last argument, true, marks the event as caused by a profile change rather
                // than a plain state change.
                if (CurrentProfileStateChanged != null)
                    CurrentProfileStateChanged(this, new ProfileStateChangedEventArgs(lastInfos.CurrentProfileState, MyCurrentWorkoutInfo.CurrentProfileState, true));                
            }

            // Compare state
            if(lastInfos.CurrentProfileState != MyCurrentWorkoutInfo.CurrentProfileState)
            {
                // Only a move into Stopped from some other state resets the recording. Staying
                // stopped or leaving Stopped leaves it alone, and the reset runs even when the
                // notification was already sent as a profile change.
                if (lastInfos.CurrentProfileState != ProfileState.Stopped && MyCurrentWorkoutInfo.CurrentProfileState == ProfileState.Stopped)
                {
                    // Reset workout recording
                    WorkoutRecording.GetInstance.Reset();
                }
                // Notify profile state changed
                if (CurrentProfileStateChanged != null && !stateAndProfileChange)
                    CurrentProfileStateChanged(this, new ProfileStateChangedEventArgs(lastInfos.CurrentProfileState, MyCurrentWorkoutInfo.CurrentProfileState, false));
            }

            // Compare Cooldown
            if(lastInfos.IsInCooldown != MyCurrentWorkoutInfo.IsInCooldown)
            {
                // Raised only when the remote snapshot flips the flag. Setting IsInCoolDown
                // locally raises the same event separately.
                if(IsInCoolDownChanged != null)
                    IsInCoolDownChanged(this, new EventArgs());
            }

        }
        
        /// <summary>
        /// Moves the SessionInterrupt subscription from the old interface to the new one, so only
        /// the current interface can stop the profile.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if(e.OldInstance != null)
                e.OldInstance.SessionInterrupt -= MSRInterface_SessionInterrupt;

            e.NewInstance.SessionInterrupt += MSRInterface_SessionInterrupt;
        }

        /// <summary>
        /// Ignored when OptionsManagement.IsBicycleErgometer is set. Otherwise it calls
        /// StopProfile, and if the remote already reports offline there, only the local state is
        /// marked finished and stopped.
        /// </summary>
        private void MSRInterface_SessionInterrupt(object sender, EventArgs e)
        {
            if (IsActive && !OptionsManagement.IsBicycleErgometer)
            {
                // Stop profile in case of connection loss
                StopProfile(false, null);
            }
        }

        /// <summary>
        /// Any MCU5 error other than None, or any entry in CurrentErrors, counts as an error. The
        /// Stopped check keeps repeated error-list changes from sending stop requests once the
        /// profile is already stopped.
        /// </summary>
        private void ErrorManagement_CurrentErrorsChanged(object sender, EventArgs e)
        {
            // In case of MCU errors
            if (IsActive)
            {
                if (ErrorManagement.GetInstance.CurrentErrorMCU5 != ErrorManagement.RunningMachineErrorMCU5.None
                    || ErrorManagement.GetInstance.CurrentErrors.Count > 0)
                {
                    if (CurrentProfileState != ProfileState.Stopped)
                    {
                        StopProfile(false, null);
                    }
                }
            }
        }
        #endregion

        #region BasicControl impl
        /// <summary>
        /// Singleton to this unique class.
        /// </summary>
        public static BERemoteControl GetInstance
        {
            get
            {
                // The lock makes two threads that ask at the same time get one shared instance.
                // Instance is set inside the lock before it is returned.
                lock (LockGetInstance)
                {
                    if (Instance == null)
                        Instance = new BERemoteControl();
                }
                return Instance;
            }
        }

        public override EnergyValue CurrentEnergyConsumption
        {
            get 
	        {
                return MyCurrentWorkoutInfo.EnergyConsumption;
	        }
        }

        public override double CurrentMET
        {
	        get 
	        {
                return MyCurrentWorkoutInfo.MET;
	        }
        }

        public override bool IsActive
        {
            get
            {
                return MyIsActive;
            }
        }

        /// <summary>
        /// Only flips the gate; it raises no event and does not refresh the workout snapshot.
        /// </summary>
        public override void SetActive(bool active)
        {
            MyIsActive = active;
        }

        public override PowerValue CurrentPower
        {
	        get 
	        {
		        return MyCurrentWorkoutInfo.Power;
	        }
        }
        /// <summary>
        /// Compares in watts and raises PowerChanged only when no power is stored yet or the
        /// wattage differs. p itself must not be null, because it is read before the comparison.
        /// </summary>
        private void SetCurrentPower(PowerValue p)
        {
            if (MyCurrentWorkoutInfo.Power == null || MyCurrentWorkoutInfo.Power.GetValue(PowerValue.PowerUnitEnum.W) != p.GetValue(PowerValue.PowerUnitEnum.W))
            {
                MyCurrentWorkoutInfo.Power = p;
                if (PowerChanged != null)
                    PowerChanged(this, new EventArgs());
            }
        }

        public override BasicProfile CurrentProfile
        {
            get 
	        {
		        return MyCurrentWorkoutInfo.CurrentProfile;
	        }
        }

        public override bool CurrentProfileIsFinished
        {
            get
            {
                return MyCurrentWorkoutInfo.ProfileIsFinished;
            }
        }

        public override void SwitchToExternalProfile(BasicProfile profile, ProfileMode mode)
        {
            
        }

        public override ProfileState CurrentProfileState
        {
	        get 
	        {
		        return MyCurrentWorkoutInfo.CurrentProfileState;
	        }
	        set 
	        {
                // Raises CurrentProfileStateChanged only on a real change, with the
                // profile-changed flag false. The offline branch of StopProfile relies on this.
                if (value != MyCurrentWorkoutInfo.CurrentProfileState)
                {
                    ProfileState oldState = MyCurrentWorkoutInfo.CurrentProfileState;

                    MyCurrentWorkoutInfo.CurrentProfileState = value;

                    if (CurrentProfileStateChanged != null)
                        CurrentProfileStateChanged(this, new ProfileStateChangedEventArgs(oldState, MyCurrentWorkoutInfo.CurrentProfileState, false));
                }
	        }
        }

        public override int CurrentProfileStepIndex
        {
	        get 
	        {
		        return MyCurrentWorkoutInfo.CurrentProfileStepIndex;
	        }
        }

        public bool CurrentProfileStepIsErgoLevel
        {
            get
            {
                if (CurrentProfile == null || CurrentProfileStep == null)
                    return false;

                // True only for a BEProfileStepStandard step whose StepMode is Level; every other
                // step type, and no step, gives false.
                return CurrentProfileStep is BEProfileStepStandard && ((BEProfileStepStandard)CurrentProfileStep).StepMode == BEProfileStepStandard.StepControlMode.Level;
            }
        }

        public override BasicProfileStep CurrentProfileStep
        {
	        get 
	        {
                // Returns null when no profile is loaded or the stored index is at or past the end
                // of the step list.
                if (CurrentProfile == null || CurrentProfile.ProfileSteps.Count <= CurrentProfileStepIndex)
                    return null;

                return CurrentProfile.ProfileSteps[CurrentProfileStepIndex];
	        }
        }

        public override int CurrentProfileTime
        {
	        get 
	        {
		        return MyCurrentWorkoutInfo.CurrentProfileTime;
	        }
        }

        public override int CurrentProfileTimeInThisRun
        {
	        get 
	        {
                return MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun;
	        }
        }

        public override int CurrentProfileTimeInThisRun1_10s
        {
            get
            {
                return -1;
            }
        }

        public override DistanceValue CurrentWorkoutAltitudeDifference
        {
            get { throw new NotSupportedException(); }
        }

        public override DistanceValue CurrentWorkoutDistance
        {
	        get 
	        {
                return MyCurrentWorkoutInfo.CurrentDistance;
	        }
        }

        public override double CurrentWorkoutMET
        {
	        get 
	        {
                return MyCurrentWorkoutInfo.MET;
	        }
        }

        public override double DistanceLeftInProfile
        {
            get 
	        {
                // Example: 200 m to the next step plus 1300 m in the remaining steps gives 1500.
                // An unknown value of -1 is returned as it is, not as -1 + remainder.
                if (MyCurrentWorkoutInfo.DistanceToNextProfileStep == -1)
                    return -1;
                else
                    return MyCurrentWorkoutInfo.DistanceToNextProfileStep + MyCurrentWorkoutInfo.DistanceLeftInRemainingProfileSteps;
	        }
        }

        public override double DistanceToNextProfileStep
        {
            get 
	        {
                return MyCurrentWorkoutInfo.DistanceToNextProfileStep;
	        }
        }

        public override event EventHandler<ProfileStateChangedEventArgs> CurrentProfileStateChanged;

        public override event EventHandler ExternalControlCommandOccured;

        public override bool AllowExternalModeAndSwitchToExternalProfileIfAlreadyRunning(bool switchIfNotRun)
        {
            return false;
        }

        public override bool ExternalControl(int id, ExternalControlCommand command, params object[] parameter)
        {
            return false;
        }

        public override void FireCoolDownRequested()
        {
            
        }

        /// <summary>
        /// As in RMRemote: the main terminal references its own lift, the remote form does nothing.
        /// </summary>
        public override void StartReferenceElevation(bool simulationDelay)
        {
        }

        public override void FiretNewTargetValueCountdown(string type, string value, byte secondsToShow)
        {
            
        }

        /// <summary>
        /// Pattern shared by the remote commands below: if the remote is offline the call is
        /// dropped without any error, and an exception is turned into an E160 error with its
        /// auto-reset time instead of being rethrown.
        /// </summary>
        public override void FreezeProfile(bool stopBelt)
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.FreezeProfile(stopBelt);
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override void MoveToNextStep()
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.MoveToNextStep();
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override void MoveToPreviousStep()
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.MoveToPreviousStep();
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Sends a plain pause; the unsetLoad argument is not passed on to the remote.
        /// </summary>
        public override void PauseProfile(bool unsetLoad)
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.PauseProfile();
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override void QuickStop()
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.QuickStop();
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// The cooldownPower argument is not sent. The remote gets the same StartCooldown call as
        /// the SpeedValue overload further down.
        /// </summary>
        public void StartCoolDown(PowerValue cooldownPower)
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.StartCooldown();
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override void ResetCounterValues()
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.ResetCounterValues();
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override void ResumeProfile()
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.ResumeProfile();
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override bool IsInCoolDown
        {
	        get 
	        {
                return MyCurrentWorkoutInfo.IsInCooldown;
	        }
	        // Unlike the CurrentProfileState setter, this raises IsInCoolDownChanged on every
	        // assignment, even when the value is unchanged.
	        set 
	        {
                MyCurrentWorkoutInfo.IsInCooldown = value;
                if (IsInCoolDownChanged != null)
                    IsInCoolDownChanged(this, new EventArgs());
	        }
        }

        public override event EventHandler IsInCoolDownChanged;

        public override uint MaxHeartRateSetting
        {
            get 
	        {
                return MyMaxHeartRateSetting;
	        }
        }

        public override bool MaxHeartRateActive
        {
            get 
	        {
                return MyMaxHeartRateActive;
	        }
        }

        public override event EventHandler MaxHeartRateSettingChanged;

        /// <summary>
        /// Stores the values locally only and raises MaxHeartRateSettingChanged on every call,
        /// changed or not.
        /// </summary>
        public override void SetMaxHeartRate(uint heartRate, bool active)
        {
            MyMaxHeartRateSetting = heartRate;
            MyMaxHeartRateActive = active;
            
            if(MaxHeartRateSettingChanged != null)
            {
                MaxHeartRateSettingChanged(this, new EventArgs());
            }
        }
        public override event EventHandler ProfileStepChanged;

        public override event EventHandler<SkippedSecondsEventArgs> SecondsSkipped;

        public override event EventHandler<ProfileStepWillChangedEventArgs> StepWillBeChanged;

        public override event EventHandler<ProfileStepEventArgs> ShowStartNextStep;

        public override event EventHandler PowerChanged;

        public override event EventHandler<StartProfileInEventArgs> StartProfileIn;

        public override int TimeToNextProfileStep
        {
            get 
	        {
		        return MyCurrentWorkoutInfo.TimeToNextProfileStep;
	        }
        }

        public override int TimeProfileLeft
        {
            get 
	        {
                return MyCurrentWorkoutInfo.TimeLeftInProfile;
	        }
        }

        public override event EventHandler<RMControl.EventArgsNewTarget> NewTargetValueCountdown;
        public override event EventHandler CoolDownRequested;
        public override event EventHandler<RMControl.EventArgsShowAndStartCountdown> ShowCountdownAndStart;

        public override int CurrentLadderSteps
        {
            get
            {
                return 0;
            }
            set
            {
                

            }
        }

        public override double StartDistanceOfCurrentStep
        {
            get { return 0; }
        }

        public override double StartAltitudeOfCurrentStep
        {
            get { return MyCurrentWorkoutInfo.StartAltitudeOfCurrentStep; }
        }

        public override double StartEnergyConsumptionOfCurrentStep
        {
            get { return MyCurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep; }
        }

        public override CurrentWorkoutInfo CurrentWorkoutInfo
        {
            get 
	        {
                return MyCurrentWorkoutInfo;
	        }
        }

        public override bool StartProfile(BasicProfile profile, ProfileMode mode, byte countdownSecs, bool doAutomaticPositionControl = false)
        {
            // lock(this) serialises concurrent starts, so the set-profile and start pair for one
            // call is not interleaved with another's.
            lock (this)
            {
                if (!MSRRemote.Instance.IsOnline)
                    return false;

                try
                {
                    // The profile is uploaded before the start command, and both use slot 0. A
                    // null profile throws inside the try, which is recorded as E160 and makes the
                    // method return false.
                    MSRRemote.Instance.SetProfile(0, profile.GetProfileAsString(true));
                    // The countdown byte comes from the Basic_SkipCountdowns_138 option, not from
                    // countdownSecs, and the mode is sent as its enum name.
                    MSRRemote.Instance.StartProfile(0,
                        (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, mode.ToString(),
                        doAutomaticPositionControl);
                }
                catch (System.Exception)
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                    return false;
                }
                // True means both remote calls returned without throwing; it says nothing about
                // the remote's later state.
                return true;
            }
        }

        public override void StopProfile(bool doSetNullPercent, float? accel_ms, bool forceNullPercent = false)
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                // Marks the profile finished before changing state, so handlers of
                // CurrentProfileStateChanged already see ProfileIsFinished as true.
                MyCurrentWorkoutInfo.ProfileIsFinished = true;
                CurrentProfileState = ProfileState.Stopped;
                return;
            }

            try
            {
                // When online, the stop goes through HBSRemote and the local state is left
                // unchanged here.
                HBSRemote.GetInstance.StopProfile();
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override void UnFreezeProfile(bool continueWithLastSpeed)
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                // Passes continueWithLastSpeed straight through to the remote.
                MSRRemote.Instance.UnFreezeProfile(continueWithLastSpeed);
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override double DoProfileControl()
        {
            return 1;
        }

        private struct LastHBSModeSettings
        {
            public HBSControlMode Mode;
            public ushort Value;
        }
        private LastHBSModeSettings LastHBSSettings;

        public override void Reset()
        {
        }

        /// <summary>
        /// Same remote call as StartCoolDown(PowerValue); coolDownSpeed is not sent.
        /// </summary>
        public override void StartCoolDown(SpeedValue coolDownSpeed)
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.StartCooldown();
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public double GetCurrentDistance
        {
            get
            {
                // Returns 0 when there is no distance. Otherwise it returns the raw Value in
                // whatever unit the DistanceValue holds, unlike the distance check in the update
                // handler, which converts to metres.
                if (MyCurrentWorkoutInfo == null || MyCurrentWorkoutInfo.CurrentDistance == null)
                    return 0;

                return MyCurrentWorkoutInfo.CurrentDistance.Value;
            }
        }

        public override int CurrentTimeinMainSteps
        {
            get { return 0; }
        }

        public override void ResetDistance()
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                // The index given to ResetValue chooses the counter; across these four methods 0
                // is altitude, 1 distance, 2 energy and 3 time.
                MSRRemote.Instance.ResetValue(1);
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override void ResetEnergyConsumption()
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.ResetValue(2);
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override void ResetTime()
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.ResetValue(3);
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override void ResetAltitude()
        {
            if (!MSRRemote.Instance.IsOnline)
                return;

            try
            {
                MSRRemote.Instance.ResetValue(0);
            }
            catch (System.Exception)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// get speed, where quickstart needs to start on
        /// </summary>
        /// <returns></returns>
        public SpeedValue GetSpeedQuickStart()
        {
            // Wraps the last reported speed, which is stored in metres per second, into a
            // SpeedValue with that unit.
            return new SpeedValue(MyCurrentWorkoutInfo.BE_CurrentSpeed_ms, SpeedValue.UnitType.ms);
        }

        public void ResetValuesForCurrentStep()
        {
            
        }

        public void SetTorqueLevel(int level)
        {
        }

        public event System.EventHandler<IntEventArgs> TargetTorqueLevelChanged;

        /// <summary>
        /// Sends the gear first and records it locally only if that call returns. There is no try
        /// here, so an exception reaches the caller and the stored gear stays unchanged.
        /// </summary>
        public void SetGear(byte gear)
        {
            HBSRemote.GetInstance.SetGear(gear);
            this.CurrentWorkoutInfo.BE_CurrentGear = gear;
        }

        public event System.EventHandler<IntEventArgs> TargetGearChanged;

        #endregion
    }
}
