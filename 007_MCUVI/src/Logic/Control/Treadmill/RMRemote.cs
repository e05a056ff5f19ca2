/*
 * Singleton control that runs workouts on a remote unit reached through MSRRemote.Instance.
 * Commands such as start, pause, freeze, step moves, resets and stop are forwarded only while that
 * unit is online; offline they return without effect (StopProfile instead stops locally), and a
 * call that throws files an E160 connection error with ErrorManagement rather than propagating.
 * State flows the other way: each WorkoutInfoChanged update is copied into MyCurrentWorkoutInfo,
 * which backs most read-only properties, and differences from the previous snapshot become step,
 * profile-state and cooldown events. Error changes and session interrupts stop a running profile,
 * and the incoming handlers stay silent until SetActive(true).
 */
using System;
using System.Linq;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Service;
using static MCU_VI.Logic.Service.ErrorManagement;

namespace MCU_VI.Logic.Control.Treadmill
{
    public class RMRemote : BasicControl
    {
        /// <summary>
        /// Created lazily by GetInstance; the constructor is private, so that getter is the only
        /// way to obtain the object.
        /// </summary>
        private static RMRemote Instance = null;
        private static object LockGetInstance = new object();

        internal AccelerationValue MyAccelerationOneStepButton = new AccelerationValue(1, AccelerationValue.AccelerationUnitEnum.Level);

        private HeartRateControlSettings CurrentHeartRateControlSettings = new HeartRateControlSettings(0, 0);
        private HeartRateControlSettings CurrentMaxHeartRateControlSettings = new HeartRateControlSettings(0, 0);

        /// <summary>
        /// Local mirror of the remote workout state, overwritten by Instance_WorkoutInfoChanged and
        /// read by the properties below.
        /// </summary>
        CurrentWorkoutInfo MyCurrentWorkoutInfo = new CurrentWorkoutInfo();

        private uint MyMaxHeartRateSetting = 0;
        public override event EventHandler<ProfileStepWillChangedEventArgs> StepWillBeChanged;
        public override event EventHandler ExternalControlCommandOccured;
        public override event EventHandler IsInCoolDownChanged;
        public override event EventHandler MaxHeartRateSettingChanged;
        public override event EventHandler ProfileStepChanged;
        public override event EventHandler PowerChanged;
        public override event EventHandler<ProfileStepEventArgs> ShowStartNextStep;
        public override event EventHandler<RMControl.EventArgsShowAndStartCountdown> ShowCountdownAndStart;
        public event EventHandler<IntEventArgs> CurrentLadderStepsChanged;

        public override event EventHandler<SkippedSecondsEventArgs> SecondsSkipped;

        public override uint MaxHeartRateSetting
        {
            get
            {
                return MyMaxHeartRateSetting;
            }
        }
        /// <summary>
        /// Has no effect; nothing local is reset.
        /// </summary>
        public override void Reset()
        {

        }
        /// <summary>
        /// Has no effect; the source string is not used.
        /// </summary>
        public override void HandleFailsafe(string source)
        {
            
        }

        public override event EventHandler<HandleFailsafeEventArgs> ExtFailsafeOccured;

