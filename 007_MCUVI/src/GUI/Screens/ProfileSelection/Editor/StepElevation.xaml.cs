/*
 * Lets the user enter a profile step's target elevation and, where the setup allows it, its
 * elevation speed. The value is typed through NewKey into a StepParameterModel, shown through a
 * binding on CurrentValueString, and read back through NewElevation in the current display unit.
 * The speed is chosen in the ElevationSpeed combo box and stored in the model as one of four fixed
 * steps. The range, decimal places, unit label, header and combo box visibility are recomputed
 * from options and display settings when these change, so the control keeps up with configuration
 * edits.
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
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Screens.ProfileSelection.Editor
{
    /// <summary>
    /// Interaction logic for StepElevation.xaml
    /// </summary>
    public partial class StepElevation : UserControl
    {
        private bool MyIsActive = false;

        private StepParameterModel MyModel = new StepParameterModel();

        private System.Windows.Media.SolidColorBrush BrushInactive = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 218, 225, 230));

        public StepElevation()
        {
            this.InitializeComponent();


            MyModel.CurrentModelType = StepParameterModel.ModelType.Elevation;
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            binding.Path = new PropertyPath("CurrentValueString");
            binding.Source = MyModel;
            MyValueText.SetBinding(TextBlock.TextProperty, binding);
            MyModel.ElevationSpeedChanged += MyModel_ElevationSpeedChanged;
            // Calling the handler directly snaps whatever speed the model starts with and selects
            // the matching combo box entry.
            MyModel_ElevationSpeedChanged(this, EventArgs.Empty);

            // In the designer the constructor stops here, after the binding and speed setup above,
            // so no options, units or language are read.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject())) { return; }


            MyModel.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;

            DisplayOptionsManagement.GetInstance.ElevationUnitChanged += GetInstance_ElevationUnitChanged;
            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation)).ValueChanged += StepAcceleration_ValueChanged;
            // The maximum elevation option drives both limits, and running the handler once sets
            // the initial range.
            StepAcceleration_ValueChanged(this, new EventArgs());
            UnitText.Text = MCU_VI.Logic.BaseUnits.ElevationValue.GetCurrentUnitString();

            // The number of decimal places comes from an option, and StepSpeed_ValueChanged
            // refreshes it when that option changes.
            MyModel.DecimalDigits = MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308);
            MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308, typeof(OptionInt)).ValueChanged += StepSpeed_ValueChanged;

            DisplayOptionsManagement.GetInstance.LanguageChanged += GetInstance_LanguageChanged;
            GetInstance_LanguageChanged(this, new EventArgs());


            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection))).ValueChanged += StepElevation_ValueChanged;
            // Visibility of the speed selector is evaluated now, and again when the elevator type
            // or the active MSR instance changes.
            StepElevation_ValueChanged(this, EventArgs.Empty);

            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
        }

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            StepElevation_ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Snaps the model's speed up to the nearest of 0.25, 0.5, 0.75 and 1, and selects the
        /// combo box entry with the same index; null becomes 0.5 at index 1. For example, 0.6 fails
        /// the 0.25 and 0.5 tests, passes the 0.75 test and becomes 0.75 at index 2. Zero or
        /// negative values become 0.25, and anything above 0.75, including values over 1, becomes
        /// 1.
        /// </summary>
        private void MyModel_ElevationSpeedChanged(object sender, EventArgs e)
        {
            if (!MyModel.ElevationSpeed.HasValue)
            {
                MyModel.ElevationSpeed = 0.5d;
                ElevationSpeed.SelectedIndex = 1;
                return;
            }
            if (MyModel.ElevationSpeed <= 0.25)
            {
                ElevationSpeed.SelectedIndex = 0;
                MyModel.ElevationSpeed = 0.25;
                return;
            }
            if (MyModel.ElevationSpeed <= 0.5)
            {
                ElevationSpeed.SelectedIndex = 1;
                MyModel.ElevationSpeed = 0.5;
                return;
            }
            if (MyModel.ElevationSpeed <= 0.75)
            {
                ElevationSpeed.SelectedIndex = 2;
                MyModel.ElevationSpeed = 0.75;
                return;
            }
            else
            {
                ElevationSpeed.SelectedIndex = 3;
                MyModel.ElevationSpeed = 1;
                return;
            }
        }

        private void StepElevation_ValueChanged(object sender, EventArgs e)
        {
            // The handler re-queues itself on the UI thread when raised elsewhere, because it
            // changes a control's visibility.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => StepElevation_ValueChanged(sender, e));
                return;
            }
            // While the simulation instance is active, the speed selector is always shown,
            // whatever the options say.
            if (MCU_VI.Logic.Control.MSRInterface.GetInstance is MSRSimulation)
            {
                ElevationSpeed.Visibility = Visibility.Visible;
                return;
            }
            int beast = OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175);
            // Otherwise the selector is shown only when the elevator type selection is at index 16
            // or the option read into beast is nonzero; in every other case it is collapsed and
            // takes no layout space.
            ElevationSpeed.Visibility = (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection))).SelectedIndex == 16) || (beast != 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("Elevation");
        }

        private void StepSpeed_ValueChanged(object sender, EventArgs e)
        {
            MyModel.DecimalDigits = MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_DecimaldigitsElevation_308);
        }

        /// <summary>
        /// Sets both limits from the configured maximum and minimum elevation, converted to the
        /// current unit; it runs when the maximum elevation option changes.
        /// </summary>
        private void StepAcceleration_ValueChanged(object sender, EventArgs e)
        {
            MyModel.MaxValue = OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit();
            MyModel.MinValue = OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit();
        }
        /// <summary>
        /// A unit change converts both limits and updates the unit label; the value already entered
        /// in the model is not converted here.
        /// </summary>
        private void GetInstance_ElevationUnitChanged(object sender, EventArgs e)
        {
            MyModel.MaxValue = OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit();
            MyModel.MinValue = OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit();
            UnitText.Text = MCU_VI.Logic.BaseUnits.ElevationValue.GetCurrentUnitString();
        }

        public MCU_VI.Logic.BaseUnits.ElevationValue NewElevation
        {
            get
            {
                // With nothing entered, the result is a zero elevation built with the
                // single-argument constructor; otherwise the entered number is tagged with the
                // current display unit, the same unit the limits were converted to.
                if (!MyModel.CurrentValue.HasValue) { return new ElevationValue(0d); }
                return new ElevationValue(MyModel.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
            }
            set
            {
                // Null clears the model's value; any other elevation is converted to the current
                // display unit before it is stored, so the digits shown match UnitText.
                if (value == null)
                {
                    MyModel.SetValue(null);
                    return;
                }
                MyModel.SetValue(value.GetValueForCurrentUnit());
            }
        }
        /// <summary>
        /// Passes the speed straight to and from the model; this property does no snapping itself.
        /// </summary>
        public double? NewElevationSpeed
        {
            get
            {
                return MyModel.ElevationSpeed;
            }
            set
            {
                MyModel.ElevationSpeed = value;
            }
        }
        /// <summary>
        /// Update UI if model changes
        /// </summary>
        private void MyModel_ValueIsCorrectChanged(object sender, EventArgs e)
        {
            // The handler re-queues itself on the UI dispatcher when called from another thread,
            // because the foreground brush may only be set there.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => MyModel_ValueIsCorrectChanged(sender, e));
                return;
            }
            //Refresh UI
            MyValueText.Foreground = MyModel.ValueIsCorrect ? MyModel.BrushOK : MyModel.BrushWrong;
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
                // Activating the step calls SetInitValue on the model; deactivating it only
                // restores the inactive border.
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

        public event EventHandler ElevationValueChanged;

        /// <summary>
        /// Handles what to do when key of the step is clicked
        /// </summary>
        /// <param name="s">Key value of the pressed key</param>
        public void NewKey(string s)
        {
            MyModel.NewInputKey(s);
            // The event is raised after every key, whatever the model did with it.
            ElevationValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Maps combo box indexes 0 to 3 to speeds 0.25, 0.5, 0.75 and 1, the inverse of
        /// MyModel_ElevationSpeedChanged. Any other index, such as -1 when nothing is selected,
        /// leaves the speed unchanged, but ElevationValueChanged is still raised.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (ElevationSpeed.SelectedIndex)
            {
                case 0:
                    MyModel.ElevationSpeed = 0.25d;
                    break;
                case 1:
                    MyModel.ElevationSpeed = 0.5d;
                    break;
                case 2:
                    MyModel.ElevationSpeed = 0.75d;
                    break;
                case 3:
                    MyModel.ElevationSpeed = 1d;
                    break;
                default:
                    break;
            }
            ElevationValueChanged?.Invoke(this, new EventArgs());
        }
    }
}
