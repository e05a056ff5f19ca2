/*
 * A singleton that implements IMSRInterface entirely in software. Target and actual belt speed and
 * elevation are held in fields, and a 100 ms timer moves the actual values toward the targets,
 * raising the change events as it goes. On every tenth tick the same timer adds distance,
 * altitude, energy, MET and power to RMControl's current workout and derives a noisy measured
 * speed. While SetActive(true) is in force, background threads produce simulated steps and RR
 * intervals, and remote-control bits and keyboard calls are turned into KeyChanged events. The
 * total distance and runtime counters are read from Simu.dat in the user data folder when the
 * instance is built and written back when the application exits.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using static MCU_VI.Logic.Communication.Protocols.coscomv4_Service_DeviceImplementation;
using MCU_VI.Logic.Communication.Protocols.External;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using XDOP.Core.Exception;
using XDOP.schemas_galdevia_org.service;

namespace MCU_VI.Logic.Control.MSR.Simulation
{
    public class MSRSimulation : IMSRInterface, IDisposable
    {
        #region Methods


        /// <summary>
        /// Periodic 100 ms timer that drives MyTimerCallback. The speed and elevation commands call
        /// Change(0, 100) so that a tick runs at once and the period restarts from that moment.
        /// </summary>
        System.Threading.Timer MyTimer;


        /// <summary>
        /// Thread that runs MyTimerCallbackSteps until Disposed is set, either by application
        /// closing or by Dispose().
        /// </summary>
        System.Threading.Thread MyTimerSteps;
        ElevatorStateEnum MyElevatorState;
        /// <summary>
        /// Cadence for the step thread. A value of 20 or less produces no steps, and the thread
        /// only polls once a second.
        /// </summary>
        internal uint StepsPerMinute;
        /// <summary>
        /// Heart rate used by DoRRIntervalSimulation, 80 by default. The deviation starts at 0, so
        /// every generated beat starts from exactly this rate until SetNewHeartRateDeviation is
        /// called.
        /// </summary>
        byte HRToSimulate = 80;
        byte HRToSimulateDeviation = 0;

        /// <summary>
        /// The single instance, created lazily inside the Instance getter while LockMe is held.
        /// </summary>
        private static MSRSimulation TheInstance = null;
        private static Object LockMe = new Object();
        System.Windows.Window w;
        /// <summary>
        /// Stop flag for the RR-interval thread and the hydraulic read thread. Close and
        /// application exit set it; Dispose() does not.
        /// </summary>
        public bool Abort = false;
        /// <summary>
        /// Number of 100 ms ticks during which target and actual elevation differed.
        /// GetTotalElevationTime divides by 10 to report seconds, and SetTotalElevationTime
        /// multiplies by 10.
        /// </summary>
        uint ElevationTime = 0;
        internal KeyboardSimulation KeyboardSimulation;
        /// <summary>
        /// Per-method-name call counters for the total-counter getters and setters. Every access
        /// locks the dictionary itself, because the counters may be read and incremented from
        /// different threads.
        /// </summary>
        public Dictionary<string, int> CountMethodCalls = new Dictionary<string, int>();

       /// <summary>
       /// Builds a snapshot under the same lock the counters use, so a caller can enumerate the
       /// result while other threads keep counting without hitting a collection-modified error.
       /// </summary>
       public  Dictionary<string, int> GetCopyCountMethodCalls()
        {
            Dictionary<string, int> ret = new Dictionary<string, int>();

            lock (CountMethodCalls)
            {
                foreach (var item in CountMethodCalls.Keys)
                {
                    ret.Add(item, CountMethodCalls[item]);
                }
            }

            return ret;

        }
        /// <summary>
        /// Event data for RS232RXChanged; it carries the raw received bytes as given, with no copy
        /// made here.
        /// </summary>
        public class ByteArrayEventArgs : EventArgs
        {
            public byte[] Data;

            public ByteArrayEventArgs(byte[] data)
            {
                this.Data = data;
            }

        }
        DateTime MyStartTime;
        /// <summary>
        /// Last remote-control key state seen. The handler compares each new state against it and
        /// ignores repeats.
        /// </summary>
        uint LastRemoteKeyStateGot = 999999;
        bool Disposed = false;
        /// <summary>
        /// Number of 100 ms ticks since the last once-per-second block. It is reset to 0 whenever
        /// the timer finds the simulation inactive, so the first second restarts after each
        /// activation.
        /// </summary>
        int count = 0;
        SessionStateEnum MyCurrentSessionState = SessionStateEnum.InSession;
        bool MyIsOnline = false;
        bool MyIncompatibelMSRVersion = false;
        Logic.BaseUnits.ElevationValue MyActualElevationGrade = new BaseUnits.ElevationValue(0);//motor 2
        /// <summary>
        /// Packed brake state. SetMotorBrake writes the low byte, SetMotorCycly bits 8 to 15, and
        /// SetMotorBrakeOff the upper 16 bits. The once-per-second block counts the low byte and
        /// the upper half down.
        /// </summary>
        public MotorBrakeState MotorBrakeSeconds = new MotorBrakeState(0);
        uint MyCurrentSystemErrorFlags = 0;
        short MyFiErrors = 0;
        /// <summary>
        /// Set by StopBelt. While it is set, every speed command returns without effect. The
        /// WaitingForBeltStop getter clears it once the actual speed value is exactly 0.
        /// </summary>
        bool MyWaitForBeltStop = false;
        /// <summary>
        /// Pressed state of the nine simulated keys, filled in the constructor. Indexing with any
        /// other KeyboardKey throws KeyNotFoundException in InjectKeys, SimulateKeyPress and
        /// SimulateKeyRelease.
        /// </summary>
        Dictionary<KeyboardKey, bool> MyKeys = new Dictionary<KeyboardKey, bool>();
        Random Myrnd = new Random();
        Logic.BaseUnits.SpeedValue MyActualSpeedValue = new BaseUnits.SpeedValue(0, BaseUnits.SpeedValue.UnitType.ms);//motor1
        /// <summary>
        /// Measured speed, recomputed every second from the actual speed plus a small random
        /// offset. It is what DisplayMeasuredSpeed and MeasuredSpeed1 return.
        /// </summary>
        Logic.BaseUnits.SpeedValue MyMeasuredSpeedValue = new BaseUnits.SpeedValue(0, BaseUnits.SpeedValue.UnitType.ms);
        Logic.BaseUnits.ElevationValue MyTargetElevationGrade = new BaseUnits.ElevationValue(0);
        Logic.BaseUnits.SpeedValue MyTargetSpeedValue = new BaseUnits.SpeedValue(0, BaseUnits.SpeedValue.UnitType.ms);
        /// <summary>
        /// Default elevation speed, used by ElevationUp, ElevationDown and SetElevation when no
        /// speed is passed.
        /// </summary>
        double StandardElevationSpeed = 1;
        Logic.BaseUnits.ElevationSpeed MyElevationSpeed = new BaseUnits.ElevationSpeed(1);
        Logic.BaseUnits.AccelerationValue MyAccelerationValue = new BaseUnits.AccelerationValue(0);
        ElevationSystemState MyCurrentElevationSystemState = ElevationSystemState.Referenced;
        SystemState MySystemState = new SystemState(SystemStateEnum.TargetValue);
        SystemState MyCurrentElevationState = new SystemState(SystemStateEnum.TargetValue);

        UpdateServiceSimulation MyServiceSimulation = new UpdateServiceSimulation();
        /// <summary>
        /// Quick-stop and E-stop flags as set on the simulator. They are copied into
        /// MyPrivateQuickStopsAndEStop before ProtocolManagement gets to adjust them, so callers
        /// never see this object directly.
        /// </summary>
        QuickStopsAndEStop MyInternalQuickStopsAndEStop = new QuickStopsAndEStop(false, false, false, false, false, false, false);
        /// <summary>
        /// Adjusted copy handed out through CurrentQuickStopAndEStop and the EmergencyStopChanged
        /// events. Each read of MyNewQuickStopsAndEStop refreshes it.
        /// </summary>
        QuickStopsAndEStop MyPrivateQuickStopsAndEStop = new QuickStopsAndEStop(false, false, false, false, false, false, false);
        byte MyBrightness = 100;
        bool IsActive = false;
        Random rnd = new Random();
        bool MyIncompatibelFiVersion;
        uint MyTotalRuntime;
        double MyTotalDistance;


        PowerStateEventArgs.StateEnum MyCurrentPowerState = PowerStateEventArgs.StateEnum.AllOn;
        /// <summary>
        /// Last key bits passed to InjectKeys. They are kept so that a remote-control change can be
        /// merged with them again.
        /// </summary>
        uint LatestMSRKeyState = 0;

        /// <summary>
        /// The step thread and the 100 ms timer start before MyKeys is filled and before the
        /// counters are loaded. Until the constructor finishes, both loops see IsActive as false
        /// and only sleep or return early.
        /// </summary>
        private MSRSimulation()
        {
            GuiHelper.AppIsClosing += GuiHelper_AppIsClosing;
            MyStartTime = DateTime.Now;
            MyTimerSteps = new System.Threading.Thread(MyTimerCallbackSteps);
            MyTimerSteps.Start();

            MyTimer = new System.Threading.Timer(MyTimerCallback, null, 100, 100);
            MyKeys.Add(KeyboardKey.CoolDown, false);
            MyKeys.Add(KeyboardKey.ElevationDown, false);
            MyKeys.Add(KeyboardKey.ElevationUp, false);
            MyKeys.Add(KeyboardKey.Menu, false);
            MyKeys.Add(KeyboardKey.Pause, false);
            MyKeys.Add(KeyboardKey.SpeedMinus, false);
            MyKeys.Add(KeyboardKey.SpeedPlus, false);
            MyKeys.Add(KeyboardKey.Start, false);
            MyKeys.Add(KeyboardKey.Stop, false);




            // The Exit subscription is queued on the dispatcher of the thread that builds the
            // instance. It therefore runs only once that thread processes its dispatcher queue,
            // and only if a WPF Application exists by then.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {

                if (Application.Current != null)
                {
                    Application.Current.Exit += Current_Exit;
                }
            }));

            // Loads the persisted distance and runtime counters; a missing or unreadable file
            // leaves them at 0.
            LoadInitValues();

            // Remote-control changes re-run InjectKeys with the last injected bits, so that both
            // key sources stay merged in MyKeys.
            RemoteControl.KeyStateChanged += RemoteControl_KeyStateChanged;


        }


        public event EventHandler<ElevatorStateEventArgs> ElevatorStateChanged;
        /// <summary>
        /// Raises ElevatorStateChanged only when the value really changes, so the timer can assign
        /// STOPPED on every tick without flooding listeners.
        /// </summary>
        public ElevatorStateEnum ElevatorState
        {
            get
            {
                return MyElevatorState;
            }
            set
            {
                if (MyElevatorState != value)
                {
                    MyElevatorState = value;
                    ElevatorStateChanged?.Invoke(this, new ElevatorStateEventArgs(MyElevatorState));
                }
            }
        }

        /// <summary>
        /// Ignores a state equal to the last one seen. It then re-injects LatestMSRKeyState rather
        /// than the remote state itself, because InjectKeys ORs in RemoteControl.CurrentKeyState on
        /// its own. Nothing happens when the active MSR interface is not a simulation.
        /// </summary>
        private void RemoteControl_KeyStateChanged(object sender, RemoteControl.KeyStateChangeEventArgs e)
        {
            if (LastRemoteKeyStateGot != e.NewState)
            {
                LastRemoteKeyStateGot = e.NewState;

                if (MSRInterface.GetInstance is MSRSimulation)
                {
                    InjectKeys(LatestMSRKeyState);
                }
            }
        }

        public event EventHandler<ControlAllowedStateEventArgs> ControlAllowedStateChanged;
        /// <summary>
        /// Always reports NotAllowed, and ControlAllowedStateChanged is never raised in this class.
        /// </summary>
        public ControlAllowedState ControlAllowedState
        {
            get
            {
                return ControlAllowedState.NotAllowed;
            }
        }


        /// <summary>
        /// Setting Disposed ends the step thread loop. The timer keeps running until Dispose is
        /// called.
        /// </summary>
        private void GuiHelper_AppIsClosing(object sender, EventArgs e)
        {
            Disposed = true;
        }


        /// <summary>
        /// Connection parameter shown for the simulator: the localized text returned by
        /// GuiHelper.GetString for the key "Simulator".
        /// </summary>
        public static String SimuConnectionParameter
        {
            get
            {
                return GuiHelper.GetString("Simulator");
            }
        }

        public string GetConnectionParameter
        {
            get
            {
                return SimuConnectionParameter;
            }
        }

        public void SetStepsPerMinute(uint steps)
        {
            StepsPerMinute = steps;
        }

        public event EventHandler<StepEventArgs> StepChanged;

        private void LoadInitValues()
        {
            try
            {
                string simuFile = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Simu.dat");
                if (File.Exists(simuFile))
                {
                    int lineIndex = 0;
                    foreach (string line in File.ReadAllLines(simuFile))
                    {
                        if (lineIndex == 0)
                        {
                            MyTotalDistance = double.Parse(line, GuiHelper.ifo);
                        }
                        else if (lineIndex == 1)
                        {
                            MyTotalRuntime = uint.Parse(line, GuiHelper.ifo);
                        }
                        lineIndex++;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raises StepChanged with the fixed first argument 432432 and the given length, using a
        /// fresh object as sender instead of this.
        /// </summary>
        public void SimulateStep(int len)
        {
            StepChanged?.Invoke(new object(), new StepEventArgs(432432, len));
        }

        /// <summary>
        /// Writes the two-line format that LoadInitValues reads back. The same ifo format provider
        /// keeps the decimal separator consistent between the two.
        /// </summary>
        private void SaveValues()
        {
            string content = MyTotalDistance.ToString(GuiHelper.ifo) + Environment.NewLine + MyTotalRuntime.ToString(GuiHelper.ifo) + Environment.NewLine;
            File.WriteAllText(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Simu.dat"), content);
        }

        /// <summary>
        /// Hydraulic PC6 values are accepted and discarded.
        /// </summary>
        public void SetNewHydraulicPC6Values(byte[] newValues)
        {
        }

        /// <summary>
        /// Starts another RR-interval thread on each call and creates TimerBeepOff without a due
        /// time. Before Start runs, TimerBeepOff is null and Beep never schedules the off event.
        /// </summary>
        public void Start()
        {
            System.Threading.Thread rrThread = new System.Threading.Thread(DoRRIntervalSimulation);
            rrThread.Start();
            TimerBeepOff = new System.Threading.Timer(BeepOffTimerCallback);
        }

        /// <summary>
        /// Stops the RR and hydraulic threads, then persists the counters. A failed write is
        /// swallowed, so exit is never blocked by it.
        /// </summary>
        private void Current_Exit(object sender, ExitEventArgs e)
        {
            Abort = true;
            try
            {
                SaveValues();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Waits 10 s, then loops until Abort. While active, it feeds one RR interval per simulated
        /// beat into FiveKHzHeartRate and sleeps that long, so beats arrive at the simulated pace.
        /// When inactive or at heart rate 0, it polls every 500 ms.
        /// </summary>
        private void DoRRIntervalSimulation()
        {
            System.Threading.Thread.Sleep(10000);
            Random random = new Random();
            while (!Abort)
            {
                if (IsActive)
                {
                    uint heartRate;
                    // Random.Next excludes its upper bound, so adding 1 makes the deviation range
                    // 0 to HRToSimulateDeviation inclusive.
                    int deviation = random.Next(0, HRToSimulateDeviation + 1);
                    // A coin flip decides whether the deviation raises or lowers the rate. The
                    // result is clamped to 0..240.
                    if (random.Next(0, 2) == 0)
                    {
                        heartRate = (uint)(HRToSimulate + deviation > 240 ? 240 : HRToSimulate + deviation);
                    }
                    else
                    {
                        // The byte minus int arithmetic is done in int, so the subtraction can go
                        // below 0 before it is clamped.
                        heartRate = (uint)(HRToSimulate - deviation < 0 ? 0 : HRToSimulate - deviation);
                    }

                    if (heartRate > 0)
                    {
                        // Jitter shrinks as the rate rises: 10 ms up to 80 bpm, 8 ms above 80, 4
                        // ms above 120 and 2 ms above 160. This keeps the relative variation of
                        // short intervals small.
                        int jitter = 10;
                        if (heartRate > 160)
                        {
                            jitter = 2;
                        }
                        else if (heartRate > 120)
                        {
                            jitter = 4;
                        }
                        else if (heartRate > 80)
                        {
                            jitter = 8;
                        }

                        // Example: 80 bpm keeps jitter at 10. 60000 / 80 = 750, and Next(-10, 10)
                        // adds -10 to 9, giving 740 to 759 ms.
                        int rrInterval = (int)(60000.0 / heartRate) + random.Next(-jitter, jitter);
                        if (rrInterval < 0)
                        {
                            rrInterval = (int)(60000.0 / heartRate);
                        }
                        // For any rate from 1 to 240 the interval is at most 60009 ms, so it fits
                        // the ushort that AddHeartBeat takes.
                        FiveKHzHeartRate.AddHeartBeat((ushort)rrInterval);
                        System.Threading.Thread.Sleep(rrInterval);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Dispatcher.CurrentDispatcher belongs to the calling thread, so Invoke runs the
        /// constructor inline there. If KeyboardSimulation fails to build, the field stays as it
        /// was and the error is swallowed.
        /// </summary>
        public void ShowKeyBoard()
        {
            try
            {
                Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        KeyboardSimulation = new KeyboardSimulation();
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
            catch (Exception)
            {
            }
        }

        private void W_Closing(object sender, CancelEventArgs e)
        {
            KeyboardSimulation.DisposeMe();
        }

        public void SetNewHeartRate(uint newValue)
        {
            // The uint is truncated to a byte, so values above 255 wrap; for example, 300 becomes
            // 44.
            HRToSimulate = (byte)newValue;
        }

        public void SetNewHeartRateDeviation(uint newValue)
        {
            // Same byte truncation as SetNewHeartRate. The deviation is applied both up and down
            // around HRToSimulate.
            HRToSimulateDeviation = (byte)newValue;
        }

        public void Close()
        {
            // Only Abort is set. The timer and the step thread keep running until Dispose or
            // application closing.
            Abort = true;
        }

        /// <summary>
        /// Creates the instance on first access while LockMe is held. The simulated keyboard is
        /// shown unless the ParaControl or UT option is active, and an exception from the option
        /// lookup leaves the instance created but without a keyboard.
        /// </summary>
        public static MSRSimulation Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new MSRSimulation();
                        try
                        {
                            if (!OptionsManagement.GetInstance.IsParaControl(false) && !OptionsManagement.GetInstance.IsUT)
                            {
                                TheInstance.ShowKeyBoard();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                return TheInstance;
            }
        }

        /// <summary>
        /// Produces one simulated step per 60000 / StepsPerMinute ms; 120 steps per minute gives
        /// 500 ms. It sleeps 2.5 s while inactive and 1 s while the cadence is 20 or lower. Any
        /// exception ends the thread silently.
        /// </summary>
        private void MyTimerCallbackSteps()
        {
            DateTime lastStep = DateTime.MinValue;
            try
            {
                while (!Disposed)
                {
                    if (!IsActive)
                    {
                        System.Threading.Thread.Sleep(2500);
                    }
                    else if (StepsPerMinute > 20)
                    {
                        int stepInterval = (int)(60000 / StepsPerMinute);
                        System.Threading.Thread.Sleep(stepInterval);
                        DateTime stepTime = DateTime.Now;
                        // Once a step has been added and the workout already reports a cadence,
                        // the timestamp is moved back by one interval. The step is then dated at
                        // the start of the interval just slept.
                        if (lastStep != DateTime.MinValue && WorkoutSteps.Instance.GetCadence > 0)
                        {
                            stepTime = stepTime.AddMilliseconds(-1 * stepInterval);
                        }

                        // A step is recorded only while the belt moves and the profile is neither
                        // paused nor stopped. lastStep changes only here, so the backdating starts
                        // after the first recorded step.
                        if (ActualSpeed.Value != 0 && RMControl.GetInstance.CurrentProfileState != ProfileState.Paused && RMControl.GetInstance.CurrentProfileState != ProfileState.Stopped)
                        {
                            WorkoutSteps.Instance.AddSimulatedStep(stepTime.ToOADate());
                            lastStep = stepTime;
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs every 100 ms on a thread-pool thread. The early return applies when the simulation
        /// is inactive, or when options are initialized and the device is a bicycle ergometer,
        /// because &amp;&amp; binds tighter than ||.
        /// </summary>
        private void MyTimerCallback(object o)
        {
            if (!IsActive || OptionsManagement.GetInstance.OptionsAreInitialized && OptionsManagement.IsBicycleErgometer)
            {
                count = 0;
                return;
            }

            count++;

            // Once-per-second block: every tenth tick updates the workout totals, the brake
            // countdowns and the measured speed.
            if (count == 10)
            {
                count = 0;
                // The absolute speed in m/s is exactly the metres covered in this second. Note
                // that it is read from MSRInterface.GetInstance, not from this object's fields.
                RMControl.GetInstance.CurrentWorkoutInfo.CurrentDistance.Value += Math.Abs(MSRInterface.GetInstance.ActualSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms));

                WorkoutRecord lastRecord = WorkoutRecording.GetInstance.GetLastRecord;
                if (lastRecord != null && !OptionsManagement.IsBicycleErgometer)
                {
                    // Altitude gain per second is speed times grade percent divided by 100. For
                    // example, 2 m/s at 5 % adds 0.1 m, and the running direction decides the
                    // sign.
                    double altitudeStep = Math.Abs(lastRecord.Speed.GetValue(BaseUnits.SpeedValue.UnitType.ms) * lastRecord.ElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent) / 100);
                    if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                    {
                        RMControl.GetInstance.CurrentWorkoutInfo.CurrentAltitude.Value += altitudeStep;
                    }
                    else
                    {
                        RMControl.GetInstance.CurrentWorkoutInfo.CurrentAltitude.Value -= altitudeStep;
                    }

                    // The altitude difference counts only seconds with a positive grade, so
                    // downhill parts leave it unchanged while CurrentAltitude still drops.
                    if (lastRecord.ElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade) > 0)
                    {
                        if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                        {
                            RMControl.GetInstance.CurrentWorkoutInfo.CurrentAltitudeDifference.Value += altitudeStep;
                        }
                        else
                        {
                            RMControl.GetInstance.CurrentWorkoutInfo.CurrentAltitudeDifference.Value -= altitudeStep;
                        }
                    }
                }

                // The division by 6000 is undone by the later multiplications by 6000. Ladder
                // power therefore works out to weight times 9.81 times the sine of this fixed
                // angle times speed.
                double ladderFactor = 9.81 * Math.Sin(1.3089966666666668) / 6000;
                double speedMs = Math.Abs(MSRInterface.GetInstance.ActualSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms));
                if (speedMs != 0)
                {
                    double energyFactor = 0.0211;
                    // VO2 grows linearly with speed and with grade percent, and MET is VO2 divided
                    // by 3.5. For example, 2 m/s at 0 % gives 2.67 + 10.9 × 2 = 24.47, which makes
                    // MET about 6.99.
                    double vo2 = 2.67 + (10.9 + 0.654 * MSRInterface.GetInstance.ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent)) * speedMs;
                    RMControl.GetInstance.CurrentWorkoutInfo.MET = vo2 / 3.5;

                    if (OptionsManagement.IsLadderErgometer)
                    {
                        double energyKj = DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(BaseUnits.WeightValue.WeightUnitEnum.kg) * ladderFactor * speedMs * 6000;
                        energyKj /= 1000;
                        RMControl.GetInstance.CurrentWorkoutInfo.EnergyConsumption = new BaseUnits.EnergyValue(RMControl.GetInstance.CurrentWorkoutInfo.EnergyConsumption.GetValue(BaseUnits.EnergyValue.EnergyUnitEnum.kj) + energyKj, BaseUnits.EnergyValue.EnergyUnitEnum.kj);
                    }
                    else
                    {
                        // Energy per second for non-ladder devices is VO2 × weight ÷ 60 × 0.0211
                        // kJ. With 24.47 and 70 kg that comes to about 0.60 kJ added each second.
                        RMControl.GetInstance.CurrentWorkoutInfo.EnergyConsumption = new BaseUnits.EnergyValue(RMControl.GetInstance.CurrentWorkoutInfo.EnergyConsumption.GetValue(BaseUnits.EnergyValue.EnergyUnitEnum.kj) + vo2 * DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(BaseUnits.WeightValue.WeightUnitEnum.kg) * (1.0 / 60) * energyFactor, BaseUnits.EnergyValue.EnergyUnitEnum.kj);
                    }

                    if (OptionsManagement.IsLadderErgometer)
                    {
                        // Locking this serializes the power update with the speed block below and
                        // with SetSpeedImmediatly. A stopped profile keeps its last power value.
                        lock (this)
                        {
                            if (RMControl.GetInstance.CurrentProfileState != ProfileState.Stopped)
                            {
                                SetCurrentPower(new BaseUnits.PowerValue(DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(BaseUnits.WeightValue.WeightUnitEnum.kg) * ladderFactor * speedMs * 6000));
                            }
                        }
                    }
                    else
                    {
                        double power;
                        double speedKmh = Math.Abs(MSRInterface.GetInstance.ActualSpeed.GetValue(BaseUnits.SpeedValue.UnitType.kmh));
                        // Below 8 km/h the walking formula is used. For example, 5 km/h at 0 % and
                        // 70 kg gives (19.08 × 70 − 151) ÷ 8400 × 500 ≈ 70.5 W.
                        if (speedKmh < 8)
                        {
                            power = 19.08 + 2 * MSRInterface.GetInstance.ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent);
                            power = (power * DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(BaseUnits.WeightValue.WeightUnitEnum.kg) - 151) / 8400;
                            power *= speedKmh * 100;
                            lock (this)
                            {
                                if (RMControl.GetInstance.CurrentProfileState != ProfileState.Stopped)
                                {
                                    SetCurrentPower(new BaseUnits.PowerValue(power));
                                }
                            }
                        }
                        else
                        {
                            // At 8 km/h and above the running formula is used. For example, 10
                            // km/h at 0 % and 70 kg gives ((21.1 + 2.2) × 70 − 151) ÷ 10.5 ≈ 141
                            // W. Unlike the walking branch, it sets power without the lock and
                            // whatever the profile state.
                            power = speedKmh * (2.11 + 0.25 * (float)MSRInterface.GetInstance.ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent));
                            power = ((power + 2.2) * (float)DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(BaseUnits.WeightValue.WeightUnitEnum.kg) - 151) / 10.5;
                            SetCurrentPower(new BaseUnits.PowerValue(power));
                        }
                    }
                }

                // Subtracting 1 from Raw lowers only the low-byte brake seconds. No borrow into
                // the cycle byte can happen, because this runs only while that byte is above 0.
                if (MotorBrakeSeconds.BrakeSeconds > 0)
                {
                    MotorBrakeSeconds.SetState(MotorBrakeSeconds.Raw - 1);
                    MotorBrakeChanged?.Invoke(this, new MotorBrakeEventArgs(MotorBrakeSeconds));
                }

                if (MotorBrakeSeconds.BlockSeconds > 0)
                {
                    // Subtracting 0x10000 lowers the upper 16-bit block seconds by one. The lower
                    // fields stay untouched because the upper half is above 0.
                    MotorBrakeSeconds.SetState(MotorBrakeSeconds.Raw - 0x10000);
                    MotorBrakeChanged?.Invoke(this, new MotorBrakeEventArgs(MotorBrakeSeconds));
                }

                // Near standstill the measured speed equals the actual speed. Otherwise 0 to 0.04
                // km/h is added, so 10 km/h reads as 10.00 to 10.04.
                if (Math.Abs(MyActualSpeedValue.Value) < 0.1)
                {
                    MyMeasuredSpeedValue = MyActualSpeedValue.Copy();
                    DisplayMeasuredSpeedChanged?.Invoke(this, new SpeedValueEventArgs(MyMeasuredSpeedValue));
                }
                else
                {
                    int noise = Myrnd.Next(0, 5);
                    double measuredKmh = MyActualSpeedValue.GetValue(BaseUnits.SpeedValue.UnitType.kmh) + noise / 100.0;
                    MyMeasuredSpeedValue = new BaseUnits.SpeedValue(measuredKmh, BaseUnits.SpeedValue.UnitType.kmh);
                    DisplayMeasuredSpeedChanged?.Invoke(this, new SpeedValueEventArgs(MyMeasuredSpeedValue));
                }
            }

            // Outside the once-per-second block, elevation and speed ramp on every tick. The
            // inequality is tested at 3 decimals but the direction at 2, so a difference only in
            // the third decimal counts elevation time without moving the grade.
            if (Math.Round(TargetElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent), 3) != Math.Round(ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent), 3))
            {
                ElevationTime++;
                // With hydraulics the grade is not stepped here. ReadHydraulicValuesThread writes
                // the actual grade from the device instead.
                if (!OptionsManagement.GetInstance.UseHydraulic)
                {
                    if (Math.Round(TargetElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent), 2) > Math.Round(ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent), 2))
                    {
                        ElevatorState = ElevatorStateEnum.UP;
                        // Each tick moves the grade by one tenth of SpeedinGpS and clamps at the
                        // target. With SpeedinGpS 1, going from 0 to 2 takes 20 ticks, about 2 s.
                        double newGrade = ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade) + MyElevationSpeed.SpeedinGpS / 10;
                        if (newGrade > TargetElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade))
                        {
                            newGrade = TargetElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade);
                        }
                        ActualElevationGrade = new BaseUnits.ElevationValue(newGrade, BaseUnits.ElevationValue.ElevationUnitEnum.grade);
                    }

                    if (Math.Round(TargetElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent), 2) < Math.Round(ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent), 2))
                    {
                        ElevatorState = ElevatorStateEnum.DOWN;
                        double newGrade = ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade) - MyElevationSpeed.SpeedinGpS / 10;
                        if (newGrade < TargetElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade))
                        {
                            newGrade = TargetElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade);
                        }
                        ActualElevationGrade = new BaseUnits.ElevationValue(newGrade, BaseUnits.ElevationValue.ElevationUnitEnum.grade);
                    }
                }
            }
            else
            {
                ElevatorState = ElevatorStateEnum.STOPPED;
            }

            lock (this)
            {
                // Speed ramps by one tenth of the Exact acceleration value per tick, clamped at
                // the target. For example, 0.5 takes a belt from 0 to 2 m/s in 40 ticks, about 4
                // s.
                if (TargetSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms) != ActualSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms))
                {
                    if (TargetSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms) > ActualSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms))
                    {
                        double newSpeed = ActualSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms) + MyAccelerationValue.GetValue(BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact) / 10;
                        if (newSpeed > TargetSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms))
                        {
                            newSpeed = TargetSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms);
                        }
                        ActualSpeed = new BaseUnits.SpeedValue(newSpeed, BaseUnits.SpeedValue.UnitType.ms);
                    }
                    else if (Math.Round(TargetSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms), 2) < Math.Round(ActualSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms), 2) || TargetSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms) == 0)
                    {
                        double newSpeed = ActualSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms) - MyAccelerationValue.GetValue(BaseUnits.AccelerationValue.AccelerationUnitEnum.Exact) / 10;
                        if (newSpeed < TargetSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms))
                        {
                            newSpeed = TargetSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms);
                        }
                        ActualSpeed = new BaseUnits.SpeedValue(newSpeed, BaseUnits.SpeedValue.UnitType.ms);
                    }
                }
            }

            // Adds a tenth of the signed speed per tick, i.e. metres per 100 ms. This is the
            // counter that GetTotalDistance reports and SaveValues persists.
            MyTotalDistance += ActualSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms) / 10;
        }

        /// <summary>
        /// Assigns the workout power only when it is missing or differs in watts, so an unchanged
        /// value does not reassign the workout property.
        /// </summary>
        private void SetCurrentPower(BaseUnits.PowerValue power)
        {
            if (RMControl.GetInstance.CurrentWorkoutInfo.Power == null || RMControl.GetInstance.CurrentWorkoutInfo.Power.GetValue(BaseUnits.PowerValue.PowerUnitEnum.W) != power.GetValue(BaseUnits.PowerValue.PowerUnitEnum.W))
            {
                RMControl.GetInstance.CurrentWorkoutInfo.Power = power;
            }
        }

        public event EventHandler<SpeedValueEventArgs> ActualSpeedChanged;
        public event EventHandler<ElevationValueEventArgs> TargetElevationChanged;
        public event EventHandler<ElevationValueEventArgs> ActualElevationGradeChanged;//motor1
        public event EventHandler<SpeedValueEventArgs> TargetSpeedChanged;
        public event EventHandler<ElevationSystemStateChangedEventArgs> ElevationSystemStateChanged;
        public event EventHandler<QuickStopsEventArgs> EmergencyStopChanged;
        public event EventHandler SessionInterrupt;
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        public event EventHandler EmergencyOff;
        public event EventHandler<ShutdownEventArgs> Shutdown;
        public event EventHandler<MotorBrakeEventArgs> MotorBrakeChanged;
        public event EventHandler InvalidMSRVersion;
        public event EventHandler InvalidFiVersion;
        public event EventHandler<QuickStopsEventArgs> QuickStopsChanged;

        public event EventHandler<LogStringEventArgs> NewLogString;
        public event EventHandler<DisplayBrightnessEventArgs> DisplayBrightnessChanged;
        public event EventHandler SystemErrorsChanged;
        public event EventHandler FiErrorChanged;
        public event EventHandler<PowerStateEventArgs> PowerStateChanged;

        /// <summary>
        /// Ignored while a belt stop is pending. An out-of-range target records E153 and then
        /// throws. Otherwise the actual speed jumps straight to a copy of the target with no ramp.
        /// </summary>
        public void SetSpeedImmediatly(Logic.BaseUnits.SpeedValue target, BaseUnits.AccelerationValue acceleration)
        {
            if (WaitingForBeltStop)
            {
                return;
            }

            if (target > OptionsManagement.GetInstance.MaxSpeed)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                throw new ArgumentOutOfRangeException("Speed value out of range!");
            }
            else if (target < OptionsManagement.GetInstance.MinSpeed)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                throw new ArgumentOutOfRangeException("Speed value out of range!");
            }


            AccelerationSpeedValue = acceleration;
            TargetSpeed = target;
            NewTarget?.Invoke(this, new NewTargetEventArgs(target, acceleration, null, null));

            MySystemState.SetState(SystemStateEnum.TargetValue);
            lock (this)
            {
                ActualSpeed = target.Copy();
            }
            // Restarting the timer runs a tick immediately, so listeners see the new state without
            // waiting up to 100 ms.
            MyTimer.Change(0, 100);


        }


        public event EventHandler<AccelerationEventArgs> AccelerationChanged;

        /// <summary>
        /// The setter raises ActualSpeedChanged on every assignment, including equal values; the
        /// timer assigns it on each ramp step.
        /// </summary>
        public Logic.BaseUnits.SpeedValue ActualSpeed
        {
            get
            {
                return MyActualSpeedValue;
            }
            set
            {
                MyActualSpeedValue = value;
                if (this.ActualSpeedChanged != null)
                {
                    ActualSpeedChanged(this, new SpeedValueEventArgs(MyActualSpeedValue));
                }
            }
        }

        public BaseUnits.ElevationValue TargetElevation
        {
            get
            {
                return MyTargetElevationGrade;
            }
            set
            {
                // Out-of-range values are silently clamped to MaxElevation or MinElevation here,
                // whereas SetElevation throws for the same input.
                if (value.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent) > OptionsManagement.GetInstance.MaxElevation.GetValue(Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent))
                {
                    value = OptionsManagement.GetInstance.MaxElevation;
                }

                if (value.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent) < OptionsManagement.GetInstance.MinElevation.GetValue(Logic.BaseUnits.ElevationValue.ElevationUnitEnum.Percent))
                {
                    value = OptionsManagement.GetInstance.MinElevation;
                }


                MyTargetElevationGrade = value;
                if (TargetElevationChanged != null)
                {
                    TargetElevationChanged.Invoke(this, new ElevationValueEventArgs(MyTargetElevationGrade));
                }
            }
        }

        public BaseUnits.ElevationValue ActualElevationGrade
        {
            get
            {
                return MyActualElevationGrade;
            }
            set
            {
                MyActualElevationGrade = value;
                if (this.ActualElevationGradeChanged != null)
                {
                    ActualElevationGradeChanged.Invoke(this, new ElevationValueEventArgs(MyActualElevationGrade));
                }
            }
        }

        public MotorBrakeState MotorBrake
        {
            get
            {
                return MotorBrakeSeconds;
            }
        }

        /// <summary>
        /// Replaces the low byte with the given seconds; values above 255 spill into the cycle
        /// bits. An event fires only for 0, because nonzero values are announced by the
        /// once-per-second countdown.
        /// </summary>
        public void SetMotorBrake(uint seconds)
        {
            MotorBrakeSeconds.SetState((MotorBrake.Raw & 0xFFFFFF00) | seconds);
            if (seconds == 0)
            {
                MotorBrakeChanged?.Invoke(this, new MotorBrakeEventArgs(MotorBrakeSeconds));
            }
        }

        public void SetMotorBrakeOff(uint seconds)
        {
            // Shifts the seconds into the upper 16 bits and keeps the brake and cycle bytes. As
            // with SetMotorBrake, only 0 raises an event right away.
            MotorBrakeSeconds.SetState((MotorBrake.Raw & 0x0000FFFF) | ((seconds << 16) & 0xFFFF0000));
            if (seconds == 0)
            {
                MotorBrakeChanged?.Invoke(this, new MotorBrakeEventArgs(MotorBrakeSeconds));
            }
        }

        public void SetMotorCycly(uint cylce)
        {
            // Writes bits 8 to 15 and always raises MotorBrakeChanged, since the timer never
            // counts this field down.
            MotorBrakeSeconds.SetState((MotorBrake.Raw & 0xFFFF00FF) | ((cylce << 8) & 0x0000FF00));
            MotorBrakeChanged?.Invoke(this, new MotorBrakeEventArgs(MotorBrakeSeconds));
        }

        /// <summary>
        /// Values outside MinSpeed..MaxSpeed are clamped before storing, so a caller reading
        /// TargetSpeed back may see the limit instead of its own value.
        /// </summary>
        public BaseUnits.SpeedValue TargetSpeed
        {
            get
            {
                return MyTargetSpeedValue;
            }
            set
            {

                if (value.GetValue(BaseUnits.SpeedValue.UnitType.ms) > OptionsManagement.GetInstance.MaxSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms))
                {
                    value = OptionsManagement.GetInstance.MaxSpeed;
                }

                if (value.GetValue(BaseUnits.SpeedValue.UnitType.ms) < OptionsManagement.GetInstance.MinSpeed.GetValue(BaseUnits.SpeedValue.UnitType.ms))
                {
                    value = OptionsManagement.GetInstance.MinSpeed;
                }

                MyTargetSpeedValue = value;
                if (this.TargetSpeedChanged != null)
                {
                    TargetSpeedChanged(this, new SpeedValueEventArgs(MyTargetSpeedValue));
                }
            }
        }
        /// <summary>
        /// A ladder ergometer counts as referenced regardless of MyCurrentElevationSystemState.
        /// </summary>
        public bool ElevationSystemIsReferenced
        {
            get
            {
                if (OptionsManagement.IsLadderErgometer)
                {
                    return true;
                }

                return this.MyCurrentElevationSystemState == ElevationSystemState.Referenced;
            }
        }

        /// <summary>
        /// Returns silently when the elevator type option has index 0. Out-of-range targets throw
        /// ArgumentOutOfRangeException, and an unreferenced system throws ArgumentException. With
        /// hydraulics the grade is forwarded to the device; otherwise the timer ramps toward the
        /// target from its next regular tick.
        /// </summary>
        public void SetElevation(BaseUnits.ElevationValue target, BaseUnits.ElevationSpeed speed)
        {
            if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection))).SelectedIndex == 0)
            {
                return;
            }

            if (target > OptionsManagement.GetInstance.MaxElevation)
            {
                System.Diagnostics.Debug.WriteLine("Target elevation: " + target.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade).ToString("n2", GuiHelper.ifo));
                System.Diagnostics.Debug.WriteLine("Max treadmill elevation: " + OptionsManagement.GetInstance.MaxElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade).ToString("n2", GuiHelper.ifo));
                throw new ArgumentOutOfRangeException("target elevation", "target elevation was higher than max. treadmill elevation");
            }

            if (target < OptionsManagement.GetInstance.MinElevation)
            {
                System.Diagnostics.Debug.WriteLine("Target elevation: " + target.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade).ToString("n2", GuiHelper.ifo));
                System.Diagnostics.Debug.WriteLine("Min treadmill elevation: " + OptionsManagement.GetInstance.MinElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade).ToString("n2", GuiHelper.ifo));
                throw new ArgumentOutOfRangeException("target elevation", "target elevation was lower than min. treadmill elevation");
            }

            if (CurrentElevationSystemState != ElevationSystemState.Referenced)
            {
                System.Diagnostics.Debug.WriteLine("elevation system not referenced yet");
                throw new System.ArgumentException("elevation system not referenced yet");
            }

            if (speed == null)
            {
                speed = new BaseUnits.ElevationSpeed(StandardElevationSpeed);
            }

            MyElevationSpeed = speed;
            TargetElevation = target;
            MyCurrentElevationState.SetState(SystemStateEnum.TargetValue);
            NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, target, speed));


            if (OptionsManagement.GetInstance.UseHydraulic)
            {

                try
                {
                    Logic.Service.Hydraulic.HydraulicCommunication.Instance.SetGrade(TargetElevation.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.grade), speed.SpeedinGpS);
                }
                catch (Exception)
                {
                }

            }

        }
        /// <summary>
        /// Converts raw increments to an angle through ElevationSystem, then follows the
        /// SetElevation path with the default elevation speed.
        /// </summary>
        public void SetElevationRAW(uint targetIncrements)
        {
            BaseUnits.ElevationValue ev = new BaseUnits.ElevationValue(ElevationSystem.Instance.GetElevationAngle(targetIncrements));
            SetElevation(ev, null);
        }
        public event EventHandler<NewTargetEventArgs> NewTarget;

        public BaseUnits.AccelerationValue AccelerationSpeedValue
        {
            get
            {
                return MyAccelerationValue;
            }
            set
            {
                MyAccelerationValue = value;
                AccelerationChanged?.Invoke(this, new AccelerationEventArgs(MyAccelerationValue));
            }
        }



        /// <summary>
        /// Same checks and effects as SetSpeed, except that the acceleration is not capped to
        /// MaxAcceleration.
        /// </summary>
        public void SetSpeedPerturbation(BaseUnits.SpeedValue target, BaseUnits.AccelerationValue acceleration)
        {
            if (WaitingForBeltStop)
            {
                return;
            }


            if (target > OptionsManagement.GetInstance.MaxSpeed)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                throw new ArgumentOutOfRangeException("Speed value out of range!");
            }
            else if (target < OptionsManagement.GetInstance.MinSpeed)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                throw new ArgumentOutOfRangeException("Speed value out of range!");
            }

            AccelerationSpeedValue = acceleration;
            TargetSpeed = target;
            NewTarget?.Invoke(this, new NewTargetEventArgs(target, acceleration, null, null));

            MySystemState.SetState(SystemStateEnum.TargetValue);
            MyTimer.Change(0, 100);
        }

        public void SetSpeed(Logic.BaseUnits.SpeedValue target, BaseUnits.AccelerationValue acceleration)
        {
            if (WaitingForBeltStop)
            {
                return;
            }

            if (target > OptionsManagement.GetInstance.MaxSpeed)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                throw new ArgumentOutOfRangeException("Speed value out of range!");
            }
            else if (target < OptionsManagement.GetInstance.MinSpeed)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153, null, 2.5, true, "");
                throw new ArgumentOutOfRangeException("Speed value out of range!");
            }

            // Accelerations above the configured maximum are replaced by a copy of it, so the
            // option object itself is never shared or changed.
            if (acceleration > OptionsManagement.GetInstance.MaxAcceleration)
            {
                acceleration = OptionsManagement.GetInstance.MaxAcceleration.Copy();
            }

            AccelerationSpeedValue = acceleration;
            TargetSpeed = target;
            NewTarget?.Invoke(this, new NewTargetEventArgs(target, acceleration, null, null));

            MySystemState.SetState(SystemStateEnum.TargetValue);
            MyTimer.Change(0, 100);
        }

        /// <summary>
        /// Raises the acceleration by one level, stopping at 7 or at the configured maximum level.
        /// A non-Level value is converted, truncated and stored as Level. For example, an Exact
        /// value equal to level 3.6 becomes level 4.
        /// </summary>
        public void IncreaseAcceleration()
        {
            if (AccelerationSpeedValue.AccelerationType == AccelerationValue.AccelerationUnitEnum.Level)
            {
                if (AccelerationSpeedValue.Value < 7 && AccelerationSpeedValue.Value < OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level))
                {

                    AccelerationSpeedValue = new AccelerationValue(AccelerationSpeedValue.Value + 1, BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
                }
            }
            else
            {
                if (AccelerationSpeedValue.GetValue(AccelerationValue.AccelerationUnitEnum.Level) < OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level))
                {
                    int curl = (int)AccelerationSpeedValue.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
                    if (curl < 7)
                    {
                        AccelerationSpeedValue = new AccelerationValue(curl + 1, BaseUnits.AccelerationValue.AccelerationUnitEnum.Level);
                    }

                }
            }
        }

        /// <summary>
        /// Starts an open-ended ramp toward MaxSpeed when running forward, or toward 0 otherwise.
        /// HoldSpeed can end the ramp by making the current actual speed the target.
        /// </summary>
        public void IncrementSpeed(BaseUnits.AccelerationValue acceleration)
        {
            if (WaitingForBeltStop)
            {
                return;
            }

            AccelerationSpeedValue = acceleration;
            if (OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                TargetSpeed = OptionsManagement.GetInstance.MaxSpeed;
            }
            else
            {
                TargetSpeed = new Logic.BaseUnits.SpeedValue(0);
            }
            MySystemState.SetState(SystemStateEnum.Incrementing);
            NewTarget?.Invoke(this, new NewTargetEventArgs(TargetSpeed, acceleration, null, null));
            MyTimer.Change(0, 100);
        }

        /// <summary>
        /// Stores the new state and always raises ElevationSystemStateChanged, even when the state
        /// is unchanged.
        /// </summary>
        public void SetElevationSystemState(ElevationSystemState e)
        {
            MyCurrentElevationSystemState = e;
            ElevationSystemStateChanged?.Invoke(this, new ElevationSystemStateChangedEventArgs(MyCurrentElevationSystemState));

        }

        public ElevationSystemState CurrentElevationSystemState
        {
            get
            {
                return MyCurrentElevationSystemState;
            }
        }

        public SessionStateEnum CurrentSessionState
        {
            get
            {
                return MyCurrentSessionState;
            }
        }



        public void SetIsOnline(bool isOnline)
        {
            MyIsOnline = isOnline;
        }

        public bool IsOnline
        {
            get
            {
                return MyIsOnline;
            }
        }

        public SystemState CurrentDriveState
        {
            get
            {
                return MySystemState;
            }
        }

        /// <summary>
        /// The CurrentPowerState setter already raises PowerStateChanged, and the line after it
        /// raises it again, so each call notifies listeners twice.
        /// </summary>
        public void SetPowerState(PowerStateEventArgs.StateEnum state)
        {
            CurrentPowerState = state;
            PowerStateChanged?.Invoke(this, new PowerStateEventArgs(state));
        }

        public SystemState CurrentElevationState
        {
            get
            {
                return MyCurrentElevationState;
            }
        }

        public bool IsEmergencyOff
        {
            get
            {
                return false;
            }
        }
        public ISFirmwareUpdate FirmwareUpdateService
        {
            get
            {

                return MyServiceSimulation;
            }
        }

        public bool IncompatibelMSRVersion
        {
            get
            {
                return MyIncompatibelMSRVersion;
            }
            set
            {
                MyIncompatibelMSRVersion = value;
            }
        }
        /// <summary>
        /// Every read refreshes the adjusted copy through ActQuickStopAndEStop without raising an
        /// event. Reading CurrentQuickStopAndEStop therefore calls into ProtocolManagement.
        /// </summary>
        QuickStopsAndEStop MyNewQuickStopsAndEStop
        {
            get
            {
                ActQuickStopAndEStop(false);
                return MyPrivateQuickStopsAndEStop;
            }

        }

        /// <summary>
        /// Copies each flag from the internal state into the private copy, then lets
        /// ProtocolManagement rewrite that copy by ref. The event carries the adjusted values.
        /// </summary>
        public void ActQuickStopAndEStop(bool fireEvent)
        {
            #region
            MyPrivateQuickStopsAndEStop.DIPSW1 = MyInternalQuickStopsAndEStop.DIPSW1;
            MyPrivateQuickStopsAndEStop.DIPSW2 = MyInternalQuickStopsAndEStop.DIPSW2;
            MyPrivateQuickStopsAndEStop.DIPSW3 = MyInternalQuickStopsAndEStop.DIPSW3;
            MyPrivateQuickStopsAndEStop.EStop = MyInternalQuickStopsAndEStop.EStop;
            MyPrivateQuickStopsAndEStop.QS1 = MyInternalQuickStopsAndEStop.QS1;
            MyPrivateQuickStopsAndEStop.QS2 = MyInternalQuickStopsAndEStop.QS2;
            MyPrivateQuickStopsAndEStop.QS3 = MyInternalQuickStopsAndEStop.QS3;
            MyPrivateQuickStopsAndEStop.QS = MyInternalQuickStopsAndEStop.QS;

            ProtocolManagement.Instance.ActQuickStopSettings(ref MyPrivateQuickStopsAndEStop);

            if (fireEvent)
            {
                EmergencyStopChanged?.Invoke(this, new QuickStopsEventArgs(MyPrivateQuickStopsAndEStop));
            }

            #endregion
        }
        public QuickStopsAndEStop CurrentQuickStopAndEStop
        {
            get
            {
                return MyNewQuickStopsAndEStop;
            }
        }

        public byte DisplayBrightness
        {
            get
            {
                return MyBrightness;
            }
            set
            {
                // The event data is built before the field changes, so it holds both the old and
                // the new brightness. It is raised even when the value is unchanged.
                DisplayBrightnessEventArgs d = new DisplayBrightnessEventArgs(MyBrightness, value);
                MyBrightness = value;
                if (DisplayBrightnessChanged != null)
                {
                    DisplayBrightnessChanged(this, d);
                }
            }
        }

        public uint CurrentSystemErrorFlags
        {
            get
            {
                return MyCurrentSystemErrorFlags;
            }
        }

        public short CurrentFiErrors
        {
            get
            {
                return MyFiErrors;
            }
            set
            {
                MyFiErrors = value;
                FiErrorChanged?.Invoke(this, new EventArgs());
            }
        }


        public BaseUnits.SpeedValue MeasuredSpeed1
        {
            get
            {
                return MyMeasuredSpeedValue;
            }
        }


        /// <summary>
        /// The flag is cleared lazily, only when this getter runs and the actual speed value is
        /// exactly 0. Every speed command reads it first, so the next command after standstill is
        /// accepted.
        /// </summary>
        public bool WaitingForBeltStop
        {
            get
            {
                if (ActualSpeed.Value == 0)
                {
                    MyWaitForBeltStop = false;
                }

                return MyWaitForBeltStop;
            }
        }

        public bool IncompatibelFiVersion
        {
            get
            {
                return MyIncompatibelFiVersion;
            }
            set
            {
                MyIncompatibelFiVersion = value;
            }
        }

        public PowerStateEventArgs.StateEnum CurrentPowerState
        {
            get
            {
                return MyCurrentPowerState;
            }
            set
            {
                MyCurrentPowerState = value;
                PowerStateChanged?.Invoke(this, new PowerStateEventArgs(value));
            }
        }

        public void ResetWatchDog()
        {

        }
        #region referencing of elevation
        /// <summary>
        /// Sets the flag that SimulateReferenceDone1 polls every 100 ms.
        /// </summary>
        public void AbortElevationReference()
        {


            AbortReferencing = true;
        }

        bool AbortReferencing = false;
        /// <summary>
        /// Simulates roughly 3 s of referencing in 30 steps of 100 ms. An abort leaves the system
        /// Frozen. On completion, target and actual grade are zeroed before the state becomes
        /// Referenced.
        /// </summary>
        private async void SimulateReferenceDone1(object o)
        {
            for (int i = 0; i < 30; i++)
            {
                await System.Threading.Tasks.Task.Delay(100);

                if (AbortReferencing)
                {
                    SetElevationSystemState(ElevationSystemState.Frozen);
                    return;
                }
            }

            TargetElevation = new BaseUnits.ElevationValue(0);
            ActualElevationGrade = new BaseUnits.ElevationValue(0);
            SetElevationSystemState(ElevationSystemState.Referenced);
        }

        /// <summary>
        /// Stores the new state. When it is Referenced and the active MSR interface is a different
        /// MSRSimulation, that instance is set to Referenced too, and then the event is raised.
        /// </summary>
        internal void SetNewElevationSystemState(ElevationSystemState newState)
        {
            MyCurrentElevationSystemState = newState;
            if (newState == ElevationSystemState.Referenced)
            {
                if (MSRInterface.GetInstance is MSRSimulation && !ReferenceEquals(MSRInterface.GetInstance, this))
                {
                    ((MSRSimulation)MSRInterface.GetInstance).SetNewElevationSystemState(ElevationSystemState.Referenced);
                }
            }


            if (ElevationSystemStateChanged != null)
            {
                ElevationSystemStateChanged.Invoke(this, new ElevationSystemStateChangedEventArgs(newState));
            }
        }


        /// <summary>
        /// The state switches to Referencing only from states other than Referenced and
        /// Referencing. A new simulated run starts in every case, so calling this while referenced
        /// re-zeroes the grade after about 3 s.
        /// </summary>
        public void StartElevationReference()
        {


            if (MyCurrentElevationSystemState != ElevationSystemState.Referenced && MyCurrentElevationSystemState != ElevationSystemState.Referencing)
            {
                SetElevationSystemState(ElevationSystemState.Referencing);

            }



            AbortReferencing = false;
            // The Task wraps an async void method, so it completes at the first await while the
            // rest runs on later continuations.
            System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(SimulateReferenceDone1, ElevationSystemState.Referencing);
            t.Start();
        }

        #endregion
        /// <summary>
        /// Mirror of IncrementSpeed. Forward runs ramp toward 0, reverse runs toward a copy of the
        /// reverse maximum speed option.
        /// </summary>
        public void DecrementSpeed(Logic.BaseUnits.AccelerationValue acceleration)
        {
            if (WaitingForBeltStop)
            {
                return;
            }

            AccelerationSpeedValue = acceleration;
            if (OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                TargetSpeed = new Logic.BaseUnits.SpeedValue(0);
            }
            else
            {
                TargetSpeed = ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140, typeof(OptionSpeed))).Value.Copy();
            }
            MySystemState.SetState(SystemStateEnum.Decrementing);
            NewTarget?.Invoke(this, new NewTargetEventArgs(TargetSpeed, acceleration, null, null));
            MyTimer.Change(0, 100);
        }

        /// <summary>
        /// Keeps the current belt speed as the new target speed
        /// </summary>
        public void HoldSpeed()
        {
            // Ignored while a belt stop is pending. The NewTarget event gets the extra true
            // argument that the plain target events do not pass.
            if (WaitingForBeltStop)
            {
                return;
            }

            TargetSpeed = ActualSpeed;
            NewTarget?.Invoke(this, new NewTargetEventArgs(TargetSpeed, null, null, null, true));
            MySystemState.SetState(SystemStateEnum.TargetValue);
        }
        public void SetEmergencyStop(bool active)
        {
            // Only the internal flag is set. The event argument reads MyNewQuickStopsAndEStop,
            // which refreshes the adjusted copy first.
            MyInternalQuickStopsAndEStop.EStop = active;

            if (EmergencyStopChanged != null)
            {
                EmergencyStopChanged.Invoke(this, new QuickStopsEventArgs(MyNewQuickStopsAndEStop));
            }
        }
        public void SetQuickStopActive(bool qs1Active, bool qs2Active, bool qs3Active, bool dip1, bool dip2, bool dip3)
        {
            MyInternalQuickStopsAndEStop.QS1 = qs1Active;
            MyInternalQuickStopsAndEStop.QS2 = qs2Active;
            MyInternalQuickStopsAndEStop.QS3 = qs3Active;
            MyInternalQuickStopsAndEStop.DIPSW1 = dip1;
            MyInternalQuickStopsAndEStop.DIPSW2 = dip2;
            MyInternalQuickStopsAndEStop.DIPSW3 = dip3;
            // The combined QS flag is true when any of the three quick stops is active.
            MyInternalQuickStopsAndEStop.QS = MyInternalQuickStopsAndEStop.QS1 | MyInternalQuickStopsAndEStop.QS2 | MyInternalQuickStopsAndEStop.QS3;

            // This refreshes the private copy with this call's values before reading it. E151 is
            // reset through bit 0x10 of ResetSystemErrors.
            if (!MyNewQuickStopsAndEStop.QS && ErrorManagement.GetInstance.CurrentErrors.Contains(ErrorManagement.RunningMachineError.E151_FU_Error))
            {
                uint ni;
                if (!ResetSystemErrors(0x10, out ni))
                {
                    // E151 is added again when the reset reports that nothing was reset.
                    ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E151_FU_Error,null,-1,true,"");
                }
            }
            // This second read of MyNewQuickStopsAndEStop refreshes the copy again before it is
            // sent to listeners.
            if (EmergencyStopChanged != null)
            {
                EmergencyStopChanged.Invoke(this, new QuickStopsEventArgs(MyNewQuickStopsAndEStop));
            }

        }
        /// <summary>
        /// Sets the wait flag first so that later speed commands are ignored, then ramps to 0 on
        /// the next ticks. Without an explicit value, for example, max speed 5 m/s and stop time 10
        /// give 0.5, so the belt drops 0.05 per tick and stops from 5 m/s after 100 ticks.
        /// </summary>
        public void StopBelt(float? accel_ms)
        {
            MyWaitForBeltStop = true;

            double deacceleration;
            if (accel_ms != null)
            {
                deacceleration = accel_ms.Value;
            }
            else
            {
                // The division is done in double, so a stop time of 0 with a positive max speed
                // gives infinity, and the next tick clamps the belt straight to 0.
                deacceleration = ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed))).Value.GetValue(Logic.BaseUnits.SpeedValue.UnitType.ms) / OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_StopTime_241);
            }


            AccelerationSpeedValue = new AccelerationValue(deacceleration, AccelerationValue.AccelerationUnitEnum.Exact);
            TargetSpeed = new Logic.BaseUnits.SpeedValue(0);
        }

        /// <summary>
        /// Sets target and actual to 0 together, so no ramp runs. The wait flag is left as it is.
        /// </summary>
        public void SetSpeedToNullDueError()
        {
            TargetSpeed = new Logic.BaseUnits.SpeedValue(0);
            ActualSpeed = new Logic.BaseUnits.SpeedValue(0);
        }

        /// <summary>
        /// Unlike IncrementElevation, this checks no reference state and raises no NewTarget event.
        /// It uses the standard elevation speed and ramps to MaxElevation.
        /// </summary>
        public void ElevationUp()
        {
            MyElevationSpeed = new BaseUnits.ElevationSpeed(StandardElevationSpeed);
            TargetElevation = OptionsManagement.GetInstance.MaxElevation;
            MyCurrentElevationState.SetState(SystemStateEnum.Incrementing);
            MyTimer.Change(0, 100);
        }


        /// <summary>
        /// Counterpart of ElevationUp: it ramps toward MinElevation at the standard speed, with no
        /// reference check and no NewTarget event.
        /// </summary>
        public void ElevationDown()
        {
            MyElevationSpeed = new BaseUnits.ElevationSpeed(StandardElevationSpeed);
            TargetElevation = OptionsManagement.GetInstance.MinElevation;
            MyCurrentElevationState.SetState(SystemStateEnum.Decrementing);
            MyTimer.Change(0, 100);
        }


        /// <summary>
        /// Throws when not referenced. A null speed becomes 0.15, and the target becomes
        /// MaxElevation until HoldElevation pins it.
        /// </summary>
        public void IncrementElevation(BaseUnits.ElevationSpeed elevationSpeed)
        {
            if (!ElevationSystemIsReferenced)
            {
                throw new ArgumentException("elevation system not referenced yet");
            }


            if (elevationSpeed == null)
            {
                elevationSpeed = new BaseUnits.ElevationSpeed(0.15);
            }

            MyElevationSpeed = elevationSpeed;
            TargetElevation = OptionsManagement.GetInstance.MaxElevation;
            MyCurrentElevationState.SetState(SystemStateEnum.Incrementing);
            NewTarget?.Invoke(this, new NewTargetEventArgs(null, null,TargetElevation , elevationSpeed));
            MyTimer.Change(0, 100);
        }

        /// <summary>
        /// Mirror of IncrementElevation toward MinElevation, with the same reference check and the
        /// same default speed of 0.15.
        /// </summary>
        public void DecrementElevation(Logic.BaseUnits.ElevationSpeed elevationSpeed)
        {
            if (!ElevationSystemIsReferenced)
            {
                throw new ArgumentException("elevation system not referenced yet");
            }

            if (elevationSpeed == null)
            {
                elevationSpeed = new BaseUnits.ElevationSpeed(0.15);
            }

            MyElevationSpeed = elevationSpeed;
            TargetElevation = OptionsManagement.GetInstance.MinElevation;
            MyCurrentElevationState.SetState(SystemStateEnum.Decrementing);
            NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, TargetElevation, elevationSpeed));
            MyTimer.Change(0, 100);
        }

        /// <summary>
        /// Returns silently when not referenced. Otherwise the current actual grade becomes the
        /// target, which stops the timer's ramp.
        /// </summary>
        public void HoldElevation()
        {
            if (!ElevationSystemIsReferenced)
            {
                return;
            }

            TargetElevation = ActualElevationGrade;
            NewTarget?.Invoke(this, new NewTargetEventArgs(null, null, TargetElevation, null, true));
            MyCurrentElevationState.SetState(SystemStateEnum.TargetValue);
        }

        public delegate void BeepChangedDelegate(bool beepOn);
        public event BeepChangedDelegate BeepStateChanged;

        public event EventHandler FIStateChanged;
        public event EventHandler<SpeedValueEventArgs> DisplayMeasuredSpeedChanged;

        System.Threading.Timer TimerBeepOff;

        /// <summary>
        /// Does nothing unless forced or the beep option is on. In UT mode the beep is also sent to
        /// the MSRMini device, and its failures are ignored.
        /// </summary>
        public void Beep(int ms, bool force)
        {
            if (!force && !((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_Beep_208, typeof(OptionBool))).Value)
            {
                return;
            }

            //show per beeper on machine if UT 
            if (OptionsManagement.GetInstance.IsUT && MSRMini.GetInstanceExists && MSRMini.GetInstance.IsOnline)
            {
                try
                {
                    MSRMini.GetInstance.Beep(ms, false);
                }
                catch (Exception e)
                {

                }
            }


            if (BeepStateChanged != null)
            {
                BeepStateChanged(true);
            }

            if (TimerBeepOff != null)
            {
                // The off timer fires after ms × 10 milliseconds; for example, 50 gives 500 ms. It
                // fires once, and each new beep restarts it.
                TimerBeepOff.Change(ms * 10, -1);
            }


        }

        /// <summary>
        /// Runs on a timer thread. Dispatcher.CurrentDispatcher there is that thread's own
        /// dispatcher, so Invoke runs the action inline and BeepStateChanged(false) is raised on
        /// the timer thread.
        /// </summary>
        private void BeepOffTimerCallback(object o)
        {
            if (TimerBeepOff != null)
            {
                TimerBeepOff.Change(-1, -1);
            }

            Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                if (BeepStateChanged != null)
                {
                    BeepStateChanged(false);
                }

            }));

        }
        /// <summary>
        /// Every session call except StopSession sets the state to InSession; nothing else changes.
        /// </summary>
        public void ContinueSession()
        {
            MyCurrentSessionState = SessionStateEnum.InSession;
        }
        public void StartSession()
        {
            MyCurrentSessionState = SessionStateEnum.InSession;
        }

        public void ResetSession()
        {
            MyCurrentSessionState = SessionStateEnum.InSession;
        }

        public void StopSession()
        {
            MyCurrentSessionState = SessionStateEnum.Stopped;
        }
        /// <summary>
        /// Marks the device offline, optionally records E160, and raises ConnectionChanged(false).
        /// The timer and the threads keep running.
        /// </summary>
        public void DisposeDevice(bool isShutdown,bool addE160)
        {
            SetIsOnline(false);
            if (addE160)
            {
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error, "", -1, true, "");
            }
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(false));
        }

        /// <summary>
        /// Answers the few option names it knows from the selected elevation system, formatted with
        /// N2 in the current culture. ElevationUserMax returns the same value as ElevationMax,
        /// AutoStart is "0", and any other name gives an empty string.
        /// </summary>
        public void GetMSROption(string name, out string value, bool raiseE153Error = true)
        {
            value = "";

            if (name == "ElevationMax")
            {
                value = ElevationSystem.Instance.GetMaxElevation((ElevationSystem.ElevationSystemEnum)OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_ElevatorType_123)).ToString("N2");
            }
            else if (name == "ElevationMin")
            {
                value = ElevationSystem.Instance.GetMinElevation((ElevationSystem.ElevationSystemEnum)OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_ElevatorType_123)).ToString("N2");
            }
            else if (name == "ElevationUserMax")
            {
                value = ElevationSystem.Instance.GetMaxElevation((ElevationSystem.ElevationSystemEnum)OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_ElevatorType_123)).ToString("N2");
            }
            else if (name == "AutoStart")
            {
                value = "0";
            }
            else
            {
                value = "";
            }

        }

        public void SetMSROption(string name, string value)
        {

        }


        #region remote key state simulation
        /// <summary>
        /// Bit map: 0x1 SpeedMinus, 0x2 SpeedPlus, 0x4 Stop, 0x8 ElevationDown, 0x10 ElevationUp,
        /// 0x20 Start, 0x40 Pause, 0x80 Menu, 0x100 CoolDown. For example, 0x22 presses Start and
        /// SpeedPlus, and the remote control's own bits are ORed in.
        /// </summary>
        public void InjectKeys(uint keys)
        {
            LatestMSRKeyState = keys;
            uint allkeys = RemoteControl.CurrentKeyState | keys;

            List<KeyboardKeyChangedEventArgs.KeyEvent> eventlist = new List<KeyboardKeyChangedEventArgs.KeyEvent>();
            bool newStop = (allkeys & 0x4) == 0x4;
            bool newStart = (allkeys & 0x20) == 0x20;
            bool newNegative = (allkeys & 0x1) == 0x1;
            bool newPositive = (allkeys & 0x2) == 0x2;

            bool newNegativeCE = (allkeys & 0x8) == 0x8;

            bool newPositiveCE = (allkeys & 0x10) == 0x10;
            bool newPause = (allkeys & 0x40) == 0x40;
            bool newMenu = (allkeys & 0x80) == 0x80;
            bool newCooldown = (allkeys & 0x100) == 0x100;



            // Only keys whose state changed are listed. They are all collected against the old
            // states before any entry is updated.
            if (MyKeys[KeyboardKey.Pause] != newPause)
            {
                eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Pause, newPause));
            }

            if (MyKeys[KeyboardKey.Menu] != newMenu)
            {
                eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Menu, newMenu));
            }

            if (MyKeys[KeyboardKey.CoolDown] != newCooldown)
            {
                eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.CoolDown, newCooldown));
            }

            if (MyKeys[KeyboardKey.Stop] != newStop)
            {
                eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Stop, newStop));
            }

            if (MyKeys[KeyboardKey.Start] != newStart)
            {
                eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.Start, newStart));
            }

            if (MyKeys[KeyboardKey.SpeedMinus] != newNegative)
            {
                eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.SpeedMinus, newNegative));
            }

            if (MyKeys[KeyboardKey.SpeedPlus] != newPositive)
            {
                eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.SpeedPlus, newPositive));
            }

            if (MyKeys[KeyboardKey.ElevationDown] != newNegativeCE)
            {
                eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.ElevationDown, newNegativeCE));
            }

            if (MyKeys[KeyboardKey.ElevationUp] != newPositiveCE)
            {
                eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(KeyboardKey.ElevationUp, newPositiveCE));
            }



            // MyKeys is updated only after all comparisons, so each event reflects the difference
            // from the state before this call.
            MyKeys[KeyboardKey.Stop] = newStop;
            MyKeys[KeyboardKey.Start] = newStart;
            MyKeys[KeyboardKey.SpeedMinus] = newNegative;
            MyKeys[KeyboardKey.SpeedPlus] = newPositive;
            MyKeys[KeyboardKey.ElevationDown] = newNegativeCE;
            MyKeys[KeyboardKey.ElevationUp] = newPositiveCE;
            MyKeys[KeyboardKey.Menu] = newMenu;
            MyKeys[KeyboardKey.Pause] = newPause;
            MyKeys[KeyboardKey.CoolDown] = newCooldown;


            // All changes go out in one KeyChanged event; a call that changes nothing raises none.
            if (KeyChanged != null && eventlist.Count > 0)
            {
                KeyChanged(this, new KeyboardKeyChangedEventArgs(eventlist));
            }


        }

        #endregion

        #region key simulation
        public event EventHandler<KeyboardKeyChangedEventArgs> KeyChanged;
        /// <summary>
        /// Ignores a key that is already pressed. LatestMSRKeyState is not touched, so a later
        /// InjectKeys recomputes the key from its bits and may release it again.
        /// </summary>
        public void SimulateKeyPress(KeyboardKey key)
        {
            List<KeyboardKeyChangedEventArgs.KeyEvent> eventlist = new List<KeyboardKeyChangedEventArgs.KeyEvent>();
            if (MyKeys[key])
            {
                return;
            }
            MyKeys[key] = true;
            eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(key, true));


            if (KeyChanged != null)
            {
                KeyChanged(this, new KeyboardKeyChangedEventArgs(eventlist));
            }





        }

        public void DoStartSession()
        {
            MyCurrentSessionState = SessionStateEnum.InSession;
        }

        /// <summary>
        /// Ignores a key that is already released and otherwise raises a single release event.
        /// LatestMSRKeyState is not touched here either.
        /// </summary>
        public void SimulateKeyRelease(KeyboardKey key)
        {
            List<KeyboardKeyChangedEventArgs.KeyEvent> eventlist = new List<KeyboardKeyChangedEventArgs.KeyEvent>();
            if (!MyKeys[key])
            {
                return;
            }
            MyKeys[key] = false;
            eventlist.Add(new KeyboardKeyChangedEventArgs.KeyEvent(key, false));


            if (KeyChanged != null)
            {
                KeyChanged(this, new KeyboardKeyChangedEventArgs(eventlist));
            }




        }

        #endregion




        #region RS232 MSR Simulation

        public event EventHandler<ByteArrayEventArgs> RS232RXChanged;
        /// <summary>
        /// Raises RS232RXChanged with a single fixed byte, 0xa0.
        /// </summary>
        public void TMX425Simu()
        {
            RS232RXChanged?.Invoke(this, new ByteArrayEventArgs(new byte[] { 0xa0}));
        }
        #endregion

        #region MSR Simulation
        public void AbortConnect()
        {
        }


        /// <summary>
        /// Marks the device online, resets the device type unless the settings file reports 1, and
        /// fills the version options. With hydraulics it also opens the connection and starts the
        /// reader thread. It returns true in every case once no quick stop or E-stop is active.
        /// </summary>
        public bool TryConnect(string ip, string port, out string errorMessage, bool useTLS)
        {
            errorMessage = "";

            SetIsOnline(true);

            //reset options that are read from the msr machine
            OptionsManagement.ParaControlMode t;
            bool th;
            int f, d;
            if (OptionsManagement.GetInstance.GetTypeSettingFromSettingsFile(out t, out th, out f, out d) != 1)
            {
                OptionsManagement.GetInstance.SetDeviceTypeOption(0);
            }

            string sw;
            ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002, typeof(OptionString))).Value = GetFirmwareVersion(out sw);

            if (OptionsManagement.GetInstance.IsParaControl(true))
            {
                ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001, typeof(OptionString))).Value = "n/a";
            }

            // Shown as "5 index 30": 530 / 100 gives 5, and 530 − (530 − 530 % 100) = 530 − 500
            // gives 30.
            int fiversion = 530;
            ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiBausteinVersion_160, typeof(OptionString))).Value = (fiversion / 100).ToString("N0") + " index " + (fiversion - ((fiversion - (fiversion % 100)))).ToString("00");
            if (OptionsManagement.GetInstance.UseHydraulic && !OptionsManagement.GetInstance.IsParaControl())
            {
                Logic.Service.Hydraulic.HydraulicCommunication.Instance.Open(((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_Hydraulic_IP_174, typeof(OptionString))).Value);



                System.Threading.Thread t2 = new System.Threading.Thread(ReadHydraulicValuesThread);
                t2.Start();



            }
            // Blocks the caller, polling every 100 ms, until the private quick-stop and E-stop
            // flags clear. The loop reads the field directly, so it sees only changes that go
            // through the paths that refresh the copy.
            while (MyPrivateQuickStopsAndEStop.QS || MyPrivateQuickStopsAndEStop.EStop)
            {
                System.Threading.Thread.Sleep(100);
            }
            try
            {
                // Exceptions thrown by ConnectionChanged listeners are swallowed, so the connect
                // call still returns true.
                ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(MyIsOnline));
            }
            catch (Exception e)
            {

            }
            return true;
        }

        /// <summary>
        /// Sets the internal E-stop flag, logs it at long-term level, and notifies listeners with
        /// the refreshed adjusted copy.
        /// </summary>
        internal void SetEStop(bool setactive)
        {
            MyInternalQuickStopsAndEStop.EStop = setactive;
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "stop from hydraulic is set " + setactive);
            if (EmergencyStopChanged != null)
            {
                EmergencyStopChanged.Invoke(this, new QuickStopsEventArgs(MyNewQuickStopsAndEStop));
            }

        }
        /// <summary>
        /// Every 500 ms it reads the device data and uses only the motor 2 actual value, as the
        /// actual grade. A failed read closes the connection and ends the thread without an error.
        /// A failed keep-alive records E153 and E166 before closing.
        /// </summary>
        private void ReadHydraulicValuesThread()
        {
            try
            {
                while (!Abort)
                {

                    double actmotor2;
                    double targetmot2, actmot1;
                    int FIValue = 0;
                    ElevatorStateEnum es;
                    try
                    {
                        System.Threading.Thread.Sleep(500);

                        HydraulicCommunication.Instance.GetData(out es, out actmotor2, out targetmot2, out actmot1, out FIValue);

                    }
                    catch (Exception e1)
                    {
                        HydraulicCommunication.Instance.Close();
                        return;

                    }

                    // The ActualElevationGrade setter raises ActualElevationGradeChanged on every
                    // read cycle, even when the grade has not moved.
                    ActualElevationGrade = new BaseUnits.ElevationValue(actmotor2, BaseUnits.ElevationValue.ElevationUnitEnum.grade);

                    try
                    {
                        HydraulicCommunication.Instance.SetKeepAlive();
                    }
                    catch (Exception e2)
                    {

                        ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive(true);
                        ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error, "", -1, true, "");
                        HydraulicCommunication.Instance.Close();
                        return;

                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {

            }
            catch (Exception e)
            {
                ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive(true);
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E166_HydraulicConnection_Error, "", -1, true, "");

                HydraulicCommunication.Instance.Close();
            }
        }

        /// <summary>
        /// Returns a fixed version string. sw receives the application's own software version.
        /// </summary>
        public string GetFirmwareVersion(out string sw)
        {
            sw = OptionsManagement.SoftwareVersion;
            return "2.0.0001.Simulation";
        }

        public void GetActualElevationGrade()
        {
        }

        public bool SetSystemDateTime(byte year, byte month, byte day, byte hour, byte minute, byte second)
        {
            return true;
        }

        /// <summary>
        /// Uptime is the number of seconds since MyStartTime. SetTotalUpTime moves MyStartTime
        /// back, so SetTotalUpTime(3600) followed by a read 10 s later yields 3610.
        /// </summary>
        public void GetTotalUpTime(ref uint totalUpTime)
        {
            TimeSpan upTime = DateTime.Now.Subtract(MyStartTime);
            totalUpTime = (uint)upTime.TotalSeconds;
        }

        /// <summary>
        /// Counts the call, then returns the stored runtime, which changes only through
        /// SetTotalRunTime and the file load.
        /// </summary>
        public void GetTotalRunTime(ref uint totalRuntime)
        {
            lock (CountMethodCalls)
            {
                if (!CountMethodCalls.ContainsKey("GetTotalRunTime"))
                {
                    CountMethodCalls.Add("GetTotalRunTime", 0);
                }
                CountMethodCalls["GetTotalRunTime"]++;
            }

            totalRuntime = MyTotalRuntime;
        }

        /// <summary>
        /// Counts the call and returns the metres accumulated by the timer, truncated to a whole
        /// number. wasOnline is always true.
        /// </summary>
        public void GetTotalDistance(ref uint totalDistance, out bool wasOnline)
        {
            wasOnline = true;
            lock (CountMethodCalls)
            {
                if (!CountMethodCalls.ContainsKey("GetTotalDistance"))
                {
                    CountMethodCalls.Add("GetTotalDistance", 0);
                }
                CountMethodCalls["GetTotalDistance"]++;
            }

            totalDistance = (uint)MyTotalDistance;
        }

        /// <summary>
        /// Counts the call and backdates MyStartTime by the given number of seconds, so uptime
        /// continues from that value. It always returns true.
        /// </summary>
        public bool SetTotalUpTime(uint totalUpTime)
        {
            lock (CountMethodCalls)
            {
                if (!CountMethodCalls.ContainsKey("SetTotalUpTime"))
                {
                    CountMethodCalls.Add("SetTotalUpTime", 0);
                }
                CountMethodCalls["SetTotalUpTime"]++;
            }

            MyStartTime = DateTime.Now.Subtract(new TimeSpan(0, 0, (int)totalUpTime));
            return true;
        }

        /// <summary>
        /// Counts the call and replaces the stored runtime that GetTotalRunTime returns and
        /// SaveValues persists.
        /// </summary>
        public bool SetTotalRunTime(uint totalRunTime)
        {
            lock (CountMethodCalls)
            {
                if (!CountMethodCalls.ContainsKey("SetTotalRunTime"))
                {
                    CountMethodCalls.Add("SetTotalRunTime", 0);
                }
                CountMethodCalls["SetTotalRunTime"]++;
            }

            MyTotalRuntime = totalRunTime;
            return true;
        }

        /// <summary>
        /// Counts the call and replaces the distance counter. The timer keeps adding to it from
        /// this value.
        /// </summary>
        public bool SetTotalDistance(uint totalDistance)
        {
            lock (CountMethodCalls)
            {
                if (!CountMethodCalls.ContainsKey("SetTotalDistance"))
                {
                    CountMethodCalls.Add("SetTotalDistance", 0);
                }
                CountMethodCalls["SetTotalDistance"]++;
            }

            MyTotalDistance = totalDistance;
            return true;
        }

        public void SetFeedBackLines(bool line1High, bool line2High)
        {
        }

        /// <summary>
        /// Only raises Shutdown with the given restart flag and false as the second argument.
        /// </summary>
        public void Restart(bool restart)
        {
            Shutdown?.Invoke(this, new ShutdownEventArgs(restart, false));
        }

        /// <summary>
        /// Resets the system errors selected by the given flags.
        /// </summary>
        /// <param name="errorFlags">Flag per bit for each error. If bit is 1, the error will be resetted.
        ///     Bit  0: 1 == reset Speed_Tolerance_LowerLimit       S132  0x00000001 1
        ///     Bit  1: 1 == reset Speed_Tolerance_UperLimit        S131  0x00000002 2
        ///     Bit  2: 1 == reset SpeedIncrement                   E130  0x00000004 4
        ///     Bit  3: 1 == reset ElevationIncrement               E121  0x00000008 8
        ///     Bit  4: 1 == reset FU_Error                         E151  0x00000010 16
        ///     Bit  6: 1 == reset Fi Feedback Line 1               E158  0x00000040 64
        ///     Bit  7: 1 == reset Fi Feedback Line 2               E159  0x00000080 128
        /// </param>
        /// <param name="newFlags">New flag set</param>
        /// <returns>true if at least one error was resetted</returns>
        public bool ResetSystemErrors(uint errorFlags, out uint newFlags)
        {
            // newFlags is left at 0 whatever is reset, and bits that are not listed are ignored.
            bool ret = false;
            newFlags = 0;
            #region Speed error reset
            if ((errorFlags & 0x1) == 0x1)
            {
                ret = true;
                ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.S132_Speed_Tolerance_LowerLimit);
            }
            if ((errorFlags & 0x2) == 0x2)
            {
                ret = true;
                ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.S131_Speed_Tolerance_UperLimit);
            }
            #endregion
            #region Elevation error reset
            if ((errorFlags & 0x8) == 0x8)
            {
                ret = true;
                ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E121_ElevationIncrement);
            }
            #endregion

            if ((errorFlags & 0x10) == 0x10)
            {
                ret = true;
                ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E151_FU_Error);
            }

            if ((errorFlags & 0x40) == 0x40)
            {
                ret = true;
                ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E158_Fi_FeedbackLine_1_Error);
            }

            if ((errorFlags & 0x80) == 0x80)
            {
                ret = true;
                ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E159_Fi_FeedbackLine_2_Error);
            }

            // The SpeedIncrement bit is handled last. The order has no effect, since each bit
            // resets its error on its own.
            if ((errorFlags & 0x4) == 0x4)
            {
                ret = true;
                ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.E130_SpeedIncrement);

            }

            return ret;
        }
        /// <summary>
        /// Returns a fixed version text.
        /// </summary>
        public string GetFiVersion()
        {
            return "340";
        }

        /// <summary>
        /// Disposes both timers and the simulated keyboard, swallowing their errors. The step
        /// thread ends through Disposed, while the RR and hydraulic threads stop only on Abort.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (MyTimer != null)
            {
                try
                {
                    MyTimer.Dispose();
                }
                catch (Exception e)
                {

                }
            }

            if (TimerBeepOff != null)
            {
                try
                {
                    TimerBeepOff.Dispose();
                }
                catch (Exception e)
                {
                }
            }
            try
            {
                if (KeyboardSimulation != null)
                {
                    KeyboardSimulation.Dispose();
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Marks the object disposed and offline, tells listeners the connection is gone, and only
        /// then releases the timers.
        /// </summary>
        public void Dispose()
        {
            Disposed = true;
            SetIsOnline(false);

            // dispose managed and unmanaged
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(false));
            Dispose(true);

            // take yourself off th finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.

            GC.SuppressFinalize(this);

        }

        /// <summary>
        /// Counts the call and converts ticks to whole seconds; for example, 25 ticks report 2.
        /// </summary>
        public void GetTotalElevationTime(ref uint totalElevationtime)
        {
            lock (CountMethodCalls)
            {
                if (!CountMethodCalls.ContainsKey("GetTotalElevationTime"))
                {
                    CountMethodCalls.Add("GetTotalElevationTime", 0);
                }
                CountMethodCalls["GetTotalElevationTime"]++;
            }


            totalElevationtime = (ElevationTime / 10);
        }
        /// <summary>
        /// Counts the call and stores seconds as ticks, so the timer keeps counting in 100 ms units
        /// from there.
        /// </summary>
        public bool SetTotalElevationTime(uint totalElevationtime)
        {
            lock (CountMethodCalls)
            {
                if (!CountMethodCalls.ContainsKey("SetTotalElevationTime"))
                {
                    CountMethodCalls.Add("SetTotalElevationTime", 0);
                }
                CountMethodCalls["SetTotalElevationTime"]++;
            }

            ElevationTime = (totalElevationtime * 10);
            return true;
        }

        bool MyFiIsInPassThrough = false;
        public bool FiIsInPassThrough
        {
            get
            {
                return MyFiIsInPassThrough;
            }
        }
        /// <summary>
        /// Only stores the flag for FiIsInPassThrough and always reports success.
        /// </summary>
        public bool SetFiPassThrough(bool activatePassThrough)
        {
            MyFiIsInPassThrough = activatePassThrough;
            return true;
        }

        /// <summary>
        /// Sends Fi Data to the Machine and reads out the answer
        /// </summary>
        /// <param name="FiDataIn">Fi Data Array received from PC6</param>
        /// <param name="FiDataOut">Answer to the FiDataIn Message</param>
        /// <returns></returns>
        public bool SendAndReceiveFiData(byte[] FiDataIn, ref byte[] FiDataOut)
        {
            // Byte 1 of the request selects the reply. Requests shorter than six bytes make the
            // 0x10 branch throw IndexOutOfRangeException.
            System.Threading.Thread.Sleep(10);
            if (FiDataIn[1] == 0x10)
            {
                // Echoes the first six request bytes and appends the CRC low byte first, giving an
                // 8-byte reply.
                OutData[0] = FiDataIn[0];
                OutData[1] = FiDataIn[1];
                OutData[2] = FiDataIn[2];
                OutData[3] = FiDataIn[3];
                OutData[4] = FiDataIn[4];
                OutData[5] = FiDataIn[5];

                Service.CRC16.crc_init();
                ushort crc = Service.CRC16.CalculateCRC(OutData, true);
                OutData[6] = (byte)(crc & 0xFF);
                OutData[7] = (byte)((crc & 0xFF00) >> 8);
                // The reply is the shared OutData buffer itself, so a caller that keeps it sees it
                // overwritten by the next call.
                FiDataOut = OutData;
                return true;
            }
            else if (FiDataIn[1] == 0x03)
            {
                // The fixed reply copies bytes 0 and 1, then gives byte count 2 and the value 0x00
                // 0x20, followed by the CRC low byte first.
                OutDataRead[0] = FiDataIn[0];
                OutDataRead[1] = FiDataIn[1];
                OutDataRead[2] = 0x02; //Bytecount
                OutDataRead[3] = 0x00;
                OutDataRead[4] = 0x20; // value

                Service.CRC16.crc_init();
                ushort crc = Service.CRC16.CalculateCRC(OutDataRead, true);
                OutDataRead[5] = (byte)(crc & 0xFF);
                OutDataRead[6] = (byte)((crc & 0xFF00) >> 8);

                FiDataOut = OutDataRead;
                return true;

            }

            //No answer
            return false;
        }

        /// <summary>
        /// Reply buffers reused across calls: 8 bytes for the echo reply and 7 bytes for the read
        /// reply.
        /// </summary>
        byte[] OutData = new byte[8];
        byte[] OutDataRead = new byte[7];

        /// <summary>
        /// Lock-check flag; WakeUp sets it as well as this property.
        /// </summary>
        bool MyCheckDeviceLock = true;
        public bool DeviceWakeUpCheckLock
        {
            get
            {
                return MyCheckDeviceLock;
            }
            set
            {
                MyCheckDeviceLock = value;
            }
        }

        /// <summary>
        /// Always reports the FI as on.
        /// </summary>
        public FIState CurrentFIState
        {
            get
            {
                return FIState.FU_STATE_ON;
            }
        }

        public uint ActualElevationIncrements
        {
            get
            {
                return 0;
            }
        }

        public Logic.BaseUnits.SpeedValue DisplayMeasuredSpeed
        {
            get
            {
                return MyMeasuredSpeedValue;
            }
        }

        /// <summary>
        /// These workout values read as zero and ignore writes. The simulated totals are written
        /// into RMControl's current workout by the timer instead.
        /// </summary>
        public Logic.BaseUnits.EnergyValue CurrentEnergyConsumption
        {
            get
            {
                return new BaseUnits.EnergyValue(0);
            }
            set
            {
            }
        }




        public double MET
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }


        public Logic.BaseUnits.DistanceValue Distance
        {
            get
            {
                return new Logic.BaseUnits.DistanceValue(0);
            }
            set
            {
            }
        }

        public int Time
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        /// <summary>
        /// Forwards to the current user's weight, which is the same value the timer's energy and
        /// power formulas read.
        /// </summary>
        public Logic.BaseUnits.WeightValue Weight
        {
            get
            {
                return MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentUserData.Weight;
            }
            set
            {
                MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentUserData.Weight = value;
            }
        }

        public double Height
        {
            get
            {
                return 0;
            }
            set
            {

            }
        }
        #endregion

        /// <summary>
        /// Reading this property always throws NotSupportedException.
        /// </summary>
        public ControlStateEnum ControlStatus => throw new NotSupportedException();

        /// <summary>
        /// Stores the lock-check flag first. It switches from Standby to AllOn, which raises
        /// PowerStateChanged; in any other power state it throws XDOPException 607.
        /// </summary>
        public void WakeUp(bool checkDevicelocked)
        {
            MyCheckDeviceLock = checkDevicelocked;
            if (CurrentPowerState == PowerStateEventArgs.StateEnum.Standby)
            {
                CurrentPowerState = PowerStateEventArgs.StateEnum.AllOn;
            }
            else
            {
                throw new XDOPException(607, "Not in standby");
            }
        }
        /// <summary>
        /// IsActive gates the 100 ms timer, the step thread and the RR thread. Every activation
        /// also starts a background import of a bundled options file.
        /// </summary>
        public void SetActive(bool active)
        {
            IsActive = active;
            if (IsActive)
            {

                Task.Run(async () =>
                {
                    try
                    {
                        // The resource text is Base64, decrypted with OptionEncryption and read as
                        // UTF-8 before import.
                        StreamReader k = new StreamReader(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/MCU_VI;Component/Files/20240416_quasano_treadmill_quasar_med_cos30003-01va02-simu_optionen.opt")).Stream);
                        string oMyOptionsFileContent = k.ReadToEnd();

                        oMyOptionsFileContent = Encoding.UTF8.GetString(OptionEncryption.DoDecrypt(Convert.FromBase64String(oMyOptionsFileContent)));


                        bool signatureok;
                        // The import waits, polling every 200 ms, until the options system has
                        // finished initializing.
                        while (!OptionsManagement.GetInstance.OptionsAreInitialized)
                        {
                            await Task.Delay(200);
                        }

                        //load without setting the the machine type
                        int machinetype = OptionsManagement.GetInstance.GetDeviceTypeOption();

                        // The same content is imported twice, with only the fifth flag differing.
                        // The device type read just before is then restored, so the import does
                        // not change it.
                        OptionsManagement.GetInstance.ImportOptions(oMyOptionsFileContent, true, true, true, false, false, false, out signatureok, null);
                        var s = OptionsManagement.GetInstance.ImportOptions(oMyOptionsFileContent, true, true, true, true, false, false, out signatureok, null);
                        OptionsManagement.GetInstance.SetDeviceTypeOption(machinetype);

                        // Success is recognized only by the exact text with its trailing space.
                        // Any other result just writes a debug line, and all exceptions in this
                        // task are swallowed.
                        if (!s.Equals("ImportSuccess "))
                        {
                            System.Diagnostics.Debug.WriteLine("s");
                        }

                    }
                    catch (Exception e)
                    {

                    }
                });
            }

        }


        #endregion

    }
}