        bool MyMaxHeartRateActive = false;
        public override bool MaxHeartRateActive
        {
            get
            {
                return MyMaxHeartRateActive;
            }
        }
        /// <summary>
        /// Only the local setting changes and nothing is sent to the remote unit;
        /// MaxHeartRateSettingChanged fires on every call, even when heartRate and active are
        /// unchanged.
        /// </summary>
        public override void SetMaxHeartRate(uint heartRate, bool active)
        {
            MyMaxHeartRateSetting = heartRate;
            MyMaxHeartRateActive = active;
            if (MaxHeartRateSettingChanged != null)
            {
                MaxHeartRateSettingChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns false without a remote call when the unit is offline, and false after filing
        /// E160 when the call throws; true only means the request was sent without an exception. v1
        /// and v2 are passed through unchanged.
        /// </summary>
        internal bool ResetServiceintervalls(bool v1, bool v2)
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return false;
            }
            try
            {
                MSRRemote.Instance.ResetServiceIntervalls(v1, v2);
            }
            catch (Exception)
            {

                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The null check and the creation both run under LockGetInstance, so concurrent first
        /// calls create only one instance; later calls still take the lock before returning it.
        /// </summary>
        public static RMRemote GetInstance
        {
            get
            {
                lock (LockGetInstance)
                {
                    if (Instance == null)
                    {
                        Instance = new RMRemote();
                    }
                }
                return Instance;
            }
        }

        public override bool CurrentProfileIsFinished
        {
            get
            {
                return MyCurrentWorkoutInfo.ProfileIsFinished;
            }
        }

        /// <summary>
        /// Workout info starts with a null profile and zero distance, ladder steps, altitude
        /// difference and energy, so the properties have values before the first remote update.
        /// Apart from the instance-change handler, every handler wired here checks IsActive, so
        /// they stay silent until SetActive(true).
        /// </summary>
        private RMRemote()
        {
            ErrorManagement.GetInstance.CurrentErrorsChanged += ErrorManagement_CurrentErrorsChanged;
            MyCurrentWorkoutInfo.SetProfile(null);
            MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            MyCurrentWorkoutInfo.CurrentLadderSteps = 0;
            MyCurrentWorkoutInfo.CurrentAltitudeDifference = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(0d);
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            MSRRemote.Instance.WorkoutInfoChanged += Instance_WorkoutInfoChanged;
            MSRRemote.Instance.NewCountDownInfo += Instance_NewCountDownInfo;
        }

        /// <summary>
        /// Moves the SessionInterrupt subscription from the old interface instance to the new one,
        /// so only the current instance can stop the profile; a null OldInstance is skipped.
        /// </summary>
        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.SessionInterrupt -= MSRInterface_SessionInterrupt;
            }
            e.NewInstance.SessionInterrupt += MSRInterface_SessionInterrupt;
        }

