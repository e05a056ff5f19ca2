/*
 * Turns an inner numeric entry control, MyBase, into a heart rate dialog with three mode buttons:
 * cardio target, activate maximum and deactivate maximum. MyBase's Apply and AbortInput events are
 * re-raised with this control as sender, and the entry range is fixed to 40–240. Touch input
 * arrives through Press and Release, and Release checks the mode buttons before forwarding
 * anything to MyBase. Reset returns to Cardio mode and seeds the value from the current heart-rate
 * profile step, or else from the previous entry. After Apply, listeners read CurrentAction,
 * NewHeartRate and MaxSpeed.
 */
namespace MCU_VI.GUI.Popups
{
    using System;
    using MCU_VI.GUI.Common;
    using System.Windows.Input;
    using MCU_VI.Logic.BaseUnits;
    using System.Windows;

    /// <summary>
    /// Window to enter a new heart rate
    /// </summary>
    public sealed partial class EnterHeartRate : System.Windows.Controls.UserControl, MCU_VI.GUI.IGuiDialog
    {
        public enum HeartRateParameter
        {
            Cardio,
            ActivateMaxHeartRate,
            DeactivateMaxHeartRate
        }

        /// <summary>
        /// Tells Apply listeners which mode the entry is for; only Release and Reset change it.
        /// </summary>
        public HeartRateParameter CurrentAction;
        public event EventHandler<EventArgs> Apply;
        public event EventHandler<EventArgs> AbortInput;

        public EnterHeartRate()
        {
            InitializeComponent();
            this.MyBase.AbortInput += MyBase_AbortInput;
            this.MyBase.Apply += MyBase_Apply;
            this.MyBase.MinValue = 40;
            this.MyBase.MaxValue = 240;
            Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Called once here so the texts are set at construction, not only after the first
            // language change.
            HandleLanguageChanged(this, new EventArgs());
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // The range is reapplied on every language change as well as in the constructor.
            this.MyBase.MinValue = 40;
            this.MyBase.MaxValue = 240;
            this.ChangeToCardioMode.Text = GuiHelper.GetString("ChangeToCardioMode");
            this.DefineMaxHeartRate.Text = GuiHelper.GetString("DefineMaxHeartRate");
            this.DeactivateMaxHeartRate.Text = GuiHelper.GetString("DeactivateMaxHeartRate");
        }

        public uint? NewHeartRate
        {
            get
            {
                // Null means nothing has been entered in MyBase yet.
                if (!this.MyBase.CurrentValue.HasValue)
                {
                    return null;
                }
                else
                {
                    return ((uint?)this.MyBase.CurrentValue);
                }
            }
        }

        public Logic.BaseUnits.SpeedValue MaxSpeed
        {
            get
            {
                return this.MyBase.CurrentMaxSpeed;
            }
        }

        /// <summary>
        /// Re-raised so listeners get this dialog, not MyBase, as the sender.
        /// </summary>
        private void MyBase_Apply(object sender, EventArgs e)
        {
            if (this.Apply != null)
            {
                this.Apply(this, new EventArgs());
            }
        }

        private void MyBase_AbortInput(object sender, EventArgs e)
        {
            if (this.AbortInput != null)
            {
                this.AbortInput(this, new EventArgs());
            }
        }

        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }

        public void Press(System.Windows.Point p)
        {
            this.MyBase.Press(p);
        }

        /// <summary>
        /// Hit tests run in the order Cardio, MaxActive, MaxDeactive and the first hit wins; only a
        /// release outside all three goes to MyBase, while Press always goes to MyBase.
        /// </summary>
        public void Release(System.Windows.Point p)
        {
            if (GuiHelper.IsPointInControl(p, this.Cardio, false))
            {
                this.Cardio.Style = (Style)this.Resources["sActive"];
                this.MaxActive.Style = (Style)this.Resources["sInactive"];
                this.MaxDeactive.Style = (Style)this.Resources["sInactive"];
                this.CurrentAction = HeartRateParameter.Cardio;
                this.MyBase.HeaderString = GuiHelper.GetString("EnterNewTargetHeartRate");
            }
            else
            {
                if (GuiHelper.IsPointInControl(p, this.MaxActive, false))
                {
                    this.MaxActive.Style = (Style)this.Resources["sActive"];
                    this.Cardio.Style = (Style)this.Resources["sInactive"];
                    this.MaxDeactive.Style = (Style)this.Resources["sInactive"];
                    this.CurrentAction = HeartRateParameter.ActivateMaxHeartRate;
                    this.MyBase.HeaderString = GuiHelper.GetString("EnterNewMaxHeartRate");
                }
                else
                {
                    if (GuiHelper.IsPointInControl(p, this.MaxDeactive, false))
                    {
                        this.MaxDeactive.Style = (Style)this.Resources["sActive"];
                        this.MaxActive.Style = (Style)this.Resources["sInactive"];
                        this.Cardio.Style = (Style)this.Resources["sInactive"];
                        this.CurrentAction = HeartRateParameter.DeactivateMaxHeartRate;
                        this.MyBase.HeaderString = GuiHelper.GetString("ResetMaxHeartRate");
                        // Deactivation needs no number, so Apply is raised at once; NewHeartRate
                        // is then whatever MyBase currently holds.
                        if (this.Apply != null)
                        {
                            this.Apply(this, new EventArgs());
                        }
                    }
                    else
                    {
                        this.MyBase.Release(p);
                    }
                }
            }
        }

        public void Reset()
        {
            this.Cardio.Style = (Style)this.Resources["sActive"];
            this.MaxActive.Style = (Style)this.Resources["sInactive"];
            this.MaxDeactive.Style = (Style)this.Resources["sInactive"];
            this.CurrentAction = HeartRateParameter.Cardio;
            // Captured before MyBase.Reset so the previous entry can be put back afterwards.
            var oldHeartRate = this.MyBase.CurrentValue;
            this.MyBase.HeaderString = GuiHelper.GetString("EnterNewTargetHeartRate");

            this.MyBase.Reset();
            // Unlike the heart rate, the max speed is read after MyBase.Reset.
            var oldMaxSpeed = this.MyBase.CurrentMaxSpeed;
            var step = MCU_VI.Logic.Control.RMControl.GetInstance.CurrentProfileStep;
            if (step != null)
            {
                if (step is Logic.Control.RMProfileStepHeartRate)
                {
                    // Seeds the value with the midpoint of the step's range, e.g. min 120 and max
                    // 150 give 135; the return skips restoring the old values.
                    this.MyBase.SetValue((((Logic.Control.RMProfileStepHeartRate)step).MaxHeartRate + ((Logic.Control.RMProfileStepHeartRate)step).MinHeartRate) / 2);
                    this.MyBase.SetMaxSpeed(((Logic.Control.RMProfileStepHeartRate)step).MaxSpeedValue.Copy());
                    return;
                }
            }

            // Fallback when there is no heart-rate step; with no earlier value, MyBase stays as
            // its Reset left it.
            if (oldHeartRate != null)
            {

                this.MyBase.SetValue(oldHeartRate.Value);
                // The max speed is restored only together with a restored heart rate.
                if (oldMaxSpeed != null)
                    this.MyBase.SetMaxSpeed(oldMaxSpeed);
            }
        }

        internal void KeyboardInput(Key key)
        {
        }

        /// <summary>
        /// Key presses are ignored; input comes only through Press and Release.
        /// </summary>
        void IGuiDialog.KeyboardInput(Key key, bool isDown)
        {
        }

        /// <summary>
        /// Returning false leaves the back action to the caller.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
