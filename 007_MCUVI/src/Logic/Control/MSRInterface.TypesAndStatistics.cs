/*
 * Defines the nested types, static instance slots and public commands of the MSR interface, and
 * sends work to the device in two ways. Motion commands (stop session, elevation up, down and
 * hold, elevation reference) never touch the device here: each appends an XDOPAction to MyActions
 * under its lock and calls Monitor.Pulse, waking a thread that waits on that list. Statistics,
 * clock, option, FI and speed-log methods call MyInternalControlService directly. Most of them
 * return false, 0 or null when it is null, and on an exception they log and raise error E153.
 * Workout properties write the shared workout or user data first and then copy the value to the
 * service, discarding any exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using XDOP.quasano_com.device;
using XDOP.schemas_galdevia_org.service;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Communication;
using static MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast;
using CodeGenerator;
using XDOP.Core.Exception;
namespace MCU_VI.Logic.Control
{
    public partial class MSRInterface :IMSRInterface
    {
        #region Nested Types
        /// <summary>
        /// Member values are explicit, so reordering or inserting members does not change the
        /// integer behind an existing name.
        /// </summary>
        public enum InstanceType
        {
            MSR = 0,
            Simulation = 1,
            MSRMCU5 = 2,
            MSRRemote = 3
        }

        /// <summary>
        /// A queued command for the action list: the action kind plus positional arguments.
        /// Parameter is null for argument-free commands such as STOPSESSION and HOLDELEVATION. For
        /// INCREMENTELEVATION and DECREMENTELEVATION it is a one-element array holding the
        /// ElevationSpeed.
        /// </summary>
        public struct XDOPAction
        {
            #region Fields

            public XDOPActionEnum Action;
            public object[] Parameter;

            #endregion Fields

            #region Constructors

            public XDOPAction(XDOPActionEnum action, object[] parameter = null)
            { Action = action; Parameter = parameter;  }

            #endregion Constructors
        }

        /// <summary>
        /// Despite its name this is a class, so every holder of a reference sees the same
        /// Increments and Elevation after a Set call. Both Set overloads update the two fields
        /// before raising ValueChanged, so handlers always read a matching pair.
        /// </summary>
        internal class LastElevationStruct
        {
            public uint Increments;
            public ElevationValue Elevation;
            public event EventHandler ValueChanged;

            public LastElevationStruct(uint inc, ElevationValue elevation)
            {
                Increments = inc;
                Elevation = elevation;
            }

            /// <summary>
            /// Setting by angle does not convert the angle back to increments; Increments is reset
            /// to 0. After Set(elevation), Increments is 0 whatever the angle.
            /// </summary>
            public void Set(ElevationValue elevation)
            {
                Elevation = elevation;
                Increments = 0;
                if (ValueChanged != null)
                {
                    ValueChanged.Invoke(this, new EventArgs());
                }
            }

            /// <summary>
            /// The angle is derived from the increments through
            /// ElevationSystem.Instance.GetElevationAngle. Both fields therefore describe the same
            /// position, unlike the angle overload.
            /// </summary>
            public void Set(uint increments)
            {
                Elevation = new ElevationValue(ElevationSystem.Instance.GetElevationAngle(increments));
                Increments = increments;
                if (ValueChanged != null)
                {
                    ValueChanged.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Pairs an increment reading with the time it was taken. Being a struct, each copy is
        /// independent, so changing one copy does not change the stored one.
        /// </summary>
        private struct LastActualElevationIncrementsStruct
        {
            public uint LastActualElevationIncrements;
            public DateTime TimeStamp;

            public LastActualElevationIncrementsStruct(uint increments, DateTime time)
            {
                LastActualElevationIncrements = increments;
                TimeStamp = time;
            }
        }
        #endregion Nested Types
        #region Fields
        /// <summary>
        /// One static slot per backend type, all empty until assigned. MyActiveInstance below is
        /// typed as IMSRInterface so it can refer to any of them.
        /// </summary>
        private static MSRInterface MSRInstance = null;
        private static MSRSimulation SimuInstance = null;
        private static MSRMCU5 MCU5Instance = null;
        private static MSRRemote MSRRemoteInstance = null;

        private static IMSRInterface MyActiveInstance = null;

        public static string N_A_String = "n/a";

        private static object LockGetInstance = new object();
        /// <summary>
        /// Specifies whether an instance has already been created
        /// </summary>
        internal static bool IsInstanceCreated = false;

        #endregion Fields

        #region Events
       
        /// <summary>
        /// Carries both the previous and the new interface in public fields. The constructor sets
        /// them and does not check either for null.
        /// </summary>
        public class EventArgsInstanceChanged : EventArgs
        {
            public IMSRInterface OldInstance;

            public IMSRInterface NewInstance;

            public EventArgsInstanceChanged(IMSRInterface old, IMSRInterface newOne) { OldInstance = old; NewInstance = newOne; }
        }

        #endregion Events

        /// <summary>
        /// The first log entry records the full call stack of whoever requested the stop. The
        /// second entry only confirms that the command was queued, not that it ran.
        /// </summary>
        public void StopSession()
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Stop session: " + Environment.StackTrace);
            // Monitor.Pulse must be called while holding the lock on MyActions, or it throws
            // SynchronizationLockException. It wakes at most one thread blocked in Monitor.Wait on
            // that list. If no thread is waiting, the command simply stays in the list.
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.STOPSESSION, null));
                Monitor.Pulse(MyActions);
            }
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Stop session added");
        }

        public void IncrementElevation(ElevationSpeed elevationSpeed)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.INCREMENTELEVATION, new object[] { elevationSpeed }));
                Monitor.Pulse(MyActions);
            }
        }

        public void DecrementElevation(ElevationSpeed elevationSpeed)
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.DECREMENTELEVATION, new object[] { elevationSpeed }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Locks MyActions first, then LockObjectSetElevationWaitMessage. Any other code that takes
        /// both locks must use the same order to avoid deadlock.
        /// </summary>
        public void HoldElevation()
        {
            lock (MyActions)
            {
                lock (LockObjectSetElevationWaitMessage)
                {
                    //Der Holdbefehl muss sofort vor dem eventuell noch nicht gesetzten Wert ausgeführt werden.
                    if (SetElevationActionToWait.Action != XDOPActionEnum.NONE)
                    {
                        // Replacing the pending set-elevation with a NONE action discards it, so a
                        // deferred target cannot be applied after the hold that is queued next.
                        SetElevationActionToWait = new XDOPAction(XDOPActionEnum.NONE, null);
                    }
                }
                MyActions.Add(new XDOPAction(XDOPActionEnum.HOLDELEVATION, null));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Returns cached values only: the firmware string already held in CurrentFirmwareVersion
        /// and the software version from OptionsManagement. No device call is made.
        /// </summary>
        public string GetFirmwareVersion(out string sw)
        {
            sw = OptionsManagement.SoftwareVersion;
            return CurrentFirmwareVersion;
        }

        public void StartElevationReference()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.STARTELEVATIONREFERENCE, null));
                Monitor.Pulse(MyActions);
            }
        }

        public void AbortElevationReference()
        {
            lock (MyActions)
            {
                MyActions.Add(new XDOPAction(XDOPActionEnum.ABORTELEVATIONREFERENCE, null));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Set the SystemErrors.
        /// if (newFlags == 0) then no errors set on system
        /// </summary>
        /// <param name="errorFlags">new system flags</param>
        /// <param name="newFlags">returns 0 if on the system no errors is set</param>
        /// <returns> if false, on system an errors - call GetSystemErrors, to detect the errors</returns>
        public bool ResetSystemErrors(uint errorFlags, out uint newFlags)
        {
            // If the session is not InSession, the method returns false with newFlags 0 and never
            // contacts the device.
            newFlags = 0;
            
            if(PrivateCurrentSessionState != SessionStateEnum.InSession)
            {
                return false;
            }
            try
            {
                // The device reports the remaining flags through newFlags. Only when they come
                // back 0 are the cached FI errors cleared and FiErrorChanged raised. A nonzero
                // result leaves the cache untouched but still returns true. Only XDOPException is
                // caught; any other exception reaches the caller.
                MyInternalControlService.ResetSystemErrors(errorFlags, ref newFlags);
                // "X2" writes hex padded to at least two digits: 5 gives "05" and 419 gives "1A3".
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Reset system errors: " + errorFlags.ToString("X2"));
                if (newFlags == 0)
                {
                    MyCurrentFiErrors = 0;
                    if (FiErrorChanged != null)
                    {
                        FiErrorChanged.Invoke(this, new EventArgs());
                    }
                }
            }
            catch (XDOPException e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Try reset system errors failed: " + errorFlags.ToString("X2") + ", " + e.Message + ", " + e.ErrorCode.Code.ToString() + ", " + e.ErrorCode.Description);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The six bytes go to the device unchanged, with no range check here. A failure logs,
        /// raises E153 and returns false.
        /// </summary>
        public bool SetSystemDateTime(byte year, byte month, byte day, byte hour, byte minute, byte second)
        {
            if (MyInternalControlService == null) { return false; }
            try
            {
                MyInternalControlService.SetSystemDateTime(year, month, day, hour, minute, second);
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set system time failed: " + e.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                return false;
            }
        }

        public void GetMSROption(string name, out string value, bool raiseE153Error = true) 
        {
            // value starts empty. If the service is null it stays empty and is still logged as a
            // normal read.
            value = "";
            try
            {
                if (MyInternalControlService != null)
                {
                    MyInternalControlService.GetOptionParameter(name, ref value);
                }
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Get MSR-Option (" + name + "): " + value);
            }
            catch (XDOP.Core.Exception.XDOPException)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Get MSR-Option (" + name + ": " + value + ") failed");
                // With raiseE153Error true, the failure becomes E153 and the method returns
                // normally, with value possibly still empty. With false, the same XDOPException is
                // rethrown after logging, keeping its stack. Other exception types are not caught.
                if (raiseE153Error)
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// A missing service and firmware flagged by IsVersion0065or0068 both report 0. On an
        /// exception the ref argument is not reset, so callers can only detect the failure through
        /// E153.
        /// </summary>
        public void GetTotalUpTime(ref uint totalUpTime)
        {
            if (MyInternalControlService == null || IsVersion0065or0068)
            {
                totalUpTime = 0;
                return;
            }
            try
            {
                MyInternalControlService.GetTotalUpTime(ref totalUpTime);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "GetTotalUpTime (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
        }
        /// <summary>
        /// Same pattern as GetTotalUpTime, except that a successful read is also logged.
        /// </summary>
        public void GetTotalRunTime(ref uint totalRuntime)
        {
            if (MyInternalControlService == null || IsVersion0065or0068)
            {
                totalRuntime = 0;
                return;
            }
            try
            {
                MyInternalControlService.GetTotalRunTime(ref totalRuntime);
                
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Get total runtime: " + totalRuntime.ToString());
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "GetTotalRunTime (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                return;
            }
        }
        /// <summary>
        /// Same pattern as GetTotalUpTime: 0 without a service or on the flagged firmware,
        /// unchanged ref value plus E153 on failure.
        /// </summary>
        public void GetTotalElevationTime(ref uint totalElevationtime)
        {
            if (MyInternalControlService == null || IsVersion0065or0068)
            {
                totalElevationtime= 0;
                return;
            }
            try
            {
                MyInternalControlService.GetTotalElevationTime(ref totalElevationtime);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "GetTotalElevationTime (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                return;
            }
        }
        /// <summary>
        /// wasOnline tells a real device read apart from the default 0. It is true only if
        /// GetTotalDistance returned without throwing.
        /// </summary>
        public void GetTotalDistance(ref uint totalDistance, out bool wasOnline)
        {
            wasOnline = false;
            if (MyInternalControlService == null || IsVersion0065or0068)
            {
                totalDistance= 0;
                wasOnline = false;
                return;
            }
            try
            {
                MyInternalControlService.GetTotalDistance(ref totalDistance);
                wasOnline = true;
            }
            catch (Exception e)
            {
                wasOnline= false;
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "GetTotalDistance (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                return;
            }
        }

        /// <summary>
        /// Like the other total setters: false without a service, and false plus E153 when the
        /// device call throws.
        /// </summary>
        public bool SetTotalUpTime(uint totalUpTime)
        {
            if (MyInternalControlService == null) { return false; }
            try
            {
                MyInternalControlService.SetTotalUpTime(totalUpTime);
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "SetTotalUpTime (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                return false;
            }
        }

        public bool SetTotalRunTime(uint totalRunTime)
        {
            if (MyInternalControlService == null) { return false; }
            try
            {
                MyInternalControlService.SetTotalRunTime(totalRunTime);
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "SetTotalRunTime (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                return false;
            }
        }

        public bool SetFiPassThrough(bool activatePassThrough)
        {
            if (MyInternalControlService == null) { return false; }
            try
            {
                // The inner try lets device error 460 through without failing. Any other device
                // error, and any non-device exception, goes to the outer catch before the flag and
                // timeout are changed.
                try
                {
                    MyInternalControlService.SetFiPassThrough(activatePassThrough);
                }
                catch (XDOP.Core.Exception.XDOPDeviceException e)
                {
                    if (e.ErrorCode.Code != 460)//Not supported - tolerate!
                    {
                        throw;
                    }
                }
                MyFiIsInPassThrough = activatePassThrough;
                // The message timeout follows the mode: 8000 while pass-through is active, 2000
                // otherwise.
                MyMSRDevice.GetProtocolParameter().MessageTimeout = activatePassThrough ? 8000 : 2000;

                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "SetFiPassThrough (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                return false;
            }
        }

        /// <summary>
        /// FiDataOut is filled by the service through the ref parameter. On failure the log entry
        /// includes the stack trace, E153 is raised and false is returned.
        /// </summary>
        public bool SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut)
        {
            if (MyInternalControlService == null) { return false; }
            try
            {
                MyInternalControlService.SendAndReceiveFiData(FiDataIn, ref FiDataOut);
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "SendAndReceiveFiData (" + e.Message + "Stack: " + e.StackTrace + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
            return false;
        }

        /// <summary>
        /// The setter raises AccelerationChanged on every assignment, even when the new value
        /// equals the old one.
        /// </summary>
        public AccelerationValue AccelerationSpeedValue
        {
            get
            {

                return MyLatestAccelerationValue;
            }
            set
            {
                MyLatestAccelerationValue = value;
                AccelerationChanged?.Invoke(this, new AccelerationEventArgs(value));
            }
        }

        public EnergyValue CurrentEnergyConsumption
        {
            get
            {
                // The getter reads the shared workout info, not the device.
                return RMControl.GetInstance.CurrentWorkoutInfo.EnergyConsumption;
            }
            set
            {
                // The local workout value is set first. The device receives it as a float in kJ,
                // and any exception is discarded, so the local value stays set even if the device
                // update fails.
                RMControl.GetInstance.CurrentWorkoutInfo.EnergyConsumption = value;
                try
                {
                    if (MyInternalControlService != null)
                    {
                        MyInternalControlService.EnergyConsumption = (float)value.GetValue(EnergyValue.EnergyUnitEnum.kj);
                    }
                }
                catch (Exception) { }
            }
        }

        public DistanceValue Distance
        {
            get
            {
                return RMControl.GetInstance.CurrentWorkoutInfo.CurrentDistance;
            }
            set
            {
                // Stored locally first, then sent to the device as a float in metres. Device
                // exceptions are discarded.
                RMControl.GetInstance.CurrentWorkoutInfo.CurrentDistance = value;
                if (MyInternalControlService != null)
                {
                    try
                    {
                        if (MyInternalControlService != null)
                        {
                            MyInternalControlService.Distance = (float)value.GetValue(DistanceValue.DistanceUnitEnum.m);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        public int Time
        {
            get
            {
                return RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTime;
            }
            set
            {
                // The profile time is passed to the device unconverted, as the same int.
                RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTime = value;
                try
                {
                    if (MyInternalControlService != null)
                    {
                        MyInternalControlService.Time = value;
                    }
                }
                catch (Exception) { }
            }
        }

        public WeightValue Weight
        {
            get
            {
                return DisplayOptionsManagement.GetInstance.CurrentUserData.Weight;
            }

            set
            {
                // Weight lives in the display user data rather than in the workout info. The
                // device receives it as a float in kg.
                DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = value;
                try
                {
                    if (MyInternalControlService != null)
                    {
                        MyInternalControlService.Weight = (float)value.GetValue(WeightValue.WeightUnitEnum.kg);
                    }
                }
                catch (Exception) { }
            }
        }

        public double Height
        {
            get
            {
                // The getter converts the stored altitude difference to metres. The setter narrows
                // the double to float both for the stored DistanceValue and for the device.
                return RMControl.GetInstance.CurrentWorkoutInfo.CurrentAltitudeDifference.GetValue(DistanceValue.DistanceUnitEnum.m);
            }
            set
            {
                RMControl.GetInstance.CurrentWorkoutInfo.CurrentAltitudeDifference = new DistanceValue((float)value);
                try
                {
                    if (MyInternalControlService != null)
                    {
                        MyInternalControlService.Height = (float)value;
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Raises the acceleration by one level under LockLatestAccelerationValue. The result is
        /// capped at 7 and at OptionsManagement's MaxAcceleration in levels, and is always stored
        /// in Level units. Nothing happens when no acceleration is set.
        /// </summary>
        public void IncreaseAcceleration()
        {
            lock (LockLatestAccelerationValue)
            {
                if (AccelerationSpeedValue != null)
                {
                    if (AccelerationSpeedValue.AccelerationType == AccelerationValue.AccelerationUnitEnum.Level)
                    {
                        // In Level units the stored Value is compared directly. At 7, or at the
                        // configured maximum, the value is left unchanged.
                        if (AccelerationSpeedValue.Value < 7 &&
                            AccelerationSpeedValue.Value < OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level))
                        {
                            AccelerationSpeedValue = new AccelerationValue(AccelerationSpeedValue.Value + 1, AccelerationValue.AccelerationUnitEnum.Level);
                        }
                    }
                    else
                    {
                        if (AccelerationSpeedValue.GetValue(AccelerationValue.AccelerationUnitEnum.Level) <
                            OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level))
                        {
                            // Other units are converted to levels and truncated before adding one.
                            // For example, 3.6 levels becomes 3, giving a new value of 4. With a
                            // maximum of 5, a value of 4.5 passes the check and becomes 5.
                            int newValue = (int)AccelerationSpeedValue.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
                            if (newValue < 7)
                            {
                                AccelerationSpeedValue = new AccelerationValue(newValue + 1, AccelerationValue.AccelerationUnitEnum.Level);
                            }
                        }
                    }
                }
            }
            // SetSpeed runs outside the lock and re-reads the property. It is called with
            // TargetSpeed even when the level was already at its cap and did not change.
            if (AccelerationSpeedValue != null)
            {
                SetSpeed(TargetSpeed, AccelerationSpeedValue);
            }
        }

        /// <summary>
        /// Switches speed logging on the service through its SpeedLog property. A failure logs,
        /// raises E153 and returns false.
        /// </summary>
        public bool ChangeSpeedLogging(bool start)
        {
            if (MyInternalControlService == null) { return false; }
            try
            {
                MyInternalControlService.SpeedLog = start;
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "LogSpeed update (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                return false;
            }
        }

        public byte[] GetSpeedLog()
        {
            if (MyInternalControlService == null) { return null; }
            try
            {
                // Passing an empty array means the service receives a non-null reference. If the
                // service does not replace it, the caller gets an empty array. A null result means
                // there was no service or the call failed.
                byte[] speedLog = new byte[0];
                MyInternalControlService.GetSpeedLog(ref speedLog);
                return speedLog;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "GetSpeedLog (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
            }
            return null;
        }

        /// <summary>
        /// Same pattern as the other total setters: false without a service, and false plus E153 on
        /// an exception.
        /// </summary>
        public bool SetTotalElevationTime(uint totalElevationTime)
        {
            if (MyInternalControlService == null) { return false; }
            try
            {
                MyInternalControlService.SetTotalElevationTime(totalElevationTime);
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "SetTotalElevationTime (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                return false;
            }
        }

        public bool SetTotalDistance(uint totalDistance)
        {
            if (MyInternalControlService == null) { return false; }
            try
            {
                // The attempt is logged before the device call, so it appears in the log even when
                // the call then fails.
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "SetTotalDistance to " + totalDistance.ToString());
                MyInternalControlService.SetTotalDistance(totalDistance);
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "SetTotalDistance (" + e.Message + ") failed.");
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153);
                return false;
            }
        }
    }
}
