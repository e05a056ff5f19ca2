using MCU_VI.Logic.BaseUnits;
using System;

namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// identifies the control method of the control
    /// </summary>
    public enum ControlAllowedState
    {
        /// <summary>
        /// Control is possible
        /// </summary>
        Allowed,
        /// <summary>
        /// a control request is pending
        /// </summary>
        Pending,
        /// <summary>
        /// control is not allowed
        /// </summary>
        NotAllowed
    }
    /// <summary>
    /// Numbered implicitly 0 to 4 in this order, so Unreferenced is the default and reordering
    /// changes the values. IMSRInterface exposes it as CurrentElevationSystemState, next to the
    /// separate ElevationSystemIsReferenced flag.
    /// </summary>
    public enum ElevationSystemState { Unreferenced, Referencing, Referenced, Frozen, Error }
    /// <summary>
    /// Interface for control of a MSR
    /// Can be implemented for diffrent controllers.
    /// </summary>
    public interface IBEControl : IDControl
    {        
        /// <summary>
        /// Gets the current energy consumption.
        /// </summary>
        /// <value>
        /// The current energy consumption.
        /// </value>
        EnergyValue CurrentEnergyConsumption { get; }

        /// <summary>
        /// Gets or sets the current ladder steps. (if boolean, 0 or 1)
        /// </summary>
        /// <value>
        /// The current ladder steps.
        /// </value>
        int CurrentLadderSteps { get; set; }
        /// <summary>
        /// Gets the current value of the MET.
        /// </summary>
        /// <value>
        /// The current MET.
        /// </value>
        double CurrentMET { get; }
        /// <summary>
        /// Gets the Trainings power
        /// </summary>
        /// <value>
        /// The current Power.
        /// </value>
        PowerValue CurrentPower { get; }
        /// <summary>
        /// Gets the current profile.
        /// </summary>
        /// <value>
        /// The current profile.
        /// </value>
        BasicProfile CurrentProfile { get; }
        /// <summary>
        /// Gets a value indicating whether the actual profile is finished.
        /// </summary>
        /// <value>
        /// <c>true</c> if [current profile is finished]; otherwise, <c>false</c>.
        /// </value>
        bool CurrentProfileIsFinished { get; }
        /// <summary>
        /// Like most members of this interface, it repeats an IDControl signature. In C# the
        /// repeated member hides the inherited one. A single implicit public implementation
        /// satisfies both interfaces, but explicit implementations must be written for each.
        /// ProfileState.Stopped is 0 and so the default.
        /// </summary>
        ProfileState CurrentProfileState { get; set; }

        BasicProfileStep CurrentProfileStep { get; }
        int CurrentProfileStepIndex { get; }
        /// <summary>
        /// Gets a value indicating whether [current profile step is ErgoLevel ].
        /// </summary>
        /// <value>
        /// <c>true</c> if [current profile step is ErgoLevel H]; otherwise, <c>false</c>.
        /// </value>
        bool CurrentProfileStepIsErgoLevel { get; }
        /// <summary>
        /// Gets the current profile time.
        /// </summary>
        /// <value>
        /// The current profile time.
        /// </value>
        int CurrentProfileTime { get; }
        /// <summary>
        /// Gets the current profile time by the current profile step.
        /// </summary>
        /// <value>
        /// The current profile time in this run.
        /// </value>
        int CurrentProfileTimeInThisRun { get; }
        /// <summary>
        /// Gets the current workout altitude difference.
        /// </summary>
        /// <value>
        /// The current workout altitude difference.
        /// </value>
        DistanceValue CurrentWorkoutAltitudeDifference { get; }
        /// <summary>
        /// Gets the current workout distance.
        /// </summary>
        /// <value>
        /// The current workout distance.
        /// </value>
        DistanceValue CurrentWorkoutDistance { get; }
        /// <summary>
        /// Gets the current workout information.
        /// </summary>
        /// <value>
        /// The current workout information.
        /// </value>
        CurrentWorkoutInfo CurrentWorkoutInfo { get; }
        /// <summary>
        /// Gets the current workout MET.
        /// </summary>
        /// <value>
        /// The current workout MET.
        /// </value>
        double CurrentWorkoutMET { get; }
        /// <summary>
        /// Gets the distance to next profile step.
        /// </summary>
        /// <value>
        /// The distance to next profile step.
        /// </value>
        double DistanceToNextProfileStep { get; }
        /// <summary>
        /// Gets the get current distance.
        /// </summary>
        /// <value>
        /// The get current distance.
        /// </value>
        double GetCurrentDistance { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        bool IsActive { get; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is in cool down.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is in cool down; otherwise, <c>false</c>.
        /// </value>
        bool IsInCoolDown { get; set; }
        /// <summary>
        /// Gets a value indicating whether the max heart rate is active.
        /// </summary>
        /// <value>
        /// <c>true</c> if [max heart rate active]; otherwise, <c>false</c>.
        /// </value>
        bool MaxHeartRateActive { get; }
        /// <summary>
        /// Gets the max heart rate setting.
        /// </summary>
        /// <value>
        /// The max heart rate setting.
        /// </value>
        uint MaxHeartRateSetting { get; }
        /// <summary>
        /// Gets the start altitude of the current step.
        /// </summary>
        /// <value>
        /// The start altitude of the current step.
        /// </value>
        double StartAltitudeOfCurrentStep { get; }
        /// <summary>
        /// Gets the start distance of the current step.
        /// </summary>
        /// <value>
        /// The start distance of the current step.
        /// </value>
        double StartDistanceOfCurrentStep { get; }
        /// <summary>
        /// Gets the start energy consumption of the current step.
        /// </summary>
        /// <value>
        /// The start energy consumption of the current step.
        /// </value>
        double StartEnergyConsumptionOfCurrentStep { get; }
        /// <summary>
        /// Gets the time to next profile step.
        /// </summary>
        /// <value>
        /// The time to next profile step.
        /// </value>
        int TimeToNextProfileStep { get; }
        /// <summary>
        /// event occures if the cooldownState is requested.
        /// User should fire this because user want to interupt (but not end profile). Note: external commands and coolDownSpeedChanges is handled automatically!
        /// </summary>
        event System.EventHandler CoolDownRequested;
        /// <summary>
        /// Occurs when [current profile state changed].
        /// </summary>
        event System.EventHandler<ProfileStateChangedEventArgs> CurrentProfileStateChanged;
        /// <summary>
        /// Occurs when [external control command occured].
        /// </summary>
        event System.EventHandler ExternalControlCommandOccured;
        /// <summary>
        /// Occurs when [ext failsafe occured].
        /// </summary>
        event System.EventHandler<HandleFailsafeEventArgs> ExtFailsafeOccured;
        /// <summary>
        /// Occurs when [is in cool down changed].
        /// </summary>
        event System.EventHandler IsInCoolDownChanged;
        /// <summary>
        /// Occurs when [max heart rate setting changed].
        /// </summary>
        event System.EventHandler MaxHeartRateSettingChanged;
        /// <summary>
        /// Occurs when [new target value countdown].
        /// </summary>
        event System.EventHandler<RMControl.EventArgsNewTarget> NewTargetValueCountdown;
        /// <summary>
        /// Occurs when [power changed].
        /// </summary>
        event System.EventHandler PowerChanged;
        /// <summary>
        /// Occurs when [profile step changed].
        /// </summary>
        event System.EventHandler ProfileStepChanged;
        /// <summary>
        /// Occurs when [seconds skipped].
        /// </summary>
        event System.EventHandler<SkippedSecondsEventArgs> SecondsSkipped;
        /// <summary>
        /// Occurs when [show countdown and start].
        /// </summary>
        event System.EventHandler<RMControl.EventArgsShowAndStartCountdown> ShowCountdownAndStart;
        /// <summary>
        /// Occurs when [show start next step].
        /// </summary>
        event System.EventHandler<ProfileStepEventArgs> ShowStartNextStep;
        /// <summary>
        /// Occurs when [start profile in].
        /// </summary>
        event System.EventHandler<StartProfileInEventArgs> StartProfileIn;
        /// <summary>
        /// Occurs when [step will be changed].
        /// </summary>
        event System.EventHandler<ProfileStepWillChangedEventArgs> StepWillBeChanged;
        /// <summary>
        /// Gear and torque level are reported as int. SetGear takes a byte, so a gear set through
        /// it always lies within 0..255, while SetTorqueLevel takes a full int.
        /// </summary>
        event System.EventHandler<IntEventArgs> TargetGearChanged;
        event System.EventHandler<IntEventArgs> TargetTorqueLevelChanged;
        /// <summary>
        /// Allows/Disallows the eternal external activation to be triggerd  
        /// Note: this can be used to lock the external activation while the system is busy, so that external activation is blocked 
        /// (but all settings are kept in metering)
        /// </summary>
        /// <returns>true if the external activation is allowed</returns>
        bool AllowExternalModeAndSwitchToExternalProfileIfAlreadyRunning(bool switchIfNotRun);
        /// <summary>
        /// Does the profile control.
        /// </summary>
        double DoProfileControl();
        /// <summary>
        /// externals the control.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="command">The command.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>true if the command was accpted and changed the state/value </returns>
        bool ExternalControl(int id, ExternalControlCommand command, object[] parameter);
        /// <summary>
        /// Fires the cool down requested.
        /// </summary>
        void FireCoolDownRequested();

        /// <summary>
        /// The name as spelled is part of the contract, so renaming it means changing every
        /// implementer and caller. type and value arrive as text, so subscribers get no numbers to
        /// compute with. secondsToShow is a byte, so a countdown lasts at most 255 seconds.
        /// </summary>
        void FiretNewTargetValueCountdown(string type, string value, byte secondsToShow);
        /// <summary>
        /// Freezes the profile.
        /// </summary>
        /// <param name="stopBelt">if set to <c>true</c> [stop belt].</param>
        void FreezeProfile(bool stopBelt);
        /// <summary>
        /// Gets the speed quick start.
        /// </summary>
        /// <returns></returns>
        SpeedValue GetSpeedQuickStart();
        /// <summary>
        /// Handles the failsafe.
        /// </summary>
        /// <param name="source">The source.</param>
        void HandleFailsafe(string source);
        /// <summary>
        /// Moves to next step.
        /// </summary>
        void MoveToNextStep();
        /// <summary>
        /// Moves to previous step.
        /// </summary>
        void MoveToPreviousStep();
        /// <summary>
        /// Pauses the profile.
        /// </summary>
        void PauseProfile(bool unsetLoad);
        /// <summary>
        /// Triggers a quick stop. Sets the speed immediately to HoldSpeed or StopSpeed.
        /// Set CoolDown Speed as Stop Speed only if actual speed is > cooldown speed
        /// </summary>
        void QuickStop();
        /// <summary>
        /// Reset, ResetCounterValues, ResetValuesForCurrentStep and the single-counter resets below
        /// are separate members. Nothing in the contract says which one clears what, so callers
        /// must not assume one call covers another.
        /// </summary>
        void Reset();

        void ResetAltitude();
        /// <summary>
        /// Resets the counter values.
        /// </summary>
        void ResetCounterValues();

        void ResetDistance();

        /// <summary>
        /// Resets the energy consumption.
        /// </summary>
        void ResetEnergyConsumption();

        void ResetTime();

        /// <summary>
        /// Only IBEControl declares this, so code holding just an IDControl cannot call it.
        /// </summary>
        void ResetValuesForCurrentStep();
        /// <summary>
        /// Resumes the profile.
        /// </summary>
        void ResumeProfile();
        /// <summary>
        /// Sets the active.
        /// </summary>
        /// <param name="active">if set to <c>true</c> [active].</param>
        void SetActive(bool active);
        /// <summary>
        /// Sets the gear.
        /// </summary>
        /// <param name="gear">The gear.</param>
        void SetGear(byte gear);
        /// <summary>
        /// Sets the maximum heart rate.
        /// </summary>
        /// <param name="heartRate">The heart rate.</param>
        /// <param name="active">if set to <c>true</c> [active].</param>
        void SetMaxHeartRate(uint heartRate, bool active);
        /// <summary>
        /// Sets the torque level.
        /// </summary>
        /// <param name="level">The level.</param>
        void SetTorqueLevel(int level);
        /// <summary>
        /// Starts the cool down that will persit until stop was pressed (use with gui, not for external commands)
        /// </summary>
        void StartCoolDown(PowerValue cooldownPower);

        /// <summary>
        /// Same signature as in IDControl. The PowerValue overload above exists only in IBEControl.
        /// </summary>
        void StartCoolDown(SpeedValue coolDownSpeed);
        /// <summary>
        /// Starts the profile
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <param name="mode">The mode.</param>
        /// <remarks>The State Waiting to start is a state that starts and finishes within this function. So if this function is left the state is already running or an error occured</remarks>
        bool StartProfile(BasicProfile profile, ProfileMode mode, byte countdownSecs, bool doAutomaticPositionControl = false);
        /// <summary>
        /// Starts the reference elevation.
        /// </summary>
        /// <param name="simulationDelay">if set to <c>true</c> [simulation delay].</param>
        void StartReferenceElevation(bool simulationDelay);
        /// <summary>
        /// Stops the profile.
        /// </summary>
        void StopProfile(bool doSetNullPercent, float? accel_ms, bool forceNullPercent = false);
        /// <summary>
        /// Switches to external profile.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <param name="mode">The mode.</param>
        void SwitchToExternalProfile(BasicProfile profile, ProfileMode mode);
        /// <summary>
        /// Uns the freeze profile.
        /// </summary>
        /// <param name="continueWithLastSpeed">if set to <c>true</c> [continue with last speed].</param>
        void UnFreezeProfile(bool continueWithLastSpeed);
    }
}
