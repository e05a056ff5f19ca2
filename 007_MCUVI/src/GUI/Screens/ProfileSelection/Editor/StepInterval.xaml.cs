/*
 * Provides a WPF editor for a step interval that is entered as a fixed time, a millisecond time, a
 * distance, or a random millisecond range. Three StepParameterModel instances hold the values: one
 * for the single value and one each for the range minimum and maximum, with each bound to its own
 * text block. SetTimeMode picks the active mode, sets widths, visibility, bounds and unit text,
 * and chooses which model receives keys. Touch releases switch mode or the focused range field,
 * and NewKey sends each key to the focused model and raises IntervalValueChanged. NewValue,
 * NewMinValue and NewMaxValue move values in from an IntervalType and back out as int or
 * DistanceValue.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Screens.ProfileSelection.Editor
{
    /// <summary>
    /// Interaktionslogik für StepInterval.xaml
    /// </summary>
    public partial class StepInterval : UserControl, IBaseInput, IGuiDialog
    {
        #region Attributes

        /// <summary>
        /// The backing field is written directly by the NewValue setter, which skips the button
        /// visibility changes done by the property setter.
        /// </summary>
        private bool MyIsPerturbationMode;
        public bool IsPerturbationMode
        {
            get { return MyIsPerturbationMode; }
            set
            {
                MyIsPerturbationMode = value;
                // Perturbation mode swaps the Distance button for the Random button, so only one
                // of them can be hit in Release.
                bDistance.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                bRandom.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private SolidColorBrush BrushInactive
            = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 218, 225, 230));

        /// <summary>
        /// MyModelValue serves Time, Time_ms and Distance; the min and max models serve only the
        /// Random range.
        /// </summary>
        private StepParameterModel MyModelValue = new StepParameterModel();
        private StepParameterModel MyModelMinValue = new StepParameterModel();
        private StepParameterModel MyModelMaxValue = new StepParameterModel();

        #endregion

        #region Constructor

        public StepInterval()
        {
            InitializeComponent();

            MyModelValue.CurrentModelType = StepParameterModel.ModelType.Interval;
            MyModelMinValue.CurrentModelType = StepParameterModel.ModelType.Interval;
            // The range models stay in Random mode for the control's whole life; only MyModelValue
            // changes mode.
            MyModelMinValue.SetTimeMode(StepParameterModel.ModeEnum.Random);
            MyModelMaxValue.CurrentModelType = StepParameterModel.ModelType.Interval;
            MyModelMaxValue.SetTimeMode(StepParameterModel.ModeEnum.Random);

            // In the designer the constructor stops here, so bounds, bindings, event handlers and
            // the initial mode are not set up.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;

            MyModelMinValue.MinValue = 0.001;
            // 3599 * 1000 = 3,599,000, which is the Time limit of 3599 scaled by 1000 for the
            // millisecond unit shown in Random mode.
            MyModelMinValue.MaxValue = 3599 * 1000;
            MyModelMinValue.DecimalDigits = 1;
            MyModelMaxValue.MinValue = 0.001;
            MyModelMaxValue.MaxValue = 3599 * 1000;
            MyModelMaxValue.DecimalDigits = 1;

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Runs the handler once so the button labels are filled before any language change
            // fires.
            HandleLanguageChanged(this, new EventArgs());

            Binding MyBindingValueString = new Binding("CurrentValueString");
            MyBindingValueString.Source = MyModelValue;
            MyValueText.SetBinding(TextBlock.TextProperty, MyBindingValueString);
            MyBindingValueString = new Binding("CurrentValueString");
            MyBindingValueString.Source = MyModelMinValue;
            MyMinValueText.SetBinding(TextBlock.TextProperty, MyBindingValueString);
            MyBindingValueString = new Binding("CurrentValueString");
            MyBindingValueString.Source = MyModelMaxValue;
            MyMaxValueText.SetBinding(TextBlock.TextProperty, MyBindingValueString);

            MyModelValue.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;
            MyModelMinValue.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;
            MyModelMaxValue.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;

            // IsPerturbationMode is still false here, so the control starts in plain Time mode
            // with unit mm:ss.
            SetTimeMode(StepParameterModel.ModeEnum.Time);
        }

        /// <summary>
        /// Mode switch for the whole control: each branch sets layout and visibility, chooses the
        /// input model, sets bounds and highlights the matching button.
        /// </summary>
        private void SetTimeMode(StepParameterModel.ModeEnum mode)
        {
            if (mode == StepParameterModel.ModeEnum.Time || mode == StepParameterModel.ModeEnum.Time_ms)
            {
                // A chained assignment that hides the range label and both range borders at once.
                TillValueText.Visibility = MyMinValueBorder.Visibility = MyMaxValueBorder.Visibility = Visibility.Collapsed;
                MyValueText.Visibility = Visibility.Visible;

                Width = 210;

                MyCurrentInputModel = MyModelValue;
                // The model's mode comes from IsPerturbationMode, while the bounds below come from
                // the mode argument.
                MyModelValue.SetTimeMode(IsPerturbationMode ? StepParameterModel.ModeEnum.Time_ms : StepParameterModel.ModeEnum.Time);
                // Clearing the range models makes NewMinValue and NewMaxValue return null outside
                // Random mode.
                MyModelMinValue.CurrentValue = null;
                MyModelMaxValue.CurrentValue = null;
                // Mode here is Time or Time_ms, so the bounds are 0.001 to 3,599,000 for Time_ms
                // and 1 to 3599 for Time; the distance branch of the expression is not reached.
                MyModelValue.MinValue = mode == StepParameterModel.ModeEnum.Time_ms ? 0.001 : (mode == StepParameterModel.ModeEnum.Time ? 1 : (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 1 : 0.001));
                MyModelValue.MaxValue = mode == StepParameterModel.ModeEnum.Time_ms ? 3599 * 1000 : (mode == StepParameterModel.ModeEnum.Time ? 3599 : DistanceValue.GetValue(100, DistanceValue.DistanceUnitEnum.km, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit));
                MyModelValue.DecimalDigits = (mode == StepParameterModel.ModeEnum.Time || mode == StepParameterModel.ModeEnum.Time_ms) ? 1 : (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 0 : 3);

                MyModelValue.ResetInput();

                bTime.BorderBrush = StepParameterModel.ActiveBorderBrush;
                bDistance.BorderBrush = BrushInactive;
                bRandom.BorderBrush = BrushInactive;

                if (IsPerturbationMode)
                {
                    // Widens the control from 210 to 300 for the longer millisecond unit text.
                    this.Width = 300;
                    UnitText.Text = "mm:ss:msmsms";
                }
                else
                {
                    UnitText.Text = "mm:ss";
                }
            }
            else if (mode == StepParameterModel.ModeEnum.Distance)
            {
                TillValueText.Visibility = MyMinValueBorder.Visibility = MyMaxValueBorder.Visibility = Visibility.Collapsed;
                MyValueText.Visibility = Visibility.Visible;

                Width = 210;

                MyModelMinValue.CurrentValue = null;
                MyModelMaxValue.CurrentValue = null;
                MyCurrentInputModel = MyModelValue;
                MyModelValue.SetTimeMode(StepParameterModel.ModeEnum.Distance);
                // Metres accept whole numbers from 1 and no decimals; other units accept from
                // 0.001 with three decimals. The maximum is 100 km converted into the current
                // unit.
                MyModelValue.MinValue = (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 1 : 0.001);
                MyModelValue.MaxValue = DistanceValue.GetValue(100, DistanceValue.DistanceUnitEnum.km, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
                MyModelValue.DecimalDigits = DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 0 : 3;

                MyModelValue.ResetInput();

                bDistance.BorderBrush = StepParameterModel.ActiveBorderBrush;
                bTime.BorderBrush = BrushInactive;
                bRandom.BorderBrush = BrushInactive;
                UnitText.Text = DistanceValue.GetCurrentUnitString();
            }
            else if (mode == StepParameterModel.ModeEnum.Random)
            {
                TillValueText.Visibility = MyMinValueBorder.Visibility = MyMaxValueBorder.Visibility = Visibility.Visible;
                // Hidden rather than Collapsed keeps the single-value slot's space in the layout
                // while the range fields show.
                MyValueText.Visibility = Visibility.Hidden;
                Width = 370;

                // Keys go to the minimum first; tapping the maximum field in Release moves input
                // there.
                MyCurrentInputModel = MyModelMinValue;
                MyModelMinValue.ResetInput();
                MyModelMaxValue.ResetInput();

                bRandom.BorderBrush = StepParameterModel.ActiveBorderBrush;
                bTime.BorderBrush = BrushInactive;
                bDistance.BorderBrush = BrushInactive;
                UnitText.Text = "mm:ss:msmsms";
            }
        }


        private bool MyIsActive;
        public bool IsActive
        {
            get { return MyIsActive; }
            set
            {
                MyIsActive = value;
                // Activation only re-initialises MyModelValue; the range models keep their
                // contents.
                MyBorder.BorderBrush = value ? StepParameterModel.ActiveBorderBrush : BrushInactive;

                if (value)
                {
                    MyModelValue.SetInitValue();
                }
            }
        }

        /// <summary>
        /// The getter chooses its result from MyModelValue.Mode; the Random mode of the range
        /// models does not affect it.
        /// </summary>
        public object NewValue
        {
            get
            {
                if (MyModelValue.Mode == StepParameterModel.ModeEnum.Time)
                {
                    // An empty time falls back to 60. The cast to int truncates, so 12.7 gives 12.
                    if (!MyModelValue.CurrentValue.HasValue) return 60;
                    return (int)MyModelValue.CurrentValue.Value;
                }
                else if (MyModelValue.Mode == StepParameterModel.ModeEnum.Random)
                {
                    if (!MyModelValue.CurrentValue.HasValue) return 60;
                    return (int)MyModelValue.CurrentValue.Value;
                }
                else if (MyModelValue.Mode == StepParameterModel.ModeEnum.Time_ms)
                {
                    if (!MyModelValue.CurrentValue.HasValue) return 60;
                    return (int)MyModelValue.CurrentValue.Value;
                }
                else
                {
                    // An empty distance returns the plain int 100, not a DistanceValue. A filled
                    // one is wrapped with the current display unit.
                    if (!MyModelValue.CurrentValue.HasValue) return 100;
                    return new DistanceValue(MyModelValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
                }
            }
            set
            {
                // Any value that is not an IntervalType throws InvalidCastException here.
                IntervalType MyInterval = (IntervalType)value;
                if (MyInterval.Type == IntervalType.TypeEnum.Distance)
                {
                    // SetTimeMode runs before SetValue so the model's mode and bounds are set
                    // before the value is written.
                    SetTimeMode(StepParameterModel.ModeEnum.Distance);
                    // The stored value is in metres and is converted to the display unit, so 1500
                    // m shown in km becomes 1.5.
                    MyModelValue.SetValue(DistanceValue.GetValue((double)MyInterval.Value, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit));
                }
                else if (MyInterval.Type == IntervalType.TypeEnum.Time)
                {
                    // The field is set before SetTimeMode because SetTimeMode reads
                    // IsPerturbationMode to pick Time or Time_ms for the model.
                    MyIsPerturbationMode = false;
                    SetTimeMode(StepParameterModel.ModeEnum.Time);
                    MyModelValue.SetValue((double)MyInterval.Value);

                }
                else if (MyInterval.Type == IntervalType.TypeEnum.Time_ms)
                {
                    MyIsPerturbationMode = true;
                    SetTimeMode(StepParameterModel.ModeEnum.Time_ms);
                    MyModelValue.SetValue((double)MyInterval.Value);

                }
                else if (MyInterval.Type == IntervalType.TypeEnum.Time_ms_variable)
                {
                    MyIsPerturbationMode = true;
                    SetTimeMode(StepParameterModel.ModeEnum.Random);
                    // MinValue and MaxValue are nullable, and .Value throws if either one is
                    // missing for a variable interval.
                    MyModelMinValue.SetValue((double)MyInterval.MinValue.Value);
                    MyModelMaxValue.SetValue((double)MyInterval.MaxValue.Value);
                }
            }

        }
        public object NewMinValue
        {
            get
            {
                if (!MyModelMinValue.CurrentValue.HasValue) return null;
                // Null means the minimum is empty; otherwise the value is truncated to int.
                return (int)MyModelMinValue.CurrentValue.Value;
            }
            set
            {
                IntervalType MyInterval = (IntervalType)value;
                // Any other interval type leaves the minimum unchanged.
                if (MyInterval.Type == IntervalType.TypeEnum.Time_ms_variable)
                {
                    MyModelMinValue.SetValue((double)MyInterval.MinValue.Value);
                }
            }
        }
        public object NewMaxValue
        {
            get
            {
                if (!MyModelMaxValue.CurrentValue.HasValue) return null;
                return (int)MyModelMaxValue.CurrentValue.Value;
            }
            set
            {
                IntervalType MyInterval = (IntervalType)value;
                if (MyInterval.Type == IntervalType.TypeEnum.Time_ms_variable)
                {
                    MyModelMaxValue.SetValue((double)MyInterval.MaxValue.Value);
                }
            }
        }

        /// <summary>
        /// Colours a text block green or red, as the brush names suggest, whenever its model's
        /// validity changes.
        /// </summary>
        private void MyModel_ValueIsCorrectChanged(object sender, EventArgs e)
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                // Calls from other threads are re-queued on the UI thread, where the same method
                // runs again and updates the brushes.
                this.Dispatcher.InvokeAsync(() => { MyModel_ValueIsCorrectChanged(sender, e); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            if (sender == MyModelValue)
            {
                MyValueText.Foreground = MyModelValue.ValueIsCorrect ? MyModelValue.BrushOK : MyModelValue.BrushWrong;
            }
            if (sender == MyModelMinValue)
            {
                // All three fields take their OK and wrong brushes from MyModelValue.
                MyMinValueText.Foreground = MyModelMinValue.ValueIsCorrect ? MyModelValue.BrushOK : MyModelValue.BrushWrong;
            }
            if (sender == MyModelMaxValue)
            {
                MyMaxValueText.Foreground = MyModelMaxValue.ValueIsCorrect ? MyModelValue.BrushOK : MyModelValue.BrushWrong;
            }
        }


        private StepParameterModel CurrentInputModel;
        /// <summary>
        /// The setter bolds and frames the focused range field. Assigning MyModelValue changes no
        /// styling.
        /// </summary>
        private StepParameterModel MyCurrentInputModel
        {
            get
            {
                return CurrentInputModel;
            }
            set
            {
                CurrentInputModel = value;
                if (value == MyModelMinValue)
                {
                    MyMinValueText.FontWeight = FontWeights.Bold;
                    MyMaxValueText.FontWeight = FontWeights.Normal;
                    MyMinValueBorder.BorderBrush = GuiHelper.BrushSpeed;
                    MyMaxValueBorder.BorderBrush = BrushInActive;

                }
                else if (value == MyModelMaxValue)
                {
                    MyMinValueText.FontWeight = FontWeights.Normal;
                    MyMaxValueText.FontWeight = FontWeights.Bold;
                    MyMinValueBorder.BorderBrush = BrushInActive;
                    MyMaxValueBorder.BorderBrush = GuiHelper.BrushSpeed;
                }
            }
        }

        /// <summary>
        /// Same colour as BrushInactive; used for the unfocused range field border.
        /// </summary>
        private SolidColorBrush BrushInActive
            = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 218, 225, 230));

        #endregion

        /// <summary>
        /// Raised after every key passed to the focused model, whether or not the value changed.
        /// </summary>
        public event EventHandler IntervalValueChanged;


        #region IBaseInput Member - implementation for Gui Input

        public void NewKey(string s)
        {
            // MyCurrentInputModel is set by the first SetTimeMode call in the constructor, and
            // keys go to whichever model it points at.
            MyCurrentInputModel.NewInputKey(s);
            IntervalValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Selection and mode changes happen on Release only.
        /// </summary>
        public void Press(Point p)
        {
        }

        /// <summary>
        /// The checks are separate ifs, not else-if, so every control under the point is handled in
        /// turn.
        /// </summary>
        public void Release(Point p)
        {
            // The range fields can only be selected while their borders are visible, which is only
            // in Random mode.
            if (GuiHelper.IsPointInControl(p, MyMinValueText, false) && MyMinValueBorder.Visibility == Visibility.Visible)
            {
                MyCurrentInputModel = MyModelMinValue;
            }
            if (GuiHelper.IsPointInControl(p, MyMaxValueText, false) && MyMaxValueBorder.Visibility == Visibility.Visible)
            {
                MyCurrentInputModel = MyModelMaxValue;
            }
            if (GuiHelper.IsPointInControl(p, bTime, false))
            {
                // The Time button opens Time_ms in perturbation mode and plain Time otherwise.
                SetTimeMode(IsPerturbationMode ? StepParameterModel.ModeEnum.Time_ms : StepParameterModel.ModeEnum.Time);
            }
            // IsVisible excludes the collapsed button, so Distance only works outside perturbation
            // mode and Random only inside it.
            if (GuiHelper.IsPointInControl(p, bDistance, false) && bDistance.IsVisible)
            {
                SetTimeMode(StepParameterModel.ModeEnum.Distance);
            }
            if (GuiHelper.IsPointInControl(p, bRandom, false) && bRandom.IsVisible)
            {
                SetTimeMode(StepParameterModel.ModeEnum.Random);
            }
        }

        /// <summary>
        /// Mode and values stay as they are when a reset is requested.
        /// </summary>
        public void Reset()
        {
            return;
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        { }

        #endregion + IBaseInput Member

        #region HandleLanguageChanged

        /// <summary>
        /// Called once from the constructor and again each time the display language changes, to
        /// refresh the three button labels.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            TimeText.Text = GuiHelper.GetString("Time");
            DistanceText.Text = GuiHelper.GetString("Distance");
            RandomText.Text = GuiHelper.GetString("Random");
        }

        #endregion

        #region Implementation of IGuiDialog

        public bool DoGUIBack()
        {
            return false;
        }

        #endregion

    }
}
