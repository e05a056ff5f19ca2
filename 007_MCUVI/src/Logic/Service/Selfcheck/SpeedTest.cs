/*
 * Runs a belt speed self-check as a state machine driven by NextState. It starts the belt at 0.3
 * km/h and waits for a manually entered belt value, then raises the speed in 1 km/h steps up to
 * the configured maximum. Most steps advance on their own after a 7 second timer and record the
 * speed reported by the MSR interface, while 8, 10 and 12 km/h wait for an entered speed. At the
 * maximum it stops the belt and enters FinalSummary, and one more NextState completes the test.
 * State changes raise TestStateChanged, and the timer calls NextState on a thread-pool thread.
 */
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MCU_VI.Logic.Service.Selfcheck
{
    internal class SpeedTest : ISelfcheck
    {
        /// <summary>
        /// One shared instance serves all callers, and its state persists between runs until Reset
        /// or StartTest is called.
        /// </summary>
        private static SpeedTest MyInstance = null;
        private static object LockMe = new object();
        public enum TestStateEnum
        {
            NotStarted,
            SetSpeed,
            WaitingForInputBelt,
            WaitingForInputSpeed,
            FinalSummary,
            completed
        }
        private Timer MyTimer;

        private SpeedTest()
        {
            // The timer is created without a due time, so it stays idle until SetNextSpeed arms
            // it. Each arming fires only once, because a period of 0 invokes the callback a single
            // time.
            MyTimer = new Timer(MyCallback);
        }

        /// <summary>
        /// A null argument is enough here because the timer is armed only for SetSpeed steps, and
        /// those read the speed from the MSR interface instead of the argument.
        /// </summary>
        private void MyCallback(object state)
        {
            NextState(null);
        }

        public static SpeedTest Instance
        {
            get
            {
                lock (LockMe)       // so that only one instance created
                {
                    if (MyInstance == null)
                    {
                        MyInstance = new SpeedTest();
                    }
                }
                return MyInstance;
            }
        }
        public bool TestOk;
        private TestStateEnum MyTestState;
        /// <summary>
        /// The setter raises TestStateChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public TestStateEnum TestState
        {
            get
            {
                return MyTestState;
            }
            set
            {
                MyTestState = value;
                if (TestStateChanged != null)
                {
                    TestStateChanged(this, EventArgs.Empty);
                }
            }

        }
        public event EventHandler<Displaytest.EventArgsIsCompleted> IsCompletedChanged;
        public event EventHandler TestStateChanged;
        public SpeedValue CurrentSpeedValue = new SpeedValue(0, SpeedValue.UnitType.kmh);
        private AccelerationValue accel = new AccelerationValue(3, AccelerationValue.AccelerationUnitEnum.Level);
        public double CurrentInputValue;

        /// <summary>
        /// TestOk is assigned after TestState, so TestStateChanged handlers still see the previous
        /// result. IsCompletedChanged is raised last, with true.
        /// </summary>
        public void SetTestResult(bool ok)
        {
            TestState = TestStateEnum.completed;
            TestOk = ok;
            if (IsCompletedChanged != null)
            {
                IsCompletedChanged(this, new Displaytest.EventArgsIsCompleted(true));
            }
        }
        /// <summary>
        /// The speed is rounded to one decimal before matching, so for example 9.96 km/h counts as
        /// 10. The bounds lie 5 percent either side, for example 8 × 0.95 = 7.6 and 12 × 1.05 =
        /// 12.6, and any other speed gives 0.
        /// </summary>
        public double CurrentMinGood
        {
            get
            {
                double val = Math.Round(CurrentSpeedValue.GetValue(SpeedValue.UnitType.kmh), 1);
                switch (val)
                {
                    case 8:
                        return 7.6;
                    case 10:
                        return 9.5;
                    case 12:
                        return 11.4;
                    default:
                        return 0;
                }

            }
        }
        /// <summary>
        /// no input db
        /// tolerance is from to.00 to tolerance to -.05kmh 
        /// e.g. 10 is 9.5 to 10.5
        /// </summary>
        public double CurrentMaxGood
        {
            get
            {
                double val = Math.Round(CurrentSpeedValue.GetValue(SpeedValue.UnitType.kmh), 1);
                switch (val)
                {
                    case 8:
                        return 8.4;
                    case 10:
                        return 10.5;
                    case 12:
                        return 12.6;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// no input db
        /// </summary>
        public bool CurrentSpeedExpectsInput
        {
            get
            {
                // Returns true at exactly the speeds where the test waits for a manual value: 0.3
                // km/h for the belt check, and 8, 10 and 12 km/h.
                double val = Math.Round(CurrentSpeedValue.GetValue(SpeedValue.UnitType.kmh), 1);
                switch (val)
                {
                    case 0.3:
                    case 8:
                    case 10:
                    case 12:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Keyed by a copy of the target speed. Each value holds what was recorded at that speed
        /// and whether it was entered manually (true) or read from the MSR interface (false).
        /// </summary>
        public Dictionary<SpeedValue, SpeedInput> MeasuredSpeeds = new Dictionary<SpeedValue, SpeedInput>();
        internal struct SpeedInput
        {
            public SpeedValue SpeedValue;
            public bool ManualInput;
            public SpeedInput(SpeedValue val, bool manual)
            {
                SpeedValue = val;
                ManualInput = manual;
            }
        }
        public void NextState(SpeedValue speed)
        {
            if (TestState == TestStateEnum.NotStarted)
            {
                this.CurrentSpeedValue = new SpeedValue(0.3, SpeedValue.UnitType.kmh);
                MSRInterface.GetInstance.SetSpeed(CurrentSpeedValue, accel);
                TestState = TestStateEnum.WaitingForInputBelt;
            }
            else if (TestState == TestStateEnum.SetSpeed)
            {
                // The reading comes from DisplayMeasuredSpeed when option RM_SpeedSensor_146 is
                // on, and from ActualSpeed otherwise.
                MeasuredSpeeds.Add(CurrentSpeedValue.Copy(), new SpeedInput(OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedSensor_146) ? MSRInterface.GetInstance.DisplayMeasuredSpeed.Copy() :
                                                MSRInterface.GetInstance.ActualSpeed.Copy(), false));
                // The speed argument is not read on this path, because SetNextSpeed uses its
                // argument only in WaitingForInputSpeed.
                SetNextSpeed(speed);
            }
            else if (TestState == TestStateEnum.WaitingForInputSpeed || TestState == TestStateEnum.WaitingForInputBelt)
            {
                // For the belt check, CurrentInputValue has to be set by the caller before this call.
                // Readings at 8, 10 and 12 km/h are recorded in SetNextSpeed from the speed argument.
                if (TestState == TestStateEnum.WaitingForInputBelt)
                    MeasuredSpeeds.Add(CurrentSpeedValue.Copy(), new SpeedInput(new SpeedValue(this.CurrentInputValue, SpeedValue.UnitType.kmh), true));
                SetNextSpeed(speed);
            }
            else if (TestState == TestStateEnum.FinalSummary)
            {
                // FinalSummary is left only by an explicit NextState call or by SetTestResult,
                // because no timer is armed in this state.
                TestState = TestStateEnum.completed;
            }
        }

        /// <summary>
        /// Reports the total step count and the current step position. Example: MaxSpeed 12.7
        /// rounds to 13, the loop ends with no = 14, and at 5 km/h current becomes 6. At 0.3 or 1
        /// km/h no loop value matches, so current stays 2.
        /// </summary>
        public void GetNoOfSteps(out int no, out int current)
        {
            current = 2;
            double mx = Math.Round(OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.kmh));
            no = 1;
            while (no <= mx)
            {
                no++;
                if ((int)this.CurrentSpeedValue.GetValue(SpeedValue.UnitType.kmh) == no)
                {
                    current = no + 1;
                }
            }
        }
        /// <summary>
        /// Precondition: CurrentInput must be non-null when the state is WaitingForInputSpeed,
        /// because it is copied there.
        /// </summary>
        public void SetNextSpeed(SpeedValue CurrentInput)
        {
            double mx = OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.kmh);
            if (this.TestState == TestStateEnum.WaitingForInputBelt)
            {
                // After the belt step the speed always moves to 1 km/h and the 7 second timer
                // takes over.
                CurrentSpeedValue = new SpeedValue(1, SpeedValue.UnitType.kmh);
                MSRInterface.GetInstance.SetSpeed(CurrentSpeedValue, accel);
                MyTimer.Change(7 * 1000, 0);
                TestState = TestStateEnum.SetSpeed;
            }
            else
            {
                if (this.TestState == TestStateEnum.WaitingForInputSpeed)
                {
                    // Values entered at 8, 10 and 12 km/h are kept in their own fields as well as
                    // in MeasuredSpeeds.
                    double val = Math.Round(CurrentSpeedValue.GetValue(SpeedValue.UnitType.kmh), 1);
                    switch (val)
                    {
                        case 8:
                            Speed_8_kmh = CurrentInput.Copy();
                            break;
                        case 10:
                            Speed_10_kmh = CurrentInput.Copy();
                            break;
                        case 12:
                            Speed_12_kmh = CurrentInput.Copy();
                            break;
                    }
                    MeasuredSpeeds.Add(CurrentSpeedValue.Copy(), new SpeedInput(CurrentInput.Copy(), true));
                }
                // Example with MaxSpeed 12.7: speeds 1 to 7 run on the timer, 8, 10 and 12 wait
                // for input, and 9 and 11 run on the timer. Then 13 is clamped to 12.7, which also
                // runs on the timer, and the next call finds 12.7 not below the maximum and stops
                // the belt.
                double CurVal = CurrentSpeedValue.GetValue(SpeedValue.UnitType.kmh);
                if (CurVal < mx)
                {
                    CurVal++;                                       // mx is maybe like 12.7
                    if (CurVal > mx)                                // if one more than maxspeed
                        CurVal = mx;                                // correct it to max
                    CurrentSpeedValue = new SpeedValue(CurVal, SpeedValue.UnitType.kmh);
                    MSRInterface.GetInstance.SetSpeed(CurrentSpeedValue, accel);
                    double val = Math.Round(CurrentSpeedValue.GetValue(SpeedValue.UnitType.kmh), 1);
                    switch (val)
                    {
                        case 0.3:
                        case 8:
                        case 10:
                        case 12:
                            // Change(-1, -1) disarms the timer, so this step waits for a NextState
                            // call that carries a value.
                            MyTimer.Change(-1, -1);
                            TestState = TestStateEnum.WaitingForInputSpeed;
                            break;
                        default:
                            MyTimer.Change(7 * 1000, 0);
                            TestState = TestStateEnum.SetSpeed;
                            break;
                    }
                }
                else
                {
                    // The belt is stopped with the same level-3 acceleration used for speed
                    // changes, converted to its exact value.
                    MSRInterface.GetInstance.StopBelt((float)accel.GetValue(AccelerationValue.AccelerationUnitEnum.Exact));
                    TestState = TestStateEnum.FinalSummary;
                }
            }
        }
        public bool isCompleted
        {
            get
            {
                return TestState == TestStateEnum.completed;
            }
        }
        public int BeltLength_mm;

        public SpeedValue Speed_8_kmh;
        public SpeedValue Speed_10_kmh;
        public SpeedValue Speed_12_kmh;
        private bool MyCheckOk;
        public string Comment
        {
            get
            {
                return MyComment;
            }
            set
            {
                MyComment = value;
            }
        }

        public bool CheckOK
        {
            get
            {
                return MyCheckOk;
            }
            set
            {
                MyCheckOk = value;
            }
        }

        private string MyComment = "";

        public void AddToPDFReport()
        {
        }
        /// <summary>
        /// Only the timer is disarmed. TestState and the recorded values stay as they are and no
        /// belt command is sent, so the test simply stops advancing on its own.
        /// </summary>
        public void Abort()
        {
            MyTimer.Change(-1, -1);
        }
        /// <summary>
        /// to refresh the screen
        /// </summary>
        public void Reset()
        {
            // Clears the run's results and returns to NotStarted, which raises TestStateChanged.
            // CurrentSpeedValue, CurrentInputValue and TestOk are left unchanged.
            MyTimer.Change(-1, -1);
            MeasuredSpeeds.Clear();
            TestState = TestStateEnum.NotStarted;
            BeltLength_mm = 0;
            Speed_8_kmh = null;
            Speed_10_kmh = null;
            Speed_12_kmh = null;
        }

        /// <summary>
        /// Reset followed by NextState(null) puts the belt at 0.3 km/h and leaves the test waiting
        /// in WaitingForInputBelt.
        /// </summary>
        internal void StartTest()
        {
            Reset();
            NextState(null);
        }
    }
}
