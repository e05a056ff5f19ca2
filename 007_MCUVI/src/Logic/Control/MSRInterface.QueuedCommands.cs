/*
 * Sends treadmill commands to the MSR device: speed, belt stop, elevation, referencing, beep,
 * options and device teardown. Some commands run at once through MyInternalControlService; the Do…
 * methods catch XDOPException and report error E153 instead of throwing. Others are queued as
 * XDOPAction entries in MyActions under its lock, and Monitor.Pulse wakes a waiting consumer.
 * SetElevation can instead park a target that is almost the same as the current one in
 * SetElevationActionToWait. Speed commands are ignored while WaitingForBeltStop is set by
 * DoStopBelt, and GetLogMessages polls the device log on its own thread until DisposeDevice sets
 * Abort.
 */
using System;
using System.Linq;
using System.Threading;
using XDOP.quasano_com.device;
using static MCU_VI.Logic.Service.OptionsManagement;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using XDOP.Core.Exception;

namespace MCU_VI.Logic.Control
{
    #region public classes
    public partial class MSRInterface : IMSRInterface
    {
        #region public methods        
        /// <summary>
        /// run hold elevation
        /// </summary>
        public void DoHoldElevation()
        {
            // sanity check
            if (this.PrivateCurrentSessionState != SessionStateEnum.InSession)
            {
                // Outside a session the hold is dropped silently: nothing is logged and no error
                // is added.
                return;
            }

            // Only XDOPException is caught below; any other exception from the hydraulic or
            // control service call reaches the caller.
            try
            {
                // Replaces any parked SETELEVATION action from SetElevation with a NONE action, so
                // a deferred target is not kept after the hold.
                this.SetElevationActionToWait = new XDOPAction(XDOPActionEnum.NONE, null);
                if (OptionsManagement.GetInstance.UseHydraulic)
                {
                    // On hydraulic machines the held grade reported by the hydraulic side becomes
                    // the new TargetElevation, in grade units. On the other path TargetElevation
                    // is left as it was.
                    TargetElevation = new ElevationValue(Service.Hydraulic.HydraulicCommunication.Instance.HoldGrade(), ElevationValue.ElevationUnitEnum.grade);
                }
                else
                {
                    MyInternalControlService.HoldElevation();
                }
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Hold elevation");
                // The elevation state is marked TargetValue only after the hold call returned
                // without an exception.
                this.CurrentElevationState.SetState(SystemStateEnum.TargetValue);
                // The event carries only the actual elevation grade and the true flag; the other
                // arguments are null, so handlers must accept nulls.
                NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, this.MyActualElevationGrade, null, true));

                return;
            }
            catch (XDOPException)
            {
                // A failed hold leaves the elevation state and any cleared parked action as they
                // are, and only logs and adds E153.
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Hold elevation failed");
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }

