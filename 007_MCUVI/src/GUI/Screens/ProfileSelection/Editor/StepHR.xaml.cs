/*
 * Lets the user enter a heart-rate target for a profile step as a whole number from 1 to 230, one
 * key at a time. Each key goes through NewKey to a StepParameterModel, and a binding on
 * CurrentValueString shows the model's text. The owner sets IsActive to highlight the step and
 * re-initialise the model, listens to HRValueChanged and reads NewHR. Its keyboard and pointer
 * members from the implemented interfaces do nothing, and DoGUIBack always returns false.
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
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Screens.ProfileSelection.Editor
{
    /// <summary>
    /// Interaction logic for StepHR.xaml
    /// </summary>
    public partial class StepHR : UserControl, IGuiDialog, IBaseInput
    {
        private bool MyIsActive = false;

        /// <summary>
        /// Fully opaque colour (alpha 255) for the border while the step is not selected.
        /// </summary>
        private System.Windows.Media.SolidColorBrush BrushInactive = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 218, 225, 230));

        private StepParameterModel MyModel = new StepParameterModel();

        public StepHR()
        {
            this.InitializeComponent();

            MyModel.CurrentModelType = StepParameterModel.ModelType.HR;

            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            binding.Path = new PropertyPath("CurrentValueString");
            // The designer check comes after the binding path is set but before its source, so in
            // the designer the value text stays unbound and the header is not translated.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject())) { return; }
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(HandleLanguageChanged);
            HandleLanguageChanged(this, new EventArgs());

            binding.Source = MyModel;
            MyValueText.SetBinding(TextBlock.TextProperty, binding);
            MyModel.ValueIsCorrectChanged += MyModel_ValueIsCorrectChanged;
            // The range is a fixed 1 to 230 in whole numbers, not read from options; Reset
            // restores these same limits.
            MyModel.DecimalDigits = 0;
            MyModel.MinValue = 1;
            MyModel.MaxValue = 230;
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

        /// <summary>
        /// External key changes are ignored; input arrives only through NewKey.
        /// </summary>
        public void ExternalKeysChanged(MCU_VI.Logic.Control.KeyboardKeyChangedEventArgs er)
        {

        }

        public int NewHR
        {
            get
            {
                // With nothing entered, the getter returns 140; otherwise the value is cast to
                // int, which drops any fraction.
                if (!MyModel.CurrentValue.HasValue) { return 140; }
                return (int)MyModel.CurrentValue.Value;
            }
            set
            {
                MyModel.SetValue(value);
            }
        }

        public event EventHandler HRValueChanged;



        /// <summary>
        /// Handles what to do when key of the step is clicked
        /// </summary>
        /// <param name="s">Key value of the pressed key</param>
        public void NewKey(string s)
        {
            // As in the other step inputs, CurrentValueString is not cleared before the key is
            // passed to the model.
            MyModel.NewInputKey(s);
            // The event is raised after every key, whatever the model did with it.
            HRValueChanged?.Invoke(this, new EventArgs());
        }
        #region ISpeed
        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        { }
        public void Press(System.Windows.Point p)
        { }

        public void Release(System.Windows.Point p)
        { }

        /// <summary>
        /// Reset restores only the limits; the entered value and the active state stay as they are.
        /// </summary>
        public void Reset()
        {
            MyModel.MinValue = 1;
            MyModel.MaxValue = 230;
        }
        #endregion
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("HeartRate");
        }
        /// <summary>
        /// Always returns false and changes no state.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }

    }

}
