/*
 * Shows one value taken from a training profile (time, elevation, speed, or an hours-only
 * duration) and lets the user change it by holding an up or down arrow. SetProfile stores the
 * profile, resets the percentage CurrentScale to 100 and derives CurrentValue from the profile's
 * time length, maximum speed or maximum elevation. Press starts a repeating DispatcherTimer, and
 * Release stops it. Each tick moves CurrentScale by one within 1 to 200 and recomputes
 * CurrentValue as the profile value times CurrentScale/100, clamped to the limits in the options
 * service. SetProfile and every tick branch on CurrentScaleParameter, so that parameter decides
 * which profile value is read and which limits apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaktionslogik für ScaleValue.xaml
    /// </summary>
    public sealed partial class ScaleValue : UserControl, IGuiDialog, System.ComponentModel.INotifyPropertyChanged
    {
        private ScaleParameter MyCurrentScaleParameter;

        /// <summary>
        /// Drives the repeated steps while an arrow is held; the tick handler shortens its interval
        /// the longer the press lasts.
        /// </summary>
        private DispatcherTimer MyScaleTimer = new DispatcherTimer();
        /// <summary>
        /// Press sets one of these flags on an arrow hit and Release clears both; each tick steps
        /// down or up while its flag is true.
        /// </summary>
        private bool isDown;
        private bool isUp;
        /// <summary>
        /// False when SetProfile found nothing to scale; Press then ignores arrow hits.
        /// </summary>
        private bool ScaleIsEnabled = true;
        /// <summary>
        /// Ticks since the last arrow press; the tick handler shortens the interval when the count
        /// reaches 5, 10 and 20.
        /// </summary>
        private int CountCurrentScale;
        /// <summary>
        /// Timer interval in milliseconds, set back to 200 on every arrow press.
        /// </summary>
        private int ScaleInterval = 200;

        public ScaleValue()
        {
            InitializeComponent();
            // In the designer the constructor stops here, so the timer and the language
            // subscription are set up only at run time.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;
            MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
            MyScaleTimer.Tick += MyScaleTimer_Tick;
            Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
        }
        
        /// <summary>
        /// The arrows' visibility and ScaleIsEnabled both follow the flag, so a disabled control
        /// neither shows its arrows nor reacts to Press.
        /// </summary>
        private void SetScaleEnabled(bool isEnabled)
        {
            this.ScaleIsEnabled = isEnabled;
            this.ArrowDown.Visibility = this.ArrowUp.Visibility = isEnabled ? Visibility.Visible : Visibility.Collapsed;

        }
        #region IGUIDialog

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Percentage applied to the profile value; SetProfile resets it to 100 and the tick
        /// handler keeps it between 1 and 200.
        /// </summary>
        private double MyCurrentScale = 100;
        public double CurrentScale
        {
            get
            {
                return MyCurrentScale;
            }

            set
            {
                MyCurrentScale = value;
                OnPropertyChanged("CurrentScale");
            }
        }

        private double MyCurrentValue = 600;
        public double CurrentValue
        {
            get
            {
                return MyCurrentValue;
            }

            set
            {
                MyCurrentValue = value;
                OnPropertyChanged("CurrentValue");
                // CurrentValueChanged is raised synchronously on the caller's thread, unlike
                // PropertyChanged, which OnPropertyChanged may defer to the dispatcher.
                if (CurrentValueChanged != null)
                    CurrentValueChanged(this, new EventArgsScale(value));
            }
        }

        public ScaleParameter CurrentScaleParameter
        {
            get
            {
                return MyCurrentScaleParameter;
            }

            set
            {
                // The field is stored first because Reset, called at the end of the setter,
                // switches on it.
                MyCurrentScaleParameter = value;
                if(value==ScaleParameter.Time)
                {
                    // Time values are shown through the MyValueConverter resource; SetBinding
                    // replaces any binding already on ValueText.Text.
                    this.ValueText.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding()
                    {
                        Source = this,
                        Path = new PropertyPath("CurrentValue"),
                        Converter = (System.Windows.Data.IValueConverter)this.Resources["MyValueConverter"]
                    });
                }
                if (value == ScaleParameter.TimeHoursOnly)
                {
                    // Hours-only mode hides the percentage text and its unit and changes the
                    // header to the localized "Duration" string.
                    tScaleValue.Visibility = this.tScaleUnit.Visibility = Visibility.Collapsed;
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("Duration");
                }
                
                // Reset sets the unit text for the new parameter and, for TimeHoursOnly, starts
                // CurrentValue at 8.
                this.Reset();
            }
        }

        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er)
        {

        }
        #endregion

        public event EventHandler<EventArgsScale> CurrentValueChanged;

        /// <summary>
        /// CurrentValue's setter passes the new value, not the percentage, so the private field
        /// holds that value.
        /// </summary>
        public class EventArgsScale : EventArgs
        {
            private double CurrentScale;

            public EventArgsScale(double scale)
            {
                this.CurrentScale = scale;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On the UI thread the event is raised at once; from any other thread it is queued with
        /// InvokeAsync at Normal priority, so setters may run on background threads and bindings
        /// update after the setter has returned.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (System.Threading.Thread.CurrentThread == this.Dispatcher.Thread)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
            }
            else
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    if (PropertyChanged != null)
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        public enum ScaleParameter
        {
            Time, Elevation, Speed, TimeHoursOnly
        }


        /// <summary>
        /// Until SetProfile is called, the ticks read the quick-start profile for bicycle ergometer
        /// or treadmill, chosen from the options when the control is constructed.
        /// </summary>
        private Logic.Control.BasicProfile CurrentSelectedProfile =
            Logic.Service.OptionsManagement.IsBicycleErgometer
            ? Logic.Control.BasicProfile.QuickStartProfileBicycle
            : Logic.Control.BasicProfile.QuickStartProfileTreadmill;

        #region Methods

        /// <summary>
        /// ScaleDown is tested first, so a point inside both areas counts as down. Each hit resets
        /// the interval to 200 ms and the tick counter, so every press starts slow.
        /// </summary>
        public void Press(Point p)
        {
            if (GUI.Common.GuiHelper.IsPointInControl(p, this.ScaleDown, true) && ScaleIsEnabled)
            {
                this.isDown = true;
                ScaleInterval = 200;
                this.CountCurrentScale = 0;
                this.MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
                this.MyScaleTimer.Start();
            }
            else if (GUI.Common.GuiHelper.IsPointInControl(p, this.ScaleUp, true) && ScaleIsEnabled)
            {
                this.isUp = true;
                ScaleInterval = 200;
                this.MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
                this.CountCurrentScale = 0;
                this.MyScaleTimer.Start();
            }
            // An immediate tick gives one step at the touch without waiting a full interval. When
            // neither arrow is hit both flags are normally false, because Release clears them, so
            // this call only advances CountCurrentScale.
            MyScaleTimer_Tick(this, null);
        }

        public void Release(Point p)
        {
            // Both flags are cleared and the timer stopped wherever the point lies; p is not read.
            this.isDown = this.isUp = false;
            this.MyScaleTimer.Stop();
        }

        /// <summary>
        /// Sets only the unit text, except that TimeHoursOnly also hides the Max label and sets the
        /// value to 8.
        /// </summary>
        public void Reset()
        {
            switch (this.CurrentScaleParameter)
            {
                case ScaleParameter.Elevation:
                    // Reads the unit that the display options hold at the moment of the call.
                    this.Unit.Text = Logic.BaseUnits.ElevationValue.GetUnitString(Logic.Service.DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
                    break;
                case ScaleParameter.Speed:
                    this.Unit.Text = Logic.BaseUnits.SpeedValue.GetUnitString(Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                    break;
                case ScaleParameter.Time:
                    this.Unit.Text = "mm:ss";
                    break;
                case ScaleParameter.TimeHoursOnly:
                    this.Max.Visibility = Visibility.Collapsed;
                    CurrentValue = 8;
                    this.Unit.Text = "h";
                    break;
            }
        }

        internal void SetProfile(Logic.Control.BasicProfile profile)
        {
            // A ramp profile is replaced by one built with GetRampProfile from its first step's
            // speed; any exception, such as a failing cast of that step, is swallowed and the
            // original profile is kept.
            if (profile != null && profile.SpecialProfileIndicator == Logic.Control.BasicProfile.SpecialProfile.Ramp)
                try
                {
                    profile = Logic.Control.RMStandardProfiles.GetRampProfile(((Logic.Control.RMProfileStepStandard)profile.ProfileSteps[0]).SpeedValue, 10, false);
                }
                catch (Exception)
                {

                }
            this.CurrentSelectedProfile = profile;
            // The percentage returns to 100, so the values below equal the unscaled profile
            // values: a time length of 1800 gives 1800 * 100 / 100 = 1800.
            this.CurrentScale = 100;
            switch (this.CurrentScaleParameter)
            {
                case ScaleParameter.Time:
                case ScaleParameter.TimeHoursOnly:
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("TimeHeader");
                    this.Max.Visibility = Visibility.Collapsed;
                    CurrentValue = profile == null ? 0 : (profile.TimeLength == null ? 0 : profile.TimeLength.Value) * this.CurrentScale / 100;
                    // A missing profile or a distance profile has no time to scale, so the text
                    // shows "n/a" or "open" in place of the value and the arrows are turned off.
                    if (profile == null || profile.IsDistanceProfile)
                    {
                        this.OpenFree.Text = profile == null ? "n/a" : "open";
                        this.OpenFree.Visibility = Visibility.Visible;
                        this.ValueText.Visibility = this.Unit.Visibility = this.tScaleValue.Visibility = this.tScaleUnit.Visibility = Visibility.Collapsed;
                        SetScaleEnabled(false);
                    }
                    else
                    {
                        // A zero time stays zero at any percentage, so the arrows are enabled only
                        // for a nonzero value.
                        SetScaleEnabled(this.CurrentValue != 0);
                        this.tScaleValue.Visibility = this.tScaleUnit.Visibility = Visibility.Visible;
                        this.OpenFree.Visibility = Visibility.Collapsed;
                        this.ValueText.Visibility = this.Unit.Visibility = Visibility.Visible;
                    }
                    break;
                case ScaleParameter.Speed:
                    // The Max label reads "start" for a distance profile and "max." otherwise,
                    // including when no profile is given.
                    if (profile == null)
                        this.Max.Text = "max.";
                    else
                        if (profile.IsDistanceProfile)
                        this.Max.Text = "start";
                    else
                        this.Max.Text = "max.";
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("Speed");
                    // Maximum speed converted into the current display unit; a missing profile or
                    // speed gives 0, which disables the arrows below.
                    CurrentValue = profile == null ? 0 : (profile.MaxSpeed == null ? 0 : profile.MaxSpeed.GetValue(Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit)) * this.CurrentScale / 100;

                    SetScaleEnabled(this.CurrentValue != 0);
                    break;
                case ScaleParameter.Elevation:
                    this.Header.Text = MCU_VI.GUI.Common.GuiHelper.GetString("Elevation");
                    // Maximum elevation in the current display unit, with the same zero rule; the
                    // Max label is left as it is here.
                    CurrentValue = profile == null ? 0 : (profile.MaxElevation == null ? 0 : profile.MaxElevation.GetValue(Logic.Service.DisplayOptionsManagement.GetInstance.CurrentElevationUnit)) * this.CurrentScale / 100;

                    SetScaleEnabled(this.CurrentValue != 0);
                    break;
            }
        }

        private void MyScaleTimer_Tick(object sender, object e)
        {
            // Trace: Press sets the count to 0 and its immediate tick makes it 1; timer ticks 2 to
            // 5 come at 200 ms, then 150 ms up to tick 10, 100 ms up to tick 20, and 75 ms for as
            // long as the arrow is held.
            CountCurrentScale++;
            if (CountCurrentScale == 5)
            {
                ScaleInterval = 150;
                this.MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
            }
            else if (CountCurrentScale == 10)
            {
                ScaleInterval = 100;
                this.MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
            }
            else if (CountCurrentScale == 20)
            {
                ScaleInterval = 75;
                this.MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, ScaleInterval);
            }
            if (this.isDown)
            {
                this.CurrentScale -= 1;
                
                // The floor of 1 keeps the percentage, and so the scaled value, from reaching zero
                // or going negative.
                if (this.CurrentScale < 1) this.CurrentScale = 1;
                switch (this.CurrentScaleParameter)
                {
                    case ScaleParameter.TimeHoursOnly:
                        // Hours-only mode ignores CurrentScale and steps CurrentValue by one hour,
                        // here no lower than 1.
                        double valh = CurrentValue - 1;
                        if (valh < 1) valh = 1;
                        CurrentValue = valh;
                        break;
                    case ScaleParameter.Elevation:
                        // The value is recomputed from the profile value and the percentage on
                        // every tick, not from the previous CurrentValue: a maximum of 10 at 95 %
                        // gives 9.5, then the options limits apply. CurrentScale keeps moving
                        // while the value sits at a limit, so after reversing, the value stays at
                        // the limit until the percentage is back in range.
                        double vale = (this.CurrentSelectedProfile.MaxElevation == null ? 0 : this.CurrentSelectedProfile.MaxElevation.GetValue(Logic.Service.DisplayOptionsManagement.GetInstance.CurrentElevationUnit) * this.CurrentScale / 100);
                        if (vale > Logic.Service.OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit())
                            vale = Logic.Service.OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit();
                        if (vale < Logic.Service.OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit())
                            vale = Logic.Service.OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit();
                        CurrentValue = vale;
                        break;
                    case ScaleParameter.Time:
                        CurrentValue = (this.CurrentSelectedProfile.TimeLength == null ? 0 : this.CurrentSelectedProfile.TimeLength.Value) * this.CurrentScale / 100;
                        break;
                    case ScaleParameter.Speed:
                        double vals = (this.CurrentSelectedProfile.MaxSpeed == null ? 0 : this.CurrentSelectedProfile.MaxSpeed.GetValue(Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) * this.CurrentScale / 100);
                        // In the forward direction speed is clamped between the options' MinSpeed
                        // and MaxSpeed.
                        if(Logic.Service.OptionsManagement.GetInstance.RunningDirectionIsForward)
                        {
                            if (vals > Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit())
                                vals = Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit();
                            if (vals < Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                                vals = Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();
                        }
                        else
                        {
                            // Otherwise the speed may not fall below MinSpeed and is held at or
                            // below 0.
                            if (vals < Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                                vals = Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();
                            if (vals > 0)
                                vals = 0;
                        }
                        CurrentValue = vals;
                        break;
                }
                
            }
            // Both branches are separate ifs, but Press sets only one flag per press.
            if (this.isUp)
            {
                this.CurrentScale += 1;
                
                // The 200 % cap limits the scaled value to twice the profile value before the
                // options limits apply.
                if (this.CurrentScale > 200) this.CurrentScale = 200;
                switch (this.CurrentScaleParameter)
                {
                    case ScaleParameter.TimeHoursOnly:
                        double valh = CurrentValue + 1;
                        // Hours-only values stop at 99.
                        if (valh > 99) valh = 99;
                        CurrentValue = valh;
                        break;
                    case ScaleParameter.Elevation:
                        // Same computation and clamping as the elevation step down, now with the
                        // raised percentage.
                        double vale = (this.CurrentSelectedProfile.MaxElevation == null ? 0 : this.CurrentSelectedProfile.MaxElevation.GetValue(Logic.Service.DisplayOptionsManagement.GetInstance.CurrentElevationUnit) * this.CurrentScale / 100);
                        if (vale > Logic.Service.OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit())
                            vale = Logic.Service.OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit();
                        if (vale < Logic.Service.OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit())
                            vale = Logic.Service.OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit();
                        CurrentValue = vale;
                        break;
                    case ScaleParameter.Time:
                        CurrentValue = (this.CurrentSelectedProfile.TimeLength == null ? 0 : this.CurrentSelectedProfile.TimeLength.Value) * this.CurrentScale / 100;
                        break;
                    case ScaleParameter.Speed:
                        // Same speed computation and direction rules as the step down.
                        double vals = (this.CurrentSelectedProfile.MaxSpeed == null ? 0 : this.CurrentSelectedProfile.MaxSpeed.GetValue(Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) * this.CurrentScale / 100);
                        if (Logic.Service.OptionsManagement.GetInstance.RunningDirectionIsForward)
                        {
                            if (vals > Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit())
                                vals = Logic.Service.OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit();
                            if (vals < Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                                vals = Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();
                        }
                        else
                        {
                            if (vals < Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit())
                                vals = Logic.Service.OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit();
                            if (vals > 0)
                                vals = 0;
                        }
                        CurrentValue = vals;
                        break;
                }
            }
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        #endregion

        /// <summary>
        /// Returns false on every call.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
