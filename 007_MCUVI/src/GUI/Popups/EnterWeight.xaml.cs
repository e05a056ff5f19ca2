/*
 * Lets the user enter a weight and pick a sex, with an embedded numeric-entry control (MyBase)
 * doing the value editing. This class forwards press, release and key input to that control and
 * re-raises its Apply and AbortInput events as its own. It adds three sex buttons whose styles
 * show the current choice. Reset reloads the limits, the unit and the stored user data from
 * DisplayOptionsManagement; it runs in the constructor and again after each language change.
 * Kilogram values for the limit and the default are converted into the current weight unit before
 * display.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaktionslogik für EnterWeight.xaml
    /// </summary>
    public sealed partial class EnterWeight : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised with this dialog as sender when the embedded control reports Apply.
        /// </summary>
        public event EventHandler<EventArgs> Apply;

        /// <summary>
        /// Raised with this dialog as sender when the embedded control reports AbortInput.
        /// </summary>
        public event EventHandler<EventArgs> AbortInput;

        /// <summary>
        /// Set by a button release in Release or by SetSex, which Reset calls with the stored
        /// user's sex.
        /// </summary>
        public DisplayOptionsManagement.UserData.Sex SelectedSex;

        public double CurrentWeight
        {
            get
            {
                // The value is in the display unit chosen in Reset, not necessarily kilograms.
                return MyBase.CurrentValue.Value;               
            }
        }

        public EnterWeight()
        {
            InitializeComponent();           
            MyBase.AbortInput += MyBase_AbortInput;

            // Allows one decimal place, so an entry such as 72.5 is possible.
            MyBase.DecimalDigits = 1;
            MyBase.Apply += MyBase_Apply;
            

            Reset();

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Calling the handler directly fills all texts and limits once before any language
            // change occurs.
            this.HandleLanguageChanged(this, new EventArgs());
        }

        private void MyBase_ValueIsCorrectChanged(object sender, EventArgs e)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {  
            // These subscriptions are made here, so they already take effect through the
            // constructor's direct call.
            this.MyBase.ValueIsCorrectChanged += MyBase_ValueIsCorrectChanged;
            DisplayOptionsManagement.GetInstance.WeightUnitChanged += DisplayOptions_WeightUnitChanged;
            this.ManText.Text = GuiHelper.GetString("Male");
            this.FemaleText.Text = GuiHelper.GetString("Female");
            this.Sex.Text = GuiHelper.GetString("Sex");
            MyBase.HeaderString = GuiHelper.GetString("EnterWeightText");
            DiversText.Text = GuiHelper.GetString("divers");
            // Reset rebuilds the limit label with the newly translated text and also restores the
            // value and sex from the stored user data.
            this.Reset();
        }

      

        private void DisplayOptions_WeightUnitChanged(object sender, EventArgs e)
        {
            // The MaxValue of the default-weight option is taken as kilograms, converted to the
            // current unit and shown without decimals (N0) as the weight limit.
            var minweight = ((Logic.Service.OptionDouble)Logic.Service.OptionsManagement.GetInstance.GetOption(Logic.Service.OptionsManagement.AvailableOptions.Basic_DefaultWeight_205, typeof(Logic.Service.OptionDouble))).MaxValue;
                MaxWeightLimit.Text = GuiHelper.GetString("WeightLimit") + ": " + Logic.BaseUnits.WeightValue.GetValue(minweight,Logic.BaseUnits.WeightValue.WeightUnitEnum.kg, DisplayOptionsManagement.GetInstance.CurrentWeightUnit).ToString("N0") + " " + Logic.BaseUnits.WeightValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
        }

        private void MyBase_Apply(object sender, EventArgs e)
        {
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Weight entered!");
            if (this.Apply != null)
                this.Apply(this, new EventArgs());
        }

        private void MyBase_AbortInput(object sender, EventArgs e)
        {
            if (this.AbortInput != null)
                this.AbortInput(this, new EventArgs());
        }

        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er)
        {
            
        }

        public void Press(Point p)
        {
            this.MyBase.Press(p);
        }

        public void Release(Point p)
        {
            // A release on one of the three buttons activates it and deactivates the other two; a
            // release elsewhere keeps the current choice.
            if (GuiHelper.IsPointInControl(p, Man))
            {
                Man.Style = (Style)this.Resources["sActive"];
                Woman.Style = (Style)this.Resources["sInactive"];
                Divers.Style = (Style)this.Resources["sInactive"];
                SelectedSex = DisplayOptionsManagement.UserData.Sex.Male;
            }
            else if (GuiHelper.IsPointInControl(p, Woman))
            {
                Woman.Style = (Style)this.Resources["sActive"];
                Man.Style = (Style)this.Resources["sInactive"];
                Divers.Style = (Style)this.Resources["sInactive"];
                SelectedSex = DisplayOptionsManagement.UserData.Sex.Female;
            }
            else if (GuiHelper.IsPointInControl(p, Divers))
            {
                Woman.Style = (Style)this.Resources["sInactive"];
                Man.Style = (Style)this.Resources["sInactive"];
                Divers.Style = (Style)this.Resources["sActive"];
                SelectedSex = DisplayOptionsManagement.UserData.Sex.Diverse;
            }

            // The release is passed on in every case, so the embedded control's own buttons still
            // respond.
            this.MyBase.Release(p);
        }

        /// <summary>
        /// Applies the same styling as Release, but from a given value rather than a touch point.
        /// </summary>
        private void SetSex(DisplayOptionsManagement.UserData.Sex sex)
        {
            Man.Style = (sex == DisplayOptionsManagement.UserData.Sex.Male) ? (Style)this.Resources["sActive"] : (Style)this.Resources["sInactive"];
            Woman.Style = (sex == DisplayOptionsManagement.UserData.Sex.Female) ? (Style)this.Resources["sActive"] : (Style)this.Resources["sInactive"];
            Divers.Style = (sex == DisplayOptionsManagement.UserData.Sex.Diverse) ? (Style)this.Resources["sActive"] : (Style)this.Resources["sInactive"];
            SelectedSex = sex;
        }

        public void Reset()
        {
            var minweight = ((Logic.Service.OptionDouble)Logic.Service.OptionsManagement.GetInstance.GetOption(Logic.Service.OptionsManagement.AvailableOptions.Basic_DefaultWeight_205, typeof(Logic.Service.OptionDouble))).MaxValue;
            MaxWeightLimit.Text = GuiHelper.GetString("WeightLimit") + ": " + Logic.BaseUnits.WeightValue.GetValue(minweight, Logic.BaseUnits.WeightValue.WeightUnitEnum.kg, DisplayOptionsManagement.GetInstance.CurrentWeightUnit).ToString("N0") + " " + Logic.BaseUnits.WeightValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
            // The upper bound is 300 kg expressed as a number in the current unit.
            MyBase.MaxValue = WeightValue.GetValue(300, WeightValue.WeightUnitEnum.kg, DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
            // The lower bound, 15 or 8, is used as given, with no unit conversion.
            MyBase.MinValue = Logic.Service.OptionsManagement.IsLadderErgometer ? 15 : 8;
            MyBase.UnitString = Logic.BaseUnits.WeightValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
            // Starts the entry from the stored user's weight, converted to the current unit.
            MyBase.SetValue(DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(DisplayOptionsManagement.GetInstance.CurrentWeightUnit));
            SetSex(DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex);
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            // Only the key is forwarded; the isDown flag is not passed on.
            MyBase.KeyboardInput(key);
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
