/*
 * Lets the user enter the acceleration level for a profile step as a whole number, one key at a
 * time. Each key goes through NewKey to a StepParameterModel, and a binding on CurrentValueString
 * shows the model's text. The owner sets IsActive to highlight the step and re-initialise the
 * model, listens to AccelerationValueChanged and reads NewAcceleration. The upper limit follows
 * the configured maximum acceleration, and the value text turns to the wrong-value brush when the
 * model reports the value as invalid.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Screens.ProfileSelection.Editor
{
    /// <summary>
    /// Interaction logic for StepAcceleration.xaml
    /// </summary>
    public partial class StepAcceleration : UserControl, IBaseInput
    {
        private bool MyIsActive = false;

        /// <summary>
        /// Fully opaque colour (alpha 255) for the border while the step is not selected; the
        /// active colour comes from StepParameterModel.ActiveBorderBrush.
        /// </summary>
        private System.Windows.Media.SolidColorBrush BrushInactive = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 218, 225, 230));

        private StepParameterModel MyModel = new StepParameterModel();

        public StepAcceleration()
        {
            this.InitializeComponent();
            // In the designer the constructor stops here, so no binding, subscription or range is
            // set up.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject())) { return; }

            MyModel.CurrentModelType = StepParameterModel.ModelType.Acceleration;

            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            binding.Path = new PropertyPath("CurrentValueString");

            // The handler runs once right after subscribing, so the header is translated before
            // any language change happens.
            DisplayOptionsManagement.GetInstance.LanguageChanged += GetInstance_LanguageChanged;
            GetInstance_LanguageChanged(this, new EventArgs());

            binding.Source = MyModel;
            MyValueText.SetBinding(TextBlock.TextProperty, binding);
            MyModel.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;

            // The range runs from 1 to the configured maximum level with no decimals, so only
            // whole levels are accepted.
            MyModel.MinValue = 1;
            MyModel.DecimalDigits = 0;
            MyModel.MaxValue = OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
            // Both options can change the maximum, so either one triggers the same recompute of
            // MaxValue.
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxAccelerationLevel_246, typeof(OptionInt)).ValueChanged += StepAcceleration_ValueChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxAcceleration_143, typeof(OptionInt)).ValueChanged += StepAcceleration_ValueChanged;

        }

        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("Acceleration");
        }

        private void StepAcceleration_ValueChanged(object sender, EventArgs e)
        {
            MyModel.MaxValue = OptionsManagement.GetInstance.MaxAcceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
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
                if (value)
                {
                    MyBorder.BorderBrush = StepParameterModel.ActiveBorderBrush;
                    MyModel.SetInitValue();
                }
                else
                {
                    MyBorder.BorderBrush = BrushInactive;
                }
            }
        }

        public int NewAcceleration
        {
            get
            {
                // With nothing entered the getter falls back to 2; otherwise the double value is
                // cast to int, which drops any fraction.
                if (!MyModel.CurrentValue.HasValue) { return 2; }
                return (int)MyModel.CurrentValue.Value;
            }
            set
            {
                MyModel.SetValue(value);
            }
        }

        public event EventHandler AccelerationValueChanged;

        /// <summary>
        /// Update UI if model changes
        /// </summary>
        private void MyModel_ValueIsCorrectChanged(object sender, EventArgs e)
        {
            // Model events may arrive on another thread, so the handler re-queues itself on the UI
            // dispatcher without waiting, because a UI element's brush may only be set there.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => MyModel_ValueIsCorrectChanged(sender, e));
                return;
            }
            //Refresh UI
            MyValueText.Foreground = MyModel.ValueIsCorrect ? MyModel.BrushOK : MyModel.BrushWrong;
        }



        /// <summary>
        /// Handles what to do when key of the step is clicked
        /// </summary>
        /// <param name="s">Key value of the pressed key</param>
        public void NewKey(string s)
        {
            MyModel.NewInputKey(s);
            // The event is raised after every key, whatever the model did with it.
            AccelerationValueChanged?.Invoke(this, new EventArgs());
        }

        
    }
}
