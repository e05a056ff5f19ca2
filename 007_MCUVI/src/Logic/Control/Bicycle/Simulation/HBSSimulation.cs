/*
 * Simulates an HBS load unit in memory behind IHBSInterface, as a single lazily created instance.
 * The constructor starts a 500 ms timer and queues a small topmost window that hosts a
 * BicycleSimulation control. On each tick, the timer steps the target power, torque or RPM
 * according to the last Inc/Dec command and re-applies it through SetPower, SetTorque or SetRev,
 * which also switch the control mode. Assigning ActualRPM derives torque or power for the current
 * mode, and TargetLoadControl ramps the actual values toward the targets. Every value change is
 * reported through the events declared below.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;

namespace MCU_VI.Logic.Control.Bicycle.Simulation
{
    internal class HBSSimulation: IHBSInterface, IDisposable
    {
        /// <summary>
        /// Window that hosts bs; it is created in InitSimuWindow and closed when the application's
        /// main window closes.
        /// </summary>
        private Window w;
        /// <summary>
        /// Periodic timer driving TimerCallback; it is disposed either by GuiHelper.AppIsClosing or
        /// by Dispose.
        /// </summary>
        private System.Threading.Timer t;
        /// <summary>
        /// Stays null until the queued InitSimuWindow has run, which is why Dispose checks it
        /// before disposing.
        /// </summary>
        private BicycleSimulation bs;

        private delegate void VoidDelegate();

        /// <summary>
        /// Private so that the only way to get an object is the Instance property.
        /// </summary>
        private HBSSimulation()
        {
            // Created without a due time so it does not fire yet; the Change call below starts it
            // with a first tick after 500 ms and a tick every 500 ms after that.
            t = new System.Threading.Timer(new System.Threading.TimerCallback(TimerCallback));
            t.Change(500, 500); 
            GuiHelper.AppIsClosing += GuiHelper_AppIsClosing;

            // Window creation is queued on the dispatcher of the thread running the constructor,
            // so it happens after the constructor returns rather than inside it; the null argument
            // is ignored by InitSimuWindow.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new VoidDelegate(() => { InitSimuWindow(null); }));
        }

        private void GuiHelper_AppIsClosing(object sender, EventArgs e)
        {
            t.Dispose();
        }

        /// <summary>
        /// The parameter is not used. The window is sized 330 x 170 and kept above other windows,
        /// and the Closing hook below ties its lifetime to the main window.
        /// </summary>
        private void InitSimuWindow(object o)
        {
            bs = new BicycleSimulation();
            w = new Window();
            w.Content = bs;
            w.Width = 330;
            w.Height = 170;
            w.Title = "HBS Simulation";
            w.Topmost = true;
            
            w.Show();
            // Requires Application.Current.MainWindow to exist at the moment this queued call
            // runs; closing the main window closes the simulation window and disposes its content.
            Application.Current.MainWindow.Closing += (s, e) =>
            {
                w.Close();
                bs.Dispose();
            };

        }

        /// <summary>
        /// Lock object guarding the first creation of TheInstance.
        /// </summary>
        private static object LockMe = new object();
        private static HBSSimulation TheInstance = null;

        public static HBSSimulation Instance
        {
            get
            {
                // Taking the lock around the null check means that two threads reading Instance
                // for the first time at once still end up with a single object.
                lock (LockMe)
                {
                    if (TheInstance == null)
                        TheInstance = new HBSSimulation();
                }
                return TheInstance;
            }
        }

        /// <summary>
        /// Ramp the timer applies on every tick. The value stays set until another command replaces
        /// it, so one IncPower call keeps raising the target every 500 ms.
        /// </summary>
        private enum PowerChange
        {
            None,
            DecPower,
            IncPower,
            IncTorque,
            DecTorque,
            IncRPM,
            DecRPM,
            Hold
        }

        /// <summary>
        /// Starts as None, the enum's zero value, so the timer does nothing until a command
        /// arrives.
        /// </summary>
        private PowerChange MyCurrentPowerChange;
        private PowerChange CurrentPowerChange
        {
            get { return MyCurrentPowerChange; }
            set { MyCurrentPowerChange = value; }
        }

        private MCU_VI.Logic.BaseUnits.PowerValue MyActualPower = new PowerValue(0);
        private double MyActualRPM;
        private double MyActualTorque;

        private MCU_VI.Logic.BaseUnits.PowerValue MyTargetPower = new PowerValue(0);
        private double MyTargetRPM;
        private double MyTargetTorque;

        private HBSControlMode MyCurrentControlMode = HBSControlMode.Power;
        /// <summary>
        /// Ramp state used by TargetLoadControl: the torque it currently applies in Torque mode.
        /// </summary>
        private double MyControlTorqueSet;
        /// <summary>
        /// Ramp state used by TargetLoadControl: the power it currently applies in Power mode. It
        /// is changed in place through its Value property.
        /// </summary>
        private PowerValue MyControlPowerSet = new PowerValue(0);

        /// <summary>
        /// Always false, so this simulation never reports a firmware mismatch.
        /// </summary>
        public bool IncompatibelHBSVersion { get { return false; } }

        public string GetFirmwareVersion()
        {
            return "Simu";
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Each tick moves one target by a single step, with limits: power by 5 W within 0..500 W,
        /// torque by 1 Nm within 0..50 Nm, RPM by 1 within 1..140. Example: a 498 W target with
        /// IncPower becomes 503, which is clamped to 500; on later ticks it stays at 500.
        /// </summary>
        private void TimerCallback(Object o)
        {
            switch (CurrentPowerChange)
            {
                case PowerChange.None:
                    break;
                case PowerChange.DecPower:
                    {
                        var targetPowerValue = TargetPower.GetValue(PowerValue.PowerUnitEnum.W);
                        targetPowerValue -= 5;
                        if (targetPowerValue < 0)
                            targetPowerValue = 0;
                        // Replaces TargetPower only when the clamped value differs. SetPower below
                        // still reassigns TargetPower, so TargetPowerChanged fires on every tick
                        // even when the value stays at a limit.
                        if (TargetPower.Value != targetPowerValue)
                            TargetPower = new PowerValue(targetPowerValue);
                        // Going through SetPower (or SetTorque / SetRev in the other cases) also
                        // forces the matching control mode.
                        SetPower(TargetPower);
                        break;
                    }
                case PowerChange.IncPower:
                    {
                        var targetPowerValue = TargetPower.GetValue(PowerValue.PowerUnitEnum.W);
                        targetPowerValue += 5;
                        if (targetPowerValue > 500)
                            targetPowerValue = 500;
                        if (TargetPower.Value != targetPowerValue)
                            TargetPower = new PowerValue(targetPowerValue);
                        SetPower(TargetPower);
                    }
                    break;
                case PowerChange.DecTorque:
                    {
                        var targetTorqueValue = TargetTorque;
                        targetTorqueValue -= 1.00;
                        if (targetTorqueValue < 0.0)
                            targetTorqueValue = 0.0;
                        if (TargetTorque != targetTorqueValue)
                            TargetTorque = targetTorqueValue;
                        SetTorque(TargetTorque);
                        break;
                    }
                case PowerChange.IncTorque:
                    {
                        var targetTorqueValue = TargetTorque;
                        targetTorqueValue += 1.00;
                        if (targetTorqueValue > 50.0)
                            targetTorqueValue = 50.0;
                        if (TargetTorque != targetTorqueValue)
                            TargetTorque = targetTorqueValue;
                        SetTorque(TargetTorque);
                    }
                    break;
                case PowerChange.DecRPM:
                    {
                        var targetRPMValue = TargetRPM;
                        targetRPMValue -= 1;
                        if (targetRPMValue < 1)
                            targetRPMValue = 1;
                        if (TargetRPM != targetRPMValue)
                            TargetRPM = targetRPMValue;
                        SetRev(TargetRPM);
                        break;
                    }
                case PowerChange.IncRPM:
                    {
                        var targetRPMValue = TargetRPM;
                        targetRPMValue += 1;
                        if (targetRPMValue > 140)
                            targetRPMValue = 140;
                        if (TargetRPM != targetRPMValue)
                            TargetRPM = targetRPMValue;
                        SetRev(TargetRPM);
                    }
                    break;
                // Hold falls through to here and leaves all targets unchanged, just like None.
                default:
                    return;
            }
        }

        /// <summary>
        /// Raises ActualPowerChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public PowerValue ActualPower { get => MyActualPower; 
            set
            {
                MyActualPower = value;
                ActualPowerChanged?.Invoke(this, new PowerValueEventArgs(value));
            }
        }

        /// <summary>
        /// Derives the second quantity from P = T·ω with ω = 2π·rpm/60. Example in Power mode: 150
        /// W at 60 rpm gives ω ≈ 6.283 rad/s and a torque of about 23.87 Nm. In Torque mode, 20 Nm
        /// at 90 rpm gives about 188.5 W. At 0 rpm the derived value is set to 0 instead of
        /// dividing by zero, and Iso mode derives nothing.
        /// </summary>
        public double ActualRPM
        {
            get => MyActualRPM;
            set
            {
                MyActualRPM = value;

                switch (CurrentControlMode)
                {
                    case HBSControlMode.Power:
                        if (ActualRPM == 0)
                            ActualTorque = 0;
                        else
                            ActualTorque = ActualPower.GetValue(PowerValue.PowerUnitEnum.W) / (2 * Math.PI * (ActualRPM / 60.0));
                        break;
                    case HBSControlMode.Torque:
                        if (ActualRPM == 0)
                            ActualPower = new PowerValue(0);
                        else
                            ActualPower = new PowerValue(2 * Math.PI * ActualTorque * (ActualRPM / 60.0));
                        break;
                    case HBSControlMode.Iso:
                        break;
                    default:
                        break;
                }

                // Raised after the derived value has been updated and its own event raised, so
                // handlers of this event see consistent values.
                ActualRPMChanged?.Invoke(this, value);
            }
        }
        
        public double ActualTorque
        {
            get => MyActualTorque;
            set
            {
                // Unlike the other setters, this one skips unchanged values, so repeated
                // assignments of the same torque raise no event.
                if (MyActualTorque == value)
                    return;
                MyActualTorque = value;
                ActualTorqueChanged?.Invoke(this, value);
            }
        }

        public PowerValue TargetPower
        {
            get => MyTargetPower;
            set
            {
                MyTargetPower = value;
                TargetPowerChanged?.Invoke(this, new PowerValueEventArgs(value));
            }
        }

        public string GetConnectionParameter => "HBSSimulation";

        public double TargetRPM
        {
            get => MyTargetRPM;
            set
            {
                MyTargetRPM = value;
                TargetRPMChanged?.Invoke(this, value);
            }
        }

        public double TargetTorque
        {
            get => MyTargetTorque;
            set
            {
                MyTargetTorque = value;
                TargetTorqueChanged?.Invoke(this, value);
            }
        }

        public HBSControlMode CurrentControlMode
        {
            get => MyCurrentControlMode;
            set
            {
                // CurrentControlModeChanged fires only on a real change, so repeated SetPower
                // calls in Power mode stay silent here.
                if (value != MyCurrentControlMode)
                {
                    MyCurrentControlMode = value;
                    CurrentControlModeChanged?.Invoke(this, new ControlModeChangedEventArgs(MyCurrentControlMode));
                }
            }
        }

        public bool IsOnline => true;

        public event EventHandler<PowerValueEventArgs> ActualPowerChanged;
#pragma warning disable 0067
        public event EventHandler<double> ActualRPMChanged;
        public event EventHandler<double> ActualTorqueChanged;
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        public event EventHandler<PowerValueEventArgs> TargetPowerChanged;
        public event EventHandler<double> TargetRPMChanged;
        public event EventHandler<double> TargetTorqueChanged;
        public event EventHandler<ControlModeChangedEventArgs> CurrentControlModeChanged;
        public event EventHandler InvalidHBSVersion;
        #pragma warning restore 0067

        /// <summary>
        /// Only records the command; the first actual change comes on the next timer tick and
        /// repeats until another command arrives.
        /// </summary>
        public void DecPower() =>  CurrentPowerChange = PowerChange.DecPower;

        public void DisposeDevice()
        {
        }

        /// <summary>
        /// Stops the ramp while keeping the current targets.
        /// </summary>
        public void HoldLoad() =>  CurrentPowerChange = PowerChange.Hold;

        public void IncPower() => CurrentPowerChange = PowerChange.IncPower;

        /// <summary>
        /// The mode is switched before the target is stored, so CurrentControlModeChanged (when the
        /// mode changes) is raised before TargetPowerChanged.
        /// </summary>
        public void SetPower(PowerValue target)
        {
            CurrentControlMode = HBSControlMode.Power;

            TargetPower = target;
        }

        public void SetTorque(double torque)
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Simu set torque: " + torque.ToString("N2") + " Nm");

            CurrentControlMode = HBSControlMode.Torque;

            TargetTorque = torque;
        }

        public bool TryConnect()
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "HBS SIMU Connect");
            return true;
        }

        /// <summary>
        /// needReset is true when the simulation is already in Iso mode. Target power and torque
        /// are zeroed only when the call switches Iso on from another mode. Repeated SetRev calls
        /// from the timer therefore keep the targets that DoIsoControl adjusts.
        /// </summary>
        public void SetRev(double rev)
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Simu set rev: " + rev.ToString("N0") + " rpm");

            var needReset = CurrentControlMode == HBSControlMode.Iso;

            CurrentControlMode = HBSControlMode.Iso;

            TargetRPM = rev;

            // Recomputes torque from the current power and RPM, with the same zero-RPM guard as
            // the ActualRPM setter.
            if (ActualRPM == 0)
                ActualTorque = 0;
            else
                ActualTorque = ActualPower.GetValue(PowerValue.PowerUnitEnum.W) / (2 * Math.PI * (ActualRPM / 60.0));


            if (!needReset)
            {
                TargetPower = new PowerValue(0);
                TargetTorque = 0;
            }
        }

        public void IncTorque() => CurrentPowerChange = PowerChange.IncTorque;

        public void DecTorque() => CurrentPowerChange = PowerChange.DecTorque;

        public void IncRPM() => CurrentPowerChange = PowerChange.IncRPM;

        public void DecRPM() => CurrentPowerChange = PowerChange.DecRPM;

        public void UpdateInit()
        {
        }

        /// <summary>
        /// param encodes the mode's target as an integer: power in 0.1 W (150 W gives 1500), RPM in
        /// whole units (the cast truncates, so 89.7 gives 89) and torque in 0.01 Nm (23.5 Nm gives
        /// 2350). Other modes report 0.
        /// </summary>
        public void GetCurrentHBSMode(out HBSControlMode currentMode, out UInt16 param)
        {
            currentMode = CurrentControlMode;

            param = 0;

            switch (CurrentControlMode)
            {
                case HBSControlMode.Power:
                    param = (UInt16)(TargetPower.GetValue(PowerValue.PowerUnitEnum.W) * 10.0);
                    break;
                case HBSControlMode.Iso:
                    param = (UInt16)TargetRPM;
                    break;
                case HBSControlMode.Torque:
                    param = (UInt16)(TargetTorque * 100);
                    break;
                default:
                    break;
            }
        }

        public void UpdateEnd()
        {
        }

        public void UpdateData(byte[] data)
        {
            Task.Delay(1500);
        }

        /// <summary>
        /// Keeps ActualRPM within ±3 rpm of TargetRPM by adjusting target power in 5 W steps.
        /// Example with target 80: 78 rpm changes nothing; 76 rpm lowers the power by 5 W; 84 rpm
        /// raises it by 5 W, up to MaxPower from OptionsManagement.
        /// </summary>
        private void DoIsoControl()
        {
            if (ActualRPM < TargetRPM - 3)
            {
                var targetPowerValue = TargetPower.GetValue(PowerValue.PowerUnitEnum.W);
                targetPowerValue -= 5;
                if (targetPowerValue < 0)
                    targetPowerValue = 0;

                // When a step is due but the wheel is stopped (0 rpm), both targets are reset to 0
                // instead of stepping.
                if (TargetPower.Value != targetPowerValue)
                    if (ActualRPM == 0.0)
                    {
                        TargetPower = new PowerValue(0);
                        TargetTorque = 0;
                    }
                    else
                    {
                        TargetPower = new PowerValue(targetPowerValue);
                        // Torque is computed from ActualPower, which still holds the previous
                        // value here; it is updated to the new TargetPower only further down.
                        TargetTorque = ActualPower.GetValue(PowerValue.PowerUnitEnum.W) / (2 * Math.PI * (ActualRPM / 60.0));
                    }
            }

            if (ActualRPM > TargetRPM + 3)
            {
                var targetPowerValue = TargetPower.GetValue(PowerValue.PowerUnitEnum.W);
                targetPowerValue += 5;
                if (targetPowerValue > Service.OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W))
                    targetPowerValue = Service.OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W);
                if (TargetPower.Value != targetPowerValue)
                    if (ActualRPM == 0.0)
                    {
                        TargetPower = new PowerValue(0);
                        TargetTorque = 0;
                    }
                    else
                    {
                        TargetPower = new PowerValue(targetPowerValue);
                        TargetTorque = ActualPower.GetValue(PowerValue.PowerUnitEnum.W) / (2 * Math.PI * (ActualRPM / 60.0));
                    }
            }

            // In Iso mode, actual power follows the target immediately, without the 8.33 W ramp
            // used in Power mode.
            ActualPower = TargetPower;

            if (ActualRPM == 0)
                ActualTorque = 0;
            else
                ActualTorque = TargetPower.GetValue(PowerValue.PowerUnitEnum.W) / (2 * Math.PI * (ActualRPM / 60.0));

            // Clears the target torque after every pass, so any torque set in the branches above
            // does not persist in Iso mode.
            TargetTorque = 0;
        }

        /// <summary>
        /// Moves actual power or torque one step toward the target on each call; it is not driven
        /// by this class's timer. Below 40 rpm, the target is first scaled linearly by rpm/40. The
        /// power step is 8.333 W, which is 500/60, so ramping from 0 to 500 W takes 60 calls. The
        /// torque step k is the torque that produces the same 8.333 W at the current RPM.
        /// </summary>
        public void TargetLoadControl()
        {
            if (ActualRPM < 40)
            {
                switch (CurrentControlMode)
                {
                    case HBSControlMode.Iso:
                        DoIsoControl();
                        break;
                    case HBSControlMode.Power:
                        {
                            // Example: a 200 W target at 20 rpm gives a goal of 200 / 40 × 20 =
                            // 100 W.
                            var ZielLeistung = new PowerValue(TargetPower.GetValue(PowerValue.PowerUnitEnum.W) / 40 * ActualRPM);
                            if (MyControlPowerSet != ZielLeistung)
                            {
                                if (MyControlPowerSet < ZielLeistung)
                                {
                                    // Step upward, clamped so that it never overshoots the goal;
                                    // the else branch mirrors this going down.
                                    MyControlPowerSet.Value += 8.333333333333333333333333333333;
                                    if (MyControlPowerSet.Value > ZielLeistung.Value)
                                        MyControlPowerSet.Value = ZielLeistung.Value;
                                }
                                else
                                {
                                    MyControlPowerSet.Value -= 8.333333333333333333333333333333;
                                    if (MyControlPowerSet.Value < ZielLeistung.Value)
                                        MyControlPowerSet.Value = ZielLeistung.Value;
                                }

                                // Actual torque is derived from the ramped power, with a zero-RPM
                                // guard, and TargetTorque is cleared because Power mode has no
                                // torque target.
                                ActualPower = MyControlPowerSet;
                                if (ActualRPM == 0.0)
                                    ActualTorque = 0;
                                else
                                    ActualTorque = MyControlPowerSet.GetValue(PowerValue.PowerUnitEnum.W) / (2 * Math.PI * (ActualRPM / 60.0));

                                TargetTorque = 0;
                            }
                        }
                        break;
                    case HBSControlMode.Torque:
                        {
                            // Torque goal scaled by rpm/40. Example: 30 Nm at 20 rpm gives 15 Nm.
                            var Momentensolleistung = (TargetTorque / 40) * ActualRPM;

                            // k·2π·rpm/60 = 500/60 ≈ 8.33 W, so each torque step changes power by
                            // the same amount as a Power-mode step. At 60 rpm, k ≈ 79.58 / 60 ≈
                            // 1.33 Nm.
                            var k = (500 / (2 * Math.PI)) / ActualRPM;

                            if (MyControlTorqueSet != Momentensolleistung)
                            {
                                if (MyControlTorqueSet < Momentensolleistung)
                                {
                                    MyControlTorqueSet += k;
                                    if (MyControlTorqueSet > Momentensolleistung)
                                        MyControlTorqueSet = Momentensolleistung;
                                }
                                else
                                {
                                    MyControlTorqueSet -= k;
                                    if (MyControlTorqueSet < Momentensolleistung)
                                        MyControlTorqueSet = Momentensolleistung;
                                }

                                ActualTorque = MyControlTorqueSet;

                                if (ActualRPM == 0)
                                    ActualPower = new PowerValue(0);
                                else
                                    ActualPower = new PowerValue((ActualTorque) * 2 * Math.PI * (ActualRPM / 60.0));

                                // Torque mode has no power target, so TargetPower is set to 0.
                                TargetPower = new PowerValue(0);
                            }
                        }
                        break;
                    default:
                        // Only Iso, Power and Torque are handled; any other mode throws.
                        throw new Exception("not implemented");
                }
            }
            else
            {
                switch (CurrentControlMode)
                {
                    case HBSControlMode.Iso:
                        DoIsoControl();
                        break;
                    case HBSControlMode.Power:
                        // At or above 40 rpm, the ramp heads for the unscaled TargetPower.
                        if (TargetPower != MyControlPowerSet)
                        {
                            if (MyControlPowerSet < TargetPower)
                            {
                                MyControlPowerSet.Value += 8.333333333333333333333333333333;
                                if (MyControlPowerSet.Value > TargetPower.Value)
                                    MyControlPowerSet.Value = TargetPower.Value;
                            }
                            else
                            {
                                MyControlPowerSet.Value -= 8.333333333333333333333333333333;
                                if (MyControlPowerSet.Value < TargetPower.Value)
                                    MyControlPowerSet.Value = TargetPower.Value;
                            }

                            ActualPower = MyControlPowerSet;
                            // No zero-RPM guard is needed in this branch because ActualRPM is at
                            // least 40 here.
                            ActualTorque = MyControlPowerSet.GetValue(PowerValue.PowerUnitEnum.W) / (2 * Math.PI * (ActualRPM / 60.0));
                            TargetTorque = 0;
                        }
                        break;
                    case HBSControlMode.Torque:
                        {
                            // Same 8.33 W-equivalent torque step as in the low-RPM branch, here
                            // computed at an RPM of 40 or more.
                            var k = (500 / (2 * Math.PI)) / ActualRPM;

                            if (TargetTorque != MyControlTorqueSet)
                            {
                                if (MyControlTorqueSet < TargetTorque)
                                {
                                    MyControlTorqueSet += k;
                                    if (MyControlTorqueSet > TargetTorque)
                                        MyControlTorqueSet = TargetTorque;
                                }
                                else
                                {
                                    MyControlTorqueSet -= k;
                                    if (MyControlTorqueSet < TargetTorque)
                                        MyControlTorqueSet = TargetTorque;
                                }

                                ActualTorque = MyControlTorqueSet;
                                ActualPower = new PowerValue((ActualTorque) * 2 * Math.PI * (ActualRPM / 60.0));
                                TargetPower = new PowerValue(0);
                            }
                        }
                        break;
                    default:
                        throw new Exception("not implemented");
                }
            }
        }

        /// <summary>
        /// Exceptions from disposing the timer are swallowed so that bs is still disposed. bs is
        /// disposed only if the queued InitSimuWindow has already created it.
        /// </summary>
        public void Dispose()
        {
            if (t != null)
            {
                try
                {
                    t.Dispose();
                }
                catch (Exception e)
                {
                }
            }
            if (bs != null)
                bs.Dispose();
        }
    }
}
