/*
 * A dialog for entering a date and time as six digit fields: year, month, day, hour, minute and
 * second. Digits come from the on-screen buttons through Release or from the keyboard through
 * KeyboardInput, and both go to NewInputKey. NewInputKey writes to the active field, caps its
 * length and value, and moves on to the next field once the current one is full. SetDateTime fills
 * the header and the fields, and Reset makes the year field active. OK or Return parse all fields
 * into CurrentSetTime before Apply is raised, while Abort raises AbortInput.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;
using MCU_VI.GUI.Screens.ProfileSelection.Editor;

namespace MCU_VI.GUI.Screens.OptionSettings
{
    /// <summary>
    /// Interaktionslogik für OptionDateTime.xaml
    /// </summary>
    public partial class OptionDateTime : UserControl, IGuiDialog
    {
        /// <summary>
        /// Backing field for the field being edited; it stays null until Reset or a tap selects a
        /// field, and while it is null NewInputKey ignores every key.
        /// </summary>
        private TextBlock MyCurrentInput;
        private TextBlock CurrentInput
        {
            get
            {
                return MyCurrentInput;
            }
            set
            {
                // Only the border of the newly selected field gets the active brush and the other
                // five get BrushInactive, so assigning null would leave every border inactive.
                MyCurrentInput = value;
                bYear.BorderBrush = (MyCurrentInput == tbYear)?StepParameterModel.ActiveBorderBrush:BrushInactive;
                bMonth.BorderBrush = (MyCurrentInput == tbMonth) ? StepParameterModel.ActiveBorderBrush : BrushInactive;
                bDay.BorderBrush = (MyCurrentInput == tbDay) ? StepParameterModel.ActiveBorderBrush : BrushInactive;
                bHour.BorderBrush = (MyCurrentInput == tbHour) ? StepParameterModel.ActiveBorderBrush : BrushInactive;
                bMinute.BorderBrush = (MyCurrentInput == tbMinute) ? StepParameterModel.ActiveBorderBrush : BrushInactive;
                bSecond.BorderBrush = (MyCurrentInput == tbSecond) ? StepParameterModel.ActiveBorderBrush : BrushInactive;

                // The first digit after a selection replaces the shown value instead of appending,
                // e.g. a month showing "07" becomes "3" after typing 3.
                FirstInput = true;
            }
        }
        /// <summary>
        /// Border colour for fields that are not being edited.
        /// </summary>
        private SolidColorBrush BrushInactive = new SolidColorBrush(Color.FromArgb(255, 218, 225, 230));
        /// <summary>
        /// Constructor
        /// </summary>
        public OptionDateTime()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised only after TryReadInput succeeded, so handlers can read the entered value from
        /// CurrentSetTime.
        /// </summary>
        public event EventHandler<EventArgs> Apply;
        public event EventHandler<EventArgs> AbortInput;
        /// <summary>
        /// When true, the next key clears the active field before it is applied.
        /// </summary>
        bool FirstInput = true;
        /// <summary>
        /// Holds the preset value from SetDateTime or the last successfully parsed input;
        /// DateTime.MinValue before either happens.
        /// </summary>
        internal DateTime CurrentSetTime = DateTime.MinValue;
        // eine externe Bedienelementveränderung ist eingetroffen
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Only the two button texts follow a language change; the header is set from the option
        /// name in SetDateTime.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // update all static texts
            Abort_OkText.Text = GuiHelper.GetString("Abort");
            TryAgainText.Text=GuiHelper.GetString("TryAgain");
        }
        /// <summary>
        /// s is one digit or "bbs" for backspace.
        /// </summary>
        void NewInputKey(string s)
        {
            if (CurrentInput != null)
            {
                if (FirstInput)
                {
                    CurrentInput.Text = "";
                }
                // Because the field was just cleared when FirstInput is set, a backspace as the
                // first key empties the whole field; the early return leaves FirstInput set.
                if(s=="bbs")
                {
                    if (CurrentInput.Text.Length > 0)
                    {
                        CurrentInput.Text = CurrentInput.Text.Substring(0, CurrentInput.Text.Length - 1);
                    }
                    
                    return;
                }
                else
                {
                    if (CurrentInput == tbYear)
                    {
                        // The year takes at most four digits and has no value limit.
                        if (tbYear.Text.Length > 3)
                            return;
                    }
                    else if (CurrentInput == tbMonth)
                    {
                        if (tbMonth.Text.Length > 1)
                            return;
                        // The candidate text including the new digit is checked, e.g. "1" plus "3"
                        // gives 13 and is rejected, while "0" plus "5" gives 5 and is kept; the
                        // day limit of 31 does not depend on the month.
                        if (int.Parse(CurrentInput.Text+s) > 12)
                            return;
                    }
                    else if (CurrentInput == tbDay)
                    {
                        if (tbDay.Text.Length > 1)
                            return;
                        if (int.Parse(CurrentInput.Text + s) > 31)
                            return;
                    }
                    else if (CurrentInput == tbHour)
                    {
                        if (tbHour.Text.Length > 1)
                            return;
                        if (int.Parse(CurrentInput.Text + s) > 23)
                            return;
                    }
                    else if (CurrentInput == tbMinute)
                    {
                        if (tbMinute.Text.Length > 1)
                            return;
                        if (int.Parse(CurrentInput.Text + s) > 59)
                            return;
                    }
                    else if (CurrentInput == tbSecond)
                    {
                        if (tbSecond.Text.Length > 1)
                            return;
                        if (int.Parse(CurrentInput.Text + s) > 59)
                            return;
                    }
                    // A digit that passes both checks is appended, and later digits append instead
                    // of replacing.
                    CurrentInput.Text += s;
                    FirstInput = false;
                    // check if stage should be switched
                    if (CurrentInput == tbYear)
                    {
                        // A field that just became full hands over to the next field in the order
                        // year, month, day, hour, minute, second, and the property setter moves
                        // the highlight.
                        if (tbYear.Text.Length > 3)
                        {
                            CurrentInput = tbMonth;
                            FirstInput = true;
                        }
                    }
                    else if (CurrentInput == tbMonth)
                    {
                        if (tbMonth.Text.Length > 1)
                        {
                            CurrentInput = tbDay;
                            FirstInput = true;
                        }
                    }
                    else if (CurrentInput == tbDay)
                    {
                        if (tbDay.Text.Length > 1)
                        {
                            CurrentInput = tbHour;
                            FirstInput = true;
                        }
                    }
                    else if (CurrentInput == tbHour)
                    {
                        if (tbHour.Text.Length > 1)
                        {
                            CurrentInput = tbMinute;
                            FirstInput = true;
                        }
                    }
                    else if (CurrentInput == tbMinute)
                    {
                        // The second field has no successor, so once it holds two digits it stays
                        // active and the length check rejects further digits.
                        if (tbMinute.Text.Length > 1)
                        {
                            CurrentInput = tbSecond;
                            FirstInput = true;
                        }
                    }
                }
            }
        }
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (key == Key.Return)
            {
                // Each field is only range-checked on its own, and a field may be empty or "0".
                // An empty field, month or day 0 or a combination such as 31 April is not
                // applied, and the dialog stays open.
                if (!TryReadInput())
                    return;
                if (Apply != null)
                    Apply(this, new EventArgs());
                return;
            }
            // Keys that map to anything other than a digit or "bbs" are ignored.
            String s = GuiHelper.GetInputChar(key, false);
            if (s != "")
            {
                if (s == "bbs" || s == "1" || s == "2" || s == "3" || s == "4" || s == "5" || s == "6" || s == "7" || s == "8" || s == "9" || s == "0")
                {
                    NewInputKey(s);
                }
            }
        }

        public void Press(Point p)
        {
        }

        /// <summary>
        /// Builds the DateTime from all six fields at once. An empty field throws FormatException,
        /// and an impossible value such as month 0 or day 30 in month 02 throws
        /// ArgumentOutOfRangeException. In both cases the method returns false and CurrentSetTime
        /// keeps its previous value.
        /// </summary>
        private bool TryReadInput()
        {
            try
            {
                CurrentSetTime = new DateTime(int.Parse(tbYear.Text), int.Parse(tbMonth.Text), int.Parse(tbDay.Text),
                                                int.Parse(tbHour.Text), int.Parse(tbMinute.Text), int.Parse(tbSecond.Text));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Hit-tests the release point against the input fields, then the digit buttons, backspace,
        /// OK and Abort, and the first match wins.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, tbYear))
            {
                CurrentInput = tbYear;
            }
            else if (GuiHelper.IsPointInControl(p, tbMonth))
            {
                CurrentInput = tbMonth;
            }
            else if (GuiHelper.IsPointInControl(p, tbHour))
            {
                CurrentInput = tbHour;
            }
            else if (GuiHelper.IsPointInControl(p, tbDay))
            {
                CurrentInput = tbDay;
            }
            else if (GuiHelper.IsPointInControl(p, tbMinute))
            {
                CurrentInput = tbMinute;
            }
            else if (GuiHelper.IsPointInControl(p, tbSecond))
            {
                CurrentInput = tbSecond;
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
            else if (GuiHelper.IsPointInControl(p, bbs))
            {
                NewInputKey("bbs");
            }
            else if (GuiHelper.IsPointInControl(p, OK))
            {
                // Same validation as Return on the keyboard, so an invalid entry leaves the dialog
                // open.
                if (!TryReadInput())
                    return;
                if (Apply != null)
                    Apply(this, new EventArgs());

            }
            else if (GuiHelper.IsPointInControl(p, Abort) && Abort.Visibility == Visibility.Visible)
            {
                if (AbortInput != null)
                    AbortInput(this, new EventArgs());
            }
        }

        /// <summary>
        /// The header takes the option name in the current language, or "N/A" if none exists.
        /// </summary>
        internal void SetDateTime(OptionMSR o, DateTime dt)
        {
            if (o.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage))
                HeaderText.Text = o.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage];
            else
                HeaderText.Text = "N/A";

            CurrentSetTime = dt;
            // Fields are zero-padded, e.g. month 3 shows as "03" and the year always shows four
            // digits; the active field is left unchanged, so Reset is needed to select the year.
            tbYear.Text = CurrentSetTime.Year.ToString("0000");
            tbMonth.Text = CurrentSetTime.Month.ToString("00");
            tbDay.Text = CurrentSetTime.Day.ToString("00");
            tbHour.Text = CurrentSetTime.Hour.ToString("00");
            tbMinute.Text = CurrentSetTime.Minute.ToString("00");
            tbSecond.Text = CurrentSetTime.Second.ToString("00");
        }
        public void Reset()
        {
            // Selecting the year through the property highlights it and sets FirstInput, so the
            // next digit starts a new year.
            CurrentInput = tbYear;
        }


        /// <summary>
        /// Always returns false, whatever the state of the dialog.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