        /// <summary>
        /// do start elevation referencing
        /// </summary>
        public void DoStartElevationReference()
        {
            // sanity check
            if (this.PrivateCurrentSessionState != SessionStateEnum.InSession)
            {
                // Referencing is not started outside a session, and nothing is reported.
                return;
            }

            try
            {
                // call referenceing
                MyInternalControlService.StartElevationReference();
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start elevation reference");
            }
            catch (XDOPException exc)
            {
                // Error code 605 is treated as success: the system counts as referenced and no
                // error is added. This matters because SetElevationRAW ignores requests until the
                // state is Referenced.
                if (exc.ErrorCode.Code == 605)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Elevation system already referenced: " + exc.Message);
                    this.CurrentElevationSystemState = ElevationSystemState.Referenced;
                }
                else
                {
                    // Every other XDOPException code is logged as a failure and adds E153.
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Start elevation reference failed: " + exc.Message);
                    MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153);
                }
            }
        }

        /// <summary>
        /// do abort elevation referenceing
        /// </summary>
        public void DoAbortElevationReference()
        {
            // sanity check
            if (this.PrivateCurrentSessionState != SessionStateEnum.InSession)
            {
                // Outside a session the abort is dropped silently.
                return;
            }

            try
            {
                // Logged before the call, so the entry appears even when the abort fails.
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Abort elevation reference");

                // call abort referencing
                MyInternalControlService.AbortElevationReference();
            }
            catch (XDOPException exc)
            {
                // error when no referencing is active or no connection
                if (exc is DeviceErrorException devexcP && exc.ErrorCode != null && devexcP.DeviceErrorCode != 460)
                {
                    // E153 is added only for a DeviceErrorException with a non-null ErrorCode
                    // whose device code is not 460.
                    MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153);
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Abort elevation reference failed.");
                }
                else
                {
                    // Reached for code 460, for a null ErrorCode and for any XDOPException that is
                    // not a DeviceErrorException; these only log that no referencing was active.
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Abort elevation reference no referencing active.");
                }
            }
        }

        /// <summary>
        /// if stoped and stop command was given is true unitl stop was detected
        /// </summary>
        public bool WaitingForBeltStop
        {
            // Reading this property has a side effect: the flag is cleared here, and only here,
            // once ActualSpeed is exactly 0.0. A stop from 3 m/s keeps the flag set, so speed
            // commands stay ignored until a read sees standstill.
            get
            {
                // reset waiting
                if (this.ActualSpeed.Value == 0.0)
                {
                    this.MyWaitingForBeltStop = false;
                }

                return this.MyWaitingForBeltStop;
            }
        }

        /// <summary>
        /// current force indicator state
        /// </summary>
        public FIState CurrentFIState
        {
            get
            {
                return MyFiState;
            }
            // Every assignment logs and raises FIStateChanged, even when the new value equals the
            // old one.
            set
            {
                MyFiState = value;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Fi state: " + value.ToString());
                this.FIStateChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// stop belt as fast as possible
        /// </summary>
        /// <param name="quickstop"></param>
        public void DoStopBelt(bool quickstop, float? acceleration_ms)
        {
            // Only XDOPException is caught. Any other failure, such as one while reading an
            // option, goes to the caller.
            try
            {
                // set waiting flag
                if (this.ActualSpeed.Value > 0.0)
                {
                    // The flag is set only when the belt is moving with a positive speed. At zero
                    // or negative speed it keeps its current value.
                    this.MyWaitingForBeltStop = true;
                }

                float accel_floatvalue;

                // fixed acceleration for device type 3
                if (OptionsManagement.GetInstance.GetDeviceTypeOption() == 3 && MSRInterface.GetInstance is MSRInterface)
                {
                    // With device type option 3 and a GetInstance that is an MSRInterface, this
                    // fixed rate is used, and any acceleration_ms argument is ignored.
                    accel_floatvalue = 1.735f;
                }
                else
                {
                    if (acceleration_ms.HasValue)
                    {
                        // An explicit caller value is used unchanged, without clamping to
                        // MaxAcceleration.
                        accel_floatvalue = acceleration_ms.Value;
                    }
                    else
                    {
                        // Without an argument the rate is the maximum speed in m/s divided by the
                        // stop time option. For example, 5 m/s and a stop time of 2 give 2.5 m/s²;
                        // the division is done in float.
                        accel_floatvalue = (float)((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed))).Value.GetValue(SpeedValue.UnitType.ms) / OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_StopTime_241);
                    }
                }


                // The stop is sent first. If it throws, AccelerationSpeedValue and the drive state
                // below are not updated.
                MyInternalControlService.Stop(accel_floatvalue);
                // The lock LockLatestAccelerationValue guards AccelerationSpeedValue against
                // concurrent readers of the latest acceleration.
                lock (LockLatestAccelerationValue)
                {
                    this.AccelerationSpeedValue = new AccelerationValue(accel_floatvalue);
                }

                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Stop belt with accel: " + accel_floatvalue.ToString("N4") + " m/s²");
                // Setting the drive state to TargetValue marks that a stop target was sent.
                this.CurrentDriveState.SetState(SystemStateEnum.TargetValue);
                return;
            }
            catch (XDOPException exc)
            {
                // A failed stop leaves MyWaitingForBeltStop as set above, so speed commands stay
                // blocked until standstill is read.
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Stop belt failed: " + exc.Message);
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153);
            }
        }

        /// <summary>
        /// trying to beep with mcu
        /// </summary>
        /// <param name="s1_100">n*10 in ms</param>
        public void DoBeep(int s1_100)
        {
            // The value is reduced modulo 255 to fit a byte: 300 becomes 45 and 255 becomes 0.
            // This is done outside the try, so the cast itself is not covered by the handlers.
            byte beeptime = (byte)(s1_100 % 255);
            try
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Beep " + beeptime);
                MyInternalControlService.Beep(beeptime);
            }
            catch (XDOPException exc)
            {
                // Both handlers log the same way and add E153, so a failed beep never reaches the
                // caller.
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Beep (" + exc.Message + ") failed: " + exc.Message);
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153);
            }
            catch (Exception exc)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Beep (" + exc.Message + ") failed: " + exc.Message);
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E153);
            }
        }

        /// <summary>
        /// dispose/release the com stack
        /// </summary>
        /// <param name="freeDevice"></param>
        public void DisposeDevice(bool freeDevice, bool addE160)
        {
            // stop device, disconnect everything
            try
            {
                // If the device is still online, the session is stopped first, so teardown starts
                // from a closed session.
                if (MyMSRDevice != null)
                {
                    if (MyMSRDevice.ConnectionStatus != null)
                    {
                        // save the last connectionStatus
                        var savedState = MyMSRDevice.ConnectionStatus.Status;

                        // session not closed before
                        if (savedState == XDOP.Core.ConnectionStatus.ConnectionStatusFlag.Online)
                        {
                            this.StopSession();
                        }
                    }
                }

                // end log thread and write exit messange to system log
                this.Abort = true;

                // close hydraulic connection
                try
                {
                    // Any exception from closing the hydraulic link is swallowed, so teardown goes
                    // on when that side is not running.
                    Service.Hydraulic.HydraulicCommunication.Instance.Close();
                }
                catch (Exception)
                {
                    // calc can be not running
                }

                // save device instance
                IDInternalMCU6_1 d = MyMSRDevice;

                // free device when wanted
                if (freeDevice)
                {
                    // With freeDevice false, MyMSRDevice keeps pointing to the device, which is
                    // still disposed below.
                    MyMSRDevice = null;
                }

                // With no device, no dispose, no ConnectionChanged event and no session state
                // change take place. The task and thread waits below still run.
                if (d != null)
                {
                    // dispose device and free things
                    d.DisposeDevice();
                    // Setting MyInternalControlService to null is why GetLogMessages checks it for
                    // null before each log read.
                    this.MyInternalControlService = null;

                    // send event
                    if (this.ConnectionChanged != null)
                    {
                        // Subscribers are told the connection is gone, before the session state is
                        // reset to Unknown.
                        this.ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                    }

                    // session was stopped
                    PrivateCurrentSessionState = SessionStateEnum.Unknown;
                }
                try
                {
                    // Waits up to 2 s for the worker task. Any exception from the wait, including
                    // one from a faulted task, is ignored.
                    this.MyDoThingsTask.Wait(2000);
                }
                catch(Exception) { }

                try
                {
                    // Waits up to 2 s for the log thread. GetLogMessages leaves its loop after
                    // seeing Abort set above, then clears ThreadLog.
                    ThreadLog?.Join(2000);
                }
                catch (Exception) { }

                

            }
            catch (Exception exc)
            {
                // Any exception from the teardown is logged with its stack trace and not rethrown,
                // so the caller always continues.
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "msr dispose exception: " + exc.Message + exc.StackTrace);
            }
            // This is logged whether or not the teardown threw.
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "msr dispose device done");

            // E160 is raised after teardown only when the caller asks for it and the para-control
            // option is on, even if teardown failed.
            if (addE160 && OptionsManagement.GetInstance.IsParaControl())
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", -1.0);
            }
        }

        /// <summary>
        /// dosetMSROption
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetMSROption(string name, string value)
        {
            // While offline the option is dropped without queuing or logging.
            if (!IsOnline)
            {
                return;
            }
            // add to queue
            lock (MyActions)
            {
                // The option is queued as a name/value pair, in this order, in the action's
                // argument array.
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETMSROPTION, new object[] { name, value }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// sets the target elevation in raw inc value
        /// </summary>
        /// <param name="targetIncrements"></param>
        public void SetElevationRAW(uint targetIncrements)
        {
            // Elevator type selection 0 turns off raw elevation requests, which are then ignored.
            if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.RM_ElevatorType_123) == 0)
            {
                return;
            }

            // ignore requests when no elevation setup ready
            if (this.CurrentElevationSystemState != ElevationSystemState.Referenced)
            {
                // Unlike SetElevation, an unreferenced system makes this return silently instead
                // of throwing.
                return;
            }

            // sanity check
            if (this.PrivateCurrentSessionState != SessionStateEnum.InSession)
            {
                // The session check comes last, so every gate here returns silently in the same
                // way.
                return;
            }

            lock (MyActions)
            {
                // The increment count is queued without range checks against Min/MaxElevation.
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETELEVATIONRAW, new object[] { targetIncrements }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// sets the target elevation in percent
        /// </summary>
        public void SetElevation(ElevationValue target, ElevationSpeed speed)
        {
            // With elevator type selection 0, elevation requests are dropped before any
            // validation, so out-of-range values do not throw either.
            if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.RM_ElevatorType_123) == 0)
            {
                return;
            }

            // The range checks run before the session check, so an out-of-range target throws even
            // outside a session.
            if (target > OptionsManagement.GetInstance.MaxElevation)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Elevation was out of max. range " + target.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + " %");

                throw new System.ArgumentOutOfRangeException("Elevation value out of range!");
            }

            if (target < OptionsManagement.GetInstance.MinElevation)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Elevation was out of min. range " + target.GetValueString(ElevationValue.ElevationUnitEnum.Percent, 2) + " %");

                throw new System.ArgumentOutOfRangeException("Elevation value out of range!");
            }

            // ignore requests when no elevation setup ready
            if (this.CurrentElevationSystemState != ElevationSystemState.Referenced &&

                ElevationSystem.Instance.HasElevationSystem &&
                target.GetValue(ElevationValue.ElevationUnitEnum.Percent) != 0)
            {
                // Only targets other than 0% are refused on an unreferenced system that has
                // elevation hardware; a 0% target passes this check.
                throw new System.ArgumentException("elevation system not referenced yet");
            }

            // sanity check
            if (this.PrivateCurrentSessionState != SessionStateEnum.InSession)
            {
                // A valid request outside a session is dropped silently, after validation has
                // already passed.
                return;
            }

            // set default value
            if (speed == null)
            {
                // A null speed is replaced by the default elevation speed option.
                speed = new ElevationSpeed(OptionsManagement.GetInstance.GetOptionDoubleValue(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.RM_DefaultElevationSpeed_221));
            }

            // in old version the speed was never set so make it 0 here, set default value
            if (speed.SpeedinGpS == 0.0)
            {
                // A speed of exactly 0 grade per second is replaced by the same default.
                speed = new ElevationSpeed(OptionsManagement.GetInstance.GetOptionDoubleValue(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.RM_DefaultElevationSpeed_221));
            }

            // A target within 0.1 of the current target, with the difference rounded to one
            // decimal, is parked as the deferred action instead of being queued. This happens only
            // when the elevator is stopped or the hydraulic is not positioning. Example: 5.04 against
            // 5.00 rounds to 0.0 and is parked; 5.20 against 5.00 gives 0.2 and is queued.
            if (Math.Abs(Math.Round(this.TargetElevation.GetValueForCurrentUnit() - target.GetValueForCurrentUnit(), 1)) <= 0.1)
            {
                // Parking happens only when the elevator is stopped, or when the hydraulic is in
                // use and not positioning; otherwise the near-equal target is still queued.
                if (ElevatorState == ElevatorStateEnum.STOPPED ||
                    (OptionsManagement.GetInstance.UseHydraulic && !Service.Hydraulic.HydraulicCommunication.Instance.HydraulicIsActivePositioning))
                {
                    lock (LockObjectSetElevationWaitMessage)
                    {
                        // TargetElevation and the parked action are changed together under this
                        // lock. Pulse wakes a thread that waits on the same lock object for a
                        // parked action.
                        this.TargetElevation = target;
                        this.SetElevationActionToWait = new XDOPAction(XDOPActionEnum.SETELEVATION, new object[] { target, speed });
                        Monitor.Pulse(LockObjectSetElevationWaitMessage);
                    }
                }
                else
                {
                    // Queued because the elevator is moving and no idle hydraulic allows parking.
                    this.AddSetElevationToActions(target, speed);
                }
            }
            else
            {
                // A target more than 0.1 away from the current one is always queued.
                this.AddSetElevationToActions(target, speed);
            }
        }

        /// <summary>
        /// Clears any parked target, removes the queued SETELEVATION actions counted in
        /// CountSetElevationinActionsQueue and queues the new one, so only the latest queued target
        /// is sent. Example: [SETSPEED, SETELEVATION, BEEP, SETELEVATION] with a count of 2 becomes
        /// [SETSPEED, BEEP] plus the new SETELEVATION, with a count of 1.
        /// </summary>
        private void AddSetElevationToActions(ElevationValue target, ElevationSpeed speed)
        {
            // Clearing the parked action keeps a deferred target from being sent after this newer
            // queued one.
            lock (LockObjectSetElevationWaitMessage)
            {
                this.SetElevationActionToWait = new XDOPAction(XDOPActionEnum.NONE, null);
            }

            // add to queue
            lock (MyActions)
            {
                // remove all older set elevationrequests
                if (CountSetElevationinActionsQueue > 0)
                {
                    // The scan stops once the counter reaches 0, so it relies on the counter
                    // matching the number of queued SETELEVATION entries.
                    for (int i = 0; i < MyActions.Count; i++)
                    {
                        if (MyActions[i].Action == XDOPActionEnum.SETELEVATION)
                        {
                            // RemoveAt shifts the later items down by one; the --i below makes the
                            // loop recheck the same index.
                            MyActions.RemoveAt(i);
                            --CountSetElevationinActionsQueue;
                            if (CountSetElevationinActionsQueue == 0)
                            {
                                break;
                            }
                            --i;
                        }
                    }
                }

                // add request
                this.TargetElevation = target;
                // The new target is queued only after older SETELEVATION entries are removed. The
                // counter is raised so the next call can find and remove this entry.
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETELEVATION, new object[] { target, speed }));
                ++CountSetElevationinActionsQueue;
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// sets the target speed
        /// </summary>
        public void SetSpeed(SpeedValue target, AccelerationValue acceleration)
        {
            // ignore speed commandos when waiting for stop
            if (this.WaitingForBeltStop)
            {
                // Reading WaitingForBeltStop may itself clear the flag when the belt has reached 0
                // speed.
                return;
            }

            // trainings mode
            if (OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                // max speed 
                if (target > OptionsManagement.GetInstance.MaxSpeed)
                {
                    // In forward running the allowed range is 0 to MaxSpeed km/h; values outside
                    // it are logged and throw.
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of max range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h, max was: " + MCU_VI.Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");

                    throw new System.ArgumentOutOfRangeException("Speed value out of range!");
                }

                // min speed is 0
                if (target.GetValue(SpeedValue.UnitType.kmh) < 0.0)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of min range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");

                    throw new System.ArgumentOutOfRangeException("Speed value out of range!");
                }
            }

            // shuttle mode
            else
            {
                // max speed 
                if (target < OptionsManagement.GetInstance.MinSpeed)
                {
                    // In shuttle running the allowed range is MinSpeed up to 0. For example, with
                    // MinSpeed at −5 km/h, −3 is accepted and +1 throws.
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of max range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");

                    throw new System.ArgumentOutOfRangeException("Speed value out of range!");
                }

                // min speed is 0
                if (target.GetValue(SpeedValue.UnitType.kmh) > 0.0)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of min range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");

                    throw new System.ArgumentOutOfRangeException("Speed value out of range!");
                }
            }

            // check acceleration
            if (acceleration > OptionsManagement.GetInstance.MaxAcceleration)
            {
                // An acceleration above the maximum is clamped to the maximum instead of being
                // rejected.
                acceleration = OptionsManagement.GetInstance.MaxAcceleration.Copy();
            }

            // add to queue
            lock (MyActions)
            {
                // The target and acceleration are queued in this order, after validation.
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETSPEED, new object[] { target, acceleration }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// set speed for perturbation
        /// only valid when mcu has been configured to handle pertubation correctly: in MCU menu:TREADMILL SETTINGS / DIRECT CONTROL MODE / Speed‐/ Elevationmode = CCC
        /// </summary>
        /// <param name="target"></param>
        /// <param name="acceleration"></param>
        public void SetSpeedPerturbation(SpeedValue target, AccelerationValue acceleration)
        {
            // ignore speed commandos when waiting for stop
            if (this.WaitingForBeltStop)
            {
                // The perturbation path uses the same stop gate and speed ranges as SetSpeed.
                return;
            }

            // trainings mode
            if (OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                // max speed 
                if (target > OptionsManagement.GetInstance.MaxSpeed)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of max range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");

                    throw new System.ArgumentOutOfRangeException("Speed value out of range!");
                }

                // min speed is 0
                if (target.GetValue(SpeedValue.UnitType.kmh) < 0.0)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of min range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");

                    throw new System.ArgumentOutOfRangeException("Speed value out of range!");
                }
            }

            // shuttle mode
            else
            {
                // max speed 
                if (target < OptionsManagement.GetInstance.MinSpeed)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of max range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");

                    throw new System.ArgumentOutOfRangeException("Speed value out of range!");
                }

                // min speed is 0
                if (target.GetValue(SpeedValue.UnitType.kmh) > 0.0)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Speed was out of min range " + target.GetValueString(SpeedValue.UnitType.kmh, 2) + " km/h");

                    throw new System.ArgumentOutOfRangeException("Speed value out of range!");
                }
            }

            // add to queue
            lock (MyActions)
            {
                // Unlike SetSpeed, the acceleration is queued without being clamped to
                // MaxAcceleration, under the same SETSPEED action.
                MyActions.Add(new XDOPAction(XDOPActionEnum.SETSPEED, new object[] { target, acceleration }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// increments the speed
        /// </summary>
        public void IncrementSpeed(AccelerationValue acceleration)
        {
			// ignore speed commandos when waiting for stop
			if (this.WaitingForBeltStop)
            {
                // Increment requests are dropped while a belt stop is pending.
                return;
            }

            // check acceleration
            if (acceleration > OptionsManagement.GetInstance.MaxAcceleration)
            {
                // The acceleration is clamped to the maximum and not rejected; no speed range is
                // checked here.
                acceleration = OptionsManagement.GetInstance.MaxAcceleration.Copy();
            }

            // add to queue
            lock (MyActions)
            {
                // Only the acceleration is queued; the step size is not set here.
                MyActions.Add(new XDOPAction(XDOPActionEnum.INCREMENTSPEED, new object[] { acceleration }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// decrements the speed
        /// </summary>
        /// <param name="acceleration"></param>
        public void DecrementSpeed(AccelerationValue acceleration)
        {
            // ignore speed commandos when waiting for stop
            if (this.WaitingForBeltStop)
            {
                // Decrement requests are dropped while a belt stop is pending.
                return;
            }

            // check acceleration
            if (acceleration > OptionsManagement.GetInstance.MaxAcceleration)
            {
                // Clamped the same way as in IncrementSpeed.
                acceleration = OptionsManagement.GetInstance.MaxAcceleration.Copy();
            }

            // add to queue
            lock (MyActions)
            {
                // Only the acceleration is queued; no lower speed bound is checked here.
                MyActions.Add(new XDOPAction(XDOPActionEnum.DECREMENTSPEED, new object[] { acceleration }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// sets the speed to last speed
        /// </summary>
        public void HoldSpeed()
        {
            // add to queue
            lock (MyActions)
            {
                // Unlike the other speed commands, this is queued even while a belt stop is
                // pending.
                MyActions.Add(new XDOPAction(XDOPActionEnum.HOLDSPEED, null));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// slow down the belt as fast as possible
        /// </summary>
        public void StopBelt(float? accel_ms)
        {
            // add to queue
            lock (MyActions)
            {
                // Queued without the session or stop-pending checks. DoStopBelt takes the same
                // nullable value, and null there selects the option-derived rate.
                MyActions.Add(new XDOPAction(XDOPActionEnum.STOPBELT, new object[] { accel_ms }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// beeps s1_100*10ms time
        /// </summary>
        /// <param name="s1_100"></param>
        /// <param name="force"></param>
        public void Beep(int s1_100, bool force)
        {
            // this should be done in mcu...
            if (!force && !((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_Beep_208, typeof(OptionBool))).Value)
            {
                // Without force, the beep is dropped unless the beep option is on.
                return;
            }

            // add to queue
            lock (MyActions)
            {
                // The raw count is queued; DoBeep reduces it modulo 255 into a byte.
                MyActions.Add(new XDOPAction(XDOPActionEnum.BEEP, new object[] { s1_100 }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// true if force indicator is in pass through mode
        /// </summary>
        public bool FiIsInPassThrough
        {
            get
            {
                return MyFiIsInPassThrough;
            }
        }

        /// <summary>
        /// continue a running session which was stopped before (from MCU2PC option "STOPSESSION")
        /// </summary>
        public void ContinueSession()
        {
            // Delegates to DoContinueSession, which resumes a session stopped earlier.
            DoContinueSession();
        }

        /// <summary>
        /// gets the last log message
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        public void GetLog(out byte level, out String message)
        {
            // Out parameters must be assigned before they can be passed by ref; these defaults are
            // returned if the service leaves them unchanged.
            level = 0;
            message = "";

            // Reads one message only, unlike GetLogMessages, which drains until an empty message
            // comes back.
            MyInternalControlService.GetLogString(ref level, ref message);

            return;
        }
        #endregion

        #region private methods
        /// <summary>
        /// gets log messages, runs in its own thread
        /// </summary>
        void GetLogMessages()
        {
            // get messages until Abort = true
            while (!this.Abort)
            {
                // The values are reset on each pass and passed by ref to the service read below.
                byte level = 0;
                string message = "";


                // While offline the loop only sleeps for 1 s and checks Abort again.
                if (IsOnline)
                {
                    try
                    {

                        // Drains all pending device messages in one burst, with 200 ms between
                        // them. The loop ends at the first empty message.
                        do
                        {
                            // The message is cleared before each read, so a null service or a read
                            // that writes nothing ends the drain loop.
                            message = "";

                            // DisposeDevice sets the service to null, so it is checked before
                            // every read.
                            if (this.MyInternalControlService != null)
                            {
                                this.MyInternalControlService.GetLogString(ref level, ref message);
                            }
                            if (message != "")
                            {
                                // Device levels 0, 1 and 2 map to the LogLevel with the same
                                // number; any other level, for example 7, maps to LogLevel 4.
                                Logger.Instance.Log((Logger.LogLevel)(level == 2 ? 2 : level == 1 ? 1 : level == 0 ? 0 : 4), "MSR Log: " + message);

                                Thread.Sleep(200);
                            }
                        }
                        while (message != "");
                        // After a drained burst the thread waits 5 s before polling again, so
                        // Abort is noticed with up to that delay.
                        Thread.Sleep(5000);
                    }
                    catch (Exception)
                    {
                        // ignore communication errors, cancel was not ready or other errors
                        Thread.Sleep(250);
                    }
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
            // Cleared on exit; DisposeDevice joins this thread through ThreadLog after setting
            // Abort.
            ThreadLog = null;
        }

        /// <summary>
        /// start a session to send and recieve data from mcu
        /// </summary>
        public void StartSession()
        {
            // Delegates to DoStartSession, which opens the session used for sending and receiving
            // data.
            DoStartSession();
        }
        #endregion
    }
    #endregion
}
