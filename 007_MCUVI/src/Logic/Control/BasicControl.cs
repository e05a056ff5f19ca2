/*
 * Abstract base for profile controls behind IDControl: derived classes supply almost all state,
 * commands and events, and this class adds a few members computed from them. CurrentMode and
 * StartMode read the derived class's CurrentWorkoutInfo, and CurrentModeString turns CurrentMode
 * into display text through GuiHelper. The static GetInstance returns whatever
 * RMControl.GetInstance provides. Each instance subscribes during construction to its own
 * CurrentProfileStateChanged event, so that a pause at the end of a finished profile on an active
 * control calls NFC.Instance.SetExtRFID.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication.NFC;
using System;
using System.Runtime.CompilerServices;

namespace MCU_VI.Logic.Control
{
    public abstract class BasicControl : IDControl
    {
        private static IDControl MyInstance = null;

        private static object LockMe = new object();

        public abstract MCU_VI.Logic.BaseUnits.EnergyValue CurrentEnergyConsumption
        {
            get;
        }

        public abstract double CurrentMET
        {
            get;
        }

        public abstract int CurrentProfileTimeInThisRun1_10s
        {
            get;
        }

        public abstract bool IsActive
        {
            get;
        }

        /// <summary>
        /// Builds its text from CurrentMode, so it needs a non-null CurrentWorkoutInfo from the
        /// derived class. Most modes use localized text looked up by key through
        /// GuiHelper.GetString.
        /// </summary>
        public string CurrentModeString
        {
            get
            {
                switch (this.CurrentMode)
                {
                    case ProfileMode.PowerBE:
                    {
                        return GuiHelper.GetString("PowerBEMode");
                    }

                    case ProfileMode.TorqueBE:
                    {
                        return GuiHelper.GetString("TorqueBEMode");
                    }

                    // Quickstart is the only mode whose text has two lines: the localized
                    // "Quickstart" and "Manual" texts joined by a carriage return and line feed.
                    case ProfileMode.Quickstart:
                    {
                        return String.Concat(GuiHelper.GetString("Quickstart"), "\r\n", GuiHelper.GetString("Manual"));
                    }

                    case ProfileMode.Profile:
                    {
                        return GuiHelper.GetString("ProfileMode");
                    }

                    // Test and Cardio return fixed English literals instead of localized strings,
                    // so they read the same in every language.
                    case ProfileMode.Test:
                    {
                        return "Test";
                    }

                    case ProfileMode.Cardio:
                    {
                        return "Cardio";
                    }

                    case ProfileMode.Extern:
                    {
                        return GuiHelper.GetString("ExternalMode");
                    }

                    case ProfileMode.Idle:
                    {
                        return GuiHelper.GetString("Menu");
                    }
                }
                // Reached only for a ProfileMode value outside the eight cases above, for example
                // an integer cast to ProfileMode. Callers then get an InvalidOperationException
                // instead of text.
                throw new InvalidOperationException();
            }
        }

        public abstract MCU_VI.Logic.BaseUnits.PowerValue CurrentPower
        {
            get;
        }

        public abstract bool CurrentProfileIsFinished
        {
            get;
        }

        public abstract ProfileState CurrentProfileState
        {
            get;
            set;
        }

        public abstract int CurrentProfileStepIndex
        {
            get;
        }

        public abstract int CurrentProfileTime
        {
            get;
        }

        public abstract int CurrentTimeinMainSteps
        {
            get;
        }

        public abstract BasicProfileStep CurrentProfileStep
        {
            get;
        }

        public abstract void Reset();

        public abstract int CurrentLadderSteps
        {
            get;
            set;
        }

        public abstract double StartDistanceOfCurrentStep
        {
            get;
        }

        public abstract double StartAltitudeOfCurrentStep
        {
            get;
        }

        public abstract double StartEnergyConsumptionOfCurrentStep
        {
            get;
        }

        public abstract int CurrentProfileTimeInThisRun
        {
            get;
        }

        public abstract CurrentWorkoutInfo CurrentWorkoutInfo
        {
            get;
        }

        public abstract MCU_VI.Logic.BaseUnits.DistanceValue CurrentWorkoutAltitudeDifference
        {
            get;
        }

        public abstract MCU_VI.Logic.BaseUnits.DistanceValue CurrentWorkoutDistance
        {
            get;
        }

        public abstract double CurrentWorkoutMET
        {
            get;
        }

        public abstract double DistanceToNextProfileStep
        {
            get;
        }

        /// <summary>
        /// Static accessor that defers to RMControl.GetInstance. Every caller of
        /// BasicControl.GetInstance gets the same object that RMControl.GetInstance returns at that
        /// moment.
        /// </summary>
        public static IDControl GetInstance
        {
            get
            {
                return RMControl.GetInstance;
            }
        }

        public abstract double DistanceLeftInProfile
        {
            get;
        }

        public abstract bool IsInCoolDown
        {
            get;
            set;
        }

        public abstract bool MaxHeartRateActive
        {
            get;
        }

        public abstract uint MaxHeartRateSetting
        {
            get;
        }

        /// <summary>
        /// Reads the mode from the derived class's CurrentWorkoutInfo on every call, without
        /// caching, so it always matches the workout info the implementation currently returns.
        /// </summary>
        public ProfileMode CurrentMode
        {
            get
            {
                return this.CurrentWorkoutInfo.CurrentMode;
            }
        }

        public abstract int TimeToNextProfileStep
        {
            get;
        }

        public abstract int TimeProfileLeft
        {
            get;
        }

        public abstract BasicProfile CurrentProfile
        {
            get;
        }

        /// <summary>
        /// Maps a null StartMode in the workout info to an empty string, so callers can concatenate
        /// or compare the result without a null check.
        /// </summary>
        public string StartMode
        {
            get
            {
                String str;
                if (this.CurrentWorkoutInfo.StartMode == null)
                {
                    str = "";
                }
                else
                {
                    str = this.CurrentWorkoutInfo.StartMode;
                }
                return str;
            }
        }

        /// <summary>
        /// Returns the same value as StartMode, including the empty string for a null start mode.
        /// </summary>
        public string StartModeString
        {
            get
            {
                return StartMode;
            }
        }

        /// <summary>
        /// Adding the handler calls the derived class's add accessor for the abstract event while
        /// the base constructor runs, before the derived constructor body. Whatever that accessor
        /// uses must therefore already be usable at that point. The handler runs only when the
        /// derived implementation raises CurrentProfileStateChanged.
        /// </summary>
        public BasicControl()
        {
            CurrentProfileStateChanged += new EventHandler<ProfileStateChangedEventArgs>(this.BasicControl_CurrentProfileStateChanged);
        }

        /// <summary>
        /// Only the pause that ends a finished profile, on an active control, clears the tag.
        /// Other pauses, freezing or stopping keep it.
        /// </summary>
        private void BasicControl_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            // All three conditions must hold. IsActive is checked first, so on an inactive control
            // neither the new state nor CurrentProfileIsFinished is evaluated. A pause before the
            // profile is finished leaves the NFC value untouched.
            if (IsActive && e.NewState == ProfileState.Paused && CurrentProfileIsFinished)
            {
                NFC.Instance.SetExtRFID("");
            }
        }

        public abstract bool AllowExternalModeAndSwitchToExternalProfileIfAlreadyRunning(bool switchIfNotRun);

        public abstract void StartCoolDown(SpeedValue coolDownSpeed);

        public abstract void StartReferenceElevation(bool simulationDelay);

        public abstract void FireCoolDownRequested();

        public abstract void FiretNewTargetValueCountdown(string type, string value, byte secondsToShow);

        public abstract bool ExternalControl(int id, ExternalControlCommand command, object[] parameter);

        public abstract void FreezeProfile(bool StopBelt);

        public abstract void HandleFailsafe(string source);

        public abstract void MoveToNextStep();

        public abstract void MoveToPreviousStep();

        public abstract void PauseProfile(bool stopRMBelt);

        public abstract void ResetCounterValues();

        public abstract void QuickStop();

        public abstract void ResumeProfile();

        public abstract void ResetDistance();

        public abstract void ResetEnergyConsumption();

        public abstract void ResetTime();

        public abstract void ResetAltitude();

        public abstract void SetActive(bool active);

        public abstract void SwitchToExternalProfile(BasicProfile profile, ProfileMode mode);

        public abstract double DoProfileControl();

        public abstract void SetMaxHeartRate(uint heartRate, bool active);

        public abstract bool StartProfile(BasicProfile profile, ProfileMode mode, byte countdownSecs, bool doAutomaticPositionControl = false);

        public abstract void StopProfile(bool doSetNullPercent, float? accel_ms, bool forceNullPercent = false);
        public abstract void UnFreezeProfile(bool continueWithLastSpeed);

        /// <summary>
        /// The constructor subscribes to this event, so an implementation that never raises it
        /// never reaches the NFC handling for finished profiles.
        /// </summary>
        public abstract event EventHandler<ProfileStateChangedEventArgs> CurrentProfileStateChanged;

        public abstract event EventHandler ExternalControlCommandOccured;

        public abstract event EventHandler IsInCoolDownChanged;

        public abstract event EventHandler MaxHeartRateSettingChanged;

        public abstract event EventHandler ProfileStepChanged;

        public abstract event EventHandler<SkippedSecondsEventArgs> SecondsSkipped;

        public abstract event EventHandler<ProfileStepWillChangedEventArgs> StepWillBeChanged;

        public abstract event EventHandler<ProfileStepEventArgs> ShowStartNextStep;

        public abstract event EventHandler PowerChanged;

        public abstract event EventHandler<HandleFailsafeEventArgs> ExtFailsafeOccured;

        public abstract event EventHandler<StartProfileInEventArgs> StartProfileIn;

        public abstract event EventHandler<MCU_VI.Logic.Control.RMControl.EventArgsNewTarget> NewTargetValueCountdown;

        public abstract event EventHandler CoolDownRequested;

        public abstract event EventHandler<MCU_VI.Logic.Control.RMControl.EventArgsShowAndStartCountdown> ShowCountdownAndStart;
    }
}
