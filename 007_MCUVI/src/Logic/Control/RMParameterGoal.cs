/*
 * Tracks one workout goal (a distance, a time or an energy amount added on top of a starting
 * value) and counts down what is left once per second. Each constructor gives the goal a
 * process-wide ID, hooks BasicControl's profile-state event and activates the goal. Activation
 * hooks the ClockGenerator one-second tick. Each tick recomputes the remaining amount from
 * BasicControl's current totals and, unless the measurement interface is an MSRRemote, stops the
 * goal and raises GoalReached once nothing is left. GetPC6Sync writes a goal as a
 * semicolon-separated line; GetFromPC6Sync reads such lines, updating a goal held in a static
 * table under the received id or creating and storing a new one.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.MSR.Remote;
using System;
using System.Collections.Generic;

namespace MCU_VI.Logic.Control
{
    public class RMParameterGoal
    {
        /// <summary>
        /// Shared by all instances and incremented under LockID, so constructors running at the
        /// same time never hand out the same ID.
        /// </summary>
        static int IDCount = 0;
        static object LockID = new object();

        /// <summary>
        /// Holds goals built from sync lines, keyed by the id read from the line rather than by
        /// each goal's own ID; only GetFromPC6Sync reads or adds entries.
        /// </summary>
        static Dictionary<int, RMParameterGoal> MyGoals = new Dictionary<int, RMParameterGoal>();

        public enum Goal : int
        {
            Distance = 0,
            Time = 1,
            EnergieConsumption = 2,
        };

        public RMParameterGoal.Goal TargetGoal;
        /// <summary>
        /// Holds a copied DistanceValue or EnergyValue, or a boxed int for time goals; every cast
        /// of this field relies on TargetGoal matching the stored type.
        /// </summary>
        public object StartValue;

        public int TimeToGo;
        public DistanceValue DistanceToGo;
        public EnergyValue EnergyToGo;

        public int TimeLeft;
        public DistanceValue DistanceLeft;
        public EnergyValue EnergyLeft;

        public int ID;

        /// <summary>
        /// Remaining distance is start plus target minus the current workout distance, in metres:
        /// start 1000 m, target 500 m and 1200 m covered give 300 m left.
        /// </summary>
        public RMParameterGoal(DistanceValue targetValue, DistanceValue startValue)
        {
            lock (LockID)
            {
                ID = IDCount++;
            }
            TargetGoal = Goal.Distance;
            BasicControl.GetInstance.CurrentProfileStateChanged += new EventHandler<ProfileStateChangedEventArgs>(RMControl_CurrentProfileStateChanged);
            // The start is copied so later changes to the caller's object do not move the
            // baseline, while the target object is stored as passed.
            StartValue = startValue.Copy();
            DistanceToGo = targetValue;
            //ist related to current settet workout
            DistanceLeft = new DistanceValue(((DistanceValue)StartValue).GetValue(DistanceValue.DistanceUnitEnum.m) + DistanceToGo.GetValue(DistanceValue.DistanceUnitEnum.m) - BasicControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m), DistanceValue.DistanceUnitEnum.m);
            // Setting true subscribes the second timer, so counting starts at once.
            IsActive = true;
        }

        public RMParameterGoal(int targetTime, int startTime)
        {
            lock (LockID)
            {
                ID = IDCount++;
            }
            TargetGoal = Goal.Time;
            BasicControl.GetInstance.CurrentProfileStateChanged += new EventHandler<ProfileStateChangedEventArgs>(RMControl_CurrentProfileStateChanged);
            StartValue = startTime;
            TimeToGo = targetTime;
            // Example: start 60, target 120 and a current profile time of 150 give 30 left.
            TimeLeft = (int)StartValue + TimeToGo - BasicControl.GetInstance.CurrentProfileTime;
            IsActive = true;
        }

        /// <summary>
        /// Field order is ID, goal name, start, target, left and active flag, each followed by a
        /// semicolon. Distance is written in metres and energy in kcal, with one decimal formatted
        /// through GuiHelper.ifo; time values are plain integers. The empty string comes back only
        /// for a TargetGoal outside the three enum members.
        /// </summary>
        internal string GetPC6Sync()
        {
            switch (TargetGoal)
            {
                case Goal.Distance:
                    return ID.ToString() + ";" + TargetGoal.ToString() + ";" + ((DistanceValue)StartValue).GetValue(DistanceValue.DistanceUnitEnum.m).ToString("N1", GuiHelper.ifo) + ";" + DistanceToGo.GetValue(DistanceValue.DistanceUnitEnum.m).ToString("N1", GuiHelper.ifo) + ";" + DistanceLeft.GetValue(DistanceValue.DistanceUnitEnum.m).ToString("N1", GuiHelper.ifo) + ";" + IsActive.ToString() + ";";                    
                case Goal.Time:
                    return ID.ToString() + ";" + TargetGoal.ToString() + ";" + StartValue.ToString() + ";" + TimeToGo.ToString() + ";" + TimeLeft.ToString() + ";" + IsActive.ToString() + ";";                   
                case Goal.EnergieConsumption:
                    return ID.ToString() + ";" + TargetGoal.ToString() + ";" + ((EnergyValue)StartValue).GetValue(EnergyValue.EnergyUnitEnum.kcal).ToString("N1", GuiHelper.ifo) + ";" + EnergyToGo.GetValue(EnergyValue.EnergyUnitEnum.kcal).ToString("N1", GuiHelper.ifo) + ";" + EnergyLeft.GetValue(EnergyValue.EnergyUnitEnum.kcal).ToString("N1", GuiHelper.ifo) + ";" + IsActive.ToString() + ";";                 
            }

            return "";
        }

        /// <summary>
        /// Reads the id from token 0, the goal name from token 3, then start, target, left and the
        /// active flag from tokens 4 to 7; a shorter line or unparsable text throws.
        /// </summary>
        internal static RMParameterGoal GetFromPC6Sync(string v)
        {
            string[] tokens = v.Split(';');

            int id = int.Parse(tokens[0]);

            RMParameterGoal rmpg = null;

            RMParameterGoal.Goal goal = (RMParameterGoal.Goal)Enum.Parse(typeof(RMParameterGoal.Goal), tokens[3]);

            if (MyGoals.ContainsKey(id))
            { // Update current goal roperties
                rmpg = MyGoals[id];

                switch (goal)
                {
                    case Goal.Distance:
                        // Writes into the existing value objects in place, so any code holding
                        // DistanceToGo or the start copy sees the new numbers.
                        rmpg.DistanceToGo.Value = float.Parse(tokens[5], GuiHelper.ifo);
                        ((DistanceValue)rmpg.StartValue).Value = float.Parse(tokens[4], GuiHelper.ifo);
                        float valDistLeft = float.Parse(tokens[6], GuiHelper.ifo);
                        // A negative remaining distance is kept as zero; the time and energy
                        // branches take the received value unchanged.
                        if (valDistLeft < 0)
                        {
                            valDistLeft = 0;
                        }
                        rmpg.DistanceLeft = new DistanceValue(valDistLeft);
                        rmpg.IsActive = bool.Parse(tokens[7]);
                        break;

                    case Goal.Time:
                        rmpg.TimeToGo = int.Parse(tokens[5]);
                        rmpg.StartValue = int.Parse(tokens[4]);
                        rmpg.TimeLeft = int.Parse(tokens[6]);
                        rmpg.IsActive = bool.Parse(tokens[7]);
                        break;

                    case Goal.EnergieConsumption:
                        rmpg.EnergyToGo.Value = double.Parse(tokens[5], GuiHelper.ifo);
                        ((EnergyValue)rmpg.StartValue).Value = double.Parse(tokens[4], GuiHelper.ifo);
                        rmpg.EnergyLeft = new EnergyValue(double.Parse(tokens[6], GuiHelper.ifo));
                        rmpg.IsActive = bool.Parse(tokens[7]);
                        break;
                }
                return rmpg;
            }


            // add new goal            
            switch (goal)
            {
                case Goal.Distance:
                    // The constructor computes a local remaining value and activates the goal;
                    // both are then overwritten by the received fields, and a false flag
                    // unsubscribes the timer again.
                    rmpg = new RMParameterGoal(new DistanceValue(float.Parse(tokens[5], GuiHelper.ifo)), new DistanceValue(float.Parse(tokens[4], GuiHelper.ifo)));
                    rmpg.DistanceLeft = new DistanceValue(float.Parse(tokens[6], GuiHelper.ifo));
                    rmpg.IsActive = bool.Parse(tokens[7]);
                    break;

                case Goal.Time:
                    rmpg = new RMParameterGoal(int.Parse(tokens[5]), int.Parse(tokens[4]));
                    rmpg.TimeLeft = int.Parse(tokens[6]);
                    rmpg.IsActive = bool.Parse(tokens[7]);
                    break;

                case Goal.EnergieConsumption:
                    rmpg = new RMParameterGoal(new EnergyValue(double.Parse(tokens[5], GuiHelper.ifo)), new EnergyValue(double.Parse(tokens[4], GuiHelper.ifo)));
                    rmpg.EnergyLeft = new EnergyValue(double.Parse(tokens[6], GuiHelper.ifo));
                    rmpg.IsActive = bool.Parse(tokens[7]);
                    break;
            }
            // Reached only for ids not yet in the table, because the update branch returns
            // earlier, so Add does not meet a duplicate key.
            MyGoals.Add(id, rmpg);

            return rmpg;
        }

        public RMParameterGoal(EnergyValue targetValue, EnergyValue startValue)
        {
            lock (LockID)
            {
                ID = IDCount++;
            }
            TargetGoal = Goal.EnergieConsumption;
            BasicControl.GetInstance.CurrentProfileStateChanged += new EventHandler<ProfileStateChangedEventArgs>(RMControl_CurrentProfileStateChanged);
            StartValue = startValue.Copy();
            EnergyToGo = targetValue;
            // Example: start 200 kcal, target 300 kcal and a current consumption of 350 kcal give
            // 150 kcal left.
            EnergyLeft = new EnergyValue(((EnergyValue)StartValue).GetValue(EnergyValue.EnergyUnitEnum.kcal) + EnergyToGo.GetValue(EnergyValue.EnergyUnitEnum.kcal) - BasicControl.GetInstance.CurrentEnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kcal), EnergyValue.EnergyUnitEnum.kcal);
            IsActive = true;
        }

        private void RMControl_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            // A stopped profile ends the goal without raising GoalReached.
            if (e.NewState == ProfileState.Stopped)
            {
                Stop();
            }
        }

        /// <summary>
        /// Backing field, changed only through IsActive so it stays in step with the timer
        /// subscription.
        /// </summary>
        private bool MyIsActive;

        public event EventHandler GoalReached;

        public event EventHandler Update;

        /// <summary>
        /// Subscribes or unsubscribes only when the value really changes, so a second true adds no
        /// extra handler and repeated false is harmless.
        /// </summary>
        private bool IsActive
        {
            get { return MyIsActive; }
            set
            {
                if (value != MyIsActive)
                {
                    MyIsActive = value;
                    if (value)
                    {
                        GUI.Common.ClockGenerator.GetInstance.SecondTimer += ClockGenerator_SecondTimer;
                    }
                    else
                    {
                        GUI.Common.ClockGenerator.GetInstance.SecondTimer -= ClockGenerator_SecondTimer;
                    }
                }
            }
        }

        /// <summary>
        /// Ends counting without raising GoalReached; calling it again changes nothing.
        /// </summary>
        public void Stop()
        {
            IsActive = false;
        }

        /// <summary>
        /// On each tick the remaining amount is start plus target minus the current total, taken in
        /// the remaining value's own unit so all three terms agree.
        /// </summary>
        private void ClockGenerator_SecondTimer(object sender, EventArgs e)
        {
            if (!IsActive)
            {
                return;
            }
            switch (TargetGoal)
            {
                case Goal.Time:
                    TimeLeft = (int)StartValue + TimeToGo - BasicControl.GetInstance.CurrentProfileTime;
                    // With an MSRRemote interface the remaining value keeps updating but the goal
                    // is not ended here; it ends through Stop, a stopped profile or a sync line
                    // whose active flag is false.
                    if (TimeLeft <= 0 && !(MSRInterface.GetInstance is MSRRemote))
                    {
                        // Stopping before raising the event means handlers see an inactive goal
                        // and later ticks return early.
                        Stop();
                        if (GoalReached != null)
                        {
                            GoalReached(this, new EventArgs());
                        }
                    }
                    break;

                case Goal.Distance:
                    DistanceLeft.Value = ((DistanceValue)StartValue).GetValue(DistanceLeft.DistanceUnit) + DistanceToGo.GetValue(DistanceLeft.DistanceUnit) - BasicControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceLeft.DistanceUnit);
                    if (!(MSRInterface.GetInstance is MSRRemote) && DistanceLeft.Value <= 0)
                    {
                        Stop();
                        if (GoalReached != null)
                        {
                            GoalReached(this, new EventArgs());
                        }
                    }
                    break;

                case Goal.EnergieConsumption:
                    EnergyLeft.Value = ((EnergyValue)StartValue).GetValue(EnergyLeft.EnergyUnit) + EnergyToGo.GetValue(EnergyLeft.EnergyUnit) - BasicControl.GetInstance.CurrentEnergyConsumption.GetValue(EnergyLeft.EnergyUnit);
                    if (!(MSRInterface.GetInstance is MSRRemote) && EnergyLeft.Value <= 0)
                    {
                        Stop();
                        if (GoalReached != null)
                        {
                            GoalReached(this, new EventArgs());
                        }
                    }
                    break;

                default:
                    break;
            }
            // Raised on every active tick, including the one on which the goal was just reached
            // and stopped.
            if (Update != null)
            {
                Update(this, new EventArgs());
            }
        }
    }

    /// <summary>
    /// Event data carrying a single IsReset flag fixed at construction.
    /// </summary>
    public class EventArgsQuickStartSpeed : EventArgs
    {
        public bool IsReset;

        public EventArgsQuickStartSpeed(bool isReset)
        {
            IsReset = isReset;
        }
    }
}
