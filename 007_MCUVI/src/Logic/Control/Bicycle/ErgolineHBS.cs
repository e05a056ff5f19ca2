/*
 * Drives an ergometer bicycle over a serial line through ErgolineProtokoll, as a singleton created
 * on first access. Callers set a target power, torque or cadence through SetPower, SetTorque or
 * SetRev, or through the Inc/Dec methods, which repeat small steps from a 300 ms timer; each of
 * these switches CurrentControlMode. Each call of TargetLoadControl moves a set value one step
 * toward the target and queues a command in MyActions. A background loop started by TryConnect
 * takes one queued command at a time, sends it, then polls the actual power and RPM and publishes
 * them through the Actual* properties and their events. Static DoSearch and SearchPort probe free
 * serial ports for such a device and add matches to the UDP broadcast device list.
 */
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace MCU_VI.Logic.Control.Bicycle
{
    /// <summary>
    /// Implements IHBSInterface. State is shared between caller threads, the change timer's
    /// thread-pool callbacks and the DoThings task. LockControlMode guards the control mode and the
    /// ramp, LockChangeTimer guards the timer direction, lock(MyActions) guards the command queue,
    /// and lock(this) guards the assignments of MyProtocol in TryConnect.
    /// </summary>
    internal class ErgolineHBS : IHBSInterface, IDisposable
    {
        public static ErgolineHBS Instance
        {
            get
            {
                // The constructor is private, so this getter is the only way to obtain an
                // instance; the first access creates it.
                if (MyInstance == null)
                    MyInstance = new ErgolineHBS();
                return MyInstance;
            }
        }

        /// <summary>
        /// Get current config of HBS
        /// </summary>
        /// <param name="currentMode">Return current mode</param>
        /// <param name="param">Return parameter of target value (e.g. load control in watts)</param>
        public void GetCurrentHBSMode(out HBSControlMode currentMode, out ushort param)
        {
            // Reports the CurrentMode and LastModeParam fields, which are separate from
            // CurrentControlMode and from the targets set through SetPower, SetTorque and SetRev.
            currentMode = this.CurrentMode;
            param = this.LastModeParam;
        }

        /// <summary>
        /// Returns true if a real HBS device is currently present
        /// </summary>
        public bool IsOnline
        {
            get
            {
                try
                {
                    // Online only means that MyProtocol is non-null. TryConnect assigns it before
                    // opening the port and nulls it again if opening fails, and DisposeDevice
                    // nulls it on close.
                    return MyProtocol != null;
                }
                catch (Exception)
                {
                    MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E154, "");
                    return false;
                }
            }
        }

        /// <summary>
        /// Stops the DoThings loop. StartDoThings clears it; TryConnect and DisposeDevice set it
        /// before closing the port.
        /// </summary>
        private bool Abort;
        private ErgolineProtokoll MyProtocol;
        /// <summary>
        /// The serial port that TryConnect opens and that SearchPort compares against; it must be
        /// set before TryConnect to take effect.
        /// </summary>
        public string PortName = "COM5";
        private ushort LastModeParam;
        private HBSControlMode CurrentMode = HBSControlMode.Power;
        private PowerValue MyTargetPower = new PowerValue(0);
        /// <summary>
        /// The ramped power set value: TargetLoadControl moves it toward the target by one step per
        /// call and queues it for sending.
        /// </summary>
        private PowerValue MyControlPowerSet = new PowerValue(0);
        private PowerValue MyActualPower = new PowerValue(0);
        /// <summary>
        /// The ramped torque set value in Nm; it is queued as hundredths of Nm in a ushort.
        /// </summary>
        private double MyControlTorqueSet;
        private double MyTargetTorque;
        private double MyActualTorque;
        private double MyTargetRPM;
        private double MyActualRPM;
        private HBSControlMode MyCurrentControlMode = HBSControlMode.Power;
        private object LockControlMode = new object();
        private TimerValueEnum CurrentTimerSetting = TimerValueEnum.None;
        /// <summary>
        /// Set when CurrentControlMode changes. The next TargetLoadControl call reseeds the ramp
        /// from the measured actual value and sends a command even if the set value already equals
        /// the target, then clears the flag.
        /// </summary>
        private bool MyControlModeChanged = false;
        /// <summary>
        /// Commands for the DoThings task. Producers enqueue and call Monitor.Pulse while holding
        /// lock(MyActions); the task dequeues one command per loop pass.
        /// </summary>
        private Queue<XDOPAction> MyActions = new Queue<XDOPAction>();

        /// <summary>
        /// Changes the active set value by at most one step per call and queues the result; Iso
        /// mode queues nothing here. Below 40 rpm the goal is scaled by rpm/40, so the load builds
        /// up gradually while the rider is still pedalling slowly.
        /// </summary>
        public void TargetLoadControl()
        {
            double rpm = ActualRPM;
            if (rpm < 40)
            {
                lock (LockControlMode)
                {
                    switch (CurrentControlMode)
                    {
                        case HBSControlMode.Power:
                            // After a mode change, the ramp starts from the measured power so that
                            // the set value does not jump.
                            if (MyControlModeChanged)
                                MyControlPowerSet = ActualPower.Copy();
                            // Example: a TargetPower of 200 W at 20 rpm gives 200 / 40 * 20 = 100
                            // W; at 0 rpm the goal is 0 W.
                            PowerValue target = new PowerValue((TargetPower.GetValue(PowerValue.PowerUnitEnum.W) / 40) * rpm);
                            // A settled ramp sends nothing: the command is queued only when the
                            // set value differs from the goal or the mode has just changed.
                            if (MyControlPowerSet != target || MyControlModeChanged)
                            {
                                MyControlModeChanged = false;
                                if (MyControlPowerSet < target)
                                {
                                    // The step is 1000 / 120 ≈ 8.33 W per call, and the clamp
                                    // below stops it at the goal. Example: a set value of 95 W
                                    // heading for 100 W becomes 103.33 W and is clamped to 100 W.
                                    MyControlPowerSet.Value += 1000.0 / (60 * 2);
                                    if (MyControlPowerSet.Value > target.Value)
                                        MyControlPowerSet.Value = target.Value;
                                }
                                else if (MyControlPowerSet > target)
                                {
                                    MyControlPowerSet.Value -= 1000.0 / (60 * 2);
                                    if (MyControlPowerSet.Value < target.Value)
                                        MyControlPowerSet.Value = target.Value;
                                }
                                lock (MyActions)
                                {
                                    MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETPOWER, new object[] { MyControlPowerSet }));
                                    Monitor.Pulse(MyActions);
                                }
                            }
                            break;
                        case HBSControlMode.Torque:
                            if (MyControlModeChanged)
                                MyControlTorqueSet = ActualTorque;
                            // The torque goal is scaled the same way; for example, 30 Nm at 20 rpm
                            // gives 15 Nm.
                            double torque = (TargetTorque / 40) * rpm;
                            // This torque step equals the ramp's 1000/120 W power step at the
                            // current cadence. With P = T·2π·rpm/60, ΔT = 8.33·60 / (2π·rpm) = 500
                            // / (2π·rpm), which is about 1.33 Nm at 60 rpm. At 0 rpm the division
                            // gives positive infinity, so any step lands on the clamp and the set
                            // value becomes the goal of 0 Nm.
                            double difTorque = 500.0 / (2 * Math.PI) / rpm;
                            if (MyControlTorqueSet != torque || MyControlModeChanged)
                            {
                                MyControlModeChanged = false;
                                if (MyControlTorqueSet < torque)
                                {
                                    MyControlTorqueSet += difTorque;
                                    if (MyControlTorqueSet > torque)
                                        MyControlTorqueSet = torque;
                                }
                                else if (MyControlTorqueSet > torque)
                                {
                                    MyControlTorqueSet -= difTorque;
                                    if (MyControlTorqueSet < torque)
                                        MyControlTorqueSet = torque;
                                }
                                lock (MyActions)
                                {
                                    // The torque is sent as hundredths of Nm truncated to a
                                    // ushort, so 12.345 Nm becomes 1234; DoThings casts
                                    // Parameter[0] back to ushort.
                                    MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETTORQUE, new object[] { (ushort)(MyControlTorqueSet * 100) }));
                                    Monitor.Pulse(MyActions);
                                }
                            }
                            break;
                        // Cadence mode is driven by the SETREV actions that SetRev queues, so
                        // there is no ramp here.
                        case HBSControlMode.Iso:
                            break;
                        default:
                            // Any mode other than Power, Torque and Iso throws out of
                            // TargetLoadControl while LockControlMode is held; the lock is
                            // released as the exception leaves.
                            throw new Exception("not implemented");
                    }
                }
            }
            else
            {
                lock (LockControlMode)
                {
                    switch (CurrentControlMode)
                    {
                        case HBSControlMode.Power:
                            if (MyControlModeChanged)
                                MyControlPowerSet = ActualPower.Copy();
                            // At 40 rpm and above, the unscaled TargetPower is the ramp goal.
                            if (TargetPower != MyControlPowerSet || MyControlModeChanged)
                            {
                                MyControlModeChanged = false;
                                if (MyControlPowerSet < TargetPower)
                                {
                                    MyControlPowerSet.Value += 1000.0 / (60 * 2);
                                    if (MyControlPowerSet.Value > TargetPower.Value)
                                        MyControlPowerSet.Value = TargetPower.Value;
                                }
                                else if (MyControlPowerSet > TargetPower)
                                {
                                    MyControlPowerSet.Value -= 1000.0 / (60 * 2);
                                    if (MyControlPowerSet.Value < TargetPower.Value)
                                        MyControlPowerSet.Value = TargetPower.Value;
                                }
                                lock (MyActions)
                                {
                                    MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETPOWER, new object[] { MyControlPowerSet }));
                                    Monitor.Pulse(MyActions);
                                }
                            }
                            break;
                        case HBSControlMode.Torque:
                            if (MyControlModeChanged)
                                MyControlTorqueSet = ActualTorque;
                            // This is the same cadence-dependent step as below 40 rpm. Since rpm
                            // is at least 40 here, the step is at most 500 / (2π·40) ≈ 1.99 Nm.
                            double difTorque = 500.0 / (2 * Math.PI) / rpm;
                            // Unlike the power branch, this branch queues the torque on every call
                            // at 40 rpm and above, even when the set value already equals the
                            // target.
                            MyControlModeChanged = false;
                            if (MyControlTorqueSet < TargetTorque)
                            {
                                MyControlTorqueSet += difTorque;
                                if (MyControlTorqueSet > TargetTorque)
                                    MyControlTorqueSet = TargetTorque;
                            }
                            else if (MyControlTorqueSet > TargetTorque)
                            {
                                MyControlTorqueSet -= difTorque;
                                if (MyControlTorqueSet < TargetTorque)
                                    MyControlTorqueSet = TargetTorque;
                            }
                            lock (MyActions)
                            {
                                MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETTORQUE, new object[] { (ushort)(MyControlTorqueSet * 100) }));
                                Monitor.Pulse(MyActions);
                            }
                            break;
                        case HBSControlMode.Iso:
                            break;
                        default:
                            throw new Exception("not implemented");
                    }
                }
            }
        }

        private ErgolineHBS()
        {
            // The change timer is created stopped, with an infinite due time and period; the
            // Inc/Dec methods start it and HoldLoad stops it.
            ChangeTimer = new Timer(ChangeTimerMethod, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Raised with false when a connection is dropped or fails to open, and with true after the
        /// command loop has started.
        /// </summary>
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        /// <summary>
        /// Power in Watt
        /// </summary>
        public PowerValue TargetPower
        {
            get
            {
                return MyTargetPower;
            }
            set
            {
                // Each of these setters stores the value and raises its event synchronously on the
                // calling thread, which may be a timer thread or the DoThings task.
                MyTargetPower = value;
                if (TargetPowerChanged != null)
                    TargetPowerChanged(this, new PowerValueEventArgs(MyTargetPower));
            }
        }

        /// <summary>
        /// Power in Watt
        /// </summary>
        public PowerValue ActualPower
        {
            get
            {
                return MyActualPower;
            }
            set
            {
                // ActualPower and ActualRPM are written by the polling in DoThings, so their
                // events fire on that task.
                MyActualPower = value;
                if (ActualPowerChanged != null)
                    ActualPowerChanged(this, new PowerValueEventArgs(MyActualPower));
            }
        }

        public void Reset()
        {
        }

        public void UpdateInit()
        {
        }

        private XDOP.schemas_galdevia_org.service.ISInternalControl MyInternalControlService;

        public double TargetTorque
        {
            get
            {
                return MyTargetTorque;
            }
            set
            {
                MyTargetTorque = value;
                if (TargetTorqueChanged != null)
                    TargetTorqueChanged(this, MyTargetTorque);
            }
        }

        public double ActualTorque
        {
            get
            {
                return MyActualTorque;
            }
            set
            {
                MyActualTorque = value;
                if (ActualTorqueChanged != null)
                    ActualTorqueChanged(this, MyActualTorque);
            }
        }

        public double TargetRPM
        {
            get
            {
                return MyTargetRPM;
            }
            set
            {
                MyTargetRPM = value;
                if (TargetRPMChanged != null)
                    TargetRPMChanged(this, MyTargetRPM);
            }
        }

        public double ActualRPM
        {
            get
            {
                return MyActualRPM;
            }
            set
            {
                MyActualRPM = value;
                if (ActualRPMChanged != null)
                    ActualRPMChanged(this, MyActualRPM);
            }
        }

        private Timer ChangeTimer;

        /// <summary>
        /// The direction in which the change timer is stepping; None means the timer is idle.
        /// </summary>
        private enum TimerValueEnum
        {
            None,
            DownPower,
            UpPower,
            DownTorque,
            UpTorque,
            DownRPM,
            UpRPM
        };

        /// <summary>
        /// Runs on a thread-pool thread every 300 ms while a direction is set, and applies one step
        /// under LockChangeTimer, so a concurrent Inc/Dec/HoldLoad call waits until the step ends.
        /// The limits are 0–500 W in 5 W steps, 0–MaxTorque in 0.5 Nm steps and 2–140 rpm in 1 rpm
        /// steps.
        /// </summary>
        private void ChangeTimerMethod(object o)
        {
            lock (LockChangeTimer)
            {
                if (CurrentTimerSetting == TimerValueEnum.DownPower)
                {
                    // Example: 7 W steps down to 2 W and then to 0 W, because 2 is not above 5.
                    if (TargetPower.Value > 5)
                        TargetPower.Value -= 5;
                    else
                        TargetPower.Value = 0;
                    // Changing Value alters the current target object without going through the
                    // setter. SetPower then reassigns the object, which raises TargetPowerChanged
                    // and switches to Power mode.
                    SetPower(TargetPower);
                }
                if (CurrentTimerSetting == TimerValueEnum.UpPower)
                {
                    if (TargetPower.Value < 500)
                        TargetPower.Value += 5;
                    else
                        TargetPower.Value = 500;
                    SetPower(TargetPower);
                }
                if (CurrentTimerSetting == TimerValueEnum.DownTorque)
                {
                    if (TargetTorque > 0.5)
                        TargetTorque -= 0.5;
                    else
                        TargetTorque = 0;
                    // The torque steps go through the TargetTorque setter, so TargetTorqueChanged
                    // fires once there and once more in SetTorque.
                    SetTorque(TargetTorque);
                }
                if (CurrentTimerSetting == TimerValueEnum.UpTorque)
                {
                    // A step is added while the target is below MaxTorque − 0.5; otherwise the
                    // target becomes MaxTorque. With a MaxTorque of 50, 49 goes to 49.5 and 49.5
                    // goes to 50.
                    if (TargetTorque < Service.OptionsManagement.GetInstance.MaxTorque - 0.5)
                        TargetTorque += 0.5;
                    else
                        TargetTorque = Service.OptionsManagement.GetInstance.MaxTorque;
                    SetTorque(TargetTorque);
                }
                if (CurrentTimerSetting == TimerValueEnum.DownRPM)
                {
                    // Example: 3 rpm steps down to 2 rpm and then stays at 2 rpm.
                    if (TargetRPM > 2)
                        TargetRPM -= 1;
                    else
                        TargetRPM = 2;
                    // SetRev also switches to Iso mode and queues a SETREV action, so holding a
                    // cadence button leaves Power or Torque mode.
                    SetRev(TargetRPM);
                }
                if (CurrentTimerSetting == TimerValueEnum.UpRPM)
                {
                    if (TargetRPM < 140)
                        TargetRPM += 1;
                    else
                        TargetRPM = 140;
                    SetRev(TargetRPM);
                }
            }
        }

        public event EventHandler<PowerValueEventArgs> TargetPowerChanged;
        public event EventHandler<PowerValueEventArgs> ActualPowerChanged;
        public event EventHandler<double> TargetTorqueChanged;
        public event EventHandler<double> ActualTorqueChanged;
        public event EventHandler<double> TargetRPMChanged;
        public event EventHandler<double> ActualRPMChanged;
        public event EventHandler<ControlModeChangedEventArgs> CurrentControlModeChanged;
        public event EventHandler InvalidHBSVersion;

        public HBSControlMode CurrentControlMode
        {
            get
            {
                return MyCurrentControlMode;
            }
            set
            {
                lock (LockControlMode)
                {
                    // Setting the same mode does nothing: MyControlModeChanged stays as it is and
                    // no event fires.
                    if (MyCurrentControlMode == value)
                        return;
                    MyCurrentControlMode = value;
                    MyControlModeChanged = true;
                }
                // The event is raised outside the lock, so handlers run without LockControlMode
                // held, except when called from SetRev, which holds it.
                if (CurrentControlModeChanged != null)
                    CurrentControlModeChanged(this, new ControlModeChangedEventArgs(MyCurrentControlMode));
            }
        }

        /// <summary>
        /// One queued device command. Parameter[0] must be a PowerValue for SETPOWER, a ushort in
        /// hundredths of Nm for SETTORQUE and a double rpm for SETREV, to match the casts in
        /// DoThings.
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

        public enum XDOPActionEnum
        {
            SETPOWER,
            SETTORQUE,
            SETREV
        }

        private Task MyDoThingsTask;

        private void StartDoThings()
        {
            // Abort is cleared before the task starts, so a loop stopped by TryConnect or
            // DisposeDevice can be restarted. The task reference is kept so that those methods can
            // wait for it.
            Abort = false;
            MyDoThingsTask = Task.Run(() =>
            {
                DoThings();
            });
        }

        private void DoThings()
        {
            // Each pass runs at most one queued command and then one power/RPM poll, so commands
            // are handled at the pace of the poll round-trips.
            while (!Abort)
            {
                // This value is a placeholder for the struct variable and is used only when
                // moreActions is true.
                XDOPAction action = new XDOPAction(XDOPActionEnum.SETPOWER, null);
                bool moreActions = false;
                lock (MyActions)
                {
                    if (MyActions.Count > 0)
                    {
                        action = MyActions.Dequeue();
                        moreActions = true;
                    }
                    else
                        Monitor.Wait(MyActions, 100);
                }
                if (moreActions)
                {
                    // A command dequeued while the protocol is null is discarded, and the pass
                    // starts over without polling.
                    if (MyProtocol == null)
                        continue;
                    try
                    {
                        switch (action.Action)
                        {
                            case XDOPActionEnum.SETPOWER:
                                DoSetPower((PowerValue)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.SETTORQUE:
                                DoSetTorque((ushort)action.Parameter[0]);
                                break;
                            case XDOPActionEnum.SETREV:
                                DoSetRev((double)action.Parameter[0]);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Command failures are logged and raised as error E154, but they do not
                        // stop the loop.
                        Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTermError, "Error Do Things: " + e.Message);
                        MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E154, null);
                    }
                }
                try
                {
                    // Power is read with command B and cadence with command D. The first character
                    // of each reply is skipped and the rest is parsed as an integer, so the reply
                    // "X120" gives 120.
                    string resPower = MyProtocol.SendAndReceive("B" + EndCharacter);
                    // A null or one-character reply leaves the previous actual value unchanged.
                    if (resPower != null && resPower.Length > 1)
                    {
                        ActualPower = new PowerValue(int.Parse(resPower.Substring(1, resPower.Length - 1)));
                    }
                    string resRPM = MyProtocol.SendAndReceive("D" + EndCharacter);
                    if (resRPM != null && resRPM.Length > 1)
                    {
                        ActualRPM = int.Parse(resRPM.Substring(1, resRPM.Length - 1));
                    }
                }
                catch (Exception)
                {
                    // After Abort is set, a failing poll ends the loop quietly. Without Abort, the
                    // exception ends the task as faulted, which TryConnect checks before waiting
                    // on the task.
                    if (!this.Abort)
                        throw;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Starts repeated 5 W increases: the first step comes after 300 ms, then one every 300 ms
        /// until HoldLoad is called or another Inc/Dec call replaces the direction.
        /// </summary>
        public void IncPower()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = Bicycle.ErgolineHBS.TimerValueEnum.UpPower;
                ChangeTimer.Change(300, 300);
            }
        }

        public void DecPower()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = Bicycle.ErgolineHBS.TimerValueEnum.DownPower;
                ChangeTimer.Change(300, 300);
            }
        }

        public void IncTorque()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = TimerValueEnum.UpTorque;
                ChangeTimer.Change(300, 300);
            }
        }

        public void DecTorque()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = Bicycle.ErgolineHBS.TimerValueEnum.DownTorque;
                ChangeTimer.Change(300, 300);
            }
        }

        /// <summary>
        /// Cadence steps go through SetRev, so holding this also puts the bicycle into Iso mode.
        /// </summary>
        public void IncRPM()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = Bicycle.ErgolineHBS.TimerValueEnum.UpRPM;
                ChangeTimer.Change(300, 300);
            }
        }

        public void DecRPM()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = Bicycle.ErgolineHBS.TimerValueEnum.DownRPM;
                ChangeTimer.Change(300, 300);
            }
        }

        /// <summary>
        /// Stops the timer and clears the direction. A callback already inside LockChangeTimer
        /// finishes its step first, and one that fires afterwards sees None and does nothing.
        /// </summary>
        public void HoldLoad()
        {
            lock (LockChangeTimer)
            {
                CurrentTimerSetting = Bicycle.ErgolineHBS.TimerValueEnum.None;
                ChangeTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Watt value
        /// </summary>
        public void SetPower(Logic.BaseUnits.PowerValue target)
        {
            // Only stores the target and switches the mode; the power actually sent is ramped by
            // later TargetLoadControl calls. Switching from another mode sets
            // MyControlModeChanged, so the ramp restarts from ActualPower.
            TargetPower = target;
            CurrentControlMode = HBSControlMode.Power;
        }

        /// <summary>
        /// Nm value
        /// </summary>
        public void SetTorque(double torque)
        {
            // As with SetPower, the device only receives ramped values from TargetLoadControl;
            // switching to Torque reseeds the ramp from ActualTorque.
            TargetTorque = torque;
            CurrentControlMode = HBSControlMode.Torque;
        }

        public string GetFirmwareVersion()
        {
            try
            {
                return MyProtocol.SendAndReceive("I" + EndCharacter).TrimEnd('\r');
            }
            catch (Exception)
            {
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E154, "");
                return "";
            }
        }

        public void UpdateData(byte[] update)
        {
        }

        public void UpdateEnd()
        {
        }


        public void SetRev(double rev)
        {
            // Holds LockControlMode and then MyActions, in the same order as TargetLoadControl.
            // This way the new target, the switch to Iso and the queued SETREV take effect
            // together for TargetLoadControl and DoThings.
            lock (LockControlMode)
            lock (MyActions)
            {
                TargetRPM = rev;
                CurrentControlMode = HBSControlMode.Iso;
                MyActions.Enqueue(new XDOPAction(XDOPActionEnum.SETREV, new object[] { rev }));
                Monitor.Pulse(MyActions);
            }
        }

        public void DoSetPower(PowerValue watts)
        {
            try
            {
                Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "Set Power: " + watts.GetValue(PowerValue.PowerUnitEnum.W).ToString("N2") + " W");
                // Watts are formatted with at least three digits and followed by EndCharacter, so
                // 85.4 W is sent as W085 and 7 W as W007.
                MyProtocol.SendAndReceive("W" + watts.GetValue(PowerValue.PowerUnitEnum.W).ToString("000") + EndCharacter, false);
            }
            catch (XDOP.Core.Exception.XDOPException e)
            {
                // Errors are logged and raised as E154 here and are not rethrown, so the catch in
                // DoThings never sees them.
                Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTermError, "Set Power (" + e.Message + ")" + " failed: " + e.Message);
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E154);
            }
            catch (Exception e)
            {
                Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTermError, "Set Power (" + e.Message + ")" + " failed: " + e.Message);
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E154);
            }
        }

        public void DoSetTorque(ushort torque)
        {
            try
            {
                MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "Set Torque: " + ((double)torque / 100).ToString("N2") + " Nm");
                // The device is sent power only. The torque in hundredths is turned back into Nm
                // (1234 becomes 12.34), converted with the current ActualRPM by
                // PowerValue.GetPower, and sent through DoSetPower.
                DoSetPower(new MCU_VI.Logic.BaseUnits.PowerValue(MCU_VI.Logic.BaseUnits.PowerValue.GetPower((double)torque / 100.0, ActualRPM)));
            }
            catch (XDOP.Core.Exception.XDOPException e)
            {
                Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTermError, "Set Torque (" + e.Message + ")" + " failed: " + e.Message);
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E154);
            }
            catch (Exception e)
            {
                Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTermError, "Set Torque (" + e.Message + ")" + " failed: " + e.Message);
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E154);
            }
        }

        private void DoSetRev(double rev)
        {
            try
            {
                // Only logs and stores the cadence in TargetRPM; no command is sent to the device.
                MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTerm, "Set Rev: " + rev.ToString() + " rpm");
                TargetRPM = rev;
            }
            catch (XDOP.Core.Exception.XDOPException e)
            {
                Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTermError, "Set Rev (" + e.Message + ")" + " failed: " + e.Message);
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E154);
            }
            catch (Exception e)
            {
                Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.ShortTermError, "Set Rev (" + e.Message + ")" + " failed: " + e.Message);
                MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E154);
            }
        }

        public string GetConnectionParameter
        {
            get
            {
                return PortName;
            }
        }

        /// <summary>
        /// Reconnects from scratch: closes any open protocol, waits for the loop, opens PortName,
        /// restarts the loop and clears E154 on success. While another attempt is in progress, it
        /// returns false without doing anything.
        /// </summary>
        public bool TryConnect()
        {
            lock (this)
            {
                // The MSR connection handler is attached only on the first call, so repeated
                // attempts do not subscribe again.
                if (FirstConnect)
                {
                    FirstConnect = false;
                    MSRInterface.GetInstance.ConnectionChanged += GetInstance_ConnectionChanged;
                }
            }
            MCU_VI.Logic.Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "TRY REAL HBS");
            lock (this)
            {
                // Prevents overlapping attempts, for example one from
                // GetInstance_ConnectionChanged and one from a caller at the same time; every exit
                // after this point resets the flag.
                if (InTryConnect)
                    return false;
                InTryConnect = true;
            }
            try
            {
                try
                {
                    bool waitForClose = false;
                    lock (this)
                    {
                        if (MyProtocol != null)
                        {
                            // Abort is set before closing so that the loop treats the resulting
                            // poll failure as a normal stop.
                            Abort = true;
                            MyProtocol.Close();
                            MyProtocol = null;
                            waitForClose = true;
                        }
                    }
                    if (waitForClose)
                        Thread.Sleep(200);
                    if (MyDoThingsTask != null)
                    {
                        // A faulted task is not waited on; for any other task, the wait is limited
                        // to 2 s and its exceptions are ignored.
                        if (!MyDoThingsTask.IsFaulted)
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
                    // Handlers are told about the disconnect even when no protocol was open.
                    if (ConnectionChanged != null)
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                }
                catch (Exception)
                {
                }
                lock (this)
                {
                    // MyProtocol is set before the port is opened, so IsOnline is true during the
                    // open attempt.
                    MyProtocol = new ErgolineProtokoll();
                }
                bool opened = false;
                try
                {
                    if (MyProtocol != null)
                        MyProtocol.Open(PortName);
                    opened = true;
                }
                catch (Exception)
                {
                }
                // If opening failed, the protocol is dropped, a disconnect event is raised and
                // false is returned; no loop is started.
                if (!opened)
                {
                    MCU_VI.Logic.Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "no hbs found 1");
                    lock (this)
                    {
                        MyProtocol = null;
                    }
                    if (ConnectionChanged != null)
                        ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                    InTryConnect = false;
                    return false;
                }
                // The loop starts only after a successful open, and the connected event follows
                // it.
                StartDoThings();
                MCU_VI.Logic.Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "start do things");
                if (ConnectionChanged != null)
                    ConnectionChanged(this, new ConnectionChangedEventArgs(true));
            }
            catch (Exception)
            {
                try
                {
                    lock (this)
                    {
                        if (MyProtocol != null)
                            MyProtocol.Close();
                    }
                }
                catch (Exception)
                {
                }
                lock (this)
                {
                    MyProtocol = null;
                }
                if (ConnectionChanged != null)
                    ConnectionChanged(this, new ConnectionChangedEventArgs(false));
                InTryConnect = false;
                MCU_VI.Logic.Service.Logger.Instance.Log(Service.Logger.LogLevel.ShortTerm, "no hbs END");
                return false;
            }
            InTryConnect = false;
            // A successful connect clears E154, the error this class raises when an exchange with
            // the device fails.
            if (Service.ErrorManagement.GetInstance.IsErrorActive(Service.ErrorManagement.RunningMachineError.E154))
                Service.ErrorManagement.GetInstance.ResetErrorOrServiceNote(Service.ErrorManagement.RunningMachineError.E154);
            return true;
        }


        private object LockChangeTimer = new object();
        /// <summary>
        /// The terminator appended to every command sent through MyProtocol.
        /// </summary>
        public string EndCharacter = "\r";
        private bool InTryConnect = false;
        public XDOP.schemas_galdevia_org.service.ISInternalControl TryConnectService = null;
        private static ErgolineHBS MyInstance = null;
        private static IHBSInterface TheInterface = null;
        private static object LockMe = new object();
        private bool FirstConnect = true;

        private void GetInstance_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // When the MSR interface reports a connection while E154 is active, a reconnect is
            // started on a background task so that the event thread is not blocked by TryConnect's
            // waits.
            if (e.IsConnected && Service.ErrorManagement.GetInstance.IsErrorActive(Service.ErrorManagement.RunningMachineError.E154))
                Task.Run(() => TryConnect());
        }

        private bool InvalidHBSVersionFound = false;

        public bool IncompatibelHBSVersion
        {
            get
            {
                return InvalidHBSVersionFound;
            }
        }

        public void DisposeDevice()
        {
            // Stops the loop and closes the port, then waits up to 2 s for the task and clears
            // queued commands so that none are sent after a later reconnect.
            // ConnectionChanged(false) fires only if a protocol was open.
            Abort = true;
            if (MyProtocol != null)
            {
                MyProtocol.Close();
                MyProtocol = null;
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
            lock (MyActions)
                MyActions.Clear();
        }

        public void Dispose()
        {
            // Disposes only the change timer; the connection is closed by DisposeDevice.
            if (ChangeTimer != null)
            {
                try
                {
                    ChangeTimer.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        internal void Beep()
        {
            // Sends K only while connected; a failure raises E154.
            if (MyProtocol != null)
            {
                try
                {
                    MyProtocol.SendAndReceive("K" + EndCharacter, false);
                }
                catch (Exception)
                {
                    MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddError(Service.ErrorManagement.RunningMachineError.E154, "");
                }
            }
        }

        /// <summary>
        /// Holds one token source per port probe in progress. DoSearch clears the list at the
        /// start, and RemoveSearch drops each source after its probe.
        /// </summary>
        private static List<System.Threading.CancellationTokenSource> cancellationTokens = new List<CancellationTokenSource>();

        internal static bool IsSearching = false;
        private static object LockSearch = new object();

        private static void RemoveSearch(CancellationTokenSource tk)
        {
            lock (LockSearch)
            {
                try
                {
                    if (cancellationTokens.Contains(tk))
                        cancellationTokens.Remove(tk);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Probes serial ports one after another for an ergometer and adds each device found to the
        /// UDP broadcast list. While a search runs, a second call returns at once. Any exception
        /// ends the search silently, and finally resets IsSearching in every case.
        /// </summary>
        internal static async Task DoSearch()
        {
            if (IsSearching)
                return;
            IsSearching = true;
            try
            {
                lock (LockSearch)
                    cancellationTokens.Clear();
                string[] list = System.IO.Ports.SerialPort.GetPortNames();
                string twn4Port = MCU_VI.Logic.Communication.NFC.TWN4Basic.GetTWNPortName(0);
                System.IO.Ports.SerialPort portBLE = MCU_VI.Logic.HeartRate.BLED112.BLED112_API.GetPort(Logic.HeartRate.BLED112.BLED112_API.InstanceType.Sensor);
                System.IO.Ports.SerialPort portBLEFTMS = MCU_VI.Logic.HeartRate.BLED112.BLED112_API.GetPort(Logic.HeartRate.BLED112.BLED112_API.InstanceType.FTMSMaster);
                string portNRF = MCU_VI.Logic.HeartRate.NRF.NRF_BLE_API.GetPort();
                foreach (string p in list)
                {
                    // Ports used by Bluetooth, the NFC reader, the BLE and NRF adapters and the
                    // MSR interface are skipped, so probing never opens them.
                    if (NativeMethods.IsBluetoothPort(p))
                        continue;
                    if (twn4Port != null && twn4Port != "")
                    {
                        if (p.Contains(twn4Port))
                            continue;
                    }
                    if (portNRF != null && portNRF != "")
                    {
                        if (p.Contains(portNRF))
                            continue;
                    }
                    if (portBLE != null && portBLE.PortName != "")
                    {
                        string checkCOM = portBLE.PortName;
                        if (checkCOM != null && p.Contains(checkCOM))
                            continue;
                    }
                    if (portBLEFTMS != null && portBLEFTMS.PortName != "")
                    {
                        string checkCOM = portBLEFTMS.PortName;
                        if (checkCOM != null && p.Contains(checkCOM))
                            continue;
                    }
                    if (!MSRInterface.GetInstance.GetConnectionParameter.Contains(p))
                    {
                        CancellationTokenSource tk = new CancellationTokenSource();
                        lock (LockSearch)
                            cancellationTokens.Add(tk);
                        // Each probe is awaited, so a probe of up to about 2 s finishes before the
                        // next port starts.
                        MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice newDevice = await SearchPort(p, tk.Token);
                        if (newDevice != null)
                            MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.Instance.AddUDPDevice(newDevice);
                        RemoveSearch(tk);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsSearching = false;
            }
        }


        internal static async Task<MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice> SearchPort(string port, CancellationToken tk)
        {
            // The port already held by the connected instance cannot be opened a second time, so
            // it is reported directly.
            if (ErgolineHBS.Instance.IsOnline)
            {
                if (Instance.PortName == port)
                    return new MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice(port, false, "\"emotion bicycle (ergoline)\"", "n/a", "", "", "emotion bicycle (ergoline)", MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice.Type.Ergoline_Bicycle, false);
            }
            MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice result = null;
            // Cancellation is checked only here, before the port is opened.
            if (tk.IsCancellationRequested)
                return result;
            try
            {
                using (System.IO.Ports.SerialPort port1 = new SerialPort(port, 9600))
                {
                    port1.Open();
                    // Makes up to two tries: send I, wait 1 s and read whatever has arrived. A
                    // reply starting with either of the checked prefixes identifies the device and
                    // ends the tries.
                    for (int i = 0; i < 2; i++)
                    {
                        port1.Write("I\r");
                        System.Threading.Thread.Sleep(1000);
                        string data = port1.ReadExisting();
                        if (data.Length > 0)
                        {
                            if (data.StartsWith("0900") || data.StartsWith("er900"))
                            {
                                result = new MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice(port, false, "\"emotion bicycle (ergoline)\"", "n/a", "", "", "emotion bicycle (ergoline)", MCU_VI.Logic.Control.MSR.Remote.UDPBroadcast.UDPDevice.Type.Ergoline_Bicycle, false);
                                break;
                            }
                        }
                    }
                    port1.Close();
                }
                return result;
            }
            catch (Exception)
            {
            }
            // A port that cannot be opened or read yields null.
            return result;
        }
    }
}
