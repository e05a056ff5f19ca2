/*
 * Numeric keypad popup that collects a number, a time or a PIN from touch points or keyboard keys,
 * checks it against a minimum and maximum, and reports the result through the Apply, AbortInput
 * and ChangeParameterEvent events. Release and KeyboardInput turn input into characters for
 * NewInputKey, which edits CurrentValueString and derives CurrentValue from it.
 * CheckNewValueString re-validates the text, and SetValueIsCorrect records the outcome as the
 * foreground brush of ValueText. The MinValue, MaxValue and UnitString setters each rebuild the
 * possible-range text from the values current at that moment. Methods that touch controls post
 * themselves to the Dispatcher when called from another thread, so their effect arrives
 * asynchronously.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaktionslogik für InputNewValueBase.xaml
    /// </summary>
    public sealed partial class InputNewValueBase : UserControl, IGuiDialog, INotifyPropertyChanged
    {
        /// <summary>
        /// Chosen through SetMode, which sets the OK caption, its font size and the unit text for
        /// each value. Quickstart is also checked again in HandleLanguageChanged and SetOkEnabled
        /// so that its special caption survives those calls.
        /// </summary>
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
            Elevation,
            RPM
        }

#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// When true, NewInputKey and CheckNewValueString read the entry as a time, and MinValue
        /// and MaxValue are counted in seconds (getTimeFormat divides by 60 and 3600).
        /// </summary>
        internal bool IsTimeMode = false;
        double MyMinValue;
        /// <summary>
        /// Null whenever the entry cannot be parsed or is out of range. DoOK refuses to apply a
        /// null value, and ResetInput sets it to 0 rather than null.
        /// </summary>
        public double? CurrentValue;
        /// <summary>
        /// Raw text as typed. It holds EmptyString while nothing has been entered.
        /// </summary>
        string MyCurrentValueString = "";
        /// <summary>
        /// Validity is stored only as which of these two brush instances ValueText uses.
        /// ValueIsCorrect compares by reference, so any other brush, even a black one, reads as not
        /// correct.
        /// </summary>
        Brush BrushOK = new SolidColorBrush(Colors.Black);
        Brush BrushWrong = new SolidColorBrush(Colors.Red);
        string MyHeaderString = "Header";
        string MyStepWidthString = "";
        string MyPossibleRangeString = "";
        string MyUnitString = "km/h";
        bool MyIsPassword = false;
        double MyMaxValue = 100;
        int MyDecimalDigits = 1;
        /// <summary>
        /// Placeholder shown while the entry is empty. NewInputKey swaps it for "" before
        /// appending, CurrentPWValueString shows it as "", and DoOK refuses to apply while it is
        /// present.
        /// </summary>
        string EmptyString = "____";
        bool MyHidePasswordWithAterixs = true;
        /// <summary>
        /// If the first entry is "", DoOK applies a password entry without comparing it to
        /// anything.
        /// </summary>
        public string[] ExpectedPassword = new string[] { "" };
        /// <summary>
        /// True after SetValue, so the first key pressed replaces the preset text instead of being
        /// appended to it. ResetInput and every key press clear it.
        /// </summary>
        bool IsInitValue = true;
        public PersonalisationSettings.CustomPWEnum CustomPWMode = PersonalisationSettings.CustomPWEnum.None;
        /// <summary>
        /// Used only as the sender when ChangeParameterEvent is raised.
        /// </summary>
        ChangeableDisplay CurrentDisplay;
        public Mode CurrentInputMode = Mode.Speed;

        /// <summary>
        /// Shows the placeholder, subscribes to language changes and applies the localized captions
        /// once right away, so the texts are set before the first switch of language.
        /// </summary>
        public InputNewValueBase()
        {
            this.InitializeComponent();
            CurrentValueString = EmptyString;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Reapplies every localized caption. tbc, the label on the separator key, is set to the
        /// decimal separator of the current number format.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            OkText.Text = (CurrentInputMode == Mode.Quickstart) ? GuiHelper.GetString("Quickstart") : GuiHelper.GetString("OK");
            CorrectText.Text = GuiHelper.GetString("Correct");
            Abortext.Text = GuiHelper.GetString("Abort");
            ChangeParameterText.Text = GuiHelper.GetString("ChangeParameter");
            tbc.Text = DisplayOptionsManagement.GetInstance.CurrentNumberIfo.NumberDecimalSeparator;
            FallPreventionText.Text = GuiHelper.GetString("FallPreventionText");
            WrongPin.Text = GuiHelper.GetString("WrongPin");
        }
        public event EventHandler ValueIsCorrectChanged;
        public event EventHandler ChangeParameterEvent;

        /// <summary>
        /// No separate flag exists; the value is read back from the brush that SetValueIsCorrect
        /// last assigned.
        /// </summary>
        public bool ValueIsCorrect
        {
            get
            {
                return (ValueText.Foreground == BrushOK);
            }
        }

        /// <summary>
        /// Off the UI thread the call is queued and returns at once, so ValueIsCorrect read
        /// straight afterwards still shows the old state. ValueIsCorrectChanged is raised on every
        /// call, even when the colour does not change.
        /// </summary>
        void SetValueIsCorrect(bool correct)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { SetValueIsCorrect(correct); }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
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
                    ValueIsCorrectChanged(this, new EventArgs());
                }
            }
        }

        public event EventHandler<EventArgs> Apply;
        public event EventHandler<EventArgs> AbortInput;

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            // nothing to do
        }
        public void Press(Point p)
        {

        }

        /// <summary>
        /// Builds a format hint from MaxValue alone. For example, 7200 s gives 120 minutes and 2
        /// hours, so "h:mm:ss". 36000 s gives 10 hours, so "hh:mm:ss". 45 s gives "ss".
        /// </summary>
        private void SetUnitStringTimeMode()
        {
            double minutes = MaxValue / 60;
            double hours = minutes / 60;
            UnitString = (hours >= 10 ? "hh:" : hours >= 1 ? "h:" : "") + (minutes >= 1 ? "mm:" : "") + "ss";
        }
        /// <summary>
        /// In time mode the separator key inserts colons, so its label becomes ":". The sign key
        /// gets a white background, and Release ignores that key in this mode. Turning time mode on
        /// also sets the unit hint, which rebuilds the range text, and calls Reset, which clears
        /// the entry and any password settings. Turning it off does neither.
        /// </summary>
        public void SetTimeMode(bool isTimeMode)
        {
            IsTimeMode = isTimeMode;
            bpm.Background = IsTimeMode ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Transparent);
            if (isTimeMode)
            {
                tbc.Text = ":";
            }
            else
            {
                tbc.Text = DisplayOptionsManagement.GetInstance.CurrentNumberIfo.NumberDecimalSeparator;
            }
            if (IsTimeMode)
            {
                SetUnitStringTimeMode();
                Reset();
            }
        }

        public string HeaderString
        {
            get
            {
                return MyHeaderString;
            }
            set
            {
                MyHeaderString = value;
                OnPropertyChanged(nameof(HeaderString));
            }
        }

        /// <summary>
        /// The setter raises no change notification. The step width only appears once
        /// PossibleRangeString is set again, so it must be set before the range.
        /// </summary>
        public string StepWidthString
        {
            get
            {
                return MyStepWidthString;
            }
            set
            {
                MyStepWidthString = value;
            }
        }

        public string PossibleRangeString
        {
            get
            {
                return MyPossibleRangeString;
            }
            // Always appends the step width after a space, so an empty step width leaves a
            // trailing blank.
            set
            {
                MyPossibleRangeString = value + " " + this.StepWidthString;
                OnPropertyChanged(nameof(PossibleRangeString));
            }
        }

        /// <summary>
        /// The layout depends on MaxValue, not on secs. With MaxValue 7200 and secs 3725, minutes
        /// is 62, seconds is 5 and hours is 1, giving "1:02:05". With MaxValue 600 and secs 125,
        /// the result is "02:05". With MaxValue of 60 or less, only the seconds are shown, e.g.
        /// "45".
        /// </summary>
        string getTimeFormat(double secs)
        {
            int minutes = (int)(secs / 60);
            int seconds = (int)(secs % 60);
            int hours = minutes / 60;
            if (this.MaxValue > 3600)
            {
                return (hours >= 10 ? hours.ToString("00") : hours.ToString("0")) + ":" + (minutes % 60).ToString("00") + ":" + seconds.ToString("00");
            }
            else
            if (this.MaxValue > 60)
            {
                return minutes.ToString("00") + ":" + seconds.ToString("00");
            }
            else
            {
                return seconds.ToString("00");
            }
        }

        public string UnitString
        {
            get
            {
                return MyUnitString;
            }
            // Rebuilding the range text here uses the MinValue and MaxValue already set. Outside
            // time mode, "N" with DecimalDigits formats in the app culture, so 0 to 100 with one
            // digit reads "0.0 - 100.0 km/h", with that culture's separators.
            set
            {
                MyUnitString = value;
                if (IsTimeMode)
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + getTimeFormat(this.MinValue) + " - " + getTimeFormat(this.MaxValue) + " " + this.UnitString;
                }
                else
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + this.MinValue.ToString("N" + MyDecimalDigits.ToString(),
                            DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " - " + this.MaxValue.ToString("N" + MyDecimalDigits.ToString(),
                        DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + this.UnitString;
                }
                OnPropertyChanged(nameof(UnitString));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Listeners are always notified on the UI thread. From another thread the event is queued
        /// and arrives after this method returns.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(prop));
                }
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                    {
                        if (PropertyChanged != null)
                        {
                            PropertyChanged(this, new PropertyChangedEventArgs(prop));
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Re-validates the current entry before rebuilding the range text. When both limits are
        /// changed, the first setter validates against a mix of the new and old limits, and the
        /// later call's result is the one that stays.
        /// </summary>
        public double MaxValue
        {
            get
            {
                return MyMaxValue;
            }
            set
            {
                // Nothing checks that MaxValue is at least MinValue.
                MyMaxValue = value;
                CheckNewValueString();
                if (IsTimeMode)
                {
                    SetUnitStringTimeMode();
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + getTimeFormat(this.MinValue) + " - " + getTimeFormat(this.MaxValue) + " " + this.UnitString;
                }
                else
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + this.MinValue.ToString("N" + MyDecimalDigits.ToString(),
                            DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " - " + this.MaxValue.ToString("N" + MyDecimalDigits.ToString(),
                        DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + this.UnitString;
                }
            }
        }

        /// <summary>
        /// Same sequence as MaxValue: validate the entry, refresh the time hint if in time mode,
        /// then rebuild the range text.
        /// </summary>
        public double MinValue
        {
            get
            {
                return MyMinValue;
            }
            set
            {
                MyMinValue = value;
                CheckNewValueString();
                if (IsTimeMode)
                {
                    SetUnitStringTimeMode();
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + getTimeFormat(this.MinValue) + " - " + getTimeFormat(this.MaxValue) + " " + this.UnitString;
                }
                else
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + this.MinValue.ToString("N" + MyDecimalDigits.ToString(),
                            DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " - " + this.MaxValue.ToString("N" + MyDecimalDigits.ToString(),
                        DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + this.UnitString;
                }
            }
        }

        /// <summary>
        /// Controls how SetValue formats, how the limits are rounded, how many decimals may be
        /// typed, and whether a separator is allowed. The setter does not rebuild the range text,
        /// so set it before MinValue, MaxValue or UnitString.
        /// </summary>
        public int DecimalDigits
        {
            get
            {
                return MyDecimalDigits;
            }
            set
            {
                MyDecimalDigits = value;
                OnPropertyChanged(nameof(DecimalDigits));
            }
        }

        public string CurrentValueString
        {
            get
            {
                return MyCurrentValueString;
            }
            // Also notifies the masked property, because ValueText may be bound to either one.
            set
            {
                MyCurrentValueString = value;
                OnPropertyChanged(nameof(CurrentValueString));
                OnPropertyChanged(nameof(CurrentPWValueString));
            }
        }

        public bool HidePasswordWithAterixs
        {
            get
            {
                return MyHidePasswordWithAterixs;
            }
            set
            {
                MyHidePasswordWithAterixs = value;
                OnPropertyChanged(nameof(CurrentPWValueString));
            }
        }

        /// <summary>
        /// Masks each character with '*' and shows the placeholder as empty. The setter ignores the
        /// assigned value and only raises the change notification again.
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
                if (!HidePasswordWithAterixs)
                {
                    return MyCurrentValueString;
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
            set
            {
                OnPropertyChanged(nameof(CurrentPWValueString));
            }
        }

        public bool IsPassword
        {
            get
            {
                return MyIsPassword;
            }
            // Replaces the Text binding of ValueText on every assignment. A password entry binds
            // to the masked text; anything else binds to the plain text.
            set
            {
                MyIsPassword = value;
                Binding b = new Binding();
                b.Source = this;
                if (value)
                {
                    b.Path = new PropertyPath(nameof(CurrentPWValueString));
                }
                else
                {
                    b.Path = new PropertyPath(nameof(CurrentValueString));
                }
                ValueText.SetBinding(TextBlock.TextProperty, b);
            }
        }

        /// <summary>
        /// Formats with the "N" pattern, which adds group separators, e.g. 1234.5 with one digit
        /// becomes "1,234.5" in an English culture. The numeric branch of CheckNewValueString
        /// accepts that text because it parses with NumberStyles.Any.
        /// </summary>
        public void SetValue(double value)
        {
            CurrentValue = value;
            CurrentValueString = value.ToString("N" + DecimalDigits.ToString(), DisplayOptionsManagement.GetInstance.CurrentNumberIfo);
            IsInitValue = true;
            CheckNewValueString();
        }

        /// <summary>
        /// ChangeParameter is tested first and ends the call if it was hit. Otherwise only the
        /// first button containing the point acts. The bc key sends "." as a separator or colon
        /// request, and OK only reacts while it is enabled.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, ChangeParameter) && ChangeParameter.IsVisible)
            {
                if (ChangeParameterEvent != null)
                {
                    ChangeParameterEvent(CurrentDisplay, new EventArgs());
                }
                return;
            }
            if (GuiHelper.IsPointInControl(p, b1))
            {
                NewInputKey("1");
            }
            else
            if (GuiHelper.IsPointInControl(p, b2))
            {
                NewInputKey("2");
            }
            else
            if (GuiHelper.IsPointInControl(p, b3))
            {
                NewInputKey("3");
            }
            else
            if (GuiHelper.IsPointInControl(p, b4))
            {
                NewInputKey("4");
            }
            else
            if (GuiHelper.IsPointInControl(p, b5))
            {
                NewInputKey("5");
            }
            else
            if (GuiHelper.IsPointInControl(p, b6))
            {
                NewInputKey("6");
            }
            else
            if (GuiHelper.IsPointInControl(p, b7))
            {
                NewInputKey("7");
            }
            else
            if (GuiHelper.IsPointInControl(p, b8))
            {
                NewInputKey("8");
            }
            else
            if (GuiHelper.IsPointInControl(p, b9))
            {
                NewInputKey("9");
            }
            else
            if (GuiHelper.IsPointInControl(p, b0))
            {
                NewInputKey("0");
            }
            else
            if (GuiHelper.IsPointInControl(p, bc))
            {
                NewInputKey(".");
            }
            else
            if (GuiHelper.IsPointInControl(p, bpm) && !IsTimeMode)
            {
                NewInputKey("pm");
            }
            else
            if (GuiHelper.IsPointInControl(p, Ok) && Ok.IsEnabled)
            {
                DoOK();
            }
            else
            if (GuiHelper.IsPointInControl(p, Abort))
            {
                if (AbortInput != null)
                {
                    AbortInput(this, new EventArgs());
                }
            }
            else
            if (GuiHelper.IsPointInControl(p, Correct))
            {
                ResetInput();
            }
        }

        /// <summary>
        /// Checks run in a fixed order: range, then placeholder, then password. Apply is raised
        /// only if all three pass. The limits are rounded to DecimalDigits first, so with MaxValue
        /// 99.96 and one digit the bound is 100.0 and 100.0 is accepted. A PIN must therefore also
        /// parse as a number within the range before it is compared.
        /// </summary>
        void DoOK()
        {
            if (!this.CurrentValue.HasValue ||
                this.CurrentValue.Value < Math.Round(this.MinValue, this.DecimalDigits) ||
                this.CurrentValue.Value > Math.Round(this.MaxValue, this.DecimalDigits))
            {
                if (IsPassword)
                {
                    WrongPin.Visibility = Visibility.Visible;
                }
                return;
            }
            if (CurrentValueString == EmptyString)
            {
                return;
            }
            if (this.IsPassword)
            {
                // When a personal password is defined for CustomPWMode, the ExpectedPassword list
                // is skipped and only the personal password can match. Otherwise the list is tried
                // first, and the personal check is a fallback unless the mode is None. Comparison
                // is on the typed text, so "0012" and "12" differ.
                if (this.ExpectedPassword[0] != "")
                {
                    bool match = false;
                    if (!PersonalisationSettings.IsPersonalPasswordDefined(this.CustomPWMode))
                    {
                        foreach (string s in this.ExpectedPassword)
                        {
                            if (s == this.CurrentValueString)
                            {
                                match = true;
                                break;
                            }
                        }
                    }
                    if (!match && (this.CustomPWMode != PersonalisationSettings.CustomPWEnum.None))
                    {
                        if (PersonalisationSettings.CheckPersonalPassword(this.CustomPWMode, this.CurrentValueString))
                        {
                            match = true;
                        }
                    }
                    if (!match)
                    {
                        WrongPin.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }
            if (Apply != null)
            {
                Apply(this, new EventArgs());
            }
        }

        /// <summary>
        /// Leaves CurrentValue at 0 and marks the entry as correct, so an OK pressed straight
        /// afterwards passes the range check when 0 lies in range but then stops at the placeholder
        /// check.
        /// </summary>
        internal void ResetInput()
        {
            WrongPin.Visibility = Visibility.Collapsed;
            CurrentValueString = EmptyString;
            CurrentValue = 0;
            IsInitValue = false;
            SetValueIsCorrect(true);
        }


        /// <summary>
        /// Handles one key. Digits are appended as text; "." means the decimal separator, or a
        /// colon in time mode; "pm" toggles the sign. The method then derives CurrentValue and the
        /// validity colour. Time mode does its own parsing and never calls CheckNewValueString.
        /// </summary>
        void NewInputKey(string s)
        {
            try
            {
                if (IsInitValue)
                {
                    // Writes the field directly and raises no notification. The next assignment
                    // through the property raises it.
                    MyCurrentValueString = EmptyString;
                }
                if (WrongPin.Visibility == Visibility.Visible)
                {
                    WrongPin.Visibility = Visibility.Collapsed;
                }
                IsInitValue = false;
                if (IsTimeMode)
                {
                    // ':' provozierte einen Absturz, wenn die Eingabe länger als ein Datum-Format wird
                    if (CurrentValueString == EmptyString)
                    {
                        CurrentValueString = "";
                    }
                    // cnt is the number of colons already typed, which tells which field the next
                    // digit belongs to.
                    int cnt = CurrentValueString.Length - CurrentValueString.Replace(":", "").Length;
                    bool needsHours = (MaxValue > 3600);
                    bool needsMinutes = (MaxValue > 60);
                    // With two colons the seconds field is full at two digits. "1:02:05" has its
                    // last colon at index 4 and length 7, so further keys, including ".", are
                    // ignored.
                    if (cnt == 2)
                    {
                        int ix = this.CurrentValueString.LastIndexOf(":");
                        if (CurrentValueString.Length - ix > 2)
                        {
                            return; // letzte Stelle nach ':' ist voll
                        }
                    }
                    // The separator key never adds a digit. It adds the first colon only after at
                    // least one digit and when MaxValue is above 60. It adds the second colon only
                    // when an hour field exists, the text has at least two characters and does not
                    // already end in a colon.
                    if (s == "." && IsTimeMode)
                    {
                        if (cnt == 0 && CurrentValueString.Length > 0 && needsMinutes)
                        {
                            CurrentValueString += ":";
                        }
                        else
                        if (cnt == 1 && CurrentValueString.Length > 1 && needsHours && CurrentValueString[CurrentValueString.Length - 1] != ':')
                        {
                            CurrentValueString += ":";
                        }
                        return;
                    }
                    // ix2 stays 0 while there is no colon. A colon is only ever added after a
                    // digit, so 0 never means a colon at the start.
                    int ix2 = 0;
                    if (cnt > 0)
                    {
                        ix2 = CurrentValueString.IndexOf(":");
                    }
                    // Without a colon yet, the hour field may have as many digits as MaxValue /
                    // 3600. For example, 36000 gives 10, so two digits.
                    if (needsHours && ix2 == 0)
                    {
                        if (CurrentValueString.Length > ((int)this.MaxValue / 3600).ToString().Length)
                        {
                            return; // Stunden = Ziffern des oberen Limits -> Voll
                        }
                    }
                    // Total length limits for each layout: hours digits plus ":mm:ss", or 5
                    // characters for "mm:ss", or 2 for "ss".
                    if (needsHours && ix2 != 0 && CurrentValueString.Length >= 6 + ix2)
                    {
                        return; // hh:mm:ss
                    }
                    if (!needsHours && needsMinutes && CurrentValueString.Length >= 5)
                    {
                        return; // mm:ss
                    }
                    if (!needsHours && !needsMinutes && CurrentValueString.Length >= 2)
                    {
                        return; // ss
                    }
                    this.CurrentValueString += s;
                    // Inserts colons automatically once a field is full. With MaxValue 600, typing
                    // 1 and 2 gives "12:". With MaxValue 7200 the hour field has one digit, so "1"
                    // becomes "1:". Typing 3 and 0 then gives length 4 = 3 + ix2, so "1:30"
                    // becomes "1:30:".
                    if (cnt == 0)
                    {
                        if (CurrentValueString.Length == (needsHours ? ((int)this.MaxValue / 3600).ToString().Length : 2))
                        {
                            if (needsMinutes)
                            {
                                CurrentValueString += ":";
                            }
                        }
                    }
                    else if (cnt == 1 && needsHours && CurrentValueString.Length == 3 + ix2)
                    {
                        CurrentValueString += ":";
                    }
                    // Counted again because the automatic colon may just have added a field.
                    cnt = CurrentValueString.Length - CurrentValueString.Replace(":", "").Length;
                    double tmp;
                    if (cnt == 2)
                    {
                        // Hours, minutes and seconds are summed into seconds, with minutes read
                        // from at most two characters. "1:30:15" gives 3600 + 1800 + 15 = 5415.
                        // "1:30:" counts empty seconds as 0, giving 5400. A field above 59 marks
                        // the entry invalid and clears CurrentValue.
                        tmp = double.Parse(CurrentValueString.Substring(0, ix2), DisplayOptionsManagement.MyCurrentCulture) * 3600;
                        int ix = this.CurrentValueString.IndexOf(":");
                        int ix3 = this.CurrentValueString.IndexOf(":", ix + 1);
                        int l = ix3 > -1 ? ix3 - ix - 1 : CurrentValueString.Length - ix - 1;
                        if (l > 2)
                        {
                            l = 2;
                        }
                        double d = double.Parse(CurrentValueString.Substring(ix + 1, l), DisplayOptionsManagement.MyCurrentCulture);
                        if (d > 59)
                        {
                            SetValueIsCorrect(false);
                            this.CurrentValue = null;
                            return;
                        }
                        tmp += d * 60;
                        ix = this.CurrentValueString.IndexOf(":", ix + 1);
                        string s2 = CurrentValueString.Substring(CurrentValueString.IndexOf(":", ix) + 1);
                        if (s2 == "")
                        {
                            s2 = "0";
                        }
                        double j = double.Parse(s2, DisplayOptionsManagement.MyCurrentCulture);
                        if (j > 59)
                        {
                            SetValueIsCorrect(false);
                            this.CurrentValue = null;
                            return;
                        }
                        tmp += j;
                        CurrentValue = tmp;
                    }
                    else
                    if (cnt == 1)
                    {
                        // With one colon, the part before it is taken as hours when an hour field
                        // exists, otherwise as minutes. "12:" right after the automatic colon (ix2
                        // still 0) gives 720 without hours, and "12:30" gives 750.
                        tmp = double.Parse(CurrentValueString.Substring(0, ix2 == 0 ? CurrentValueString.Length - 1 : ix2), DisplayOptionsManagement.MyCurrentCulture) * (needsHours ? 3600 : 60);
                        // With an hour field, the part after the colon counts as minutes. With
                        // MaxValue 7200, "1:30" gives 3600 + 30 × 60 = 5400. Values above 59 are
                        // rejected.
                        if (ix2 > 0 && CurrentValueString.Length > ix2 + 1)
                        {
                            double j = double.Parse(CurrentValueString.Substring(ix2 + 1), DisplayOptionsManagement.MyCurrentCulture);
                            if (j > 59)
                            {
                                SetValueIsCorrect(false);
                                this.CurrentValue = null;
                                return;
                            }
                            tmp += needsHours ? j * 60 : j;
                        }
                        CurrentValue = tmp;
                    }
                    else
                    if (!double.TryParse(this.CurrentValueString, out tmp))
                    {
                        CurrentValue = null;
                    }
                    else
                    {
                        CurrentValue = tmp;
                    }
                    // The final range check uses the unrounded limits, unlike the numeric branch.
                    // A failed parse leaves CurrentValue null, which also fails here.
                    if (!CurrentValue.HasValue ||
                        tmp < this.MinValue ||
                        tmp > this.MaxValue)
                    {
                        this.SetValueIsCorrect(false);
                        this.CurrentValue = null;
                    }
                    else
                    {
                        this.CurrentValue = tmp;
                        SetValueIsCorrect(true);
                    }
                }
                else
                {
                    // The numeric branch edits the text and leaves parsing and range checking to
                    // CheckNewValueString.
                    if (CurrentValueString == EmptyString)
                    {
                        CurrentValueString = "";
                    }
                    // Once the text is 11 characters long, every key is ignored, including the
                    // sign toggle.
                    if (this.CurrentValueString.Length > 10)
                    {
                        return;
                    }

                    if (s == ".")
                    {
                        // Only one separator is allowed, and only if DecimalDigits is above 0.
                        // Both "." and "," count as an existing separator, and the app culture's
                        // own separator is what gets appended.
                        if (!this.CurrentValueString.Contains(".") && !CurrentValueString.Contains(",") && this.DecimalDigits > 0)
                        {
                            CurrentValueString += DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator;
                        }
                    }
                    else
                    if (s == "pm")
                    {
                        // Toggles a leading minus. On an empty entry this leaves "-", which fails
                        // to parse and turns the text red.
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
                        // Limits digits after the separator. With one digit, "12.3" has the
                        // separator at index 2 and length 4 ≥ 2 + 1 + 1, so a further digit is
                        // ignored.
                        int pos = CurrentValueString.IndexOf(DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator);
                        if (pos > 0)
                        {
                            if (CurrentValueString.Length >= pos + 1 + DecimalDigits)
                            {
                                return; // max decimal digits reached
                            }
                        }
                        CurrentValueString += s;
                    }
                    CheckNewValueString();
                }
            }
            catch (System.Exception)
            {
                // Exceptions from double.Parse on partial time text, such as an empty field, end
                // here and only mark the entry invalid.
                this.SetValueIsCorrect(false);
            }
        }

        /// <summary>
        /// Re-validates the current text and colours it. It is called after each numeric key and
        /// whenever MinValue, MaxValue or SetValue changes. In time mode it reads the text as
        /// minutes and seconds only: the first two characters times 60, plus the rest from the
        /// fourth character on. "02:30" gives 150. This branch leaves CurrentValue untouched.
        /// </summary>
        void CheckNewValueString()
        {
            double? v = null;
            try
            {
                if (IsTimeMode)
                {
                    if (CurrentValueString.Contains(":"))
                    {
                        v = double.Parse(CurrentValueString.Substring(0, 2), DisplayOptionsManagement.MyCurrentCulture) * 60;
                        if (CurrentValueString.Length > 3)
                        {
                            v += double.Parse(CurrentValueString.Substring(3), DisplayOptionsManagement.MyCurrentCulture);
                        }
                    }
                    else
                    { 
                        double d;
                        if (double.TryParse(this.CurrentValueString, out d))
                        {
                            v = d;
                        }
                    }
                    if (!v.HasValue ||
                        v < this.MinValue ||
                        v > this.MaxValue)
                    {
                        this.SetValueIsCorrect(false);
                    }
                    else
                    {
                        this.SetValueIsCorrect(true);
                    }
                }
                else
                {
                    // NumberStyles.Any with the app culture accepts group separators, signs and
                    // surrounding spaces. The placeholder and "-" fail here, which clears
                    // CurrentValue.
                    if (!double.TryParse(this.CurrentValueString, NumberStyles.Any, DisplayOptionsManagement.MyCurrentCulture, out double d))
                    {
                        this.CurrentValue = null;
                        this.SetValueIsCorrect(false);
                    }
                    else
                    {
                        v = d;
                        // Limits are rounded to DecimalDigits, matching the check in DoOK, so a
                        // value that is accepted here also passes there.
                        if (v < Math.Round(this.MinValue, this.DecimalDigits) ||
                            v > Math.Round(this.MaxValue, this.DecimalDigits))
                        {
                            this.SetValueIsCorrect(false);
                            this.CurrentValue = null;
                        }
                        else
                        {
                            this.CurrentValue = v;
                            this.SetValueIsCorrect(true);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // Clears the value and marks it invalid on any exception, so a failed parse never
                // leaves an earlier value behind.
                this.CurrentValue = null;
                this.SetValueIsCorrect(false);
            }
        }

        /// <summary>
        /// The display stored here is handed on as the sender of ChangeParameterEvent when the
        /// ChangeParameter button is released.
        /// </summary>
        public void SetChangeDisplayParameterVisible(bool showChange, ChangeableDisplay currentDisplay)
        {
            CurrentDisplay = currentDisplay;
            ChangeParameter.Visibility = showChange ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the OK caption, its font size and the unit text for each mode. Speed and Elevation
        /// also force IsPassword off, and the other modes leave it as it is. Setting UnitString
        /// also rebuilds the range text from the current limits.
        /// </summary>
        public void SetMode(Mode mode)
        {
            CurrentInputMode = mode;
            if (mode == Mode.Quickstart)
            {
                OkText.Text = GuiHelper.GetString("QuickstartText");
                OkText.FontSize = 40;
                UnitString = SpeedValue.GetCurrentUnitString();
            }
            else
            if (mode == Mode.Speed)
            {
                IsPassword = false;
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = SpeedValue.GetCurrentUnitString();
            }
            else
            if (mode == Mode.Elevation)
            {
                IsPassword = false;
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = ElevationValue.GetCurrentUnitString();
            }
            else
            if (mode == Mode.Power)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = PowerValue.GetCurrentUnitString();
            }
            else
            if (mode == Mode.StartPower)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = PowerValue.GetCurrentUnitString();
            }
            else
            if (mode == Mode.StartTorque)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = "Nm";
            }
            else
            if (mode == Mode.RPM)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = "";
            }
            else
            if (mode == Mode.Torque)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = "Nm";
            }
            else
            if (mode == Mode.Gear || mode == Mode.StartGear)
            {
                OkText.Text = GuiHelper.GetString("OK");
                OkText.FontSize = 63;
                UnitString = "";
            }
        }

        /// <summary>
        /// When disabled, the caller's text is shown at size 35 with the "OkDisabled" image from
        /// the control's resources. When enabled, an empty text falls back to the localized OK,
        /// Quickstart keeps its own caption at size 40, and the "OkEnabled" image is restored.
        /// </summary>
        public void SetOkEnabled(bool enabled, string text)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { SetOkEnabled(enabled, text); }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                Ok.IsEnabled = enabled;
                if (!enabled)
                {
                    OkText.Text = text;
                    OkText.FontSize = 35;
                    Ok.Background = (ImageBrush)Resources["OkDisabled"];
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
                    Ok.Background = (ImageBrush)Resources["OkEnabled"];
                }
            }
        }

        /// <summary>
        /// Clears password settings and any error, restores the default OK caption and enables the
        /// button, then empties the entry. The field is written directly instead of through
        /// HidePasswordWithAterixs, but setting IsPassword to false rebinds to the plain text
        /// anyway. Mode, range and time mode are left unchanged.
        /// </summary>
        public void Reset()
        {
            MyHidePasswordWithAterixs = true;
            IsPassword = false;
            ExpectedPassword = new string[] { "" };
            WrongPin.Visibility = Visibility.Collapsed;
            OkText.Text = GuiHelper.GetString("OK");
            OkText.FontSize = 63;
            Ok.IsEnabled = true;
            ResetInput();
        }

        /// <summary>
        /// Shows the safety grid, queued onto the UI thread if needed. Nothing here hides it again.
        /// </summary>
        public void SetFallPreventionVisible()
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() => { SetFallPreventionVisible(); }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                GridSafety.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sends a character through the same path as a keypad button, so the same length,
        /// separator and range rules apply.
        /// </summary>
        public void NewInputChar(string key)
        {
            NewInputKey(key);
        }

        public void SetMargin(Thickness t)
        {
            MainBorder.Margin = t;
        }

        /// <summary>
        /// Return triggers DoOK only while OK is enabled, and the key is still passed to
        /// GetInputChar afterwards. The "bbs" result clears the whole entry rather than one
        /// character.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (key == Key.Return &&
                Ok.IsEnabled)
            {
                DoOK();
            }
            string newChar = GuiHelper.GetInputChar(key);
            if (newChar != "")
            {
                if (newChar == "bbs")
                {
                    ResetInput();
                }
                else
                {
                    NewInputKey(newChar);
                }
            }
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
