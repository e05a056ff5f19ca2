/*
 * Draws one step of a training profile as a tile in the profile editor and writes the editor's
 * edits into the step object it holds. Setters such as SetNewSpeedValue or SetNewIntervalValue
 * change MyStep, and most then call ActStep, which redraws the value lines and labels from MyStep
 * and MyLastStep. Unit and language change events from DisplayOptionsManagement also end in
 * ActStep. Mouse down makes this tile the single active one through the static
 * ProfileEditor.ActiveStep. Mouse up may toggle position control, raises the static LongPress
 * after a hold of more than two seconds, and always raises SelectStep.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Screens.ProfileSelection.Editor
{
    /// <summary>
    /// Interaktionslogik für EditorProfileStep.xaml
    /// </summary>
    public partial class EditorProfileStep : UserControl
    {
        public EditorProfileStep()
        {
            InitializeComponent();
            // Preview (tunnelling) events are used so that presses on child elements such as
            // SpeedControlActive still reach the tile's handlers before the children can handle
            // them.
            PreviewMouseDown += EditorProfileStep_PreviewMouseDown;
            PreviewMouseUp += EditorProfileStep_PreviewMouseUp;
            SizeChanged += EditorProfileStep_SizeChanged;
            DisplayOptionsManagement.GetInstance.LanguageChanged += GetInstance_LanguageChanged;
            DisplayOptionsManagement.GetInstance.SpeedUnitChanged += GetInstance_SpeedUnitChanged;
            // Elevation and distance unit changes reuse the speed handler, because each handler
            // only calls ActStep to redraw everything in the new units.
            DisplayOptionsManagement.GetInstance.ElevationUnitChanged += GetInstance_SpeedUnitChanged;
            DisplayOptionsManagement.GetInstance.DistanceUnitChanged += GetInstance_SpeedUnitChanged;
            // The position-control toggle is shown only when the RM_SpeedControlEnabled_790 option
            // is on. Mouse up also checks IsVisible, so a collapsed toggle cannot be flipped.
            SpeedControlActive.Visibility = OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790) ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Event wenn der Schritt ausgewählt wurde
        /// </summary>
        public event EventHandler SelectStep;
        /// <summary>
        /// Backup step
        /// </summary>
        public BasicProfileStep MyLastStep;
        /// <summary>
        /// Ist der Schritt ausgewählt
        /// </summary>
        public bool IsSelected
        {
            get => MyIsSelected;
            set
            {
                MyIsSelected = value;
                // The brush combines two flags. Active and selected gives CombinedBrush, active
                // only gives ActiveBrush, selected only gives SelectedBrush, and neither gives
                // white. SetActive uses the same table, so the two must be changed together.
                MainBorder.Background = ProfileEditor.ActiveStep == this ?
                    IsSelected ? CombinedBrush : ActiveBrush :
                    IsSelected ? SelectedBrush : Brushes.White;
            }
        }

        /// <summary>
        /// Backing field of IsSelected. SetActive reads the field through the property to pick the
        /// brush.
        /// </summary>
        private bool MyIsSelected;

        private void EditorProfileStep_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The click is hit-tested by coordinates rather than by the event source. The point
            // relative to the main window is divided by GuiHelper.ScaleFactor before
            // IsPointInControl checks it against SpeedControlActive.
            var x = e.GetPosition(Application.Current.MainWindow).X;
            var y = e.GetPosition(Application.Current.MainWindow).Y;

            x /= GuiHelper.ScaleFactor;
            y /= GuiHelper.ScaleFactor;

            // Only RMProfileStepStandard steps carry UsePositionControl. Releasing over the toggle
            // flips that flag and swaps the icon at once, without a full ActStep redraw.
            if (GuiHelper.IsPointInControl(new Point(x, y), SpeedControlActive) && SpeedControlActive.IsVisible && MyStep is RMProfileStepStandard)
            {
                var step = (RMProfileStepStandard)MyStep;
                step.UsePositionControl = !step.UsePositionControl;

                SpeedControlActive.Background = (ImageBrush)(step.UsePositionControl ? Resources["PostionActive"] : Resources["PositionInactive"]);
            }

            // PressTime stays DateTime.MinValue unless a press started on this tile, so a release
            // with no matching press never counts as a long press. For example, a release 2.5 s
            // after the press is over the 2 s limit and raises LongPress.
            if (PressTime != DateTime.MinValue)
            {
                if (DateTime.Now.Subtract(PressTime).TotalSeconds > 2)
                {
                    LongPress?.Invoke(this, EventArgs.Empty);
                }
            }
            // SelectStep fires on every release after the long-press check, so a long press raises
            // both events. PressTime is then reset, so the next release needs a fresh press.
            SelectStep?.Invoke(this, EventArgs.Empty);
            PressTime = DateTime.MinValue;
        }

        private void GetInstance_SpeedUnitChanged(object sender, EventArgs e)
        {
            ActStep();
        }

        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            ActStep();
        }

        private void EditorProfileStep_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The three horizontal level lines always span the full tile width. Their Y positions
            // are set in ActStep.
            HRNow.X2 = SpeedNow.X2 = ElevationNow.X2 = ActualWidth;
        }

        /// <summary>
        /// Time of the last mouse down on this tile, or DateTime.MinValue when no press is pending.
        /// </summary>
        private DateTime PressTime = DateTime.MinValue;

        /// <summary>
        /// Height kept below the plot area. Each level is placed at Height - MarginBottom - scale *
        /// value, so a value of zero sits 95 units above the bottom edge.
        /// </summary>
        private int MarginBottom = 95;

        private void EditorProfileStep_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The tile becomes active on the press, so it is highlighted before the release
            // decides between selection and long press.
            SetActive(true);
            PressTime = DateTime.Now;
        }

        /// <summary>
        /// RMProfile step
        /// </summary>
        public BasicProfileStep MyStep { get => Step; set => Step = value; }

        /// <summary>
        /// Backing field of MyStep. ActStep returns at once while it is null, and several setters
        /// dereference it without a check.
        /// </summary>
        private BasicProfileStep Step;

        /// <summary>
        /// Gleich großes Backup für den letzten Schritt setzen
        /// </summary>
        /// <param name="s"></param>
        public void SetLastStep(BasicProfileStep s)
        {
            // Replaces only the neighbour used for the connector lines, then redraws. MyStep stays
            // unchanged.
            MyLastStep = s;
            ActStep();
        }

        /// <summary>
        /// Aktivstatus setzen
        /// </summary>
        public void SetActive(bool active)
        {
            if (active)
            {
                // Only one tile may be active. The previously active tile is repainted as inactive
                // before ProfileEditor.ActiveStep is pointed at this one.
                if (ProfileEditor.ActiveStep != null)
                {
                    ProfileEditor.ActiveStep.SetActive(false);
                }
                ProfileEditor.ActiveStep = this;
            }
            // Uses the same brush table as the IsSelected setter, but keyed on the argument rather
            // than on ProfileEditor.ActiveStep. Calling it with false only repaints and leaves
            // ProfileEditor.ActiveStep unchanged.
            MainBorder.Background = active ? IsSelected ? CombinedBrush : ActiveBrush : IsSelected ? SelectedBrush : Brushes.White;
        }

        /// <summary>
        /// Geschwindigkeit ändern
        /// </summary>
        /// <param name="min">Minimum</param>
        /// <param name="max">Maximum</param>
        /// <param name="speed">Geschwindigkeitswert</param>
        public void SetNewSpeedValue(SpeedValue min, SpeedValue max, SpeedValue speed)
        {
            // Which fields take the values depends on the step type. Standard steps take only the
            // speed, and perturbation steps take the full min/max/speed triple. Any other step is
            // cast to RMProfileStepHeartRate and gets the speed as its MaxSpeedValue, so a step of
            // yet another type makes the cast throw InvalidCastException.
            if (MyStep is RMProfileStepStandard standard)
            {
                standard.SpeedValue = speed;
            }
            else if (MyStep is ProfileStepPerturbation perturbation)
            {
                perturbation.MinSpeedValue = min;
                perturbation.MaxSpeedValue = max;
                perturbation.SpeedValue = speed;
            }
            else
            {
                // ReSharper disable once PossibleNullReferenceException
                ((RMProfileStepHeartRate)MyStep).MaxSpeedValue = speed;
            }

            ActStep();
        }

        /// <summary>
        /// Power ändern
        /// </summary>
        /// <param name="min">Minimum</param>
        /// <param name="max">Maximum</param>
        /// <param name="power">Leistungswert</param>
        public void SetNewPowerValue(PowerValue min, PowerValue max, PowerValue power)
        {
            // Only BEProfileStepStandard stores the power value. For every other step type the
            // call just redraws.
            if (MyStep is BEProfileStepStandard standard)
            {
                standard.PowerValue = power;
            }

            ActStep();
        }

        /// <summary>
        /// Herzfrequenz ändern
        /// </summary>
        /// <param name="hr">Herzfrequenzwert</param>
        public void SetNewHRValue(uint hr)
        {
            // Heart-rate steps store a window of plus and minus 5 around the given value. For
            // example, hr 120 gives MinHeartRate 115 and MaxHeartRate 125, and ActStep later plots
            // and labels the midpoint, 120 again. Steps of other types are left untouched and are
            // not redrawn.
            if (MyStep is RMProfileStepHeartRate hstep)
            {
                hstep.MaxHeartRate = hr + 5;
                hstep.MinHeartRate = hr - 5;
                ActStep();
            }
            else if (MyStep is BEProfileStepHeartRate bhstep)
            {
                bhstep.MaxHeartRate = hr + 5;
                bhstep.MinHeartRate = hr - 5;
                ActStep();
            }
        }

        /// <summary>
        /// Steigung ändern
        /// </summary>
        /// <param name="elevation">Steigungswert</param>
        /// <param name="elevationSpeed"></param>
        public void SetNewElevationValue(ElevationValue elevation, double? elevationSpeed)
        {
            // Standard steps take both the elevation and the elevation speed, and a null
            // elevationSpeed clears ElevationSpeed. Any other step is cast to
            // RMProfileStepHeartRate and stores the elevation as its MinElevationValue.
            if (MyStep is RMProfileStepStandard standard)
            {
                standard.ElevationValue = elevation;
                standard.ElevationSpeed = elevationSpeed == null ? null : new ElevationSpeed(elevationSpeed.Value);
            }
            else
            {
                ((RMProfileStepHeartRate)MyStep).MinElevationValue = elevation;
            }
            ActStep();
        }

        /// <summary>
        /// Beschleunigung ändern
        /// </summary>
        /// <param name="accelLevel">Beschleunigungswert</param>
        public void SetNewAccelerationValue(int accelLevel)
        {
            ((RMProfileStepStandard)MyStep).AccelerationSpeedValue = new AccelerationValue(accelLevel, AccelerationValue.AccelerationUnitEnum.Level);
            // The label is written here rather than through ActStep, using the literal " Level".
            // The next ActStep rewrites it with the localized GuiHelper.GetString("Level").
            AccelValueText.Text = accelLevel.ToString() + " Level";
        }

        /// <summary>
        /// Länge ändern
        /// </summary>
        /// <param name="value">Wert</param>
        /// <param name="min">Minimum wenn es sich um ein Intervall in Zeit mit Toleranz handelt</param>
        /// <param name="max">Maximum wenn es sich um ein Intervall in Zeit mit Toleranz handelt</param>
        public void SetNewIntervalValue(object value, int? min = 0, int? max = 0)
        {
            // A null value only shows "n/a". The step's Interval keeps its previous value.
            if (value == null)
            {
                IntervalValueText.Text = "n/a";
                return;
            }
            if (value is DistanceValue dvalue)
            {
                IntervalValueText.Text = dvalue.GetValueString(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310)) + " " + DistanceValue.GetCurrentUnitString();
                // The distance is shown in the current distance unit, but the interval stores it
                // as an int count of meters.
                MyStep.Interval = new IntervalType(IntervalType.TypeEnum.Distance, (int)dvalue.GetValue(DistanceValue.DistanceUnitEnum.m));
            }
            else if (MyStep is ProfileStepPerturbation perturbation)
            {
                // Because min and max default to 0 rather than null, a perturbation step takes
                // this variable branch unless the caller passes null for both. A missing bound
                // becomes 0, and reversed bounds are swapped: min 3000 and max 1000 are stored as
                // the range 1000 to 3000 ms.
                if (min != null || max != null)
                {
                    if (min == null) min = 0;
                    if (max == null) max = 0;
                    if (min > max)
                    {
                        var swap = max;
                        max = min;
                        min = swap;
                    }
                    IntervalValueText.Text = TimeValueConverter.FormatTimeMilliSeconds((int)min) + Environment.NewLine + TimeValueConverter.FormatTimeMilliSeconds((int)max);
                    MyStep.Interval = new IntervalType(IntervalType.TypeEnum.Time_ms_variable, 0, min, max);
                }
                else
                {
                    // Fixed perturbation duration. The value must be a boxed int of milliseconds
                    // and is shown as the formatted time above its unit string.
                    IntervalValueText.Text = TimeValueConverter.FormatTimeMilliSeconds((int)value) + Environment.NewLine + TimeValueConverter.GetUnitStringForTimeMilli((int)value);
                    MyStep.Interval = new IntervalType(IntervalType.TypeEnum.Time_ms, (int)value, null, null);
                }
            }
            else
            {
                // All other steps use a plain Time interval. The value must be a boxed int, since
                // unboxing any other type throws InvalidCastException, and the unit lookup takes
                // it as uint.
                IntervalValueText.Text = TimeValueConverter.FormatTime((int)value) + " " + TimeValueConverter.GetUnitStringForTime((uint)(int)value);
                MyStep.Interval = new IntervalType(IntervalType.TypeEnum.Time, (int)value);
            }
        }

        /// <summary>
        /// Schritt ändern
        /// </summary>
        /// <param name="step">Step</param>
        public void SetStepType(BasicProfileStep step)
        {
            // Swaps the step object and redraws, keeping MyLastStep and the step number.
            MyStep = step;
            ActStep();
        }

        /// <summary>
        /// Schritt ändern
        /// </summary>
        /// <param name="last">Letzter Schritt</param>
        /// <param name="step">Schritt</param>
        /// <param name="no">Schrittnummer</param>
        public void SetStep(BasicProfileStep last, BasicProfileStep step, uint no = 0)
        {
            // Rebinds the neighbour, the number and the step together so that the single redraw
            // sees all three. The number defaults to 0.
            MyLastStep = last;
            NoText.Text = no.ToString();
            MyStep = step;
            ActStep();
        }

        /// <summary>
        /// Redraws the tile from MyStep and MyLastStep. Each branch maps a value to Y as Height -
        /// MarginBottom - scale * value, where scale is the plot height divided by the largest
        /// expected value. For example, Height 300 and MaxSpeed 20 give scale 205 / 20 = 10.25, so
        /// speed 10 lands at y = 102.5. The *Last lines are vertical connectors at X = 0 running
        /// from the previous step's level to this step's, each end shifted by 1 unit.
        /// </summary>
        private void ActStep()
        {
            if (MyStep == null)
            {
                return;
            }
            // Branches are picked by runtime type. Any step not matched by the first four branches
            // is cast to RMProfileStepHeartRate in the last one.
            if (MyStep is RMProfileStepStandard)
            {
                // The heart-rate line is hidden for standard steps, and the position toggle's icon
                // is refreshed from the step's flag.
                HRNow.Visibility = Visibility.Hidden;
                var step = (RMProfileStepStandard)MyStep;
                SpeedControlActive.Background = (ImageBrush)(step.UsePositionControl ? Resources["PostionActive"] : Resources["PositionInactive"]);

                double power;
                // MinSpeed is the divisor when MaxSpeed is 0. If that is 0 too, a nonzero plot
                // height divided by it gives infinity, and the scale falls back to 1.
                if (OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit() == 0)
                {
                    power = (Height - MarginBottom) / (OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit());
                }
                else
                {
                    power = (Height - MarginBottom) / (OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit());
                }

                if (double.IsInfinity(power))
                {
                    power = 1;
                }

                double e;
                if (step.SpeedValue == null)
                {
                    SpeedNow.Visibility = Visibility.Hidden;
                }
                else
                {
                    SpeedNow.Visibility = Visibility.Visible;
                    SpeedNow.Y2 = SpeedNow.Y1 = Height - MarginBottom - power * step.SpeedValue.GetValueForCurrentUnit();
                }
                // Elevation is scaled by the larger magnitude of MaxElevation and MinElevation, so
                // negative grades plot below the baseline on the same scale; for example, max 15
                // and min -5 use 15. When both are 0 the scale becomes 0, and every elevation line
                // sits on the baseline.
                var e1 = Math.Max(Math.Abs(OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit()),
                    Math.Abs(OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit()));
                e = (Height - MarginBottom) / e1;
                if (double.IsInfinity(e))
                {
                    e = 0;
                }

                if (step.ElevationValue == null)
                {
                    ElevationNow.Visibility = Visibility.Hidden;
                }
                else
                {
                    ElevationNow.Visibility = Visibility.Visible;
                    ElevationNow.Y2 = ElevationNow.Y1 = Height - MarginBottom - e * step.ElevationValue.GetValueForCurrentUnit();
                }
                // The speed connector starts at the previous step's speed, read from SpeedValue of
                // a standard step or MaxSpeedValue of a heart-rate step. It ends at SpeedNow.Y1,
                // so SpeedNow must be placed first.
                if (MyLastStep != null && MyLastStep is RMProfileStepStandard lastStepS && lastStepS.SpeedValue != null)
                {
                    SpeedLast.X1 = SpeedLast.X2 = 0;
                    SpeedLast.Y1 = Height - MarginBottom - 1 - power * lastStepS.SpeedValue.GetValueForCurrentUnit();
                    SpeedLast.Y2 = SpeedNow.Y1 + 1;

                    // The elevation connector is set only while ElevationNow is visible, which in
                    // WPF also requires the tile itself to be shown.
                    if (ElevationNow.IsVisible && MyLastStep != null && lastStepS.ElevationValue != null)
                    {
                        ElevationLast.X1 = ElevationLast.X2 = 0;
                        ElevationLast.Y1 = Height - 1 - MarginBottom - e * lastStepS.ElevationValue.GetValueForCurrentUnit();
                        ElevationLast.Y2 = ElevationNow.Y1 + 1;
                    }
                }
                else if (MyLastStep != null && MyLastStep is RMProfileStepHeartRate lastStepHr && lastStepHr != null && lastStepHr.MaxSpeedValue != null)
                {
                    SpeedLast.X1 = SpeedLast.X2 = 0;
                    SpeedLast.Y1 = Height - MarginBottom - 1 - power * lastStepHr.MaxSpeedValue.GetValueForCurrentUnit();
                    SpeedLast.Y2 = SpeedNow.Y1 + 1;

                    if (ElevationNow.IsVisible && MyLastStep != null && lastStepHr != null && lastStepHr.MinElevationValue != null)
                    {
                        ElevationLast.X1 = ElevationLast.X2 = 0;
                        ElevationLast.Y1 = Height - 1 - MarginBottom - e * lastStepHr.MinElevationValue.GetValueForCurrentUnit();
                        ElevationLast.Y2 = ElevationNow.Y1 + 1;
                    }
                }
                // Speed and acceleration share one condition: if either value is missing, both
                // labels read "n/a".
                if (step.SpeedValue == null || step.AccelerationSpeedValue == null)
                {
                    SpeedValueText.Text = "n/a";
                    AccelValueText.Text = "n/a";
                }
                else
                {
                    SpeedValueText.Text = step.SpeedValue.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306)) + " " + SpeedValue.GetCurrentUnitString();
                    AccelValueText.Text = step.AccelerationSpeedValue.GetValueString(AccelerationValue.AccelerationUnitEnum.Level, 0) + " " + GuiHelper.GetString("Level");
                }
                if (step.ElevationValue == null)
                {
                    ElevationValueText.Text = "n/a";
                }
                else
                {
                    ElevationValueText.Text = step.ElevationValue.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308)) + " " + ElevationValue.GetCurrentUnitString();
                }
                // Any interval type other than Time is shown as a distance, converting the stored
                // meters to the current distance unit.
                if (step.Interval.Type == IntervalType.TypeEnum.Time)
                {
                    IntervalValueText.Text = TimeValueConverter.FormatTime(step.Interval.Value) + " " + TimeValueConverter.GetUnitStringForTime((uint)step.Interval.Value);
                }
                else
                {
                    IntervalValueText.Text = DistanceValue.GetValueString(step.Interval.Value, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310)) + " " + DistanceValue.GetCurrentUnitString();
                }
            }
            else if (MyStep is BEProfileStepStandard)
            {
                HRNow.Visibility = Visibility.Hidden;
                var step = (BEProfileStepStandard)MyStep;

                // Power steps reuse the speed lines and labels. The scale is the plot height
                // divided by MaxPower, falling back to 1 when the result is infinite.
                var power = (Height - MarginBottom) / OptionsManagement.GetInstance.MaxPower.GetValueForCurrentUnit();

                if (double.IsInfinity(power))
                {
                    power = 1;
                }
                if (step.PowerValue == null)
                {
                    SpeedNow.Visibility = Visibility.Hidden;
                }
                else
                {
                    SpeedNow.Visibility = Visibility.Visible;
                    SpeedNow.Y2 = SpeedNow.Y1 = Height - MarginBottom - power * step.PowerValue.GetValueForCurrentUnit();
                }
                // Power steps have no elevation, so the elevation line is hidden and its label
                // emptied. When a power value exists, the acceleration label is emptied too.
                ElevationNow.Visibility = Visibility.Hidden;

                if (MyLastStep != null && MyLastStep is BEProfileStepStandard lastStepS && lastStepS.PowerValue != null)
                {
                    SpeedLast.X1 = SpeedLast.X2 = 0;
                    SpeedLast.Y1 = Height - MarginBottom - 1 - power * lastStepS.PowerValue.GetValueForCurrentUnit();
                    SpeedLast.Y2 = SpeedNow.Y1 + 1;
                }

                if (step.PowerValue == null)
                {
                    SpeedValueText.Text = "n/a";
                    AccelValueText.Text = "n/a";
                }
                else
                {
                    SpeedValueText.Text = step.PowerValue.GetValueStringForCurrentUnit(0) + " " + PowerValue.GetCurrentUnitString();
                    AccelValueText.Text = "";
                }
                ElevationValueText.Text = "";
                if (step.Interval.Type == IntervalType.TypeEnum.Time)
                {
                    IntervalValueText.Text = TimeValueConverter.FormatTime(step.Interval.Value) + " " + TimeValueConverter.GetUnitStringForTime((uint)step.Interval.Value);
                }
                else
                {
                    IntervalValueText.Text = DistanceValue.GetValueString(step.Interval.Value, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310)) + " " + DistanceValue.GetCurrentUnitString();
                }
            }
            else if (MyStep is ProfileStepPerturbation)
            {
                // Step is Perturbation
                HRNow.Visibility = Visibility.Hidden;
                // Perturbation steps hide the elevation and acceleration labels through Visibility
                // rather than by clearing their text.
                ElevationValueText.Visibility = Visibility.Hidden;
                AccelValueText.Visibility = Visibility.Hidden;
                var step = (ProfileStepPerturbation)MyStep;
                double power;
                if (OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit() == 0)
                {
                    power = (Height - MarginBottom) / (OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit());
                }
                else
                {
                    power = (Height - MarginBottom) / (OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit());
                }

                if (double.IsInfinity(power))
                {
                    power = 1;
                }
                // The speed line uses SpeedValue and falls back to MinSpeedValue, so a step with
                // only a range is drawn at its lower bound.
                if (step.SpeedValue == null)
                {
                    if (step.MinSpeedValue == null)
                    {
                        SpeedNow.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        SpeedNow.Visibility = Visibility.Visible;
                        SpeedNow.Y2 = SpeedNow.Y1 = Height - MarginBottom - power * step.MinSpeedValue.GetValueForCurrentUnit();
                    }

                }
                else
                {
                    SpeedNow.Visibility = Visibility.Visible;
                    SpeedNow.Y2 = SpeedNow.Y1 = Height - MarginBottom - power * step.SpeedValue.GetValueForCurrentUnit();
                }

                ElevationNow.Visibility = Visibility.Hidden;

                // For a previous perturbation step the order is reversed: MinSpeedValue wins and
                // SpeedValue is the fallback. The condition guarantees that one of the two is set.
                if (MyLastStep != null && MyLastStep is ProfileStepPerturbation lastStepP && (lastStepP.MinSpeedValue != null || lastStepP.SpeedValue != null))
                {
                    SpeedLast.X1 = SpeedLast.X2 = 0;
                    SpeedLast.Y1 = Height - MarginBottom - 1 -
                                   power * (((ProfileStepPerturbation)MyLastStep).MinSpeedValue == null ?
                                   ((ProfileStepPerturbation)MyLastStep).SpeedValue.GetValueForCurrentUnit() :
                                   ((ProfileStepPerturbation)MyLastStep).MinSpeedValue.GetValueForCurrentUnit());
                    SpeedLast.Y2 = SpeedNow.Y1 + 1;
                }

                // The label reads "n/a" when no value is set. It reads "min ~ max unit" when
                // either bound exists, with a missing bound printed as "n/a", and otherwise shows
                // the single speed. Bounds 4 and 6 appear as 4 ~ 6 with the configured decimals,
                // followed by the unit.
                if (step.MinSpeedValue == null && step.MaxSpeedValue == null && step.SpeedValue == null)
                {
                    SpeedValueText.Text = "n/a";
                }
                else if (step.MinSpeedValue != null || step.MaxSpeedValue != null)
                {
                    SpeedValueText.Text = (step.MinSpeedValue == null ?
                        "n/a" :
                        step.MinSpeedValue.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306))) + " ~ "
                        + (step.MaxSpeedValue == null ?
                        "n/a" :
                        step.MaxSpeedValue.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306))) + " " + SpeedValue.GetCurrentUnitString();
                }
                else
                {
                    SpeedValueText.Text = step.SpeedValue.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306)) + " " + SpeedValue.GetCurrentUnitString();
                }

                // Time_ms shows the duration above its unit. Time_ms_variable shows the minimum
                // above the maximum, reading Interval.MinValue and MaxValue, which
                // SetNewIntervalValue fills for that type.
                if (step.Interval.Type == IntervalType.TypeEnum.Time_ms)
                {
                    IntervalValueText.Text = TimeValueConverter.FormatTimeMilliSeconds(step.Interval.Value) + Environment.NewLine + TimeValueConverter.GetUnitStringForTimeMilli((uint)step.Interval.Value);
                }
                else if (step.Interval.Type == IntervalType.TypeEnum.Time_ms_variable)
                {
                    IntervalValueText.Text = TimeValueConverter.FormatTimeMilliSeconds(step.Interval.MinValue.Value) + Environment.NewLine + TimeValueConverter.FormatTimeMilliSeconds(step.Interval.MaxValue.Value);
                }
                else
                {
                    IntervalValueText.Text = DistanceValue.GetValueString(step.Interval.Value, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310)) + " " + DistanceValue.GetCurrentUnitString();
                }
            }
            else if (MyStep is BEProfileStepHeartRate)
            {
                // Step is HeartRate
                HRNow.Visibility = Visibility.Visible;
                var hbStep = (BEProfileStepHeartRate)MyStep;

                // No Speed
                SpeedNow.Visibility = Visibility.Hidden;
                // The heart-rate axis uses a fixed divisor of 230 instead of an option value, and
                // the line sits at the mean of the window. With Height 300 and MarginBottom 95, e
                // is 205 / 230 ≈ 0.891, so a 115 to 125 window plots 120 at y ≈ 205 - 107 = 98.
                var e = (Height - MarginBottom) / (200 + 30);
                HRNow.Y2 = HRNow.Y1 = Height - MarginBottom - e * (hbStep.MaxHeartRate + hbStep.MinHeartRate) / 2;

                var power = (Height - MarginBottom) / OptionsManagement.GetInstance.MaxPower.GetValueForCurrentUnit();
                if (double.IsInfinity(power))
                {
                    power = 1;
                }

                // Heart-rate power steps draw no elevation, so both elevation lines are hidden.
                // The speed connector is still set when the previous step is a power step with a
                // value.
                ElevationLast.Visibility = ElevationNow.Visibility = Visibility.Hidden;

                if (MyLastStep != null && MyLastStep is BEProfileStepStandard lastStep && lastStep.PowerValue != null)
                {
                    SpeedLast.X1 = SpeedLast.X2 = 0;
                    SpeedLast.Y1 = Height - MarginBottom - 1 - power * lastStep.PowerValue.GetValueForCurrentUnit();
                    SpeedLast.Y2 = SpeedNow.Y1 + 1;
                }

                SpeedValueText.Text = "";
                ElevationValueText.Text = "";
                // The acceleration label shows the mean heart rate rounded to a whole number: 114
                // and 126 give "120 bpm".
                AccelValueText.Text = ((hbStep.MaxHeartRate + hbStep.MinHeartRate) / 2d).ToString("N0") + " bpm";

                if (hbStep.Interval.Type == IntervalType.TypeEnum.Time)
                {
                    IntervalValueText.Text = TimeValueConverter.FormatTime(hbStep.Interval.Value) + " " + TimeValueConverter.GetUnitStringForTime((uint)hbStep.Interval.Value);
                }
                else
                {
                    IntervalValueText.Text = DistanceValue.GetValueString(hbStep.Interval.Value, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310)) + " " + DistanceValue.GetCurrentUnitString();
                }
            }
            else
            {
                // Step is HeartRate Treadmill
                HRNow.Visibility = Visibility.Visible;
                var hrStep = (RMProfileStepHeartRate)MyStep;
                // The speed scale here is the plot height divided by MaxSpeed only; this branch
                // does not fall back to MinSpeed.
                var speed = (Height - MarginBottom) / (OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit());
                if (hrStep.MaxSpeedValue == null)
                {
                    SpeedNow.Visibility = Visibility.Hidden;
                }
                else
                {
                    SpeedNow.Visibility = Visibility.Visible;
                    SpeedNow.Y2 = SpeedNow.Y1 = Height - MarginBottom -
                                                speed * hrStep.MaxSpeedValue.GetValueForCurrentUnit();
                }

                var e = (Height - MarginBottom) / (200 + 30);
                HRNow.Y2 = HRNow.Y1 = Height - MarginBottom - e * (hrStep.MaxHeartRate + hrStep.MinHeartRate) / 2;

                // The elevation scale uses MaxElevation alone, not the larger magnitude used for
                // standard steps, and falls back to 1 on an infinite result.
                var elevation = (Height - MarginBottom) / OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit();
                if (double.IsInfinity(elevation))
                {
                    elevation = 1;
                }
                ElevationLast.Visibility = ElevationNow.Visibility = Visibility.Hidden;

                // Connectors start from the previous step's level: SpeedValue and ElevationValue
                // of a standard step, or MaxSpeedValue and MinElevationValue of a heart-rate step.
                // These match the fields that each step type displays.
                if (MyLastStep != null && MyLastStep is RMProfileStepStandard lastStepStandard && lastStepStandard.SpeedValue != null)
                {
                    SpeedLast.X1 = SpeedLast.X2 = 0;
                    SpeedLast.Y1 = Height - MarginBottom - 1 - speed * lastStepStandard.SpeedValue.GetValueForCurrentUnit();
                    SpeedLast.Y2 = SpeedNow.Y1 + 1;
                    if (lastStepStandard.ElevationValue != null)
                    {
                        ElevationLast.X1 = ElevationLast.X2 = 0;
                        ElevationLast.Y1 = Height - 1 - MarginBottom - elevation * lastStepStandard.ElevationValue.GetValueForCurrentUnit();
                        ElevationLast.Y2 = ElevationNow.Y1 + 1;
                    }
                }
                else if (MyLastStep != null && MyLastStep is RMProfileStepHeartRate lastStepHr)
                {
                    if (lastStepHr.MaxSpeedValue != null)
                    {
                        SpeedLast.X1 = SpeedLast.X2 = 0;
                        SpeedLast.Y1 = Height - MarginBottom - 1 - speed * lastStepHr.MaxSpeedValue.GetValueForCurrentUnit();
                        SpeedLast.Y2 = SpeedNow.Y1 + 1;
                    }
                    if (lastStepHr.MinElevationValue != null)
                    {
                        ElevationLast.X1 = ElevationLast.X2 = 0;
                        ElevationLast.Y1 = Height - 1 - MarginBottom - elevation * lastStepHr.MinElevationValue.GetValueForCurrentUnit();
                        ElevationLast.Y2 = ElevationNow.Y1 + 1;
                    }
                }

                if (hrStep.MaxSpeedValue == null)
                {
                    SpeedValueText.Text = "n/a";
                }
                else
                {
                    SpeedValueText.Text = hrStep.MaxSpeedValue.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306)) + " " + SpeedValue.GetCurrentUnitString();
                }

                if (hrStep.MinElevationValue == null)
                {
                    ElevationValueText.Text = "n/a";
                }
                else
                {
                    ElevationValueText.Text = hrStep.MinElevationValue.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308)) + " " + ElevationValue.GetCurrentUnitString();
                }

                // The mean heart rate goes into the acceleration label again, and the interval is
                // formatted as in the other branches.
                AccelValueText.Text = ((hrStep.MaxHeartRate + hrStep.MinHeartRate) / 2d).ToString("N0") + " bpm";
                if (hrStep.Interval.Type == IntervalType.TypeEnum.Time)
                {
                    IntervalValueText.Text = TimeValueConverter.FormatTime(hrStep.Interval.Value) + " " + TimeValueConverter.GetUnitStringForTime((uint)hrStep.Interval.Value);
                }
                else
                {
                    IntervalValueText.Text = DistanceValue.GetValueString(hrStep.Interval.Value, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsDistance_310)) + " " + DistanceValue.GetCurrentUnitString();
                }
            }
        }
        /// <summary>
        /// Schrittnummer setzen
        /// </summary>
        /// <param name="no">Schrittnummer</param>
        internal void SetStepNo(int no)
        {
            // Updates only the number label. Unlike SetStep, it does not redraw.
            NoText.Text = no.ToString();
        }

        /// <summary>
        /// Long press selection event
        /// </summary>
        public static event EventHandler LongPress;

        /// <summary>
        /// Brushes shared by all tiles, each at alpha 170 of 255 so they are partly transparent.
        /// ActiveBrush marks the active tile, SelectedBrush a selected one, and CombinedBrush a
        /// tile that is both.
        /// </summary>
        private static SolidColorBrush ActiveBrush = new SolidColorBrush(Color.FromArgb(170, 211, 211, 211));

        internal static SolidColorBrush SelectedBrush = new SolidColorBrush(Color.FromArgb(170, 151, 191, 22));

        internal static SolidColorBrush CombinedBrush = new SolidColorBrush(Color.FromArgb(170, 3, 163, 255));
    }
}
