/*
 * Implements a WPF entry control that builds a number, or a time of day in colon-separated fields,
 * from single key strings such as digits, ".", "pm" and "bbs". NewInputKey appends each key to the
 * shown text and updates CurrentValue, which is in seconds in time mode or null when the entry is
 * not valid. It colours the text black or red through SetValueIsCorrect, and ValueIsCorrect reads
 * that colour back. MinValue, MaxValue, UnitString and DecimalDigits feed the range text and the
 * checks, and notifications and colour changes are sent to the control's dispatcher thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System.Windows.Threading;
namespace MCU_VI.GUI.Controls
{
    public partial class UserInput : UserControl, IGuiDialog, INotifyPropertyChanged
    { 
        #region My member variables

    // Properties

        #region Properties that need to be set by the parent

        private string MyHeaderString = "Header";

        private string MyStepWidthString ="";
        private string MyPossibleRangeString ="";
        private string MyUnitString = "km/h";
        private double MyMinValue = 0;
        private double MyMaxValue = 100;
        private int MyDecimalDigits = 1;
        #endregion

        #region Properties that are filled within this class
        /// <summary>
        /// True while the shown text is a preset, at start or after SetValue, so the next key
        /// replaces it instead of extending it.
        /// </summary>
        bool IsInitValue = true;
        /// <summary>
        /// Placeholder shown when nothing is entered. Both branches of NewInputKey turn it into ""
        /// before appending.
        /// </summary>
        string EmptyString = "____";        
        private string MyCurrentValueString;        
        /// <summary>
        /// Null whenever the text does not parse or lies outside the range. In time mode it holds
        /// total seconds.
        /// </summary>
        public double? CurrentValue;
        #endregion
        #endregion

        
        /// <summary>
        /// ValueIsCorrect compares Foreground by reference against this instance, so the valid
        /// colour must be set as this exact object.
        /// </summary>
        Brush BrushOK = new SolidColorBrush(Colors.Black);
        Brush BrushWrong = new SolidColorBrush(Colors.Red);
        
        public event PropertyChangedEventHandler PropertyChanged;        

        /// <summary>
        /// When called off the UI thread, the event is posted with InvokeAsync. It is then raised
        /// later, after the caller has returned.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(delegate()
                {
                    if (PropertyChanged != null)
                    {                        
                            PropertyChanged(this, new PropertyChangedEventArgs(prop));
                    }                    

                }, DispatcherPriority.Normal);
            }
            else
            {
                if (PropertyChanged != null)
                {                    
                    PropertyChanged(this, new PropertyChangedEventArgs(prop));
                }
            }            
        }

        public event EventHandler CurrentValueChanged;

        /// <summary>
        /// InitializeComponent must run first, because the placeholder assignment raises
        /// notifications and later checks touch ValueText.
        /// </summary>
        public UserInput()
        {
            this.InitializeComponent();
            CurrentValueString = EmptyString;
            // The handler is also called once right away, so the control starts in the same state
            // a language change would give.
            DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
        }
        #region interface implementation

        public void Press(Point p)
        {
            ;
        }

        public void Release(Point p)
        {
            ;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// When true, NewInputKey builds a time text of up to three colon-separated fields instead
        /// of a decimal number.
        /// </summary>
        internal bool IsTimeMode = false;

        /// <summary>
        /// Control ends inside one branch. The time branch computes CurrentValue itself, while the
        /// numeric branch edits the text, calls CheckNewValueString and raises CurrentValueChanged.
        /// An exception from any parse lands in the catch and only marks the entry wrong.
        /// </summary>
        public void NewInputKey(string s)
        {
            try
            {
                // "bbs" clears the whole entry rather than removing one character.
                if (s == "bbs")
                {
                    ResetInput();
                    return;
                }

                // Writes the field directly, so no notification fires before the text is rebuilt
                // below.
                if (IsInitValue)
                    MyCurrentValueString = EmptyString;
                IsInitValue = false;

                if (IsTimeMode)
                {
                    if (CurrentValueString == EmptyString)
                    {
                        CurrentValueString = "";
                    }
                    // Counts the colons already present. Zero, one or two decide which field the
                    // next key belongs to.
                    int cnt = CurrentValueString.Length - CurrentValueString.Replace(":", "").Length;
                    bool hasHours = MaxValue > 3600;
                    bool hasMinutes = MaxValue > 60;
                    // With two colons, stops the key once the seconds field holds two digits. For
                    // example, "1:23:45" has length 7 and its last colon at 4, and 7 - 4 = 3 > 2,
                    // so the key is dropped.
                    if (cnt == 2)
                    {
                        int lastCnt = CurrentValueString.LastIndexOf(":");
                        if (CurrentValueString.Length - lastCnt > 2)
                        {
                            return;
                        }
                    }
                    // In time mode "." only closes the current field by adding a colon. It is
                    // otherwise dropped and never becomes a decimal separator.
                    if (s == "." && IsTimeMode)
                    {
                        // The first colon needs at least one digit and a range that has minutes.
                        // The second colon needs hours and must not follow another colon directly.
                        if (cnt==0 && CurrentValueString.Length > 0 && hasMinutes)//first colon
                        {
                            CurrentValueString += ":";
                            return;
                        }
                        else if (cnt == 1 && CurrentValueString.Length > 1 && hasHours && CurrentValueString[CurrentValueString.Length-1]!=':')//hours
                        {
                            CurrentValueString += ":";
                            return;
                        }
                        return;
                    }

                    // idxColon stays 0 when there is no colon, so tests below use 0 to mean "still
                    // in the first field".
                    int idxColon = 0;
                    if (cnt > 0)
                        idxColon = CurrentValueString.IndexOf(":");

                    // In the first field with hours, its length is limited to the digit count of
                    // the largest hour. For MaxValue 36000 that is 10 hours, so two digits.
                    if (hasHours && idxColon ==0)
                    {
                        if (CurrentValueString.Length > ((int)MaxValue/3600).ToString().Length)
                            return;
                    }
                    // With hours, idxColon + 6 characters is a full "h:mm:ss" text. For example,
                    // "1:23:45" has 1 + 6 = 7 characters, so nothing more fits.
                    if (hasHours && idxColon != 0 && CurrentValueString.Length >= 6+idxColon)
                    {
                        return;
                    }
                    // Without hours, "mm:ss" is five characters at most, and without minutes,
                    // seconds alone are two.
                    if (!hasHours && hasMinutes && CurrentValueString.Length >= 5)
                    {
                        return;
                    }
                    if (!hasHours && !hasMinutes && CurrentValueString.Length >= 2)
                    {
                        return;
                    }
                    CurrentValueString += s;
                    if (cnt == 0)
                    {

                        // Adds the colon automatically once the first field is full. With MaxValue
                        // 7200 the hour field is one digit, so "1" becomes "1:". With MaxValue
                        // 3000 the text "12" becomes "12:".
                        if (CurrentValueString.Length == (hasHours ? ((int)MaxValue/3600).ToString().Length : 2))
                        {
                            if (hasMinutes)
                            {
                                CurrentValueString += ":";
                            } 
                        }
                    }
                    else if (cnt == 1 && hasHours && CurrentValueString.Length ==3+idxColon)//mm done
                    {
                        // Closes the minutes field when it has two digits and hours are in use.
                        // For example, "1:2" plus "3" gives "1:23", whose length 4 equals 3 +
                        // idxColon, so the text becomes "1:23:".
                        CurrentValueString += ":";
                    }
                    // Recounted because a colon may have been added automatically just above.
                    cnt = CurrentValueString.Length - CurrentValueString.Replace(":", "").Length;
                    double dblCurrentValue;
                    if (cnt == 2) //hours
                    {
                        // With two colons the first field is hours. For example, "1:23:45" gives
                        // 3600 + 23 * 60 + 45 = 5025 seconds.
                        dblCurrentValue = double.Parse(CurrentValueString.Substring(0,idxColon), DisplayOptionsManagement.MyCurrentCulture)*3600.0;
                        int i = CurrentValueString.IndexOf(":");
                        int j = CurrentValueString.IndexOf(":", i + 1);
                        // The minutes field runs to the second colon, or to the end if there is
                        // none, and at most two characters are read.
                        int length = j > -1 ? j - i - 1 : CurrentValueString.Length - i - 1;
                        if (length > 2)
                            length = 2;
                        double mm = double.Parse(CurrentValueString.Substring(i+1, length), DisplayOptionsManagement.MyCurrentCulture);//minutes
                        // Minutes or seconds above 59 give an invalid entry right away, without
                        // the range check below.
                        if (mm > 59)
                        {
                            SetValueIsCorrect(false);
                            CurrentValue = null;
                            return;
                        }
                        dblCurrentValue += mm *60;
                        i = CurrentValueString.IndexOf(":", i + 1);
                        // An empty seconds field right after the second colon counts as 0, so
                        // "1:23:" already yields 4980.
                        string strSS = CurrentValueString.Substring(CurrentValueString.IndexOf(":", i) + 1);
                        if (strSS == "")
                            strSS = "0";
                        double ss = double.Parse(strSS, DisplayOptionsManagement.MyCurrentCulture);//seconds
                        if (ss > 59)
                        {
                            SetValueIsCorrect(false);
                            CurrentValue = null;
                            return;
                        }
                        dblCurrentValue += ss;
                        CurrentValue = dblCurrentValue;

                    }
                    else if (cnt == 1) //mm
                    {
                        // With one colon, the field before it is scaled as hours when the range has
                        // hours, else as minutes. If this key's digit triggered the auto colon,
                        // idxColon is still 0 and the trailing colon is dropped, e.g. without hours
                        // "12:" gives 720 and "12:34" gives 754.
                        dblCurrentValue = double.Parse(CurrentValueString.Substring(0,idxColon==0? CurrentValueString.Length-1 : idxColon), DisplayOptionsManagement.MyCurrentCulture)*(hasHours ? 3600 : 60);
                        // Text after an existing colon is the second field. It counts as minutes
                        // when hours are in use and as seconds otherwise. For example, with hours
                        // "1:3" gives 3600 + 180 = 3780.
                        if (idxColon>0 && CurrentValueString.Length > idxColon+1)
                        {
                            double ss = double.Parse(CurrentValueString.Substring(idxColon+1), DisplayOptionsManagement.MyCurrentCulture);
                            if (ss > 59)
                            {
                                SetValueIsCorrect(false);
                                CurrentValue = null;
                                return;
                            }
                            dblCurrentValue += ss * (hasHours ? 60 : 1);
                        }
                        CurrentValue = dblCurrentValue;
                    }
                    else
                    {
                        // With no colon the text is read as a plain count, using the thread's
                        // current culture.
                        if (!double.TryParse(CurrentValueString, out dblCurrentValue))
                        {
                            
                            CurrentValue = null;
                        } 
                        else
                            CurrentValue = dblCurrentValue;
                    }
                    // The range test uses the raw bounds, unlike the numeric branch, which rounds
                    // them to DecimalDigits.
                    if (!CurrentValue.HasValue || dblCurrentValue < MinValue || dblCurrentValue > MaxValue)
                    {
                        SetValueIsCorrect(false);
                        CurrentValue = null;
                    }
                    else
                    {
                        CurrentValue = dblCurrentValue;

                        SetValueIsCorrect(true);
                    }
                    
                }
                else
                {
                    if (CurrentValueString == EmptyString)
                    {
                        CurrentValueString = "";
                    }

                    // Keys are dropped once the text has more than 10 characters.
                    if (CurrentValueString.Length > 10)
                    {
                        return;
                    }

                    if (s == ".")
                    {
                        // Only one separator is allowed, and none when DecimalDigits is 0. The
                        // check covers both "." and ",", whatever the culture's separator is.
                        if (!CurrentValueString.Contains(".") &&
                            !CurrentValueString.Contains(",") &&
                            DecimalDigits > 0
                        )
                        {
                            CurrentValueString +=
                                DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator;
                        }
                    }
                    else if (s == "pm")
                    {
                        // "pm" toggles a leading minus sign on whatever is already typed.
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
                        // check that decimal numbers not outnumerate decimal digits property
                        int position = CurrentValueString.IndexOf(
                            DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator
                        );
                        // Position > 0 means a digit stands before the separator. For example,
                        // with DecimalDigits 1, "12.3" has the separator at 2 and length 4 >= 2 +
                        // 1 + 1, so a further digit is rejected.
                        if (position > 0 &&
                            CurrentValueString.Length >= position + 1 + DecimalDigits
                        )
                        {
                            // reject this input!
                            return;
                        }
                        CurrentValueString += s;
                    }
                    // determin if input is valid
                    CheckNewValueString();
                    // Raised after every key handled in the numeric branch, including ones that
                    // left the text invalid.
                    if (CurrentValueChanged != null)
                        CurrentValueChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                // CurrentValue is not cleared here, so it keeps the last value set before the
                // exception.
                SetValueIsCorrect(false);
            }
        }

        public void SetValue(double value)
        {
            CurrentValue = value;
            // The "N" format adds group separators, for example 1234.5 with one digit as "1,234.5"
            // in an English-style format. CheckNewValueString parses with NumberStyles.Any, which
            // accepts them.
            CurrentValueString = value.ToString("N" + DecimalDigits.ToString(),
                DisplayOptionsManagement.GetInstance.CurrentNumberIfo);
            // Marks the text as a preset, so the first key typed afterwards replaces it.
            IsInitValue = true;
            CheckNewValueString();
        }

        /// <summary>
        /// After a reset the placeholder is shown, CurrentValue is null as for no entry, and the
        /// entry is not shown as wrong.
        /// </summary>
        internal void ResetInput()
        {
            CurrentValueString = EmptyString;
            CurrentValue = null;
            IsInitValue = false;
            SetValueIsCorrect(true);
        }

        void SetUnitStringTimeMode()
        {
            // Despite its name, ss holds minutes and hh holds hours of MaxValue. For example,
            // 36000 gives "hh:mm:ss", 7200 gives "h:mm:ss", 120 gives "mm:ss" and 30 gives "ss".
            double ss = MaxValue / 60;
            double hh = ss/60;
            // Going through the UnitString setter also rebuilds PossibleRangeString.
            UnitString = (hh >= 10 ? "hh:" : (hh >= 1 ? "h:" : "")) + (ss >= 1 ? "mm:" : "") + "ss";
        }

        public void SetTimeMode(bool isTimeMode)
        {
            // Turning time mode off leaves UnitString and the range text as they were.
            IsTimeMode = isTimeMode;
            if (IsTimeMode)
            {
                SetUnitStringTimeMode();
                Reset();
            }
        }

        public string HeaderString
        {
            get { return MyHeaderString; }
            set { MyHeaderString = value;OnPropertyChanged("HeaderString");}
        }

        /// <summary>
        /// Has no notification and is only read when PossibleRangeString is set, so it must be
        /// assigned before the range text is built.
        /// </summary>
        public string StepWidthString
        {
            get { return MyStepWidthString; }
            set {MyStepWidthString = value;}
        }

        public string PossibleRangeString
        {
            get { return MyPossibleRangeString; }
            // The step width is appended to every value assigned here, including the range texts
            // built by UnitString, MinValue and MaxValue.
            set { MyPossibleRangeString = value + " "+StepWidthString;OnPropertyChanged("PossibleRangeString");}
        }
        string getTimeFormat(double secs)
        {
            // Fractions of a second are dropped by the int casts. For example, with MaxValue 7200,
            // 5025 seconds gives "1:23:45". With MaxValue at most 3600 the minutes are not
            // wrapped, so 3600 gives "60:00".
            int mm = (int)(secs / 60);
            int ss = (int)(secs % 60);
            int hh = mm / 60;
            if (MaxValue > 3600)
                return ((hh >= 10 ? hh.ToString("00") : hh.ToString("0")) + ":" + (mm % 60).ToString("00") + ":" + ss.ToString("00"));
            else if (MaxValue > 60)
                return (mm.ToString("00") + ":" + ss.ToString("00"));
            else
                return ss.ToString("00");
        }

        /// <summary>
        /// Only re-checks the current text. In time mode it only sets the colour and leaves
        /// CurrentValue alone, while in numeric mode it also updates CurrentValue.
        /// </summary>
        private void CheckNewValueString()
        {
            double? enteredValue = null;
            try
            {
                if (IsTimeMode)
                {
                    if (CurrentValueString.Contains(":"))
                    {
                        // Reads the text as "mm:ss": the first two characters are minutes and the
                        // text from index 3 is seconds. For example, "12:34" gives 754. Any other
                        // layout that fails to parse ends in the catch and is marked wrong.
                        enteredValue = double.Parse(CurrentValueString.Substring(0,2), DisplayOptionsManagement.MyCurrentCulture)*60;
                        if (CurrentValueString.Length > 3)
                        {
                            enteredValue += double.Parse(CurrentValueString.Substring(3), DisplayOptionsManagement.MyCurrentCulture);
                        }
                    }
                    else
                    {
                        double dblTime;
                        if (double.TryParse(CurrentValueString, out dblTime))
                            enteredValue = dblTime;
                    }
                    if (enteredValue == null || enteredValue < MinValue || enteredValue > MaxValue)
                        SetValueIsCorrect(false);
                    else
                    {
                        SetValueIsCorrect(true);
                    }
                }
                else
                {
                    double d;
                    // NumberStyles.Any with the display culture accepts signs, group and decimal
                    // separators as produced by SetValue and the keys.
                    if (!double.TryParse(CurrentValueString,
                        NumberStyles.Any,
                        DisplayOptionsManagement.MyCurrentCulture,
                        out d)
                    )
                    {
                        CurrentValue = null;
                        SetValueIsCorrect(false);
                    }
                    else
                    {
                        enteredValue = d;
                        // The bounds are rounded to DecimalDigits first. For example, MaxValue
                        // 99.96 with one digit becomes 100.0, so "100" is accepted.
                        if (enteredValue < Math.Round(MinValue, DecimalDigits)
                            || enteredValue > Math.Round(MaxValue, DecimalDigits)
                        )
                        {
                            SetValueIsCorrect(false);
                            CurrentValue = null;
                        }
                        else
                        {
                            CurrentValue = enteredValue;
                            SetValueIsCorrect(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Keeps the rule that an invalid entry never leaves a stale CurrentValue.
                CurrentValue = null;
                SetValueIsCorrect(false);
            }
        }

        /// <summary>
        /// Setting the unit rebuilds the localized range text, which combines the "PossibleRange"
        /// label, the formatted bounds and the new unit.
        /// </summary>
        public string UnitString
        {
            get { return MyUnitString; }
            set
            {
                MyUnitString = value;
                // Time bounds use getTimeFormat and numeric bounds use the "N" format with the
                // current decimal digit count.
                if (IsTimeMode)
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " +
                                          getTimeFormat(MinValue) + " - " +
                                          getTimeFormat(MaxValue) + " " + UnitString;
                else
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " +
                                          MinValue.ToString("N" + MyDecimalDigits.ToString(), DisplayOptionsManagement.GetInstance.CurrentNumberIfo)
                                          +
                                          " - " + MaxValue.ToString("N" + MyDecimalDigits.ToString(),
                                              DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + UnitString;

                OnPropertyChanged("UnitString");
            }
        }

        /// <summary>
        /// The current text is re-checked against the new bound before the range text is rebuilt.
        /// </summary>
        public double MaxValue
        {
            get { return MyMaxValue; }
            set
            {
                MyMaxValue = value;
                CheckNewValueString();
                if (IsTimeMode)
                {
                    // In time mode the unit label depends on MaxValue. Its setter already rebuilds
                    // the range text, and the assignment below builds it again with the same
                    // inputs.
                    SetUnitStringTimeMode();
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " +
                                          getTimeFormat(MinValue) + " - " +
                                          getTimeFormat(MaxValue) +  " " + UnitString;
                }
                else
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " +
                                          MinValue.ToString("N" + MyDecimalDigits.ToString(), DisplayOptionsManagement.GetInstance.CurrentNumberIfo)
                                          +
                                          " - " + MaxValue.ToString("N" + MyDecimalDigits.ToString(),
                                              DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + UnitString;
                }
            }
        }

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
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " +
                                          getTimeFormat(MinValue) + " - " +
                                          getTimeFormat(MaxValue) + " " + UnitString;
                }
                else
                {
                    PossibleRangeString = GuiHelper.GetString("PossibleRange") + ": " +
                                          MinValue.ToString("N" + MyDecimalDigits.ToString(), DisplayOptionsManagement.GetInstance.CurrentNumberIfo)
                                          +
                                          " - " + MaxValue.ToString("N" + MyDecimalDigits.ToString(),
                                              DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + UnitString;
                }
            }
        }

        /// <summary>
        /// Changing this does not rebuild the range text, so it should be set before MinValue,
        /// MaxValue or UnitString to show bounds with the right digit count.
        /// </summary>
        public int DecimalDigits
        {
            get { return MyDecimalDigits; }
            set
            {
                MyDecimalDigits = value;
                OnPropertyChanged("DecimalDigits");
            }
        }

        public string CurrentValueString
        {
            get { return MyCurrentValueString; }
            set
            {
                // Raises a second notification under the name CurrentPWValueString, so bindings on
                // that name refresh with each edit as well.
                MyCurrentValueString = value;
                OnPropertyChanged("CurrentValueString");
                OnPropertyChanged("CurrentPWValueString");
            }
        }


        public void HandleLanguageChanged(Object sender, EventArgs e)
        {
            
        }

        public event EventHandler ValueIsCorrectChanged;
        public event EventHandler ChangeParameterEvent;

        public bool ValueIsCorrect
        {
            // The colour is the only record of validity. As a WPF property read, it must happen on
            // the control's dispatcher thread.
            get { return (ValueText.Foreground == BrushOK); }
        }

        void SetValueIsCorrect(bool correct)
        {
            // Off the UI thread the call re-posts itself asynchronously, so the colour change and
            // ValueIsCorrectChanged happen after the caller returns.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(delegate()
                {
                    SetValueIsCorrect(correct);
                }, DispatcherPriority.Normal);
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
                // Raised on every call, even when the colour does not actually change.
                if (ValueIsCorrectChanged != null)
                    ValueIsCorrectChanged(this, new EventArgs());
            }
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            // An empty result means the key has no mapping and is ignored.
            string sInput = GuiHelper.GetInputChar(key, true);
            if (sInput != "")
            {
                // Handles "bbs" here too, giving the same reset as NewInputKey would.
                if (sInput == "bbs")
                {
                    ResetInput();
                }
                else
                {
                    NewInputKey(sInput);
                }
            }
        }

        public bool DoGUIBack()
        {
            return false;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public event EventHandler<EventArgs> Apply;
        public event EventHandler<EventArgs> AbortInput;
        #endregion interface implement
    }
}
