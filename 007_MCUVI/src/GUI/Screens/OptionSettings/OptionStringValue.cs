/*
 * A WPF text-entry dialog that edits one string value: an option value, a serial number or a
 * password. Callers set it up through Reset, SetOption, SetValues or SetPasswordMode, and
 * optionally SetColonMode or HideAbort. Screen touches arrive through Release and physical keys
 * through KeyboardInput, and both pass characters to NewInputKey, which edits CurrentValueString
 * at the text box caret. The text box is bound to either the plain value or an asterisk mask,
 * depending on IsPassword. Confirming runs DoOK, which checks passwords and then raises Apply,
 * while Abort raises AbortInput; after the third wrong password a 30-second countdown on the
 * shared second timer blocks retrying.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.MCU5;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace MCU_VI.GUI.Screens.OptionSettings
{
    /// <summary>
    /// Interaction logic for OptionStringValue.xaml
    /// </summary>
    public sealed partial class OptionStringValue : UserControl, IGuiDialog, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Event argument for results
        /// </summary>
        public event EventHandler<EventArgs> Apply;
        /// <summary>
        /// Event to abort input
        /// </summary>
        public event EventHandler<EventArgs> AbortInput;

        /// <summary>
        /// Backing field for ShowBlur, visible by default; it changes only through SetShowBlur,
        /// which also notifies bindings.
        /// </summary>
        private Visibility MyShowBlur = Visibility.Visible;
        // Real visibility
        public Visibility ShowBlur => this.MyShowBlur;
        public void SetShowBlur(bool show)
        {
            this.MyShowBlur = show ? Visibility.Visible : Visibility.Collapsed;
            // Raises the event directly on the calling thread, unlike OnPropertyChanged, which
            // marshals to the dispatcher.
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ShowBlur)));
        }


        /// <summary>
        /// SetPasswordMode fills this per mode and DoOK compares the typed text against it; WifiPW
        /// mode leaves it untouched, and DoOK does not compare in that mode.
        /// </summary>
        private string ExpectedPassword;
        /// <summary>
        /// When true, DoOK skips the personal-password check for Owner, Perturbation and Unlock and
        /// compares against ExpectedPassword instead.
        /// </summary>
        internal bool IsPWReset = false;
        /// <summary>
        /// Only consulted by DoOK once IsPassword is true; SetPasswordMode overwrites it.
        /// </summary>
        internal OptionsManagement.PasswortMode CurrentPasswordMode = OptionsManagement.PasswortMode.Manufacturer;

        /// <summary>
        /// Property Changed
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        // When a Property has been changed, then notify GUI
        private void OnPropertyChanged(string prop)
        {
            // On the UI thread the event is raised at once; from any other thread it is queued
            // with InvokeAsync so WPF binding listeners run on the dispatcher thread.
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    // The handler is read again inside the queued action, because subscribers can
                    // change between queuing and running.
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Empty String
        /// </summary>
        private string EmptyString = "____";
        /// <summary>
        /// Maximum length of the string, -1 for unlimited length
        /// </summary>
        private int MaxLength = 80;

        /// <summary>
        /// Count of failed tries
        /// </summary>
        private int CountWrongPasswort = 0;
        /// <summary>
        /// Seconds for next try
        /// </summary>
        private int SecondsForNextTry = 0;

        /// <summary>
        /// Initialize Component of Option String
        /// </summary>
        public OptionStringValue()
        {
            // Must run before HandleLanguageChanged, which writes into the named text elements
            // created here.
            this.InitializeComponent();

            // Subscribes to the shared language event, then applies the current language
            // immediately so captions are correct before the first change.
            DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;
            this.HandleLanguageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Refreshes the fixed captions; this also writes TryAgainText without the countdown suffix
        /// until the next timer tick adds it again.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.Abort_OkText.Text = GuiHelper.GetString("Abort");
            this.TryAgainText.Text = GuiHelper.GetString("TryAgain");
            this.WrongPWText.Text = GuiHelper.GetString("WrongPW");
            this.tOK.Text = GuiHelper.GetString("OK");
        }


        /// <summary>
        /// External Key Pressed
        /// </summary>
        /// <param name="er"></param>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Press Event
        /// </summary>
        /// <param name="p"></param>
        public void Press(System.Windows.Point p)
        {
        }

        /// <summary>
        /// Hide Abort Button
        /// </summary>
        internal void HideAbort()
        {
            // Hidden keeps the button's layout space; Release also checks this visibility, so
            // touches on a hidden Abort do nothing.
            this.Abort.Visibility = Visibility.Hidden;
        }

        private bool MyIsPassword = false;
        /// <summary>
        /// The setter rebinds ValueText.Text to either the masked or the plain property, with this
        /// control as source, so OnPropertyChanged notifications drive the displayed text.
        /// </summary>
        private bool IsPassword
        {
            get { return this.MyIsPassword; }
            set
            {
                this.MyIsPassword = value;

                Binding B = new Binding();
                B.Source = this;
                if (value)
                {
                    // Password mode shows one asterisk per character instead of the text.
                    B.Path = new PropertyPath(nameof(this.CurrentPWValueString));
                }
                else
                {
                    B.Path = new PropertyPath(nameof(this.CurrentValueString));
                }
                // SetBinding replaces any binding already on the text box's Text property.
                this.ValueText.SetBinding(TextBox.TextProperty, B);
            }
        }

        /// <summary>
        /// Password Mode
        /// </summary>
        /// <param name="password"></param>
        /// <param name="expected"></param>
        internal void SetPasswordMode(OptionsManagement.PasswortMode password, string expected = "", bool isReset = false)
        {
            // Switches the display to the masked string before the value is cleared, so no earlier
            // text is shown in clear.
            this.IsPassword = true;
            // remember if this a reset of the password
            this.IsPWReset = isReset;
            this.CurrentPasswordMode = password;
            // Cleared to "" rather than the placeholder; the masked getter returns "" for both.
            this.CurrentValueString = "";
            // Each mode chooses the expected pin and the header; the four manufacturer-family
            // modes share ManufacturerPin, and User and EnterNewPW take the expected argument,
            // which defaults to "". WifiPW sets neither, keeping the header and expected value
            // from earlier calls.
            switch (password)
            {
                case OptionsManagement.PasswortMode.ExitToWindows:
                    this.ExpectedPassword = OptionsManagement.ExitToWindowPin;
                    this.HeaderText.Text = GuiHelper.GetString("EnterExitToWindows");
                    break;
                case OptionsManagement.PasswortMode.SetManufacturer:
                case OptionsManagement.PasswortMode.Manufacturer:
                case OptionsManagement.PasswortMode.BurnIn:
                case OptionsManagement.PasswortMode.ResetError:
                    this.ExpectedPassword = OptionsManagement.ManufacturerPin;
                    this.HeaderText.Text = GuiHelper.GetString("EnterPasswordManufacturer");
                    break;
                case OptionsManagement.PasswortMode.Owner:
                    this.ExpectedPassword = OptionsManagement.OwnerPin;
                    this.HeaderText.Text = GuiHelper.GetString("EnterPasswordOwner");
                    break;
                case OptionsManagement.PasswortMode.Perturbation:
                    this.ExpectedPassword = OptionsManagement.PerturbationPin;
                    this.HeaderText.Text = GuiHelper.GetString("EnterPasswordPerturbation");
                    break;
                case OptionsManagement.PasswortMode.Unlock:
                    this.ExpectedPassword = OptionsManagement.UnlockPin;
                    this.HeaderText.Text = GuiHelper.GetString("EnterPasswordUnlock");
                    break;
                case OptionsManagement.PasswortMode.User:
                    this.ExpectedPassword = expected;
                    this.HeaderText.Text = GuiHelper.GetString("EnterPassword");
                    break;
                case OptionsManagement.PasswortMode.EnterNewPW:
                    this.ExpectedPassword = expected;
                    this.HeaderText.Text = GuiHelper.GetString("EnterNewPassword");
                    break;
                case OptionsManagement.PasswortMode.WifiPW:
                    break;
            }
        }

        /// <summary>
        /// Set Option to change
        /// </summary>
        /// <param name="o"></param>
        public void SetOption(Option o)
        {
            // The header shows the option number and its name in the current language, or "N/A"
            // when no name exists for that language.
            if (o.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage))
            {
                this.HeaderText.Text = GuiHelper.GetString("Option") + " " + ((int)o.OptionNumber).ToString() + ": " + o.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage];
            }
            else
            {
                this.HeaderText.Text = "N/A";
            }
            // Only OptionString supplies a value and length limit; for other option types the
            // value and limit from earlier calls stay in place.
            if (o is OptionString)
            {
                this.CurrentValueString = ((OptionString)o).Value;
                this.MaxLength = ((OptionString)o).MaxLength;
            }
            // Checked after the OptionString case, so for the system time option the formatted
            // ValueToString result wins.
            if (o.OptionNumber == OptionsManagement.AvailableOptions.Basic_SystemTime_300)
            {
                this.CurrentValueString = o.ValueToString();
            }
            // Places the caret at the end so new keys append to the loaded value.
            this.ValueText.CaretIndex = this.CurrentValueString.Length;
        }

        /// <summary>
        /// Set MCU5 Option to change
        /// </summary>
        /// <param name="o"></param>
        internal void SetOption(MCU5Option o)
        {
            // Only a null BaseOption is handled here: it loads the current serial text with a
            // 30-character limit, and other options keep the previous value.
            if (o.BaseOption == null)
            {
                // Serial Number
                this.CurrentValueString = MSRMCU5.Instance.CurrentSerialText;
                this.MaxLength = 30;
            }
            this.ValueText.CaretIndex = this.CurrentValueString.Length;
        }

        /// <summary>
        /// Set Values
        /// </summary>
        /// <param name="header"></param>
        /// <param name="value"></param>
        public void SetValues(string header, string value)
        {
            // MaxLength is not changed here, so the limit comes from Reset or an earlier setup
            // call.
            this.HeaderText.Text = header;
            this.CurrentValueString = value;
            this.ValueText.CaretIndex = this.CurrentValueString.Length;
        }

        /// <summary>
        /// Release Event
        /// </summary>
        /// <param name="p">position</param>
        public void Release(System.Windows.Point p)
        {
            // While the try-again overlay is visible, only the TryAgain button reacts and every
            // other touch is swallowed; during the countdown even TryAgain is ignored.
            if (this.GridTryAgain.IsVisible)
            {
                if (GuiHelper.IsPointInControl(p, this.TryAgain, false))
                {
                    if (SecondsForNextTry > 0) { return; }
                    this.GridTryAgain.Visibility = Visibility.Hidden;
                    // Dismissing restores the placeholder, which NewInputKey clears on the first
                    // key.
                    this.CurrentValueString = this.EmptyString;
                }
                return;
            }

            // Buttons are hit-tested in order and the first hit wins; letter keys send lower-case
            // characters, with the top row ordered q w e r t z and umlaut keys included.
            if (GuiHelper.IsPointInControl(p, this.b1, false))
            {
                this.NewInputKey("1");
            }
            else if (GuiHelper.IsPointInControl(p, this.b2, false))
            {
                this.NewInputKey("2");
            }
            else if (GuiHelper.IsPointInControl(p, this.b3, false))
            {
                this.NewInputKey("3");
            }
            else if (GuiHelper.IsPointInControl(p, this.b4, false))
            {
                this.NewInputKey("4");
            }
            else if (GuiHelper.IsPointInControl(p, this.b5, false))
            {
                this.NewInputKey("5");
            }
            else if (GuiHelper.IsPointInControl(p, this.b6, false))
            {
                this.NewInputKey("6");
            }
            else if (GuiHelper.IsPointInControl(p, this.b7, false))
            {
                this.NewInputKey("7");
            }
            else if (GuiHelper.IsPointInControl(p, this.b8, false))
            {
                this.NewInputKey("8");
            }
            else if (GuiHelper.IsPointInControl(p, this.b9, false))
            {
                this.NewInputKey("9");
            }
            else if (GuiHelper.IsPointInControl(p, this.b0, false))
            {
                this.NewInputKey("0");
            }
            else if (GuiHelper.IsPointInControl(p, this.bbs, false))
            {
                // "bbs" is a command token that NewInputKey treats as backspace, not as text.
                this.NewInputKey("bbs");
            }

            else if (GuiHelper.IsPointInControl(p, this.bQ, false))
            {
                this.NewInputKey("q");
            }
            else if (GuiHelper.IsPointInControl(p, this.bW, false))
            {
                this.NewInputKey("w");
            }
            else if (GuiHelper.IsPointInControl(p, this.bE, false))
            {
                this.NewInputKey("e");
            }
            else if (GuiHelper.IsPointInControl(p, this.bR, false))
            {
                this.NewInputKey("r");
            }
            else if (GuiHelper.IsPointInControl(p, this.bT, false))
            {
                this.NewInputKey("t");
            }
            else if (GuiHelper.IsPointInControl(p, this.bZ, false))
            {
                this.NewInputKey("z");
            }
            else if (GuiHelper.IsPointInControl(p, this.bU, false))
            {
                this.NewInputKey("u");
            }
            else if (GuiHelper.IsPointInControl(p, this.bI, false))
            {
                this.NewInputKey("i");
            }
            else if (GuiHelper.IsPointInControl(p, this.bO, false))
            {
                this.NewInputKey("o");
            }
            else if (GuiHelper.IsPointInControl(p, this.bP, false))
            {
                this.NewInputKey("p");
            }
            else if (GuiHelper.IsPointInControl(p, this.bÜ, false))
            {
                this.NewInputKey("ü");
            }

            else if (GuiHelper.IsPointInControl(p, this.bA, false))
            {
                this.NewInputKey("a");
            }
            else if (GuiHelper.IsPointInControl(p, this.bS, false))
            {
                this.NewInputKey("s");
            }
            else if (GuiHelper.IsPointInControl(p, this.bD, false))
            {
                this.NewInputKey("d");
            }
            else if (GuiHelper.IsPointInControl(p, this.bF, false))
            {
                this.NewInputKey("f");
            }
            else if (GuiHelper.IsPointInControl(p, this.bG, false))
            {
                this.NewInputKey("g");
            }
            else if (GuiHelper.IsPointInControl(p, this.bH, false))
            {
                this.NewInputKey("h");
            }
            else if (GuiHelper.IsPointInControl(p, this.bJ, false))
            {
                this.NewInputKey("j");
            }
            else if (GuiHelper.IsPointInControl(p, this.bK, false))
            {
                this.NewInputKey("k");
            }
            else if (GuiHelper.IsPointInControl(p, this.bL, false))
            {
                this.NewInputKey("l");
            }
            else if (GuiHelper.IsPointInControl(p, this.bÖ, false))
            {
                this.NewInputKey("ö");
            }
            else if (GuiHelper.IsPointInControl(p, this.bÄ, false))
            {
                this.NewInputKey("ä");
            }

            else if (GuiHelper.IsPointInControl(p, this.bY, false))
            {
                this.NewInputKey("y");
            }
            else if (GuiHelper.IsPointInControl(p, this.bX, false))
            {
                this.NewInputKey("x");
            }
            else if (GuiHelper.IsPointInControl(p, this.bC, false))
            {
                this.NewInputKey("c");
            }
            else if (GuiHelper.IsPointInControl(p, this.bV, false))
            {
                this.NewInputKey("v");
            }
            else if (GuiHelper.IsPointInControl(p, this.bB, false))
            {
                this.NewInputKey("b");
            }
            else if (GuiHelper.IsPointInControl(p, this.bN, false))
            {
                this.NewInputKey("n");
            }
            else if (GuiHelper.IsPointInControl(p, this.bM, false))
            {
                this.NewInputKey("m");
            }
            else if (GuiHelper.IsPointInControl(p, this.bsc, false))
            {
                this.NewInputKey(",");
            }
            else if (GuiHelper.IsPointInControl(p, this.bc, false))
            {
                // This key types ':' in colon mode and '.' otherwise; SetColonMode also controls
                // whether its grid is shown.
                this.NewInputKey(this.IsColon ? ":" : ".");
            }
            else if (GuiHelper.IsPointInControl(p, this.bm, false))
            {
                this.NewInputKey("-");
            }
            else if (GuiHelper.IsPointInControl(p, this.bs, false))
            {
                // Inserts a space character.
                this.NewInputKey(" ");
            }
            else if (GuiHelper.IsPointInControl(p, this.OK, false))
            {
                // The on-screen OK takes the same path as the Return key in KeyboardInput.
                this.DoOK();
            }
            else if (GuiHelper.IsPointInControl(p, this.Abort, false) && this.Abort.Visibility == Visibility.Visible)
            {
                // Only raised while Abort is visible, so after HideAbort the dialog can be left
                // only through OK.
                if (this.AbortInput != null)
                {
                    this.AbortInput(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Current Value as String
        /// </summary>
        public string CurrentValueString
        {
            get
            {
                return this.MyCurrentValueString;
            }
            set
            {
                // Every assigned value is lowercased, including preset values from SetOption and
                // SetValues, so the stored text and DoOK's comparisons use lower case.
                value = value.ToLower();
                this.MyCurrentValueString = value;
                this.OnPropertyChanged(nameof(CurrentValueString));
                // Both properties are notified so that whichever one the text box is currently
                // bound to refreshes.
                this.OnPropertyChanged(nameof(CurrentPWValueString));
            }
        }
        private string MyCurrentValueString;
        /// <summary>
        /// Current Value as String
        /// </summary>
        public string CurrentPWValueString
        {
            get
            {
                // The placeholder and null both show as nothing; otherwise one asterisk per
                // character, e.g. "1234" shows as "****".
                if (this.MyCurrentValueString == this.EmptyString || this.MyCurrentValueString == null)
                {
                    return "";
                }
                string result = "";
                for (int i = 0; i < this.MyCurrentValueString.Length; i++)
                {
                    result += "*";
                }
                return result;
            }
            set
            {
                // The setter ignores the assigned value and only refreshes bindings; the mask
                // always derives from MyCurrentValueString.
                this.OnPropertyChanged(nameof(CurrentPWValueString));
            }
        }

        /// <summary>
        /// Check input and process
        /// </summary>
        private void DoOK()
        {
            // While the overlay is up, OK acts as a dismiss button; after three or more failures
            // it stays blocked until the countdown reaches zero.
            if (this.TryAgain.IsVisible)
            {
                if (this.CountWrongPasswort >= 3 && this.SecondsForNextTry > 0) { return; } // Do not allow to input wrong PW again silumteneously by clicking each second
                this.GridTryAgain.Visibility = Visibility.Hidden;
                this.CurrentValueString = this.EmptyString;
                return;
            }

            // Owner, Perturbation and Unlock accept a personal password when one is defined and
            // this is not a reset; otherwise they fall back to the default pin.
            if (this.IsPassword)
            {
                // Check for owner / perturbation / unlock
                if (this.CurrentPasswordMode == OptionsManagement.PasswortMode.Owner ||
                        this.CurrentPasswordMode == OptionsManagement.PasswortMode.Perturbation ||
                        this.CurrentPasswordMode == OptionsManagement.PasswortMode.Unlock)
                {
                    // Check if this is the Rest, and the user has set a new personal PW: 
                    if (!this.IsPWReset)
                    {
                        // E.g. Owner with a personal password defined and no reset: only the
                        // personal password is checked, and the default-pin block below is
                        // skipped, so the default pin is not accepted.
                        if (PersonalisationSettings.IsPersonalPasswordDefined(this.CurrentPasswordMode))
                        {
                            if (this.CurrentPasswordMode == OptionsManagement.PasswortMode.Owner)
                            {
                                // check for personal PW
                                if (!PersonalisationSettings.CheckPersonalPassword(PersonalisationSettings.CustomPWEnum.Owner, this.CurrentValueString))
                                {
                                    this.ShowWrongPassword();
                                    return;
                                }
                            }
                            else if (this.CurrentPasswordMode == OptionsManagement.PasswortMode.Perturbation)
                            {
                                // check for personal PW
                                if (!PersonalisationSettings.CheckPersonalPassword(PersonalisationSettings.CustomPWEnum.Pertrubation, this.CurrentValueString))
                                {
                                    this.ShowWrongPassword();
                                    return;
                                }
                            }
                            else if (this.CurrentPasswordMode == OptionsManagement.PasswortMode.Unlock)
                            {
                                // check for personal PW
                                if (!PersonalisationSettings.CheckPersonalPassword(PersonalisationSettings.CustomPWEnum.Unlock, this.CurrentValueString))
                                {
                                    this.ShowWrongPassword();
                                    return;
                                }
                            }
                        }
                    }
                    // Check for default PW in case that a personal PW is not defined or is reset
                    if (this.IsPWReset || !PersonalisationSettings.IsPersonalPasswordDefined(this.CurrentPasswordMode))
                    {
                        // Reached on a reset or when no personal password exists; the typed text
                        // must equal ExpectedPassword exactly.
                        if (this.CurrentValueString != this.ExpectedPassword)
                        {
                            this.ShowWrongPassword();
                            return;
                        }
                    }
                }
                else if (this.CurrentPasswordMode != OptionsManagement.PasswortMode.EnterNewPW &&
                        this.CurrentPasswordMode != OptionsManagement.PasswortMode.WifiPW &&
                    this.CurrentValueString != this.ExpectedPassword)
                {
                    // Remaining modes need an exact match with ExpectedPassword; EnterNewPW and
                    // WifiPW accept any input, because they collect a new value rather than verify
                    // one.
                    this.ShowWrongPassword();
                    return;
                }
            }
            // Reset Try Again
            this.CountWrongPasswort = 0;

            // Send Value To MCU
            if (this.Apply != null)
            {
                // Listeners are expected to read CurrentValueString themselves, since the event
                // carries no value; non-password input always reaches this point.
                this.Apply(this, new EventArgs());
            }
        }

        /// <summary>
        /// Show the wrong password overlay; from the third wrong try on, the next try waits for the countdown
        /// </summary>
        private void ShowWrongPassword()
        {
            // Each failure shows the overlay and counts up; from the third failure on, every
            // further failure restarts the wait at 30 seconds.
            this.GridTryAgain.Visibility = Visibility.Visible;
            this.CountWrongPasswort++;
            if (this.CountWrongPasswort >= 3)
            {
                this.SecondsForNextTry = 30;
                // Removing before adding keeps exactly one subscription, so repeated failures do
                // not make the countdown tick faster.
                ClockGenerator.GetInstance.SecondTimer -= this.GetInstance_SecondTimer;
                ClockGenerator.GetInstance.SecondTimer += this.GetInstance_SecondTimer;
            }
        }

        /// <summary>
        /// Second Timer Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetInstance_SecondTimer(object sender, ClockGenerator.EventArgsCallback e)
        {
            // Each tick decrements and shows the remaining seconds, e.g. 30 becomes "(29 s)"; text
            // updates go through Dispatcher.Invoke to run on the UI thread.
            if (this.SecondsForNextTry > 0)
            {
                this.SecondsForNextTry--;
                this.Dispatcher.Invoke(() =>
                {
                    this.TryAgainText.Text = GuiHelper.GetString("TryAgain") + " (" + this.SecondsForNextTry.ToString() + " s)";
                });
            }
            else
            {
                // The tick that finds zero unsubscribes and restores the plain caption, so about
                // 31 ticks pass after the third failure before retrying is possible.
                ClockGenerator.GetInstance.SecondTimer -= this.GetInstance_SecondTimer;
                this.Dispatcher.Invoke(() =>
                {
                    this.TryAgainText.Text = GuiHelper.GetString("TryAgain");
                });
            }
        }

        /// <summary>
        /// Chooses what the bc key types; set only through SetColonMode.
        /// </summary>
        private bool IsColon = false;

        /// <summary>
        /// Set display mode to show "." or ":"
        /// </summary>
        /// <param name="colon">true or false</param>
        public void SetColonMode(bool colon)
        {
            this.IsColon = colon;
            this.bcGrid.Visibility = this.IsColon ? Visibility.Visible : Visibility.Collapsed;
        }

        private void NewInputKey(string s)
        {
            // Lowercases the incoming key so keyboard and screen input match the lower-case stored
            // value.
            s = s.ToLower();

            // The placeholder is cleared before the first real key, so it is never edited as text.
            if (this.CurrentValueString == this.EmptyString)
            {
                this.CurrentValueString = "";
            }

            // The limit blocks any growth but still allows backspace, and -1 disables it; e.g.
            // with MaxLength 30 and 30 characters, letters are ignored while "bbs" still deletes.
            if (this.MaxLength != -1 && this.CurrentValueString.Length >= this.MaxLength && s != "bbs")
            {
                return;
            }


            // The "pm" token appends a minus at the end and moves the caret one place right.
            if (s == "pm")
            {
                int i = this.ValueText.CaretIndex; this.CurrentValueString += "-"; this.ValueText.CaretIndex = i + 1;
            }
            else if (s.ToLower() == "bbs")
            {
                // Backspace deletes the character before the caret and moves the caret back one
                // place; at caret 0 nothing changes.
                if (this.ValueText.CaretIndex > 0)
                {
                    int i = this.ValueText.CaretIndex; this.CurrentValueString = this.CurrentValueString.Remove(this.ValueText.CaretIndex - 1, 1); this.ValueText.CaretIndex = i - 1;
                }
            }
            else
            {
                // Input longer than 120 characters is ignored, whatever MaxLength allows.
                if (this.CurrentValueString.Length > 120)
                {
                    return;
                }
                // The caret is read before the value changes and set again afterwards, so typing
                // continues at the same place after the bound text is replaced.
                int i = this.ValueText.CaretIndex;
                // Mid-string input is inserted at the caret, e.g. "abd" with the caret at 2 plus
                // "c" gives "abcd" with the caret at 3; at the end the key is appended.
                if (i < this.CurrentValueString.Length)
                {
                    this.CurrentValueString = this.CurrentValueString.Insert(this.ValueText.CaretIndex, s);
                }
                else
                {
                    this.CurrentValueString += s;
                }
                this.ValueText.CaretIndex = i + 1;
            }
        }

        /// <summary>
        /// Reset Dialog Values
        /// </summary>
        public void Reset()
        {
            // Restores the default limit, dot mode, hidden overlay and placeholder; password mode,
            // failure count and any running countdown are left as they are.
            this.MaxLength = 80;
            this.SetColonMode(false);
            this.GridTryAgain.Visibility = Visibility.Hidden;
            this.CurrentValueString = this.EmptyString;
            // Focus goes to the text box so physical keyboard input and the caret apply to it.
            this.ValueText.Focus();
        }

        /// <summary>
        /// Press keyboard key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDown"></param>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            // Return confirms like OK; other keys are mapped to characters by GetInputChar, an
            // empty result is ignored, and isDown is not used.
            if (key == Key.Return)
            {
                this.DoOK();
            }
            else
            {
                string s = GuiHelper.GetInputChar(key, false);
                if (s != "")
                {
                    this.NewInputKey(s);
                }
            }
        }

        public bool DoGUIBack()
        {
            // Returns false in every case.
            return false;
        }
    }
}
