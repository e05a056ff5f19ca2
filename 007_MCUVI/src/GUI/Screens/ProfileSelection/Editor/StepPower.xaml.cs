/*
 * A WPF input control for one step's power setting, either as a single target value or, in random
 * mode, as a min/max range. Three StepParameterModel instances hold the target, min and max
 * values, and each is bound to a text block through its CurrentValueString. Keypad input arrives
 * through NewKey and goes to whichever model is current; taps arrive through Release, which picks
 * the current field or switches mode through SetMode. SetValues loads PowerValue objects into the
 * models, and the NewPower, NewMinPower and NewMaxPower getters read them back. Correctness events
 * from the models recolour the matching text, even when they are raised off the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace MCU_VI.GUI.Screens.ProfileSelection.Editor
{
    /// <summary>
    /// Interaktionslogik für StepPower.xaml
    /// </summary>
    public partial class StepPower : UserControl, IGuiDialog,IBaseInput
    {
        bool MyIsActive = false;

        /// <summary>
        /// Colours the control's outer border while it is inactive, and the bSpeed and bRandom
        /// buttons.
        /// </summary>
        SolidColorBrush BrushInactive = new SolidColorBrush(Color.FromArgb(255, 218, 225, 230));
        StepParameterModel MyModelValue = new StepParameterModel();
        StepParameterModel MyModelMinValue = new StepParameterModel();
        StepParameterModel MyModelMaxValue = new StepParameterModel();
        /// <summary>
        /// The model that receives keypad digits in NewKey. The constructor sets it to
        /// MyModelValue, and SetMode or Release moves it between the three models.
        /// </summary>
        StepParameterModel CurrentInputModel;
        /// <summary>
        /// Colours the border of the unselected min or max field, with the same colour as
        /// BrushInactive.
        /// </summary>
        SolidColorBrush BrushInActive = new SolidColorBrush(Color.FromArgb(255, 218, 225, 230));

        public StepPower()
        {
            InitializeComponent();
            MyModelValue.CurrentModelType = StepParameterModel.ModelType.Speed;
            MyModelMinValue.CurrentModelType = StepParameterModel.ModelType.Speed;
            MyModelMaxValue.CurrentModelType = StepParameterModel.ModelType.Speed;
                      
            var bindingValue = new Binding("CurrentValueString");
            bindingValue.Source = MyModelValue;
            MyValueText.SetBinding(TextBlock.TextProperty, bindingValue);

            // In the designer only the target binding is made, so the min/max bindings, event
            // subscriptions, Reset and language setup are skipped there.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }
            bindingValue = new Binding("CurrentValueString");
            bindingValue.Source = MyModelMinValue;
            MyMinValueText.SetBinding(TextBlock.TextProperty, bindingValue);
            bindingValue = new Binding("CurrentValueString");
            bindingValue.Source = MyModelMaxValue;
            MyMaxValueText.SetBinding(TextBlock.TextProperty, bindingValue);
            MyModelValue.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;
            MyModelMinValue.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;
            MyModelMaxValue.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;
            // Must be set before Reset, because Reset calls SetMode, which works with the current
            // input model.
            CurrentInputModel = MyModelValue;
            Reset();
            
            // Runs after Reset, so the target shows whole numbers whatever SetMode did to the
            // model.
            MyModelValue.DecimalDigits = 0;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Applies the current language once at start-up; later changes arrive through the
            // subscription above.
            HandleLanguageChanged(this, new EventArgs());
        }
        public void SetIsMaxSpeed(bool isMax)
        {
            // Changes only the target model's type; the min and max models keep their type.
            MyModelValue.CurrentModelType = isMax ? StepParameterModel.ModelType.MaxSpeed : StepParameterModel.ModelType.Speed;
        }



        private void StepSpeed_ValueChanged(object sender, EventArgs e)
        {
            // Reads the decimal-digit count for the target from the RM_DecimaldigitsSpeed_306
            // option.
            MyModelValue.DecimalDigits = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsSpeed_306);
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
                // When active, the border takes the shared active brush from StepParameterModel;
                // otherwise it takes BrushInactive.
                MyBorder.BorderBrush = value ? StepParameterModel.ActiveBorderBrush : BrushInactive;
                if (value)
                {
                    // Re-initialises only the target value on activation; the min and max values
                    // are left as they are.
                    MyModelValue.SetInitValue();
                }
            }
        }

        private void MyModel_ValueIsCorrectChanged(object sender, EventArgs e)
        {
            // Model events may be raised on another thread, so the handler re-queues itself on the
            // UI dispatcher and returns. The repeated call then passes this check and updates the
            // brushes.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    MyModel_ValueIsCorrectChanged(sender, e);
                },DispatcherPriority.Normal);
                return;
            }
            if (sender == MyModelValue)
            {
                MyValueText.Foreground = MyModelValue.ValueIsCorrect ? MyModelValue.BrushOK : MyModelValue.BrushWrong;
            }
            if (sender == MyModelMinValue)
            {
                // The min and max texts also use MyModelValue's OK and wrong brushes, so all three
                // fields share one colour scheme.
                MyMinValueText.Foreground = MyModelMinValue.ValueIsCorrect ? MyModelValue.BrushOK : MyModelValue.BrushWrong;
            }
            if (sender == MyModelMaxValue)
            {
                MyMaxValueText.Foreground = MyModelMaxValue.ValueIsCorrect ? MyModelValue.BrushOK : MyModelValue.BrushWrong;
            }
        }

        /// <summary>
        /// Setting this also moves the bold text and highlighted border to the chosen min or max
        /// field. Setting it to MyModelValue only stores the reference and changes no visuals.
        /// </summary>
        StepParameterModel MyCurrentInputModel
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

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }
        public string HeaderText
        {
            set
            {
                Header.Text = value;
            }
        }

        public PowerValue NewPower
        {
            get
            {
                if (!MyModelValue.CurrentValue.HasValue)
                {
                    // When the target is empty, 50 is reported instead of null, so callers always
                    // receive a power. The min and max getters below return null when empty.
                    return new PowerValue(50);
                }
                return new PowerValue(MyModelValue.CurrentValue.Value);
            }
        }
        public PowerValue NewMinPower
        {
            get
            {
                if (!MyModelMinValue.CurrentValue.HasValue)
                {
                    return null;
                }
                return new PowerValue(MyModelMinValue.CurrentValue.Value);
            }
        }

        public PowerValue NewMaxPower
        {
            get
            {
                if (!MyModelMaxValue.CurrentValue.HasValue)
                {
                    return null;
                }
                return new PowerValue(MyModelMaxValue.CurrentValue.Value);
            }
        }

        public event EventHandler PowerValueChanged;
        /// <summary>
        /// A null argument clears its field through SetValue(null). Otherwise the value is
        /// converted to the current display unit before it is shown.
        /// </summary>
        public void SetValues(PowerValue min, PowerValue max, PowerValue target)
        {
            if (min != null)
            {
                MyModelMinValue.SetValue(min.GetValueForCurrentUnit());
            }
            else
            {
                MyModelMinValue.SetValue(null);
            }
            if (max != null)
            {
                MyModelMaxValue.SetValue(max.GetValueForCurrentUnit());
            }
            else
            {
                MyModelMaxValue.SetValue(null);
            }
            if (target != null)
            {
                MyModelValue.SetValue(target.GetValueForCurrentUnit());
            }
            else
            {
                MyModelValue.SetValue(null);

            }
        }

        /// <summary>
        /// True switches to range entry; false switches to single-value entry. Both branches clear
        /// the min and max values.
        /// </summary>
        public void SetMode(bool randomAllowed)
        {
            if (randomAllowed)
            {

                // Random layout shows the "till" label and both range fields, hides the single
                // value and widens the control from 250 to 370.
                TillValueText.Visibility = MyMinValueBorder.Visibility = MyMaxValueBorder.Visibility = Visibility.Visible;
                MyValueText.Visibility = Visibility.Collapsed;
                this.Width = 370;
                MyCurrentInputModel = MyModelMinValue;
                MyModelMinValue.ResetInput();
                MyModelMaxValue.ResetInput();
                // The target is also cleared here, so a step in random mode carries only a range
                // until values are typed in.
                MyModelMinValue.CurrentValue = null;
                MyModelMaxValue.CurrentValue = null;
                MyModelValue.CurrentValue = null;
                CurrentInputModel = MyModelMinValue;
                bRandom.BorderBrush = StepParameterModel.ActiveBorderBrush;
                bSpeed.BorderBrush = BrushInactive;

            }

            else
            {
                TillValueText.Visibility = MyMinValueBorder.Visibility = MyMaxValueBorder.Visibility = Visibility.Collapsed;
                MyValueText.Visibility = Visibility.Visible;
                this.Width = 250;
                MyModelMinValue.CurrentValue = null;
                MyModelMaxValue.CurrentValue = null;
                // Selecting the target leaves the min/max highlight as it was, but those fields
                // are collapsed in this mode.
                MyCurrentInputModel = MyModelValue;
                MyModelValue.ResetInput();
                bSpeed.BorderBrush = BrushInactive;
            }
        }


        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            RandomText.Text = GuiHelper.GetString("Random");
        }

        public void NewKey(string s)
        {
            CurrentInputModel.NewInputKey(s);
            // Raised after every key, even if the model rejected it, so listeners should re-read
            // the New...Power getters rather than assume the value changed.
            PowerValueChanged?.Invoke(this, new EventArgs());
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
           
        }

        public void Press(Point p)
        {
           
        }
        /// <summary>
        /// The checks run in order and are not exclusive. Hidden min and max fields are ignored,
        /// and bRandom responds only while it is visible.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, MyMinValueText) && MyMinValueBorder.Visibility == Visibility.Visible)
            {
                MyCurrentInputModel = MyModelMinValue;
            }
            if (GuiHelper.IsPointInControl(p, MyMaxValueText) && MyMaxValueBorder.Visibility == Visibility.Visible)
            {
                MyCurrentInputModel = MyModelMaxValue;
            }
            if (GuiHelper.IsPointInControl(p, bSpeed) )
            {
                // Tapping bSpeed always resets to single-value mode and clears any range already
                // entered.
                SetMode(false);
                
               
            }
            if (GuiHelper.IsPointInControl(p, bRandom) && bRandom.IsVisible)
            {
                SetMode(true);
                
            }
           
        }

        public void Reset()
        {
            
            // Hiding bRandom means Release cannot enter random mode until the button is made
            // visible again.
            bRandom.Visibility = Visibility.Collapsed;
            
            MyModelMinValue.MinValue = MyModelMaxValue.MinValue = MyModelValue.MinValue = 0;
            // All three models share the range 0 to the configured maximum power in the current
            // unit. Math.Round uses banker's rounding, so a maximum of 122.5 becomes 122 and 123.5
            // becomes 124.
            MyModelMinValue.MaxValue = MyModelMaxValue.MaxValue = MyModelValue.MaxValue =Math.Round(OptionsManagement.GetInstance.MaxPower.GetValueForCurrentUnit(),0);
            SetMode(false);
        }

        /// <summary>
        /// Returning false lets a surrounding screen handle the back action.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
