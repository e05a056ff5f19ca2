/*
 * WPF control for editing a speed step: either one target speed, or a random range given by a
 * lower and an upper bound. Three StepParameterModel instances hold the target, minimum and
 * maximum; text blocks are bound to their CurrentValueString, and every key from NewKey goes to
 * whichever model is currently selected for input. Release hit-tests taps to pick the min or max
 * field or to switch between single and random mode. Speed limits come from the OptionsManagement
 * singletons and are reapplied when the unit, speed options or running direction change. Callers
 * write values with SetValues and read them back in the current display unit through NewSpeed,
 * NewMinSpeed and NewMaxSpeed.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;

namespace MCU_VI.GUI.Screens.ProfileSelection.Editor
{
    /// <summary>
    /// Interaction logic for StepSpeed.xaml
    /// </summary>
    public partial class StepSpeed : UserControl, IGuiDialog, IBaseInput
    {
        /// <summary>
        /// Chooses between the normal and the perturbation limit sets; setting it reapplies limits
        /// at once through SetSpeedLimits, which is deferred to the dispatcher when called off the
        /// UI thread.
        /// </summary>
        public bool IsPerturbationMode
        {
            get => MyIsPerturbationMode;
            set
            {
                MyIsPerturbationMode = value;
                SetSpeedLimits();
            }
        }

        private bool MyIsPerturbationMode;
        private bool MyIsActive;
        /// <summary>
        /// Model that receives typed keys from NewKey; starts as the target model.
        /// </summary>
        private StepParameterModel CurrentInputModel;
        /// <summary>
        /// Opaque brush for the outer border while the control is not active, and for whichever
        /// mode button is not selected.
        /// </summary>
        readonly System.Windows.Media.Brush BrushInactive = new SolidColorBrush(Color.FromArgb(255, 218, 225, 230));

        /// <summary>
        /// Target speed, range lower bound and range upper bound; the constructor types all three
        /// as Speed.
        /// </summary>
        StepParameterModel MyModelValue = new StepParameterModel();
        StepParameterModel MyModelMinValue = new StepParameterModel();
        StepParameterModel MyModelMaxValue = new StepParameterModel();
        /// <summary>
        /// Brush of the same colour, used for whichever of the min/max borders is not selected for
        /// input.
        /// </summary>
        readonly Brush BrushInActive = new SolidColorBrush(Color.FromArgb(255, 218, 225, 230));
        /// <summary>
        /// Whether the random button is offered; it decides whether SetValues switches mode and how
        /// SetMode colours the mode buttons.
        /// </summary>
        private bool PerturbationModeIsAllowed = false;

        public StepSpeed()
        {
            InitializeComponent();
            MyModelValue.CurrentModelType = StepParameterModel.ModelType.Speed;
            MyModelMinValue.CurrentModelType = StepParameterModel.ModelType.Speed;
            MyModelMaxValue.CurrentModelType = StepParameterModel.ModelType.Speed;
            // Model types are set before this check so the designer still gets typed models;
            // bindings and singleton subscriptions are made only at runtime.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;
            MyValueText.SetBinding(TextBlock.TextProperty, new Binding("CurrentValueString") { Source = MyModelValue });
            MyMinValueText.SetBinding(TextBlock.TextProperty, new Binding("CurrentValueString") { Source = MyModelMinValue });
            MyMaxValueText.SetBinding(TextBlock.TextProperty, new Binding("CurrentValueString") { Source = MyModelMaxValue });

            MyModelValue.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;
            MyModelMinValue.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;
            MyModelMaxValue.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;
            CurrentInputModel = MyModelValue;

            DisplayOptionsManagement.GetInstance.SpeedUnitChanged += GetInstance_SpeedUnitChanged;

            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_142,
                typeof(OptionSpeed)).ValueChanged += StepAcceleration_ValueChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_244,
                typeof(OptionSpeed)).ValueChanged += StepAcceleration_ValueChanged;
            // Seeds the upper limits once, since the option events fire only on later changes.
            StepAcceleration_ValueChanged(this, null);
            // Overwrites both limits with the rounded values for the current unit and sets the
            // unit label.
            GetInstance_SpeedUnitChanged(this, null);
            // Only the target model gets the decimal-digits option; min and max keep their default
            // digits.
            MyModelValue.DecimalDigits = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306);
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306,
                   typeof(OptionInt)).ValueChanged += StepSpeed_ValueChanged;

            OptionsManagement.GetInstance.RunningDirectionChanged += GetInstance_RunningDirectionChanged;
            // Runs last among the limit updates, so the starting limits are the unrounded normal
            // MinSpeed/MaxSpeed, whatever IsPerturbationMode holds.
            GetInstance_RunningDirectionChanged(this, new EventArgs());

            // Starts with the random button hidden and the control in single-value mode.
            SetPerturbationMode(false);

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Applies the normal MinSpeed/MaxSpeed in the current unit to all three models, unrounded
        /// and without regard to IsPerturbationMode.
        /// </summary>
        private void GetInstance_RunningDirectionChanged(object sender, EventArgs e)
        {
            MyModelMinValue.MaxValue = MyModelMaxValue.MaxValue = MyModelValue.MaxValue =
                OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit();
            MyModelMaxValue.MinValue = MyModelMinValue.MinValue = MyModelValue.MinValue =
                OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();
        }

        /// <summary>
        /// Changes only the target model's type; the min and max models stay Speed.
        /// </summary>
        public void SetIsMaxSpeed(bool isMax)
        {
            MyModelValue.CurrentModelType = isMax ? StepParameterModel.ModelType.MaxSpeed : StepParameterModel.ModelType.Speed;
        }

        /// <summary>
        /// Keeps the target's decimal digits in step with the option when it changes.
        /// </summary>
        private void StepSpeed_ValueChanged(object sender, EventArgs e)
        {
            MyModelValue.DecimalDigits = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306);
        }

        /// <summary>
        /// Reacts to either max-speed option; updates only the upper limits, chosen by
        /// IsPerturbationMode and left unrounded.
        /// </summary>
        private void StepAcceleration_ValueChanged(object sender, EventArgs e)
        {
            MyModelMaxValue.MaxValue = MyModelValue.MaxValue = MyModelMinValue.MaxValue =
                IsPerturbationMode ? OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.GetValueForCurrentUnit()
                : OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit();
        }

        public bool IsActive
        {
            get
            {
                return MyIsActive;
            }
            set
            {
                MyIsActive = value;
                MyBorder.BorderBrush = value ? StepParameterModel.ActiveBorderBrush : BrushInactive;
                // Activating also calls SetInitValue on the target model only.
                if (value)
                    MyModelValue.SetInitValue();
            }
        }


        #region Main

        private void GetInstance_SpeedUnitChanged(object sender, EventArgs e)
        {
            SetSpeedLimits();
        }

        /// <summary>
        /// Option and unit events may arrive on other threads, so the call re-posts itself
        /// asynchronously to the UI thread and returns; the limits are in place only once the
        /// dispatcher runs it.
        /// </summary>
        private void SetSpeedLimits()
        {
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() => { SetSpeedLimits(); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            // Limits are rounded to two decimals, for example 12.3456 becomes 12.35.
            MyModelMaxValue.MinValue = MyModelMinValue.MinValue = MyModelValue.MinValue =
                Math.Round(IsPerturbationMode ? OptionsManagement.GetInstance.MinSpeedWithPerturbationLimit.GetValueForCurrentUnit()
                : OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(), 2);
            MyModelMaxValue.MaxValue = MyModelMinValue.MaxValue = MyModelValue.MaxValue =
                Math.Round(IsPerturbationMode ? OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.GetValueForCurrentUnit() :
                OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit(), 2);
            Unit.Text = SpeedValue.GetCurrentUnitString();
        }

        /// <summary>
        /// Colours each value text by its model's validity; the min and max fields use the target
        /// model's brushes. Calls from other threads are re-posted to the UI thread.
        /// </summary>
        private void MyModel_ValueIsCorrectChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() => { MyModel_ValueIsCorrectChanged(sender, e); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            if (sender == MyModelValue)
                MyValueText.Foreground = MyModelValue.ValueIsCorrect ? MyModelValue.BrushOK : MyModelValue.BrushWrong;
            if (sender == MyModelMinValue)
                MyMinValueText.Foreground = MyModelMinValue.ValueIsCorrect ? MyModelValue.BrushOK : MyModelValue.BrushWrong;
            if (sender == MyModelMaxValue)
                MyMaxValueText.Foreground = MyModelMaxValue.ValueIsCorrect ? MyModelValue.BrushOK : MyModelValue.BrushWrong;
        }

        /// <summary>
        /// Selecting the min or max model bolds that field and outlines it with the speed brush;
        /// selecting the target model only stores it and leaves the styling unchanged.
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
                    MyMinValueText.FontWeight = System.Windows.FontWeights.Bold;
                    MyMaxValueText.FontWeight = System.Windows.FontWeights.Normal;
                    MyMinValueBorder.BorderBrush = GuiHelper.BrushSpeed;
                    MyMaxValueBorder.BorderBrush = BrushInActive;
                }
                else if (value == MyModelMaxValue)
                {

                    MyMinValueText.FontWeight = System.Windows.FontWeights.Normal;
                    MyMaxValueText.FontWeight = System.Windows.FontWeights.Bold;
                    MyMinValueBorder.BorderBrush = BrushInActive;
                    MyMaxValueBorder.BorderBrush = GuiHelper.BrushSpeed;
                }
            }
        }

        #endregion


        #region IBaseInput
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            // no buttons in screen --> do nothing
        }
        #endregion
        #region input / output

        public string HeaderText
        {
            set { Header.Text = value; }
        }

        /// <summary>
        /// An empty target falls back to 0.5 in km/h whatever the display unit; otherwise the
        /// number is read in the current display unit.
        /// </summary>
        public SpeedValue NewSpeed
        {
            get
            {
                if (MyModelValue.CurrentValue == null)
                    return new SpeedValue(0.5, SpeedValue.UnitType.kmh);
                return new SpeedValue((double)MyModelValue.CurrentValue, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
        }

        /// <summary>
        /// Null when empty, so callers can tell that no range was entered.
        /// </summary>
        public SpeedValue NewMinSpeed
        {
            get
            {
                if (MyModelMinValue.CurrentValue == null)
                    return null;
                return new SpeedValue((double)MyModelMinValue.CurrentValue, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
        }

        public SpeedValue NewMaxSpeed
        {
            get
            {
                if (MyModelMaxValue.CurrentValue == null)
                    return null;
                return new SpeedValue((double)MyModelMaxValue.CurrentValue, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
        }

        /// <summary>
        /// SetMode clears all three values, so the mode must be chosen before the values are
        /// written. For example, min and max both null with a target given selects single mode and
        /// then stores the target.
        /// </summary>
        public void SetValues(SpeedValue min, SpeedValue max, SpeedValue target)
        {
            if (PerturbationModeIsAllowed)
                SetMode(min != null || max != null);
            // Stored numbers are converted to the current display unit, which the New* getters
            // assume when reading back.
            if (min != null)
                MyModelMinValue.SetValue(min.GetValueForCurrentUnit());
            else
                MyModelMinValue.SetValue(null);
            if (max != null)
                MyModelMaxValue.SetValue(max.GetValueForCurrentUnit());
            else
                MyModelMaxValue.SetValue(null);
            if (target == null)
                MyModelValue.SetValue(null);
            else
                MyModelValue.SetValue(target.GetValueForCurrentUnit());
        }

        /// <summary>
        /// Stores the flag, enters random mode when allowed, shows or hides the random button, and
        /// gives the speed button a border of thickness 3 only when there is a choice to show.
        /// </summary>
        public void SetPerturbationMode(bool allowed)
        {
            PerturbationModeIsAllowed = allowed;
            SetMode(allowed);
            bRandom.Visibility = allowed ? Visibility.Visible : Visibility.Collapsed;
            bSpeed.BorderThickness = new Thickness(allowed ? 3.0 : 0);
        }

        /// <summary>
        /// Random mode shows the min/max fields and the text between them, widens the control to
        /// 370, clears all three values and sends input to the minimum. Single mode narrows it to
        /// 250, clears min and max, keeps the target value but resets its input.
        /// </summary>
        public void SetMode(bool randomAllowed)
        {
            if (randomAllowed)
            {
                MyMaxValueBorder.Visibility =
                    MyMinValueBorder.Visibility = TillValueText.Visibility = Visibility.Visible;
                MyValueText.Visibility = Visibility.Collapsed;
                MySelf.Width = 370;
                MyCurrentInputModel = MyModelMinValue;
                MyModelMinValue.ResetInput();
                MyModelMaxValue.ResetInput();
                MyModelMinValue.CurrentValue = null;
                MyModelMaxValue.CurrentValue = null;
                MyModelValue.CurrentValue = null;
                CurrentInputModel = MyModelMinValue;
                bRandom.BorderBrush = StepParameterModel.ActiveBorderBrush;
                bSpeed.BorderBrush = BrushInactive;
            }
            else
            {
                MyValueText.Visibility = Visibility.Visible;
                MyMinValueBorder.Visibility = MyMaxValueBorder.Visibility =
                    TillValueText.Visibility = Visibility.Collapsed;
                MySelf.Width = 250;
                MyModelMinValue.CurrentValue = null;
                MyModelMaxValue.CurrentValue = null;
                MyCurrentInputModel = MyModelValue;
                MyModelValue.ResetInput();
                // Without the random option, neither mode button is highlighted.
                if(PerturbationModeIsAllowed)
                {
                    bSpeed.BorderBrush = StepParameterModel.ActiveBorderBrush;
                    bRandom.BorderBrush = BrushInactive;
                }
                else
                    bSpeed.BorderBrush = BrushInactive;
            }
        }

        /// <summary>
        /// Raised after every key passed to NewKey.
        /// </summary>
        public event EventHandler SpeedValueChanged;
        #endregion

        /// <summary>
        /// Refreshes the Random button label from the string table.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            RandomText.Text = GuiHelper.GetString("Random");
        }

        /// <summary>
        /// The event is raised for every key, whether or not the model accepted it.
        /// </summary>
        public void NewKey(string s)
        {
            CurrentInputModel.NewInputKey(s);
            SpeedValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Hardware keys and presses are ignored; input arrives through NewKey and Release.
        /// </summary>
        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
        }

        public void Press(System.Windows.Point p)
        {
        }

        /// <summary>
        /// Hit tests run in order and each can act. The min and max fields respond only while
        /// visible, and the random button only while visible. Tapping the speed button in single
        /// mode still calls SetMode(false), which resets the target input.
        /// </summary>
        public void Release(System.Windows.Point p)
        {
            if (GuiHelper.IsPointInControl(p, MyMinValueText, false) && MyMinValueBorder.Visibility == System.Windows.Visibility.Visible)
            {
                MyCurrentInputModel = MyModelMinValue;
            }
            if (GuiHelper.IsPointInControl(p, MyMaxValueText, false) && MyMaxValueBorder.Visibility == System.Windows.Visibility.Visible)
            {
                MyCurrentInputModel = MyModelMaxValue;
            }
            if (GuiHelper.IsPointInControl(p, bSpeed, false))
            {
                SetMode(false);
            }
            if (GuiHelper.IsPointInControl(p, bRandom, false) && bRandom.IsVisible)
            {
                SetMode(true);
            }
        }

        /// <summary>
        /// Reapplies the same rounded limits as SetSpeedLimits, but without the dispatcher check or
        /// the unit label update, and leaves the values as they are.
        /// </summary>
        public void Reset()
        {
            MyModelMaxValue.MinValue = MyModelMinValue.MinValue = MyModelValue.MinValue =
                Math.Round(IsPerturbationMode ? OptionsManagement.GetInstance.MinSpeedWithPerturbationLimit.GetValueForCurrentUnit()
                : OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(), 2);
            MyModelMinValue.MaxValue = MyModelMaxValue.MaxValue = MyModelValue.MaxValue =
                Math.Round(IsPerturbationMode ? OptionsManagement.GetInstance.MaxSpeedWithPerturbationLimit.GetValueForCurrentUnit()
                : OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit(), 2);
        }

        /// <summary>
        /// Returns false for a back request.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
