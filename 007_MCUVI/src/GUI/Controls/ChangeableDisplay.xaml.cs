/*
 * Shows one selectable workout value in one of three display slots and keeps it current. Assigning
 * CurrentParameter, always on the UI thread, resets the layout, swaps event subscriptions, sets
 * header and unit, and stores the choice in the display options. DoUpdateDisplay then writes the
 * value and a secondary line on each second tick, hardware event or goal update. A countdown goal
 * for time, distance or energy can be attached under a lock; it moves the slot to a goal variant,
 * and reaching it pauses the profile and returns to the plain variant. Slot state travels as
 * semicolon-separated text, and static per-position references route remote requests to the right
 * slot.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Service;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Controls
{
    public sealed partial class ChangeableDisplay : UserControl, INotifyPropertyChanged, IGuiDialog, IDisposable
    {
        /// <summary>
        /// Per-instance brushes for the main value: red marks little time left in a profile step,
        /// and black restores the normal look after a parameter or goal change.
        /// </summary>
        private Brush BlackBrush = new SolidColorBrush(Colors.Black);

        private Brush RedBrush = new SolidColorBrush(Colors.Red);

        /// <summary>
        /// Member names travel as text: ToString writes them into the sync strings and Enum.Parse
        /// reads them back, so renaming a member changes what the other side must send. Each Goal
        /// variant shows the same value as its plain counterpart plus the countdown of an attached
        /// goal.
        /// </summary>
        public enum ChangeableDisplayParameter
        {
            Time,
            TimeGoal,
            Distance,
            DistanceGoal,
            EnergyConsumption,
            EnergyConsumptionGoal,
            AltitudeDifference,
            Power,
            MET,
            Pace,
            TimeLeftProfileStep,
            ErgoTorque,
            Gear,
            Steps,
            DistanceInStep,
            ErgoSpeed,
        }

        /// <summary>
        /// The integer value (Left 0, Middle 1, Right 2) is the first field of every sync string,
        /// so the member order is part of that format.
        /// </summary>
        public enum Position
        {
            Left,
            Middle,
            Right
        }

        /// <summary>
        /// Signature of the lambdas that the event handlers below queue with
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void VoidDelegate();

        /// <summary>
        /// Each constructor stores itself in the slot for its position, so the display built most
        /// recently for a position is the one PC6RM_Goal addresses; a slot stays null until a
        /// display for it exists.
        /// </summary>
        internal static ChangeableDisplay Left;

        internal static ChangeableDisplay Middle;

        internal static ChangeableDisplay Right;

        /// <summary>
        /// Set by the constructor; it selects the static slot, the DisplayOptionsManagement
        /// property that receives the stored choice, and the default chosen in ResetBEToStandard.
        /// </summary>
        public Position DisplayPosition;

        /// <summary>
        /// Backing value of CurrentParameter; only SetCurrentParam writes it, so every change
        /// passes through the UI thread and the reconfiguration there.
        /// </summary>
        private ChangeableDisplayParameter MyCurrentParameter;

        /// <summary>
        /// Created with infinite due time and period, so its callback DisableTargetValueHeader runs
        /// only once Change gives the timer a due time.
        /// </summary>
        private System.Threading.Timer DisableTargetTimer;

        /// <summary>
        /// The attached countdown goal, or null. Most reads and writes take lock(this), because
        /// goal events and sync requests may arrive off the UI thread; while set through
        /// ReplaceGoal, its GoalReached and Update events are wired to this display.
        /// </summary>
        private Logic.Control.RMParameterGoal CurrentGoal;

        /// <summary>
        /// Static, so one subscriber hears changes from all three slots; the sender is the display
        /// that changed. It fires on each parameter assignment and on redraws of the goal variants.
        /// </summary>
        public static event EventHandler ParameterOrGoalChanged;

        /// <summary>
        /// Routes a remote request to the slot named by pos. With a goal, SetCountdown picks the
        /// goal variant from the goal's type and dp is not used; without one, dp becomes the slot's
        /// parameter. The static slot for pos must already hold a display, and a pos outside the
        /// three members does nothing.
        /// </summary>
        public static void PC6RM_Goal(ChangeableDisplay.ChangeableDisplayParameter dp, ChangeableDisplay.Position pos, Logic.Control.RMParameterGoal goal)
        {
            if (pos == Position.Left)
            {
                if (goal != null)
                {
                    Left.SetCountdown(goal);
                    return;
                }
                Left.CurrentParameter = dp;
                return;
            }
            if (pos == Position.Middle)
            {
                if (goal != null)
                {
                    Middle.SetCountdown(goal);
                    return;
                }
                Middle.CurrentParameter = dp;
                return;
            }
            if (pos == Position.Right)
            {
                if (goal != null)
                {
                    Right.SetCountdown(goal);
                    return;
                }
                Right.CurrentParameter = dp;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On the UI thread the event is raised at once; from any other thread it is queued with
        /// InvokeAsync and the caller returns before handlers run. The handler list is read again
        /// inside the queued delegate, when it actually runs.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                    return;
                }
            }
            else
            {
                this.Dispatcher.InvokeAsync(delegate
                {
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs(property));
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Builds position number, parameter name and goal data, separated by semicolons; the
        /// separator before the goal is written even without a goal. Example: Middle showing
        /// Distance without a goal gives "1;Distance;", which splits into three fields. The lock
        /// keeps CurrentGoal from being replaced between the null check and GetPC6Sync.
        /// </summary>
        public string GetParameterPC6Sync()
        {
            lock (this)
            {
                return ((int)this.DisplayPosition).ToString() + ";" + (this.CurrentParameter).ToString() + ";" + ((this.CurrentGoal != null) ? this.CurrentGoal.GetPC6Sync() : "");
            }
        }

        /// <summary>
        /// Builds request text for switching this slot, without reading its current state. Without
        /// a goal only two fields are produced, e.g. Right with Power gives "2;Power"; with a goal,
        /// its sync data follows a third separator.
        /// </summary>
        public string GetPC6SwitchParameter(ChangeableDisplayParameter par, Logic.Control.RMParameterGoal goal = null)
        {
            if (goal == null)
            {
                return ((int)this.DisplayPosition).ToString() + ";" + par.ToString();
            }
            return ((int)this.DisplayPosition).ToString() + ";" + par.ToString() + ";" + goal.GetPC6Sync();
        }

        /// <summary>
        /// Reads the format written by GetPC6SwitchParameter. A third field means goal data, and
        /// GetFromPC6Sync is handed the whole string, position and parameter included. A string
        /// without a separator makes array[1] throw IndexOutOfRangeException, an unknown name makes
        /// Enum.Parse throw ArgumentException, and a non-numeric first field makes int.Parse throw
        /// FormatException.
        /// </summary>
        public static ChangeableDisplay.Position ParsePC6SwitchParameter(string newValue, out ChangeableDisplayParameter newParam, out Logic.Control.RMParameterGoal newGoal)
        {
            string[] array = newValue.Split(new char[]
            {
                ';'
            });
            newGoal = null;
            // The parameter is parsed before the position, so a bad name throws before the
            // position is looked at.
            newParam = (ChangeableDisplay.ChangeableDisplayParameter)Enum.Parse(typeof(ChangeableDisplay.ChangeableDisplayParameter), array[1]);
            if (array.Length > 2)
            {
                newGoal = Logic.Control.RMParameterGoal.GetFromPC6Sync(newValue);
            }
            // The number is cast without a range check; a value above 2 yields a Position that
            // matches none of the members, and PC6RM_Goal then does nothing with it.
            return (ChangeableDisplay.Position)int.Parse(array[0]);
        }

        /// <summary>
        /// Applies a string in the GetParameterPC6Sync format to this slot. The goal is replaced
        /// first, so a goal variant set afterwards finds it when redrawn. The parameter assignment
        /// is marshalled with a blocking Invoke and skipped when the name equals the current one,
        /// which avoids re-running SetCurrentParam and its persistence step.
        /// </summary>
        public void SetPC6Sync(string s)
        {
            s.IndexOf(";");
            var array = s.Split(new char[]
            {
                ';'
            });
            // That format always yields at least three fields, e.g. "0;Time;" splits into "0",
            // "Time" and an empty string, so only a fourth field signals goal data. ReplaceGoal
            // keeps an identical goal running and stops a different one.
            if (array.Length > 3)
            {
                ReplaceGoal(Logic.Control.RMParameterGoal.GetFromPC6Sync(s));
            }
            var newCParam = (ChangeableDisplay.ChangeableDisplayParameter)Enum.Parse(typeof(ChangeableDisplay.ChangeableDisplayParameter), array[1]);
            if (CurrentParameter != newCParam)
            {
                this.Dispatcher.Invoke((Action)delegate
                {
                    CurrentParameter = newCParam;
                });
            }
        }

        /// <summary>
        /// The setter always runs SetCurrentParam on the UI thread; from another thread it uses the
        /// blocking Dispatcher.Invoke, so the caller waits until controls and subscriptions are
        /// updated. Assigning the current value again is allowed and rebuilds header and unit,
        /// which the unit and language handlers rely on.
        /// </summary>
        public ChangeableDisplayParameter CurrentParameter
        {
            get
            {
                return this.MyCurrentParameter;
            }
            set
            {
                if (this.Dispatcher.Thread != Thread.CurrentThread)
                {
                    this.Dispatcher.Invoke((Action)delegate
                    {
                        this.SetCurrentParam(value);
                    });
                    return;
                }
                this.SetCurrentParam(value);
            }
        }

        /// <summary>
        /// Resets everything a parameter may have changed, drops all parameter-specific
        /// subscriptions, then configures only what the new value needs. It fills header, unit and
        /// visibility; most values appear with the next DoUpdateDisplay, except those written here
        /// for Steps, Pace and Gear.
        /// </summary>
        private void SetCurrentParam(ChangeableDisplayParameter value)
        {
            this.MyCurrentParameter = value;
            // Raised before the controls change, so a handler that reads the display sees the new
            // parameter but still the old texts.
            if (ParameterOrGoalChanged != null)
            {
                ParameterOrGoalChanged(this, new EventArgs());
            }

            // Default colours, layout and fonts; the Steps case below overrides them, and every
            // other case relies on these values.
            ValueText.Foreground = BlackBrush;
            TargetValueText.Visibility = System.Windows.Visibility.Collapsed;
            // Every handler a case below may add is removed here first, whatever the previous
            // parameter was, so assigning the same value repeatedly keeps one subscription per
            // handler.
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.EnergyUnitChanged -= new EventHandler<EventArgs>(OptionsManagement_EnergyUnitChanged);
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.DistanceUnitChanged -= new EventHandler<EventArgs>(OptionsManagement_DistanceUnitChanged);
            MCU_VI.Logic.Control.Basic.WorkoutSteps.Instance.StepsChanged -= WorkoutSteps_StepsChanged;
            MCU_VI.Logic.Control.Basic.WorkoutSteps.Instance.InvalidStep -= Instance_InvalidStep;
            ValueText.Margin = new System.Windows.Thickness(0, 0, 172, 0);
            Unit.Margin = new System.Windows.Thickness(246, 32, 0, 0);
            ValueText.FontSize = 63;
            Unit.FontSize = 28;

            // The side headers and the left value belong to the Steps layout only; that case makes
            // them visible again.
            UnitLeft.Visibility = ValueTextLeft.Visibility= HeaderLeft.Visibility = HeaderRight.Visibility = System.Windows.Visibility.Collapsed;
            // HBSInterface and BEControl are only touched on a bicycle ergometer, matching where
            // ErgoTorque and Gear subscribe.
            if (MCU_VI.Logic.Service.OptionsManagement.IsBicycleErgometer)
            {
                HBSInterface.Instance.ActualTorqueChanged -= HBSInterface_ActualTorqueChanged;
                HBSInterface.Instance.TargetTorqueChanged -= HBSInterface_TargetTorqueChanged;
                BEControl.GetInstance.TargetGearChanged -= new EventHandler<IntEventArgs>(GetInstance_TargetGearChanged);
            }
            // Cleared for the goal variants, so the stored per-position choice keeps the plain
            // parameter instead of a countdown.
            bool isChangeV = true;
            switch (this.MyCurrentParameter)
            {
                // Steps uses a smaller font and a wider value area to make room for the left
                // value. The main value shows cadence in 1/min, the target line the step count,
                // and the left value the average step length in cm, which stays "-" until the
                // first StepsChanged event.
                case ChangeableDisplayParameter.Steps:
                    ValueText.Margin = new System.Windows.Thickness(0, 0, 80, 0);
                    Unit.Margin = new System.Windows.Thickness(330, 31, 0, 0);
                    ValueText.FontSize = 55;
                    Unit.FontSize = 22;
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("Steps");
                    HeaderLeft.Text = MCU_VI.GUI.Common.GuiHelper.GetString("StepLengthSteps");
                    HeaderRight.Text = MCU_VI.GUI.Common.GuiHelper.GetString("CadenceSteps");
                    ValueTextLeft.Text = "-";
                    TargetValueText.Visibility = System.Windows.Visibility.Visible;
                    
                    // Subscriptions added in the cases below are removed at the top of the next
                    // SetCurrentParam or in Dispose.
                    MCU_VI.Logic.Control.Basic.WorkoutSteps.Instance.StepsChanged += WorkoutSteps_StepsChanged;
                    MCU_VI.Logic.Control.Basic.WorkoutSteps.Instance.InvalidStep += Instance_InvalidStep;
                    ValueText.Text = MCU_VI.Logic.Control.Basic.WorkoutSteps.Instance.GetCadence.ToString();
                    UnitLeft.Visibility = ValueTextLeft.Visibility = HeaderLeft.Visibility = HeaderRight.Visibility = System.Windows.Visibility.Visible;
                    TargetValueText.Text = MCU_VI.Logic.Control.Basic.WorkoutSteps.Instance.Steps.ToString();
                    UnitLeft.Text = "cm";
                    Unit.Text = "1/min";
                    break;
                case ChangeableDisplayParameter.TimeLeftProfileStep:
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("ProfileStepLeftHeader");
                    Unit.Text = MCU_VI.GUI.Common.GuiHelper.GetString("TimeUnitMinSec");
                    break;
                // Both variants start with an empty black goal line; the goal variant fills it
                // from CurrentGoal in DoUpdateDisplay, and any red set there is reverted here on
                // the next assignment.
                case ChangeableDisplayParameter.Time:
                case ChangeableDisplayParameter.TimeGoal:
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("TimeHeader");
                    Unit.Text = MCU_VI.GUI.Common.GuiHelper.GetString("TimeUnitMinSec");
                    TargetValueText.Visibility = System.Windows.Visibility.Visible;
                    TargetValueText.Foreground = System.Windows.Media.Brushes.Black;
                    TargetValueText.Text = "";
                    if (this.MyCurrentParameter == ChangeableDisplayParameter.TimeGoal)
                    {
                        isChangeV = false;
                    }
                    break;
                // The unit text follows the current distance unit, and a unit change re-runs this
                // method through OptionsManagement_DistanceUnitChanged to refresh it.
                case ChangeableDisplayParameter.Distance:
                case ChangeableDisplayParameter.DistanceGoal:
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("Distance");
                    Unit.Text = MCU_VI.Logic.BaseUnits.DistanceValue.GetUnitString(MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
                    MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.DistanceUnitChanged += new EventHandler<EventArgs>(OptionsManagement_DistanceUnitChanged);
                    TargetValueText.Visibility = System.Windows.Visibility.Visible;
                    TargetValueText.Foreground = System.Windows.Media.Brushes.Black;
                    TargetValueText.Text = "";
                    if (this.MyCurrentParameter == ChangeableDisplayParameter.DistanceGoal)
                    {
                        isChangeV = false;
                    }
                    break;
                // Same unit handling as Distance, but there is no goal variant, so the choice is
                // always stored.
                case ChangeableDisplayParameter.DistanceInStep:
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("DistanceInStep");
                    Unit.Text = MCU_VI.Logic.BaseUnits.DistanceValue.GetUnitString(MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
                    MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.DistanceUnitChanged += new EventHandler<EventArgs>(OptionsManagement_DistanceUnitChanged);
                    TargetValueText.Visibility = System.Windows.Visibility.Visible;
                    TargetValueText.Foreground = System.Windows.Media.Brushes.Black;
                    TargetValueText.Text = "";
                    break;
                // Speed comes from the measured display speed when option RM_SpeedIndication_170
                // has selection 1, otherwise from the actual speed, both in m/s. Abs makes the
                // direction irrelevant, and rounding to three decimals turns speeds below 0.0005
                // m/s into 0.
                case ChangeableDisplayParameter.Pace:
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("Pace");
                    double val;
                    if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_SpeedIndication_170) == 1)
                    {
                        val = System.Math.Round(System.Math.Abs(MSRInterface.GetInstance.DisplayMeasuredSpeed.GetValue(SpeedValue.UnitType.ms)), 3);
                    }
                    else
                    {
                        val = System.Math.Round(System.Math.Abs(MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.ms)), 3);
                    }
                    // With zero speed the pace is shown as n/a and the method returns here, before
                    // the choice is written to the display options at the end.
                    if (val == 0)
                    {
                        ValueText.Text = "n/a";
                        Unit.Text = "";
                        return;
                    }
                    else
                    {
                        // Pace is the seconds needed for 1000 m: at 2.5 m/s, 1000 / 2.5 = 400, so
                        // FormatTime receives 400 seconds.
                        uint pace = (uint)System.Math.Round(1000 / val, 0);

                        ValueText.Text = TimeValueConverter.FormatTime((int)pace);
                        Unit.Text = TimeValueConverter.GetUnitStringForTime(pace);
                        break;
                    }
                // The goal line is visible only for the goal variant; the plain variant hides it.
                case ChangeableDisplayParameter.EnergyConsumption:
                case ChangeableDisplayParameter.EnergyConsumptionGoal:
                    MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.EnergyUnitChanged += new EventHandler<EventArgs>(OptionsManagement_EnergyUnitChanged);
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("EnergyConsumption");
                    Unit.Text = MCU_VI.Logic.BaseUnits.EnergyValue.GetUnitString(MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit);
                    TargetValueText.Visibility = this.MyCurrentParameter == ChangeableDisplay.ChangeableDisplayParameter.EnergyConsumptionGoal ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    TargetValueText.Foreground = System.Windows.Media.Brushes.Black;
                    TargetValueText.Text = "";
                    if (this.MyCurrentParameter == ChangeableDisplayParameter.EnergyConsumptionGoal)
                    {
                        isChangeV = false;
                    }
                    break;
                // The unit text is fixed to meters here, and DoUpdateDisplay also formats in
                // meters, so a distance unit change only rebuilds the same header and unit.
                case ChangeableDisplayParameter.AltitudeDifference:
                    MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.DistanceUnitChanged += new EventHandler<EventArgs>(OptionsManagement_DistanceUnitChanged);
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("AltitudeDifference");
                    Unit.Text = MCU_VI.Logic.BaseUnits.DistanceValue.GetUnitString(MCU_VI.Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m);
                    break;
                // Header and unit only; the value comes from DoUpdateDisplay, which picks the
                // power source by machine type.
                case ChangeableDisplayParameter.Power:
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("Power");
                    Unit.Text = MCU_VI.GUI.Common.GuiHelper.GetString("PowerUnit");
                    break;
                // Actual torque changes trigger an extra redraw, so the torque is refreshed
                // between second ticks as well.
                case ChangeableDisplayParameter.ErgoTorque:
                    HBSInterface.Instance.ActualTorqueChanged += HBSInterface_ActualTorqueChanged;
                    HBSInterface.Instance.TargetTorqueChanged += HBSInterface_TargetTorqueChanged;
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("ActualTorque");
                    Unit.Text = "Nm";
                    break;
                // The gear is written at once here, then by the TargetGearChanged handler with the
                // event's value, and again by DoUpdateDisplay from the workout info.
                case ChangeableDisplayParameter.Gear:
                    BEControl.GetInstance.TargetGearChanged += new EventHandler<IntEventArgs>(GetInstance_TargetGearChanged);
                    ValueText.Text = BEControl.GetInstance.CurrentWorkoutInfo.BE_CurrentGear.ToString();
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("Gear");
                    Unit.Text = "";
                    break;
                case ChangeableDisplayParameter.MET:
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("MET");
                    ValueText.MinWidth = 0;
                    Unit.Text = "";
                    break;
                case ChangeableDisplayParameter.ErgoSpeed:
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("Speed");
                    ValueText.MinWidth = 0;
                    Unit.Text = MCU_VI.Logic.BaseUnits.SpeedValue.GetCurrentUnitString();
                    break;
            }
            // Each position writes its own DisplayOptionsManagement property; which one is chosen
            // depends on DisplayPosition alone.
            if (isChangeV)
            {
                if (this.DisplayPosition == Position.Left)
                {
                    MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.ChangeDisplayLeftParameter = this.MyCurrentParameter;
                }
                if (Position.Middle == this.DisplayPosition)
                {
                    MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.ChangeDisplayMiddleParameter = this.MyCurrentParameter;
                }
                if (Position.Right == this.DisplayPosition)
                {
                    MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.ChangeDisplayRightParameter = this.MyCurrentParameter;
                }
            }
        }
        /// <summary>
        /// Subscribed only on a bicycle ergometer. While Gear is shown, a switch to Running
        /// restores the standard parameters unless the mode is Quickstart, where Gear stays. With
        /// any other parameter only a switch from Stopped to Running restores them, so a switch to
        /// Running from any other state keeps the current choice.
        /// </summary>
        private void GetInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            if (CurrentParameter == ChangeableDisplayParameter.Gear && e.NewState == ProfileState.Running)
            {
                if (RMControl.GetInstance.CurrentMode != ProfileMode.Quickstart)
                {
                    this.ResetBEToStandard();
                }
            }
            else if (e.NewState == ProfileState.Running && e.OldState == ProfileState.Stopped)
            {
                this.ResetBEToStandard();
            }
        }

        /// <summary>
        /// Default per slot: Time on the left, energy consumption on the right, and in the middle a
        /// value chosen by the profile mode. A mode not listed leaves the middle slot unchanged.
        /// Each assignment goes through CurrentParameter and therefore also stores the choice.
        /// </summary>
        private void ResetBEToStandard()
        {
            switch (DisplayPosition)
            {
                case Position.Left:
                    CurrentParameter = ChangeableDisplayParameter.Time;
                    break;
                case Position.Middle:
                    switch (RMControl.GetInstance.CurrentMode)
                    {
                        case MCU_VI.Logic.Control.ProfileMode.PowerBE:
                            CurrentParameter = ChangeableDisplayParameter.Power;
                            break;
                        case MCU_VI.Logic.Control.ProfileMode.Cardio:
                            CurrentParameter = ChangeableDisplayParameter.Distance;
                            break;
                        case MCU_VI.Logic.Control.ProfileMode.Quickstart:
                            CurrentParameter = ChangeableDisplayParameter.Gear;
                            break;
                        case MCU_VI.Logic.Control.ProfileMode.TorqueBE:
                        case MCU_VI.Logic.Control.ProfileMode.Profile:
                        case MCU_VI.Logic.Control.ProfileMode.Extern:
                        case MCU_VI.Logic.Control.ProfileMode.Test:
                        case MCU_VI.Logic.Control.ProfileMode.Idle:
                            CurrentParameter = ChangeableDisplayParameter.ErgoTorque;
                            break;
                    }
                    break;
                case Position.Right:
                    CurrentParameter = ChangeableDisplayParameter.EnergyConsumption;
                    break;
            }
        }

        /// <summary>
        /// These events may come from other threads, so the text is written through BeginInvoke;
        /// the display shows the gear carried by the event.
        /// </summary>
        private void GetInstance_TargetGearChanged(object sender, IntEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                {
                    ValueText.Text = e.IntValue.ToString();
                }));
        }

        /// <summary>
        /// Marks the step count red until the next StepsChanged handler sets it back to black.
        /// </summary>
        private void Instance_InvalidStep(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                {
                    TargetValueText.Foreground = System.Windows.Media.Brushes.Red;
                }));

        }

        /// <summary>
        /// The step count goes to the target line and the average step length to the left value;
        /// the main value keeps the cadence, refreshed by DoUpdateDisplay.
        /// </summary>
        private void WorkoutSteps_StepsChanged(object sender, Logic.Control.Basic.WorkoutSteps.StepsEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                {
                    TargetValueText.Text= e.Step.ToString();
                    ValueTextLeft.Text = e.StepLengthAVG.ToString();
                    TargetValueText.Foreground = System.Windows.Media.Brushes.Black;
                }));
        }

        private void HBSInterface_TargetTorqueChanged(object sender, double e)
        {
        }

        /// <summary>
        /// The event value is not used; the queued redraw reads target or actual torque itself.
        /// </summary>
        private void HBSInterface_ActualTorqueChanged(object sender, double e)
        {
            this.Dispatcher.InvokeAsync(new System.Action(this.DoUpdateDisplay), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Off the UI thread, the call is queued asynchronously and the caller returns before the
        /// goal is set. CurrentGoal is assigned before the parameter changes, so the goal variant's
        /// redraw finds it. A different earlier goal is stopped, and only the goal passed in keeps
        /// the GoalReached and Update handlers.
        /// </summary>
        internal void SetCountdown(Logic.Control.RMParameterGoal goal)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(new System.Action(() =>
                {
                    SetCountdown(goal);
                }), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            ReplaceGoal(goal);
            // Other goal types keep the current parameter, while the goal stays attached and its
            // events stay wired.
            switch (goal.TargetGoal)
            {
                case Logic.Control.RMParameterGoal.Goal.Time:
                    CurrentParameter = ChangeableDisplayParameter.TimeGoal;
                    break;
                case Logic.Control.RMParameterGoal.Goal.Distance:
                    CurrentParameter = ChangeableDisplayParameter.DistanceGoal;
                    break;
                case Logic.Control.RMParameterGoal.Goal.EnergieConsumption:
                    CurrentParameter = ChangeableDisplayParameter.EnergyConsumptionGoal;
                    break;
            }
            // Redraws at once so the countdown appears without waiting for the next second tick.
            DoUpdateDisplay();
        }

        /// <summary>
        /// Goal events may come from any thread, so the handler re-queues itself on the UI thread
        /// and returns. The goal is dropped without Stop, and since CurrentGoal is already null,
        /// the plain variant's redraw has nothing left to stop. The profile is paused; a goal
        /// variant switches to its plain counterpart with a redraw queued, while other parameters
        /// keep their display.
        /// </summary>
        private void CurrentGoal_GoalReached(object sender, EventArgs e)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(new System.Action(() =>
                {
                    CurrentGoal_GoalReached(this, new EventArgs());
                }), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            lock (this)
            {
                CurrentGoal = null;
            }
            BasicControl.GetInstance.PauseProfile(true);
            ValueText.Foreground = BlackBrush;
            switch (this.CurrentParameter)
            {
                case ChangeableDisplayParameter.TimeGoal:
                    this.CurrentParameter = ChangeableDisplayParameter.Time;
                    UpdateDisplay_SecondTimer(this, new EventArgs());
                    break;
                case ChangeableDisplayParameter.DistanceGoal:
                    this.CurrentParameter = ChangeableDisplayParameter.Distance;
                    UpdateDisplay_SecondTimer(this, new EventArgs());
                    break;
                case ChangeableDisplayParameter.EnergyConsumptionGoal:
                    this.CurrentParameter = ChangeableDisplayParameter.EnergyConsumption;
                    UpdateDisplay_SecondTimer(this, new EventArgs());
                    break;
            }
        }

        /// <summary>
        /// Swaps the attached goal under lock(this). The old goal loses its handlers first, so its
        /// later events no longer reach this display, and it is stopped unless it is the same
        /// object as the new one; passing the same goal re-wires it without interrupting it.
        /// Passing null stops and detaches the current goal.
        /// </summary>
        private void ReplaceGoal(Logic.Control.RMParameterGoal goal)
        {
            lock (this)
            {
                if (CurrentGoal != null)
                {
                    CurrentGoal.GoalReached -= new EventHandler(CurrentGoal_GoalReached);
                    CurrentGoal.Update -= new EventHandler(CurrentGoal_Update);
                    if (CurrentGoal != goal)
                    {
                        CurrentGoal.Stop();
                    }
                }
                CurrentGoal = goal;
                if (CurrentGoal != null)
                {
                    CurrentGoal.GoalReached += new EventHandler(CurrentGoal_GoalReached);
                    CurrentGoal.Update += new EventHandler(CurrentGoal_Update);
                }
            }
        }

        /// <summary>
        /// Waits for the queued redraw to finish, so the goal's thread is held until the display
        /// shows the new remaining value.
        /// </summary>
        private void CurrentGoal_Update(object sender, EventArgs e)
        {
            this.Dispatcher.InvokeAsync(new System.Action(this.DoUpdateDisplay), System.Windows.Threading.DispatcherPriority.Normal).Wait();
        }

        /// <summary>
        /// Reassigning the current value re-runs SetCurrentParam, which reloads the unit text; that
        /// method removes this handler before adding it again, so no subscriptions pile up.
        /// </summary>
        private void OptionsManagement_DistanceUnitChanged(object sender, EventArgs e)
        {
            this.CurrentParameter = this.CurrentParameter;
        }

        /// <summary>
        /// Same as the distance handler, for energy unit changes.
        /// </summary>
        private void OptionsManagement_EnergyUnitChanged(object sender, EventArgs e)
        {
            this.CurrentParameter = this.CurrentParameter;
        }

        /// <summary>
        /// Order matters: the static slot and the language handler come first, then
        /// DisableTargetTimer, then the initial parameter, whose assignment also writes it to the
        /// display options. The second-tick subscription is added after the parameter, so the first
        /// redraw already sees it.
        /// </summary>
        public ChangeableDisplay(Position p, ChangeableDisplayParameter param)
        {
            InitializeComponent();

            this.DisplayPosition = p;
            if (p == Position.Left)
            {
                Left = this;
            }
            else if (p == Position.Middle)
            {
                Middle = this;
            }
            else if (p == Position.Right)
            {
                Right = this;
            }
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;

            // Both timers start dormant with infinite due time and period.
            DisableTargetTimer = new Timer(DisableTargetValueHeader, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            CurrentParameter = param;

            MCU_VI.GUI.Common.ClockGenerator.GetInstance.SecondTimer += new EventHandler<MCU_VI.GUI.Common.ClockGenerator.EventArgsCallback>(UpdateDisplay_SecondTimer);
            MyChangetimer = new Timer(MyTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            if (MCU_VI.Logic.Service.OptionsManagement.IsBicycleErgometer)
            {
                MCU_VI.Logic.Control.RMControl.GetInstance.CurrentProfileStateChanged +=
                    new EventHandler<Logic.Control.ProfileStateChangedEventArgs>(GetInstance_CurrentProfileStateChanged);
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. It acts only while ErgoTorque is shown,
        /// restoring the plain torque header and hiding the target value and its unit through the
        /// dispatcher.
        /// </summary>
        private void DisableTargetValueHeader(object o)
        {
            if (CurrentParameter == ChangeableDisplayParameter.ErgoTorque)
            {
                this.Dispatcher.InvokeAsync(new System.Action(() =>
                {
                    this.Header.Text = GuiHelper.GetString("ActualTorque");
                    TargetValueText.Visibility = System.Windows.Visibility.Collapsed;
                    TargetHeaderUnit.Visibility = System.Windows.Visibility.Collapsed;
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Queued without waiting, so the clock that raises the tick is not held up by a redraw.
        /// </summary>
        private void UpdateDisplay_SecondTimer(object sender, EventArgs e)
        {
            this.Dispatcher.InvokeAsync(new System.Action(this.DoUpdateDisplay), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// This touches controls and must run on the UI thread, which every shown caller arranges
        /// through the dispatcher. Time, Distance, EnergyConsumption and TimeLeftProfileStep stop
        /// and drop any goal on each redraw. A goal therefore only survives while its goal variant
        /// is shown, and those variants leave the goal line as it is while CurrentGoal is not set.
        /// </summary>
        private void DoUpdateDisplay()
        {
            // Shared scratch values: acc is the number of distance decimals from option
            // RM_DecimaldigitsDistance_310, and factorDistance becomes 10 to the power acc.
            int acc = 0;
            double val = 0;
            double factorDistance = 0;
            switch (CurrentParameter)
            {
                case ChangeableDisplayParameter.Steps:
                    ValueText.Text = MCU_VI.Logic.Control.Basic.WorkoutSteps.Instance.GetCadence.ToString();
                    break;
                // The goal is dropped first, then the time to the next step is shown. A time of
                // -1, no profile, or a step with an int.MaxValue interval outside cool-down shows
                // ∞; a QuickStart profile then shows ManualMode in a smaller unit font, and other
                // profiles restore the default font size.
                case ChangeableDisplayParameter.TimeLeftProfileStep:
                    lock (this)
                    {
                        if (CurrentGoal != null)
                        {
                            CurrentGoal.Stop();
                        }
                        CurrentGoal = null;
                    }
                    lock (this)
                    {
                        int time = BasicControl.GetInstance.TimeToNextProfileStep;
                        if (time == -1 || BasicControl.GetInstance.CurrentProfile == null ||
                            (BasicControl.GetInstance.CurrentProfile.ProfileSteps[BasicControl.GetInstance.CurrentProfileStepIndex].Interval.Value == int.MaxValue && !BasicControl.GetInstance.IsInCoolDown))
                        {
                            ValueText.Text = "∞";
                            if(RMControl.GetInstance.CurrentProfile!=null && RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.QuickStart)
                            {
                                Unit.FontSize = 18;
                                Unit.Text = GuiHelper.GetString("ManualMode");
                            }
                            else
                            {
                                Unit.FontSize = 28;
                                Unit.Text = "";
                            }
                        }
                        else
                        {
                            ValueText.Text = TimeValueConverter.FormatTime(time);
                            Unit.Text = TimeValueConverter.GetUnitStringForTime((uint)time);
                        }
                        // Less than 5 seconds left colours the number red; the else branch
                        // restores black because the brush persists between redraws.
                        if (time < 5)
                        {
                            ValueText.Foreground = RedBrush;
                        }
                        else
                        {
                            ValueText.Foreground = BlackBrush;
                        }
                    }
                    break;
                // The main value is the time in this run; during cool-down the header adds the
                // remaining time when it is not negative, e.g. with 90 seconds left it reads
                // TimeHeader, then " (Left: " with FormatTime(90) and ")".
                case ChangeableDisplayParameter.Time:
                case ChangeableDisplayParameter.TimeGoal:
                    ValueText.Text = TimeValueConverter.FormatTime(BasicControl.GetInstance.CurrentProfileTimeInThisRun);
                    if (BasicControl.GetInstance.IsInCoolDown)
                    {
                        var time = BasicControl.GetInstance.TimeToNextProfileStep;
                        this.Header.Text = GuiHelper.GetString("TimeHeader") + (time >= 0 ? " (" + MCU_VI.GUI.Common.GuiHelper.GetString("Left") + ": " + TimeValueConverter.FormatTime(time) + ")" : "");
                    }
                    else
                    {
                        this.Header.Text = GuiHelper.GetString("TimeHeader");
                    }
                    Unit.Text = TimeValueConverter.GetUnitStringForTime((uint)BasicControl.GetInstance.CurrentProfileTimeInThisRun);
                    if (this.CurrentParameter == ChangeableDisplayParameter.Time)
                    {
                        // Plain Time drops any goal, so switching from TimeGoal to Time by
                        // assignment also ends that countdown at the next redraw.
                        lock (this)
                        {
                            if (CurrentGoal != null)
                            {
                                CurrentGoal.Stop();
                            }
                            CurrentGoal = null;
                        }
                    }
                    // The goal line turns red below 5 seconds left; nothing in this branch turns
                    // it black again, which happens when SetCurrentParam next runs.
                    if (CurrentParameter == ChangeableDisplayParameter.TimeGoal)
                    {
                        lock (this)
                        {
                            if (CurrentGoal != null)
                            {
                                if (CurrentGoal.TimeLeft < 5)
                                {
                                    TargetValueText.Foreground = RedBrush;
                                }
                            }
                        }

                        // Here the unit follows the goal's remaining time instead of the run time
                        // set above.
                        if (CurrentGoal != null)
                        {
                            TargetValueText.Text = "(" + MCU_VI.GUI.Common.GuiHelper.GetString("LeftInStep") + ": " +
                            TimeValueConverter.FormatTime(CurrentGoal.TimeLeft) + " " + TimeValueConverter.GetUnitStringForTime((uint)CurrentGoal.TimeLeft) + ")";
                            Unit.Text = TimeValueConverter.GetUnitStringForTime((uint)CurrentGoal.TimeLeft);
                        }

                        if (ParameterOrGoalChanged != null)
                        {
                            ParameterOrGoalChanged(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // Plain Time: the goal line shows the time left in the step and, when
                        // known, in the whole profile, e.g. 45 s and 600 s give "(LeftInStep: "
                        // with FormatTime(45), " / ", FormatTime(600) and ")". It is blank without
                        // step timing, without a profile, for an unbounded step, or during
                        // cool-down.
                        int timeStep = BasicControl.GetInstance.TimeToNextProfileStep;
                        int timeProfileLeft = BasicControl.GetInstance.TimeProfileLeft;
                        if (timeStep == -1 || BasicControl.GetInstance.CurrentProfile == null ||
                            (BasicControl.GetInstance.CurrentProfile.ProfileSteps[BasicControl.GetInstance.CurrentProfileStepIndex].Interval.Value == int.MaxValue
                            || BasicControl.GetInstance.IsInCoolDown))
                        {
                            TargetValueText.Text = "";
                        }
                        else
                        {
                            if (timeProfileLeft != -1)
                            {
                                TargetValueText.Text = "(" + MCU_VI.GUI.Common.GuiHelper.GetString("LeftInStep") + ": " + TimeValueConverter.FormatTime(timeStep) + " / " + TimeValueConverter.FormatTime(timeProfileLeft) + ")";
                            }
                            else
                            {
                                TargetValueText.Text = "(" + MCU_VI.GUI.Common.GuiHelper.GetString("LeftInStep") + ": " + TimeValueConverter.FormatTime(timeStep) + ")";
                            }
                        }
                    }
                    break;
                // On a bicycle ergometer this value is computed only in Quickstart mode; any other
                // mode shows n/a.
                case ChangeableDisplayParameter.DistanceInStep:
                    if (OptionsManagement.IsBicycleErgometer &&  RMControl.GetInstance.CurrentMode != ProfileMode.Quickstart)
                    {
                        ValueText.Text = "n/a";
                        break;
                    }
                    acc = ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310, typeof(OptionInt))).Value;
                    double dist4 = 0d;
                    try
                    {
                        // Summary values are indexed by the step index plus one; a missing entry
                        // or an exception leaves the distance at 0 meters.
                        if (RMControl.GetInstance.CurrentProfileStepIndex + 1 < MCU_VI.Logic.Recording.WorkoutRecording.GetInstance.CurrentSummValues.Count)
                        {
                            dist4 = MCU_VI.Logic.Recording.WorkoutRecording.GetInstance.CurrentSummValues[RMControl.GetInstance.CurrentProfileStepIndex + 1].MyDistance_m;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Converts meters into the display unit before truncating to acc decimals.
                    val = MCU_VI.Logic.BaseUnits.DistanceValue.GetValue(dist4, MCU_VI.Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m, MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);

                    factorDistance = System.Math.Pow(10, acc);
                    val = System.Math.Truncate(val * factorDistance) / factorDistance;
                    ValueText.Text = val.ToString("N" + acc.ToString(), Logic.Service.DisplayOptionsManagement.MyCurrentCulture);
                    TargetValueText.Text = "";
                    break;
                // Truncation instead of rounding keeps the shown distance at or below the measured
                // one: with acc 2, 1.2379 becomes 123.79, truncates to 123, and shows as 1.23.
                case ChangeableDisplayParameter.Distance:
                case ChangeableDisplayParameter.DistanceGoal:
                    acc = ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310, typeof(OptionInt))).Value;
                    val = MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentWorkoutDistance.GetValue(MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
                    factorDistance = System.Math.Pow(10, acc);
                    val = System.Math.Truncate(val * factorDistance) / factorDistance;
                    ValueText.Text = val.ToString("N" + acc.ToString(), Logic.Service.DisplayOptionsManagement.MyCurrentCulture);

                    // A value of -1 is treated as having no step distance and skips the adjustment
                    // below.
                    double dist = MCU_VI.Logic.Control.BasicControl.GetInstance.DistanceToNextProfileStep;

                    if (dist != -1)
                    {
                        // Half a unit of the last shown digit is added before Math.Round: with acc
                        // 0, 12.3 m becomes 12.8 and rounds to 13. The rounding works on the meter
                        // value; GetValueString converts to the display unit later. Negative
                        // results are clamped to 0.
                        dist += acc == 3 ? 0.0005 : acc == 2 ? 0.005 : acc == 1 ? 0.05 : 0.5;
                        dist = Math.Round(dist, acc);
                        if (dist < 0)
                        {
                            dist = 0;
                        }
                    }

                    // The goal line is blank when there is no step distance, no profile, or an
                    // unbounded step during cool-down; otherwise it shows the step distance, plus
                    // the profile distance when more than 0 is left.
                    if (dist == -1 || MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentProfile == null ||
                        (MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentProfile.ProfileSteps[MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentProfileStepIndex].Interval.Value == int.MaxValue && MCU_VI.Logic.Control.BasicControl.GetInstance.IsInCoolDown))
                    {
                        TargetValueText.Text = "";
                    }
                    else
                    {
                        // Handled like the step distance: -1 stays as it is, other values are
                        // adjusted, rounded and clamped, and only a positive result is shown.
                        double distanceTotal = MCU_VI.Logic.Control.BasicControl.GetInstance.DistanceLeftInProfile;
                        if (distanceTotal != -1)
                        {
                            distanceTotal += acc == 3 ? 0.0005 : acc == 2 ? 0.005 : acc == 1 ? 0.05 : 0.5;
                            distanceTotal = Math.Round(distanceTotal, acc);
                            if (distanceTotal < 0)
                            {
                                distanceTotal = 0;
                            }
                        }

                        if (distanceTotal > 0)
                        {
                            TargetValueText.Text = "(" + MCU_VI.GUI.Common.GuiHelper.GetString("LeftInStep") + ": " +
                                Logic.BaseUnits.DistanceValue.GetValueString(dist, Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m, Logic.Service.DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, acc) + " " + Logic.BaseUnits.DistanceValue.GetCurrentUnitString() + " / " +
                                Logic.BaseUnits.DistanceValue.GetValueString(distanceTotal, Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m, Logic.Service.DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, acc) + " " + Logic.BaseUnits.DistanceValue.GetCurrentUnitString() + ")";
                        }
                        else
                            TargetValueText.Text = "(" + MCU_VI.GUI.Common.GuiHelper.GetString("LeftInStep") + ": " +
                                Logic.BaseUnits.DistanceValue.GetValueString(dist, Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m, Logic.Service.DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, acc) + " " + Logic.BaseUnits.DistanceValue.GetCurrentUnitString() + ")";
                    }
                    // Plain Distance drops any goal; DistanceGoal with a goal replaces the goal
                    // line just written with the goal's remaining distance.
                    if (this.CurrentParameter == ChangeableDisplayParameter.Distance)
                    {
                        lock (this)
                        {
                            if (CurrentGoal != null)
                            {
                                CurrentGoal.Stop();
                            }
                            CurrentGoal = null;
                        }
                    }
                    else if (CurrentGoal != null)
                    {
                        double distLeft = CurrentGoal.DistanceLeft.GetValue(MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
                        // Below 0.1 of the display unit two decimals are used, whatever acc says:
                        // 0.0876 becomes 8.76, truncates to 8, and shows as 0.08.
                        if (distLeft < 0.1)
                        {
                            distLeft = System.Math.Truncate(distLeft * 100) / 100;
                            TargetValueText.Text = "(" + MCU_VI.GUI.Common.GuiHelper.GetString("LeftInStep") + ": " + distLeft.ToString("N2", Logic.Service.DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + Logic.BaseUnits.DistanceValue.GetCurrentUnitString() + ")";
                        }
                        else
                        {
                            acc = ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310, typeof(OptionInt))).Value;
                            val = CurrentGoal.DistanceLeft.GetValue(MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
                            factorDistance = System.Math.Pow(10, acc);
                            val = System.Math.Truncate(val * factorDistance) / factorDistance;
                            TargetValueText.Text = "(" + MCU_VI.GUI.Common.GuiHelper.GetString("LeftInStep") + ": " + val.ToString("N" + acc.ToString(), Logic.Service.DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + Logic.BaseUnits.DistanceValue.GetCurrentUnitString() + ")";
                        }
                        // The red threshold is 20 meters, checked in meters so it does not depend
                        // on the display unit.
                        if (CurrentGoal.DistanceLeft.GetValue(Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m) < 20)
                        {
                            TargetValueText.Foreground = RedBrush;
                        }

                        if (ParameterOrGoalChanged != null)
                        {
                            ParameterOrGoalChanged(this, new EventArgs());
                        }
                    }
                    break;
                // Same speed source and formula as in SetCurrentParam: 4 m/s gives 1000 / 4 = 250
                // seconds per 1000 m. Zero speed shows n/a and leaves the unit text as it was.
                case ChangeableDisplayParameter.Pace:
                    double paceVal;
                    if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_SpeedIndication_170) == 1)
                    {
                        paceVal = System.Math.Round(System.Math.Abs(MSRInterface.GetInstance.DisplayMeasuredSpeed.GetValue(SpeedValue.UnitType.ms)), 3);
                    }
                    else
                    {
                        paceVal = System.Math.Round(System.Math.Abs(MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.ms)), 3);
                    }
                    if (paceVal == 0)
                    {
                        ValueText.Text = "n/a";
                    }
                    else
                    {
                        uint pace = (uint)System.Math.Round(1000 / paceVal,0);
                        
                        ValueText.Text = TimeValueConverter.FormatTime((int)pace);
                        Unit.Text = TimeValueConverter.GetUnitStringForTime(pace);
                    }
                    break;
                // kcal is shown with one decimal, other energy units with none; the plain variant
                // drops any goal.
                case ChangeableDisplayParameter.EnergyConsumption:
                    ValueText.Text = MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentEnergyConsumption.GetValueString(
                        Logic.Service.DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit,
                        Logic.Service.DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit == Logic.BaseUnits.EnergyValue.EnergyUnitEnum.kcal ? 1 : 0);
                    lock (this)
                    {
                        if (CurrentGoal != null)
                        {
                            CurrentGoal.Stop();
                        }
                        CurrentGoal = null;
                    }
                    break;
                case ChangeableDisplayParameter.EnergyConsumptionGoal:
                    ValueText.Text = MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentEnergyConsumption.GetValueString(
                        Logic.Service.DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit,
                        Logic.Service.DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit == Logic.BaseUnits.EnergyValue.EnergyUnitEnum.kcal ? 1 : 0);
                    if (CurrentGoal != null)
                    {
                        TargetValueText.Text = "(" + MCU_VI.GUI.Common.GuiHelper.GetString("LeftInStep") + ": " + CurrentGoal.EnergyLeft.GetValueString(
                            Logic.Service.DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit,
                            Logic.Service.DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit == Logic.BaseUnits.EnergyValue.EnergyUnitEnum.kcal ? 1 : 0) + " " +
                                    Logic.BaseUnits.EnergyValue.GetCurrentUnitString() + ")";
                    }
                    // Red below 5 kcal, measured in kcal whatever the display unit is.
                    if (CurrentGoal != null && CurrentGoal.EnergyLeft.GetValue(Logic.BaseUnits.EnergyValue.EnergyUnitEnum.kcal) < 5)
                    {
                        TargetValueText.Foreground = RedBrush;
                    }

                    // Here the event fires on every redraw, with or without a goal.
                    if (ParameterOrGoalChanged != null)
                    {
                        ParameterOrGoalChanged(this, new EventArgs());
                    }
                    break;
                case ChangeableDisplayParameter.AltitudeDifference:
                    ValueText.Text = MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentWorkoutAltitudeDifference.GetValueString(
                        MCU_VI.Logic.BaseUnits.DistanceValue.DistanceUnitEnum.m, 1);
                    break;
                case ChangeableDisplayParameter.MET:
                    ValueText.Text = MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentWorkoutMET.ToString("N1", MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentNumberIfo);
                    break;
                // On a bicycle ergometer the target power from HBSInterface is shown, otherwise
                // the measured power.
                case ChangeableDisplayParameter.Power:
                    if (OptionsManagement.IsBicycleErgometer)
                    {
                        ValueText.Text = HBSInterface.Instance.TargetPower.GetValueString(MCU_VI.Logic.BaseUnits.PowerValue.PowerUnitEnum.W, 1);
                    }
                    else
                    {
                        ValueText.Text = MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentPower.GetValueString(MCU_VI.Logic.BaseUnits.PowerValue.PowerUnitEnum.W, 1);
                    }
                    break;
                // While the torque profile runs the target torque is shown, otherwise the actual
                // torque, both with one decimal.
                case ChangeableDisplayParameter.ErgoTorque:
                    if (MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentProfile == MCU_VI.Logic.Control.BasicProfile.TorqueProfile)
                    {
                        ValueText.Text = HBSInterface.Instance.TargetTorque.ToString("N1", MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentNumberIfo);
                    }
                    else
                    {
                        ValueText.Text = HBSInterface.Instance.ActualTorque.ToString("N1", MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentNumberIfo);
                    }
                    break;
                case ChangeableDisplayParameter.Gear:
                    ValueText.Text = MCU_VI.Logic.Control.BEControl.GetInstance.CurrentWorkoutInfo.BE_CurrentGear.ToString();
                    break;

                // Speed is held in m/s and converted to the current speed unit with the configured
                // number of decimals.
                case ChangeableDisplayParameter.ErgoSpeed:
                    ValueText.Text = MCU_VI.Logic.BaseUnits.SpeedValue.GetValueString(Logic.Control.BEControl.GetInstance.CurrentWorkoutInfo.BE_CurrentSpeed_ms, MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.ms,
                        MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, MCU_VI.Logic.Service.OptionsManagement.GetInstance.DecimalsSpeed);
                    break;
            }
        }
        /// <summary>
        /// Raised when this slot should offer a different parameter, from Release or from the
        /// MyChangetimer callback.
        /// </summary>
        public event EventHandler<EventArgs> ShowSelectNewParameter;

        /// <summary>
        /// Created dormant in the constructor; MyTimerCallback runs only once Change gives it a due
        /// time.
        /// </summary>
        System.Threading.Timer MyChangetimer;

        /// <summary>
        /// Runs on a thread-pool thread, so ShowSelectNewParameter handlers called from here are
        /// not on the UI thread.
        /// </summary>
        private void MyTimerCallback(object o)
        {
            PressHandled = true;
            if (ShowSelectNewParameter != null)
            {
                ShowSelectNewParameter(this, new EventArgs());
            }
        }

        private bool PressHandled;

        public event EventHandler<EventArgs> ShowSetNewTargetParameter;

        public void Press(System.Windows.Point p)
        {
            PressHandled = false;
        }

        /// <summary>
        /// Parameters that have a goal variant, plus Gear, raise ShowSetNewTargetParameter; all
        /// others raise ShowSelectNewParameter. Each of the sixteen enum members appears in exactly
        /// one of the two groups.
        /// </summary>
        public void Release(System.Windows.Point p)
        {
            switch (CurrentParameter)
            {
                case ChangeableDisplayParameter.Steps:
                case ChangeableDisplayParameter.TimeLeftProfileStep:
                case ChangeableDisplayParameter.ErgoTorque:
                case ChangeableDisplayParameter.DistanceInStep:
                case ChangeableDisplayParameter.AltitudeDifference:
                case ChangeableDisplayParameter.Power:
                case ChangeableDisplayParameter.MET:
                case ChangeableDisplayParameter.Pace:
                case ChangeableDisplayParameter.ErgoSpeed: 
                    if (ShowSelectNewParameter != null)
                    {
                        ShowSelectNewParameter(this, new EventArgs());
                    }
                    break;
                case ChangeableDisplayParameter.Time:
                case ChangeableDisplayParameter.TimeGoal:
                case ChangeableDisplayParameter.Distance:
                case ChangeableDisplayParameter.DistanceGoal:
                case ChangeableDisplayParameter.EnergyConsumption:
                case ChangeableDisplayParameter.EnergyConsumptionGoal:
                case ChangeableDisplayParameter.Gear:
                    if (ShowSetNewTargetParameter != null)
                    {
                        ShowSetNewTargetParameter(this, new EventArgs());
                    }
                    break;
            }
        }

        /// <summary>
        /// Stops and detaches the goal but keeps the parameter, so a goal variant stays on screen
        /// with its last goal line. ValueText is written inside the lock, and WPF throws if that
        /// happens off the UI thread, so this must be called there.
        /// </summary>
        public void StopCurrentGoal()
        {
            lock (this)
            {
                if (this.CurrentGoal != null)
                {
                    this.CurrentGoal.Stop();
                }
                CurrentGoal = null;

                ValueText.Foreground = BlackBrush;
            }
        }

        /// <summary>
        /// Works like GoalReached without pausing: the goal is stopped, and a goal variant falls
        /// back to its plain counterpart with a redraw queued.
        /// </summary>
        public void Reset()
        {
            if (this.CurrentGoal != null)
            {
                this.CurrentGoal.Stop();
            }
            CurrentGoal = null;

            ValueText.Foreground = BlackBrush;
            switch (this.CurrentParameter)
            {
                case ChangeableDisplayParameter.TimeGoal:
                    this.CurrentParameter = ChangeableDisplayParameter.Time;
                    UpdateDisplay_SecondTimer(this, new EventArgs());
                    break;
                case ChangeableDisplayParameter.DistanceGoal:
                    this.CurrentParameter = ChangeableDisplayParameter.Distance;
                    UpdateDisplay_SecondTimer(this, new EventArgs());
                    break;
                case ChangeableDisplayParameter.EnergyConsumptionGoal:
                    this.CurrentParameter = ChangeableDisplayParameter.EnergyConsumption;
                    UpdateDisplay_SecondTimer(this, new EventArgs());
                    break;
            }
        }
        /// <summary>
        /// External keys are ignored; KeyboardInput below does the same with keyboard keys.
        /// </summary>
        public void ExternalKeysChanged(MCU_VI.Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Reassigning reloads the localized header and unit texts; the direct redraw then
        /// refreshes the localized value texts without waiting for the tick.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.CurrentParameter = this.CurrentParameter;
            this.DoUpdateDisplay();
        }

        /// <summary>
        /// Removes the subscriptions made in the constructor and SetCurrentParam, the hardware ones
        /// only on a bicycle ergometer as in SetCurrentParam's reset block, and disposes both
        /// timers. The static slot for this position still refers to the instance afterwards.
        /// </summary>
        public void Dispose()
        {
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged -= this.HandleLanguageChanged;
            MCU_VI.GUI.Common.ClockGenerator.GetInstance.SecondTimer -= new EventHandler<MCU_VI.GUI.Common.ClockGenerator.EventArgsCallback>(UpdateDisplay_SecondTimer);
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.EnergyUnitChanged -= new EventHandler<EventArgs>(OptionsManagement_EnergyUnitChanged);
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.DistanceUnitChanged -= new EventHandler<EventArgs>(OptionsManagement_DistanceUnitChanged);
            MCU_VI.Logic.Control.Basic.WorkoutSteps.Instance.StepsChanged -= WorkoutSteps_StepsChanged;
            MCU_VI.Logic.Control.Basic.WorkoutSteps.Instance.InvalidStep -= Instance_InvalidStep;
            if (MCU_VI.Logic.Service.OptionsManagement.IsBicycleErgometer)
            {
                MCU_VI.Logic.Control.RMControl.GetInstance.CurrentProfileStateChanged -=
                    new EventHandler<Logic.Control.ProfileStateChangedEventArgs>(GetInstance_CurrentProfileStateChanged);
                HBSInterface.Instance.ActualTorqueChanged -= HBSInterface_ActualTorqueChanged;
                HBSInterface.Instance.TargetTorqueChanged -= HBSInterface_TargetTorqueChanged;
                BEControl.GetInstance.TargetGearChanged -= new EventHandler<IntEventArgs>(GetInstance_TargetGearChanged);
            }
            if (DisableTargetTimer != null)
            {
                DisableTargetTimer.Dispose();
            }
            if (MyChangetimer != null)
            {
                MyChangetimer.Dispose();
            }
        }


        #region IGuiDialog Member

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        #endregion IGuiDialog Member

        #region IGuiDialog Member


        /// <summary>
        /// Always returns false and changes nothing.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }


        #endregion
    }
}
