/*
 * Runs a workout profile on the device reached through MSRInterface and decides which control
 * object is active. The static part picks this class, a BEControl instance or a remote-control
 * instance under one lock and announces each switch. DoProfileControl is called about once a
 * second. It counts profile time, integrates distance, altitude, energy, MET and power, applies
 * heart-rate-guided speed and elevation changes, and advances or finishes profile steps.
 * StartProfile, PauseProfile, FreezeProfile, StopProfile and the step-moving methods change the
 * shared MyCurrentWorkoutInfo, which most getters read. ExternalControl checks commands from
 * communication ids and turns them into speed and elevation requests.
 */
using log4net.Core;
using MCU_VI.GUI;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.GUI.Screens;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.Logic.Communication.Protocols.TrainingsServer;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.Treadmill;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Control.Treadmill.PositionControl;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Tests;
using System;
using System.Collections.Generic;
using XDOP.Core;
using XDOP.Core.Exception;

namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Controls MCU5 ergometer.
    /// </summary>
    public class RMControl : BasicControl
    {
        /// <summary>
        /// Guards creation of the singleton instances and the switch of MyActiveInstance.
        /// GetInstance holds it while calling SetActiveInstance, which takes it again. This nesting
        /// works because a C# lock can be re-entered by the thread that already holds it.
        /// </summary>
        private static object LockGetInstance = new object();

        /// <summary>The maximum heart rate setting</summary>
        private uint MyMaxHeartRateSetting;

        /// <summary>Is the maximum heart rate setting active?</summary>
        private bool MyMaxHeartRateActive;

        /// <summary>
        /// List of phases/behavior when patience is entered and heart rate is to high.
        /// </summary>
        public static List<RMHeartRateControlPhase> HeartRateControlPhasesToHigh = new List<Treadmill.RMHeartRateControlPhase>();

        /// <summary>
        /// List of phases/behavior when patience is entered and heart rate is to low.
        /// </summary>
        public static List<RMHeartRateControlPhase> HeartRateControlPhasesToLow = new List<Treadmill.RMHeartRateControlPhase>();

        /// <summary>Singleton instance</summary>
        private static RMControl RMInstance = null;

        /// <summary>Singleton instance for bicycle ergometer</summary>
        private static IBEControl BEInstance = null;

        /// <summary>Singleton instance for remote control relay</summary>
        private static IDControl REInstance = null;

        /// <summary>Active treadmill control instance</summary>
        private static IDControl MyActiveInstance = null;

        /// <summary>Speed before the profile was frozen with belt stop</summary>
        private SpeedValue LastSpeedBeforeFreeze;

        /// <summary>Kind of control instance</summary>
        public enum InstanceType
        {
            BEControl = 0,
            RMcontrol = 1,
            /// <summary>
            /// SetActiveInstance handles RMcontrol and BEControl by name; any other value,
            /// including RemoteControl, falls into its remote-control branch.
            /// </summary>
            RemoteControl = 2,
        }

        /// <summary>Informs about a change of the current instance</summary>
        public static event EventHandler<EventArgsInstanceChanged> ActiveInstanceChanged;
        /// <summary>
        /// Carries the control active before and after a SetActiveInstance call. OldInstance is
        /// null on the first switch, and both fields can hold the same object when the active kind
        /// is selected again.
        /// </summary>
        public class EventArgsInstanceChanged : EventArgs
        {
            public IDControl OldInstance;
            public IDControl NewInstance;

            public EventArgsInstanceChanged(IDControl old, IDControl newOne)
            {
                this.OldInstance = old;
                this.NewInstance = newOne;
            }
        }

        /// <summary>Reset the active instance</summary>
        public static void SetActiveInstance(InstanceType type)
        {
            // Captured before the lock is taken so the event below can report the control that was
            // active when the call began.
            IDControl oldOne = RMControl.MyActiveInstance;
            lock (RMControl.LockGetInstance)
            {
                // Each branch follows the same order: make sure the chosen instance exists,
                // activate it, publish it as MyActiveInstance, then deactivate whichever of the
                // other two have been created. An instance never created is left alone rather than
                // built just to be switched off.
                if (type == InstanceType.RMcontrol)
                {
                    if (RMControl.RMInstance == null)
                    {
                        // Use rm control instance
                        RMControl.RMInstance = new RMControl();
                    }
                    // SetActive(true) on a reused RMControl is what makes its error and
                    // session-interrupt handlers act again, since both check IsActive before doing
                    // anything.
                    RMControl.RMInstance.SetActive(true);
                    RMControl.MyActiveInstance = RMControl.RMInstance;
                    if (RMControl.BEInstance != null)
                    {
                        RMControl.BEInstance.SetActive(false);
                    }
                    if (RMControl.REInstance != null)
                    {
                        RMControl.REInstance.SetActive(false);
                    }
                }
                else if (type == InstanceType.BEControl)
                {
                    if (RMControl.BEInstance == null)
                    {
                        // Use be control instance
                        RMControl.BEInstance = BEControl.GetInstance;
                    }
                    RMControl.BEInstance.SetActive(true);
                    RMControl.MyActiveInstance = RMControl.BEInstance;
                    if (RMControl.RMInstance != null)
                    {
                        RMControl.RMInstance.SetActive(false);
                    }
                    if (RMControl.REInstance != null)
                    {
                        RMControl.REInstance.SetActive(false);
                    }
                }
                else
                {
                    // Unlike the other two branches, this one always replaces REInstance, so the
                    // remote class follows the current OptionsManagement.IsBicycleErgometer value.
                    // A previously stored remote object of the other class is not deactivated by
                    // this branch.
                    if (OptionsManagement.IsBicycleErgometer)
                    {
                        // Use remote control instance for BE
                        RMControl.REInstance = Logic.Control.Bicycle.BERemoteControl.GetInstance;
                    }
                    else
                    {
                        // Use remote control instance for RM
                        RMControl.REInstance = Logic.Control.Treadmill.RMRemote.GetInstance;
                    }
                    RMControl.REInstance.SetActive(true);
                    RMControl.MyActiveInstance = RMControl.REInstance;
                    if (RMControl.BEInstance != null)
                    {
                        RMControl.BEInstance.SetActive(false);
                    }
                    if (RMControl.RMInstance != null)
                    {
                        RMControl.RMInstance.SetActive(false);
                    }
                }
            }

            // Raised after the lock is released and with a null sender. Handlers can therefore
            // call GetInstance without deadlocking. It fires on every call, even when the active
            // control did not change.
            ActiveInstanceChanged?.Invoke(null, new EventArgsInstanceChanged(oldOne, RMControl.MyActiveInstance));
        }

        /// <summary>Retruns true if an instance was created</summary>
        public static bool InstanceCreated()
        {
            // Unlike GetInstance, this creates nothing. It only tells whether SetActiveInstance
            // has run at least once.
            return RMControl.MyActiveInstance != null;
        }

        /// <summary>
        /// Return class instance for RM or BE ergometer
        /// Moved from MsriEndPoint.
        /// </summary>
        public static IDControl GetInstance
        {
            get
            {
                // The first access chooses the kind from options, checked in this order.
                // ParaControl with Basic_ParaControl_IsLT_156 set gives RMcontrol. ParaControl
                // alone gives RemoteControl. A bicycle ergometer gives BEControl, and anything
                // else gives RMcontrol. Later accesses return whatever SetActiveInstance chose
                // last.
                lock (RMControl.LockGetInstance)
                {
                    if (RMControl.MyActiveInstance == null)
                    {
                        if (OptionsManagement.GetInstance.IsParaControl(false)
                            && OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156))
                        {
                            // SetActiveInstance takes LockGetInstance again on the same thread,
                            // which C# locks allow. Its event is therefore raised while this outer
                            // lock is still held.
                            RMControl.SetActiveInstance(InstanceType.RMcontrol);
                        }
                        else if (OptionsManagement.GetInstance.IsParaControl(false))
                        {
                            RMControl.SetActiveInstance(InstanceType.RemoteControl);
                        }
                        else if (OptionsManagement.IsBicycleErgometer)
                        {
                            RMControl.SetActiveInstance(InstanceType.BEControl);
                        }
                        else
                        {
                            RMControl.SetActiveInstance(InstanceType.RMcontrol);
                        }
                    }
                }
                return RMControl.MyActiveInstance;
            }
        }

        /// <summary>Returns true if the current profile is finished</summary>
        public override bool CurrentProfileIsFinished
        {
            get
            {
                // Set to true when the last step or the cooldown ends in DoProfileControl or
                // MoveToNextStep. StartProfile and StopProfile clear it, and ResumeProfile uses it
                // to start a quick-start profile.
                return this.MyCurrentWorkoutInfo.ProfileIsFinished;
            }
        }

        /// <summary>
        /// Activate to workout overview event tab.
        /// </summary>
        public override event EventHandler<ProfileStepWillChangedEventArgs> StepWillBeChanged;

        /// <summary>
        /// occurs when an external control comand got executed.
        /// it is used to open a dialog when called. so the control does not gets overwritten by the user.
        /// </summary>
        public override event EventHandler ExternalControlCommandOccured;

        /// <summary>
        /// Fired when cool down mode was changed
        /// </summary>
        public override event EventHandler IsInCoolDownChanged;

        /// <summary>
        /// Max heart rate setting changed
        /// </summary>
        public override event EventHandler MaxHeartRateSettingChanged;

        /// <summary>
        /// Opens the graph workout overview page
        /// </summary>
        public override event EventHandler ProfileStepChanged;

        /// <summary>
        /// Raised only by SetCurrentPower, and only when the wattage differs from the stored value.
        /// Repeated equal readings therefore do not notify subscribers again.
        /// </summary>
        public override event EventHandler PowerChanged;

        /// <summary>
        /// Raised by StartProfile instead of starting when more than zero countdown seconds are
        /// requested. The arguments carry the profile, mode, seconds and the automatic
        /// position-control flag.
        /// </summary>
        public override event EventHandler<StartProfileInEventArgs> StartProfileIn;

        /// <summary>
        /// Raised only through FireCoolDownRequested; nothing in this class subscribes to it.
        /// </summary>
        public override event EventHandler CoolDownRequested;

        /// <summary>
        /// Raised by DoProfileControl on every tick where the next step is marked StartManual and
        /// the current step's time or distance is used up. Such a step is not entered
        /// automatically.
        /// </summary>
        public override event EventHandler<ProfileStepEventArgs> ShowStartNextStep;

        /// <summary>
        /// Raised with empty arguments when a step change lands on an RMProfileStepStandard. The
        /// callers are MoveToNextStep, MoveToPreviousStep and StartCoolDown.
        /// </summary>
        public override event EventHandler<SkippedSecondsEventArgs> SecondsSkipped;

        /// <summary>
        /// Lets code outside the class trigger CoolDownRequested, since C# only lets the declaring
        /// class raise its own events.
        /// </summary>
        public override void FireCoolDownRequested()
        {
            this.CoolDownRequested?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Resets current workout
        /// </summary>
        public override void Reset()
        {
            // Stops with the default deceleration and without forcing the elevation to zero. It
            // then clears all counters and the mode exactly as StopProfile does.
            StopProfile(false, null, false);
        }

        /// <summary>
        /// Pauses with the belt stop first, so the stop is already commanded when failsafe
        /// subscribers run. The source string is passed through unchanged.
        /// </summary>
        public override void HandleFailsafe(string source)
        {
            PauseProfile(true);
            this.ExtFailsafeOccured?.Invoke(this, new HandleFailsafeEventArgs(source));
        }

        public override event EventHandler<HandleFailsafeEventArgs> ExtFailsafeOccured;

        /// <summary>Gets the current max heart rate setting</summary>
        public override uint MaxHeartRateSetting
        {
            get
            {
                return this.MyMaxHeartRateSetting;
            }
        }

        /// <summary>Returns true if the max hear rate is active</summary>
        public override bool MaxHeartRateActive
        {
            get
            {
                return this.MyMaxHeartRateActive;
            }
        }

        /// <summary>Sets the current max heart rate with its properties</summary>
        /// <param name="heartRate">The current max heart rate</param>
        /// <param name="active">True if the max heart rate is active</param>
        public override void SetMaxHeartRate(uint heartRate, bool active)
        {
            // Both values are stored even when active is false, so readers must check
            // MaxHeartRateActive before using the setting. The event fires on every call, changed
            // or not.
            this.MyMaxHeartRateSetting = heartRate;
            this.MyMaxHeartRateActive = active;
            if (this.MaxHeartRateSettingChanged != null)
            {
                this.MaxHeartRateSettingChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Holds all profile progress: state, times, step index, distances, energy, power and the
        /// profile itself. This class mutates it and most getters return its fields. Being
        /// internal, other classes in the assembly can read and write it directly.
        /// </summary>
        internal CurrentWorkoutInfo MyCurrentWorkoutInfo = new CurrentWorkoutInfo();

        /// <summary>
        /// For spm control. Saves current control data.
        /// </summary>
        private HeartRateControlSettings CurrentHeartRateControlSettings = new HeartRateControlSettings(0, 0);
        /// <summary>
        /// For spm control. Saves current control data for maximum heart rate.
        /// </summary>
        private HeartRateControlSettings CurrentMaxHeartRateControlSettings = new HeartRateControlSettings(0, 0);

        /// <summary>
        /// Fills both phase lists once, before the class is first used. The speed figures are
        /// converted from km/h to m/s through SpeedValue.GetValue, so 1 km/h becomes about 0.278
        /// m/s. The list order matters because DoProfileControl stops at the first matching phase.
        /// </summary>
        static RMControl()
        {
            RMControl.HeartRateControlPhasesToLow.Add(new RMHeartRateControlPhase(
                -50,
                (float)SpeedValue.GetValue(1, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms),
                1f,
                20
                ));
            RMControl.HeartRateControlPhasesToLow.Add(new RMHeartRateControlPhase(
                -30,
                (float)SpeedValue.GetValue(0.8f, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms),
                0.8f,
                20
                ));
            RMControl.HeartRateControlPhasesToLow.Add(new RMHeartRateControlPhase(
                -15, 
                (float)SpeedValue.GetValue(0.6f, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms),
                0.4f,
                25
                ));
            RMControl.HeartRateControlPhasesToLow.Add(new RMHeartRateControlPhase(
                -5,
                (float)SpeedValue.GetValue(0.4f, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms),
                0.2f,
                25
                ));
            RMControl.HeartRateControlPhasesToLow.Add(new RMHeartRateControlPhase(
                0,
                (float)SpeedValue.GetValue(0.2f, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms),
                0.1f,
                25
                ));

            // Same first-match rule for heart rates above the step maximum. The km/h figures here
            // are negative, so they convert to negative m/s values, for example −2 km/h becomes
            // about −0.556 m/s.
            RMControl.HeartRateControlPhasesToHigh.Add(new RMHeartRateControlPhase(
                50,
                (float)SpeedValue.GetValue(-2f, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms),
                -1.6f,
                7
                ));
            RMControl.HeartRateControlPhasesToHigh.Add(new RMHeartRateControlPhase(
                30,
                (float)SpeedValue.GetValue(-1.5f, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms),
                -1.2f,
                8
                ));
            RMControl.HeartRateControlPhasesToHigh.Add(new RMHeartRateControlPhase(
                15,
                (float)SpeedValue.GetValue(-1f, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms),
                -1f,
                10
                ));
            RMControl.HeartRateControlPhasesToHigh.Add(new RMHeartRateControlPhase(
                5,
                (float)SpeedValue.GetValue(-0.8f, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms),
                -0.8f,
                12
                ));
            RMControl.HeartRateControlPhasesToHigh.Add(new RMHeartRateControlPhase(
                0,
                (float)SpeedValue.GetValue(-0.3f, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms),
                -0.3f,
                12
                ));
        }

        /// <summary>
        /// Creates and initializes control
        /// </summary>
        private RMControl()
        {
            // Subscribed for the lifetime of the object. The handler ignores notifications while
            // this instance is not the active control.
            ErrorManagement.GetInstance.CurrentErrorsChanged += ErrorManagement_CurrentErrorsChanged;
            // The value −1 in TimeLeftInProfile, TimeToNextProfileStep and
            // DistanceToNextProfileStep marks "no value". DistanceLeftInProfile returns −1
            // whenever the distance marker is −1.
            this.MyCurrentWorkoutInfo.TimeLeftInProfile = this.MyCurrentWorkoutInfo.TimeToNextProfileStep = -1;
            this.MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1;
            this.MyCurrentWorkoutInfo.StartOfCurrentProfile = null;
            this.MyCurrentWorkoutInfo.StartOfRun = null;
            this.MyCurrentWorkoutInfo.ProfileIsFinished = false;
            this.MyCurrentWorkoutInfo.SetProfile(null);
            this.MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            this.MyCurrentWorkoutInfo.CurrentLadderSteps = 0;
            this.MyCurrentWorkoutInfo.CurrentAltitudeDifference = new MCU_VI.Logic.BaseUnits.DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            this.MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(0);
            // Goes through SetCurrentPower, which only stores the zero here because no
            // PowerChanged handler can be attached yet during construction.
            this.SetCurrentPower(new PowerValue(0));

            // Subscribes first, then calls the handler by hand with a null old instance. This
            // attaches the SessionInterrupt hook to whichever MSRInterface is current now, and the
            // hook follows later interface switches.
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
        }

        /// <summary>
        /// Moves the SessionInterrupt subscription from the old interface to the new one, so only
        /// the current interface can stop this control. A null NewInstance would throw on the
        /// subscription.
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
        /// Ignored while another control is active and on bicycle ergometers. Otherwise the profile
        /// is stopped without an elevation reset, which also clears all counters and saves the
        /// recording.
        /// </summary>
        private void MSRInterface_SessionInterrupt(object sender, EventArgs e)
        {
            if (IsActive)
            {
                if (OptionsManagement.IsBicycleErgometer) return;
                StopProfile(false, null, false);
            }
        }

        /// <summary>
        /// When an error occurs the belt goes down to null, and the operator is disabled buts still have control over the start-button. This avoids the operator to use the start- button after an error.
        /// </summary>
        private void ErrorManagement_CurrentErrorsChanged(object sender, EventArgs e)
        {
            // Reacts to either an MCU5 error code other than None or any entry in CurrentErrors.
            // The stopped check keeps repeated error notifications from repeating the stop and the
            // record saving.
            if (IsActive)
            {
                if (ErrorManagement.GetInstance.CurrentErrorMCU5 != ErrorManagement.RunningMachineErrorMCU5.None || ErrorManagement.GetInstance.CurrentErrors.Count > 0)
                {
                    if (CurrentProfileState != ProfileState.Stopped)
                    {
                        // doSetNullPercent is true but forceSetNullPercent stays false, so
                        // StopProfile itself does not move the elevation. Only the
                        // CurrentProfileState setter may, through
                        // RM_ResetElevationSystemAfterStopp_220, and only when leaving Running.
                        StopProfile(true, null, false);
                    }
                }
            }
        }

        /// <summary>
        /// Applies an external speed request with the same rules as the SetSpeed command. It snaps
        /// near-limit values to the configured limits and picks the running direction at
        /// standstill. It rejects out-of-range values, allows over-limit acceleration only for
        /// perturbation from a ParaControl id, and finally puts the GUI in Run. The 0.1 mph and 0.1
        /// km/h commands arrive here.
        /// </summary>
        private void SetExternalSpeed(SpeedValue speed, AccelerationValue acceleration2, int id)
        {
            // Comparing at three decimals lets a request that equals a limit after rounding use
            // the configured limit object itself. The later range checks then pass and the drive
            // gets the exact limit; 3.0556 and a limit of 3.05556 m/s both round to 3.056.
            if (System.Math.Round(speed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                == System.Math.Round(OptionsManagement.GetInstance.MaxSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3))
            {
                speed = OptionsManagement.GetInstance.MaxSpeed;
            }
            else if (System.Math.Round(speed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                == System.Math.Round(OptionsManagement.GetInstance.GetMaxSpeedAnyDirection(true).GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3))
            {
                speed = OptionsManagement.GetInstance.GetMaxSpeedAnyDirection(true);
            }
            else if (System.Math.Round(speed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                  == System.Math.Round(OptionsManagement.GetInstance.MinSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3))
            {
                speed = OptionsManagement.GetInstance.MinSpeed;
            }
            else if (System.Math.Round(speed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                == System.Math.Round(OptionsManagement.GetInstance.GetMinSpeedAnyDirection().GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3))
            {
                speed = OptionsManagement.GetInstance.GetMinSpeedAnyDirection().Copy();
            }

            // The acceleration is replaced by MaxAcceleration when the two match at
            // DecimalDigitsForValues digits. A ParaControl perturbation request keeps its own
            // value.
            if (System.Math.Round(acceleration2.GetValue(MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact), XDOP.Core.Common.DecimalDigitsForValues)
                == System.Math.Round(OptionsManagement.GetInstance.MaxAcceleration.GetValue(MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact), XDOP.Core.Common.DecimalDigitsForValues))
            {
                if (!MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.IsPerturbationEnabled
                || !MCU_VI.Logic.Communication.ProtocolManagement.Instance.Is_ParaControl(id))
                {
                    acceleration2 = OptionsManagement.GetInstance.MaxAcceleration;
                }
            }

            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External SetSpeed " + speed.GetValueString(SpeedValue.UnitType.ms, 2) + ", " + acceleration2.GetValueString(AccelerationValue.AccelerationUnitEnum.Exact, 2));
            // The running direction is only switched while both the actual and the target speed
            // are zero. A negative request selects backward, a positive one forward, and zero
            // leaves the setting as it is.
            if (MSRInterface.GetInstance.ActualSpeed.GetValueForCurrentUnit() == 0
                && MSRInterface.GetInstance.TargetSpeed.GetValueForCurrentUnit() == 0)
            {
                if (speed.GetValue(SpeedValue.UnitType.ms) < 0
                    && OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    OptionsManagement.GetInstance.RunningDirectionIsForward = false;
                }
                if (speed.GetValue(SpeedValue.UnitType.ms) > 0
                    && !OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    OptionsManagement.GetInstance.RunningDirectionIsForward = true;
                }
            }


            //If the if speed is too low -> out of range exception
            if (System.Math.Round(speed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                < (System.Math.Round(OptionsManagement.GetInstance.MinSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)))
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "Speed value out of range. Request: " + speed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms) + ", min: " + OptionsManagement.GetInstance.MinSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms)));
            }
            //if the speed is too high  -> out of range exception
            if (System.Math.Round(speed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                > System.Math.Round(OptionsManagement.GetInstance.MaxSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3))
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "Speed value out of range Request: " + speed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms) + ", max: " + OptionsManagement.GetInstance.MaxSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms)));
            }
            //if acceleration is too low |  -> out of range exception
            if (acceleration2.GetValue(MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact) <= 0.01)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(123, "Acceleration value out of range. Request: " + acceleration2.GetValue(MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact)));
            }
            //if acceleration is too high -> out of range exception
            if (acceleration2.GetValue(MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact)
                > OptionsManagement.GetInstance.MaxAcceleration.GetValue(MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact))
            {
                //Perturbation allowed for Paracontrol
                if (MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.IsPerturbationEnabled
                    && MCU_VI.Logic.Communication.ProtocolManagement.Instance.Is_ParaControl(id))
                {
                    // A ParaControl perturbation skips the MaxAcceleration cap and the usual
                    // SetSpeed. SetSpeedPerturbation receives speed and acceleration as requested.
                    MSRInterface.GetInstance.SetSpeedPerturbation(speed, acceleration2);
                }
                else
                {
                    // A request slightly above MaxAcceleration is tolerated and replaced by the
                    // limit if it does not exceed MaxAcceleration rounded to four decimals. With a
                    // limit of 1.23456, a request of 1.2346 is replaced and 1.2347 is rejected.
                    if (acceleration2.GetValue(MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact)
                    <= System.Math.Round(OptionsManagement.GetInstance.MaxAcceleration.GetValue(MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact), 4))
                    {
                        acceleration2 = OptionsManagement.GetInstance.MaxAcceleration;
                    }
                    else
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(123, "Acceleration value out of range. Request: " + acceleration2.GetValue(MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact) + ", max: " + System.Math.Round(OptionsManagement.GetInstance.MaxAcceleration.GetValue(MCU_VI.Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact), 4)));
                    }
                    MSRInterface.GetInstance.SetSpeed(speed, acceleration2);
                }
            }
            else
            {
                //If everything is in the normal range -> Set speed
                MSRInterface.GetInstance.SetSpeed(speed, acceleration2);
            }

            // Only acts when the GUI is not yet in Run. The external profile for the current
            // machine type is started if the profile is stopped, then the GUI switches to Run.
            if (GuiState.TheInstance.CurrentState != GUI.State.Run)
            {
                if (CurrentProfileState == ProfileState.Stopped)
                {
                    BasicControl.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ?
                        BasicProfile.ExternalProfileBicycle :
                        BasicProfile.ExternalProfileTreadmill, ProfileMode.Extern, 0);
                }
                GuiState.TheInstance.CurrentState = GUI.State.Run;
            }
        }
        #region External Control

        /// <summary>
        /// Executes the external control command
        /// </summary>
        /// <param name="id">The related communication id</param>
        /// <param name="command">The comand to execute</param>
        /// <param name="parameter">The command parameters</param>
        public override bool ExternalControl(int id, ExternalControlCommand command, object[] parameter)
        {
            // Checks run in a fixed order: session, elevation reference, terminal lock, existing
            // errors and control permission. Each failure throws XDOPDeviceException with its own
            // code, so the caller sees the first failing condition. The method returns true or
            // throws; it never returns false.
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External command " + command.ToString());
            #region Check whether command is allowed to execute

            //Hardware is not ready
            if (MSRInterface.GetInstance.CurrentSessionState != SessionStateEnum.InSession)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(111, "internal connection error"));
            }

            // The reference check only applies when option RM_ElevatorType_123 has a selected
            // index other than 0.
            if (!MSRInterface.GetInstance.ElevationSystemIsReferenced
                    && ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123)).SelectedIndex != 0)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(134, "elevation system is not referenced yet"));
            }

            //Terminal locked
            if (GuiState.TheInstance.CurrentState == GUI.State.TreadmillLocked)
            {
                throw new XDOPDeviceException(new XDOPErrorCode(133, "device is locked"));
            }

            //If there is an error
            if (ErrorManagement.GetInstance.CurrentErrors.Count > 0)
            {
                //The unly command allowed is Stop, even in an error situation
                if (command == ExternalControlCommand.Stop)
                {
                    // With errors present, Stop is accepted only if the profile is already stopped
                    // or an E-Stop or QS flag is set. Then the elevation may be sent to 0 and
                    // execution goes on to the permission check. A Stop on a running profile
                    // without those flags is refused with code 112.
                    if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Stopped
                        || MSRInterface.GetInstance.CurrentQuickStopAndEStop.EStop
                        || MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS)
                    {
                        // The elevation goes to 0 only when both UseHydraulic and
                        // RM_ResetElevationSystemAfterStopp_220 are set.
                        if (OptionsManagement.GetInstance.UseHydraulic &&
                            ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ResetElevationSystemAfterStopp_220)).Value)
                        {
                            MSRInterface.GetInstance.SetElevation(new ElevationValue(0), null);
                        }
                    }
                    else
                    {
                        //Prevent STOP after E-Stop or QS -> Compatibility to RM
                        throw new XDOPDeviceException(
                            new XDOPErrorCode(112, "prevented by existing errors"));
                    }

                }
                else
                {
                    //Prevent all other commands
                    throw new XDOPDeviceException(
                        new XDOPErrorCode(112, "prevented by existing errors"));
                }
            }


            //If remote is not allowed to control
            if (!ProtocolManagement.Instance.Get_ControlAllowed(id))
            {
                throw new XDOPDeviceException(new XDOPErrorCode(133, "Control not allowed"));
            }

            // For a ParaControl id several later steps change. There is no automatic switch to the
            // external profile and no mode change to Extern. Elevation commands leave the GUI
            // alone, and a paused profile is not resumed for elevation commands or Stop.
            bool isPara = ProtocolManagement.Instance.Is_ParaControl(id);

            // Only the three elevation commands count here. Together with isPara it decides
            // whether a paused profile is resumed before the command runs.
            bool isControl = (command == ExternalControlCommand.SetElevation
                || command == ExternalControlCommand.HoldElevation
                || command == ExternalControlCommand.SetElevationWithElevationSpeed);

            // A Stop while already stopped skips the whole preparation, so no external profile is
            // started just to be stopped.
            if (command != ExternalControlCommand.Stop || CurrentProfileState != ProfileState.Stopped)
            {
                //Switch to extern profile, if mode is not extern?
                if (CurrentMode != ProfileMode.Extern && !ProtocolManagement.Instance.Is_ParaControl(id))
                {
                    // A running Perturbation or HighAcceleration profile is kept instead of being
                    // replaced by the external profile. GetInstance here is the static active
                    // control, which need not be this object.
                    if (!(GetInstance.CurrentProfile != null
                        && (GetInstance.CurrentProfile.SpecialProfileIndicator
                        == BasicProfile.SpecialProfile.Perturbation
                       || GetInstance.CurrentProfile.SpecialProfileIndicator
                        == BasicProfile.SpecialProfile.HighAcceleration)))
                    {
                        // A refused start becomes error 112 for the caller. StartProfile returns
                        // false when its session, error, elevation-reference or belt-stop checks
                        // fail.
                        if (!BasicControl.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ?
                            BasicProfile.ExternalProfileBicycle :
                            BasicProfile.ExternalProfileTreadmill, ProfileMode.Extern, 0))
                        {
                            throw new XDOPDeviceException(
                                new XDOPErrorCode(112, "currently not possible"));
                        }
                    }
                }

                //Continue profile, if profile is paused, exept ParaControl: Otherwise device will be started by ParaControl 
                //(Because of QS-Star problem which occurs when we start in pause mode)
                if (CurrentProfileState == ProfileState.Paused)
                {
                    // ParaControl elevation commands and ParaControl Stop leave a paused profile
                    // paused. Every other command restores the chart's visual state and resumes
                    // first. ResumeProfile itself does nothing while the belt is still stopping or
                    // errors exist.
                    if (!(isPara && (isControl || command == ExternalControlCommand.Stop)))
                    {
                        GUI.Screens.Run.GetChart().RestoreVisualState();
                        ResumeProfile();
                    }


                }
                if (!isPara)
                {                    //Switch to mode extern
                    // CurrentWorkoutInfo returns the same object as MyCurrentWorkoutInfo, so this
                    // marks the running workout as external.
                    CurrentWorkoutInfo.SetMode(ProfileMode.Extern);
                }
            }
            #endregion

            #region run external command
            // Each case reads its arguments from parameter by position and casts them. A wrong
            // type or a too-short array throws before any device call.
            switch (command)
            {
                #region Speed Change by 0.1 mph
                case ExternalControlCommand.IncreaseSpeedBy0_1_mph:
                    // Starts from the target speed, not the actual one, so repeated steps add up
                    // during an acceleration. A target of 6.2 mph becomes 6.3 mph, which
                    // SetExternalSpeed checks and applies with the
                    // RM_StandardAccelerationLevel_248 acceleration.
                    SpeedValue speedplus01Mph = new SpeedValue(MSRInterface.GetInstance.TargetSpeed.GetValue(SpeedValue.UnitType.mph) + 0.1, SpeedValue.UnitType.mph);
                    AccelerationValue accelerationplus01Mph = ((OptionAcceleration)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248)).Value;
                    this.SetExternalSpeed(speedplus01Mph, accelerationplus01Mph, id);
                    break;
                case ExternalControlCommand.DecreaseSpeedBy0_1_mph:
                    // Same in the other direction. A result below MinSpeed is rejected by
                    // SetExternalSpeed with code 123, not clamped.
                    SpeedValue speedminus01Mph = new SpeedValue(MSRInterface.GetInstance.TargetSpeed.GetValue(SpeedValue.UnitType.mph) - 0.1, SpeedValue.UnitType.mph);
                    AccelerationValue accelerationminus01Mph = ((OptionAcceleration)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248)).Value;
                    this.SetExternalSpeed(speedminus01Mph, accelerationminus01Mph, id);
                    break;
                #endregion

                #region Speed Change by 0.1 kmh
                case ExternalControlCommand.IncreaseSpeedBy0_1_kmh:
                    // Same rule in km/h: a target of 8.0 km/h becomes 8.1 km/h before the range
                    // checks.
                    SpeedValue speedplus01Kmh = new SpeedValue(MSRInterface.GetInstance.TargetSpeed.GetValue(SpeedValue.UnitType.kmh) + 0.1, SpeedValue.UnitType.kmh);
                    AccelerationValue accelerationplus01Kmh = ((OptionAcceleration)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248)).Value;
                    this.SetExternalSpeed(speedplus01Kmh, accelerationplus01Kmh, id);
                    break;
                case ExternalControlCommand.DecreaseSpeedBy0_1_kmh:
                    SpeedValue speedminus01Kmh = new SpeedValue(MSRInterface.GetInstance.TargetSpeed.GetValue(SpeedValue.UnitType.kmh) - 0.1, SpeedValue.UnitType.kmh);
                    AccelerationValue accelerationminus01Kmh = ((OptionAcceleration)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248)).Value;
                    this.SetExternalSpeed(speedminus01Kmh, accelerationminus01Kmh, id);
                    break;
                #endregion

                #region Elevation Change by 0.1 percent
                case ExternalControlCommand.IncreaseElevationBy0_1:
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External increase elevation by 0.1.");
                    // ParaControl ids leave the GUI state unchanged for elevation commands; other
                    // ids switch it to Run.
                    if (!isPara && GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    // Elevation steps start from the target elevation in percent. Unlike speed
                    // steps, they are clamped to MaxElevation instead of rejected, so 14.95 % with
                    // a 15 % maximum becomes 15 %.
                    ElevationValue incElevation = new ElevationValue(MSRInterface.GetInstance.TargetElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent) + 0.1, ElevationValue.ElevationUnitEnum.Percent);


                    if (incElevation > OptionsManagement.GetInstance.MaxElevation)
                    {
                        incElevation = OptionsManagement.GetInstance.MaxElevation.Copy();
                    }
                    MSRInterface.GetInstance.SetElevation(incElevation, null);
                    break;
                case ExternalControlCommand.DecreaseElevationBy0_1:
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External decrease elevation by 0.1.");
                    if (!isPara && GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    ElevationValue decElevation = new ElevationValue(MSRInterface.GetInstance.TargetElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent) - 0.1, ElevationValue.ElevationUnitEnum.Percent);

                    // Clamped to a copy of MinElevation; a value at or above the minimum is sent
                    // as computed.
                    if (decElevation < OptionsManagement.GetInstance.MinElevation)
                    {
                        decElevation = OptionsManagement.GetInstance.MinElevation.Copy();
                    }
                    MSRInterface.GetInstance.SetElevation(decElevation, null);
                    break;
                #endregion

                case ExternalControlCommand.HoldElevation:
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External HoldElevation.");
                    if (!isPara && GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    // Holding the elevation goes straight to the interface without any range
                    // check.
                    MSRInterface.GetInstance.HoldElevation();
                    break;

                case ExternalControlCommand.Start:
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External Start");
                    // Its result is not checked, so the GUI switches to Run even when it refused
                    // because of the session or errors.
                    BasicControl.GetInstance.AllowExternalModeAndSwitchToExternalProfileIfAlreadyRunning(true);
                    if (GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    break;
                case ExternalControlCommand.Stop:
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External Stop ");
                    // parameter[0] must exist and be a float or null. It is passed on as the
                    // deceleration for the belt stop.
                    BasicControl.GetInstance.StopProfile(true, (float?)parameter[0]);
                    break;
                case ExternalControlCommand.HoldSpeed:
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External HoldSpeed ");
                    if (GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    // The speed hold goes straight to the interface; the GUI state check around it
                    // runs before and after the call.
                    MSRInterface.GetInstance.HoldSpeed();
                    if (GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    break;
                case ExternalControlCommand.IncreaseSpeed:
                    // parameter[0] holds only the acceleration, and the speed step is left to
                    // IncrementSpeed. Snapping, the 0.01 floor and the four-decimal tolerance
                    // match SetExternalSpeed. There is no perturbation path here, so any value
                    // above that tolerance is rejected.
                    AccelerationValue accelerationIncSpeed = (AccelerationValue)parameter[0];
                    if (System.Math.Round(accelerationIncSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact), XDOP.Core.Common.DecimalDigitsForValues)
                        == System.Math.Round(OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact), XDOP.Core.Common.DecimalDigitsForValues))
                    {
                        accelerationIncSpeed = OptionsManagement.GetInstance.MaxAcceleration;
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External Increase Speed " + accelerationIncSpeed.GetValueString(AccelerationValue.AccelerationUnitEnum.Exact, 2));
                    // Values of 0.01 and below are refused, so zero or negative accelerations
                    // never reach the interface.
                    if (accelerationIncSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact) <= 0.01)
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(123, "Acceleration value out of range"));
                    }
                    if (accelerationIncSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact)
                        > OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact))
                    {
                        if (accelerationIncSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact)
                            <= System.Math.Round(OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact), 4))
                        {
                            accelerationIncSpeed = OptionsManagement.GetInstance.MaxAcceleration;
                        }
                        else
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode(123, "Acceleration value out of range"));
                        }
                        MSRInterface.GetInstance.IncrementSpeed(accelerationIncSpeed);
                    }
                    else
                    {
                        MSRInterface.GetInstance.IncrementSpeed(accelerationIncSpeed);
                    }
                    if (GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    break;
                case ExternalControlCommand.DecreaseSpeed:
                    // Mirrors IncreaseSpeed with DecrementSpeed. Both branches end in the same
                    // call; the over-limit branch first replaces the value by MaxAcceleration.
                    AccelerationValue accelerationDecSpeed = (AccelerationValue)parameter[0];
                    if (System.Math.Round(accelerationDecSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact), XDOP.Core.Common.DecimalDigitsForValues)
                        == System.Math.Round(OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact), XDOP.Core.Common.DecimalDigitsForValues))
                    {
                        accelerationDecSpeed = OptionsManagement.GetInstance.MaxAcceleration;
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External Decrease Speed " + accelerationDecSpeed.GetValueString(AccelerationValue.AccelerationUnitEnum.Exact, 2));
                    if (accelerationDecSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact) <= 0.01)
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(123, "Acceleration value out of range"));
                    }
                    if (accelerationDecSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact)
                        > OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact))
                    {
                        if (accelerationDecSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact)
                            <= System.Math.Round(OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact), 4))
                        {
                            accelerationDecSpeed = OptionsManagement.GetInstance.MaxAcceleration;
                        }
                        else
                        {
                            throw new XDOPDeviceException(new XDOPErrorCode(123, "Acceleration value out of range"));
                        }
                        MSRInterface.GetInstance.DecrementSpeed(accelerationDecSpeed);
                    }
                    else
                    {
                        //PV-408
                        MSRInterface.GetInstance.DecrementSpeed(accelerationDecSpeed);
                    }
                    if (GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    break;
                case ExternalControlCommand.SetSpeed:
                    // Repeats the SetExternalSpeed rules inline: near-limit snapping at three
                    // decimals, an exact acceleration kept for ParaControl perturbation, and
                    // direction choice at standstill. Out-of-range values are rejected, then
                    // SetSpeed or SetSpeedPerturbation is called. Unlike SetExternalSpeed, this
                    // case never starts a profile itself; it only switches the GUI to Run.
                    SpeedValue setspeed = (SpeedValue)parameter[0];
                    if (System.Math.Round(setspeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                        == System.Math.Round(OptionsManagement.GetInstance.MaxSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3))
                    {
                        setspeed = OptionsManagement.GetInstance.MaxSpeed;
                    }
                    else if (System.Math.Round(setspeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                        == System.Math.Round(OptionsManagement.GetInstance.GetMaxSpeedAnyDirection(true).GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3))
                    {
                        setspeed = OptionsManagement.GetInstance.GetMaxSpeedAnyDirection(true);
                    }
                    else if (System.Math.Round(setspeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                      == System.Math.Round(OptionsManagement.GetInstance.MinSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3))
                    {
                        setspeed = OptionsManagement.GetInstance.MinSpeed;
                    }
                    else if (System.Math.Round(setspeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                        == System.Math.Round(OptionsManagement.GetInstance.GetMinSpeedAnyDirection().GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3))
                    {
                        setspeed = OptionsManagement.GetInstance.GetMinSpeedAnyDirection().Copy();
                    }
                    // parameter[1] holds the acceleration; parameter[0] holds the speed.
                    AccelerationValue accelerationSetSpeed = (AccelerationValue)parameter[1];
                    if (System.Math.Round(accelerationSetSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact), XDOP.Core.Common.DecimalDigitsForValues)
                        == System.Math.Round(OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact), XDOP.Core.Common.DecimalDigitsForValues))
                    {
                        if (!MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.IsPerturbationEnabled
                        || !MCU_VI.Logic.Communication.ProtocolManagement.Instance.Is_ParaControl(id))
                        {
                            accelerationSetSpeed = OptionsManagement.GetInstance.MaxAcceleration;
                        }
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External SetSpeed " + setspeed.GetValueString(SpeedValue.UnitType.ms, 2) + ", " + accelerationSetSpeed.GetValueString(AccelerationValue.AccelerationUnitEnum.Exact, 2));
                    // The direction flag is changed only at a full standstill. Negative requests
                    // select backward running and positive ones forward.
                    if (MSRInterface.GetInstance.ActualSpeed.GetValueForCurrentUnit() == 0
                        && MSRInterface.GetInstance.TargetSpeed.GetValueForCurrentUnit() == 0)
                    {
                        if (setspeed.GetValue(SpeedValue.UnitType.ms) < 0
                            && OptionsManagement.GetInstance.RunningDirectionIsForward)
                        {
                            OptionsManagement.GetInstance.RunningDirectionIsForward = false;
                        }
                        if (setspeed.GetValue(SpeedValue.UnitType.ms) > 0
                            && !OptionsManagement.GetInstance.RunningDirectionIsForward)
                        {
                            OptionsManagement.GetInstance.RunningDirectionIsForward = true;
                        }
                    }


                    //If the if speed is too low -> out of range exception
                    if (System.Math.Round(setspeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                        < (System.Math.Round(OptionsManagement.GetInstance.MinSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)))
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(123, "Speed value out of range. Request: " + setspeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms) + ", min: " + OptionsManagement.GetInstance.MinSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms)));
                    }
                    //if the speed is too high  -> out of range exception
                    if (System.Math.Round(setspeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3)
                        > System.Math.Round(OptionsManagement.GetInstance.MaxSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms), 3))
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(123, "Speed value out of range Request: " + setspeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms) + ", max: " + OptionsManagement.GetInstance.MaxSpeed.GetValue(MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms)));
                    }
                    //if acceleration is too low |  -> out of range exception
                    if (accelerationSetSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact) <= 0.01)
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(123, "Acceleration value out of range. Request: " + accelerationSetSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact)));
                    }
                    //if acceleration is too high -> out of range exception
                    if (accelerationSetSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact)
                        > OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact))
                    {
                        //Perturbation allowed for Paracontrol
                        if (MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.IsPerturbationEnabled
                            && MCU_VI.Logic.Communication.ProtocolManagement.Instance.Is_ParaControl(id))
                        {
                            // Perturbation for a ParaControl id bypasses the acceleration cap
                            // entirely.
                            MSRInterface.GetInstance.SetSpeedPerturbation(setspeed, accelerationSetSpeed);
                        }
                        else
                        {
                            // Four-decimal tolerance: with MaxAcceleration 1.23456, a request of
                            // 1.2346 is replaced by the limit and 1.2347 is rejected.
                            if (accelerationSetSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact)
                            <= System.Math.Round(OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact), 4))
                            {
                                accelerationSetSpeed = OptionsManagement.GetInstance.MaxAcceleration;
                            }
                            else
                            {
                                throw new XDOPDeviceException(new XDOPErrorCode(123, "Acceleration value out of range. Request: " + accelerationSetSpeed.GetValue(AccelerationValue.AccelerationUnitEnum.Exact) + ", max: " + System.Math.Round(OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact), 4)));
                            }
                            MSRInterface.GetInstance.SetSpeed(setspeed, accelerationSetSpeed);
                        }
                    }
                    else
                    {
                        //If everything is in the normal range -> Set speed
                        MSRInterface.GetInstance.SetSpeed(setspeed, accelerationSetSpeed);
                    }

                    if (GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    break;

                case ExternalControlCommand.SetElevation:
                    // parameter[0] is the target and parameter[1] an elevation speed that may be
                    // null, which shows as an empty string in the log. A value equal to a limit at
                    // DecimalDigitsForValues digits becomes the limit object. Anything still
                    // outside MinElevation..MaxElevation is rejected with code 123, not clamped.
                    ElevationValue elevationToBeSet = (ElevationValue)parameter[0];
                    if (System.Math.Round(elevationToBeSet.GetValue(ElevationValue.ElevationUnitEnum.Percent), XDOP.Core.Common.DecimalDigitsForValues)
                        == System.Math.Round(OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent), XDOP.Core.Common.DecimalDigitsForValues))
                    {
                        elevationToBeSet = OptionsManagement.GetInstance.MaxElevation;
                    }
                    if (System.Math.Round(elevationToBeSet.GetValue(ElevationValue.ElevationUnitEnum.Percent), XDOP.Core.Common.DecimalDigitsForValues)
                        == System.Math.Round(OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent), XDOP.Core.Common.DecimalDigitsForValues))
                    {
                        elevationToBeSet = OptionsManagement.GetInstance.MinElevation;
                    }
                    ElevationSpeed elevationSpeedSetElevation = (ElevationSpeed)parameter[1];
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External Set Elevation " + elevationToBeSet.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + ", " + ((elevationSpeedSetElevation == null) ? "" : elevationSpeedSetElevation.SpeedinGpS.ToString("N2")));
                    if (elevationToBeSet.GetValue(ElevationValue.ElevationUnitEnum.Percent)
                        < OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent))
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(123, "Elevation value out of range"));
                    }
                    if (elevationToBeSet.GetValue(ElevationValue.ElevationUnitEnum.Percent)
                        > OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent))
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(123, "Elevation value out of range"));
                    }
                    MSRInterface.GetInstance.SetElevation(elevationToBeSet, elevationSpeedSetElevation);

                    if (!isPara && GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    break;
                case ExternalControlCommand.SetElevationWithElevationSpeed:
                    // Same range checks as SetElevation but without the snapping to the limits. A
                    // value a rounding step above MaxElevation is therefore rejected here.
                    ElevationValue elevationToBeSet2 = (ElevationValue)parameter[0];
                    ElevationSpeed elevationSpeedSetElevation2 = (ElevationSpeed)parameter[1];
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "External Set Elevation with speed" + elevationToBeSet2.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + ", " + ((elevationSpeedSetElevation2 == null) ? "" : elevationSpeedSetElevation2.SpeedinGpS.ToString("N2")));
                    if (elevationToBeSet2.GetValue(ElevationValue.ElevationUnitEnum.Percent)
                        < OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent))
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(123, "Elevation value out of range"));
                    }
                    if (elevationToBeSet2.GetValue(ElevationValue.ElevationUnitEnum.Percent)
                        > OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent))
                    {
                        throw new XDOPDeviceException(new XDOPErrorCode(123, "Elevation value out of range"));
                    }
                    MSRInterface.GetInstance.SetElevation(elevationToBeSet2, elevationSpeedSetElevation2);
                    if (!isPara && GuiState.TheInstance.CurrentState != GUI.State.Run)
                    {
                        GuiState.TheInstance.CurrentState = GUI.State.Run;
                    }
                    break;
                default:
                    // Unknown commands are only logged. The method still raises
                    // ExternalControlCommandOccured and returns true.
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Unhandled external command " + command.ToString());
                    break;
            }
            #endregion
            // Raised after every command that got past the checks, including unhandled ones; a
            // command that threw never raises it.
            if (this.ExternalControlCommandOccured != null)
            {
                this.ExternalControlCommandOccured(this, new EventArgs());
            }
            return true;
        }
        #endregion

        #region IControl Members

        /// <summary>
        /// Switches to the external profile if no profile is running
        /// </summary>
        /// <param name="switchIfNotRun">True if the profile has to be switched even if no profile has been running before</param>
        /// <returns>True if it is allowed to use it</returns>
        public override bool AllowExternalModeAndSwitchToExternalProfileIfAlreadyRunning(bool switchIfNotRun)
        {
            // The session and error checks apply only when switchIfNotRun is true. With false, the
            // GUI is never changed and the external profile is started only if the GUI is already
            // in Run. The method returns true whenever it does not return early, even if
            // StartProfile refused.
            if (switchIfNotRun && MSRInterface.GetInstance.CurrentSessionState != SessionStateEnum.InSession)
            {
                return false;
            }
            if (switchIfNotRun && ErrorManagement.GetInstance.CurrentErrors.Count > 0)
            {
                return false;
            }
            if (switchIfNotRun && GuiState.TheInstance.CurrentState != GUI.State.Run)
            {
                // The chart's visual state is restored before the GUI switches to Run.
                GUI.Screens.Run.GetChart().RestoreVisualState();
                GuiState.TheInstance.CurrentState = GUI.State.Run;
            }
            if (GuiState.TheInstance.CurrentState == GUI.State.Run)
            {
                BasicControl.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ?
                    BasicProfile.ExternalProfileBicycle :
                    BasicProfile.ExternalProfileTreadmill, ProfileMode.Extern, 0);
            }
            return true;
        }

        /// <summary>
        /// Returns the current profile time interval spend in the last run
        /// 0.1s
        /// </summary>
        /// <value>The time interval in seconds</value>
        public override int CurrentProfileTimeInThisRun1_10s
        {
            // Tenths of a second in this run. Without a run start, the counted seconds are
            // multiplied by 10. Otherwise the fraction not yet counted by DoProfileControl is
            // added, and one second is taken off once the result passes 10.
            get
            {
                if (this.MyCurrentWorkoutInfo == null)
                {
                    return 0;
                }
                if (!this.MyCurrentWorkoutInfo.StartOfRun.HasValue)
                {
                    return this.MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun * 10;
                }
                double interval = DateTime.Now.Subtract(this.MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
                // Example: 30 counted seconds, 30.4 s since StartOfRun and 30 seconds since the
                // last main menu give 300 + 4 = 304. Since that exceeds 10, the result is 294.
                int dataInterval = (int)(this.MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun * 10
                    + (interval - this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu) * 10);
                if (dataInterval > 10)
                {
                    dataInterval -= 10;
                }
                return dataInterval;
            }
        }

        /// <summary>
        /// Performs the control. Called every second.
        /// </summary>
        /// <returns>Returns the time the control will wait in seconds</returns>
        public override double DoProfileControl()
        {
            // −999999 means "not computed yet". The frozen branch fills it in; otherwise it is
            // computed after StartOfRun is known.
            double interval = -999999;

            // While frozen, run time and main-step time still count one second per call whenever
            // wall-clock time since StartOfRun is ahead of the counted seconds. CurrentProfileTime
            // does not count, so the step countdown stands still.
            if (CurrentProfileState == ProfileState.Frozen || CurrentProfileState == ProfileState.FrozenNullSpeed)
            {
                interval = DateTime.Now.Subtract(this.MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
                if (interval > this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu)
                {
                    this.MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun++;
                    this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu++;

                    if (this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[this.MyCurrentWorkoutInfo.CurrentProfileStepIndex].Phase == BasicProfileStep.PhaseEnum.Main)
                    {
                        this.MyCurrentWorkoutInfo.CurrentTimeinMainSteps += 1;
                    }
                }
            }

            // With no profile or a stopped profile nothing is counted and the method asks for the
            // next call in 1 second.
            if (this.MyCurrentWorkoutInfo.CurrentProfile == null ||
                CurrentProfileState == ProfileState.Stopped)
            {
                //Can return –1 to say there is no step value either
                return 1;
            }
            if (CurrentProfileState == ProfileState.Paused)
            {
                // Moving StartOfRun forward one second per call keeps paused time out of the
                // wall-clock difference used for counting. This assumes one call per second; the
                // time left is recalculated for display.
                if (!this.MyCurrentWorkoutInfo.StartOfRun.HasValue)
                {
                    return 1;
                }

                this.MyCurrentWorkoutInfo.StartOfRun = this.MyCurrentWorkoutInfo.StartOfRun.Value.AddSeconds(1);
                this.MyCurrentWorkoutInfo.CalcTimeLeftInProfile();
                return 1;
            }

            // On the first running tick, StartOfRun is set two seconds back. The difference is
            // then above the zero counted seconds and the first second is counted at once.
            DateTime dateTimeOld = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, 2));
            if (!this.MyCurrentWorkoutInfo.StartOfRun.HasValue)
            {
                this.MyCurrentWorkoutInfo.StartOfRun = dateTimeOld;
                this.MyCurrentWorkoutInfo.StartMode = this.CurrentProfile.DefaultName;
            }

            //add all missing seconds and to keep times consistant
            if (interval == -999999)
            {
                interval = DateTime.Now.Subtract(this.MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
            }

            #region init missing values
            // StartProfile clears StartOfCurrentProfile. The first tick of a new or changed
            // profile therefore applies its first step's speed and elevation through
            // SetValuesForCurrentStep.
            if (!this.MyCurrentWorkoutInfo.StartOfCurrentProfile.HasValue)
            {
                this.MyCurrentWorkoutInfo.StartOfCurrentProfile = dateTimeOld;

                SetValuesForCurrentStep();
            }
            #endregion
            // The per-second update runs only when wall-clock seconds since StartOfRun exceed the
            // seconds counted so far. At most one second is counted per call; the return value
            // tells the caller how far behind the count still is.
            if (interval > this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu)
            {
                // The frozen branch above already advanced these counters, so they are not
                // advanced twice.
                if (CurrentProfileState != ProfileState.Frozen && CurrentProfileState != ProfileState.FrozenNullSpeed)
                {
                    this.MyCurrentWorkoutInfo.CurrentProfileTime++;
                    if (this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[this.MyCurrentWorkoutInfo.CurrentProfileStepIndex].Phase == BasicProfileStep.PhaseEnum.Main)
                    {
                        this.MyCurrentWorkoutInfo.CurrentTimeinMainSteps += 1;
                    }
                    this.MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun++;
                    this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu++;
                }

                // Distance, ladder steps, altitude, energy and power are only integrated when the
                // current interface is an MSRMCU5.
                if (MSRInterface.GetInstance is MSRMCU5)
                {
                    // calculate distance
                    //Use measured speed inf option "Use measured speed for display" is checked
                    //Number value 0 = hidden, 1= Actual speed, 2 = measured speed
                    this.MyCurrentWorkoutInfo.CurrentDistance.Value += Math.Abs((OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedSensor_146)
                        && (OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_SpeedIndication_170) == 1)
                        ? MSRInterface.GetInstance.DisplayMeasuredSpeed.GetValue(SpeedValue.UnitType.ms) : MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.ms)));
                    if (OptionsManagement.IsLadderErgometer)
                    {
                        // Ladder steps are metres times 100 divided by LE_LadderStepDistance_369,
                        // truncated. 12 m with a step distance of 30 gives 1200 / 30 = 40.
                        this.MyCurrentWorkoutInfo.CurrentLadderSteps = (int)((this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) * 100) / ((OptionDouble)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.LE_LadderStepDistance_369)).Value);
                    }
                    else
                    {
                        this.MyCurrentWorkoutInfo.CurrentLadderSteps = 0;
                    }
                    if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                    {
                        // Altitude changes by speed times grade percent over 100, taken from the
                        // last recorded sample. 2 m/s at 5 % adds 0.1 m; running backward
                        // subtracts the same amount.
                        this.MyCurrentWorkoutInfo.CurrentAltitude.Value +=
                            Math.Abs(WorkoutRecording.GetInstance.GetLastRecord.Speed.GetValue(SpeedValue.UnitType.ms)
                            * WorkoutRecording.GetInstance.GetLastRecord.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent) / 100);
                    }
                    else
                    {
                        this.MyCurrentWorkoutInfo.CurrentAltitude.Value -=
                            Math.Abs(WorkoutRecording.GetInstance.GetLastRecord.Speed.GetValue(SpeedValue.UnitType.ms)
                               * WorkoutRecording.GetInstance.GetLastRecord.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent) / 100);
                    }

                    // The altitude difference only changes when the recorded grade is above zero,
                    // growing forward and shrinking backward by the same amount.
                    if (WorkoutRecording.GetInstance.GetLastRecord.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.grade) > 0)
                    {
                        if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                        {
                            this.MyCurrentWorkoutInfo.CurrentAltitudeDifference.Value +=
                                Math.Abs(WorkoutRecording.GetInstance.GetLastRecord.Speed.GetValue(SpeedValue.UnitType.ms)
                                * WorkoutRecording.GetInstance.GetLastRecord.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent) / 100);
                        }
                        else
                        {
                            this.MyCurrentWorkoutInfo.CurrentAltitudeDifference.Value -=
                                Math.Abs(WorkoutRecording.GetInstance.GetLastRecord.Speed.GetValue(SpeedValue.UnitType.ms)
                                   * WorkoutRecording.GetInstance.GetLastRecord.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent) / 100);
                        }
                    }
                }

                // For the UKK test, heart rate and profile time are stored once the distance since
                // the test's StartDistance reaches 500, 1000, 1500 and 2000 m. Each mark is
                // skipped once its Result flag is set.
                if (this.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.UKK)
                {
                    if (this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - MCU_VI.Logic.Tests.Test_UKK.GetInstance.StartDistance.GetValue(DistanceValue.DistanceUnitEnum.m) >= 500
                        && !MCU_VI.Logic.Tests.Test_UKK.GetInstance.Result500)
                    {
                        MCU_VI.Logic.Tests.Test_UKK.GetInstance.HeartRate500 = MCU_VI.Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate.Value;
                        MCU_VI.Logic.Tests.Test_UKK.GetInstance.Time500 = (uint)this.MyCurrentWorkoutInfo.CurrentProfileTime;
                    }
                    if (this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - MCU_VI.Logic.Tests.Test_UKK.GetInstance.StartDistance.GetValue(DistanceValue.DistanceUnitEnum.m) >= 1000
                        && !MCU_VI.Logic.Tests.Test_UKK.GetInstance.Result1000)
                    {
                        MCU_VI.Logic.Tests.Test_UKK.GetInstance.HeartRate1000 = MCU_VI.Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate.Value;
                        MCU_VI.Logic.Tests.Test_UKK.GetInstance.Time1000 = (uint)this.MyCurrentWorkoutInfo.CurrentProfileTime;
                    }
                    if (this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - MCU_VI.Logic.Tests.Test_UKK.GetInstance.StartDistance.GetValue(DistanceValue.DistanceUnitEnum.m) >= 1500
                        && !MCU_VI.Logic.Tests.Test_UKK.GetInstance.Result1500)
                    {
                        MCU_VI.Logic.Tests.Test_UKK.GetInstance.HeartRate1500 = MCU_VI.Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate.Value;
                        MCU_VI.Logic.Tests.Test_UKK.GetInstance.Time1500 = (uint)this.MyCurrentWorkoutInfo.CurrentProfileTime;
                    }
                    if (this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - MCU_VI.Logic.Tests.Test_UKK.GetInstance.StartDistance.GetValue(DistanceValue.DistanceUnitEnum.m) >= 2000
                        && !MCU_VI.Logic.Tests.Test_UKK.GetInstance.Result2000)
                    {
                        MCU_VI.Logic.Tests.Test_UKK.GetInstance.HeartRate2000 = MCU_VI.Logic.HeartRate.HeartRateManager.Instance.CurrentHeartRate.Value;
                        MCU_VI.Logic.Tests.Test_UKK.GetInstance.Time2000 = (uint)this.MyCurrentWorkoutInfo.CurrentProfileTime;
                    }
                }

                if (MSRInterface.GetInstance is MSRMCU5)
                {
                    // mgsini is 9.81 × sin 75° / 6000, about 0.00158. The ladder formulas multiply
                    // it by 6000 again, so ladder power is weight × 9.81 × sin 75° × speed; 70 kg
                    // at 0.5 m/s gives about 332 W.
                    double gravity = 9.81;
                    double incline = Math.Sin(75.0d * 3.141592 / 180.0d);
                    double newtowatt = 6000;
                    double mgsini = gravity * incline / newtowatt;

                    double actSpeed = Math.Abs(MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.ms));
                    // At standstill MET, energy and power keep their last values.
                    if (actSpeed != 0)
                    {

                        double incline2 = 0.0211;

                        // vo2 = 2.67 + (10.9 + 0.654 × grade %) × speed in m/s, and MET = vo2 /
                        // 3.5. At 2 m/s and 0 % this gives 24.47 and about 6.99.
                        double vo2 = 2.67 + (10.9 + 0.654
                           * MSRInterface.GetInstance.ActualElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent))
                             * actSpeed;
                        double met = 0;
                        met = vo2 / 3.5d;
                        this.MyCurrentWorkoutInfo.MET = met;
                        double workInJoule;

                        if (OptionsManagement.IsLadderErgometer)
                        {
                            // Per tick the ladder adds weight × mgsini × speed × 6000 / 1000 kJ,
                            // so 70 kg at 0.5 m/s adds about 0.33 kJ.
                            workInJoule = DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) * mgsini * actSpeed * 6000;
                            workInJoule = workInJoule / 1000;
                            this.MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(this.MyCurrentWorkoutInfo.EnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kj) + workInJoule, EnergyValue.EnergyUnitEnum.kj);
                        }
                        else
                        {
                            // Otherwise each tick adds vo2 × weight / 60 × 0.0211 kJ. A vo2 of
                            // 24.47 with 70 kg adds about 0.60 kJ.
                            this.MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(this.MyCurrentWorkoutInfo.EnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kj) + (vo2 * DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) * (1.0d / 60.0d) * incline2), EnergyValue.EnergyUnitEnum.kj);
                        }

                        if (OptionsManagement.IsLadderErgometer)
                        {
                            // The stopped check is made under the same lock that PauseProfile,
                            // StopProfile and StartProfile take. A tick running alongside them
                            // therefore does not set power once the state reads Stopped.
                            lock (this)
                            {
                                if (this.CurrentProfileState != ProfileState.Stopped)
                                {
                                    this.SetCurrentPower(new PowerValue(DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) * mgsini * actSpeed * 6000));
                                }
                            }
                        }
                        else
                        {
                            double omega;
                            // Below 8 km/h: omega = ((19.08 + 2 × grade %) × weight − 151) / 8400
                            // × speed km/h × 100. 70 kg, 0 % and 5 km/h give (1335.6 − 151) / 8400
                            // × 500, about 70.5 W.
                            if (System.Math.Abs(MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.kmh)) < 8)
                            {
                                omega = 19.08 + 2.0 * MSRInterface.GetInstance.ActualElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                                omega = (omega * DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) - 151) / 8400;
                                omega *= Math.Abs(MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.kmh)) * 100;

                                lock (this)
                                {
                                    if (this.CurrentProfileState != ProfileState.Stopped)
                                    {
                                        this.SetCurrentPower(new PowerValue(omega));
                                    }
                                }
                            }
                            else
                            {
                                // From 8 km/h: ((speed km/h × (2.11 + 0.25 × grade %) + 2.2) ×
                                // weight − 151) / 10.5. 10 km/h, 0 % and 70 kg give (23.3 × 70 −
                                // 151) / 10.5, about 141 W.
                                double omega2 = Math.Abs(MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.kmh)) 
                                    * (2.11d + 0.25d * (float)MSRInterface.GetInstance.ActualElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent));
                                omega = ((omega2 + 2.2) / 1) 
                                    * (float)DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) - 151;
                                omega = omega / 10.5d; //Watt 

                                this.SetCurrentPower(new PowerValue(omega));
                            }
                        }
                    }
                }

                // Frozen ticks end here, after distance and energy, so no heart-rate control or
                // step change happens while frozen. The return is the remaining backlog of
                // seconds.
                if (CurrentProfileState == ProfileState.Frozen || CurrentProfileState == ProfileState.FrozenNullSpeed)
                {
                    this.MyCurrentWorkoutInfo.CalcTimeLeftInProfile();

                    //add all missing seconds and to keep times consistant
                    interval = DateTime.Now.Subtract(this.MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
                    return interval - this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu;
                }

                // In cooldown the step logic is replaced by a plain countdown, measured from
                // StartSecondOfCurrentStep. It counts down from the cooldown step's interval, or
                // from OptionsManagement.CoolDownInterval when the profile has no cooldown step.
                if (IsInCoolDown)
                {
                    int cooldownInterval = OptionsManagement.GetInstance.CoolDownInterval;
                    //Get cooldown interval
                    int cooldownStepIndex = this.CurrentProfile.GetCooldownStepIndex;
                    if (cooldownStepIndex >= 0)
                    {
                        cooldownInterval = this.CurrentProfile.ProfileSteps[cooldownStepIndex].Interval.Value;
                    }
                    // Example: an interval of 120 s, profile time 518 and step start 400 leave 120
                    // − 118 = 2 s.
                    this.MyCurrentWorkoutInfo.TimeLeftInProfile = this.MyCurrentWorkoutInfo.TimeToNextProfileStep = cooldownInterval -
                        (this.MyCurrentWorkoutInfo.CurrentProfileTime -
                            this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep);
                    this.MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1;

                    // The countdown event starts once the remaining seconds fall to the
                    // Basic_SkipCountdowns_138 value, and it carries no next step.
                    if (this.MyCurrentWorkoutInfo.TimeToNextProfileStep <= OptionsManagement.GetInstance.GetIntOptionValue(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138))
                    {
                        if (this.StepWillBeChanged != null)
                        {
                            this.StepWillBeChanged(this, new ProfileStepWillChangedEventArgs(null, this.MyCurrentWorkoutInfo.TimeToNextProfileStep, 0));
                        }
                    }

                    // When the cooldown time is used up, the last record is written, the profile
                    // is marked finished and paused with the belt stopped, and the method returns
                    // the backlog.
                    if (this.MyCurrentWorkoutInfo.CurrentProfileTime - this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep
                        >= cooldownInterval)
                    {
                        WorkoutRecording.GetInstance.AddRecordIfNotDoneYet();
                        this.MyCurrentWorkoutInfo.ProfileIsFinished = true;
                        this.PauseProfile(true);

                        //add all missing seconds and to keep times consistant
                        interval = DateTime.Now.Subtract(this.MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
                        return interval - this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu;
                    }
                }
                else
                {
                    #region step control

                    #region heart rate
                    // Heart-rate control only runs for an RMProfileStepHeartRate; any other step
                    // resets the control delay.
                    BasicProfileStep profileStepToUse = this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[this.MyCurrentWorkoutInfo.CurrentProfileStepIndex];
                    if (profileStepToUse is RMProfileStepHeartRate)
                    {
                        RMProfileStepHeartRate profileStep = (RMProfileStepHeartRate)profileStepToUse;

                        // A zero reading counts as a missing heart rate and resets the control
                        // delay, so no adjustment is made without a signal.
                        if (HeartRateManager.Instance.CurrentHeartRate.Value == 0)
                        {
                            this.CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0;
                            this.CurrentHeartRateControlSettings.CountMissingHeartRate++;
                            // After exactly 30 missing readings in a row, a belt faster than 2
                            // km/h is set to 2 km/h in the running direction at the standard
                            // acceleration level. The elevation goes to 0 if a system exists. The
                            // equality test makes this happen once per streak.
                            if (this.CurrentHeartRateControlSettings.CountMissingHeartRate == (30 * 1))
                            {
                                if (System.Math.Abs(MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.kmh)) > 2)
                                {
                                    int standardLevel = (int)((OptionAcceleration)OptionsManagement.GetInstance
                                           .GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248)).Value.GetValue(AccelerationValue.AccelerationUnitEnum.Level);

                                    MSRInterface.GetInstance.SetSpeed(new SpeedValue(OptionsManagement.GetInstance.RunningDirectionIsForward ? 2 : -2,
                                        SpeedValue.UnitType.kmh),
                                        new AccelerationValue(standardLevel,
                                        AccelerationValue.AccelerationUnitEnum.Level));
                                }
                                if (ElevationSystem.Instance.HasElevationSystem)
                                {
                                    MSRInterface.GetInstance.SetElevation(new ElevationValue(0),
                                        null);
                                }
                            }
                            // After 60 missing readings the profile is paused with the belt
                            // stopped and the streak starts again from zero.
                            if (this.CurrentHeartRateControlSettings.CountMissingHeartRate == (60 * 1))
                            {
                                this.PauseProfile(true);
                                this.CurrentHeartRateControlSettings.CountMissingHeartRate = 0;
                            }
                        }
                        else if (HeartRateManager.Instance.CurrentHeartRate.Value < profileStep.MinHeartRate
                            || HeartRateManager.Instance.CurrentHeartRate.Value > profileStep.MaxHeartRate)
                        {
                            // Each out-of-range tick increases the delay and an in-range reading
                            // resets it, so only consecutive out-of-range ticks count.
                            this.CurrentHeartRateControlSettings.CurrentHeartRateControlDelay++;
                        }
                        else
                        {
                            this.CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0;
                        }

                        // Any non-zero reading ends the missing-heart-rate streak.
                        if (HeartRateManager.Instance.CurrentHeartRate.Value > 0)
                        {
                            this.CurrentHeartRateControlSettings.CountMissingHeartRate = 0;
                        }

                        if (this.CurrentHeartRateControlSettings.CurrentHeartRateControlDelay > 0)
                        {
                            // The deviation is negative below MinHeartRate and positive above
                            // MaxHeartRate. With a range of 140–160, a reading of 132 gives −8 and
                            // 171 gives +11.
                            int heartRateDifference =
                                (HeartRateManager.Instance.CurrentHeartRate.Value < profileStep.MinHeartRate
                                ? (int)HeartRateManager.Instance.CurrentHeartRate.Value - (int)profileStep.MinHeartRate
                                : (int)HeartRateManager.Instance.CurrentHeartRate.Value - (int)profileStep.MaxHeartRate);

                            //find control phase
                            RMHeartRateControlPhase controlPhaseValue = null;
                            bool controlPhaseFoundValue = false;
                            // A positive deviation searches HeartRateControlPhasesToHigh,
                            // otherwise HeartRateControlPhasesToLow. The delay is only above zero
                            // after an out-of-range reading on this tick, so the deviation is
                            // never zero here.
                            if (heartRateDifference > 0)
                            {
                                foreach (RMHeartRateControlPhase phase in RMControl.HeartRateControlPhasesToHigh)
                                {
                                    if (heartRateDifference > phase.HeartRateDifference)
                                    {
                                        //found
                                        controlPhaseValue = phase as RMHeartRateControlPhase;
                                        controlPhaseFoundValue = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (RMHeartRateControlPhase phase in RMControl.HeartRateControlPhasesToLow)
                                {
                                    if (heartRateDifference < phase.HeartRateDifference)
                                    {
                                        //found
                                        controlPhaseValue = phase;
                                        controlPhaseFoundValue = true;
                                        break;
                                    }
                                }
                            }
                            // A missing phase throws out of DoProfileControl. Device errors below
                            // are handled differently: they stop the profile.
                            if (!controlPhaseFoundValue)
                            {
                                throw new Exception("Control phase for heart rate control not found!");
                            }

                            //change values if delay is over
                            if (this.CurrentHeartRateControlSettings.CurrentHeartRateControlDelay > controlPhaseValue.ControlDelay)
                            {
                                // Changes apply only after more consecutive out-of-range ticks
                                // than the phase's ControlDelay. They start from the last recorded
                                // speed in m/s and grade in percent, not from the targets.
                                double speed = Logic.Recording.WorkoutRecording.GetInstance.GetLastRecord.Speed.GetValue(SpeedValue.UnitType.ms);
                                double elevation = Logic.Recording.WorkoutRecording.GetInstance.GetLastRecord.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent);

                                bool setSpeedValue = true;
                                bool elevationReached = false;
                                // At or above the step's MaxSpeedValue, with absolute values
                                // rounded to two decimals, the grade is adjusted instead of the
                                // speed where possible.
                                if (profileStep.MaxSpeedValue != null && System.Math.Abs(System.Math.Round(speed, 2)) >= System.Math.Abs(System.Math.Round(profileStep.MaxSpeedValue.GetValue(SpeedValue.UnitType.ms), 2)))
                                {
                                    // When slowing down at the speed cap, the grade changes first
                                    // while it is above zero and above MinElevationValue, and is
                                    // never set below that minimum. Only at the minimum does the
                                    // speed change.
                                    if (controlPhaseValue.SpeedChange < 0)
                                    {
                                        //max speed reached and speed change negative -> change elevation only
                                        if (elevation > 0 && (profileStep.MinElevationValue == null || System.Math.Round(elevation, 2) > System.Math.Round(profileStep.MinElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent), 2)))
                                        {
                                            elevation += controlPhaseValue.ElevationChange;
                                            //Ensure that minimal grade is not undershot
                                            if (profileStep.MinElevationValue != null && profileStep.MinElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent) > elevation)

                                            {
                                                elevation = profileStep.MinElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                                            }

                                            setSpeedValue = false;
                                            elevationReached = true;
                                        }
                                        else
                                        {
                                            //minimal elevation reached -> change speed
                                            speed += ((OptionsManagement.GetInstance.RunningDirectionIsForward) ? 1 : -1) * controlPhaseValue.SpeedChange;
                                        }
                                    }
                                    else
                                    {
                                        //max speed reached and speed change positive -> change elevation
                                        if (System.Math.Round(speed, 2) >= System.Math.Round(profileStep.MaxSpeedValue.GetValue(SpeedValue.UnitType.ms), 2))
                                        {
                                            // With a non-negative speed change at the cap, the
                                            // grade changes and the speed is left as it is.
                                            elevation += controlPhaseValue.ElevationChange;
                                            setSpeedValue = false;
                                            elevationReached = true;
                                        }
                                        else
                                        {
                                            speed += ((OptionsManagement.GetInstance.RunningDirectionIsForward) ? 1 : -1) * controlPhaseValue.SpeedChange;
                                        }
                                    }
                                }
                                else
                                {
                                    //max speed not reached
                                    speed += ((OptionsManagement.GetInstance.RunningDirectionIsForward) ? 1 : -1) * controlPhaseValue.SpeedChange;
                                }

                                //Set values
                                //Elevation:
                                if (elevationReached)
                                {
                                    try
                                    {
                                        // The new grade is clamped to the options'
                                        // MinElevation..MaxElevation and sent only when an
                                        // elevation system exists. Resetting the delay makes the
                                        // next change wait another ControlDelay.
                                        if (elevation > OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent))
                                        {
                                            elevation = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                                        }
                                        if (elevation < OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent))
                                        {
                                            elevation = OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                                        }
                                        if (ElevationSystem.Instance.HasElevationSystem)
                                        {
                                            MSRInterface.GetInstance.SetElevation(new ElevationValue((float)elevation),
                                            null);
                                        }

                                        this.CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0; //Reset control
                                    }
                                    catch (Exception)
                                    {
                                        // Any exception while sending the grade stops the profile
                                        // and ends the tick with the backlog.
                                        this.StopProfile(true, null, false);

                                        //add all missing seconds and to keep times consistant
                                        interval = DateTime.Now.Subtract(this.MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
                                        return interval - this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu;
                                    }
                                }
                                //Speed value
                                if (setSpeedValue)
                                {
                                    //Set values
                                    if (profileStep.MaxSpeedValue != null && System.Math.Abs(speed) > System.Math.Abs(profileStep.MaxSpeedValue.GetValue(SpeedValue.UnitType.ms)))
                                    {
                                        // Speed is clamped first to the step's MaxSpeedValue by
                                        // magnitude, then to the options' MaxSpeed and MinSpeed.
                                        // For example, 2.9 m/s plus a change of 0.278 m/s gives
                                        // 3.178, which a step maximum of 3.0 m/s cuts to 3.0.
                                        speed = System.Math.Round(profileStep.MaxSpeedValue.GetValue(SpeedValue.UnitType.ms), 2);
                                    }
                                    if (speed > OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms))
                                    {
                                        speed = OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms);
                                    }
                                    if (speed < OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms))
                                    {
                                        speed = OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms);
                                    }

                                    try
                                    {
                                        // Applied with the standard acceleration level. The delay
                                        // restarts so the next change waits for another
                                        // ControlDelay.
                                        int standardLevel = (int)((OptionAcceleration)OptionsManagement.GetInstance
                                           .GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248)).Value.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
                                        MSRInterface.GetInstance.SetSpeed(new SpeedValue((float)speed,
                                            SpeedValue.UnitType.ms),
                                            new AccelerationValue(standardLevel,
                                            AccelerationValue.AccelerationUnitEnum.Level));

                                        this.CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0; //Reset control
                                    }
                                    catch (Exception)
                                    {
                                        // A failing speed command stops the profile and ends the
                                        // tick in the same way as a failing grade command.
                                        this.StopProfile(true, null, false);

                                        //add all missing seconds and to keep times consistant
                                        interval = DateTime.Now.Subtract(this.MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
                                        return interval - this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        this.CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0;
                    }
                    #endregion

                    #region change next interval
                    // Set when the current step's time or distance is used up and the next step
                    // starts automatically. The advance itself happens in the step-setting block
                    // below.
                    bool isNextStepNextHeartRate = false;
                    BasicProfileStep nextStep = null;
                    if (this.MyCurrentWorkoutInfo.CurrentProfileStepIndex <
                        this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps.Count - 1)
                    {
                        nextStep = this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[this.MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1];
                    }
                    // When the next step is marked StartManual, the countdown stops at zero and
                    // ShowStartNextStep is raised on each tick once the step is over. The profile
                    // does not advance on its own; entering the step takes MoveToNextStep.
                    if (nextStep != null && nextStep.StartManual)
                    {
                        switch (profileStepToUse.Interval.Type)
                        {
                            case IntervalType.TypeEnum.Time:
                                int timeToNext = (profileStepToUse.Interval.Value - (this.MyCurrentWorkoutInfo.CurrentProfileTime - this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep));
                                this.MyCurrentWorkoutInfo.TimeToNextProfileStep = timeToNext < 0 ? 0 : timeToNext;
                                this.MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1;
                                if (this.MyCurrentWorkoutInfo.TimeToNextProfileStep == 0)
                                {
                                    if (ShowStartNextStep != null)
                                    {
                                        ShowStartNextStep(this, new ProfileStepEventArgs(nextStep));
                                    }
                                }
                                break;
                            case IntervalType.TypeEnum.Distance:
                                this.MyCurrentWorkoutInfo.TimeToNextProfileStep = -1;
                                // Distance left is interval − (distance −
                                // StartDistanceOfCurrentStep). A 1000 m step started at 2400 m
                                // leaves 750 m once 2650 m are done.
                                this.MyCurrentWorkoutInfo.DistanceToNextProfileStep = (profileStepToUse.Interval.Value -
                                    (this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m)
                                        - this.MyCurrentWorkoutInfo.StartDistanceOfCurrentStep));
                                SetRemainingDistanceOfProfile();

                                if ((this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m)
                                        - this.MyCurrentWorkoutInfo.StartDistanceOfCurrentStep)
                                        >= profileStepToUse.Interval.Value)
                                {
                                    if (ShowStartNextStep != null)
                                    {
                                        ShowStartNextStep(this, new ProfileStepEventArgs(nextStep));
                                    }
                                }
                                break;
                        }
                    }
                    if (nextStep == null || !nextStep.StartManual)
                    {
                        switch (profileStepToUse.Interval.Type)
                        {
                            case IntervalType.TypeEnum.Time:
                                // Time left is interval − (CurrentProfileTime −
                                // StartSecondOfCurrentStep). A 300 s step started at 600 s reads
                                // 40 at 860 s.
                                this.MyCurrentWorkoutInfo.TimeToNextProfileStep = (profileStepToUse.Interval.Value -
                                    (this.MyCurrentWorkoutInfo.CurrentProfileTime - this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep));
                                this.MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1;
                                if (this.MyCurrentWorkoutInfo.TimeToNextProfileStep <=
                                    OptionsManagement.GetInstance.GetIntOptionValue(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138))
                                {
                                    if (this.StepWillBeChanged != null)
                                    {
                                        // The event carries the next step and its index, or null
                                        // and index 0 when the current step is the last.
                                        if (this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps.Count
                                            > this.MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1)
                                        {
                                            this.StepWillBeChanged(this, new ProfileStepWillChangedEventArgs(
                                                this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[
                                                    this.MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1],
                                                    this.MyCurrentWorkoutInfo.TimeToNextProfileStep,
                                                    this.MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1));
                                        }
                                        else
                                        {
                                            this.StepWillBeChanged(this, new ProfileStepWillChangedEventArgs(null,
                                                this.MyCurrentWorkoutInfo.TimeToNextProfileStep,
                                                0));

                                        }
                                    }
                                }

                                // The advance triggers at equality, so a 300 s step started at 600
                                // s ends on the tick where the profile time reaches 900.
                                if ((this.MyCurrentWorkoutInfo.CurrentProfileTime - this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep)
                                    >= profileStepToUse.Interval.Value)
                                {
                                    isNextStepNextHeartRate = true;
                                }
                                break;
                            case IntervalType.TypeEnum.Distance:
                                this.MyCurrentWorkoutInfo.TimeToNextProfileStep = -1;
                                // DistanceToNextProfileStep is only updated while the step is not
                                // yet complete.
                                if ((this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m)
                                        - this.MyCurrentWorkoutInfo.StartDistanceOfCurrentStep) >=
                                    profileStepToUse.Interval.Value)
                                {
                                    isNextStepNextHeartRate = true;
                                }
                                else
                                {
                                    this.MyCurrentWorkoutInfo.DistanceToNextProfileStep = (profileStepToUse.Interval.Value -
                                        (this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m)
                                            - this.MyCurrentWorkoutInfo.StartDistanceOfCurrentStep));
                                }
                                break;
                        }
                    }
                    #endregion

                    #region set next step
                    if (isNextStepNextHeartRate)
                    {
                        // On the last step, the profile is finished and paused with the belt
                        // stopped instead of advancing.
                        if (this.MyCurrentWorkoutInfo.CurrentProfileStepIndex >=
                            this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps.Count - 1)
                        {
                            WorkoutRecording.GetInstance.AddRecordIfNotDoneYet();
                            this.MyCurrentWorkoutInfo.ProfileIsFinished = true;
                            this.PauseProfile(true);
                        }
                        else
                        {
                            // A record is added before the index moves on. Then the new step's
                            // speed and elevation are applied and its start time and distance are
                            // taken from the current counters.
                            WorkoutRecording.GetInstance.AddRecordIfNotDoneYet();
                            this.MyCurrentWorkoutInfo.CurrentProfileStepIndex++;
                            this.SetValuesForCurrentStep();
                            this.SetStartValuesOfCurrentStep();
                            this.SetRemainingDistanceOfProfile();
                            this.MyCurrentWorkoutInfo.DistanceToNextProfileStep = (profileStepToUse.Interval.Value -
                                        (this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m)
                                            - this.MyCurrentWorkoutInfo.StartDistanceOfCurrentStep));
                            if (this.ProfileStepChanged != null)
                            {
                                this.ProfileStepChanged(this, new EventArgs());
                            }
                        }
                    }
                    #endregion

                    // Recalculated on every counted tick, including right after a step change.
                    this.MyCurrentWorkoutInfo.CalcTimeLeftInProfile();
                    #endregion
                }
            }

            // The return value is the backlog of uncounted wall-clock seconds. 10.4 s since
            // StartOfRun with 10 counted seconds returns 0.4.
            if (this.MyCurrentWorkoutInfo.StartOfRun.HasValue)
            {
                //add all missing seconds and to keep times consistant
                interval = DateTime.Now.Subtract(this.MyCurrentWorkoutInfo.StartOfRun.Value).TotalSeconds;
                return interval - this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu;
            }
            return 1;
        }
        #region step control
        /// <summary>
        /// Sets the values for the current step
        /// </summary>
        private void SetValuesForCurrentStep()
        {
            // Returns at once when stopped. The same check is repeated inside each step-type block
            // because the state can change between the separate locks.
            lock (this)
            {
                if (CurrentProfileState == ProfileState.Stopped)
                {
                    return;
                }
            }
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Setting new values for profile step no " + this.MyCurrentWorkoutInfo.CurrentProfileStepIndex);
            BasicProfileStep profileStepCurrent = this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[this.MyCurrentWorkoutInfo.CurrentProfileStepIndex];
            lock (WorkoutRecording.GetInstance.CurrentSummValues)
            {
                // The step's start time is written into CurrentSummValues one slot past the active
                // control's step index, under that collection's lock.
                WorkoutRecording.GetInstance.CurrentSummValues[GetInstance.CurrentProfileStepIndex + 1].StartTimeOfStep = this.MyCurrentWorkoutInfo.CurrentProfileTime;
            }
            #region speed, elevation
            if (profileStepCurrent is RMProfileStepStandard)
            {
                RMProfileStepStandard profileStepStandard = (RMProfileStepStandard)profileStepCurrent;
                lock (this)
                {
                    if (this.CurrentProfileState == ProfileState.Stopped)
                    {
                        return;
                    }
                    // With the max heart rate active, a standard step's speed and elevation apply
                    // only while the heart rate exceeds MaxHeartRateSetting. They apply only when
                    // the current target is at or above the step's value, so they can only lower
                    // the target.
                    if (this.MaxHeartRateActive)
                    {
                        if (HeartRateManager.Instance.CurrentHeartRate.Value > MaxHeartRateSetting)
                        {
                            if (profileStepStandard.SpeedValue != null && MSRInterface.GetInstance.TargetSpeed >= profileStepStandard.SpeedValue)
                            {
                                //Configure position control if necessry
                                if (profileStepStandard.UsePositionControl)
                                {
                                    // The position-control time is |step speed − actual speed| /
                                    // acceleration × 1000. Going from 1 m/s to 3 m/s at 0.5 m/s²
                                    // gives 4000 ms.
                                    int posTimeInMS = (int)(System.Math.Abs(profileStepStandard.SpeedValue.GetValue(SpeedValue.UnitType.ms)
                                        - MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.ms))
                                        / profileStepStandard.AccelerationSpeedValue.GetValue(AccelerationValue.AccelerationUnitEnum.Exact) * 1000);
                                    MCU_VI.Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SetTempAcceleration(profileStepStandard.AccelerationSpeedValue, posTimeInMS);
                                }
                                MSRInterface.GetInstance.SetSpeed(profileStepStandard.SpeedValue,
                                    profileStepStandard.AccelerationSpeedValue);
                            }
                            if (profileStepStandard.ElevationValue != null && MSRInterface.GetInstance.TargetElevation >= profileStepStandard.ElevationValue)
                            {
                                if (ElevationSystem.Instance.HasElevationSystem)
                                {
                                    MSRInterface.GetInstance.SetElevation(profileStepStandard.ElevationValue,
                                        profileStepStandard.ElevationSpeed);
                                }
                            }
                        }
                    }
                    else//No heart rate dependend profile
                    {
                        // Without the max heart rate, the step's speed is set whenever it has one;
                        // the elevation is set whenever it has one and an elevation system exists.
                        if (profileStepStandard.SpeedValue != null)
                        {
                            //Configure position control if necessry
                            if (profileStepStandard.UsePositionControl)
                            {
                                int posTimeInMS = (int)(System.Math.Abs(profileStepStandard.SpeedValue.GetValue(SpeedValue.UnitType.ms)
                                    - MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.ms))
                                    / profileStepStandard.AccelerationSpeedValue.GetValue(AccelerationValue.AccelerationUnitEnum.Exact) * 1000);
                                MCU_VI.Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SetTempAcceleration(profileStepStandard.AccelerationSpeedValue, posTimeInMS);
                            }
                            MSRInterface.GetInstance.SetSpeed(profileStepStandard.SpeedValue,
                                profileStepStandard.AccelerationSpeedValue);
                        }
                        if (profileStepStandard.ElevationValue != null && ElevationSystem.Instance.HasElevationSystem)
                        {
                            MSRInterface.GetInstance.SetElevation(profileStepStandard.ElevationValue,
                                profileStepStandard.ElevationSpeed);
                        }
                    }
                }
            }
            #endregion
            #region RMProfileStepPerturbation
            // Perturbation steps follow the standard-step rules for speed only. They never use
            // position control and never change the elevation.
            if (profileStepCurrent is ProfileStepPerturbation)
            {
                ProfileStepPerturbation profileStepPerturbation = (ProfileStepPerturbation)profileStepCurrent;
                lock (this)
                {
                    if (this.CurrentProfileState == ProfileState.Stopped)
                    {
                        return;
                    }
                    if (this.MaxHeartRateActive)
                    {
                        if (HeartRateManager.Instance.CurrentHeartRate.Value > MaxHeartRateSetting)
                        {
                            if (profileStepPerturbation.SpeedValue != null && MSRInterface.GetInstance.TargetSpeed >= profileStepPerturbation.SpeedValue)
                            {
                                //No Position control for Perturbation
                                MSRInterface.GetInstance.SetSpeed(profileStepPerturbation.SpeedValue,
                                    profileStepPerturbation.AccelerationSpeedValue);
                            }
                        }
                    }
                    else//No heart rate dependend profile
                    {
                        if (profileStepPerturbation.SpeedValue != null)
                        {
                            //No Position control for Perturbation
                            MSRInterface.GetInstance.SetSpeed(profileStepPerturbation.SpeedValue,
                                profileStepPerturbation.AccelerationSpeedValue);
                        }
                    }
                }
            }
            #endregion
            #region RMProfileStepHeartRate
            else if (profileStepCurrent is RMProfileStepHeartRate)
            {
                // A heart-rate step first applies its start speed if set. It then caps the speed
                // at MaxSpeedValue against the last recorded speed using acceleration level 2, and
                // finally sends MinElevationValue clamped to the options' limits.
                lock (this)
                {
                    if (this.CurrentProfileState == ProfileState.Stopped)
                    {
                        return;
                    }
                    RMProfileStepHeartRate profileStepHeartRate = (RMProfileStepHeartRate)profileStepCurrent;
                    if (profileStepHeartRate.StartSpeedValue != null)
                    {
                        MSRInterface.GetInstance.SetSpeed(profileStepHeartRate.StartSpeedValue, profileStepHeartRate.StartSpeedAcceleration);
                    }
                    // Forward running caps when the recorded speed is above MaxSpeedValue;
                    // backward running uses the reversed comparison.
                    if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                    {
                        if (profileStepHeartRate.MaxSpeedValue < Logic.Recording.WorkoutRecording.GetInstance.GetLastRecord.Speed)
                        {
                            MSRInterface.GetInstance.SetSpeed(profileStepHeartRate.MaxSpeedValue, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level));
                        }
                    }
                    else
                    {
                        if (profileStepHeartRate.MaxSpeedValue > Logic.Recording.WorkoutRecording.GetInstance.GetLastRecord.Speed)
                        {
                            MSRInterface.GetInstance.SetSpeed(profileStepHeartRate.MaxSpeedValue, new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level));
                        }
                    }
                    if (profileStepHeartRate.MinElevationValue != null)
                    {
                        // The minimum grade is clamped to copies of the options' limits. Unlike
                        // standard steps, it is sent without checking HasElevationSystem.
                        ElevationValue elevationValue = profileStepHeartRate.MinElevationValue;
                        if (elevationValue > OptionsManagement.GetInstance.MaxElevation)
                        {
                            elevationValue = OptionsManagement.GetInstance.MaxElevation.Copy();
                        }
                        if (elevationValue < OptionsManagement.GetInstance.MinElevation)
                        {
                            elevationValue = OptionsManagement.GetInstance.MinElevation.Copy();
                        }
                        MSRInterface.GetInstance.SetElevation(elevationValue,
                            null);
                    }
                }
            }
            #endregion
            // Entering step index 1 of a Gardner profile resets altitude, time, distance, energy
            // and ladder steps.
            if (CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Gardner && MyCurrentWorkoutInfo.CurrentProfileStepIndex == 1)//start of gardner profile
                ResetCounterValues();
        }
        #endregion
        #region start reference
        public override void StartReferenceElevation(bool simulationDelay)
        {
            //RM
            if (!MSRInterface.GetInstance.ElevationSystemIsReferenced)
            {
                // Referencing starts only when the elevation system is not referenced yet;
                // otherwise nothing happens.
                MSRInterface.GetInstance.StartElevationReference();
            }
        }
        #endregion

        /// <summary>
        /// Informs about a new profil state.
        /// </summary>
        public override event EventHandler<ProfileStateChangedEventArgs> CurrentProfileStateChanged;

        /// <summary>
        /// The user clicked the countdown skirt button
        /// </summary>
        public override event EventHandler<EventArgsShowAndStartCountdown> ShowCountdownAndStart;

        /// <summary>
        /// Carries a copy of the speed to resume with after the countdown; UnFreezeProfile builds
        /// it from the speed saved by FreezeProfile.
        /// </summary>
        public class EventArgsShowAndStartCountdown : EventArgs
        {
            public SpeedValue SpeedToSet;
            public EventArgsShowAndStartCountdown(SpeedValue speed)
            {
                this.SpeedToSet = speed;
            }
        }

        /// <summary>
        /// Returns the current profile state
        /// </summary>
        public override ProfileState CurrentProfileState
        {
            get
            {
                return this.MyCurrentWorkoutInfo.CurrentProfileState;

            }
            set
            {
                // Only a real change does anything. Setting the same state raises no event and
                // triggers no elevation reset.
                if (value != this.MyCurrentWorkoutInfo.CurrentProfileState)
                {
                    ProfileState oldState = this.MyCurrentWorkoutInfo.CurrentProfileState;
                    this.MyCurrentWorkoutInfo.CurrentProfileState = value;
                    // With RM_ResetElevationSystemAfterStopp_220 set, leaving Running for Stopped
                    // or Paused sends the elevation to 0. Leaving a frozen state does not.
                    if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_ResetElevationSystemAfterStopp_220)
                        && oldState == ProfileState.Running)
                    {
                        if (value == ProfileState.Stopped || value == ProfileState.Paused)
                        {
                            MSRInterface.GetInstance.SetElevation(new ElevationValue(0), null);
                        }
                    }
                    if (this.CurrentProfileStateChanged != null)
                    {
                        // The last argument is false here; StartProfile raises the same event with
                        // true for a profile change while running.
                        this.CurrentProfileStateChanged(this, new ProfileStateChangedEventArgs(oldState, this.MyCurrentWorkoutInfo.CurrentProfileState, false));
                    }
                }
            }
        }

        /// <summary>
        /// Returns if the instance is actice
        /// </summary>
        public override bool IsActive
        {
            get
            {
                return this.MyIsActive;
            }
        }

        /// <summary>Call to remind that instance has been activated</summary>
        public override void SetActive(bool active)
        {
            // Only flips the flag. The error and session-interrupt handlers read it through
            // IsActive to decide whether to act.
            this.MyIsActive = active;
        }
        

        /// <summary>
        /// Returns the current profile time interval spend in the last run
        /// </summary>
        /// <value>The time interval in seconds</value>
        public override int CurrentProfileTimeInThisRun
        {
            get
            {
                return this.MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun;
            }
        }

        /// <summary>
        /// Written only by SetActive, which SetActiveInstance calls for every instance it switches.
        /// </summary>
        private bool MyIsActive;

        /// <summary>
        /// Returns the current profile power
        /// </summary>
        public override PowerValue CurrentPower
        {
            get
            {
                return this.MyCurrentWorkoutInfo.Power;
            }
        }

        /// <summary>
        /// The comparison is done in watts, so a new object with the same wattage neither replaces
        /// the stored one nor raises PowerChanged.
        /// </summary>
        private void SetCurrentPower(PowerValue p)
        {
            //Avoid multiple power change events with same value
            if (this.MyCurrentWorkoutInfo.Power == null ||
                this.MyCurrentWorkoutInfo.Power.GetValue(PowerValue.PowerUnitEnum.W) != p.GetValue(PowerValue.PowerUnitEnum.W))
            {
                this.MyCurrentWorkoutInfo.Power = p;

                if (this.PowerChanged != null)
                {
                    this.PowerChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Returns the current profile step
        /// </summary>
        public override BasicProfileStep CurrentProfileStep
        {
            get
            {
                // Returns null when there is no profile or the index is past the last step,
                // instead of throwing.
                if (this.CurrentProfile == null || this.CurrentProfile.ProfileSteps.Count <= this.CurrentProfileStepIndex)
                {
                    return null;
                }
                return this.CurrentProfile.ProfileSteps[this.CurrentProfileStepIndex];
            }
        }

        /// <summary>
        /// Returns the current energy consumption
        /// </summary>
        public override MCU_VI.Logic.BaseUnits.EnergyValue CurrentEnergyConsumption
        {
            get
            {
                return this.MyCurrentWorkoutInfo.EnergyConsumption;
            }
        }

        /// <summary>
        /// Both CurrentMET and CurrentWorkoutMET return the MET last computed by DoProfileControl.
        /// StopProfile resets it to 0.
        /// </summary>
        public override double CurrentMET
        {
            get
            {
                return this.MyCurrentWorkoutInfo.MET;
            }
        }

        /// <summary>
        /// Returns the current distance
        /// </summary>
        public override DistanceValue CurrentWorkoutDistance
        {
            get
            {
                return this.MyCurrentWorkoutInfo.CurrentDistance;
            }
        }

        public override double CurrentWorkoutMET
        {
            get
            {
                return this.MyCurrentWorkoutInfo.MET;
            }
        }

        public override DistanceValue CurrentWorkoutAltitudeDifference
        {
            get
            {
                return this.MyCurrentWorkoutInfo.CurrentAltitudeDifference;
            }
        }

        /// <summary>
        /// Grows when running forward and shrinks when running backward. StartProfile and
        /// StopProfile reset it, but ResetAltitude does not.
        /// </summary>
        public DistanceValue CurrentAltitude
        {
            get
            {
                return this.MyCurrentWorkoutInfo.CurrentAltitude;
            }
        }

        /// <summary>
        /// The current index in the profile step list
        /// </summary>
        public override int CurrentProfileStepIndex
        {
            get
            {
                return this.MyCurrentWorkoutInfo.CurrentProfileStepIndex;
            }
        }

        /// <summary>The time to next profile step</summary>
        public override int TimeToNextProfileStep
        {
            get
            {
                return this.MyCurrentWorkoutInfo.TimeToNextProfileStep;
            }
        }

        /// <summary>
        /// Holds −1 until computed; during cooldown it shows the cooldown countdown.
        /// </summary>
        public override int TimeProfileLeft
        {
            get
            {
                return this.MyCurrentWorkoutInfo.TimeLeftInProfile;
            }
        }


        public override double DistanceToNextProfileStep
        {
            get
            {
                return this.MyCurrentWorkoutInfo.DistanceToNextProfileStep;
            }
        }
        /// <summary>
        /// Raised only by the CurrentLadderSteps setter. DoProfileControl, StartProfile and
        /// StopProfile write the info object directly and do not raise it.
        /// </summary>
        public event EventHandler<IntEventArgs> CurrentLadderStepsChanged;

        /// <summary>
        /// The current ladder level
        /// </summary>
        public override int CurrentLadderSteps
        {
            get
            {
                return this.MyCurrentWorkoutInfo.CurrentLadderSteps;

            }
            // The event fires on every assignment, changed or not.
            set
            {
                this.MyCurrentWorkoutInfo.CurrentLadderSteps = value;

                if (this.CurrentLadderStepsChanged != null)
                {
                    this.CurrentLadderStepsChanged(this, new IntEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Returns the current distance at the start of this profile step
        /// </summary>
        public override double StartDistanceOfCurrentStep
        {
            get
            {
                return this.MyCurrentWorkoutInfo.StartDistanceOfCurrentStep;
            }
        }

        public override double StartEnergyConsumptionOfCurrentStep
        {
            get
            {
                return this.MyCurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep;
            }
        }

        /// <summary>
        /// Returns the current height of this profile step
        /// </summary>
        public override double StartAltitudeOfCurrentStep
        {
            get
            {
                return this.MyCurrentWorkoutInfo.StartAltitudeOfCurrentStep;
            }
        }

        public override int CurrentTimeinMainSteps
        {
            get
            {
                return this.MyCurrentWorkoutInfo.CurrentTimeinMainSteps;
            }
        }

        /// <summary>
        /// Return the curreut workout info
        /// </summary>
        public override CurrentWorkoutInfo CurrentWorkoutInfo
        {
            get
            {
                return this.MyCurrentWorkoutInfo;
            }
        }

        /// <summary>The current profile time</summary>
        public override int CurrentProfileTime
        {
            get
            {
                return this.MyCurrentWorkoutInfo.CurrentProfileTime;
            }
        }

        public override BasicProfile CurrentProfile
        {
            get { return this.MyCurrentWorkoutInfo.CurrentProfile; }
        }

        /// <summary>
        /// Returns true if a cool down mode has been started
        /// </summary>
        public override bool IsInCoolDown
        {
            get
            {
                return this.MyCurrentWorkoutInfo.IsInCooldown;
            }
            set
            {
                // Setting true fills TimeLeftInProfile and TimeToNextProfileStep from the cooldown
                // step's interval, or from OptionsManagement.CoolDownInterval without one. The
                // event fires for every assignment, including false and repeated values.
                this.MyCurrentWorkoutInfo.IsInCooldown = value;
                if (value)
                {
                    int cooldownInterval = OptionsManagement.GetInstance.CoolDownInterval;
                    //Get cooldown interval
                    int cooldownStepIndex = this.CurrentProfile.GetCooldownStepIndex;
                    if (cooldownStepIndex >= 0)
                    {
                        cooldownInterval = this.CurrentProfile.ProfileSteps[cooldownStepIndex].Interval.Value;
                    }
                    // Example: an interval of 120 s, profile time 518 and step start 500 give 102
                    // s.
                    this.MyCurrentWorkoutInfo.TimeLeftInProfile = this.MyCurrentWorkoutInfo.TimeToNextProfileStep = cooldownInterval
                        - (this.MyCurrentWorkoutInfo.CurrentProfileTime - this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep);
                }
                if (this.IsInCoolDownChanged != null)
                {
                    this.IsInCoolDownChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Goes to the cooldown mode
        /// </summary>
        public override void StartCoolDown(SpeedValue coolDownSpeed)
        {
            // Two paths exist. A profile with a cooldown step jumps to that step and applies it
            // like any other step. Without one, the given speed is clamped and set, the elevation
            // goes to 0, and DoProfileControl counts down the cooldown time.
            this.IsInCoolDown = true;
            this.CurrentProfileState = ProfileState.Running;
            this.SetStartValuesOfCurrentStep();
            if (this.CurrentProfile.GetCooldownStep != null)
            {
                // The step index jumps straight to the cooldown step, skipping any steps in
                // between.
                this.MyCurrentWorkoutInfo.CurrentProfileStepIndex =
                    this.CurrentProfile.GetCooldownStepIndex;

                if (this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[this.MyCurrentWorkoutInfo.CurrentProfileStepIndex]
                    is RMProfileStepStandard)
                {
                    RMProfileStepStandard profileStepStandard = (RMProfileStepStandard)
                        this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[this.MyCurrentWorkoutInfo.CurrentProfileStepIndex];

                    if (this.SecondsSkipped != null)
                    {
                        this.SecondsSkipped(this, new SkippedSecondsEventArgs());
                    }

                    // SetStartValuesOfCurrentStep has just set StartSecondOfCurrentStep to the
                    // current time, so the time left equals the full interval, for example 180 s.
                    this.MyCurrentWorkoutInfo.TimeLeftInProfile = this.MyCurrentWorkoutInfo.TimeToNextProfileStep =
                        profileStepStandard.Interval.Value - (this.MyCurrentWorkoutInfo.CurrentProfileTime
                            - this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep);
                    this.MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1;
                }
                this.SetValuesForCurrentStep();
                this.SetStartValuesOfCurrentStep();
                if (this.ProfileStepChanged != null)
                {
                    this.ProfileStepChanged(this, new EventArgs());
                }
            }
            else
            {
                // The countdown starts from OptionsManagement.CoolDownInterval, or from a cooldown
                // step's interval if the profile reports a valid index.
                int cooldownInterval = OptionsManagement.GetInstance.CoolDownInterval;
                //Get cooldown interval
                int cooldownStepIndex = this.CurrentProfile.GetCooldownStepIndex;
                if (cooldownStepIndex >= 0)
                {
                    cooldownInterval = this.CurrentProfile.ProfileSteps[cooldownStepIndex].Interval.Value;
                }
                this.MyCurrentWorkoutInfo.TimeLeftInProfile = this.MyCurrentWorkoutInfo.TimeToNextProfileStep = cooldownInterval
                    - (this.MyCurrentWorkoutInfo.CurrentProfileTime - this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep);
                this.MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1;

                // Forward running caps the cooldown speed at MaxSpeed; backward running caps it at
                // MinSpeed.
                if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    if (coolDownSpeed > OptionsManagement.GetInstance.MaxSpeed)
                    {
                        coolDownSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();
                    }
                }
                else
                {
                    if (coolDownSpeed < OptionsManagement.GetInstance.MinSpeed)
                    {
                        coolDownSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();
                    }
                }
                // The speed is set with the RM_StandardAccelerationLevel_248 acceleration, and the
                // elevation goes to 0 where a system exists.
                MSRInterface.GetInstance.SetSpeed(coolDownSpeed, ((OptionAcceleration)
                    OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248)).Value);
                if (ElevationSystem.Instance.HasElevationSystem)
                {
                    MSRInterface.GetInstance.SetElevation(new ElevationValue(0), null);
                }
                if (this.ProfileStepChanged != null)
                {
                    this.ProfileStepChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Starts an external profile with the given properties
        /// </summary>
        public override void SwitchToExternalProfile(BasicProfile profile, ProfileMode mode)
        {
            // Setting Running first makes StartProfile take its profile-change path. That keeps
            // time, distance and energy instead of clearing them, and skips the recording reset.
            this.CurrentProfileState = ProfileState.Running;
            //Reset instead of stopping, so heart rate control is possible
            this.StartProfile(profile, mode, 0);
        }

        /// <summary>
        /// Informs about a heart rate below/old current max heart rate
        /// </summary>
        public override event EventHandler<EventArgsNewTarget> NewTargetValueCountdown;
        public class EventArgsNewTarget : EventArgs
        {
            public string Type;
            public string Value;
            public byte Seconds;
            public EventArgsNewTarget(string type, string value, byte seconds)
            {
                this.Type = type;
                this.Value = value;
                this.Seconds = seconds;
            }
        }
        /// <summary>
        /// Lets the control fire new target value 
        /// </summary>
        /// <param name="type">Type description</param>
        /// <param name="value">Value to display</param>
        public override void FiretNewTargetValueCountdown(string type, string value, byte secondsToShow)
        {
            // Passes type, value and seconds through unchanged; nothing is raised when no handler
            // is attached.
            if (this.NewTargetValueCountdown != null)
            {
                this.NewTargetValueCountdown(this, new EventArgsNewTarget(type, value, secondsToShow));
            }
        }

        /// <summary>
        /// Step start time always becomes the current profile time. When the previous step was a
        /// distance step, the start distance advances by that step's planned interval, not by the
        /// distance actually run. Otherwise it is taken from the current distance.
        /// </summary>
        private void SetStartValuesOfCurrentStep()
        {
            this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep = this.MyCurrentWorkoutInfo.CurrentProfileTime;

            if (this.MyCurrentWorkoutInfo.CurrentProfileStepIndex > 0
                && this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[
                    this.MyCurrentWorkoutInfo.CurrentProfileStepIndex - 1].Interval.Type == IntervalType.TypeEnum.Distance)
            {
                // Example: the previous step was 400 m and started at 0. Leaving it at 403 m sets
                // the start to 400, so a following 400 m step ends at 800 m.
                this.MyCurrentWorkoutInfo.StartDistanceOfCurrentStep +=
                        this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[
                            this.MyCurrentWorkoutInfo.CurrentProfileStepIndex - 1].Interval.Value;
            }
            else
            {
                this.MyCurrentWorkoutInfo.StartDistanceOfCurrentStep =
                    this.MyCurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m);
            }
            // The energy start is read in kcal, while EnergyConsumption accumulates in kJ.
            this.MyCurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep =
                this.MyCurrentWorkoutInfo.EnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kcal);
            this.MyCurrentWorkoutInfo.StartAltitudeOfCurrentStep = this.MyCurrentWorkoutInfo.CurrentAltitudeDifference.GetValue(DistanceValue.DistanceUnitEnum.m);

            this.SetRemainingDistanceOfProfile();
        }

        /// <summary>
        /// Sums the intervals of all steps after the current one, but only if every one is a
        /// distance step. Following steps of 200 m and 300 m give 500; any time step among them
        /// gives 0.
        /// </summary>
        private void SetRemainingDistanceOfProfile()
        {
            double remainingDistanceOfProfileSteps = 0;
            bool allStepsOfTypeDistanceFound = true;
            if (this.CurrentProfile != null)
            {
                for (int i = this.MyCurrentWorkoutInfo.CurrentProfileStepIndex + 1; i < this.CurrentProfile.ProfileSteps.Count; i++)
                {
                    if (this.CurrentProfile.ProfileSteps[i].Interval.Type != IntervalType.TypeEnum.Distance)
                    {
                        allStepsOfTypeDistanceFound = false;
                        break;
                    }
                    else
                    {
                        remainingDistanceOfProfileSteps += this.CurrentProfile.ProfileSteps[i].Interval.Value;
                    }
                }
                if (allStepsOfTypeDistanceFound)
                {
                    this.MyCurrentWorkoutInfo.DistanceLeftInRemainingProfileSteps = remainingDistanceOfProfileSteps;
                }
                else
                {
                    this.MyCurrentWorkoutInfo.DistanceLeftInRemainingProfileSteps = 0;
                }
            }
            else
            {
                this.MyCurrentWorkoutInfo.DistanceLeftInRemainingProfileSteps = 0;
            }
        }

        /// <summary>
        /// Starts the profile
        /// </summary>
        public override bool StartProfile(BasicProfile profile, ProfileMode mode, byte countDownSecs, bool doAutomaticPositionControl = false)
        {
            // Returns false without changes when the session is not in InSession or
            // ErrorManagement.RMCanSafelyRun refuses. It also refuses with errors present, an
            // unreferenced elevation system needing reference, or a belt still stopping.
            lock (this)
            {
                if (MSRInterface.GetInstance.CurrentSessionState != SessionStateEnum.InSession)
                {
                    return false;
                }
                if (!ErrorManagement.GetInstance.RMCanSafelyRun(false, false))
                {
                    return false;
                }
                if (ErrorManagement.GetInstance.CurrentErrors.Count > 0)
                {
                    return false;
                }
                if (!MSRInterface.GetInstance.ElevationSystemIsReferenced
                    && ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123)).SelectedIndex != 0)
                {
                    return false;
                }
                if (MSRInterface.GetInstance.WaitingForBeltStop)
                {
                    return false;
                }
                // With a countdown, nothing else changes and true is returned; only StartProfileIn
                // carries the request.
                if (countDownSecs > 0)
                {
                    if (this.StartProfileIn != null)
                    {
                        this.StartProfileIn(this, new StartProfileInEventArgs(profile, mode, countDownSecs, doAutomaticPositionControl));
                    }
                    return true;
                }
                // Assigning false still raises IsInCoolDownChanged.
                this.IsInCoolDown = false;


                this.CurrentWorkoutInfo.SetMode(mode);
                this.CurrentWorkoutInfo.DoAutomaticPositionControl = doAutomaticPositionControl;

                this.CurrentHeartRateControlSettings.CurrentHeartRateControlDelay = 0;

                if (profile.SpecialProfileIndicator == BasicProfile.SpecialProfile.UKK)
                {
                    MCU_VI.Logic.Tests.Test_UKK.GetInstance.ResetTest();
                }

                // From Stopped, the run clock is cleared so DoProfileControl starts a new
                // StartOfRun on its next tick.
                if (this.CurrentProfileState == ProfileState.Stopped)
                {
                    this.MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun = 0;
                    this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu = 0;
                    this.MyCurrentWorkoutInfo.StartOfRun = null;
                }

                // Any state other than Running, including Paused and frozen ones, clears all
                // counters and the step position.
                if (this.CurrentProfileState != ProfileState.Running)
                {
                    this.MyCurrentWorkoutInfo.CurrentTimeinMainSteps = 0;
                    this.MyCurrentWorkoutInfo.CurrentProfileTime = 0;
                    this.MyCurrentWorkoutInfo.CurrentProfileStepIndex = 0;
                    this.MyCurrentWorkoutInfo.ProfileIsFinished = false;
                    this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep = 0;
                    this.MyCurrentWorkoutInfo.StartDistanceOfCurrentStep = this.MyCurrentWorkoutInfo.DistanceLeftInRemainingProfileSteps = 0;
                    this.MyCurrentWorkoutInfo.CurrentAltitudeDifference = new MCU_VI.Logic.BaseUnits.DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
                    this.MyCurrentWorkoutInfo.CurrentAltitude = new MCU_VI.Logic.BaseUnits.DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
                    this.MyCurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep = 0;
                    this.MyCurrentWorkoutInfo.StartAltitudeOfCurrentStep = 0;
                    MSRInterface.GetInstance.Height = 0;
                    this.CurrentWorkoutInfo.StartMode = profile.DefaultName;
                    this.MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
                    MSRInterface.GetInstance.Distance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
                    this.MyCurrentWorkoutInfo.CurrentLadderSteps = 0;
                    this.MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(0, EnergyValue.EnergyUnitEnum.kj);
                    MSRInterface.GetInstance.CurrentEnergyConsumption = new EnergyValue(0);
                    this.MyCurrentWorkoutInfo.StartOfCurrentProfile = null;
                }
                else
                {
                    // While running, counters are kept and only the step position and start values
                    // are reset for the new profile.
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "Online profile change");
                    if (this.CurrentWorkoutInfo.CurrentProfile != null
                        && this.CurrentWorkoutInfo.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation
                        && profile.SpecialProfileIndicator != BasicProfile.SpecialProfile.Perturbation)
                    {
                        // Leaving a Perturbation profile for another kind disables perturbation.
                        MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.DisablePertrubation(-1);
                    }
                    // Switching into a Perturbation profile while another is loaded clears the
                    // speed of its first step in the passed profile object.
                    // SetValuesForCurrentStep then sends no speed for it.
                    if (this.CurrentWorkoutInfo.CurrentProfile != null
                        && profile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation)
                    {
                        ((ProfileStepPerturbation)profile.ProfileSteps[0]).SpeedValue = null;
                    }
                    this.MyCurrentWorkoutInfo.CurrentProfileStepIndex = 0;
                    SetStartValuesOfCurrentStep();
                    this.MyCurrentWorkoutInfo.ProfileIsFinished = false;
                    this.MyCurrentWorkoutInfo.StartOfCurrentProfile = null;
                }

                string profileName = "";
                // Only the "de" name is logged; a profile without it logs an empty name.
                if (profile.Name.ContainsKey("de"))
                {
                    profileName = profile.Name["de"];
                }

                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Starting profile with mode (" + profileName + ") " + mode.ToString());

                // Distance profiles always start from zero distance, even on a profile change
                // while running.
                if (profile.IsDistanceProfile)
                {
                    this.MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
                    MSRInterface.GetInstance.Distance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
                }

                this.MyCurrentWorkoutInfo.SetProfile(profile);
                this.MyCurrentWorkoutInfo.TimeToNextProfileStep = -1;
                this.MyCurrentWorkoutInfo.DistanceToNextProfileStep = -1;

                //estimated time
                this.MyCurrentWorkoutInfo.CalcTimeLeftInProfile();
                // The state does not change on this path, so the event is raised by hand with
                // identical old and new states and the flag set to true.
                if (CurrentProfileState == ProfileState.Running)
                {
                    if (this.CurrentProfileStateChanged != null)
                    {
                        this.CurrentProfileStateChanged(this, new ProfileStateChangedEventArgs(this.MyCurrentWorkoutInfo.CurrentProfileState,
                                    this.MyCurrentWorkoutInfo.CurrentProfileState,
                                    true)); //Must be true, when profile was stopped recentry
                    }
                }
                else
                {
                    // Start values are taken before switching to Running so the first step begins
                    // at the current counters. The recording is then reset.
                    SetStartValuesOfCurrentStep();
                    this.CurrentProfileState = ProfileState.Running;
                    WorkoutRecording.GetInstance.Reset();
                }



                // After recording starts, profile time and run time are aligned to the time of the
                // last record.
                WorkoutRecording.GetInstance.StartRecording();
                GetInstance.CurrentWorkoutInfo.CurrentProfileTime = WorkoutRecording.GetInstance.GetLastRecord.Time;
                GetInstance.CurrentWorkoutInfo.CurrentProfileTimeInThisRun = WorkoutRecording.GetInstance.GetLastRecord.Time;
            }
            return true;
        }

        /// <summary>
        /// Pauses the profile
        /// </summary>
        /// <param name="stopRMBelt">True if the belt should be stopped</param>
        public override void PauseProfile(bool stopRMBelt)
        {
            // Only Running and the frozen states become Paused. Recording stops in every case,
            // even when already paused or stopped.
            lock (this)
            {
                if (this.CurrentProfileState == ProfileState.Running
                    || this.CurrentProfileState == ProfileState.Frozen
                    || this.CurrentProfileState == ProfileState.FrozenNullSpeed)
                {
                    this.CurrentProfileState = ProfileState.Paused;
                }
                WorkoutRecording.GetInstance.StopRecording();
                if (stopRMBelt)
                {
                    // Perturbation is stopped before the belt so it does not act on the belt stop.
                    MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.Stop(true);

                    MSRInterface.GetInstance.StopBelt(null);
                    // A referenced elevation system either goes to 0 or holds its grade, depending
                    // on RM_ResetElevationSystemAfterStopp_220.
                    if (ElevationSystem.Instance.HasElevationSystem && MSRInterface.GetInstance.ElevationSystemIsReferenced)
                    {
                        if (((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ResetElevationSystemAfterStopp_220)).Value)
                        {
                            MSRInterface.GetInstance.SetElevation(new ElevationValue(0), null);
                        }
                        else
                        {
                            MSRInterface.GetInstance.HoldElevation();
                        }
                    }

                    // Power is zeroed only when the belt is stopped; pausing without a belt stop
                    // keeps the last value.
                    this.SetCurrentPower(new PowerValue(0));
                }
            }
        }

        /// <summary>
        /// Stops the belt with no speed reduction
        /// </summary>
        public override void QuickStop()
        {
            // Takes no lock and stops neither perturbation nor power. It sets the belt speed to 0
            // at acceleration level 4 and holds the elevation.
            if (this.CurrentProfileState == ProfileState.Running
                    || this.CurrentProfileState == ProfileState.Frozen
                    || this.CurrentProfileState == ProfileState.FrozenNullSpeed)
            {
                this.CurrentProfileState = ProfileState.Paused;
            }
            WorkoutRecording.GetInstance.StopRecording();

            MSRInterface.GetInstance.SetSpeed(new SpeedValue(0, SpeedValue.UnitType.kmh),
                new AccelerationValue(4, AccelerationValue.AccelerationUnitEnum.Level));
            MSRInterface.GetInstance.HoldElevation();
        }

        /// <summary>
        /// Freezes the profile
        /// </summary>
        /// <param name="stopBelt">True if the belt should stop</param>
        public override void FreezeProfile(bool stopBelt)
        {
            // A freeze with a belt stop uses FrozenNullSpeed, which UnFreezeProfile can resume
            // from through a countdown.
            if (stopBelt)
            {
                this.CurrentProfileState = ProfileState.FrozenNullSpeed;
            }
            else
            {
                this.CurrentProfileState = ProfileState.Frozen;
            }

            if (stopBelt)
            {
                // The target speed is copied before it is set to 0 at the standard acceleration
                // level, so it survives the change.
                this.LastSpeedBeforeFreeze = MSRInterface.GetInstance.TargetSpeed.Copy();
                MSRInterface.GetInstance.SetSpeed(new SpeedValue(0, SpeedValue.UnitType.ms), ((OptionAcceleration)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248)).Value);
            }
            else
            {
                this.LastSpeedBeforeFreeze = null;
            }
        }

        /// <summary>
        /// Unfreezes the profile and goes on with the last speed setting
        /// </summary>
        /// <param name="continueWithLastSpeed">True if it should start immediateley with the last speed</param>
        public override void UnFreezeProfile(bool continueWithLastSpeed)
        {
            // Only frozen states return to Running; otherwise the state is left alone.
            if (this.CurrentProfileState == ProfileState.Frozen || this.CurrentProfileState == ProfileState.FrozenNullSpeed)
            {
                this.CurrentProfileState = ProfileState.Running;
            }

            // The belt speed is not set here. Subscribers of ShowCountdownAndStart receive a copy
            // of the saved speed, and the saved speed is cleared either way.
            if (continueWithLastSpeed && this.LastSpeedBeforeFreeze != null)
            {
                if (ShowCountdownAndStart != null)
                {
                    ShowCountdownAndStart.Invoke(this, new EventArgsShowAndStartCountdown(this.LastSpeedBeforeFreeze.Copy()));
                }
                this.LastSpeedBeforeFreeze = null;
            }
        }

        /// <summary>
        /// Goes to the next step of the profile
        /// </summary>
        public override void MoveToNextStep()
        {
            // On the last step, the profile is finished and paused with the belt stopped instead
            // of advancing.
            if (this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps.Count - 1 <=
                this.MyCurrentWorkoutInfo.CurrentProfileStepIndex)
            {
                this.MyCurrentWorkoutInfo.ProfileIsFinished = true;
                this.PauseProfile(true);
                return;
            }
            this.MyCurrentWorkoutInfo.CurrentProfileStepIndex++;
            this.SetStartValuesOfCurrentStep();

            if (this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[
                    this.MyCurrentWorkoutInfo.CurrentProfileStepIndex]
                is RMProfileStepStandard)
            {
                if (this.SecondsSkipped != null)
                {
                    this.SecondsSkipped(this, new SkippedSecondsEventArgs());
                }
            }

            // The new step's values are applied before the state switches to Running.
            // SetValuesForCurrentStep therefore runs from any non-stopped state.
            this.SetValuesForCurrentStep();
            if (this.CurrentProfileState != ProfileState.Running)
            {
                this.CurrentProfileState = ProfileState.Running;
            }
            if (this.ProfileStepChanged != null)
            {
                this.ProfileStepChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Goes to the previous profile step
        /// </summary>
        public override void MoveToPreviousStep()
        {
            // At the first step nothing happens. No event is raised and the values are not
            // reapplied.
            if (this.MyCurrentWorkoutInfo.CurrentProfileStepIndex == 0)
            {
                return;
            }
            this.MyCurrentWorkoutInfo.CurrentProfileStepIndex--;

            // SecondsSkipped fires when the new step is a standard one and is either the first
            // step or follows another standard step.
            if (this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[
                    this.MyCurrentWorkoutInfo.CurrentProfileStepIndex]
                is RMProfileStepStandard
                && this.MyCurrentWorkoutInfo.CurrentProfileStepIndex == 0)
            {
                if (this.SecondsSkipped != null)
                {
                    this.SecondsSkipped(this, new SkippedSecondsEventArgs());
                }
            }
            else if (this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[
                    this.MyCurrentWorkoutInfo.CurrentProfileStepIndex]
                        is RMProfileStepStandard
                    && this.MyCurrentWorkoutInfo.CurrentProfile.ProfileSteps[
                    this.MyCurrentWorkoutInfo.CurrentProfileStepIndex - 1]
                        is RMProfileStepStandard)
            {
                if (this.SecondsSkipped != null)
                {
                    this.SecondsSkipped(this, new SkippedSecondsEventArgs());
                }
            }

            this.SetValuesForCurrentStep();
            if (this.CurrentProfileState != ProfileState.Running)
            {
                this.CurrentProfileState = ProfileState.Running;
            }
            this.SetStartValuesOfCurrentStep();
            if (this.ProfileStepChanged != null)
            {
                this.ProfileStepChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Stops the profile
        /// Reset instead of stopping, so heart rate control is possible
        /// </summary>
        /// <param name="doSetNullPercent">True if the elevation should be reset to null percent</param>
        public override void StopProfile(bool doSetNullPercent, float? accel_ms, bool forceSetNullPercent = false)
        {
            // Runs outside the lock and before the state change: external-control permissions are
            // cleared and the trainings server session is logged out.
            ProtocolManagement.Instance.ClearActiveExternalControlAllowed();
            TrainingsServerManagement.GetInstance.Logout();

            lock (this)
            {
                // Setting Stopped here may also send the elevation to 0 through the
                // CurrentProfileState setter option.
                this.CurrentProfileState = ProfileState.Stopped;
                MCU_VI.Logic.Control.Treadmill.HighPerformance.Perturbation.Instance.Stop(true);

                MSRInterface.GetInstance.StopBelt(accel_ms);
                // The elevation goes to 0 here only when both flags are true and an elevation
                // system exists.
                if (doSetNullPercent)
                {
                    if (forceSetNullPercent && ElevationSystem.Instance.HasElevationSystem)
                    {
                        MSRInterface.GetInstance.SetElevation(new ElevationValue(0), null);
                    }
                }
                Logger.Instance.Log(Logger.LogLevel.LongTerm,
                    "Profile Stopped. Workout time: " + TimeValueConverter.FormatTime(this.MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun) + " " + TimeValueConverter.GetUnitStringForTime((uint)this.MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun));
            }

            // Clears the max heart rate through the static active control, which may be another
            // control than this one.
            BasicControl.GetInstance.SetMaxHeartRate(0, false);

            this.MyCurrentWorkoutInfo.StartOfRun = null;
            this.MyCurrentWorkoutInfo.StartOfCurrentProfile = null;
            this.IsInCoolDown = false;
            // Recording is stopped and saved before it is reset, so the run's records are kept.
            WorkoutRecording.GetInstance.StopRecording();
            WorkoutRecording.GetInstance.SaveRecords();
            WorkoutRecording.GetInstance.Reset();

            // All counters go back to zero and the mode to Idle, so the next StartProfile begins
            // from a clean state.
            this.MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun = 0;
            this.MyCurrentWorkoutInfo.CurrentProfileTimeSinceLastMainMenu = 0;
            this.MyCurrentWorkoutInfo.StartOfRun = null;
            this.MyCurrentWorkoutInfo.CurrentProfileTime = 0;
            this.MyCurrentWorkoutInfo.CurrentTimeinMainSteps = 0;
            this.MyCurrentWorkoutInfo.CurrentProfileStepIndex = 0;
            this.MyCurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep = 0;
            this.MyCurrentWorkoutInfo.StartAltitudeOfCurrentStep = 0;
            this.MyCurrentWorkoutInfo.ProfileIsFinished = false;
            this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep = 0;
            this.SetCurrentPower(new PowerValue(0));
            this.MyCurrentWorkoutInfo.StartDistanceOfCurrentStep = this.MyCurrentWorkoutInfo.DistanceLeftInRemainingProfileSteps = 0;
            this.MyCurrentWorkoutInfo.CurrentAltitudeDifference = new MCU_VI.Logic.BaseUnits.DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            MSRInterface.GetInstance.Height = 0;
            this.MyCurrentWorkoutInfo.CurrentAltitude = new MCU_VI.Logic.BaseUnits.DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            this.MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            MSRInterface.GetInstance.Distance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            this.MyCurrentWorkoutInfo.CurrentLadderSteps = 0;
            this.MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(0, EnergyValue.EnergyUnitEnum.kj);
            MSRInterface.GetInstance.CurrentEnergyConsumption = new EnergyValue(0);
            this.MyCurrentWorkoutInfo.MET = 0;
            this.CurrentWorkoutInfo.SetMode(ProfileMode.Idle);

            // With Basic_ResetWeightAndSexAfterRun_207 set, weight and sex return to their
            // defaults.
            if (((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ResetWeightAndSexAfterRun_207)).Value)
            {
                DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = new WeightValue(
                    ((OptionDouble)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DefaultWeight_205)).Value);
                // Selection index 0 is Female, 1 is Male, and any other index is Diverse.
                int itemSex = ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DefaultSex_206)).SelectedIndex;
                DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex = itemSex == 0 ?
                    DisplayOptionsManagement.UserData.Sex.Female : itemSex == 1 ?
                    DisplayOptionsManagement.UserData.Sex.Male : DisplayOptionsManagement.UserData.Sex.Diverse;
                // The user-data change is announced only when not in ParaControl.
                if (!OptionsManagement.GetInstance.IsParaControl(false))
                {
                    DisplayOptionsManagement.GetInstance.CurrentUserData.FireChanged();
                }
            }
        }

        /// <summary>
        /// Resets the current distance
        /// </summary>
        public override void ResetDistance()
        {
            // Both the profile distance and the interface's own distance go back to zero so they
            // stay in step.
            this.MyCurrentWorkoutInfo.CurrentDistance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            MSRInterface.GetInstance.Distance = new DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
        }

        /// <summary>
        /// Resets the current energy consumption
        /// </summary>
        public override void ResetEnergyConsumption()
        {
            // Both the profile energy and the interface's own energy value go back to zero.
            this.MyCurrentWorkoutInfo.EnergyConsumption = new EnergyValue(0);
            MSRInterface.GetInstance.CurrentEnergyConsumption = new EnergyValue(0);
        }

        public override double DistanceLeftInProfile
        {
            get
            {
                // Returns −1 when the distance to the next step is unknown. Otherwise it is that
                // distance plus the remaining distance steps: 150 m to go plus 500 m in later
                // steps gives 650 m.
                if (this.MyCurrentWorkoutInfo.DistanceToNextProfileStep == -1 || this.MyCurrentWorkoutInfo.DistanceLeftInRemainingProfileSteps < 0)
                {
                    return -1;
                }
                return this.MyCurrentWorkoutInfo.DistanceToNextProfileStep + this.MyCurrentWorkoutInfo.DistanceLeftInRemainingProfileSteps;
            }
        }

        /// <summary>
        /// Resets altitude, time, distance, energy and ladder steps but leaves the step index and
        /// profile state alone.
        /// </summary>
        public override void ResetCounterValues()
        {
            this.ResetAltitude();
            this.ResetTime();
            this.ResetDistance();
            this.ResetEnergyConsumption();
            this.MyCurrentWorkoutInfo.CurrentLadderSteps = 0;
        }

        /// <summary>
        /// Resets the current run time and its values
        /// </summary>
        public override void ResetTime()
        {
            // the profile time before is very important for calculation after
            this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep -= this.MyCurrentWorkoutInfo.CurrentProfileTime;
            // While StartSecondOfCurrentStep does not exceed the profile time, the subtraction
            // gives zero or less and the clamp sets it to 0. The current step's elapsed time then
            // restarts from zero along with the clock: 500 and 420 become 0.
            if (this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep < 0)
            {
                this.MyCurrentWorkoutInfo.StartSecondOfCurrentStep = 0;
            }
            this.MyCurrentWorkoutInfo.CurrentProfileTime = 0;
            this.MyCurrentWorkoutInfo.CurrentProfileTimeInThisRun = 0;
            this.MyCurrentWorkoutInfo.CurrentTimeinMainSteps = 0;
            MSRInterface.GetInstance.Time = 0;
        }

        /// <summary>
        /// Resets the altitude
        /// </summary>
        public override void ResetAltitude()
        {
            // Only the altitude difference and the interface height are cleared; CurrentAltitude
            // keeps its value.
            this.MyCurrentWorkoutInfo.CurrentAltitudeDifference = new MCU_VI.Logic.BaseUnits.DistanceValue(0, DistanceValue.DistanceUnitEnum.m);
            MSRInterface.GetInstance.Height = 0;
        }

        /// <summary>
        /// Resumes the profile and continues at the last speed value
        /// </summary>
        public override void ResumeProfile()
        {
            // Returns without changes while the belt is still stopping or errors exist. The
            // profile then stays paused.
            if (MSRInterface.GetInstance.WaitingForBeltStop)
            {
                //Avoid starting with wrong info while belt is stopping
                return;
            }
            if (ErrorManagement.GetInstance.CurrentErrors.Count > 0)
            {
                return;
            }

            // The step's speed and elevation are reapplied before switching to Running. The state
            // is still paused at that moment, so SetValuesForCurrentStep does not return early.
            this.SetValuesForCurrentStep();
            this.CurrentProfileState = ProfileState.Running;

            // A finished profile is replaced by the quick-start profile. Because the state is
            // already Running, StartProfile keeps the counters.
            if (this.MyCurrentWorkoutInfo.ProfileIsFinished)
            {
                this.StartProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill, ProfileMode.Quickstart, 0);
            }

            WorkoutRecording.GetInstance.StartRecording();
        }
        #endregion
    }
}
