using System;
using MCU_VI.Logic.BaseUnits;

namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Base contract that IBEControl extends. Energy, distance and power use unit types, while
    /// times are plain ints and several values plain doubles with no unit in the type. StartProfile
    /// takes its countdown as a byte, so at most 255 seconds. StartMode is a string, unlike the
    /// ProfileMode returned by CurrentMode.
    /// </summary>
    public interface IDControl
    {
        /// <summary>
        /// Gets the current energy consumption.
        /// </summary>
        /// <value>
        /// The current energy consumption.
        /// </value>
        EnergyValue CurrentEnergyConsumption { get; }
        // units adaption: MET is won't be changed as scientific value
        /// <summary>
        /// Gets the current value of the MET.
        /// </summary>
        /// <value>
        /// The current MET.
        /// </value>
        double CurrentMET { get; }
        /// <summary>
        /// Gets the current mode.
        /// </summary>
        /// <value>
        /// The current mode.
        /// </value>
        ProfileMode CurrentMode { get; }
        /// <summary>
        /// Gets the mode in which this control class was started.
        /// </summary>
        /// <value>
        /// The start mode.
        /// </value>
        string StartMode { get; }
        /// <summary>
        /// Gets the current mode as string.
        /// </summary>
        /// <value>
        /// The current mode.
        /// </value>
        string CurrentModeString { get; }
        /// <summary>
        /// Gets the start mode as string.
        /// </summary>
        /// <value>
        /// The start mode.
        /// </value>
        string StartModeString { get; }
        /// <summary>
        /// Gets the Trainings power
        /// </summary>
        /// <value>
        /// The current Power.
        /// </value>
        PowerValue CurrentPower { get; }
        /// <summary>
        /// Gets the current workout information.
        /// </summary>
        /// <value>
        /// The current workout information.
        /// </value>
        CurrentWorkoutInfo CurrentWorkoutInfo { get; }

        /// <summary>
        /// There is no IsActive getter here; IBEControl adds one. Code holding only an IDControl
        /// can set the flag but not read it back.
        /// </summary>
        void SetActive(bool active);

        /// <summary>
        /// Gets a value indicating whether the actual profile is finished.
        /// </summary>
        /// <value>
        /// <c>true</c> if [current profile is finished]; otherwise, <c>false</c>.
        /// </value>
        bool CurrentProfileIsFinished { get; }

        /// <summary>
        /// Gets or sets the state of the current profile.
        /// </summary>
        /// <value>
        /// The state of the current profile.
        /// </value>
        ProfileState CurrentProfileState { get; set; }
        /// <summary>
        /// Gets the index of the current profile step.
        /// </summary>
        /// <value>
        /// The index of the current profile step.
        /// </value>
        int CurrentProfileStepIndex { get; }

        /// <summary>
        /// Gets the current profile time.
        /// </summary>
        /// <value>
        /// The current profile time.
        /// </value>
        int CurrentProfileTime { get; }

        /// <summary>
        /// Gets the current profile.
        /// </summary>
        /// <value>
        /// The current profile.
        /// </value>
        BasicProfile CurrentProfile { get; }
        /// <summary>
        /// Gets the current profile time by the current profile step.
        /// </summary>
        /// <value>
        /// The current profile time in this run.
        /// </value>
        int CurrentProfileTimeInThisRun { get; }
        /// <summary>
        /// Companion of CurrentProfileTimeInThisRun with the 1_10s suffix.
        /// TimeValueConverter.FormatTime1_10s treats its input as tenths of a second, so 6125 shows
        /// as "10:12.5". Only IDControl declares this; IBEControl inherits it without repeating it.
        /// </summary>
        int CurrentProfileTimeInThisRun1_10s { get; }
        /// <summary>
        /// Gets the distance left in the Profile.
        /// </summary>
        /// <value>
        /// The distance left in profile.
        /// </value>
        double DistanceLeftInProfile { get; }

        /// <summary>
        /// Gets or sets the current ladder steps. (if boolean, 0 or 1)
        /// </summary>
        /// <value>
        /// The current ladder steps.
        /// </value>
        int CurrentLadderSteps { get; set; }

        /// <summary>
        /// Gets the start distance of the current step.
        /// </summary>
        /// <value>
        /// The start distance of the current step.
        /// </value>
        double StartDistanceOfCurrentStep { get; }

        /// <summary>
        /// Gets the start altitude of the current step.
        /// </summary>
        /// <value>
        /// The start altitude of the current step.
        /// </value>
        double StartAltitudeOfCurrentStep { get; }

        /// <summary>
        /// Gets the start energy consumption of the current step.
        /// </summary>
        /// <value>
        /// The start energy consumption of the current step.
        /// </value>
        double StartEnergyConsumptionOfCurrentStep { get; }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        void Reset();

        /// <summary>
        /// Gets the current profile step.
        /// </summary>
        /// <value>
        /// The current profile step.
        /// </value>
        BasicProfileStep CurrentProfileStep { get; }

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
        /// call fire event if HoldSpeed should be selected
        /// </summary>
        void StartCoolDown(SpeedValue coolDownSpeed);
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
        /// Gets the time to next profile step.
        /// </summary>
        /// <value>
        /// The time to next profile step.
        /// </value>
        int TimeToNextProfileStep { get; }

	    /// <summary>
	    /// Gets the total time of the profile left.
	    /// </summary>
	    int TimeProfileLeft { get; }

        /// <summary>
        /// Occurs when [current profile state changed].
        /// </summary>
        event System.EventHandler<ProfileStateChangedEventArgs> CurrentProfileStateChanged;

        /// <summary>
        /// Occurs when [external control command occured].
        /// </summary>
        event System.EventHandler ExternalControlCommandOccured;

        /// <summary>
        /// Occurs when [is in cool down changed].
        /// </summary>
        event System.EventHandler IsInCoolDownChanged;

        /// <summary>
        /// Occurs when [max heart rate setting changed].
        /// </summary>
        event System.EventHandler MaxHeartRateSettingChanged;

        /// <summary>
        /// Occurs when [profile step changed].
        /// </summary>
        event System.EventHandler ProfileStepChanged;

        /// <summary>
        /// Occurs when [seconds skipped].
        /// </summary>
        event System.EventHandler<SkippedSecondsEventArgs> SecondsSkipped;

        /// <summary>
        /// Occurs when [step will be changed].
        /// </summary>
        event System.EventHandler<ProfileStepWillChangedEventArgs> StepWillBeChanged;

        /// <summary>
        /// Occurs when [show start next step].
        /// </summary>
        event System.EventHandler<ProfileStepEventArgs> ShowStartNextStep;

        /// <summary>
        /// Occurs when [power changed].
        /// </summary>
        event System.EventHandler PowerChanged;

        /// <summary>
        /// Occurs when [start profile in].
        /// </summary>
        event System.EventHandler<StartProfileInEventArgs> StartProfileIn;

        /// <summary>
        /// Occurs when [new target value countdown].
        /// </summary>
        event System.EventHandler<RMControl.EventArgsNewTarget> NewTargetValueCountdown;

        /// <summary>
        /// Occurs when [ext failsafe occured].
        /// </summary>
        event System.EventHandler<HandleFailsafeEventArgs> ExtFailsafeOccured;
        /// <summary>
        /// Occurs when [show countdown and start].
        /// </summary>
        event System.EventHandler<RMControl.EventArgsShowAndStartCountdown> ShowCountdownAndStart;


        /// <summary>
        /// event occures if the cooldownState is requested.
        /// User should fire this because user want to interupt (but not end profile). Note: external commands and coolDownSpeedChanges is handled automatically!
        /// </summary>
        event System.EventHandler CoolDownRequested;

        /// <summary>
        /// Allows/Disallows the eternal external activation to be triggerd  
        /// Note: this can be used to lock the external activation while the system is busy, so that external activation is blocked 
        /// (but all settings are kept in metering)
        /// </summary>
        /// <returns>gets if the external activation is allowed </returns>
        bool AllowExternalModeAndSwitchToExternalProfileIfAlreadyRunning(bool switchIfNotRun);

        /// <summary>
        /// externals the control.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="command">The command.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// true if the command was accpted and changed the state/value
        /// </returns>
        bool ExternalControl(int id, ExternalControlCommand command, params object[] parameter);

        /// <summary>
        /// Freezes the profile.
        /// </summary>
        /// <param name="stopBelt">if set to <c>true</c> [stop belt].</param>
        void FreezeProfile(bool stopBelt);

        /// <summary>
        /// Moves to next step.
        /// </summary>
        void MoveToNextStep();
        /// <summary>
        /// Moves to previous step.
        /// </summary>
        void MoveToPreviousStep();
        /// <summary>
        /// Gets the current time in main steps.
        /// </summary>
        /// <value>
        /// The current time in main steps.
        /// </value>
        int CurrentTimeinMainSteps { get; }
        /// <summary>
        /// Pauses the profile.
        /// </summary>
        void PauseProfile(bool stopLoad = true);
        /// <summary>
        /// Starts the reference elevation.
        /// </summary>
        void StartReferenceElevation(bool simulationDelay);

        /// <summary>
        /// Does the profile control.
        /// </summary>
        double DoProfileControl();
        /// <summary>
        /// Triggers a quick stop. Sets the speed immediately to HoldSpeed or StopSpeed. 
        /// Cool down Speed is only used if actual speed is not below cooldown speed
        /// </summary>
        void QuickStop();
        /// <summary>
        /// Resumes the profile.
        /// </summary>
        void ResumeProfile();
        /// <summary>
        /// Resets the counter values.
        /// </summary>
        void ResetCounterValues();

        /// <summary>
        /// Resets the distance.
        /// </summary>
        void ResetDistance();

        /// <summary>
        /// ResetDistance, ResetTime, ResetAltitude and ResetCounterValues are separate members, and
        /// the contract does not tie them together. A caller who wants every counter cleared must
        /// call what it needs rather than rely on one call covering another.
        /// </summary>
        void ResetEnergyConsumption();

        /// <summary>
        /// call the fire function if the cooldown should be triggered
        /// </summary>
        void FireCoolDownRequested();

        /// <summary>
        /// Fires the Info that a new target will be set after countdown is descreased to 0
        /// </summary>
        /// <param name="type">type (speed, elevation)</param>
        /// <param name="value">value (as formated string!)</param>
        /// <param name="secondsToShow">the nbr of seconds (to the new target) to show/count down</param>
        void FiretNewTargetValueCountdown(string type, string value, byte secondsToShow);

        /// <summary>
        /// Resets the time.
        /// </summary>
        void ResetTime();

        /// <summary>
        /// The altitude values in this contract are CurrentWorkoutAltitudeDifference and
        /// StartAltitudeOfCurrentStep. The contract does not say which of them this resets.
        /// </summary>
        void ResetAltitude();

        /// <summary>
        /// Sets the maximum heart rate.
        /// </summary>
        /// <param name="heartRate">The heart rate.</param>
        /// <param name="active">if set to <c>true</c> [active].</param>
        void SetMaxHeartRate(uint heartRate, bool active);

        /// <summary>
        /// Starts the profile countdownSecs.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="countDownSecs">The count down.</param>
        /// <param name="doAutomaticPositionControl">True if the position should be taken over</param>
        /// <returns></returns>
        bool StartProfile(BasicProfile profile, ProfileMode mode, byte countDownSecs, bool doAutomaticPositionControl = false);
        /// <summary>
        /// Switches to external profile.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <param name="mode">The mode.</param>
        void SwitchToExternalProfile(BasicProfile profile, ProfileMode mode);

        /// <summary>
        /// Stops the profile.
        /// </summary>
        void StopProfile(bool doSetNullPercent = false, float? accel_ms = null, bool forceNullPercent = false);

        /// <summary>
        /// Uns the freeze profile.
        /// </summary>
        /// <param name="continueWithLastSpeed">if set to <c>true</c> [continue with last speed].</param>
        void UnFreezeProfile(bool continueWithLastSpeed);

        /// <summary>
        /// Handles the failsafe.
        /// </summary>
        /// <param name="source">The source.</param>
        void HandleFailsafe(string source);
    }
}
