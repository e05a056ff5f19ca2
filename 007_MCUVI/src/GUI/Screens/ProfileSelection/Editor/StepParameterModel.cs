/*
 * Holds one editable step parameter for a profile editor: its bounds, the typed text, the parsed
 * value and whether that value lies in range. Keystrokes enter through NewInputKey, which builds
 * either colon-separated time text (Time, Time_ms, Random) or a signed decimal number and parses
 * it into CurrentValue. SetValue goes the other way: it formats a number into the text and
 * rechecks it through CheckNewValueString. Setting MaxValue, MinValue or UnitString rebuilds the
 * PossibleRangeString hint from the bounds, Mode and unit, so Mode should be set through
 * SetTimeMode before the bounds. Bound text changes raise PropertyChanged, and every validity
 * update raises ValueIsCorrectChanged.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;

namespace MCU_VI.GUI.Screens.ProfileSelection.Editor
{
    public class StepParameterModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Chooses how input is read. Distance, the default, takes decimal numbers. Time takes
        /// h:mm:ss text and NewInputKey stores it in seconds. Time_ms and Random take text with a
        /// millisecond field and NewInputKey stores it in milliseconds.
        /// </summary>
        public enum ModeEnum
        {
            Time,
            Time_ms,
            Distance,
            Random,
        }

        /// <summary>
        /// Only ResetInput reads this, to pick the default CurrentValue it restores; it has no
        /// effect on parsing or checking.
        /// </summary>
        public enum ModelType
        {
            Speed,
            Elevation,
            MaxSpeed,
            MinElevation,
            HR,
            Acceleration,
            Interval
        }

        public static Brush ActiveBorderBrush = new SolidColorBrush(Color.FromRgb(151, 191, 22));

        /// <summary>
        /// When set, SetUnitStringTimeMode takes the unit layout from CurrentValue through
        /// SetActualUnitStringTimeMode instead of from MaxValue.
        /// </summary>
        internal bool IsCursor = false;

        public ModelType CurrentModelType;

        private double? MyElevationSpeed = null;

        public event EventHandler ElevationSpeedChanged;

        public double? ElevationSpeed
        {
            get => MyElevationSpeed;
            // Nullable equality is lifted, so assigning null over null, or an equal number,
            // returns early and raises no ElevationSpeedChanged.
            set
            {
                if (MyElevationSpeed == value)
                    return;
                MyElevationSpeed = value;
                ElevationSpeedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Default range is 0 to 100 with one decimal digit until the owner sets the bounds.
        /// </summary>
        private double MyMaxValue = 100;
        private double MyMinValue = 0;
        private int MyDecimalDigits = 1;

        /// <summary>
        /// Parsed result of the text. The checks set it to null when the text is blank, unparsable
        /// or out of range; ResetInput fills in a per-type default instead.
        /// </summary>
        public double? CurrentValue = null;

        //The Value as User enters it.
        private string MyCurrentValueString;

        /// <summary>
        /// Starts false and changes only through SetValueIsCorrect.
        /// </summary>
        private bool MyValueIsCorrect = false;

        /// <summary>
        /// Marks that nothing is typed yet. NewInputKey and CheckNewValueString compare the text to
        /// this marker by value, and ResetInput writes it back.
        /// </summary>
        public string EmptyString = "__";
        internal ModeEnum Mode = ModeEnum.Distance;
        internal Brush BrushOK = new SolidColorBrush(Colors.Black);
        internal Brush BrushWrong = new SolidColorBrush(Colors.Red);

        /// <summary>
        /// The text starts as the blank marker, and the model subscribes so the decimal separator
        /// in the typed text follows the display culture.
        /// </summary>
        public StepParameterModel()
        {
            MyCurrentValueString = EmptyString;

            DisplayOptionsManagement.GetInstance.LanguageChanged += GetInstance_LanguageChanged;
        }

        /// <summary>
        /// Rewrites both '.' and ',' to the new culture's separator; colons in time text are left
        /// alone. The first write goes to the field silently, and the second reads that result and
        /// goes through the setter, so bindings see the final text once. With culture separator
        /// '.', "12,5" stays as it is after the first step and becomes "12.5" after the second.
        /// CurrentValue is not re-parsed here.
        /// </summary>
        private void GetInstance_LanguageChanged(object sender, EventArgs e)
        {
            if (CurrentValueString != null)
            {
                MyCurrentValueString = CurrentValueString.Replace(".", DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator);
                CurrentValueString = CurrentValueString.Replace(",", DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator);
            }
        }

        public double MaxValue
        {
            get => MyMaxValue;
            set
            {
                // The bound is stored first so that CheckNewValueString and the hint below both
                // see the new maximum.
                MyMaxValue = value;
                CheckNewValueString();
                // In time modes the unit layout is recomputed from MaxValue before the hint is
                // built. Min 0 and Max 5400 in Time give "0:00:00 - 1:30:00 h:mm:ss". The
                // UnitString setter that SetUnitStringTimeMode calls also writes a hint, and the
                // line below replaces it.
                if (Mode == ModeEnum.Time || Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
                {
                    SetUnitStringTimeMode();
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + getTimeFormat(MinValue) + " - " + getTimeFormat(MaxValue) + " " + UnitString;
                }
                else
                {
                    // "N" plus DecimalDigits formats with the current thread culture, including
                    // group separators, so Max 25 with one digit shows "25.0" under an English
                    // culture.
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") +
                    ": " + MinValue.ToString("N" + MyDecimalDigits.ToString()) + " - " + MaxValue.ToString("N" + MyDecimalDigits.ToString()) + " " + UnitString;
                }
            }
        }

        public double MinValue
        {
            get => MyMinValue;
            set
            {
                MyMinValue = value; CheckNewValueString();
                // Unlike MaxValue, only Time gets the time layout here. In Time_ms and Random the
                // hint is numeric unless MaxValue is set after MinValue.
                if (Mode == ModeEnum.Time)
                {
                    SetUnitStringTimeMode();
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + getTimeFormat(MinValue) + " - " + getTimeFormat(MaxValue) + " " + UnitString;
                }
                else
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") +
                ": " + MinValue.ToString("N" + MyDecimalDigits.ToString()) + " - " + MaxValue.ToString("N" + MyDecimalDigits.ToString()) + " " + UnitString;
                }
            }
        }



        /// <summary>
        /// DecimalDigits is used by the "N" formats, by SetValue, and by NewInputKey to allow the
        /// separator key and to cap the digits after it. Changing it does not rebuild
        /// PossibleRangeString.
        /// </summary>
        public int DecimalDigits
        {
            get => MyDecimalDigits;
            set
            {
                MyDecimalDigits = value;
                OnPropertyChanged("DecimalDigits");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter always notifies. A few places write MyCurrentValueString directly, and those
        /// changes reach the UI only with the next setter call.
        /// </summary>
        public string CurrentValueString
        {
            get => MyCurrentValueString;
            set
            {
                MyCurrentValueString = value;
                OnPropertyChanged("CurrentValueString");
            }
        }

        public event EventHandler ValueIsCorrectChanged;

        public bool ValueIsCorrect { get => MyValueIsCorrect; }

        /// <summary>
        /// The event fires on every call, even when the flag does not change, so subscribers can
        /// see repeated notifications with the same ValueIsCorrect.
        /// </summary>
        private void SetValueIsCorrect(bool correct)
        {
            MyValueIsCorrect = correct;

            if (ValueIsCorrectChanged != null)
            {
                ValueIsCorrectChanged(this, new EventArgs());
            }
        }

        private void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        private string MyHeaderString = "Header";
        public string HeaderString
        {
            get => MyHeaderString;
            set
            {
                MyHeaderString = value;
                OnPropertyChanged("HeaderString");
            }
        }

        private string MyPossibleRangeString = "";

        public string PossibleRangeString
        {
            get => MyPossibleRangeString;
            set
            {
                MyPossibleRangeString = value;
                OnPropertyChanged("PossibleRangeString");
            }
        }
        private string getTimeFormat(double secs)
        {
            // The layout follows MaxValue, not secs, so both ends of the range share one shape.
            // With MaxValue 5400, 90 gives "0:01:30"; with MaxValue 600 it gives "01:30".
            // Milliseconds in Time_ms and Random take the value field's layout, "mm:ss:msmsms".
            if (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
                return TimeValueConverter.FormatTimeMilliSeconds((int)secs);
            // The casts truncate, so fractions of a second are dropped. For 3725 this gives mins
            // 62, ss 5 and h 1. The hour layout uses mins % 60 and prints "1:02:05".
            int mins = (int)(secs / 60.0);
            int ss = (int)(secs % 60.0);
            int h = (int)(mins / 60.0);
            if (MaxValue > 3600)
            {
                return (h >= 10 ? h.ToString("00") : h.ToString("0")) + ":" + (mins % 60).ToString("00") + ":" + ss.ToString("00");
            }
            else if (MaxValue > 60)
                return mins.ToString("00") + ":" + ss.ToString("00");

            // With MaxValue of 60 or less only the seconds are shown, so 45 prints as "45".
            return ss.ToString("00");
        }


        /// <summary>
        /// The default unit applies to the numeric modes until SetTimeMode or the owner sets
        /// another.
        /// </summary>
        private string MyUnitString = "km/h";
        public string UnitString
        {
            get => MyUnitString;
            set
            {
                MyUnitString = value;
                // As in MinValue, only Time gets the time-formatted hint here. The hint is rebuilt
                // before PropertyChanged is raised for UnitString.
                if (Mode == ModeEnum.Time)
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " + getTimeFormat(MinValue) + " - " + getTimeFormat(MaxValue) + " " + UnitString;
                }
                else
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") +
                        ": " + MinValue.ToString("N" + MyDecimalDigits.ToString()) + " - " + MaxValue.ToString("N" + MyDecimalDigits.ToString()) + " " + UnitString;
                }
                OnPropertyChanged("UnitString");
            }
        }


        private void SetUnitStringTimeMode()
        {
            if (IsCursor)
            {
                SetActualUnitStringTimeMode();
                return;
            }

            // The maximum is converted to minutes, dividing by 1000 first in the millisecond
            // modes, so the layout is wide enough for the largest allowed value.
            double mins = (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random ? MaxValue / 1000 : MaxValue) / 60;
            double h = mins / 60;
            if (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
            {
                // MaxValue 5400000 gives mins 90 and h 1.5, so the unit string starts with "h:mm:".
                UnitString = (h >= 10 ? "hh:" : h >= 1 ? "h:" : "") + (mins >= 1 ? "mm:" : "") + "ss:msmsms";
            }
            else
            {
                // In Time, MaxValue 600 gives mins 10 and h about 0.17, so the unit is "mm:ss".
                // MaxValue 45 gives only "ss".
                UnitString = (h >= 10 ? "hh:" : h >= 1 ? "h:" : "") + (mins >= 1 ? "mm:" : "") + "ss";
            }
        }


        internal void SetActualUnitStringTimeMode()
        {
            // With no value yet, a plain minutes-and-seconds layout is shown.
            if (CurrentValue == null)
            {
                UnitString = "mm:ss";
            }
            else
            {
                double mins = CurrentValue.Value / 60;
                double h = mins / 60;
                if (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
                {

                    UnitString = (h >= 10 ? "hh:" : h >= 1 ? "h:" : "") + (mins >= 1 ? "mm:" : "") + "ss:msmsms";
                }
                else
                {
                    // In Time the minute and second fields are always shown, and an hour prefix is
                    // added from 3600 on. For example, 4000 gives "h:mm:ss".
                    UnitString = ((h >= 10 ? "hh:" : h >= 1 ? "h:" : "") + "mm:ss");
                }
            }
        }

        /// <summary>
        /// Changes how input is read and then clears it. The UnitString assignment in either branch
        /// rebuilds the range hint from the existing bounds. ResetInput then restores the default
        /// value for CurrentModelType.
        /// </summary>
        public void SetTimeMode(ModeEnum mode)
        {
            Mode = mode;

            if (Mode == ModeEnum.Time || Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
            {
                SetUnitStringTimeMode();
            }
            else
            {
                // Non-time modes take the unit from DistanceValue's current setting.
                UnitString = DistanceValue.GetCurrentUnitString();
            }

            ResetInput();
        }

        /// <summary>
        /// When true, the shown text counts as a preset, and the next key replaces it instead of
        /// appending. It starts true, and SetValue and SetInitValue set it again.
        /// </summary>
        private bool IsInitValue = true;

        /// <summary>
        /// Formats the number into the text for the current mode and then revalidates it, so an
        /// out-of-range value ends up with CurrentValue null and ValueIsCorrect false. The time
        /// formats get the value truncated to int.
        /// </summary>
        public void SetValue(double? value)
        {
            CurrentValue = value;
            if (value == null)
            {
                CurrentValueString = "";
            }
            else if (Mode == ModeEnum.Time)
            {
                CurrentValueString = TimeValueConverter.FormatTime((int)value.Value);
            }
            else if (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
            {
                CurrentValueString = TimeValueConverter.FormatTimeMilliSeconds((int)value.Value);
            }
            else
            {
                // The separator comes from the display culture, and grouping is switched off so
                // the text can be parsed and extended by NewInputKey. With DecimalDigits 1 and
                // separator ',', 1234.56 becomes "1234,6" because "N" rounds.
                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator;
                nfi.NumberGroupSeparator = "";
                CurrentValueString = value.Value.ToString("N" + DecimalDigits.ToString(), nfi);
            }

            IsInitValue = true;
            CheckNewValueString();
        }

        /// <summary>
        /// Only flags the shown text as a preset; the text and CurrentValue are unchanged.
        /// </summary>
        public void SetInitValue()
        {
            IsInitValue = true;
        }

        /// <summary>
        /// Handles one key from the editor keypad. ':' and ',' both act as the separator key ".",
        /// "bbs" clears the input, and "pm" toggles the sign in numeric mode. Any exception from
        /// parsing is caught below.
        /// </summary>
        public void NewInputKey(string s)
        {
            s = s == ":" ? "." : s;
            s = s == "," ? "." : s;

            try
            {
                // "bbs" clears the whole entry through ResetInput, which also restores the type
                // default and marks it valid, rather than removing one character.
                if (s != "" && s == "bbs")
                {
                    ResetInput();
                    return;
                }

                // The first key after a preset wipes it to the blank marker. This write skips
                // notification, and the setter calls that follow publish it.
                if (IsInitValue)
                {
                    MyCurrentValueString = EmptyString;
                }

                IsInitValue = false;

                bool isTimeMode_ms = Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random;

                // Time branch: it limits field lengths, inserts colons as digits are typed, and
                // parses the text into CurrentValue.
                if (Mode == ModeEnum.Time || Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
                {
                    if (CurrentValueString == EmptyString)
                    {
                        CurrentValueString = "";
                    }
                    // The colons are counted before this key is added; the count is taken again
                    // after the colons are inserted.
                    int dots = CurrentValueString.Length - CurrentValueString.Replace(":", "").Length;
                    // Field visibility follows MaxValue in the mode's unit. In Time, MaxValue 5400
                    // enables both the hour and minute fields, and MaxValue 600 enables only
                    // minutes.
                    bool hourmode = ((MaxValue > (isTimeMode_ms ? 3600000 : 3600)));
                    bool minutemode = ((MaxValue > (isTimeMode_ms ? 60000 : 60)));

                    int pos_laster_dot = CurrentValueString.LastIndexOf(":");

                    // With two colons, the last field takes at most two digits in Time or three in
                    // the millisecond modes. "1:30:45" has 7-4=3 characters from the last colon
                    // on, so more digits are ignored.
                    if (dots == 2)
                    {
                        if ((Mode != ModeEnum.Time_ms && Mode != ModeEnum.Random) || (CurrentValueString.Length - pos_laster_dot > 2))
                        {
                            //maximum two letters after the second dot
                            if (CurrentValueString.Length - pos_laster_dot > (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random ? 3 : 2))
                            {
                                return;
                            }
                        }
                    }

                    //return if user enter : ort . -> add another :
                    if (s == ".")
                    {
                        if (dots == 0 && CurrentValueString.Length > 0 && minutemode)
                        {
                            CurrentValueString = CurrentValueString + ":";
                            return;
                        }
                        if (dots == 1 && CurrentValueString.Length > 1 && hourmode)
                        {
                            if (CurrentValueString[CurrentValueString.Length - 1] != ':')
                            {
                                CurrentValueString = CurrentValueString + ":";
                                return;
                            }
                        }
                        if (dots == 1 && CurrentValueString.Length > 1)
                        {
                            if (CurrentValueString[CurrentValueString.Length - 1] != ':')
                            {
                                if (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
                                {
                                    CurrentValueString = CurrentValueString + ":";
                                }
                            }
                        }


                        return;
                    }

                    //position of first dot
                    int posDot = 0;
                    if (dots > 0)
                    {
                        posDot = CurrentValueString.IndexOf(":");
                    }


                    // Length limits in Time mode only: the hour digits may not outnumber the
                    // digits of MaxValue/3600, for example two for 36000.
                    if (Mode != ModeEnum.Time_ms && Mode != ModeEnum.Random)
                    {
                        //not enough fields for more input
                        if (hourmode && posDot == 0)
                        {
                            if (CurrentValueString.Length > (((int)MaxValue) / 3600).ToString().Length)
                            {
                                return;
                            }
                        }            

                        // there should no entry 
                        if (hourmode && posDot != 0 && CurrentValueString.Length >= 6 + posDot)
                        {
                            throw new Exception("TODO SHOULD NOT BE THERE");
                        }


                        //no hours just 2 dots = max 59:59
                        if (!hourmode && minutemode && CurrentValueString.Length >= 5)
                        {
                            return;
                        }
                        else if (!hourmode && !minutemode && CurrentValueString.Length >= 2)
                        {
                            return;
                        }
                    }

                    CurrentValueString = CurrentValueString + s;

                    // A colon is added automatically once the first field is full. That happens
                    // after the hour digits in hour mode, so with MaxValue 5400 typing "1" gives
                    // "1:", and otherwise after two digits, so "10" gives "10:".
                    if (dots == 0)
                    {
                        //auto add :
                        if ((minutemode || isTimeMode_ms) && (CurrentValueString.Length == (hourmode ? (((int)MaxValue) / 3600).ToString().Length : 2)))
                        {
                            CurrentValueString = CurrentValueString + ":";
                        }
                    }

                    if (dots == 1 && hourmode)
                    {
                        //auto add :
                        if ((CurrentValueString.Length == 3 + posDot))
                        {
                            CurrentValueString = CurrentValueString + ":";
                        }
                    }
                    else if (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
                    {
                        if (dots == 1 && !hourmode)
                        {
                            //auto add :
                            if ((CurrentValueString.Length == 3 + posDot))
                            {
                                CurrentValueString = CurrentValueString + ":";
                            }
                        }
                    }


                    // The colons are counted again because auto-insertion may have added one, and
                    // parsing depends on the final layout.
                    dots = CurrentValueString.Length - CurrentValueString.Replace(":", "").Length;

                    //calculate value in seconds - with 2 dots
                    double value;
                    if (dots == 2)
                    {
                        // The fields are read as minutes, seconds and milliseconds. "01:30:250"
                        // gives 60+30+0.25 = 90.25 s, stored as 90250 ms. The seconds field is
                        // read from at most two digits.
                        if (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
                        {
                            value = (double.Parse(CurrentValueString.Substring(0, posDot), DisplayOptionsManagement.MyCurrentCulture) * 60);
                            int posDot1 = CurrentValueString.IndexOf(":");
                            int posDot2 = CurrentValueString.IndexOf(":", posDot1 + 1);
                            int sec = posDot2 > -1 ? posDot2 - posDot1 - 1 : CurrentValueString.Length - posDot1 - 1;
                            if (sec > 2) sec = 2;
                            double dsec = double.Parse(CurrentValueString.Substring(posDot1 + 1, sec), DisplayOptionsManagement.MyCurrentCulture);
                            // A seconds field above 59 makes the entry invalid right away and
                            // skips the range check.
                            if (dsec > 59)
                            {
                                SetValueIsCorrect(false);
                                CurrentValue = null;
                                return;
                            }
                            value += dsec;

                            if (CurrentValueString.Length > posDot2 + 1)
                            {
                                //milliseconds 
                                double dmsec = double.Parse(CurrentValueString.Substring(posDot2 + 1), DisplayOptionsManagement.MyCurrentCulture);
                                value = value + (dmsec / 1000);
                            }

                            value = (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random) ? Math.Round(value * 1000, 0) : value;
                            CurrentValue = value;
                        }
                        else
                        {
                            // The fields are read as hours, minutes and seconds. "1:30:45" gives
                            // 3600+1800+45 = 5445 s.
                            value = (double.Parse(CurrentValueString.Substring(0, posDot), DisplayOptionsManagement.MyCurrentCulture) * 3600);

                            int posDot1 = CurrentValueString.IndexOf(":");
                            int posDot2 = CurrentValueString.IndexOf(":", posDot1 + 1);
                            int min = posDot2 > -1 ? posDot2 - posDot1 - 1 : CurrentValueString.Length - posDot1 - 1;
                            if (min > 2) min = 2;
                            double dmin = double.Parse(CurrentValueString.Substring(posDot1 + 1, min), DisplayOptionsManagement.MyCurrentCulture);
                            if (dmin > 59)
                            {
                                SetValueIsCorrect(false);
                                CurrentValue = null;
                                return;
                            }
                            value += dmin * 60;

                            posDot1 = CurrentValueString.IndexOf(":", posDot1 + 1);
                            // posDot1 now points at the second colon, so s_s is everything after
                            // it. A trailing colon such as "1:30:" reads as 0 seconds, giving
                            // 5400.
                            String s_s = CurrentValueString.Substring(CurrentValueString.IndexOf(":", posDot1) + 1);


                            if (s_s == "") s_s = "0";
                            double secs = double.Parse(s_s, DisplayOptionsManagement.MyCurrentCulture);
                            if (secs > 59)
                            {
                                SetValueIsCorrect(false);
                                CurrentValue = null;
                                return;
                            }
                            value += secs;

                            CurrentValue = value * 1000;
                        }

                    }
                    else if (dots == 1)
                    {
                        // With one colon, the text before it is minutes and the text after it is
                        // seconds. "5:30" gives 330 s, or 330000 in the millisecond modes. "12:"
                        // gives 720 s.
                        value = (double.Parse(CurrentValueString.Substring(0, posDot == 0 ? CurrentValueString.Length - 1 : posDot), DisplayOptionsManagement.MyCurrentCulture) * 60);
                        if (posDot > 0 && CurrentValueString.Length > posDot + 1)
                        {
                            double secs = double.Parse(CurrentValueString.Substring(posDot + 1), DisplayOptionsManagement.MyCurrentCulture);
                            if (secs > 59)
                            {
                                SetValueIsCorrect(false);
                                CurrentValue = null;
                                return;
                            }
                            value += secs;
                        }
                        value = (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random) ? Math.Round(value * 1000, 0) : value;
                        CurrentValue = value;
                    }
                    else
                    {
                        // Digits without a colon are read as minutes with the default culture. "5"
                        // gives 300 s, or 300000 ms in the ms modes. In Time mode without a minute
                        // field they are read as seconds.
                        if (!Double.TryParse(CurrentValueString, out value))
                        {
                            CurrentValue = null;
                        }
                        else
                        {
                            value = (Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random) ? (value * 60 * 1000) : minutemode ? value * 60 : value;
                            CurrentValue = value;
                        }
                    }

                    // The bounds are compared with value in the same unit the branches produced,
                    // seconds in Time and milliseconds otherwise, and CurrentValue gets that value
                    // only when it is in range.
                    if (CurrentValue == null || value < MinValue || value > MaxValue)
                    {
                        SetValueIsCorrect(false);
                        CurrentValue = null;
                    }
                    else
                    {
                        CurrentValue = value;
                        SetValueIsCorrect(true);
                    }

                }
                else
                {
                    // Numeric branch: it edits the text and then leaves parsing and the range
                    // check to CheckNewValueString.
                    if (CurrentValueString == EmptyString)
                    {
                        CurrentValueString = "";
                    }

                    // Keys are ignored once the text is longer than ten characters.
                    if (CurrentValueString.Length > 10)
                    {
                        return;
                    }

                    if (s == ".")
                    {
                        // Only one decimal separator is allowed, and none when DecimalDigits is 0.
                        // Both '.' and ',' are checked, so text carrying either mark blocks
                        // another.
                        if (!CurrentValueString.Contains(".") && !CurrentValueString.Contains(",") && DecimalDigits > 0)
                        {
                            CurrentValueString += DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator;
                        }

                    }
                    else if (s == "pm")
                    {
                        // "pm" toggles a leading minus and leaves the digits unchanged.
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
                        // limit size depending on decimal digits
                        int pos_comma = CurrentValueString.IndexOf(DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator);
                        if (pos_comma > 0 && CurrentValueString.Length >= pos_comma + 1 + DecimalDigits)
                        {
                            return;
                        }

                        CurrentValueString += s;

                    }

                    CheckNewValueString();
                }

            }
            catch (Exception)
            {
                // A parse or substring failure marks the entry invalid, and CurrentValue keeps
                // whatever it held when the exception was thrown.
                SetValueIsCorrect(false);

            }
        }

        /// <summary>
        /// Checks the whole text, for the bound setters, SetValue and numeric keys. In time modes
        /// it only sets ValueIsCorrect and leaves CurrentValue as it is. In numeric mode it also
        /// sets CurrentValue, to null when the text is invalid.
        /// </summary>
        private void CheckNewValueString()
        {
            if (CurrentValueString == EmptyString)
            {
                CurrentValue = null;
                SetValueIsCorrect(false);
                return;
            }

            double? newValue = null;

            try
            {
                if (Mode == ModeEnum.Time || Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random)
                {
                    int posDot = CurrentValueString.IndexOf(":");
                    // When there is no colon or the first colon is the last character, posDot2 is
                    // -1, so hasMM is false.
                    int posDot2 = posDot < CurrentValueString.Length - 1 ? CurrentValueString.IndexOf(":", posDot + 1) : -1;
                    bool hasMM = posDot2 > 0;

                    if (posDot >= 0)
                    {
                        //hours input avaliable
                        if (hasMM)
                        {
                            // Two colons are read as hours, minutes and seconds, or as minutes,
                            // seconds and milliseconds in Time_ms and Random.
                            bool msFields = Mode == ModeEnum.Time_ms || Mode == ModeEnum.Random;
                            // In Time, "1:30:45" gives 3600+1800+45 = 5445 seconds. In the
                            // millisecond modes, "01:30:250" gives 60000+30000+250 = 90250
                            // milliseconds.
                            newValue = double.Parse(CurrentValueString.Substring(0, posDot), DisplayOptionsManagement.MyCurrentCulture) * (msFields ? 60000 : 60 * 60);
                            newValue += double.Parse(CurrentValueString.Substring(posDot + 1, posDot2 - posDot - 1), DisplayOptionsManagement.MyCurrentCulture) * (msFields ? 1000 : 60);
                            if (CurrentValueString.Length > posDot2 + 1)
                            {
                                newValue += double.Parse(CurrentValueString.Substring(posDot2 + 1), DisplayOptionsManagement.MyCurrentCulture);
                            }
                        }
                        //no hours input
                        else
                        {
                            // With one colon the minutes count ×60, and the part after the colon
                            // is added only once the text is longer than three characters.
                            newValue = double.Parse(CurrentValueString.Substring(0, posDot), DisplayOptionsManagement.MyCurrentCulture) * 60;
                            if (CurrentValueString.Length > 3)
                            {
                                posDot2 = CurrentValueString.IndexOf(":", posDot + 1);
                                if (posDot2 >= 0)
                                {
                                    newValue += double.Parse(CurrentValueString.Substring(posDot + 1).Replace(":", DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator), DisplayOptionsManagement.MyCurrentCulture);
                                }
                                else
                                {
                                    newValue += double.Parse(CurrentValueString.Substring(posDot + 1), DisplayOptionsManagement.MyCurrentCulture);
                                }
                            }
                        }

                    }
                    else
                    {
                        // Without a colon, the number is parsed with the current culture and
                        // compared with the bounds as it stands, with no unit scaling.
                        double v;
                        if (Double.TryParse(CurrentValueString, out v))
                        {
                            newValue = v;
                        }
                    }

                    if (newValue == null || newValue < MinValue || newValue > MaxValue)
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
                    double d;
                    // NumberStyles.Any with the display culture accepts a leading sign and that
                    // culture's separators, so "-1,5" parses under a comma culture.
                    if (double.TryParse(CurrentValueString, NumberStyles.Any, DisplayOptionsManagement.MyCurrentCulture, out d))
                    {
                        newValue = d;

                        if (newValue < MinValue || newValue > MaxValue)
                        {
                            SetValueIsCorrect(false);
                            CurrentValue = null;
                        }
                        else
                        {
                            CurrentValue = newValue;
                            SetValueIsCorrect(true);
                        }
                    }
                    else
                    {
                        CurrentValue = null;
                        SetValueIsCorrect(false);
                    }
                }


            }
            catch (Exception)
            {
                CurrentValue = null;
                SetValueIsCorrect(false);
            }
        }

        /// <summary>
        /// Shows the blank marker but stores a per-type default value and marks it valid, so a
        /// cleared field still yields a usable value. IsInitValue becomes false, so the next key
        /// appends to the marker, which NewInputKey then clears.
        /// </summary>
        internal void ResetInput()
        {
            CurrentValueString = EmptyString;
            switch (CurrentModelType)
            {
                case ModelType.Speed:
                    // The default speed takes its sign from the running direction: 0.5 forward,
                    // -0.5 otherwise.
                    CurrentValue = OptionsManagement.GetInstance.RunningDirectionIsForward ? 0.5 : -0.5;
                    break;

                case ModelType.Elevation:
                    CurrentValue = 0.0;
                    break;

                case ModelType.HR:
                    CurrentValue = 140;
                    break;

                case ModelType.MaxSpeed:
                    CurrentValue = 10;
                    break;

                case ModelType.MinElevation:
                    CurrentValue = 0.0;
                    break;
                case ModelType.Acceleration:
                    CurrentValue = 2;
                    break;
                case ModelType.Interval:
                    // The interval default follows Mode: 1000 in Time_ms, 60 in Time, and 100 in
                    // Distance and Random.
                    CurrentValue = (Mode == ModeEnum.Time_ms) ? 1000 : (Mode == ModeEnum.Time) ? 60 : 100;
                    break;
                // Other types keep their current CurrentValue while the text is cleared.
                default:

                    break;
            }
            IsInitValue = false;
            SetValueIsCorrect(true);
        }
    }
}
