/*
 * Sends speed and elevation commands from the drive controller to the hardware control service,
 * or, for elevation, to the hydraulic unit when that option is on. Each public command first
 * checks that a session is active and silently does nothing otherwise. It then makes the device
 * call, records the new drive or elevation state and raises NewTarget for listeners. The latest
 * acceleration is kept in AccelerationSpeedValue, and every write to it here is made under
 * LockLatestAccelerationValue. Any XDOPException from a device call is caught, logged and
 * registered as running-machine error E153 instead of propagating, so callers never see a device
 * failure as an exception.
 */
using System;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using XDOP.Core.Exception;
using XDOP.schemas_galdevia_org.service;

namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Main driver for the hardware
    /// </summary>
    public partial class MSRInterface : IMSRInterface
    {
        // Methods
        #region Private help methods
        /// <summary>
        /// Trys to communicate with hardware, resetting quickstop feedback.
        /// </summary>
        private void DoResetQuickStopFrozen()
        {
            try
            {
                // The attempt is logged at the short-term error level before the call, so every
                // reset appears in the error log even when it succeeds.
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Try set QuickstopFrozen ");
                // Unlike the public commands, both private helpers check the service for null;
                // with no service the call is skipped and no error is registered.
                if (MyInternalControlService != null)
                {
                    // Clearing the flag is a write to the control service and can throw
                    // XDOPException, which the catch below turns into E153.
                    MyInternalControlService.QuickStopFrozen = false;
                }
            }
            catch (XDOPException)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Reset QuickStopFrozen failed");
                // The failure is recorded but not rethrown, so the caller carries on as if the
                // reset had been sent.
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }
        /// <summary>
        /// Trys to communicate with hardware, set the run and elevation led feedbacks.
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        private void DoSetFeedBackLines(bool v1, bool v2)
        {
            try
            {
                // Both flag values are logged so a later failure can be matched to the request.
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Try set Feedbacklines " + v1 + ", " +v2);
                if(MyInternalControlService != null)
                {
                    // The two flags are passed through unchanged, in the order received.
                    MyInternalControlService.SetFeedBackLines(v1, v2);
                }
            }
            catch (XDOPException)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Feedbacklines failed");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);

            }
        }

        #endregion

        #region Interface implemention
        /// <summary>
        /// Trys to communicate with hardware, sets the drive target speed. Whether these speed/acceleration combination is allowed is not checked.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="acceleration"></param>
        public void DoSetSpeed(SpeedValue target, AccelerationValue acceleration)
        {
            // Ignore if session is not active
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;

            // Because the state change and NewTarget come after the device call inside the try, a
            // failed call skips both.
            try
            {
                // The acceleration is stored before the device call, so it stays updated even if
                // SetSpeed throws. The caller's instance itself is stored, whereas
                // SetSpeedImmediatly stores acceleration.Copy().
                lock (LockLatestAccelerationValue)
                {
                    AccelerationSpeedValue = acceleration;
                }

                // Speed goes to the device in m/s rounded to five decimals, e.g. 1.2345678 becomes
                // 1.23457, and acceleration in the Exact unit, both narrowed to float; neither is
                // checked against limits here.
                MyInternalControlService.SetSpeed((float)Math.Round(target.GetValue(SpeedValue.UnitType.ms), 5), (float)(acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact)));
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set speed: " + target.GetValueString(SpeedValue.UnitType.kmh) + " km/h, acceleration: " + acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact).ToString("N2") + " m/s²");
                // Drive state becomes TargetValue only after the device accepted the command.
                CurrentDriveState.SetState(SystemStateEnum.TargetValue);
                // Only speed and acceleration are filled in; both elevation slots of the event are
                // null.
                NewTarget?.Invoke(this, new NewTargetEventArgs(target,acceleration,null,null));
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set speed (" + target.GetValueString(SpeedValue.UnitType.kmh) + " km/h, acceleration: " + acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact).ToString("N2") + " m/s²) failed: " + ex.Message);
                // Callers get no sign of failure apart from E153 and the log line, since nothing
                // is rethrown.
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }

        /// <summary>
        /// Trys to communicate with hardware, sets the Motor speed immediatly.One does
        /// not need to wait for feedback of the belt. Whether these speed/acceleration combination is allowed is not checked.
        ///  This command can be used for the test modus and for the direct control with the quickstop.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="acceleration"></param>
        public void SetSpeedImmediatly(SpeedValue target, AccelerationValue acceleration)
        {

            // Unlike DoSetSpeed, this command is dropped while WaitingForBeltStop is set, and that
            // check comes before the session check.
            if (WaitingForBeltStop)
                return;

            // Ignore if session is not active
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;

            try
            {
                lock (LockLatestAccelerationValue)
                {
                    // A copy is stored here, so the kept value is a separate instance from the one
                    // the caller passed.
                    AccelerationSpeedValue = acceleration.Copy();
                }
                // Speed is rounded to three decimals here rather than five, e.g. 1.2345678 m/s is
                // sent as 1.235.
                MyInternalControlService.SetSpeed((float)Math.Round(target.GetValue(SpeedValue.UnitType.ms),3), (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact));
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set speed immediatly: " + target.GetValueString(SpeedValue.UnitType.kmh) + " km/h, acceleration: " + acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact).ToString("N2") + " m/s²");
                CurrentDriveState.SetState(SystemStateEnum.TargetValue);
                NewTarget?.Invoke(this, new NewTargetEventArgs(target, acceleration, null, null));
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set speed immediatly (" + target.GetValueString(SpeedValue.UnitType.kmh) + " km/h, acceleration: " + acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact).ToString("N2") + " m/s²) failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }
        /// <summary>
        /// Trys to communicate with hardware, set the elevation to the target value -> Hydraulic system
        /// </summary>
        /// <param name="target"></param>
        /// <param name="speed"></param>
        public void DoSetElevation(ElevationValue target, ElevationSpeed speed)
        {
            // Ignore if session is not active
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;

            try
            {
                // The hydraulic option chooses the device: the hydraulic unit takes a grade plus a
                // speed in degrees per second, while the control service takes a percent only, so
                // speed has no effect on the device in the non-hydraulic path.
                if (OptionsManagement.GetInstance.UseHydraulic)
                {
                 
                    // The value sent is read from LastElevationValueSet, not from target; target
                    // goes only to NewTarget and the log, so LastElevationValueSet must already
                    // hold the wanted elevation before this call.
                    Service.Hydraulic.HydraulicCommunication.Instance.SetGrade(LastElevationValueSet.Elevation.GetValue(ElevationValue.ElevationUnitEnum.grade), speed.SpeedinGpS);
                    
                    NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, target, speed));

                }
                else
                {
                    MyInternalControlService.SetElevation((float)LastElevationValueSet.Elevation.GetValue(ElevationValue.ElevationUnitEnum.Percent));
                    NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, target, speed));

                }
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set elevation: " + target.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + " %, elevation speed: " + speed.SpeedinGpS.ToString("N2") + " °/s");

                // Elevation state is set after both branches, so a failure in either branch leaves
                // it unchanged.
                CurrentElevationState.SetState(SystemStateEnum.TargetValue);
               
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set elevation (" + target.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + " %, elevation speed: " + speed.SpeedinGpS.ToString("N2") + " °/s) failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }
        /// <summary>
        /// Trys to communicate with hardware, paraelle works with real devices.
        /// </summary>
        /// <param name="target"></param>
        public void DoSetElevationRAW(uint target)
        {
            // Ignore if session is not active
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;

            try
            {
                // The stored target is updated before the device call, so it keeps the new
                // increments even if SetElevationIncrements throws.
                LastElevationValueSet.Set(target);
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "New target elevation RAW: " + target.ToString() + " increments");
                // TargetElevationChanged is raised before the device is told, so its listeners get
                // the new target even when the device call below fails, whereas NewTarget is
                // raised only after success.
                if (TargetElevationChanged != null)
                {
                    TargetElevationChanged(this, new ElevationValueEventArgs(LastElevationValueSet.Elevation));
                }
                MyInternalControlService.SetElevationIncrements(target);
                // NewTarget carries the target as an elevation angle converted from increments by
                // ElevationSystem, not the raw count.
                NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, new ElevationValue(ElevationSystem.Instance.GetElevationAngle(target)), null));

                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set elevation RAW: " + target.ToString() + " increments");
                CurrentElevationState.SetState(SystemStateEnum.TargetValue);
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set elevation RAW (" + target.ToString() + " increments failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }
        /// <summary>
        /// Trys to communicate with hardware, increments the speed with the given maximum acceleration
        /// </summary>
        /// <param name="acceleration"></param>
        public void DoIncrementSpeed(AccelerationValue acceleration)
        {
            // Ignore if session is not active
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;

            try
            {
                // The running direction decides where the ramp ends: forward ramps up to the
                // configured maximum speed, reverse ramps toward 0 m/s.
                if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    float target;
                    // While the current profile is marked Perturbation,
                    // MaxSpeedWithPerturbationLimit is the end point instead of MaxSpeed; a null
                    // CurrentProfile falls through to MaxSpeed.
                    if (RMControl.GetInstance.CurrentProfile != null && RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation)
                    {
                        target = (float)OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.GetValue(SpeedValue.UnitType.ms);
                    }
                    else
                    {
                        target = (float)OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms);
                    }
                    // The acceleration is narrowed to float once, and that same value is both sent
                    // and stored, so the stored acceleration matches what the device received.
                    float actualAcc = (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact);
                    MyInternalControlService.SetSpeed(target, actualAcc);

                    // Here the stored value is a new AccelerationValue built from the float and is
                    // written after the device call, so a failed call leaves the previous value in
                    // place.
                    lock (LockLatestAccelerationValue)
                    {
                        AccelerationSpeedValue = new AccelerationValue(actualAcc);
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Increment speed (forward): " + target.ToString() + " m/s, acceleration: " + actualAcc.ToString() + " m/s²");

                    // The drive state is Incrementing rather than TargetValue, which separates
                    // this open-ended ramp from a set target.
                    CurrentDriveState.SetState(SystemStateEnum.Incrementing);
                    // The event reports the end point of the ramp as the speed target, e.g.
                    // MaxSpeed in m/s when running forward.
                    NewTarget?.Invoke(this, new NewTargetEventArgs(new SpeedValue(target, SpeedValue.UnitType.ms), acceleration, null, null));

                }
                else
                {
                    // In reverse, incrementing means a target of 0 m/s.
                    float target =  0;
                    float actualAcc = (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact);
                    MyInternalControlService.SetSpeed(target, actualAcc);

                    lock (LockLatestAccelerationValue)
                    {
                        AccelerationSpeedValue = new AccelerationValue(actualAcc);
                    }

                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Increment speed (reverse: " + target.ToString() + " m/s, acceleration: " + actualAcc.ToString() + " m/s²");

                    CurrentDriveState.SetState(SystemStateEnum.Incrementing);
                    NewTarget?.Invoke(this, new NewTargetEventArgs(new SpeedValue(target,SpeedValue.UnitType.ms), acceleration, null, null));
                }
                
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Increment speed failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }
        /// <summary>
        /// Trys to communicateWith hardware, decrements the speed with maximum acceleration
        /// </summary>
        /// <param name="acceleration"></param>
        public void DoDecrementSpeed(AccelerationValue acceleration)
        {
            // Ignore if session is not active
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;

            try
            {
                // Mirror of DoIncrementSpeed: forward decrements toward 0 m/s, reverse toward the
                // configured MinSpeed.
                if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    float actualAcc = (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact);
                    MyInternalControlService.SetSpeed(0, actualAcc);

                    lock (LockLatestAccelerationValue)
                    {
                        AccelerationSpeedValue =new AccelerationValue(actualAcc);
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Decrement speed (forward): 0 m/s, acceleration: " + actualAcc.ToString("N2") + " m/s²");

                    CurrentDriveState.SetState(SystemStateEnum.Decrementing);

                    NewTarget?.Invoke(this, new NewTargetEventArgs(new SpeedValue(0,SpeedValue.UnitType.ms), acceleration, null, null));
                }
                else
                {
                    // MinSpeed is the end point in reverse, and the event below passes the
                    // MinSpeed object itself rather than a new SpeedValue built from this float.
                    float target = (float)OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms);
                    float actualAcc = (float)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Exact);
                    MyInternalControlService.SetSpeed(target, actualAcc);
                    lock (LockLatestAccelerationValue)
                    {
                        AccelerationSpeedValue = new AccelerationValue(actualAcc);
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Increment speed (forward): " + target.ToString() + " m/s, acceleration: " + actualAcc.ToString("N2") + " m/s²");

                    // Drive state is Decrementing in both directions.
                    CurrentDriveState.SetState(SystemStateEnum.Decrementing);
                    NewTarget?.Invoke(this, new NewTargetEventArgs(OptionsManagement.GetInstance.MinSpeed, acceleration, null, null));

                }

               
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Decrement speed failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }
        /// <summary>
        /// Trys to communicate with hardware, holds the speed
        /// </summary>
        public void DoHoldSpeed()
        {
            // As in SetSpeedImmediatly, holding is ignored while waiting for the belt to stop.
            if (WaitingForBeltStop)
                return;

            // Ignore if session is not active
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;

            try
            {
                // No speed value is sent from here; the hold command carries no arguments.
                MyInternalControlService.HoldSpeed();
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hold speed");

                CurrentDriveState.SetState(SystemStateEnum.TargetValue);
                // The event reports the last measured speed MyActualSpeed as the target with no
                // acceleration, and passes true as the extra final argument, which only this
                // command sets in this file.
                NewTarget?.Invoke(this, new NewTargetEventArgs(MyActualSpeed, null, null, null,true));
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Hold speed failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                // Unlike the other commands, the drive state is set to TargetValue even when the
                // hold fails, so a failed hold does not leave the state at Incrementing or
                // Decrementing.
                CurrentDriveState.SetState(SystemStateEnum.TargetValue);
            }
        }
        /// <summary>
        /// Trys to communicate with hardware, increments the elevation with the given elevation speed
        /// </summary>
        /// <param name="elevationSpeed"></param>
        public void DoIncrementElevation(ElevationSpeed elevationSpeed)
        {
            // Ignore if session is not active
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;

            // A null speed is replaced by the configured default elevation speed before anything
            // else, so the log lines below never dereference null.
            if (elevationSpeed == null)
            {
                elevationSpeed = new ElevationSpeed(OptionsManagement.GetInstance.GetOptionDoubleValue(OptionsManagement.AvailableOptions.RM_DefaultElevationSpeed_221));
            }

            try
            {
                // The state is set before any device call, so it stays Incrementing if the call
                // throws.
                CurrentElevationState.SetState(SystemStateEnum.Incrementing);
                // TargetElevation is read through GetOption with an OptionElevation cast, while
                // DoDecrementElevation uses the MinElevation property; each sets it to the end of
                // travel in its direction.
                TargetElevation = ((OptionElevation)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).Value;
                // In hydraulic mode the target is MaxElevation with the given speed, sent in one
                // call.
                if (OptionsManagement.GetInstance.UseHydraulic)
                {
                    SetElevation(OptionsManagement.GetInstance.MaxElevation, elevationSpeed);
                    NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, OptionsManagement.GetInstance.MaxElevation, null));


                }
                else
                {
                    // Without a reference the service is only told to move up; once referenced, an
                    // absolute percent from LastElevationValueSet is sent instead, and
                    // elevationSpeed is not passed in either case.
                    if (CurrentElevationSystemState != ElevationSystemState.Referenced)
                        MyInternalControlService.ElevationUp();
                    else MyInternalControlService.SetElevation((float)LastElevationValueSet.Elevation.GetValue(ElevationValue.ElevationUnitEnum.Percent));
                    // In this branch the event reports the stored last elevation, not
                    // MaxElevation.
                    NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, LastElevationValueSet.Elevation, null));
                }

                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Increment elevation: " + elevationSpeed.SpeedinGpS.ToString("N2") + " m/s²");
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Increment elevation (" + elevationSpeed.SpeedinGpS.ToString("N2") + " m/s²) failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }
        /// <summary>
        /// Trys to communicate with hardware, decrements the elevation with the given elevation speed
        /// </summary>
        /// <param name="elevationSpeed"></param>
        public void DoDecrementElevation(ElevationSpeed elevationSpeed)
        {
            // Ignore if session is not active
            if (PrivateCurrentSessionState != SessionStateEnum.InSession)
                return;

            // As in DoIncrementElevation, a null speed falls back to the default option value.
            if (elevationSpeed == null)
            {
                elevationSpeed = new ElevationSpeed(OptionsManagement.GetInstance.GetOptionDoubleValue(OptionsManagement.AvailableOptions.RM_DefaultElevationSpeed_221));
            }

            try
            {
                // The state is set before the device call, so a failure leaves it at Decrementing.
                CurrentElevationState.SetState(SystemStateEnum.Decrementing);
                // TargetElevation becomes the lower end of travel, MinElevation.
                TargetElevation = OptionsManagement.GetInstance.MinElevation;
                if (OptionsManagement.GetInstance.UseHydraulic)
                {
                    SetElevation(OptionsManagement.GetInstance.MinElevation, elevationSpeed);
                    NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, OptionsManagement.GetInstance.MinElevation, null));


                }
                else
                {
                    // Unreferenced systems get a plain down command; referenced ones get the
                    // stored absolute percent, as in DoIncrementElevation.
                    if (CurrentElevationSystemState != ElevationSystemState.Referenced)
                        MyInternalControlService.ElevationDown();
                    else MyInternalControlService.SetElevation((float)LastElevationValueSet.Elevation.GetValue(ElevationValue.ElevationUnitEnum.Percent));
                    NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, LastElevationValueSet.Elevation, null));

                }
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Decrement elevation: " + elevationSpeed.SpeedinGpS.ToString("N2") + " m/s²");
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Decrement elevation (" + elevationSpeed.SpeedinGpS.ToString("N2") + " m/s²) failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }

        #endregion

    }
}
