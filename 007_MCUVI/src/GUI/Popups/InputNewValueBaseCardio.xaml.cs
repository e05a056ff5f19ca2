/*
 * Numeric keypad popup for entering a value, driven by touch points passed to Press/Release and by
 * keys passed to KeyboardInput. Each key press extends CurrentValueString, which is then parsed
 * and checked against MinValue..MaxValue; the result is kept in CurrentValue (null when invalid)
 * and shown by the value's text color. In time mode the text is read as hh:mm:ss, mm:ss or ss,
 * depending on MaxValue, and converted to seconds. A separate max-speed setting is stepped by 0.1
 * display units while its arrow is held, clamped to the configured speed limits. Callers set
 * bounds and mode, then react to Apply, AbortInput, ChangeParameterEvent and
 * ValueIsCorrectChanged; property-change and validity updates are marshalled to the dispatcher
 * thread when they are raised elsewhere.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using MCU_VI.Logic.Control;
using MCU_VI.Logic;
using MCU_VI.Logic.Service;
using System.Runtime.Serialization.Json;
using System.IO;
using MCU_VI.GUI.Controls;
using System.Windows.Controls.Primitives;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic for InputNewValueBaseCardio.xaml
    /// </summary>
    public sealed partial class InputNewValueBaseCardio : UserControl, IGuiDialog, INotifyPropertyChanged
    {
        /// <summary>
        /// Direction of the held speed arrow, set in Press and read on every timer tick: true steps
        /// the max speed down, false steps it up.
        /// </summary>
        private bool isDown = false;

        #region timeoption stuff
        /// <summary>
        /// When true, the input is read as colon-separated time and the ± key is ignored; changed
        /// through SetTimeMode so that the key visuals and the unit string follow.
        /// </summary>
        internal bool IsTimeMode = false;
        #endregion

        #region member variable
        /// <summary>
        /// InitializeComponent must run first, because the handlers called below write to named
        /// XAML elements. HandleLanguageChanged is called once directly so that the texts are
        /// filled before the first language change event arrives.
        /// </summary>
        public InputNewValueBaseCardio()
        {
            InitializeComponent();
            // Repeat rate of a held speed arrow; Press also fires one tick at once, so the first
            // step does not wait 200 ms.
            MyScaleTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            MyScaleTimer.Tick += new EventHandler(MyScaleTimer_Tick);
            // Start with the placeholder so that NewInputKey and the Ok check treat the field as
            // empty.
            CurrentValueString = EmptyString;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
            DisplayOptionsManagement.GetInstance.SpeedUnitChanged += GetInstance_SpeedUnitChanged;
        }

        /// <summary>
        /// Edited by the speed arrows and shown in TargetStartSpeedValue; it keeps 5.0 km/h until
        /// Reset or SetMaxSpeed replaces it.
        /// </summary>
        public SpeedValue CurrentMaxSpeed = new SpeedValue(5.0, SpeedValue.UnitType.kmh);

        /// <summary>
        /// Re-renders the max speed in the newly chosen unit with one decimal, so the stored value
        /// stays the same and only its display changes.
        /// </summary>
        private void GetInstance_SpeedUnitChanged(object sender, EventArgs e)
        {
            SpeedUnitText.Text = SpeedValue.GetCurrentUnitString();
            TargetStartSpeedValue.Text = CurrentMaxSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
        }


        /// <summary>
        /// ValueIsCorrect compares ValueText.Foreground by reference against this instance, so the
        /// foreground must be set only through SetValueIsCorrect.
        /// </summary>
        private Brush BrushOK = new SolidColorBrush(Colors.Black);
        private Brush BrushWrong = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// One step of a held arrow: converts 0.1 of the display unit into CurrentMaxSpeed's own
        /// unit, adds or subtracts it, and then clamps to OptionsManagement's MinSpeed/MaxSpeed.
        /// Both comparisons are done in the display unit. For example, 0.1 mph is converted before
        /// being applied to a km/h value, and a step past MaxSpeed replaces the field with a copy
        /// of MaxSpeed.
        /// </summary>
        private void MyScaleTimer_Tick(object sender, object e)
        {
            if (isDown)
            {
                CurrentMaxSpeed.SetValue(CurrentMaxSpeed.Value - SpeedValue.GetValue(0.1, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, CurrentMaxSpeed.Unit));

                // Clamping replaces the object with a copy of the limit, so later SetValue calls
                // on CurrentMaxSpeed work on that copy rather than on the option's own value.
                if (CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) < OptionsManagement.GetInstance.MinSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                {
                    CurrentMaxSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();
                }
                if (CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > OptionsManagement.GetInstance.MaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                {
                    CurrentMaxSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();
                }
               
                TargetStartSpeedValue.Text = CurrentMaxSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
            }
            else
            {
                // Same step as above with the sign reversed; the clamping checks are repeated
                // because either limit can be crossed, depending on where the value started.
                CurrentMaxSpeed.SetValue(CurrentMaxSpeed.Value + SpeedValue.GetValue(0.1, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, CurrentMaxSpeed.Unit));

                if (CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) < OptionsManagement.GetInstance.MinSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                {
                    CurrentMaxSpeed = OptionsManagement.GetInstance.MinSpeed.Copy();
                }
                if (CurrentMaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit) > OptionsManagement.GetInstance.MaxSpeed.GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit))
                {
                    CurrentMaxSpeed = OptionsManagement.GetInstance.MaxSpeed.Copy();
                }
                
                TargetStartSpeedValue.Text = CurrentMaxSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
            }

        }
        /// <summary>
        /// Runs on the UI thread, so its Tick can write to controls directly; it is started in
        /// Press and stopped at the top of Release.
        /// </summary>
        private DispatcherTimer MyScaleTimer = new DispatcherTimer();
        #endregion

        #region HandleLanguageChanged

        /// <summary>
        /// handling of change of current language
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // The Ok caption depends on the current mode, so this handler must read
            // CurrentInputMode after SetMode has stored it.
            OkText.Text = CurrentInputMode == Mode.Quickstart ? GuiHelper.GetString("Quickstart") : GuiHelper.GetString("OK");
            CorrectText.Text = GuiHelper.GetString("Correct");
            Abortext.Text = GuiHelper.GetString("Abort");
            ChangeParameterText.Text = GuiHelper.GetString("ChangeParameter");
            SelectCardiomaxSpeed.Text = GuiHelper.GetString("MaxSpeedShort");
            // Shows the culture's decimal separator on the decimal key; SetTimeMode replaces this
            // with ":" while time mode is on.
            tbc.Text = DisplayOptionsManagement.GetInstance.CurrentNumberIfo.NumberDecimalSeparator;
        }

        #endregion HandleLanguageChanged

        public event EventHandler<EventArgs> Apply;

        public event EventHandler<EventArgs> AbortInput;

        public event EventHandler ValueIsCorrectChanged;

        public event EventHandler ChangeParameterEvent;

        /// <summary>
        /// True while the value text is drawn with BrushOK, i.e. after the last validation passed.
        /// </summary>
        public bool ValueIsCorrect
        {
            get { return ValueText.Foreground == BrushOK; }
        }

        /// <summary>
        /// Off the UI thread the call is queued with InvokeAsync and returns at once, so the color
        /// and the ValueIsCorrectChanged event arrive later on the dispatcher thread.
        /// </summary>
        private void SetValueIsCorrect(bool correct)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { SetValueIsCorrect(correct); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            if (correct)
            {
                ValueText.Foreground = BrushOK;
            }
            else
            {
                ValueText.Foreground = BrushWrong;
            }

            if (ValueIsCorrectChanged != null)
            {
                ValueIsCorrectChanged.Invoke(this, new EventArgs());
            }
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }

        /// <summary>
        /// Only the two speed arrows react to a press; digits and the other buttons act on Release.
        /// A press applies one step at once and then starts the repeat timer.
        /// </summary>
        public void Press(Point p)
        {
            if (GuiHelper.IsPointInControl(p, TargeStartSpeedDown) && TargeStartSpeedDown.IsVisible)
            {
                isDown = true;
                MyScaleTimer_Tick(this, null);
                MyScaleTimer.Start();
            }

            if (GuiHelper.IsPointInControl(p, TargetStartSpeedUp) && TargetStartSpeedUp.IsVisible)
            {
                isDown = false;
                MyScaleTimer_Tick(this, null);
                MyScaleTimer.Start();
            }
        }

        #region SetTimeModeStuff
        /// <summary>
        /// Builds the format hint from MaxValue. For example, 5400 s gives f1 = 90 and f2 = 1.5, so
        /// the hint is "hh:mm:ss"; 600 s gives "mm:ss"; 30 s gives "ss". Assigning UnitString also
        /// rebuilds PossibleRangeString.
        /// </summary>
        private void SetUnitStringTimeMode()
        {
            double f1 = MaxValue / 60;
            double f2 = f1 / 60;
            UnitString = (f2 >= 1 ? "hh:" : "") + (f1 >= 1 ? "mm:" : "") + "ss";
        }

        /// <summary>
        /// Highlights the ± and decimal keys in white in time mode, and relabels the decimal key as
        /// ":". Switching on also calls Reset, which puts the mode back to Speed and clears the
        /// input.
        /// </summary>
        public void SetTimeMode(bool isTimeMode)
        {
            IsTimeMode = isTimeMode;
            bpm.Background = bc.Background = IsTimeMode ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Transparent);
            if (IsTimeMode)
            {
                tbc.Text = ":";
                SetUnitStringTimeMode();
                Reset();
            }
            else
            {
                tbc.Text = DisplayOptionsManagement.GetInstance.CurrentNumberIfo.NumberDecimalSeparator;
            }

        }
        #endregion

        #region property to display on control

        private string MyHeaderString = "Header";

        public string HeaderString
        {
            get
            { return MyHeaderString; }
            set { MyHeaderString = value; OnPropertyChanged("HeaderString"); }
        }

        private string MyPossibleRangeString = "";
        public string PossibleRangeString
        {
            get { return MyPossibleRangeString; }
            set { MyPossibleRangeString = value; OnPropertyChanged("PossibleRangeString"); }
        }
        /// <summary>
        /// Formats seconds in the layout chosen by MaxValue. For example, 3725 s gives mins = 62,
        /// sec = 5, hr = 1, producing "01:02:05" when MaxValue &gt; 3600, or "62:05" when MaxValue
        /// is only above 60.
        /// </summary>
        private string getTimeFormat(double secs)
        {
            int mins = (int)(secs / 60);
            int sec = (int)(secs % 60);
            int hr = mins / 60;
            if (MaxValue > 3600)
            {
                return hr.ToString("00") + ":" + (mins % (60)).ToString("00") + ":" + sec.ToString("00");
            }
            else if (MaxValue > 60)
            {
                return mins.ToString("00") + ":" + sec.ToString("00");
            }
            else
            {
                return sec.ToString("00");
            }
        }


        private string MyUnitString = "km/h";

        /// <summary>
        /// The setter also rebuilds the "possible range" text from the current MinValue, MaxValue
        /// and DecimalDigits, so it reflects whichever of those were set before it.
        /// </summary>
        public string UnitString
        {
            get
            { return MyUnitString; }
            set
            {
                MyUnitString = value;
                if (IsTimeMode)
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + getTimeFormat(MinValue) + " - " + getTimeFormat(MaxValue) + " " + UnitString;
                }
                else
                {
                    // The "N" format with DecimalDigits, e.g. N1 for 12.34 giving "12.3", uses the
                    // thread's current culture, including group separators.
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + MinValue.ToString("N" + MyDecimalDigits.ToString()) + " - " + MaxValue.ToString("N" + MyDecimalDigits.ToString()) + " " + UnitString;
                }
                OnPropertyChanged("UnitString");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event synchronously on the UI thread; from any other thread it is queued, so
        /// bindings update only after the dispatcher runs it.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
            else
            {
                Dispatcher.InvokeAsync(() => { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop)); }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        private double MyMaxValue = 100;
        /// <summary>
        /// The setter re-validates the text already entered against the new bound and refreshes the
        /// range hint. In time mode it also recomputes the hh/mm/ss format hint.
        /// </summary>
        public double MaxValue
        {
            get { return MyMaxValue; }
            set
            {
                MyMaxValue = value;
                // Re-validation runs on the current text; if that is still the placeholder, the
                // non-time parse fails, so CurrentValue becomes null and the text turns red.
                CheckNewValueString();
                if (IsTimeMode)
                {
                    SetUnitStringTimeMode();
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + getTimeFormat(MinValue) + " - " + getTimeFormat(MaxValue) + " " + UnitString;
                }
                else
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + MinValue.ToString("N" + MyDecimalDigits.ToString()) + " - " + MaxValue.ToString("N" + MyDecimalDigits.ToString()) + " " + UnitString;
                }

            }
        }

        private double MyMinValue = 0.0;
        /// <summary>
        /// Mirrors MaxValue: it re-validates the current text and refreshes the range and format
        /// hints.
        /// </summary>
        public double MinValue
        {
            get { return MyMinValue; }
            set
            {
                MyMinValue = value;
                CheckNewValueString();
                if (IsTimeMode)
                {
                    SetUnitStringTimeMode();
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + getTimeFormat(MinValue) + " - " + getTimeFormat(MaxValue) + " " + UnitString;
                }
                else
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + MinValue.ToString("N" + MyDecimalDigits.ToString()) + " - " + MaxValue.ToString("N" + MyDecimalDigits.ToString()) + " " + UnitString;
                }

            }
        }

        private int MyDecimalDigits = 1;
        /// <summary>
        /// Changing this does not refresh PossibleRangeString; the hint picks up the new digit
        /// count the next time MinValue, MaxValue or UnitString is set.
        /// </summary>
        public int DecimalDigits
        {
            get { return MyDecimalDigits; }
            set { MyDecimalDigits = value; OnPropertyChanged("DecimalDigits"); }
        }


        /// <summary>
        /// The parsed input, in seconds in time mode. It is null whenever the text failed to parse
        /// or was out of range; ResetInput sets it to 0 together with the placeholder text.
        /// </summary>
        public double? CurrentValue;
        /// <summary>
        /// Placeholder shown while nothing has been typed; NewInputKey swaps it for an empty string
        /// before appending, and the Ok check refuses it.
        /// </summary>
        private string EmptyString = "____";
        private string MyCurrentValueString;
        public string CurrentValueString
        {
            get { return MyCurrentValueString; }
            // Also raises CurrentPWValueString, because the masked text is derived from this one
            // and a password binding would not update otherwise.
            set { MyCurrentValueString = value; OnPropertyChanged("CurrentValueString"); OnPropertyChanged("CurrentPWValueString"); }
        }

        /// <summary>
        /// Masked view of the input: one "*" per character, e.g. "12.5" gives "****"; the
        /// placeholder gives an empty string so nothing is shown.
        /// </summary>
        public string CurrentPWValueString
        {
            get
            {
                if (MyCurrentValueString == EmptyString)
                {
                    return "";
                }
                else
                {
                    string s = "";
                    for (int i = 0; i < MyCurrentValueString.Length; i++)
                    {
                        s += "*";
                    }
                    return s;
                }
            }
            // The assigned value is ignored; setting the property only re-raises its change
            // notification.
            set
            {
                OnPropertyChanged("CurrentPWValueString");
            }
        }

        /// <summary>
        /// True while the displayed text came from SetValue, so the next key replaces it instead of
        /// appending to it.
        /// </summary>
        private bool IsInitValue = true;
        private bool MyIsPassword = false;
        /// <summary>
        /// Rebinds ValueText to either the masked or the plain text property, so switching takes
        /// effect at once without changing the stored input.
        /// </summary>
        public bool IsPassword
        {
            get { return MyIsPassword; }
            set
            {
                MyIsPassword = value;

                Binding b = new Binding();
                b.Source = this;
                if (value)
                {
                    b.Path = new PropertyPath("CurrentPWValueString");
                }
                else
                {
                    b.Path = new PropertyPath("CurrentValueString");
                }
                ValueText.SetBinding(TextBlock.TextProperty, b);
            }
        }

        /// <summary>
        /// Displays a preset value with DecimalDigits places, the culture's decimal separator and
        /// no group separator. For example, 1234.56 with one digit and "," becomes "1234,6". The
        /// text is then re-validated, which can set CurrentValue back to null if it lies outside
        /// MinValue..MaxValue.
        /// </summary>
        public void SetValue(double value)
        {
            CurrentValue = value;

            // A fresh NumberFormatInfo is used so that no grouping characters appear; the TryParse
            // in CheckNewValueString reads the result back with the same separator.
            System.Globalization.NumberFormatInfo nativeNumber = new System.Globalization.NumberFormatInfo();
            nativeNumber.NumberDecimalSeparator = DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator;
            nativeNumber.NumberGroupSeparator = "";
            CurrentValueString = value.ToString("N" + DecimalDigits.ToString(), nativeNumber);
            IsInitValue = true;
            CheckNewValueString();
        }

        /// <summary>
        /// Stops the speed repeat first, then hit-tests the buttons in a fixed order and acts on
        /// the first match only.
        /// </summary>
        public void Release(Point p)
        {
            MyScaleTimer.Stop();

            if (GuiHelper.IsPointInControl(p, ChangeParameter) && ChangeParameter.IsVisible)
            {
                if (ChangeParameterEvent != null)
                {
                    // The display stored by SetChangeDisplayParameterVisible is passed as the
                    // sender, not this control.
                    ChangeParameterEvent(CurrentDisplay, new EventArgs());
                }
            }
            else if (GuiHelper.IsPointInControl(p, b1))
            {
                NewInputKey("1");
            }
            else if (GuiHelper.IsPointInControl(p, b2))
            {
                NewInputKey("2");
            }
            else if (GuiHelper.IsPointInControl(p, b3))
            {
                NewInputKey("3");
            }
            else if (GuiHelper.IsPointInControl(p, b4))
            {
                NewInputKey("4");
            }
            else if (GuiHelper.IsPointInControl(p, b5))
            {
                NewInputKey("5");
            }
            else if (GuiHelper.IsPointInControl(p, b6))
            {
                NewInputKey("6");
            }
            else if (GuiHelper.IsPointInControl(p, b7))
            {
                NewInputKey("7");
            }
            else if (GuiHelper.IsPointInControl(p, b8))
            {
                NewInputKey("8");
            }
            else if (GuiHelper.IsPointInControl(p, b9))
            {
                NewInputKey("9");
            }
            else if (GuiHelper.IsPointInControl(p, b0))
            {
                NewInputKey("0");
            }
            else if (GuiHelper.IsPointInControl(p, bc))
            {
                // The decimal key sends "." whatever the culture; NewInputKey maps it to the
                // culture's separator, or to ":" in time mode.
                NewInputKey(".");
            }
            else if (GuiHelper.IsPointInControl(p, bpm) && !IsTimeMode)
            {
                NewInputKey("pm");
            }
            else if (GuiHelper.IsPointInControl(p, Ok) && Ok.IsEnabled)
            {
                // Apply fires only for a parsed, in-range value. The placeholder check below is
                // also needed, because ResetInput leaves CurrentValue at 0 while nothing has been
                // typed.
                if (!CurrentValue.HasValue || CurrentValue.Value < MinValue || CurrentValue.Value > MaxValue)
                {
                    return;
                }
                if (CurrentValueString == EmptyString)
                {
                    return;
                }

                if (Apply != null)
                {
                    Apply(this, new EventArgs());
                }
            }
            else if (GuiHelper.IsPointInControl(p, Abort))
            {
                if (AbortInput != null)
                {
                    AbortInput(this, new EventArgs());
                }
            }
            else if (GuiHelper.IsPointInControl(p, Correct))
            {
                ResetInput();
            }
        }

        /// <summary>
        /// Clears the field to the placeholder and marks it valid (black) so that an empty field is
        /// not shown as an error. IsInitValue is cleared because there is no preset value left to
        /// replace.
        /// </summary>
        private void ResetInput()
        {
            CurrentValueString = EmptyString;
            CurrentValue = 0;
            IsInitValue = false;
            SetValueIsCorrect(true);
        }

        /// <summary>
        /// Appends one key to the input and re-validates it. In time mode it also inserts colons,
        /// limits the length of each part and converts the text to seconds itself; otherwise it
        /// limits the number of decimals and leaves parsing to CheckNewValueString.
        /// </summary>
        private void NewInputKey(string s)
        {
            if (IsInitValue)
            {
                // Written to the field directly, without raising a change; the comparisons below
                // then turn it into an empty string, so the first key replaces a preset value.
                MyCurrentValueString = EmptyString;
            }
            IsInitValue = false;
            if (IsTimeMode)
            {
                if (CurrentValueString == EmptyString)
                {
                    CurrentValueString = "";
                }
                // Number of colons typed so far, from the difference in length with the colons
                // removed.
                int timeCount = CurrentValueString.Length - CurrentValueString.Replace(":", "").Length;
                bool hour = MaxValue > 3600;
                bool min = MaxValue > 60;
                // The decimal key acts as a manual colon in time mode, but only where a colon is
                // allowed: after the first part when MaxValue exceeds a minute, after the second
                // when it exceeds an hour. Otherwise the key is dropped.
                if (s == "." && IsTimeMode)
                {

                    if (timeCount == 0 && CurrentValueString.Length > 0 && min)
                    {
                        CurrentValueString += ":";
                        return;
                    }
                    if (timeCount == 1 && CurrentValueString.Length > CurrentValueString.IndexOf(":") + 1 && hour)
                    {
                        CurrentValueString += ":";
                        return;
                    }
                    return;
                }

                // Position of the first colon, or 0 while there is none; the length limits and
                // parsing below rely on this convention.
                int firstIndexOfTime = 0;
                if (timeCount > 0)
                {
                    firstIndexOfTime = CurrentValueString.IndexOf(":");
                }
                // Before any colon, the hour part may be at most as long as the digit count of the
                // whole hours in MaxValue. For example, 36000 s gives 10 hours, so at most 2
                // digits.
                if (hour && firstIndexOfTime == 0)
                {
                    if (CurrentValueString.Length > ((int)MaxValue / 3600).ToString().Length)
                    {
                        return;
                    }
                }
                // With a colon present in hour mode, the whole text is capped at the hours plus
                // ":mm:ss". For example, "01:30:45" with the colon at index 2 reaches 6 + 2 = 8
                // characters.
                if (hour && firstIndexOfTime != 0 && CurrentValueString.Length >= (6 + firstIndexOfTime))
                {
                    return;
                }

                // "mm:ss" is 5 characters, and plain seconds are 2.
                if (!hour && min && CurrentValueString.Length >= 5)
                {
                    return;
                }
                if (!hour && !min && CurrentValueString.Length >= 2)
                {
                    return;
                }
                CurrentValueString += s;


                // Auto-inserts colons once a part is full. Using MaxValue 36000 as an example,
                // typing 0,1 gives "01:"; 3,0 gives "01:30:"; 4,5 gives "01:30:45". The lengths
                // are compared against firstIndexOfTime as it was taken before this key was added.
                if (timeCount == 0 && CurrentValueString.Length == ((int)MaxValue / 3600).ToString().Length)
                {
                    CurrentValueString += ":";
                }
                else if (timeCount == 1 && CurrentValueString.Length == (3 + firstIndexOfTime))
                {
                    CurrentValueString += ":";
                }
                timeCount = CurrentValueString.Length - CurrentValueString.Replace(":", "").Length;

                double f = 0;

                // Two colons means hh:mm:ss. For example, "01:30:45" gives 1·3600 + 30·60 + 45 =
                // 5445 s. Minutes or seconds above 59 mark the input invalid at once, and an empty
                // seconds part counts as 0.
                if (timeCount == 2)
                {
                    f = double.Parse(CurrentValueString.Substring(0, firstIndexOfTime), DisplayOptionsManagement.MyCurrentCulture) * 3600;
                    int idx2 = CurrentValueString.IndexOf(":") + 1;
                    double ss = double.Parse(CurrentValueString.Substring(idx2, CurrentValueString.IndexOf(":", idx2) - idx2), DisplayOptionsManagement.MyCurrentCulture);
                    if (ss > 59)
                    {
                        SetValueIsCorrect(false);
                        CurrentValue = null;
                        return;
                    }
                    f += ss * 60;
                    idx2 = CurrentValueString.IndexOf(":", idx2);
                    string ssString = CurrentValueString.Substring(CurrentValueString.IndexOf(":", idx2) + 1);
                    if (ssString == "")
                    {
                        ssString = "0";
                    }
                    double ss2 = double.Parse(ssString, DisplayOptionsManagement.MyCurrentCulture);
                    if (ss2 > 59)
                    {
                        SetValueIsCorrect(false);
                        CurrentValue = null;
                        return;
                    }
                    f += ss2;
                    CurrentValue = f;
                }
                else if (timeCount == 1)
                {
                    // One colon: the part before it is hours (×3600) in hour mode and minutes
                    // (×60) otherwise. When the colon has just been auto-added, firstIndexOfTime
                    // is still 0, so everything but the trailing colon is used. For example,
                    // "01:3" with hours gives 3600 + 3·60 = 3780 s.
                    f = double.Parse(CurrentValueString.Substring(0, firstIndexOfTime == 0 ? CurrentValueString.Length - 1 : firstIndexOfTime), DisplayOptionsManagement.MyCurrentCulture) * (hour ? 3600 : 60);
                    if (firstIndexOfTime > 0 && CurrentValueString.Length > (firstIndexOfTime + 1))
                    {
                        double ss2 = double.Parse(CurrentValueString.Substring(firstIndexOfTime + 1), DisplayOptionsManagement.MyCurrentCulture);
                        if (ss2 > 59)
                        {
                            SetValueIsCorrect(false);
                            CurrentValue = null;
                            return;
                        }
                        f += hour ? ss2 * 60 : ss2;
                    }
                    CurrentValue = f;
                }
                else
                {
                    // No colon: the text is taken as a plain number of seconds, parsed with the
                    // thread's current culture.
                    if (!double.TryParse(CurrentValueString, out f))
                    {
                        CurrentValue = null;
                    }
                    else
                    {
                        CurrentValue = f;
                    }
                }

                // The final range check is shared by all three layouts; failure clears
                // CurrentValue so that Ok refuses it.
                if (!CurrentValue.HasValue || f < MinValue || f > MaxValue)
                {
                    SetValueIsCorrect(false);
                    CurrentValue = null;
                    return;
                }

                CurrentValue = f;
                SetValueIsCorrect(true);

            }
            else
            {
                if (CurrentValueString == EmptyString)
                {
                    CurrentValueString = "";
                }

                // Caps the text at 11 characters; further keys are ignored.
                if (CurrentValueString.Length > 10)
                {
                    return;
                }

                if (s == ".")
                {
                    // Only one separator is allowed, and none when DecimalDigits is 0. Both "."
                    // and "," count as already present, whichever one the culture uses.
                    if (!CurrentValueString.Contains(".") && !CurrentValueString.Contains(",") && DecimalDigits > 0)
                    {
                        CurrentValueString += DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator;
                    }
                }
                else if (s == "pm")
                {
                    // The ± key toggles a leading minus sign, whatever has been typed so far.
                    if (CurrentValueString.StartsWith("-"))
                    {
                        CurrentValueString = CurrentValueString.Substring(1);
                    }
                    else
                    {
                        CurrentValueString = "-" + CurrentValueString;
                    }
                }
                else
                {
                    // Refuses digits beyond DecimalDigits after the separator. For example, with
                    // one digit, "12,5" has the separator at 2 and 4 ≥ 2 + 1 + 1, so the next
                    // digit is dropped. A separator at position 0 is not counted.
                    int idx = CurrentValueString.IndexOf(DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator);
                    if (idx > 0 && CurrentValueString.Length >= (idx + 1 + DecimalDigits))
                    {
                        return;
                    }

                    CurrentValueString += s;
                }
                CheckNewValueString();
            }
        }

        /// <summary>
        /// Validates the current text and sets the text color. In non-time mode it also stores the
        /// parsed value in CurrentValue; in time mode it leaves CurrentValue unchanged.
        /// </summary>
        private void CheckNewValueString()
        {
            double? CheckWert = null;
            if (IsTimeMode)
            {
                if (CurrentValueString.Contains(":"))
                {
                    // Reads the first two characters as minutes and everything from index 3 on as
                    // seconds. For example, "12:34" gives 12·60 + 34 = 754.
                    CheckWert = (double.Parse(CurrentValueString.Substring(0, 2), DisplayOptionsManagement.MyCurrentCulture) * 60);
                    if (CurrentValueString.Length > 3)
                        CheckWert += double.Parse(CurrentValueString.Substring(3), DisplayOptionsManagement.MyCurrentCulture);
                }
                else
                {
                    double f = 0;
                    if (double.TryParse(CurrentValueString, out f))
                    {
                        CheckWert = f;
                    }
                }
                if (!CheckWert.HasValue || (CheckWert < MinValue) || (CheckWert > MaxValue))
                {
                    SetValueIsCorrect(false);
                }
                else
                {
                    SetValueIsCorrect(true);
                }
            }
            else
            {
                double a;
                // NumberStyles.Any with the app culture accepts the culture's separator and the
                // leading minus added by the ± key; the placeholder or an empty string fails here.
                if(!double.TryParse(CurrentValueString, NumberStyles.Any, DisplayOptionsManagement.MyCurrentCulture, out a))
                {
                    CurrentValue = null;
                    SetValueIsCorrect(false);
                    return;
                }

                CheckWert = a;
                if (CheckWert.HasValue && ((CheckWert < MinValue) || (CheckWert > MaxValue)))
                {
                    SetValueIsCorrect(false);
                    CurrentValue = null;
                    return;
                }
                CurrentValue = CheckWert;
                SetValueIsCorrect(true); 

            }
        }
        #endregion

        #region public LIST PARAMETER EVENT
        /// <summary>
        /// Stores the display that ChangeParameterEvent will report as its sender, and shows or
        /// hides that button.
        /// </summary>
        public void SetChangeDisplayParameterVisible(bool visible, ChangeableDisplay currentDisplay)
        {
            this.CurrentDisplay = currentDisplay;
            ChangeParameter.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
        #region public Mode Stuff

        public enum Mode
        {
            Quickstart,
            Speed,
            Power,
            Torque,
            Gear,
            StartGear,
            StartPower,
            StartTorque,
            RPM
        }

        /// <summary>
        /// Read by HandleLanguageChanged and SetOkEnabled to decide the Ok caption; Reset sets it
        /// back to Speed.
        /// </summary>
        public Mode CurrentInputMode = Mode.Speed;

        private ChangeableDisplay CurrentDisplay;

        /// <summary>
        /// Sets the Ok caption and size, and the unit; assigning UnitString also rebuilds the range
        /// hint. Only Speed mode turns off password masking, and Quickstart uses its own caption at
        /// a smaller font.
        /// </summary>
        public void SetMode(Mode mode)
        {
            this.CurrentInputMode = mode;
            if (mode == Mode.Quickstart)
            {
                OkText.Text = GuiHelper.GetString("QuickstartText");
                OkText.FontSize = 40;
                UnitString = SpeedValue.GetCurrentUnitString();
            }
            else if(mode == Mode.Speed)
            {
                IsPassword = false;
               
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
               UnitString = SpeedValue.GetCurrentUnitString();
            }
            else if(mode == Mode.Power)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString =PowerValue.GetCurrentUnitString();
            }
            else if (mode == Mode.StartPower)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = PowerValue.GetCurrentUnitString();
            }
            else if (mode == Mode.StartTorque)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = "Nm";
            }
            else if (mode == Mode.RPM)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = "";
            }
            else if (mode == Mode.Torque)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = "Nm";
            }
            else if (mode == Mode.Gear || mode == Mode.StartGear)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = "";
            }

        }

        /// <summary>
        /// changes the indication of ok text and color.
        /// </summary>
        /// <param name="enabled">button is enabled</param>
        /// <param name="text">Text to be indicated</param>
        public void SetOkEnabled(bool enabled, string text)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { SetOkEnabled(enabled, text); }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            Ok.IsEnabled = enabled;
            
            if (!enabled)
            {
                OkText.Text = text;
                OkText.FontSize = 35;
                Ok.Background = (ImageBrush)this.Resources["OkDisabled"];
            }
            else
            {
                if (text == "")
                {
                    text = GuiHelper.GetString("OK");
                }
                if (CurrentInputMode == Mode.Quickstart)
                {
                    OkText.Text = GuiHelper.GetString("QuickstartText");
                    OkText.FontSize = 40;
                }
                else
                {
                    OkText.Text = text;
                    OkText.FontSize = 63;
                }
                Ok.Background = (ImageBrush)this.Resources["OkEnabled"];
            }
        }

        /// <summary>
        /// Returns the popup to Speed mode with a cleared, valid field. The max speed is loaded
        /// from the cardio max-speed option using the value returned by Copy(), so the arrows edit
        /// that object rather than the option's own Value. The max-speed row is hidden on a bicycle
        /// ergometer. IsTimeMode is left unchanged.
        /// </summary>
        public void Reset()
        {
            IsPassword = false;
            CurrentInputMode = Mode.Speed;
            OkText.Text = GuiHelper.GetString("OK");
            CurrentMaxSpeed = ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeedCardio_212, typeof(OptionSpeed))).Value.Copy();
            TargetStartSpeedValue.Text = CurrentMaxSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
            SpeedUnitText.Text = SpeedValue.GetCurrentUnitString();
            OkText.FontSize = 63;
            Ok.IsEnabled = true;
            StackMaxSpeed.Visibility = OptionsManagement.IsBicycleErgometer ? Visibility.Collapsed : Visibility.Visible;
            ResetInput();
        }

        /// <summary>
        /// Stores the given object itself as the current max speed and shows it with one decimal in
        /// the current unit.
        /// </summary>
        public void SetMaxSpeed(SpeedValue max)
        {
            CurrentMaxSpeed = max;
            TargetStartSpeedValue.Text = max.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, 1);
            SpeedUnitText.Text = SpeedValue.GetCurrentUnitString();
        }
        #endregion

        # region direct keyboard input

        /// <summary>
        /// register input from keyboard to numeric display
        /// </summary>
        /// <param name="key">pressed key</param>
        /// <param name="isDown">key is pressed or not</param>
        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
            // The key is mapped to the same strings the touch keypad uses; an empty result means
            // the key is ignored, and "bbs" clears the field like the Correct button.
            string s = GuiHelper.GetInputChar(key, true);
            if (s == "")
            {
                return;
            }
            if (s == "bbs")
            {
                ResetInput();

            }
            else
            {
                NewInputKey(s);
            }

        }

        #endregion
        #region attributes
        /// <summary>
        /// Always false.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
        #endregion
    }
}
