/*
 * Connects to an HBS device over the XDOP stack, tracks its measured power, torque and rpm, and
 * turns load commands into device calls. SetPower, SetTorque and the timer-driven Inc/Dec steps
 * only change target values and the control mode. TargetLoadControl then ramps a setpoint toward
 * the target and, like SetRev, enqueues an XDOPAction, which the background DoThings task dequeues
 * and sends through the control service. TryConnect tears down any earlier device and worker,
 * discovers and connects the device, binds its control and setup services, checks the firmware
 * version and starts the worker; any connection status other than Connected stops the worker and
 * raises E154. Static members choose which IHBSInterface implementation GetInstance returns, and
 * static CRC helpers checksum firmware data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using XDOP.pelletec.device;
using XDOP.pelletec.service;
using XDOP.Core.Description;
using XDOP.Core;
using XDOP.Core.Exception;
using XDOP.Transport;
using XDOP.Level1;
using System.Threading;

using CodeGenerator;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Control.Bicycle.Simulation;
using XDOP.Level2;



namespace MCU_VI.Logic.Control.Bicycle
{
    /// <summary>
    /// The constructor is private, so the only way to get this implementation is
    /// SetActiveInstance(InstanceType.Internal), which creates one object and caches it in
    /// MyHBSInterface.
    /// </summary>
    class HBSInterface : IHBSInterface, IDisposable
    {
        static IHBSInterface TheInterface = null;

        static Object LockMe = new object();
        /// <summary>
        /// Guards the selection of MyActiveInstance in SetActiveInstance and the null check in
        /// GetInstance and Instance.
        /// </summary>
        static object LockGetInstance = new object();

        /// <summary>
        /// One queued command for the DoThings worker. Parameter must hold exactly one element of
        /// the type DoThings casts to: a PowerValue for SETPOWER, a ushort in hundredths of a
        /// newton-metre for SETTORQUE, and a boxed double rpm for SETREV. Any other type throws in
        /// DoThings, which ends up in its catch block and raises E154.
        /// </summary>
        public struct XDOPAction
        {
            public XDOPActionEnum Action;
            public object[] Parameter;

            public XDOPAction(XDOPActionEnum action, object[] parameter)
            {
                Action = action;
                Parameter = parameter;
            }
        }

        public enum XDOPActionEnum { SETPOWER, SETTORQUE, SETREV };

        /// <summary>
        /// Selects which ramp ChangeTimerMethod applies on each tick; None means the timer is
        /// stopped.
        /// </summary>
        private enum TimerValueEnum { None, DownPower, UpPower, DownTorque, UpTorque, DownRPM, UpRPM };

        /// <summary>
        /// Each implementation is created or fetched once and kept in its own static field, so
        /// switching back to a type reuses the same object and its state.
        /// </summary>
        static HBSInterface MyHBSInterface = null;
        static HBSRemote MyHBSRemote = null;
        static HBSSimulation MyHBSSimulation = null;
        static coscomv4HBS MyHBSCoscom = null;
        static ErgolineHBS myHBSErgoline = null;
        /// <summary>
        /// The object GetInstance and Instance return; it stays null until SetActiveInstance has
        /// run once.
        /// </summary>
        static IHBSInterface MyActiveInstance = null;
        /// <summary>
        /// Filled from MSRInterface in TryConnect, then moved into MyInternalControlService and
        /// cleared, so each service object feeds one connection attempt.
        /// </summary>
        public XDOP.schemas_galdevia_org.service.ISInternalControl TryConnectService;
        XDOP.schemas_galdevia_org.service.ISInternalControl MyInternalControlService;
        /// <summary>
        /// Set under lock(this) once TryConnect passes its early checks, and reset on every return
        /// path after that, so a concurrent call returns false instead of building a second device.
        /// </summary>
        private bool InTryConnect = false;
        /// <summary>
        /// Set when the update package's version differs from the device firmware. Nothing in this
        /// class clears it; IncompatibelHBSVersion exposes it.
        /// </summary>
        private bool InvalidHBSVersionFound = false;

        private XDOP.pelletec.service.ISHBSSetup FirmwareUpdateService { get { return ServiceSetup; } }

        /// <summary>
        /// Asks the control service for its mode byte and parameter. Without a bound service, or if
        /// the call throws, it raises E154 and leaves the defaults Current and 0.
        /// </summary>
        public void GetCurrentHBSMode(out HBSControlMode currentMode, out ushort param)
        {
            currentMode = HBSControlMode.Current;
            byte val = 0;
            param = 0;

            if (ServiceControl == null)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154);
                return;
            }

            try
            {
                ServiceControl.GetMode(ref val, ref param);
                // The raw byte is cast straight to HBSControlMode without a range check, so a byte
                // that matches no member still produces a value.
                currentMode = (HBSControlMode)val;
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154);
            }
        }


        /// <summary>
        /// True only while a control service is bound and the device reports Connected. An
        /// exception while reading the status counts as offline and raises E154.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                try
                {
                    return ServiceControl != null && MyDevice != null && MyDevice.ConnectionStatus != null
                        && MyDevice.ConnectionStatus.Status == ConnectionStatus.ConnectionStatusFlag.Connected;
                }
                catch (Exception ex)
                {
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154);
                    return false;
                }
            }
        }

        /// <summary>
        /// Moves the power or torque setpoint one step toward its target on each call and enqueues
        /// it for the worker. The power step is 500/60 W, about 8.33 W. Below 40 rpm the target is
        /// scaled linearly with rpm, so 200 W at 20 rpm becomes 200/40*20 = 100 W. The first call
        /// after a mode change seeds the setpoint from the measured value, so the ramp starts from
        /// the device's current load. When the setpoint already equals the target, it jumps to the
        /// Iso case and nothing is sent. Iso returns at once, and any other mode throws.
        /// </summary>
        public void TargetLoadControl()
        {
            double rpm = ActualRPM;
            if (rpm < 40.0d)
            {
                // low rpm
                lock (LockControlMode)
                {
                    switch (CurrentControlMode)
                    {
                        case HBSControlMode.Power:
                            {
                                // Target power is in power
                                if (MyControlModeChanged)
                                    MyControlPowerSet = ActualPower.Copy();
                                PowerValue target = new PowerValue(TargetPower.GetValue(PowerValue.PowerUnitEnum.W) / 40.0d * rpm);
                                if (MyControlPowerSet == target && MyControlModeChanged == false)
                                    goto case HBSControlMode.Iso;
                                MyControlModeChanged = false;
                                // Once a step would pass the target, the clamp stops it there. For
                                // example, 95 W with a 100 W target gives 103.33 W, which is
                                // clamped to 100 W.
                                if (MyControlPowerSet < target)
                                {
                                    MyControlPowerSet.Value += 500.0d / 60.0d;
                                    if (MyControlPowerSet.Value > target.Value)
                                        MyControlPowerSet.Value = target.Value;
                                }
                                else if (MyControlPowerSet > target)
                                {
                                    MyControlPowerSet.Value -= 500.0d / 60.0d;
                                    if (MyControlPowerSet.Value < target.Value)
                                        MyControlPowerSet.Value = target.Value;
                                }
                                lock (MyActions)
                                {
                                    MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETPOWER, new object[] { MyControlPowerSet }));
                                    Monitor.Pulse(MyActions);
                                }
                                break;
                            }
                        case HBSControlMode.Torque:
                            {
                                // Target power is in torque
                                if (MyControlModeChanged)
                                    MyControlTorqueSet = ActualTorque;
                                double target = TargetTorque / 40.0d * rpm;
                                // Converts the 500/60 W power step into a torque step at the
                                // current cadence: torque = power / (rpm*pi/30). At 60 rpm that is
                                // 8.33/6.28, about 1.33 Nm. At 0 rpm the division gives infinity,
                                // and the clamps then set the setpoint straight to the target of
                                // 0.
                                double grad = 500.0d / 60.0d / rpm / Math.PI * 30.0d;
                                if (MyControlTorqueSet == target && MyControlModeChanged == false)
                                    goto case HBSControlMode.Iso;
                                MyControlModeChanged = false;
                                if (MyControlTorqueSet < target)
                                {
                                    MyControlTorqueSet += grad;
                                    if (MyControlTorqueSet > target)
                                        MyControlTorqueSet = target;
                                }
                                else if (MyControlTorqueSet > target)
                                {
                                    MyControlTorqueSet -= grad;
                                    if (MyControlTorqueSet < target)
                                        MyControlTorqueSet = target;
                                }
                                lock (MyActions)
                                {
                                    // The device takes torque in hundredths of a newton-metre, and
                                    // the cast truncates, so 12.345 Nm is sent as 1234.
                                    MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETTORQUE, new object[] { (ushort)((MyControlTorqueSet) * 100) }));
                                    Monitor.Pulse(MyActions);
                                }
                                break;
                            }
                        case HBSControlMode.Iso:
                            {
                                return;
                            }
                        default:
                            {
                                // Reached for modes such as Current. The exception leaves the lock
                                // and reaches the caller of TargetLoadControl.
                                throw new Exception("not implemented");
                            }
                    }
                }
            }
            else
            {
                lock (LockControlMode)
                {
                    switch (CurrentControlMode)
                    {
                        // Same ramp as in the low-rpm branch, but aimed at the unscaled
                        // TargetPower.
                        case HBSControlMode.Power:
                            {
                                // Target power is in power
                                if (MyControlModeChanged)
                                    MyControlPowerSet = ActualPower.Copy();
                                if (TargetPower == MyControlPowerSet && MyControlModeChanged == false)
                                    goto case HBSControlMode.Iso;
                                MyControlModeChanged = false;
                                if (MyControlPowerSet < TargetPower)
                                {
                                    MyControlPowerSet.Value += 500.0d / 60.0d;
                                    if (MyControlPowerSet.Value > TargetPower.Value)
                                        MyControlPowerSet.Value = TargetPower.Value;
                                }
                                else if (MyControlPowerSet > TargetPower)
                                {
                                    MyControlPowerSet.Value -= 500.0d / 60.0d;
                                    if (MyControlPowerSet.Value < TargetPower.Value)
                                        MyControlPowerSet.Value = TargetPower.Value;
                                }
                                lock (MyActions)
                                {
                                    MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETPOWER, new object[] { MyControlPowerSet }));
                                    Monitor.Pulse(MyActions);
                                }
                                break;
                            }
                        case HBSControlMode.Torque:
                            {
                                // Target power is in torque
                                if (MyControlModeChanged)
                                    MyControlTorqueSet = ActualTorque;
                                // Same conversion of the power step into a torque step at the
                                // current cadence. At 40 rpm or more the divisor is never zero.
                                double grad = 500.0d / 60.0d / rpm / Math.PI * 30.0d;
                                if (TargetTorque == MyControlTorqueSet && MyControlModeChanged == false)
                                    goto case HBSControlMode.Iso;
                                MyControlModeChanged = false;
                                if (MyControlTorqueSet < TargetTorque)
                                {
                                    MyControlTorqueSet += grad;
                                    if (MyControlTorqueSet > TargetTorque)
                                        MyControlTorqueSet = TargetTorque;
                                }
                                else if (MyControlTorqueSet > TargetTorque)
                                {
                                    MyControlTorqueSet -= grad;
                                    if (MyControlTorqueSet < TargetTorque)
                                        MyControlTorqueSet = TargetTorque;
                                }
                                lock (MyActions)
                                {
                                    MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETTORQUE, new object[] { (ushort)((MyControlTorqueSet) * 100) }));
                                    Monitor.Pulse(MyActions);
                                }
                                break;
                            }
                        case HBSControlMode.Iso:
                            {
                                return;
                            }
                        default:
                            {
                                throw new Exception("not implemented");
                            }
                    }
                }
            }
        }

        PowerValue MyTargetPower = new PowerValue(0.0d);
        /// <summary>
        /// The ramped power value that TargetLoadControl sends; the measured ActualPower differs
        /// from it while the load is still changing.
        /// </summary>
        PowerValue MyControlPowerSet = new PowerValue(0.0d);
        PowerValue MyActualPower = new PowerValue(0.0d);
        HBSControlMode MyCurrentControlMode = HBSControlMode.Power;
        /// <summary>
        /// Guards MyCurrentControlMode, MyControlModeChanged and the ramp setpoints.
        /// TargetLoadControl, CurrentControlMode and SetRev all take it.
        /// </summary>
        object LockControlMode = new object();

        /// <summary>
        /// Producer-consumer queue. Producers enqueue and call Monitor.Pulse under lock(MyActions);
        /// DoThings is the only consumer.
        /// </summary>
        Queue<XDOPAction> MyActions = new Queue<XDOPAction>();

        // create timer for down/up stuff
        System.Threading.Timer ChangeTimer = null;
        object LockChangeTimer = new object();
        TimerValueEnum CurrentTimerSetting = TimerValueEnum.None;

        /// <summary>
        /// Raised with false on teardown, failed discovery or a status drop, and with true only at
        /// the end of a successful TryConnect.
        /// </summary>
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        /// <summary>
        /// Starts with the change timer stopped and registers device and service description texts
        /// in the shared cache for two device types. The first gets service indices 0 to 2, the
        /// second 0 to 3.
        /// </summary>
        private HBSInterface()
        {
            // create timer
            ChangeTimer = new System.Threading.Timer(new TimerCallback(ChangeTimerMethod), null, Timeout.Infinite, Timeout.Infinite);

            // Enabled before the AddDescription calls, so the texts added below are served from
            // the cache.
            DescriptionCache.GetInstance.UseCache = true;
            // add device description cache
            DescriptionCache.GetInstance.AddDescription(Description.DescriptionTypes.DeviceDescription, 0, StaticHBSTexts.DeviceType, StaticHBSTexts.DeviceDescriptionText);
            DescriptionCache.GetInstance.AddDescription(Description.DescriptionTypes.DeviceDescription, 0, StaticHBSE2Texts.DeviceType, StaticHBSE2Texts.DeviceDescriptionText);

            // add service description caches
            DescriptionCache.GetInstance.AddDescription(Description.DescriptionTypes.ServiceDescription, 0, StaticHBSTexts.DeviceType, StaticHBSTexts.ServiceDescriptionTextHBSControlService);
            DescriptionCache.GetInstance.AddDescription(Description.DescriptionTypes.ServiceDescription, 1, StaticHBSTexts.DeviceType, StaticHBSTexts.ServiceDescriptionTextDiagnosticService);
            DescriptionCache.GetInstance.AddDescription(Description.DescriptionTypes.ServiceDescription, 2, StaticHBSTexts.DeviceType, StaticHBSTexts.ServiceDescriptionTextSetupService);

            // add service description caches
            DescriptionCache.GetInstance.AddDescription(Description.DescriptionTypes.ServiceDescription, 0, StaticHBSE2Texts.DeviceType, StaticHBSE2Texts.ServiceDescriptionTextHBSControlService);
            DescriptionCache.GetInstance.AddDescription(Description.DescriptionTypes.ServiceDescription, 1, StaticHBSE2Texts.DeviceType, StaticHBSE2Texts.ServiceDescriptionTextDiagnosticService);
            DescriptionCache.GetInstance.AddDescription(Description.DescriptionTypes.ServiceDescription, 2, StaticHBSE2Texts.DeviceType, StaticHBSE2Texts.ServiceDescriptionTextSetupService);
            DescriptionCache.GetInstance.AddDescription(Description.DescriptionTypes.ServiceDescription, 3, StaticHBSE2Texts.DeviceType, StaticHBSE2Texts.ServiceDescriptionTextExtensionService);
        }

        #region TargetPower & ActualPower

        public event EventHandler<PowerValueEventArgs> TargetPowerChanged;
        public event EventHandler<PowerValueEventArgs> ActualPowerChanged;

        /// <summary>
        /// Stores the reference as given and raises TargetPowerChanged on every set, including when
        /// the value is unchanged. Handlers run on the setting thread, which is the timer thread
        /// for Inc/Dec steps.
        /// </summary>
        public PowerValue TargetPower
        {
            get { return MyTargetPower; }
            set
            {
                MyTargetPower = value;
                if (TargetPowerChanged != null)
                    TargetPowerChanged(this, new PowerValueEventArgs(MyTargetPower));
            }
        }

        /// <summary>
        /// Replaced with a new PowerValue by ServiceControl_PowerChanged on each device report, and
        /// raises ActualPowerChanged every time.
        /// </summary>
        public PowerValue ActualPower
        {
            get { return MyActualPower; }
            set
            {
                MyActualPower = value;
                if (ActualPowerChanged != null)
                    ActualPowerChanged(this, new PowerValueEventArgs(MyActualPower));
            }
        }


        /// <summary>
        /// Exceptions here reach the caller.
        /// </summary>
        public void Reset()
        {
            ServiceSetup.Reset();
        }

        /// <summary>
        /// Like Reset, this does not catch: a missing setup service or a failing call throws to the
        /// caller.
        /// </summary>
        public void UpdateInit()
        {
            ServiceSetup.UpdateInit();
        }
        #endregion
        #region TargetTorque & ActualTorque

        double MyTargetTorque = 0;
        double MyActualTorque = 0;

        /// <summary>
        /// The unit is newton-metres. Each set raises TargetTorqueChanged, even when the value is
        /// unchanged.
        /// </summary>
        public double TargetTorque
        {
            get { return MyTargetTorque; }
            set
            {
                MyTargetTorque = value;
                if (TargetTorqueChanged != null)
                    TargetTorqueChanged(this, MyTargetTorque);
            }
        }

        /// <summary>
        /// Filled from device reports in hundredths, divided by 100 in
        /// ServiceControl_TorqueChanged.
        /// </summary>
        public double ActualTorque
        {
            get { return MyActualTorque; }
            set
            {
                MyActualTorque = value;
                if (ActualTorqueChanged != null)
                    ActualTorqueChanged(this, MyActualTorque);
            }
        }

        public event EventHandler<double> TargetTorqueChanged;
        public event EventHandler<double> ActualTorqueChanged;
        #endregion
        #region TargetRPM & ActualRPM

        double MyTargetRPM = 0;
        double MyActualRPM= 0;

        /// <summary>
        /// Also written by DoSetRev on the worker thread after a successful send, so
        /// TargetRPMChanged can fire from that thread.
        /// </summary>
        public double TargetRPM
        {
            get { return MyTargetRPM; }
            set
            {
                MyTargetRPM = value;
                if (TargetRPMChanged != null)
                    TargetRPMChanged(this, MyTargetRPM);
            }
        }

        /// <summary>
        /// Filled from device reports divided by 100, so a report of 8750 becomes 87.5 rpm.
        /// </summary>
        public double ActualRPM
        {
            get { return MyActualRPM; }
            set
            {
                MyActualRPM = value;
                if (ActualRPMChanged != null)
                    ActualRPMChanged(this, MyActualRPM);
            }
        }

        public event EventHandler<double> TargetRPMChanged;
        public event EventHandler<double> ActualRPMChanged;
        #endregion

        /// <summary>
        /// Runs every 300 ms while a ramp is active and moves the target one step. Power changes by
        /// 5 W and is pinned at 0 or 500. Torque changes by 0.5 Nm and is pinned at 0 or MaxTorque,
        /// so with MaxTorque 50, 49.4 goes to 49.9 and then to 50. Rpm changes by 1 and snaps to 2
        /// or 140. Each step goes through SetPower, SetTorque or SetRev, so ramping also switches
        /// the control mode; only SetRev sends right away.
        /// </summary>
        private void ChangeTimerMethod(object state)
        {
            // Serialises ticks with the Inc/Dec/HoldLoad commands. If a slow tick overlaps the
            // next one, the two run one after the other.
            lock (LockChangeTimer)
            {
                if (CurrentTimerSetting == TimerValueEnum.DownPower)
                {
                    if (TargetPower.Value > 5.0d)
                        TargetPower.Value -= 5.0d;
                    else
                        TargetPower.Value = 0.0d;
                    SetPower(TargetPower);
                }
                if (CurrentTimerSetting == TimerValueEnum.UpPower)
                {
                    if (TargetPower.Value < 500.0d)
                        TargetPower.Value += 5.0d;
                    else
                        TargetPower.Value = 500.0d;
                    SetPower(TargetPower);
                }
                if (CurrentTimerSetting == TimerValueEnum.DownTorque)
                {
                    if (TargetTorque > 0.5d)
                        TargetTorque -= 0.5d;
                    else
                        TargetTorque = 0.0d;
                    SetTorque(TargetTorque);
                }
                if (CurrentTimerSetting == TimerValueEnum.UpTorque)
                {
                    if (TargetTorque < OptionsManagement.GetInstance.MaxTorque - 0.5d)
                        TargetTorque += 0.5d;
                    else
                        TargetTorque = OptionsManagement.GetInstance.MaxTorque;
                    SetTorque(TargetTorque);
                }
                if (CurrentTimerSetting == TimerValueEnum.DownRPM)
                {
                    // Only values at or below 2 are set to 2; larger values drop by 1 per tick.
                    if (TargetRPM > 2.0d)
                        TargetRPM -= 1.0d;
                    else
                        TargetRPM = 2.0d;
                    SetRev(TargetRPM);
                }
                if (CurrentTimerSetting == TimerValueEnum.UpRPM)
                {
                    if (TargetRPM < 140.0d)
                        TargetRPM += 1.0d;
                    else
                        TargetRPM = 140.0d;
                    SetRev(TargetRPM);
                }
            }
        }

        #region CurrentControlMode

        public event EventHandler<ControlModeChangedEventArgs> CurrentControlModeChanged;
        public event EventHandler InvalidHBSVersion;
        

        /// <summary>
        /// Static and raised by SetActiveInstance with the new instance as sender, so subscribers
        /// must re-attach their instance events themselves.
        /// </summary>
        public static event EventHandler<EventArgsInstanceChanged> ActiveInstanceChanged;

        public enum InstanceType { Internal, Simulation, Remote, coscomv4, ergoline };

        /// <summary>
        /// Carries the instance that was active before the switch and the one active after it.
        /// OldInstance is null on the first switch.
        /// </summary>
        public class EventArgsInstanceChanged : EventArgs
        {
            public IHBSInterface OldInstance;
            public IHBSInterface NewInstance;

            public EventArgsInstanceChanged(IHBSInterface old, IHBSInterface newOne)
            {
                this.OldInstance = old;
                this.NewInstance = newOne;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException until SetActiveInstance has chosen an implementation.
        /// The field is read again after the lock is released.
        /// </summary>
        public static IHBSInterface GetInstance { 
            get {
                lock (LockGetInstance)
                {
                    if (MyActiveInstance == null)
                    {
                        throw new InvalidOperationException("Instance must be created before!");
                    }
                }

                return MyActiveInstance;
            }

        }

        /// <summary>
        /// Captures the previous instance, then picks or lazily obtains the implementation for type
        /// under LockGetInstance. ActiveInstanceChanged is raised after the lock, even when the
        /// same type is chosen again or an unknown type leaves the instance unchanged; old and new
        /// are then the same.
        /// </summary>
        public static void SetActiveInstance(InstanceType type)
        {
            IHBSInterface OldInstance = MyActiveInstance;
            lock (LockGetInstance)
            {
                switch (type)
                {
                    case InstanceType.Internal: {
                        if (MyHBSInterface == null)
                        {
                            MyHBSInterface = new HBSInterface();
                        }
                        MyActiveInstance = MyHBSInterface;
                        break;
                    }
                    case InstanceType.Remote: {
                        if (MyHBSRemote == null)
                        {
                            MyHBSRemote = HBSRemote.GetInstance;
                        }
                        MyActiveInstance = MyHBSRemote;
                        break;
                    }
                    case InstanceType.Simulation: {
                        if (MyHBSSimulation == null)
                        {
                            MyHBSSimulation = HBSSimulation.Instance;
                        }
                        MyActiveInstance = MyHBSSimulation;
                        break;
                    }
                    case InstanceType.coscomv4:
                        {
                            if (MyHBSCoscom == null)
                                MyHBSCoscom = coscomv4HBS.Instance;
                            MyActiveInstance = MyHBSCoscom;
                            break;
                        }
                    case InstanceType.ergoline:
                        {
                            if (myHBSErgoline == null)
                                myHBSErgoline = ErgolineHBS.Instance;
                            MyActiveInstance = myHBSErgoline;
                            break;
                        }
                    default:
                        break;
                }  
            }

            if (ActiveInstanceChanged != null)
                ActiveInstanceChanged(MyActiveInstance, new EventArgsInstanceChanged(OldInstance, MyActiveInstance) );


        }

        /// <summary>
        /// Reads the field without taking LockGetInstance.
        /// </summary>
        public static bool InstanceCreated
        {
            get { return MyActiveInstance != null; }
        }

        /// <summary>
        /// Same check and result as GetInstance.
        /// </summary>
        public static IHBSInterface Instance
        {
            get {
                lock (LockGetInstance)
                {
                    if (MyActiveInstance == null)
                    {
                        throw new InvalidOperationException("Instance must be created before!");
                    }
                }

                return MyActiveInstance;
            }
        }

        /// <summary>
        /// Setting the same mode again does nothing. A real change marks MyControlModeChanged, so
        /// the next TargetLoadControl restarts its ramp from the measured value. The event is
        /// raised outside the lock, unless the caller (SetRev) holds it.
        /// </summary>
        public HBSControlMode CurrentControlMode
        {
            get { return MyCurrentControlMode; }
            set
            {
                lock (LockControlMode)
                {
                    if (MyCurrentControlMode == value)
                        return;

                    MyCurrentControlMode = value;
                    MyControlModeChanged = true;
                }

                if (CurrentControlModeChanged != null)
                    CurrentControlModeChanged(this, new ControlModeChangedEventArgs(MyCurrentControlMode));
            }
        }
        #endregion

        /// <summary>
        /// Bound in TryConnect. Unlike ServiceControl, none of the disconnect paths clear it, so it
        /// keeps the last device's setup service.
        /// </summary>
        XDOP.pelletec.service.ISHBSSetup ServiceSetup;

        /// <summary>
        /// Null until TryConnect binds it, and cleared again by DisposeDevice and by a status drop.
        /// DoThings skips actions while it is null.
        /// </summary>
        XDOP.pelletec.service.ISHBSControl ServiceControl;
        XDOP.pelletec.device.IDHBS_E2_1 MyDevice;



        /// <summary>
        /// The ramped torque setpoint in newton-metres, sent in hundredths.
        /// </summary>
        double MyControlTorqueSet = 0.0d;
        /// <summary>
        /// Set by the CurrentControlMode setter and cleared by the first ramp step that follows,
        /// which seeds the setpoint from the measured value.
        /// </summary>
        bool MyControlModeChanged = false;

        Task MyDoThingsTask;
        /// <summary>
        /// Set to true by every teardown path and to false only by StartDoThings. DoThings checks
        /// it once per pass.
        /// </summary>
        bool Abort;

        /// <summary>
        /// Called only at the end of a successful TryConnect, after any earlier worker has been
        /// told to stop and waited on for up to 2 s.
        /// </summary>
        void StartDoThings()
        {
            Abort = false;
            MyDoThingsTask = Task.Run(delegate {
                DoThings();
            });
        }

        /// <summary>
        /// Each pass takes at most one action. With an empty queue it waits up to 100 ms for a
        /// pulse, so Abort is seen within about 100 ms even with no traffic. Actions dequeued while
        /// ServiceControl is null are dropped.
        /// </summary>
        void DoThings()
        {
            while (Abort == false)
            {
                XDOPAction Action;
                // A struct local must have all fields assigned before use, even though the switch
                // below only runs after a real action has been dequeued.
                Action.Action = XDOPActionEnum.SETPOWER;
                Action.Parameter = null;
                bool ActionFound = false;
                lock (MyActions)
                {
                    if (MyActions.Count > 0)
                    {
                        Action = MyActions.Dequeue();
                        ActionFound = true;
                    }
                    else
                    {
                        // Monitor.Wait releases the lock while waiting and returns on Pulse or
                        // after 100 ms; the loop then checks the queue again.
                        Monitor.Wait(MyActions, 100);
                    }
                }

                if (ActionFound && ServiceControl != null)
                {
                    try
                    {
                        if (MyDevice != null)
                        {
                            // A released or missing status disposes the device first. That also
                            // sets Abort, so the loop ends after this action.
                            if (MyDevice.ConnectionStatus == null || MyDevice.ConnectionStatus.Status == ConnectionStatus.ConnectionStatusFlag.Released)
                            {
                                DisposeDevice();
                            }
                        }

                        switch (Action.Action)
                        {
                            case XDOPActionEnum.SETPOWER:
                                {
                                    DoSetPower((PowerValue)Action.Parameter[0]);
                                    break;
                                }
                            case XDOPActionEnum.SETTORQUE:
                                {
                                    DoSetTorque((ushort)Action.Parameter[0]);
                                    break;
                                }
                            case XDOPActionEnum.SETREV:
                                {
                                    DoSetRev((double)Action.Parameter[0]);
                                    break;
                                }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error Do Things: " + ex.Message);
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
                    }
                }
            }
        }

        #region (Command) IncPower
        /// <summary>
        /// Starts or redirects the repeating ramp: the first step comes after 300 ms, then one
        /// every 300 ms. Another Inc/Dec call replaces the direction, and HoldLoad stops it. The
        /// other Inc/Dec commands below work the same way.
        /// </summary>
        public void IncPower()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.UpPower;
                ChangeTimer.Change(300, 300);
            }
        }
        #endregion

        #region (Command) DecPower
        public void DecPower()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.DownPower;
                ChangeTimer.Change(300, 300);
            }
        }
        #endregion

        #region (Command) IncTorque
        public void IncTorque()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.UpTorque;
                ChangeTimer.Change(300, 300);
            }
        }
        #endregion

        #region (Command) DecTorque
        public void DecTorque()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.DownTorque;
                ChangeTimer.Change(300, 300);
            }
        }
        #endregion

        #region (Command) IncRPM
        public void IncRPM()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.UpRPM;
                ChangeTimer.Change(300, 300);
            }
        }
        #endregion

        #region (Command) DecRPM
        public void DecRPM()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.DownRPM;
                ChangeTimer.Change(300, 300);
            }
        }
        #endregion

        #region (Command) HoldLoad
        /// <summary>
        /// Stops the ticks; the target keeps the last value it was stepped to. A tick already
        /// running finishes first, because both take LockChangeTimer.
        /// </summary>
        public void HoldLoad()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.None;
                ChangeTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }
        #endregion

        #region (Command) SetPower
        /// <summary>
        /// Sends nothing itself. It sets the target first and the mode second, so mode-change
        /// subscribers see the new target, and TargetLoadControl then ramps toward it.
        /// </summary>
        public void SetPower(PowerValue target)
        {
            TargetPower = target;

            CurrentControlMode = HBSControlMode.Power;
        }

        #endregion
        #region (Command) SetTorque
        /// <summary>
        /// Like SetPower: only the target and the mode change, and the torque reaches the device
        /// through TargetLoadControl's ramp.
        /// </summary>
        public void SetTorque(double torque)
        {
            TargetTorque = torque;
            CurrentControlMode = HBSControlMode.Torque;
            
        }
        #endregion
        #region GetFlywheelData
        /// <summary>
        /// Zeroes all outputs, then reads six groups of values from the setup service in a fixed
        /// order. A missing service or any failing call raises E154 and returns false; values read
        /// before the failure may already be filled in.
        /// </summary>
        public bool GetCalibrationData(out ushort ratio, out byte slipVal, out ushort sliptorque, out short offset, out byte table, out ushort adj, out float scale, out float p, out float i, out float d)
        {
            ratio = 0;
            slipVal = 0;
            sliptorque = 0;
            offset = 0;
            adj = 0;
            table =0;
            scale = 0;
            p = 0;
            i = 0;
            d = 0;

            try {
                ServiceSetup.GetTmRatio(ref ratio);
                ServiceSetup.GetSlip(ref slipVal, ref sliptorque);
                ServiceSetup.GetBaseFrictionOffset(ref offset);
                ServiceSetup.GetCalTable(ref table);
                ServiceSetup.GetFieldAdj(ref adj);
                ServiceSetup.GetIsoPID(ref scale, ref p, ref i, ref d);
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154);
                return false;
            }

            return true;
        }
        #endregion

        #region GetFirmwareVersion
        /// <summary>
        /// Returns "major.minor", for example "2" and "14" give "2.14", and discards the info
        /// string. On failure it raises E154 and returns "". TryConnect compares this whole string
        /// against the update's major version.
        /// </summary>
        public string GetFirmwareVersion()
        {
            try
            {
                string info = "";
                string major = "";
                string minor = "";
                ServiceSetup.GetVersion(ref info, ref major, ref minor);
                return major + "." + minor;
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154);
                return "";
            }
        }
        #endregion

        /// <summary>
        /// Checksums the first length bytes of input; later bytes are ignored. Every four bytes are
        /// packed little-endian, so 01 02 03 04 becomes 0x04030201, bit-reversed by IntReverse and
        /// passed to stm32Crc. length must not exceed the array and must be a multiple of 4. Zero
        /// length returns the initial value 0xFFFFFFFF.
        /// </summary>
        internal static uint sam3sCrc(byte[] input, int length)
        {
            if (length > input.Length)
                throw new Exception("length > input.Length");

            if (length % 4 != 0)
                throw new Exception("length must be multiple of 4");

            int i = 0;
            int j = 0;
            uint[] buf = new uint[length / 4];
            // conversion to uint, little endian
            while (i < length)
            {
                uint tmp;
                tmp = input[i] | (((uint)input[i + 1]) << 8) | (((uint)input[i + 2]) << 16) | (((uint)input[i + 3]) << 24);
                buf[j] = IntReverse(tmp);
                i += 4;
                j++;
            }

            return stm32Crc(buf);

            
            
        }

        /// <summary>
        /// Mirrors the bit order: bit i moves to bit 31-i, so 0x00000001 becomes 0x80000000.
        /// </summary>
        private static uint IntReverse(uint src)
        {
            uint ret = 0;
            for (int i = 0; i < 32; i++)
            {
                uint tmp = ((1 << i) & src) != 0 ? (uint)1 : (uint)0;
                ret |= tmp << (31 - i);
            }
            return ret;
        }

        /**
         * Familiy/Model STM32F1xx
         * Polynom       0x04C11DB7 (Ethernet - 32 Bit CRC)
         * Initial value 0xFFFFFFFF
         * Input Data    Reverse: 32-bit word
         * Output Data   32-bit
         **/
        private static uint stm32Crc(uint[] input)
        {
            uint polynom = 0x04C11DB7;
            uint result = 0xFFFFFFFF;
            uint tmp;
            // The CRC register is kept as 32 single bits, with bin[0] as the least significant
            // bit.
            uint[] bin = new uint[32];
            int k = 0;
            // initial value, swap to bits
            for (int i = 0; i < 32; i++)
            {
                bin[i] = (result >> i) & 1;
            }
            // convert each int to bit array and calculate crc
            foreach (uint data in input)
            {
                // Feeds each word from bit 31 down. Because sam3sCrc bit-reverses every word
                // first, each original word enters least significant bit first.
                for (int i = 0; i < 32; i++)
                {
                    // Snapshots the register before the shift, because the loop below overwrites
                    // bin while still needing the old bits.
                    tmp = (bin[31] << 31) + (bin[30] << 30) + (bin[29] << 29) + (bin[28] << 28) +
                            (bin[27] << 27) + (bin[26] << 26) + (bin[25] << 25) + (bin[24] << 24) +
                            (bin[23] << 23) + (bin[22] << 22) + (bin[21] << 21) + (bin[20] << 20) +
                            (bin[19] << 19) + (bin[18] << 18) + (bin[17] << 17) + (bin[16] << 16) +
                            (bin[15] << 15) + (bin[14] << 14) + (bin[13] << 13) + (bin[12] << 12) +
                            (bin[11] << 11) + (bin[10] << 10) + (bin[9] << 9) + (bin[8] << 8) +
                            (bin[7] << 7) + (bin[6] << 6) + (bin[5] << 5) + (bin[4] << 4) +
                            (bin[3] << 3) + (bin[2] << 2) + (bin[1] << 1) + bin[0];

                    // Feedback is the incoming data bit XOR the register's top bit. The
                    // polynomial's bit 0 is 1, so the new low bit is just the feedback.
                    bin[0] = ((data >> (31 - i)) & 1) ^ bin[31];
                    for (k = 1; k < 32; k++)
                    {
                        // Shifts the register left by one and XORs in the polynomial when the
                        // feedback is 1, the same as result = (result << 1) ^ (feedback ? polynom
                        // : 0).
                        bin[k] = (bin[0] & ((polynom >> k) & 1))
                               ^ ((tmp >> (k - 1)) & 1);
                    }
                }
                // Rebuilt after each word. There is no final XOR, so the value after the last word
                // is returned as it is.
                result = (bin[31] << 31) + (bin[30] << 30) + (bin[29] << 29) + (bin[28] << 28) +
                            (bin[27] << 27) + (bin[26] << 26) + (bin[25] << 25) + (bin[24] << 24) +
                            (bin[23] << 23) + (bin[22] << 22) + (bin[21] << 21) + (bin[20] << 20) +
                            (bin[19] << 19) + (bin[18] << 18) + (bin[17] << 17) + (bin[16] << 16) +
                            (bin[15] << 15) + (bin[14] << 14) + (bin[13] << 13) + (bin[12] << 12) +
                            (bin[11] << 11) + (bin[10] << 10) + (bin[9] << 9) + (bin[8] << 8) +
                            (bin[7] << 7) + (bin[6] << 6) + (bin[5] << 5) + (bin[4] << 4) +
                            (bin[3] << 3) + (bin[2] << 2) + (bin[1] << 1) + bin[0];

            }
            return result;
        }
        #region UpdateData
        /// <summary>
        /// Failures raise E154 and are rethrown, so the caller stops the firmware transfer.
        /// </summary>
        public void UpdateData(byte[] update)
        {
            try
            {
                ServiceSetup.UpdateData(update);
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154);
                throw;
            }
        }

        /// <summary>
        /// Unlike UpdateData, a failure here only raises E154 and is not rethrown, so the caller
        /// gets no exception.
        /// </summary>
        public void UpdateEnd()
        {
            try
            {
                ServiceSetup.UpdateEnd();
            }
            catch (Exception ex)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154);
            }
        }
        #endregion

        /// <summary>
        /// Takes LockControlMode and then MyActions, the same order as TargetLoadControl. Switching
        /// to Iso makes TargetLoadControl return without sending power or torque. The rpm is queued
        /// at once as a boxed double, which is the type DoThings expects.
        /// </summary>
        public void SetRev(double rev)
        {
            lock (LockControlMode)
            lock (MyActions)
            {
                TargetRPM = rev;
                CurrentControlMode = HBSControlMode.Iso;

                MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETREV, new object[] { rev }));
                Monitor.Pulse(MyActions);
            }
        }

        /// <summary>
        /// Sends power in tenths of a watt. For 123.45 W, 1234.5 is rounded to one decimal, still
        /// 1234.5, and the ushort cast truncates it to 1234; ServiceControl_PowerChanged divides by
        /// 10 again. Both catch blocks log, raise E154 and swallow, so DoThings never sees the
        /// failure.
        /// </summary>
        public void DoSetPower(PowerValue watts)
        {
            try
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set Power: " + watts.GetValue(PowerValue.PowerUnitEnum.W).ToString("N2") + " W");
                ServiceControl.SetPower((ushort)Math.Round((watts.GetValue(PowerValue.PowerUnitEnum.W) * 10) , 1));
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Power (" + ex.Message + ") failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Power (" + ex.Message + ") failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
        }

        /// <summary>
        /// torque already arrives in hundredths of a newton-metre, so the logged number is that raw
        /// value. Failures are logged and raise E154 without being rethrown.
        /// </summary>
        public void DoSetTorque(ushort torque)
        {
            try
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set Torque: " + torque.ToString("N2") + " Nm");
                ServiceControl.SetTorque(torque);
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Torque (" + ex.Message + ") failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Torque (" + ex.Message + ") failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
        }

        /// <summary>
        /// The ushort cast drops the fraction, so 87.9 is sent as 87. TargetRPM is updated to the
        /// unrounded value only after the call succeeds, on the worker thread.
        /// </summary>
        void DoSetRev(double rev)
        {
            try
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set Rev: " + rev.ToString() + " rpm");
                ServiceControl.SetRev((ushort)rev);
                TargetRPM = rev;
            }
            catch (XDOPException ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Rev (" + ex.Message + ") failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set Rev (" + ex.Message + ") failed: " + ex.Message);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
            }
        }


        public string GetConnectionParameter
        {
            get { return "internHBS"; }
        }

        /// <summary>
        /// Makes sure the handler is attached to MSRInterface's ConnectionChanged only once,
        /// however often TryConnect runs.
        /// </summary>
        bool FirstConnect = true;

        /// <summary>
        /// Returns true only after the device is found and connected, both services are bound, the
        /// worker is running and E154 has been cleared. It returns false when no internal control
        /// service is available or another attempt is running. Any failure in discovery, binding or
        /// startup disposes the new device, raises ConnectionChanged(false) and returns false.
        /// </summary>
        public bool TryConnect()
        {
            lock (this)
            {
                if (FirstConnect)
                {
                    FirstConnect = false;
                    MSRInterface.GetInstance.ConnectionChanged += GetInstance_ConnectionChanged;
                }
            }

            // The service is taken only from the concrete MSRInterface; with any other
            // implementation the public field's current value is used.
            if (MSRInterface.GetInstance is MSRInterface)
            {
                TryConnectService = ((MSRInterface)MSRInterface.GetInstance).MyInternalControlService;
            }
            if (TryConnectService == null)
                return false;

            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "TRY REAL HBS");
            // Moving the service out and clearing the field means a second call returns false
            // unless MSRInterface supplies the service again.
            MyInternalControlService = TryConnectService;
            TryConnectService = null;

            lock (this)
            {
                if (InTryConnect)
                    return false;
                InTryConnect = true;
            }

            try
            {
                try
                {
                    bool WasActive = false;
                    lock (this)
                    {
                        if (MyDevice != null)
                        {
                            // Set before disposing, so the old worker leaves its loop instead of
                            // sending to a dead device.
                            Abort = true;
                            MyDevice.DisposeDevice();
                            MyDevice = null;
                            WasActive = true;
                        }
                    }

                    if (WasActive)
                    {
                        // A 200 ms pause runs only when a device was actually torn down.
                        Thread.Sleep(200);
                    }

                    if (MyDoThingsTask != null)
                    {
                        try
                        {
                            // Waits at most 2 s; a worker that has not stopped by then does not
                            // block the new connection.
                            MyDoThingsTask.Wait(2000);
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    if (ConnectionChanged != null)
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                }
                catch (Exception ex)
                {
                }

                // create a TransportCollection to use in DeviceFinder
                ITransport Transport = null;
                // The device object is created before discovery and set back to null if nothing is
                // found.
                lock (this)
                {
                    // create device
                    MyDevice = new HBS_E2_1();
                }
                List<ITransport> transportCollection = new List<ITransport>();

                // The list holds only the transport built on the internal control service, so the
                // loop runs at most once.
                transportCollection.Add(new HBSTransport(MyInternalControlService));

                bool Found = false;

                foreach (ITransport serialTransport in transportCollection)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "hbs new loop");

                    try
                    {
                        Transport = serialTransport;

                        // create global setting for protocol
                        ProtocolOptions MyOptions = new ProtocolOptions();
                        // Normal messages time out after 3 s and service descriptions after 13 s;
                        // messages must carry a checksum.
                        MyOptions.MessageTimeout = 3000;
                        MyOptions.ServiceDescriptionMessageTimeout = 13000;
                        // activate checksum
                        MyOptions.ChecksumIsMandatory = true;

                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Try find HBS real");

                        Core.GetInstance.GetTransportId(Transport);

                        IDevicesInformation di = XDOP.Level1.DeviceFinder.GetInstance.FindAllDevices(new List<ITransport>() { Transport }, MyOptions);

                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Found " + di.Count.ToString());

                        foreach (IDeviceInformation device in di)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "device: " + device.DeviceType);
                        }

                        // With no device on this transport, it is closed and the loop moves on,
                        // which here ends the search with Found false.
                        if (di.Count == 0)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no hbs found on this");
                            // device not found try next transport
                            try
                            {
                                if (Transport != null)
                                    Transport.Close();
                            }
                            catch (Exception ex)
                            {
                            }
                            continue;
                        }

                        // did find one -> connect to device
                        if(MyDevice != null)
                            MyDevice.Connect(Transport, MyOptions);
                        Found = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "connection error hbs: " + ex.Message);
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "connection error hbs: " + ex.Message);
                        try
                        {
                            if (Transport != null)
                                Transport.Close();
                        }
                        catch (Exception ex2)
                        {
                        }
                    }
                }

                if (Found == false)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no hbs found 1");

                    lock (this)
                    {
                        MyDevice = null;
                    }

                    if (ConnectionChanged != null)
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));

                    InTryConnect = false;
                    return false;
                }
  
                // Subscribed only after a successful connect, so a later drop runs
                // ConnectionStatus_ConnectionStatusFlagChanged.
                MyDevice.ConnectionStatus.ConnectionStatusFlagChanged += new EventHandler<ConnectionStatusFlagChangedEventArgs>(ConnectionStatus_ConnectionStatusFlagChanged);

                // instantiate HBS services
                foreach (CodeGenerator.IServiceObjectHBSE2 obj in MyDevice.Services)
                {
                    if (obj.ServiceType == XDOP.pelletec.service.HBSControl.CodeGeneratorServiceType)
                    {
                        ServiceControl = (XDOP.pelletec.service.ISHBSControl)obj;
                    }
                    if (obj.ServiceType == XDOP.pelletec.service.HBSSetup.CodeGeneratorServiceType)
                    {
                        ServiceSetup = (XDOP.pelletec.service.ISHBSSetup)obj;
                    }
                }

                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "services hbs: " + (ServiceControl != null ? "YES" : "No") + (ServiceSetup != null ? "Yes" : "NO"));
                // Both services are needed: control for commands and measurements, setup for
                // version and update calls. Missing either disposes the device and fails.
                if ((ServiceControl == null) || (ServiceSetup == null))
                {
                    try
                    {
                        lock (this)
                        {
                            if(MyDevice != null)
                                MyDevice.DisposeDevice();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    lock (this)
                    {
                        MyDevice = null;
                    }
                    InTryConnect = false;
                    return false;
                }

                // Each handler is subscribed and then called once with the current value, so the
                // Actual properties are correct before the first change event.
                ServiceControl.PowerChanged += ServiceControl_PowerChanged;
                ServiceControl_PowerChanged(ServiceControl.Power);
                ServiceControl.TorqueChanged += ServiceControl_TorqueChanged;
                ServiceControl_TorqueChanged(ServiceControl.Torque);
                ServiceControl.RevChanged += ServiceControl_RevChanged;
                ServiceControl_RevChanged(ServiceControl.Rev);

                // Check Firmwareversion
                string firmwareVersion = GetFirmwareVersion();
                ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionHBS_003, typeof(OptionString))).Value = firmwareVersion;

                // The firmware string was stored as an option just before. A mismatch is flagged
                // only if the update check succeeds, its major version is not empty, it differs
                // from the whole "major.minor" firmware string, and the firmware does not start
                // with "99.". For example "2.14" against "2.15" is flagged, while "99.3" never is.
                string version = "";
                string major = "";
                string minor = "";
                string updateInfo;
                byte updateKind;
                string updateFile;
                if (MCU_VI.Logic.Service.Update.Update.Instance.CheckForUpdate(null, out version, out major, out minor, true, out updateInfo, out updateKind, out updateFile) && (major!= "") && !major.Equals(firmwareVersion) && !firmwareVersion.StartsWith("99."))
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "invalid HBS version: \"" + major + "\", expected: \"" + firmwareVersion + "\"");
                    InvalidHBSVersionFound = true;

                    if (InvalidHBSVersion != null)
                        InvalidHBSVersion(this, new EventArgs());
                }

                // Started only after ServiceControl is bound, so the worker does not drop the
                // first queued actions.
                StartDoThings();

                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "start do things");
                if(ConnectionChanged != null)
                    ConnectionChanged(this, new ConnectionChangedEventArgs(true));
            }
            catch (Exception ex)
            {
                try
                {
                    lock (this)
                    {
                        if(MyDevice != null)
                            MyDevice.DisposeDevice();
                    }
                }
                catch (Exception ex2)
                {
                }
                lock (this)
                {
                    MyDevice = null;
                }

                if (ConnectionChanged != null)
                    ConnectionChanged(this, new ConnectionChangedEventArgs(false));

                InTryConnect = false;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no hbs END");
                return false;
            }
            InTryConnect = false;

            // Only a full success clears the communication error that the failure paths raise.
            if (ErrorManagement.GetInstance.IsErrorActive(ErrorManagement.RunningMachineError.E154))
                ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E154);

            return true;
        }

        /// <summary>
        /// When MSRInterface reports a connection while E154 is active, a reconnect is started on
        /// the thread pool; its result is ignored.
        /// </summary>
        private void GetInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                if (ErrorManagement.GetInstance.IsErrorActive(ErrorManagement.RunningMachineError.E154))
                {
                    Task.Run(delegate {
                        TryConnect();
                    });
                }
            }
        }

        public bool IncompatibelHBSVersion
        {
            get { return InvalidHBSVersionFound; }
        }

        /// <summary>
        /// Revolutions arrive in hundredths of an rpm.
        /// </summary>
        void ServiceControl_RevChanged(ushort newValue)
        {
            ActualRPM = (double)newValue / 100;
        }

        void ServiceControl_TorqueChanged(ushort newValue)
        {
            ActualTorque = (double)newValue / 100;
        }

        /// <summary>
        /// Power arrives in tenths of a watt, so 1234 becomes 123.4 W. A new PowerValue is created
        /// each time instead of changing the old one.
        /// </summary>
        void ServiceControl_PowerChanged(ushort newValue)
        {
            ActualPower = new PowerValue((double)newValue / 10);
        }

        /// <summary>
        /// Any status other than Connected stops the worker, raises E154 and
        /// ConnectionChanged(false), disposes the device while ignoring errors, clears
        /// ServiceControl, and waits up to 2 s for the worker.
        /// </summary>
        void ConnectionStatus_ConnectionStatusFlagChanged(object sender, ConnectionStatusFlagChangedEventArgs e)
        {
            if (e.NewStatus != ConnectionStatus.ConnectionStatusFlag.Connected)
            {
                Abort = true;
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, null);
                if (ConnectionChanged != null)
                    ConnectionChanged(this, new ConnectionChangedEventArgs(false));

                if(MyDevice != null)
                {
                    try
                    {
                        MyDevice.DisposeDevice();
                    }
                    catch (Exception ex)
                    {
                    }
                    MyDevice = null;
                    ServiceControl = null;
                }

                if (MyDoThingsTask != null)
                {
                    try
                    {
                        MyDoThingsTask.Wait(2000);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Always sets Abort and waits up to 2 s for the worker. The device is disposed and the
        /// disconnect event raised only if a device exists. DoThings also calls this on its own
        /// thread when the device reports Released.
        /// </summary>
        public void DisposeDevice()
        {
            Abort = true;
            if (MyDevice != null)
            {
                MyDevice.DisposeDevice();
                MyDevice = null;
                ServiceControl = null;

                if (ConnectionChanged != null)
                    ConnectionChanged(this, new ConnectionChangedEventArgs(false));
            }
            if (MyDoThingsTask != null)
            {
                try
                {
                    MyDoThingsTask.Wait(2000);
                }
                catch (Exception)
                {
                }
           
            }
        }

        /// <summary>
        /// Only releases the change timer; the device and the worker are left as they are, so
        /// DisposeDevice must be called separately to stop them.
        /// </summary>
        public void Dispose()
        {
            if (ChangeTimer != null)
            {
                try
                {
                    ChangeTimer.Dispose();
                }
                catch (Exception ex)
                {
                }
            }
        }
    }
}
