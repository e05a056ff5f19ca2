/*
 * A lazily created singleton that tracks a workout's step count, cadence and rolling average step
 * length. Steps come in three ways: from the active MSR source through StepChanged, from
 * AddSimulatedStep, or as totals through SetStepsFromPC6. Each of these raises StepsChanged with
 * the count, cadence, last length and average. A once-a-second clock tick works out cadence from
 * the step timestamps of the last six seconds. In ParaControl mode the cadence from PC6 is
 * reported instead. The class follows MSRInterface and RMControl instance swaps and resets when
 * the profile stops.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MCU_VI.Logic.Control.Basic
{
    class WorkoutSteps
    {
        private uint MySteps;
        private uint PC6Cadence = 0;

        /// <summary>
        /// Counts writes into LastThreeSteps; taken mod 3 it gives the slot, and capped at 3 it
        /// gives the averaging divisor.
        /// </summary>
        uint IdxLastThreeSteps;

        private List<int> StepLengths = new List<int>();
        int[] LastThreeSteps = new int[3];
        object LockGetAVGStep = new object();
        int stepLength = 60;

        private uint MyLastestCadence;
        /// <summary>
        /// Step arrival times as OLE Automation dates, oldest first; accessed under lock(test).
        /// </summary>
        Queue<double> test = new Queue<double>();

        private static WorkoutSteps MyInstance = null;

        private static object LockMe = new object();

        /// <summary>
        /// Time of the most recent step dropped from the six-second window.
        /// </summary>
        DateTime LatestRemovedStep = DateTime.Now;

        public event EventHandler<StepsEventArgs> StepsChanged;
        public event EventHandler InvalidStep;

        public uint Steps { get { return MySteps; } }

        private WorkoutSteps()
        {
            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // Passing the current instance as both old and new detaches, then attaches once, so
            // the first subscription is not doubled.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));
            RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
            RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(RMControl.GetInstance, RMControl.GetInstance));
            ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;
        }

        private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
        {
            e.OldInstance.CurrentProfileStateChanged -= GetInstance_CurrentProfileStateChanged;
            e.NewInstance.CurrentProfileStateChanged += GetInstance_CurrentProfileStateChanged;
        }

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            e.OldInstance.StepChanged -= GetInstance_StepChanged;
            e.NewInstance.StepChanged += GetInstance_StepChanged;
        }

        private void GetInstance_SecondTimer(object sender, EventArgs e)
        {
            if (OptionsManagement.GetInstance.IsParaControl(false))
                return;

            lock (test)
            {
                // Cadence drops to 0 and the window empties in four cases: no steps, newest step
                // older than 6 s, MSRInterface's last steady pace older than 6 s, or a simulation
                // source.
                if (test.Count == 0 || DateTime.Now.Subtract(DateTime.FromOADate(test.Last())).TotalSeconds > 6 || 
                    ((MSRInterface.GetInstance is MSRInterface) && (((MSRInterface)MSRInterface.GetInstance).LastSteadyPace != DateTime.MinValue && 
                    DateTime.Now.Subtract(((MSRInterface)MSRInterface.GetInstance).LastSteadyPace).TotalSeconds > 6)
                    || MSRInterface.GetInstance is MSRSimulation))
                {
                    MyLastestCadence = 0;
                    if (test.Count > 0)
                        test.Clear();
                }
                else
                {
                    DateTime tNow = DateTime.Now;
                    DateTime outOfDate = tNow.Subtract(new TimeSpan(0, 0, 0, 6, 0));

                    double outOfDateTimespan = outOfDate.ToOADate();
                    // Drops timestamps older than six seconds from the front of the queue.
                    while (test.Count > 0 && test.Peek() < outOfDateTimespan)
                        LatestRemovedStep = DateTime.FromOADate(test.Dequeue());

                    // With a single remaining timestamp there is no interval, so the previous
                    // cadence is kept.
                    if (test.Count > 1)
                    {
                        double timespan = DateTime.FromOADate(test.Last()).Subtract(DateTime.FromOADate(test.First())).TotalSeconds;
                        // Intervals over elapsed time, per minute: 5 timestamps spanning 2.0 s
                        // give (4 / 2.0) * 60 = 120.
                        MyLastestCadence = (uint)(((test.Count - 1) / timespan) * 60.0);
                    }
                }
            }
        }

        private void GetInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            if (e.NewState == ProfileState.Stopped)
                Reset();
        }

        /// <summary>
        /// Only creation is locked, so at most one instance is built even with concurrent first
        /// calls.
        /// </summary>
        public static WorkoutSteps Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (MyInstance == null)
                        MyInstance = new WorkoutSteps();
                }

                return MyInstance;
            }
        }

        /// <summary>
        /// PC6 supplies a total that replaces the count. The reported last length is the last array
        /// element, else the last stored length, else 0.
        /// </summary>
        public void SetStepsFromPC6(uint steps, ushort[] stepLengths, uint cadence)
        {
            MySteps = steps;
            PC6Cadence = cadence;
            foreach (ushort step in stepLengths)
            {
                StepLengths.Add((int)step);
                AddAVGStepLength(step);
            }
            StepsChanged?.Invoke(this, new StepsEventArgs(steps, GetCadence, (stepLengths?.Length > 0) ? (int)stepLengths[stepLengths.Length - 1] : StepLengths.Count > 0 ? StepLengths.Last() : 0, GetAVGStepLength));
        }

        /// <summary>
        /// Rounds half up over the filled slots: after 60 and 70 (index 2), 130 / 2.0 + 0.5 = 65.5,
        /// giving 65. From the fourth write on, the divisor is 3.
        /// </summary>
        private int GetAVGStepLength
        {
            get
            {
                lock (LockGetAVGStep)
                    return (int)((LastThreeSteps[0] + LastThreeSteps[1] + LastThreeSteps[2]) / (double)(IdxLastThreeSteps > 3 ? 3 : (IdxLastThreeSteps > 0 ? IdxLastThreeSteps : 1)) + 0.5);
            }
        }

        private void AddAVGStepLength(int steplength)
        {
            lock (LockGetAVGStep)
                LastThreeSteps[IdxLastThreeSteps % 3] = steplength;

            // The index grows outside the lock, so a reader may see a new value paired with the
            // old count.
            IdxLastThreeSteps++;
        }

        internal void AddSimulatedStep(double toAdd)
        {
            // Simulated lengths cycle 70, 80, 60, then 70 again.
            stepLength += 10;
            if (stepLength == 90)
                stepLength = 60;
            lock (test)
            {
                test.Enqueue(toAdd);
                MySteps++;
                AddAVGStepLength(stepLength);
                StepsChanged?.Invoke(this, new StepsEventArgs(MySteps, GetCadence, stepLength, GetAVGStepLength));
            }
        }

        internal void GetInstance_StepChanged(object sender, StepEventArgs e)
        {
            // Lengths above 220 are rejected: InvalidStep is raised, and the step is neither
            // counted nor timed.
            if (e.StepLength > 220)
            {
                InvalidStep?.Invoke(this, new EventArgs());
                return;
            }
            // Timestamped when it arrives, which is what the cadence window measures.
            double toAdd = DateTime.Now.ToOADate();
            lock (test)
                test.Enqueue(toAdd);
            StepLengths.Add(e.StepLength);
            AddAVGStepLength(e.StepLength);
            MySteps++;
            StepsChanged?.Invoke(this, new StepsEventArgs(MySteps, GetCadence, e.StepLength, GetAVGStepLength));
        }

        public uint GetCadence
        {
            get
            {
                // In ParaControl mode the cadence comes from PC6, not from the timestamp window.
                if (OptionsManagement.GetInstance.IsParaControl(false))
                    return PC6Cadence;
                return MyLastestCadence;
            }
        }

        public void Reset()
        {
            MySteps = 0;
            test.Clear();
            StepLengths.Clear();
            // Three zero writes clear every ring slot; then the index returns to 0, so the average
            // reads 0 and the next step fills slot 0.
            AddAVGStepLength(0);
            AddAVGStepLength(0);
            AddAVGStepLength(0);
            IdxLastThreeSteps = 0;
            StepsChanged?.Invoke(this, new StepsEventArgs(MySteps, GetCadence, 0, GetAVGStepLength));
        }

        /// <summary>
        /// Snapshot sent with StepsChanged: total steps, cadence, latest step length and rounded
        /// three-step average.
        /// </summary>
        public class StepsEventArgs : EventArgs
        {
            public uint Step;
            public uint Cadence;
            public int StepLength, StepLengthAVG;

            public StepsEventArgs(uint step, uint cadence, int steplength, int steplengthAvg)
            {
                StepLength = steplength;
                Step = step;
                StepLengthAVG = steplengthAvg;
                Cadence = cadence;
            }
        }
    }
}