        /// <summary>
        /// Countdown records from the remote unit reach LogicCountdown only while this control is
        /// active; otherwise they are dropped.
        /// </summary>
        void Instance_NewCountDownInfo(object sender, CountDownInfoEventArgs e)
        {
            if (IsActive)
            {
                LogicCountdown.FromXDOPString(e.Record);
            }
        }
        /// <summary>
        /// Snapshots the old info, applies the remote info, then compares old and new to decide
        /// which events to raise. At most one CurrentProfileStateChanged is raised per update,
        /// because a profile change sets Skip and suppresses the state-only notice.
        /// </summary>
        void Instance_WorkoutInfoChanged(object sender, EventArgs e)
        {
            if (IsActive)
            {
                // Taken before SetInfo; the comparisons below rely on it holding the values from
                // before this update.
                CurrentWorkoutInfo Old = MyCurrentWorkoutInfo.Copy();
                this.MyCurrentWorkoutInfo.SetInfo(MSRRemote.Instance.CurrentWorkoutInfo);
                // A changed step index raises SecondsSkipped (only when a profile is loaded) and
                // ProfileStepChanged, and the manual-start checks in the else branch are skipped
                // for this update.
                if (Old.CurrentProfileStepIndex != MyCurrentWorkoutInfo.CurrentProfileStepIndex)
                {
                    if (MyCurrentWorkoutInfo.CurrentProfile != null && SecondsSkipped != null)
                    {
                        SecondsSkipped(this, new SkippedSecondsEventArgs());
                    }
                    if (ProfileStepChanged != null)
                    {
                        ProfileStepChanged(this, new EventArgs());
                    }
                }
                else
                {
                    if (MyCurrentWorkoutInfo.CurrentProfile != null)
                    {
                        // NextStep stays null on the last step, so no start prompt follows the
                        // final step; with 4 steps, index 2 yields step 3 and index 3 yields null.
                        BasicProfileStep NextStep = null;
                        if (MyCurrentWorkoutInfo.CurrentProfileStepIndex < MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps.Count - 1)
                        {
                            NextStep = MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1];
                        }
                        // Only a next step marked StartManual gets a prompt, and the current
                        // step's interval type decides when it is due. The prompt is raised on
                        // every update in which the condition holds while the index has not yet
                        // changed.
                        if (NextStep != null && NextStep.StartManual)
                        {
                            switch (MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex].Interval.Type)
                            {
                                case IntervalType.TypeEnum.Time:
                                    // Time interval: due once the remote unit reports zero time to
                                    // the next step.
                                    if (MyCurrentWorkoutInfo.TimeToNextProfileStep == 0)
                                    {
                                        if (ShowStartNextStep != null)
                                        {
                                            ShowStartNextStep(this, new ProfileStepEventArgs(NextStep));
                                        }
                                    }
                                    break;
                                case IntervalType.TypeEnum.Distance:
                                    // Distance interval: metres covered since the step started are
                                    // compared with the step's interval value. Example: 1250 m
                                    // now, step started at 1000 m, interval value 250 gives 250 >=
                                    // 250, so the prompt fires.
                                    if ((MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - MyCurrentWorkoutInfo.StartDistanceOfCurrentStep) >=
                                        MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[MyCurrentWorkoutInfo.CurrentProfileStepIndex].Interval.Value)
                                    {
                                        if (ShowStartNextStep != null)
                                        {
                                            ShowStartNextStep(this, new ProfileStepEventArgs(NextStep));
                                        }
                                    }
                                    break;
                                // Any other interval type gives no prompt.
                                default:
                                    break;
                            }
                        }
                    }
                }
                bool Skip = false;
                // A different profile object is reported with the third argument true, and Skip
                // keeps the state-only notice below from being raised a second time for the same
                // update.
                if (Old.CurrentProfile != MyCurrentWorkoutInfo.CurrentProfile)
                {
                    Skip = true;
                    if (CurrentProfileStateChanged != null)
                    {
                        CurrentProfileStateChanged(this, new ProfileStateChangedEventArgs(Old.CurrentProfileState, MyCurrentWorkoutInfo.CurrentProfileState, true));
                    }                    
                }
                if (Old.CurrentProfileState != MyCurrentWorkoutInfo.CurrentProfileState)
                {
                    // Only a transition into Stopped from another state resets the workout
                    // recording, so updates that stay Stopped do not reset it again.
                    if (Old.CurrentProfileState != ProfileState.Stopped && MyCurrentWorkoutInfo.CurrentProfileState == ProfileState.Stopped)
                    {
                        WorkoutRecording.GetInstance.Reset();
                    }
                    if (CurrentProfileStateChanged != null && Skip==false)
                    {
                        CurrentProfileStateChanged(this, new ProfileStateChangedEventArgs(Old.CurrentProfileState, MyCurrentWorkoutInfo.CurrentProfileState,false));
                    }
                }
                // A cooldown change from the remote side raises the same event as the local
                // IsInCoolDown setter.
                if (Old.IsInCooldown != MyCurrentWorkoutInfo.IsInCooldown)
                {
                    if (IsInCoolDownChanged != null)
                    {
                        IsInCoolDownChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// While active, a session interrupt from the current interface instance stops the profile
        /// with doSetNullPercent false and no acceleration, unless the machine is configured as a
        /// bicycle ergometer.
        /// </summary>
        void MSRInterface_SessionInterrupt(object sender, EventArgs e)
        {            
            if (IsActive && !(OptionsManagement.IsBicycleErgometer))
            {                                               
                StopProfile(false, null);
            }
        }

        /// <summary>
        /// Any error, either an MCU5 error other than None or an entry in CurrentErrors, stops a
        /// running profile with doSetNullPercent true; when the state is already Stopped nothing is
        /// sent, so repeated error changes do not repeat the stop.
        /// </summary>
        void ErrorManagement_CurrentErrorsChanged(object sender, EventArgs e)
        {
            if (IsActive)
            {
                if (ErrorManagement.GetInstance.CurrentErrorMCU5 != ErrorManagement.RunningMachineErrorMCU5.None || ErrorManagement.GetInstance.CurrentErrors.Count > 0)
                {
                    if (CurrentProfileState != ProfileState.Stopped)
                    {
                        StopProfile(true, null);
                    }
                }
            }
        }

        /// <summary>
        /// External control is refused: every command returns false.
        /// </summary>
        public override bool ExternalControl(int id, ExternalControlCommand command, object[] parameter)
        {
            return false;
        }

        /// <summary>
        /// External mode is always refused with false, whatever switchIfNotRun is.
        /// </summary>
        public override bool AllowExternalModeAndSwitchToExternalProfileIfAlreadyRunning(bool switchIfNotRun)
        {
            return false;
        }

        /// <summary>
        /// Returns the constant 1 on every call; no control work is done here.
        /// </summary>
        public override double DoProfileControl()
        {
            return 1;
        }

        /// <summary>
        /// Has no effect in this class.
        /// </summary>
        public override void StartReferenceElevation(bool simulationDelay)
        {

        }

        public override event EventHandler<ProfileStateChangedEventArgs> CurrentProfileStateChanged;

        /// <summary>
        /// The getter reads through the CurrentWorkoutInfo property, which returns
        /// MyCurrentWorkoutInfo. The setter changes only the local copy and always raises
        /// CurrentProfileStateChanged with the third argument false, even when the value is
        /// unchanged.
        /// </summary>
        public override ProfileState CurrentProfileState
        {
            get
            {
                return CurrentWorkoutInfo.CurrentProfileState;                
            }
            set
            {
                ProfileState Old = MyCurrentWorkoutInfo.CurrentProfileState;
                MyCurrentWorkoutInfo.CurrentProfileState = value;
                if (CurrentProfileStateChanged != null)
                {
                    CurrentProfileStateChanged(this,new ProfileStateChangedEventArgs(Old, value,false));
                }
            }
        }
        public override int CurrentProfileTimeInThisRun
        {
            get { return MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun;  }
        }
        /// <summary>
        /// Always -1 in this class.
        /// </summary>
        public override int CurrentProfileTimeInThisRun1_10s
        {
            get
            {
                return -1;              
            }
        }
        public override PowerValue CurrentPower
        {
            get { return MyCurrentWorkoutInfo.Power;  }
        }
        /// <summary>
        /// Stores p and raises PowerChanged only when no power is stored yet or the watt values
        /// differ, so 150 W replacing 150 W raises nothing; p's value is read only when a power is
        /// already stored.
        /// </summary>
        private void SetCurrentPower(PowerValue p)
        {
            if (this.MyCurrentWorkoutInfo.Power == null || (this.MyCurrentWorkoutInfo.Power.GetValue(PowerValue.PowerUnitEnum.W) != p.GetValue(PowerValue.PowerUnitEnum.W)))
            {
                this.MyCurrentWorkoutInfo.Power = p;
                if (this.PowerChanged != null)
                {
                    PowerChanged(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Returns null when no profile is loaded or the index is at or past the step count; with 3
        /// steps, index 3 gives null.
        /// </summary>
        public override BasicProfileStep CurrentProfileStep
        {
            get
            {
                if (CurrentProfile == null || CurrentProfile.ProfileSteps.Count <= CurrentProfileStepIndex)
                {
                    return null;
                }
                else
                {
                    return CurrentProfile.ProfileSteps[CurrentProfileStepIndex];
                }
            }
        }
        public override EnergyValue CurrentEnergyConsumption
        {
            get
            {
                return MyCurrentWorkoutInfo.EnergyConsumption;               
            }
        }
        /// <summary>
        /// CurrentMET and CurrentWorkoutMET both return the same MET field.
        /// </summary>
        public override double CurrentMET
        {
            get
            {
                return MyCurrentWorkoutInfo.MET;
            }
        }

        public override DistanceValue CurrentWorkoutDistance
        {
            get { return MyCurrentWorkoutInfo.CurrentDistance; }
        }
        public override double CurrentWorkoutMET
        {
            get
            {
                return MyCurrentWorkoutInfo.MET;
            }
        }
        public override DistanceValue CurrentWorkoutAltitudeDifference
        {
            get { return MyCurrentWorkoutInfo.CurrentAltitudeDifference; }
        }
        public DistanceValue CurrentAltitude
        {
            get { return MyCurrentWorkoutInfo.CurrentAltitude; }
        }

        /// <summary>
        /// The setter changes only the local count and raises CurrentLadderStepsChanged with the
        /// new value on every assignment, changed or not.
        /// </summary>
        public override int CurrentLadderSteps
        {
            get
            {
                return MyCurrentWorkoutInfo.CurrentLadderSteps;               
            }
            set
            {
                MyCurrentWorkoutInfo.CurrentLadderSteps = value;
                if (CurrentLadderStepsChanged != null)
                {
                    CurrentLadderStepsChanged(this,new IntEventArgs(value));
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
        public override double DistanceToNextProfileStep
        {
            get
            {
                return MyCurrentWorkoutInfo.DistanceToNextProfileStep;                
            }
        }
        /// <summary>
        /// A -1 in DistanceToNextProfileStep is passed through as is; otherwise the distance to the
        /// next step is added to what the remaining steps cover. Example: 200 to the next step plus
        /// 800 in later steps gives 1000.
        /// </summary>
        public override double DistanceLeftInProfile
        {
            get 
            {
                if (MyCurrentWorkoutInfo.DistanceToNextProfileStep == -1)
                {
                    return -1;
                }
                else
                {
                    return MyCurrentWorkoutInfo.DistanceToNextProfileStep + MyCurrentWorkoutInfo.DistanceLeftInRemainingProfileSteps;
                }
            }
        }
        public override double StartDistanceOfCurrentStep
        {
            get
            {
                return MyCurrentWorkoutInfo.StartDistanceOfCurrentStep;                
            }
        }
        public override double StartEnergyConsumptionOfCurrentStep
        {
            get
            {
                return MyCurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep;                
            }
        }
        public override double StartAltitudeOfCurrentStep
        {
            get
            {
                return MyCurrentWorkoutInfo.StartAltitudeOfCurrentStep;
            }
        }
        public override int CurrentTimeinMainSteps
        {
            get { return MyCurrentWorkoutInfo.CurrentTimeinMainSteps; }
        }
        public override CurrentWorkoutInfo CurrentWorkoutInfo
        {
            get
            {
                return MyCurrentWorkoutInfo;
            }
        }
        public override int CurrentProfileTime
        {
            get
            {
                return MyCurrentWorkoutInfo.CurrentProfileTime;                
            }
        }

        public override BasicProfile CurrentProfile
        {
            get
            {
                return MyCurrentWorkoutInfo.CurrentProfile;
            }            
        }

        /// <summary>
        /// The setter changes the local flag and raises IsInCoolDownChanged without telling the
        /// remote unit; StartCoolDown is the call that reaches it.
        /// </summary>
        public override bool IsInCoolDown
        {
            get
            {                
                return MyCurrentWorkoutInfo.IsInCooldown;
            }
            set
            {
                MyCurrentWorkoutInfo.IsInCooldown = value;
                if (IsInCoolDownChanged != null)
                {
                    IsInCoolDownChanged(this,new EventArgs());
                }
            }
        }
        /// <summary>
        /// Asks the remote unit to start its cooldown; offline it returns with no effect, and a
        /// throwing call files E160 instead of propagating.
        /// </summary>
        public override void StartCoolDown(SpeedValue coolDownSpeed)
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.StartCooldown();
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        public override event EventHandler<StartProfileInEventArgs> StartProfileIn;
        public override event EventHandler<RMControl.EventArgsNewTarget> NewTargetValueCountdown;
        public override event EventHandler CoolDownRequested;
        /// <summary>
        /// Has no effect in this class.
        /// </summary>
        public override void SwitchToExternalProfile(BasicProfile profile, ProfileMode mode)
        {
            
        }
        /// <summary>
        /// Runs under lock(this), so two StartProfile calls cannot interleave their upload and
        /// start requests. The profile text goes up with SetProfile before StartProfile is sent; if
        /// either throws, E160 is filed and false returned, and an offline unit gives false without
        /// any remote call.
        /// </summary>
        public override bool StartProfile(BasicProfile profile, ProfileMode mode, byte countdownSecs, bool doAutomaticPositionControl = false)
        {            
            lock (this)
            {
                if (!MSRRemote.Instance.IsOnline)
                {
                    return false;
                }
                try
                {
                    MSRRemote.Instance.SetProfile(0,profile.GetProfileAsString(true));
                    // The countdown byte sent comes from option Basic_SkipCountdowns_138, fetched
                    // as OptionInt and narrowed to a byte; the mode is sent as its enum name.
                    MSRRemote.Instance.StartProfile(0, (byte)((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138, typeof(OptionInt))).Value, mode.ToString(), doAutomaticPositionControl);
                }
                catch (Exception)
                {

                    ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Pause request; offline it does nothing, and a throwing call files E160.
        /// </summary>
        public override void PauseProfile(bool stopRMBelt)
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.PauseProfile();
            }
            catch (Exception)
            {

                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        /// <summary>
        /// Forwarded with no arguments, with the same offline and E160 handling as PauseProfile.
        /// </summary>
        public override void QuickStop()
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.QuickStop();
            }
            catch (Exception)
            {

                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        /// <summary>
        /// stopBelt is passed to the remote unit unchanged.
        /// </summary>
        public override void FreezeProfile(bool stopBelt)
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.FreezeProfile(stopBelt);
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        /// <summary>
        /// continueWithLastSpeed is passed to the remote unit unchanged.
        /// </summary>
        public override void UnFreezeProfile(bool continueWithLastSpeed)
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.UnFreezeProfile(continueWithLastSpeed);
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Gate for every remote event handler here except the instance-change handler; it starts
        /// false.
        /// </summary>
        bool MyIsActive = false;
        public override bool IsActive
        {
            get { return MyIsActive; }
        }
        /// <summary>
        /// Only sets the flag; no remote call is made and no event is raised.
        /// </summary>
        public override void SetActive(bool active)
        {
            MyIsActive = active;            
        }
        /// <summary>
        /// Nothing local changes here; ProfileStepChanged is raised only by
        /// Instance_WorkoutInfoChanged when a later update shows a new index.
        /// </summary>
        public override void MoveToNextStep()
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.MoveToNextStep();
            }
            catch (Exception)
            {

                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        /// <summary>
        /// As with MoveToNextStep, the local index changes only through a later workout info
        /// update.
        /// </summary>
        public override void MoveToPreviousStep()
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.MoveToPreviousStep();
            }
            catch (Exception)
            {

                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        public override void StopProfile(bool doSetNullPercent, float? accel_ms, bool forceNullPercent = false)
        {
            // Offline the stop is done locally: the profile is marked finished, the state setter
            // sets Stopped and raises CurrentProfileStateChanged, and the perturbation is stopped.
            if (!MSRRemote.Instance.IsOnline)
            {
                MyCurrentWorkoutInfo.ProfileIsFinished = true;
                CurrentProfileState = ProfileState.Stopped;
                HighPerformance.Perturbation.Instance.Stop(true);
                return;
            }
            // Online, only StopBelt with accel_ms is sent (the error and interrupt handlers pass
            // null), and local state is left as is.
            try
            {
                MSRRemote.Instance.StopBelt(accel_ms);
            }
            catch (Exception)
            {

                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        /// <summary>
        /// This method passes selector 1 to ResetValue; ResetEnergyConsumption, ResetTime and
        /// ResetAltitude pass 2, 3 and 0.
        /// </summary>
        public override void ResetDistance()
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.ResetValue(1);
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        public override void ResetEnergyConsumption()
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.ResetValue(2);
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        /// <summary>
        /// Uses the separate ResetCounterValues call rather than a ResetValue selector.
        /// </summary>
        public override void ResetCounterValues()
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.ResetCounterValues();
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }
        public override void ResetTime()
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.ResetValue(3);
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        public override void ResetAltitude()
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.ResetValue(0);
            }
            catch (Exception)
            {
                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Resume request; offline it does nothing, and a throwing call files E160.
        /// </summary>
        public override void ResumeProfile()
        {
            if (!MSRRemote.Instance.IsOnline)
            {
                return;
            }
            try
            {
                MSRRemote.Instance.ResumeProfile();
            }
            catch (Exception)
            {

                ErrorManagement.GetInstance.AddError(RunningMachineError.E160_PC6_NoConnection_Error, "", ErrorManagement.AutoResetTimePC6_E160, true);
            }
        }

        /// <summary>
        /// Has no effect in this class.
        /// </summary>
        public override void FireCoolDownRequested()
        {
            
        }

        /// <summary>
        /// Has no effect; the arguments are not used.
        /// </summary>
        public override void FiretNewTargetValueCountdown(string type, string value, byte secondsToShow)
        {
            
        }        
    }
}
