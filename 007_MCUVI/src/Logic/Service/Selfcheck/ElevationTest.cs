/*
 * Runs an elevation self check as a state machine that drives the elevation to the configured
 * maximum, takes the entered maximum, drives it to zero percent, takes the entered minimum and
 * ends in a summary. StartTest, StartMovingDown and ContinueTest send set points to the active
 * MSRInterface instance. Elevator-stop events move the state to the matching input step. Clearing
 * all stops while stopped resumes motion. Every state change goes through TestState, which raises
 * TestStateChanged.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using System;

namespace MCU_VI.Logic.Service.Selfcheck
{
    class ElevationTest : ISelfcheck
    {
        /// <summary>
        /// Values follow the order the test passes through them; ContinueTest treats each pause
        /// state like its moving state.
        /// </summary>
        public enum TestStateEnum { NotStarted, movingUp, pauseMovingUp, waitingforMaxValueInput, movingDown, pauseMovingDown, waitingforMinValueInput, FinalSummary, completed }

        public bool TestOk;
        public event EventHandler<Displaytest.EventArgsIsCompleted> IsCompletedChanged;
        public event EventHandler TestStateChanged;
        public enum ElevationUnitTest { mm, Percent };
        private static ElevationTest MyInstance = null;
        bool MyCheckOk;

        private double MyMaxElevationValue;
        private double MyMinElevationValue;
        /// <summary>
        /// Increment counts are stored alongside the entered values, and the properties expose them
        /// as double.
        /// </summary>
        private uint MyMaxActualElevationIncrements;
        private uint MyMinActualElevationIncrements;
        private TestStateEnum MyTestState;
        private static object LockMe = new object();
        public static ElevationTest Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (MyInstance == null)
                        MyInstance = new ElevationTest();
                }

                return MyInstance;
            }
        }


        /// <summary>
        /// TestState is set before the event is raised, so isCompleted already reads true for
        /// listeners.
        /// </summary>
        public void SetTestResult(bool ok)
        {
            TestState = TestStateEnum.completed;
            TestOk = ok;
            IsCompletedChanged?.Invoke(this, new Displaytest.EventArgsIsCompleted(true));
        }

        string MyComment = "";

        public ElevationUnitTest ElevationUnit = ElevationUnitTest.Percent;


        private ElevationTest()
        {
            // Hooks the already active instance through a direct handler call with no old
            // instance, then follows later replacements.
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            MSRInterface_ActiveInstanceChanged(null, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
        }

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.ActualElevationGradeChanged -= NewInstance_ActualElevationGradeChanged;
                e.OldInstance.ElevatorStateChanged -= NewInstance_ElevatorStateChanged;
                e.OldInstance.EmergencyStopChanged -= NewInstance_EmergencyStopChanged;
            }

            if (e.NewInstance != null)
            {
                e.NewInstance.ActualElevationGradeChanged += NewInstance_ActualElevationGradeChanged;
                e.NewInstance.ElevatorStateChanged += NewInstance_ElevatorStateChanged;
                e.NewInstance.EmergencyStopChanged += NewInstance_EmergencyStopChanged;
            }

        }

        private void NewInstance_EmergencyStopChanged(object sender, QuickStopsEventArgs e)
        {
            // Resumes only when no quick stop or emergency stop is active and the elevator reports
            // STOPPED. In states other than moving or paused, ContinueTest changes nothing.
            if (!e.NewValue.QS && !e.NewValue.EStop && MSRInterface.GetInstance.ElevatorState == ElevatorStateEnum.STOPPED)
            {
                ContinueTest();
            }
        }

        private void NewInstance_ElevatorStateChanged(object sender, ElevatorStateEventArgs e)
        {
            // The stop signals are read from the interface's current values, not from this event.
            QuickStopsAndEStop newValues = MSRInterface.GetInstance.CurrentQuickStopAndEStop;
            // A stop counts as reaching the target only with no quick stop or emergency stop
            // active. A stop caused by one of them keeps the moving state, so the later release
            // can resume the move.
            if (TestState == TestStateEnum.movingUp && e.NewState == ElevatorStateEnum.STOPPED && !newValues.QS && !newValues.EStop)
                TestState = TestStateEnum.waitingforMaxValueInput;
            if (TestState == TestStateEnum.movingDown && e.NewState == ElevatorStateEnum.STOPPED && !newValues.QS && !newValues.EStop)
                TestState = TestStateEnum.waitingforMinValueInput;
        }

        private void NewInstance_ActualElevationGradeChanged(object sender, ElevationValueEventArgs e)
        {

        }

        public bool isCompleted { get { return TestState == TestStateEnum.completed; } }
        public string Comment { get { return MyComment; } set { MyComment = value; } }
        public bool CheckOK { get { return MyCheckOk; } set { MyCheckOk = value; } }
        public void AddToPDFReport()
        {
        }

        public double MaxElevationValue
        {
            get { return MyMaxElevationValue; }
        }
        public double MinElevationValue
        {
            get { return MyMinElevationValue; }
        }

        public double MaxActualElevationIncrements
        {
            get { return MyMaxActualElevationIncrements; }
        }
        public double MinActualElevationIncrements
        {
            get { return MyMinActualElevationIncrements; }
        }

        /// <summary>
        /// Stores the entered maximum without changing TestState.
        /// </summary>
        public void SetMaxElevation(double elevation, uint inkrements)
        {
            MyMaxElevationValue = elevation;
            MyMaxActualElevationIncrements = inkrements;
        }

        public void Reset()
        {
            // Goes through the setter, so TestStateChanged fires; TestOk is left as it is.
            TestState = TestStateEnum.NotStarted;
            ElevationUnit = ElevationUnitTest.Percent;
            MyMinElevationValue = MyMaxElevationValue = 0;
            MyMaxActualElevationIncrements = 0;
            MyMinActualElevationIncrements = 0;
            MyCheckOk = false;
        }

        public TestStateEnum TestState
        {
            get { return MyTestState; }
            // Raises TestStateChanged on every assignment, even when the value is unchanged.
            set
            {
                MyTestState = value;
                TestStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void StartTest()
        {
            if (!MSRInterface.GetInstance.ElevationSystemIsReferenced)
            {
                // Without a referenced elevation system the test shows a popup and leaves
                // TestState unchanged.
                MainWindow.AddPopupMessage(GuiHelper.GetString("ElevationTestNotReferenced"), 5, false, false);
                return;
            }
            // When the elevation is already at the maximum, no move is commanded and no stop event
            // would follow, so the test goes straight to the input step.
            if (MSRInterface.GetInstance.ActualElevationGrade == OptionsManagement.GetInstance.MaxElevation)
            {
                TestState = TestStateEnum.waitingforMaxValueInput;
            }
            else
            {
                TestState = TestStateEnum.movingUp;
                MSRInterface.GetInstance.SetElevation(OptionsManagement.GetInstance.MaxElevation);
            }
        }

        internal void ContinueTest()
        {
            if (TestState == TestStateEnum.movingUp || TestState == TestStateEnum.pauseMovingUp)
            {
                if (MSRInterface.GetInstance.ActualElevationGrade == OptionsManagement.GetInstance.MaxElevation)
                {
                    TestState = TestStateEnum.waitingforMaxValueInput;
                }
                else
                {
                    // Resends the maximum set point without changing TestState.
                    MSRInterface.GetInstance.SetElevation(OptionsManagement.GetInstance.MaxElevation);
                }
            }
            else
            if (TestState == TestStateEnum.movingDown || TestState == TestStateEnum.pauseMovingDown)
            {
                // The downward target is zero, checked in percent regardless of ElevationUnit.
                if (MSRInterface.GetInstance.ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent) == 0)
                {
                    TestState = TestStateEnum.waitingforMinValueInput;
                }
                else
                {
                    MSRInterface.GetInstance.SetElevation(new BaseUnits.ElevationValue(0));
                }
            }

        }

        internal void StartMovingDown()
        {
            if (MSRInterface.GetInstance.ActualElevationGrade.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent) == 0)
            {
                TestState = TestStateEnum.waitingforMinValueInput;
            }
            else
            {
                // The command is sent before the state becomes movingDown.
                MSRInterface.GetInstance.SetElevation(new BaseUnits.ElevationValue(0));
                TestState = TestStateEnum.movingDown;
            }
        }
        /// <summary>
        /// Sets the required elevation Parameters
        /// </summary>
        /// <param name="value">the new minimal elevation equals the elevation at the setup</param>
        internal void setMinimalElevation(double value, uint inkrements)
        {
            MyMinElevationValue = value;
            MyMinActualElevationIncrements = inkrements;

            // Recording the minimum ends the measuring part and moves the test to the summary.
            TestState = TestStateEnum.FinalSummary;
        }

    }
}
