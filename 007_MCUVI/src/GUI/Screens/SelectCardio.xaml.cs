/*
 * Lets the user set up a heart-rate-controlled cardio session on a touch screen: age, target heart
 * rate, and either maximum and start speed (treadmill) or power (bicycle ergometer). Press picks a
 * value and direction, steps it once and starts a repeat timer that speeds up while the button is
 * held; Release stops the timer and otherwise routes the tap to the info panel, the numeric entry
 * overlay, or the start, abort and HR-source events. Values typed into the overlay come back
 * through EnterNewValue_Apply, which clamps them much like the timer handler does. Reset fills the
 * fields either from a running heart-rate profile step or from stored options. GetCurrentProfile
 * packs the values into one open-ended step whose heart-rate band is the target plus and minus a
 * configured range.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;

namespace MCU_VI.GUI.Screens
{
    public sealed partial class SelectCardio : System.Windows.Controls.UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised on release of the Start hardware key and on a touch release over the Start
        /// control.
        /// </summary>
        public event EventHandler StartCardio;
        /// <summary>
        /// Raised on release of the Stop hardware key and on a touch release over the Abort
        /// control.
        /// </summary>
        public event EventHandler AbortCardio;
        /// <summary>
        /// Raised only from Release, when the tap lands on the SelectHR control.
        /// </summary>
        public event EventHandler ShowHRSelection;

        /// <summary>
        /// Set in Release when the entry overlay is opened, and read in EnterNewValue_Apply to
        /// decide which field receives the entered number.
        /// </summary>
        private EnterNewValueMode CurrentChangeMode;
        /// <summary>
        /// Direction for the held arrow button: true steps the value down, false steps it up; set
        /// by Press before the first tick.
        /// </summary>
        private bool isDown;
        /// <summary>
        /// The value the held arrow button changes, set by Press and read on every timer tick.
        /// </summary>
        private Parameter CurrentParameter;
        /// <summary>
        /// Ticks since the last Release, including the direct call made from Press; the thresholds
        /// 5, 10 and 20 in the tick handler shorten the repeat interval.
        /// </summary>
        private int CountCurrentScale;
        private DispatcherTimer MyScaleTimer = new DispatcherTimer();
        /// <summary>
        /// Default age; Reset also returns to 35 when no heart-rate profile is running, giving a
        /// target of 180 - 35 = 145 on a treadmill or 165 - 35 = 130 on a bicycle.
        /// </summary>
        private int CurrentAge = 35;
        private SpeedValue CurrentMaxSpeed = new SpeedValue(10d, SpeedValue.UnitType.kmh);
        private SpeedValue CurrentStartSpeed = new SpeedValue(5d, SpeedValue.UnitType.kmh);
        private uint CurrentTargetHeartRate = 140;
        /// <summary>
        /// Power in watts for the bicycle variant, stepped by 5 with a floor of 5.
        /// </summary>
        private int CurrentPower = 50;
        /// <summary>
        /// Repeat interval in milliseconds; starts at 200, is lowered by the tick handler and put
        /// back to 200 on every Release.
        /// </summary>
        private int ScaleInterval = 200;

        /// <summary>
        /// Creates the object
        /// </summary>
        public SelectCardio()
        {
            // Must run first, because every named control used below is created by the XAML
            // initialisation.
            this.InitializeComponent();

            // The info panel's Done button only hides the panel; no values change.
            this.MyCardioInfo.Done += new EventHandler(this.MyCardioInfo_Done);

            this.EnterNewValue.Apply += new EventHandler<EventArgs>(this.EnterNewValue_Apply);
            this.EnterNewValue.AbortInput += new EventHandler<EventArgs>(this.EnterNewValue_AbortInput);

            // The interval is set before any Start, so the first repeat after a press comes 200 ms
            // after the immediate tick.
            this.MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, this.ScaleInterval);
            this.MyScaleTimer.Tick += new EventHandler(this.MyScaleTimer_Tick);

            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(this.HandleLanguageChanged);
            DisplayOptionsManagement.GetInstance.SpeedUnitChanged += new EventHandler<EventArgs>(this.GetInstance_SpeedUnitChanged);

            // Fills all label texts once at construction instead of waiting for the first language
            // change.
            this.HandleLanguageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Occurs when the Done Button is pressed.
        /// </summary>
        private void MyCardioInfo_Done(object sender, EventArgs e)
        {
            this.ShowInfo.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Occurs when input of new value is cancelled.
        /// </summary>
        private void EnterNewValue_AbortInput(object sender, EventArgs e)
        {
            this.EnterNewValue.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Occurs when a new value has been entered.
        /// </summary>
        private void EnterNewValue_Apply(object sender, EventArgs e)
        {
            // The mode was chosen in Release when the overlay opened, so the entered number is
            // stored in exactly one field.
            switch (this.CurrentChangeMode)
            {
                case EnterNewValueMode.Age:
                    // The cast drops any fraction; Release opens the overlay for age with bounds 1
                    // to 99.
                    this.CurrentAge = (int)this.EnterNewValue.CurrentValue.Value;
                    // Setting age recomputes the target from MaxHR, overwriting any target chosen
                    // before. Example: treadmill, age 40 gives 180 - 40 = 140; bicycle, age 40
                    // gives 165 - 40 = 125.
                    this.CurrentTargetHeartRate = this.MaxHR - (uint)this.CurrentAge;

                    if (this.CurrentTargetHeartRate < 50)
                        this.CurrentTargetHeartRate = 50;

                    this.TargetHeartRateValue.Text = this.CurrentTargetHeartRate.ToString();
                    this.AgeValue.Text = this.CurrentAge.ToString();
                    break;

                case EnterNewValueMode.startSpeed:
                    // The typed number is taken as being in the current display unit.
                    this.CurrentStartSpeed = new SpeedValue(this.EnterNewValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);

                    // Compared in the display unit against the global minimum and maximum speed;
                    // out-of-range input is replaced by the bound itself.
                    if (this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) < OptionsManagement.GetInstance.MinSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                        this.CurrentStartSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();

                    if (this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > OptionsManagement.GetInstance.MaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                        this.CurrentStartSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();


                    // Shown with one decimal in the display unit.
                    this.TargetStartSpeedValue.Text = this.CurrentStartSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
                    break;

                case EnterNewValueMode.maxSpeed:
                    this.CurrentMaxSpeed = new SpeedValue(this.EnterNewValue.CurrentValue.Value, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);

                    if (this.CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) < OptionsManagement.GetInstance.MinSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                        this.CurrentMaxSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();

                    if (this.CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > OptionsManagement.GetInstance.MaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                        this.CurrentMaxSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();

                    // Keeps start speed at or below max speed. Example: start 8 and a new max of 6
                    // sets start to 6 and refreshes the start label as well.
                    if(this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > this.CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                    {
                        this.CurrentStartSpeed = this.CurrentMaxSpeed.Copy();
                        this.TargetStartSpeedValue.Text = this.CurrentStartSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
                    }

                    this.MaxSpeedValue.Text = this.CurrentMaxSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);

                    break;

                case EnterNewValueMode.hr:
                    // Clamped to 50 at the bottom and to the display options' MaxHeartRate at the
                    // top, the same bounds the overlay was opened with.
                    this.CurrentTargetHeartRate = (uint)this.EnterNewValue.CurrentValue.Value;

                    if (this.CurrentTargetHeartRate < 50)
                        this.CurrentTargetHeartRate = 50;

                    if (this.CurrentTargetHeartRate > DisplayOptionsManagement.GetInstance.MaxHeartRate)
                        this.CurrentTargetHeartRate = (uint)DisplayOptionsManagement.GetInstance.MaxHeartRate;

                    this.TargetHeartRateValue.Text = this.CurrentTargetHeartRate.ToString();
                    break;
            }

            // The overlay is hidden after every mode, including a mode that matches no case.
            this.EnterNewValue.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Occurs when the speed unit has changed.
        /// </summary>
        private void GetInstance_SpeedUnitChanged(object sender, EventArgs e)
        {
            // Both speeds are rebuilt from their values read for the current unit and tagged with
            // the newly selected display unit.
            this.CurrentStartSpeed = new SpeedValue(this.CurrentStartSpeed.GetValueForCurrentUnit(), DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            this.CurrentMaxSpeed = new SpeedValue(this.CurrentMaxSpeed.GetValueForCurrentUnit(), DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);

            this.StartSpeedUnitText.Text = this.StartSpeedUnitText.Text = SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
        }

        /// <summary>
        /// Sets the text boes according to the selected language
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // On a bicycle the max-speed row edits power, so its label shows the start-power text
            // instead.
            if (OptionsManagement.IsBicycleErgometer)
                this.SelectCardioMaxSpeed.Text = GuiHelper.GetString("SelectCardioStartPower");
            else
                this.SelectCardioMaxSpeed.Text = GuiHelper.GetString("SelectCardioMaxSpeed");

            this.SelectCardioAge.Text = GuiHelper.GetString("SelectCardioAge");
            this.SelectHRText.Text = GuiHelper.GetString("SelectHRSource");
            this.SelectCardioTargetHR.Text = GuiHelper.GetString("SelectCardioTargetHR");
            this.AbortText.Text = GuiHelper.GetString("Abort");
            this.StartText.Text = GuiHelper.GetString("StartProfile");
            this.Years.Text = GuiHelper.GetString("Years");
            this.SelectCardioTargetStartSpeed.Text = GuiHelper.GetString("SelectCardioTargetStartSpeed");
            this.SelectCardioMaxSpeedWarning.Text = GuiHelper.GetString("SelectCardioMaxSpeedWarning");
            this.TargetHeartRateWarning.Text = GuiHelper.GetString("TargetHeartRateWarning");

            // The max-speed warning is only collapsed here, for non-treadmill machines; this
            // method never makes it visible.
            if (OptionsManagement.IsTreadmill == false)
                this.SelectCardioMaxSpeedWarning.Visibility = System.Windows.Visibility.Collapsed;
        }
        #region Support functions

        /// <summary>
        /// Gets the maximum HR for the current ErgometerType
        /// </summary>
        private uint MaxHR
        {
            get
            {
                // Base for the age formula in the tick handler, Apply and Reset: target = MaxHR -
                // age, with a floor of 50.
                if (OptionsManagement.IsBicycleErgometer)
                    return 165;
                else
                    return 180;
            }
        }

        /// <summary>
        /// Responsible for the scaling of the up/down buttons.
        /// </summary>
        private void MyScaleTimer_Tick(object sender, object e)
        {
            // Speeds up the repeat while a button is held: ticks 1 to 4 run 200 ms apart, from
            // tick 5 150 ms, from tick 10 100 ms and from tick 20 75 ms. The new interval takes
            // effect on the running timer.
            this.CountCurrentScale++;
            if (this.CountCurrentScale == 5)
            {
                this.ScaleInterval = 150;
                this.MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, this.ScaleInterval);
            }
            else if (this.CountCurrentScale == 10)
            {
                this.ScaleInterval = 100;
                this.MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, this.ScaleInterval);
            }
            else if (this.CountCurrentScale == 20)
            {
                this.ScaleInterval = 75;
                this.MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, this.ScaleInterval);
            }

            // isDown is true for the down arrows, so this branch only decreases values.
            if (this.isDown)
            {
                switch (this.CurrentParameter)
                {
                    case Parameter.Age:
                        // Age has a floor of 1, and each step recomputes the target heart rate
                        // from it.
                        this.CurrentAge--;

                        if (this.CurrentAge < 1)
                            this.CurrentAge = 1;

                        this.AgeValue.Text = this.CurrentAge.ToString();
                        this.CurrentTargetHeartRate = this.MaxHR - (uint)this.CurrentAge;

                        if (this.CurrentTargetHeartRate < 50)
                            this.CurrentTargetHeartRate = 50;

                        this.TargetHeartRateValue.Text = this.CurrentTargetHeartRate.ToString();
                        break;

                    case Parameter.StartSpeed:
                        // Lowers start speed by 0.1; the call to SpeedValue.GetValue gets the
                        // display unit and the speed's own unit, and SetValue changes the existing
                        // instance.
                        this.CurrentStartSpeed.SetValue(this.CurrentStartSpeed.Value - SpeedValue.GetValue(0.1, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, this.CurrentStartSpeed.Unit));

                        // After the step the value is clamped to the global minimum and maximum;
                        // lowering start speed never needs a check against max speed.
                        if (this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) < OptionsManagement.GetInstance.MinSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                            this.CurrentStartSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();
                        
                        if (this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > OptionsManagement.GetInstance.MaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                            this.CurrentStartSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();

                        this.TargetStartSpeedValue.Text = this.CurrentStartSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
                        break;

                    case Parameter.HeartRate:
                        // Floor of 50 after the decrement: stepping down from 50 gives 49, which
                        // is set back to 50.
                        this.CurrentTargetHeartRate--;

                        if (this.CurrentTargetHeartRate < 50)
                            this.CurrentTargetHeartRate = 50;
                        
                        this.TargetHeartRateValue.Text = this.CurrentTargetHeartRate.ToString();
                        break;

                    case Parameter.Power:
                        // Power drops by 5 W and never goes below 5 W; there is no upper check on
                        // the way down.
                        this.CurrentPower -= 5;

                        if (this.CurrentPower < 5)
                            this.CurrentPower = 5;

                        // Power is written into the max-speed field because on a bicycle that row
                        // shows watts (Reset sets its unit text to "W").
                        this.MaxSpeedValue.Text = this.CurrentPower.ToString();
                        break;

                    case Parameter.Speed:
                        // Lowering max speed drags start speed down with it, so start never ends
                        // up above max.
                        this.CurrentMaxSpeed.SetValue(this.CurrentMaxSpeed.Value - SpeedValue.GetValue(0.1, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, this.CurrentMaxSpeed.Unit));

                        if (this.CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) < OptionsManagement.GetInstance.MinSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                            this.CurrentMaxSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();

                        if (this.CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > OptionsManagement.GetInstance.MaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                            this.CurrentMaxSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();

                        if (this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > this.CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                        {
                            this.CurrentStartSpeed = this.CurrentMaxSpeed.Copy();
                            this.TargetStartSpeedValue.Text = this.CurrentStartSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
                        }

                        this.MaxSpeedValue.Text = this.CurrentMaxSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
                        break;
                }
            }
            else
            {
                switch (this.CurrentParameter)
                {
                    case Parameter.Age:
                        // Ceiling of 99, the same as the overlay's maximum for age; the target is
                        // then recomputed as on the way down.
                        this.CurrentAge++;

                        if (this.CurrentAge > 99)
                            this.CurrentAge = 99;

                        this.AgeValue.Text = this.CurrentAge.ToString();
                        this.CurrentTargetHeartRate = this.MaxHR - (uint)this.CurrentAge;

                        if (this.CurrentTargetHeartRate < 50)
                            this.CurrentTargetHeartRate = 50;

                        this.TargetHeartRateValue.Text = this.CurrentTargetHeartRate.ToString();
                        break;

                    case Parameter.HeartRate:
                        this.CurrentTargetHeartRate++;

                        // Only a ceiling is checked on the way up; the ceiling is the display
                        // options' MaxHeartRate.
                        if (this.CurrentTargetHeartRate > DisplayOptionsManagement.GetInstance.MaxHeartRate)
                            this.CurrentTargetHeartRate = (uint)DisplayOptionsManagement.GetInstance.MaxHeartRate;

                        this.TargetHeartRateValue.Text = this.CurrentTargetHeartRate.ToString();
                        break;

                    case Parameter.Power:
                        this.CurrentPower += 5;

                        // Ceiling is the configured maximum power read in watts. Example: with a
                        // maximum of 400 W, 400 + 5 is set back to 400.
                        if (this.CurrentPower > OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W))
                            this.CurrentPower = (int)OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W);

                        this.MaxSpeedValue.Text = this.CurrentPower.ToString();
                        break;

                    case Parameter.Speed:
                        // Raising max speed checks only the global maximum; start speed is left as
                        // it is.
                        this.CurrentMaxSpeed.SetValue(this.CurrentMaxSpeed.Value + (SpeedValue.GetValue(0.1, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, this.CurrentMaxSpeed.Unit)));

                        if (this.CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > OptionsManagement.GetInstance.MaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                            this.CurrentMaxSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();

                        this.MaxSpeedValue.Text = this.CurrentMaxSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
                        break;

                    case Parameter.StartSpeed:
                        // Start speed is capped at the current max speed first, and only otherwise
                        // at the global maximum. Example: max 10, start 9.95 + 0.1 = 10.05 becomes
                        // 10.
                        this.CurrentStartSpeed.SetValue(this.CurrentStartSpeed.Value + (SpeedValue.GetValue(0.1, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, this.CurrentStartSpeed.Unit)));

                        if (this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) < OptionsManagement.GetInstance.MinSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                            this.CurrentStartSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();
                       
                        if (this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > this.CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                        { 
                            this.CurrentStartSpeed = this.CurrentMaxSpeed.Copy();
                        }
                        else if (this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > OptionsManagement.GetInstance.MaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                        {
                            this.CurrentStartSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();
                        }

                        this.TargetStartSpeedValue.Text = this.CurrentStartSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Receives a KeyChanged event and controls what should happen whit this external input.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            // Acts only on key releases; Start raises StartCardio, Stop raises AbortCardio, and
            // other keys are ignored. One event carrying both releases raises both.
            foreach (KeyboardKeyChangedEventArgs.KeyEvent ks in er.ChangedKeys)
            {
                if (!ks.IsDown)
                {
                    if (ks.Key == KeyboardKey.Start)
                    {
                        if (this.StartCardio != null) this.StartCardio(this, new EventArgs());
                    } 
                    else if (ks.Key == KeyboardKey.Stop)
                    {
                        if (this.AbortCardio != null) this.AbortCardio(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a touch events to the corresponding method.
        /// </summary>
        public void Press(System.Windows.Point p)
        {
            // While the info panel is open, presses do nothing; its own release handling runs from
            // Release.
            if (this.ShowInfo.IsVisible == true)
                return;

            // Presses inside the visible overlay go to the overlay alone; presses outside it fall
            // through to the arrow buttons below.
            if (this.EnterNewValue.IsVisible == true && GuiHelper.IsPointInControl(p, this.EnterNewValue))
            {
                this.EnterNewValue.Press(p);
                return;
            }
            
            // The pattern for every arrow: choose parameter and direction, tick once at once so a
            // short tap changes the value by one step, then start the timer so holding keeps
            // stepping until Release stops it.
            if(GuiHelper.IsPointInControl(p, this.TargeStartSpeedDown) && this.TargeStartSpeedDown.IsVisible == true)
            {
                this.CurrentParameter = Parameter.StartSpeed;
                this.isDown = true;
                this.MyScaleTimer_Tick(this, null);
                this.MyScaleTimer.Start();
            }

            if (GuiHelper.IsPointInControl(p, this.TargetStartSpeedUp) && this.TargetStartSpeedUp.IsVisible == true)
            {
                this.CurrentParameter = Parameter.StartSpeed;
                this.isDown = false;
                this.MyScaleTimer_Tick(this, null);
                this.MyScaleTimer.Start();
            }

            // Only the age arrows are joined by else-if; the other arrow checks are separate ifs.
            if (GuiHelper.IsPointInControl(p, this.AgeDown) && this.AgeDown.IsVisible == true)
            {
                this.CurrentParameter = Parameter.Age;
                this.isDown = true;
                this.MyScaleTimer_Tick(this, null);
                this.MyScaleTimer.Start();
            }
            else if (GuiHelper.IsPointInControl(p, this.AgeUp) && this.AgeUp.IsVisible == true)
            {
                this.CurrentParameter = Parameter.Age;
                this.isDown = false;
                this.MyScaleTimer_Tick(this, null);
                this.MyScaleTimer.Start();
            }

            if (GuiHelper.IsPointInControl(p, this.TargetHeartRateDown) == true && this.TargetHeartRateDown.IsVisible == true)
            {
                this.CurrentParameter = Parameter.HeartRate;
                this.isDown = true;
                this.MyScaleTimer_Tick(this, null);
                this.MyScaleTimer.Start();
            }

            // The same arrow button steps power on a bicycle and max speed on a treadmill.
            if (GuiHelper.IsPointInControl(p, this.MaxSpeedDown) && this.MaxSpeedDown.IsVisible == true)
            {
                if (OptionsManagement.IsBicycleErgometer)
                    this.CurrentParameter = Parameter.Power;
                else
                    this.CurrentParameter = Parameter.Speed;

                this.isDown = true;
                this.MyScaleTimer_Tick(this, null);
                this.MyScaleTimer.Start();
            }

            if (GuiHelper.IsPointInControl(p, this.TargetHeartRateUp) && this.TargetHeartRateUp.IsVisible == true)
            {
                this.CurrentParameter = Parameter.HeartRate;
                this.isDown = false;
                this.MyScaleTimer_Tick(this, null);
                this.MyScaleTimer.Start();
            }

            if (GuiHelper.IsPointInControl(p, this.MaxSpeedUp) && this.MaxSpeedUp.IsVisible == true)
            {
                if (OptionsManagement.IsBicycleErgometer)
                    this.CurrentParameter = Parameter.Power;
                else
                    this.CurrentParameter = Parameter.Speed;

                this.isDown = false;
                this.MyScaleTimer_Tick(this, null);
                this.MyScaleTimer.Start();
            }
        }

        /// <summary>
        /// Returns the currently selected cardio profile
        /// </summary>
        internal BasicProfile GetCurrentProfile()
        {
            // Names are keyed by language code; the profile holds exactly one step.
            Dictionary<string, string> name = new Dictionary<string, string>();
            Dictionary<string, string> description = new Dictionary<string, string>();
            ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();
            name.Add("de", "Cardioprofil");
            name.Add("en", "Cardio profile");
            description.Add("de", "??");
            description.Add("en", "??");

            // Bicycle: one heart-rate step that starts at the chosen power.
            if (OptionsManagement.IsBicycleErgometer)
            {
                PowerValue pv = new PowerValue(this.CurrentPower);

                // A time interval of int.MaxValue makes the step open-ended. The heart-rate band
                // is the target minus and plus the configured cardio range, e.g. target 140 and
                // range 10 give 130 to 150.
                steps.Add(new BEProfileStepHeartRate(new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue), BasicProfileStep.PhaseEnum.Main, false,
                    pv, this.CurrentTargetHeartRate - (uint)OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Basic_CardioRange_218),
                    this.CurrentTargetHeartRate + (uint)OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Basic_CardioRange_218)));
            }
            else
            {
                // sv starts as the same instance as CurrentStartSpeed; clamping only rebinds the
                // local, so the screen's own value is left unchanged.
                SpeedValue sv = this.CurrentStartSpeed;

                if (sv > OptionsManagement.GetInstance.MaxSpeed)
                    sv = OptionsManagement.GetInstance.MaxSpeed.Copy();

                if (sv < OptionsManagement.GetInstance.MinSpeed)
                    sv = OptionsManagement.GetInstance.MinSpeed.Copy();

                // The accelerating level comes from the standard acceleration option, read in
                // level units and cast to int.
                int accLevel = (int)((MCU_VI.Logic.Service.OptionAcceleration)MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption( MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248, typeof(MCU_VI.Logic.Service.OptionAcceleration) )).Value.GetValue(AccelerationValue.AccelerationUnitEnum.Level);

                // Treadmill: one open-ended heart-rate step with the current max speed, the
                // clamped start speed, the standard acceleration, elevation 0 and the same
                // heart-rate band as the bicycle step.
                steps.Add(new RMProfileStepHeartRate(new IntervalType(IntervalType.TypeEnum.Time, int.MaxValue), BasicProfileStep.PhaseEnum.Main, false,
                    this.CurrentMaxSpeed, sv, new AccelerationValue(accLevel, AccelerationValue.AccelerationUnitEnum.Level), new ElevationValue(0), this.CurrentTargetHeartRate - (uint)OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Basic_CardioRange_218),
                    this.CurrentTargetHeartRate + (uint)OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Basic_CardioRange_218)));
            }

            // The profile is marked as the special cardio profile.
            return new BasicProfile(name, description, steps, "Example Fitness", "2017", BasicProfile.SpecialProfile.Cardio);
        }

        /// <summary>
        /// Forwards a release events to the corresponding method.
        /// </summary>
        public void Release(System.Windows.Point p)
        {
            // Every release first stops the repeat and resets the acceleration state, so the next
            // hold starts again at 200 ms and tick count 0.
            this.MyScaleTimer.Stop();
            this.ScaleInterval = 200;
            this.MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, this.ScaleInterval);
            this.CountCurrentScale = 0;

            // While the info panel is open, releases go only to it.
            if (this.ShowInfo.IsVisible == true)
            {
                this.MyCardioInfo.Release(p);
                return;
            }

            if (this.EnterNewValue.IsVisible == true && GuiHelper.IsPointInControl(p, this.EnterNewValue))
            {
                this.EnterNewValue.Release(p);
                return;
            }

            // The info icon initialises the panel before showing it.
            if (GuiHelper.IsPointInControl(p, this.InfoIcon))
            {
                this.MyCardioInfo.Init();
                this.ShowInfo.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            // A tap on the age row opens the entry overlay only when it is not on a visible arrow;
            // arrow releases just return, because Press already changed the value.
            if (GuiHelper.IsPointInControl(p, this.StackAge))
            {
                if ((GuiHelper.IsPointInControl(p, this.AgeDown) && this.AgeDown.IsVisible == true) || 
                    (GuiHelper.IsPointInControl(p, this.AgeUp) && this.AgeUp.IsVisible == true))
                    return;

                this.CurrentChangeMode = EnterNewValueMode.Age;
                this.EnterNewValue.HeaderString = GuiHelper.GetString("EnterAge");
                this.EnterNewValue.UnitString = GuiHelper.GetString("Years");
                this.EnterNewValue.MinValue = 1d;
                this.EnterNewValue.MaxValue = 99d;
                this.EnterNewValue.SetValue(this.CurrentAge);
                // The overlay takes this control's visibility instead of being forced visible.
                this.EnterNewValue.Visibility = this.Visibility;
                return;
            }
            else if (GuiHelper.IsPointInControl(p, this.StackMaxSpeed))
            {
                if ((GuiHelper.IsPointInControl(p, this.MaxSpeedDown) && this.StackMaxSpeed.IsVisible == true) ||
                    (GuiHelper.IsPointInControl(p, this.MaxSpeedUp) && this.MaxSpeedUp.IsVisible == true))
                    return;

                this.CurrentChangeMode = EnterNewValueMode.maxSpeed;
                this.EnterNewValue.HeaderString = GuiHelper.GetString("EnterNewMaxSpeed");
                // Bounds are the global minimum and maximum speed in the current unit, rounded to
                // two decimals.
                this.EnterNewValue.MinValue = Math.Round(OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(), 2);
                this.EnterNewValue.MaxValue = Math.Round(OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit(), 2);

                this.EnterNewValue.UnitString = SpeedValue.GetCurrentUnitString();
                this.EnterNewValue.SetValue(this.CurrentMaxSpeed.GetValueForCurrentUnit());
                this.EnterNewValue.Visibility = this.Visibility;
                return;
            }
            else if(GuiHelper.IsPointInControl(p, this.StartSpeedGrid))
            {
                if ((GuiHelper.IsPointInControl(p, this.TargeStartSpeedDown) && this.TargeStartSpeedDown.IsVisible == true) ||
                    (GuiHelper.IsPointInControl(p, this.TargetStartSpeedUp) && this.TargetStartSpeedUp.IsVisible == true))
                    return;

                this.CurrentChangeMode = EnterNewValueMode.startSpeed;
                this.EnterNewValue.HeaderString = GuiHelper.GetString("EnterNewStartSpeed");
                // The start-speed maximum is the smaller of the global maximum and the current max
                // speed, so the overlay already keeps start at or below max. Example: global 12,
                // current max 8 gives an upper bound of 8.
                this.EnterNewValue.MinValue = OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();

                double max = OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit();
                max = Math.Round(Math.Min(max, this.CurrentMaxSpeed.GetValueForCurrentUnit()), 2);

                this.EnterNewValue.MaxValue = Math.Round(max, 2);

                this.EnterNewValue.UnitString = SpeedValue.GetCurrentUnitString();
                this.EnterNewValue.SetValue(this.CurrentStartSpeed.GetValueForCurrentUnit());
                this.EnterNewValue.Visibility = this.Visibility;
                return;
            }
            else if (GuiHelper.IsPointInControl(p, this.StackHR))
            {
                // Releases on either heart-rate arrow return here, leaving the value as the press
                // set it.
                if (GuiHelper.IsPointInControl(p, this.TargetHeartRateDown) || 
                    GuiHelper.IsPointInControl(p, this.TargetHeartRateUp)) 
                    return;

                this.CurrentChangeMode = EnterNewValueMode.hr;
                this.EnterNewValue.HeaderString = GuiHelper.GetString("EnterNewHRTarget");
                // Same 50 to MaxHeartRate bounds as the clamps in Apply and the tick handler.
                this.EnterNewValue.MinValue = 50;
                this.EnterNewValue.MaxValue = DisplayOptionsManagement.GetInstance.MaxHeartRate;
                this.EnterNewValue.UnitString = "bpm";
                this.EnterNewValue.SetValue(this.CurrentTargetHeartRate);
                this.EnterNewValue.Visibility = this.Visibility;
                return;
            }
            else if (GuiHelper.IsPointInControl(p, this.SelectHR))
            {
                // Raised only when a handler is attached; this branch always returns.
                this.ShowHRSelection?.Invoke(this, EventArgs.Empty);
                return;
            }
            else if (GuiHelper.IsPointInControl(p, this.Start))
            {
                // With no handler attached, nothing happens and the method simply ends.
                if (this.StartCardio != null)
                {
                    this.StartCardio(this, new EventArgs());
                    return;
                }
            }
            else if (GuiHelper.IsPointInControl(p, this.Abort))
            {
                if (this.AbortCardio != null)
                {
                    this.AbortCardio(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Occurs when the GUI is resetted
        /// </summary>
        public void Reset()
        {
            // Reset closes the info panel and, on a bicycle, hides the start-speed row and shows
            // watts as the unit.
            this.ShowInfo.Visibility = System.Windows.Visibility.Collapsed;

            if (OptionsManagement.IsBicycleErgometer)
            {
                this.SelectCardioMaxSpeed.Text = GuiHelper.GetString("SelectCardioStartPower");
                this.UnitSpeed.Text = "W";
                this.StartSpeedGrid.Visibility = System.Windows.Visibility.Collapsed;
            }

            // While a heart-rate step is running, the target becomes the midpoint of its band
            // using integer division, e.g. 131 to 150 gives 140. Age is not reset in this branch
            // and keeps its earlier value.
            if(BasicControl.GetInstance.CurrentProfileState != ProfileState.Stopped && BasicControl.GetInstance.CurrentProfileStep != null && 
                BasicControl.GetInstance.CurrentProfileStep.StepTypeEnum == BasicProfileStep.StepType.HeartRate)
            {
                if (BasicControl.GetInstance.CurrentProfileStep is BEProfileStepHeartRate)
                    this.CurrentTargetHeartRate = (((BEProfileStepHeartRate)BasicControl.GetInstance.CurrentProfileStep).MinHeartRate + ((BEProfileStepHeartRate)BasicControl.GetInstance.CurrentProfileStep).MaxHeartRate) / 2;
                else
                    this.CurrentTargetHeartRate = (((RMProfileStepHeartRate)BasicControl.GetInstance.CurrentProfileStep).MinHeartRate + ((RMProfileStepHeartRate)BasicControl.GetInstance.CurrentProfileStep).MaxHeartRate) / 2;
            }
            else
            {
                // Otherwise age goes back to 35 and the target is derived from MaxHR.
                this.CurrentAge = 35;
                this.CurrentTargetHeartRate = this.MaxHR - (uint)this.CurrentAge;
            }

            this.AgeValue.Text = this.CurrentAge.ToString();
            this.TargetHeartRateValue.Text = this.CurrentTargetHeartRate.ToString();

            if (OptionsManagement.IsBicycleErgometer)
            {
                // Power is reloaded from the start-power option only when the current step is
                // missing or is not a heart-rate step; otherwise the previous CurrentPower stays.
                if (BasicControl.GetInstance.CurrentProfileStep == null ||
                    BasicControl.GetInstance.CurrentProfileStep.StepTypeEnum != BasicProfileStep.StepType.HeartRate)
                    this.CurrentPower = (int)((OptionDouble)OptionsManagement.GetInstance.OptionsOwner[OptionsManagement.AvailableOptions.BE_StartPowerCardio_249]).Value;

                this.MaxSpeedValue.Text = this.CurrentPower.ToString();
            }
            else
            {
                if(BasicControl.GetInstance.CurrentProfileState != ProfileState.Stopped && BasicControl.GetInstance.CurrentProfileStep != null && 
                    BasicControl.GetInstance.CurrentProfileStep.StepTypeEnum == BasicProfileStep.StepType.HeartRate)
                {
                    // Running heart-rate step: max speed is taken from the step when it has one,
                    // and start speed is set to the actual measured speed.
                    if (((RMProfileStepHeartRate)BasicControl.GetInstance.CurrentProfileStep).MaxSpeedValue != null)
                        this.CurrentMaxSpeed = ((RMProfileStepHeartRate)BasicControl.GetInstance.CurrentProfileStep).MaxSpeedValue.Copy();
                    
                    // Copied, so later stepping changes this screen's value and not the object
                    // read here.
                    this.CurrentStartSpeed = MSRInterface.GetInstance.ActualSpeed.Copy();
                }
                else
                {
                    SpeedValue sv = ((MCU_VI.Logic.Service.OptionSpeed)MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.RM_MaxSpeedCardio_212, typeof(MCU_VI.Logic.Service.OptionSpeed))).Value.Copy();
                    SpeedValue sv2 = ((MCU_VI.Logic.Service.OptionSpeed)MCU_VI.Logic.Service.OptionsManagement.GetInstance.GetOption(MCU_VI.Logic.Service.OptionsManagement.AvailableOptions.RM_StartSpeedCardio_243, typeof(MCU_VI.Logic.Service.OptionSpeed))).Value.Copy();

                    // Otherwise both speeds come from the cardio options; for backward running
                    // both are negated before being stored.
                    if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                    {
                        this.CurrentMaxSpeed = sv;
                        this.CurrentStartSpeed = sv2;
                    }
                    else
                    {
                        sv.SetValue(sv.Value * -1);
                        sv2.SetValue(sv2.Value * -1);
                        this.CurrentMaxSpeed = sv;
                        this.CurrentStartSpeed = sv2;
                    }
                }

                // All four checks clamp against the global minimum and maximum in the display
                // unit; start speed is not compared with max speed here.
                if (this.CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) < OptionsManagement.GetInstance.MinSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                    this.CurrentMaxSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();

                if(this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) < OptionsManagement.GetInstance.MinSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                    this.CurrentStartSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();

                if(this.CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > OptionsManagement.GetInstance.MaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                    this.CurrentMaxSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();

                if (this.CurrentStartSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > OptionsManagement.GetInstance.MaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                    this.CurrentStartSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();

                // Both unit labels get the current display unit, and both speeds are shown with
                // one decimal.
                this.UnitSpeed.Text = this.StartSpeedUnitText.Text = SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                this.MaxSpeedValue.Text = this.CurrentMaxSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
                this.TargetStartSpeedValue.Text = this.CurrentStartSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
            }
        }

        /// <summary>
        /// Handles external keyboard input. This function is needed by the interface GuiDialog.
        /// </summary>
        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
        }

        /// <summary>
        /// This function is needed by the interface GuiDialog.
        /// </summary>
        public bool DoGUIBack()
        {
            // Returns true when the back action was used up by closing the info panel, and false
            // so the caller handles back itself.
            if (this.ShowInfo.IsVisible == true)
            {
                this.ShowInfo.Visibility = System.Windows.Visibility.Collapsed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Which field the entry overlay is editing; set in Release and consumed in
        /// EnterNewValue_Apply.
        /// </summary>
        private enum EnterNewValueMode
        {
            Age = 0,
            maxSpeed = 1,
            startSpeed = 2,
            hr = 3,
        }

        /// <summary>
        /// Which value a held arrow button steps; set in Press and read by the tick handler.
        /// </summary>
        private enum Parameter
        {
            Age = 0,
            HeartRate = 1,
            Speed = 2,
            Power = 3,
            StartSpeed = 4,
        }
    }
}
