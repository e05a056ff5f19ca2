/*
 * Shows the machine's current errors and service notes as a list of ErrorLine rows and lets the
 * user read details, reset entries, open the error history and export the list as a PDF. The list
 * is rebuilt from ErrorManagement whenever its errors or service notes change, with change events
 * marshalled onto the UI thread. Touch input arrives as points through Press and Release, which
 * hit-test them by hand against whichever overlay is open (file-name picker, history, save result,
 * password entry, error info) before the rows and buttons. A reset may first need a PIN: the
 * waiting row is kept in LineToReset under lock(this), and each reset runs
 * ErrorManagement.TryResetError on its own background thread. Printing either asks for a file via
 * a save dialog or writes to a USB drive, then shows a result panel that blocks other hits until
 * it is dismissed.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Screens.OptionSettings;
using MCU_VI.Logic;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Properties;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic for ErrorScreen.xaml
    /// </summary>
    public sealed partial class ErrorScreen : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised when the OK button is released, and also just before an E160 reset is handed off
        /// through TryResetE160.
        /// </summary>
        public event EventHandler Done;
        /// <summary>
        /// Raised in place of the details overlay when an E170 or S170 row asks for details.
        /// </summary>
        public event EventHandler GoToHydraulikErrors;
        /// <summary>
        /// Raised after an E160 row is put into its try-reset state; this control starts no reset
        /// thread of its own for that error.
        /// </summary>
        public event EventHandler TryResetE160;

        /// <summary>
        /// Becomes true after an accepted PIN. While true, every existing and rebuilt row is
        /// unlocked and later resets skip the password prompt. Only Reset clears it.
        /// </summary>
        public bool PasswordSet = false;
        /// <summary>
        /// Row whose reset waits for a PIN, or null when none is waiting. It is read and written
        /// only inside lock(this) because the reset thread and the UI handlers both touch it.
        /// </summary>
        private ErrorLine LineToReset = null;
        private bool MyIsErrorView = true;

        public ErrorScreen()
        {
            InitializeComponent();
            this.MyErrorHistory.Done += MyErrorHistory_Done;
            // Starts password entry empty so no earlier input is carried into the first prompt.
            EnterPassword.CurrentValueString = "";
            this.MyErrorInfo.SetMonoSpace();
            // Errors and service notes share one handler, because the list mixes both and is
            // always rebuilt as a whole.
            ErrorManagement.GetInstance.CurrentErrorsChanged += ErrorManagement_CurrentErrorsChanged;
            ErrorManagement.GetInstance.CurrentServiceNotesChanged += ErrorManagement_CurrentErrorsChanged;
            // Default prompt mode; Line_TryResetError switches it to Owner for certain service
            // codes.
            EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.ResetError, "", false);
            this.EnterPassword.Apply += EnterPassword_Apply;
            this.EnterPassword.AbortInput += EnterPassword_AbortInput;
            this.MyEnterFileName.AbortInput += MyEnterFileName_AbortInput;
            this.MyEnterFileName.Apply += MyEnterFileName_Apply;
            this.MyErrorInfo.Done += MyErrorInfo_Done;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Applies the texts once now, so the current language shows before any LanguageChanged
            // event arrives.
            HandleLanguageChanged(this, new EventArgs());
        }

        private void MyErrorHistory_Done(object sender, EventArgs e)
        {
            this.MyErrorHistory.Visibility = Visibility.Collapsed;
        }

        private void MyEnterFileName_AbortInput(object sender, EventArgs e)
        {
            this.MyEnterFileName.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs once the user has picked a drive in the file-name picker, which Release only opens
        /// when more than one USB drive is present. The export then always goes to USB.
        /// </summary>
        private void MyEnterFileName_Apply(object sender, EventArgs e)
        {
            this.MyEnterFileName.Visibility = Visibility.Collapsed;
            this.Dispatcher.InvokeAsync(async () =>
            {
                // Name is the current time as yyyyMMdd_HHmmss, an underscore, the serial-number
                // option's value, then "_Errors.pdf".
                string rCompleteFileName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_341, typeof(OptionString))).Value + "_Errors.pdf";
                try
                {
                    // The PDF title is the model name, " sn. " and a serial number. An empty
                    // returned string counts as failure; any other value is shown to the user in
                    // brackets as the export location.
                    string tResult = await MCU_VI.Logic.Service.Print.Instance.PrintErrors(rCompleteFileName, true, OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString)).ValueToString() + " sn. " + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value);

                    if (tResult != "")
                    {
                        this.SaveResultText.Text = GuiHelper.GetString("ExportSuccess") + Environment.NewLine + "(" + tResult + ")";
                    }
                    else
                    {
                        this.SaveResultText.Text = GuiHelper.GetString("ErrorOccured");
                    }
                }
                catch (Exception)
                {
                    this.SaveResultText.Text = GuiHelper.GetString("ErrorOccured");
                }

                // The result panel stays up, with hit testing disabled, until Release sees a tap
                // on bSaveResult.
                this.GridSaveResult.Visibility = Visibility.Visible;
                SetHitTestVisible(false);
            });
        }

        /// <summary>
        /// Toggles WPF hit testing for the whole control, which keeps pointer events from reaching
        /// it while a modal panel is shown. Press and Release are called directly with points, so
        /// they still route input.
        /// </summary>
        private void SetHitTestVisible(bool visible)
        {            
            this.IsHitTestVisible = visible;
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // Re-applies the current mode so the password control rebuilds its texts in the new
            // language without changing which PIN it expects.
            EnterPassword.SetPasswordMode(this.EnterPassword.CurrentPasswordMode, "", false);
            this.ErrorHeader.Text = GuiHelper.GetString("ErrorAndServiceHeader");
            Print.Text = GuiHelper.GetString("Print");

            ErrorHistoryText.Text = GuiHelper.GetString("ErrorHistory");
            Save.Text = GuiHelper.GetString("Save");
            tHotline.Text = GuiHelper.GetString("Hotline");
            SafetyNote.Text = GuiHelper.GetString("SafetyNote");
            Send.Text = GuiHelper.GetString("Send");
        }

        /// <summary>
        /// Hides the details overlay and turns hit testing back on.
        /// </summary>
        private void MyErrorInfo_Done(object sender, EventArgs e)
        {
            this.MyErrorInfo.Visibility = Visibility.Collapsed;
            SetHitTestVisible(true);
        }

        /// <summary>
        /// Closing the prompt without a PIN drops the waiting row, so a later correct PIN does not
        /// reset a row the user gave up on.
        /// </summary>
        private void EnterPassword_AbortInput(object sender, EventArgs e)
        {
            this.bEnterPB.Visibility = this.EnterPassword.Visibility = Visibility.Collapsed;
            SetHitTestVisible(true);

            lock (this)
            {
                LineToReset = null;
            }
        }

        /// <summary>
        /// A PIN is accepted if it is the owner PIN in Owner mode, the personal owner password in
        /// any mode, or the manufacturer PIN in any mode except Owner. For example, in Owner mode
        /// the manufacturer PIN is refused unless it also matches the personal owner password.
        /// </summary>
        private void EnterPassword_Apply(object sender, EventArgs e)
        {
            this.bEnterPB.Visibility = this.EnterPassword.Visibility = Visibility.Collapsed;
            SetHitTestVisible(true);

            if ((this.EnterPassword.CurrentPasswordMode == OptionsManagement.PasswortMode.Owner && this.EnterPassword.CurrentValueString == OptionsManagement.OwnerPin)
                || PersonalisationSettings.CheckPersonalPassword(PersonalisationSettings.CustomPWEnum.Owner, EnterPassword.CurrentValueString)
                || (this.EnterPassword.CurrentPasswordMode != OptionsManagement.PasswortMode.Owner && this.EnterPassword.CurrentValueString == OptionsManagement.ManufacturerPin))
            {
                PasswordSet = true;
                // Unlocks every row shown now; rows built later are unlocked by DoErrorsChanged
                // because PasswordSet stays true.
                foreach (var line in MyErrors.Children)
                {
                    ((ErrorLine)line).UnlockReset();
                }

                lock (this)
                {
                    if (this.LineToReset != null)
                    {
                        // Copies the row into a local so the thread keeps working on this row even
                        // if LineToReset is later cleared or replaced.
                        ErrorLine tLineToReset = LineToReset;
                        tLineToReset.ShowTryReset();
                        // The reset runs off the UI thread so a slow TryResetError cannot freeze
                        // the screen; the row shows its try-reset state first and receives the
                        // outcome through SetResetResult.
                        System.Threading.Thread aThread = new System.Threading.Thread(() =>
                        {
                            try
                            {
                                Boolean tResult = false;
                                ErrorLine tLine = tLineToReset;
                                String tErrorString;
                                // The second argument is true when the error's enum name starts
                                // with "E", for example E156_SessionGeneralError, and false for
                                // names such as S101_Service_OilInterval.
                                ErrorManagement.GetInstance.TryResetError(tLine.CurrentError, tLine.CurrentError.ToString().StartsWith("E"), out tResult, out tErrorString);
                                tLine.SetResetResult(tResult);
                            }
                            catch (Exception)
                            {
                                // Reporting the failure can itself throw; that exception is
                                // swallowed so nothing escapes the thread, since an unhandled
                                // exception on a plain thread ends the process.
                                try
                                {
                                    tLineToReset.SetResetResult(false);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        });
                        aThread.Start();
                    }
                }
            }
            else
            {
                // Wrong PIN: the waiting row is dropped without a reset attempt, and PasswordSet
                // keeps its earlier value.
                lock (this)
                {
                    LineToReset = null;
                }
            }
        }

        /// <summary>
        /// ErrorManagement may raise its events from another thread. Those calls are queued on the
        /// dispatcher; calls already on the UI thread rebuild at once.
        /// </summary>
        private void ErrorManagement_CurrentErrorsChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() => { DoErrorsChanged(); });
            }
            else
            {
                DoErrorsChanged();
            }
        }

        /// <summary>
        /// Rebuilds the row list from scratch: one row per current error (SetError with true), then
        /// one per service note (false), then a single row for the MCU5 error unless it is None.
        /// Both collections are enumerated while holding the lock on CurrentErrors, so the list is
        /// not read while that lock is held elsewhere.
        /// </summary>
        private void DoErrorsChanged()
        {
            MyErrors.Children.Clear();
            lock (ErrorManagement.GetInstance.CurrentErrors)
            {                
                foreach (var machineError in ErrorManagement.GetInstance.CurrentErrors)
                {
                    ErrorLine Line = new ErrorLine();
                    // Each row gets a 10-unit gap below it.
                    Line.Margin = new Thickness(0, 0, 0, 10);
                    Line.SetError(machineError, true);

                    // Keeps rows unlocked across rebuilds once a PIN has been accepted, so a
                    // change event does not lock them again.
                    if (this.PasswordSet)
                    {
                        Line.UnlockReset();
                    }

                    MyErrors.Children.Add(Line);
                    // Each new row reports details and reset requests to the handlers below, which
                    // receive it as sender.
                    Line.ShowDetails += Line_ShowDetails;
                    Line.TryResetError += Line_TryResetError;
                }

                foreach (var machineError in ErrorManagement.GetInstance.CurrentServiceNotes)
                {
                    ErrorLine Line = new ErrorLine();
                    Line.Margin = new Thickness(0, 0, 0, 10);
                    Line.SetError(machineError, false);

                    if (this.PasswordSet)
                    {
                        Line.UnlockReset();
                    }

                    MyErrors.Children.Add(Line);
                    Line.ShowDetails += Line_ShowDetails;
                    Line.TryResetError += Line_TryResetError;
                }

                if (ErrorManagement.GetInstance.CurrentErrorMCU5 != ErrorManagement.RunningMachineErrorMCU5.None)
                {
                    ErrorLine Line = new ErrorLine();
                    Line.Margin = new Thickness(0, 0, 0, 10);
                    Line.SetError(ErrorManagement.GetInstance.CurrentErrorMCU5);

                    if (this.PasswordSet)
                    {
                        Line.UnlockReset();
                    }

                    MyErrors.Children.Add(Line);
                    Line.ShowDetails += Line_ShowDetails;
                    Line.TryResetError += Line_TryResetError;
                }
            }
        }

        /// <summary>
        /// Chooses how a reset request from a row is handled. E160 is handed off through Done and
        /// TryResetE160. PasswordSet, S165, E153 and S153 fall through to an immediate background
        /// reset. All other codes open the PIN prompt and park the row in LineToReset, and
        /// EnterPassword_Apply finishes the reset.
        /// </summary>
        private void Line_TryResetError(object sender, EventArgs e)
        {
            if (((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error)
            {
                if (Done != null)
                {
                    Done(this, e);
                }
                ((ErrorLine)sender).ShowTryReset();
                TryResetE160?.Invoke(this, new EventArgs());
                return;
            }
            else
            {
                if (PasswordSet || ((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error ||
                    ((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.S165_ExtFailsafe ||
                    ((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.E153 ||
                    ((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.S153_No_MCU_Communication)
                {
                    // reset later 
                }
                else
                {
                    // Clears input left from an earlier prompt before it is shown again.
                    this.EnterPassword.Reset();
                    // These service and speed codes ask for the owner PIN; every other code uses
                    // the ResetError mode.
                    if (((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.S101_Service_OilInterval ||
                        ((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.S102_Service_Interval ||
                        ((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.E156_SessionGeneralError ||
                        ((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.S130_SpeedIncrement ||
                        ((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.S131_Speed_Tolerance_UperLimit ||
                        ((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.S132_Speed_Tolerance_LowerLimit
                        )
                    {
                        this.EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.Owner, "", false);
                    }
                    else
                    {
                        this.EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.ResetError, "", false);
                    }
                    this.bEnterPB.Visibility = this.EnterPassword.Visibility = Visibility.Visible;
                    // Disables hits on the screen behind the prompt until Apply or AbortInput
                    // hides it again.
                    SetHitTestVisible(false);

                    lock (this)
                    {
                        this.LineToReset = (ErrorLine)sender;
                    }

                    return;
                }
            }

            ((ErrorLine)sender).ShowTryReset();
            // Same background pattern as in EnterPassword_Apply. Here the row is read from sender
            // inside the thread, and any exception is reported as a failed reset.
            System.Threading.Thread aThread = new System.Threading.Thread(() =>
            {
                try
                {
                    Boolean tResult = false;
                    String tErrorString;

                    // The MCU5 row always passes true; other rows pass whether their enum name
                    // starts with "E".
                    if (((ErrorLine)sender).CurrentError == ErrorManagement.RunningMachineError.E999_MCU5_Error)
                    {
                        ErrorManagement.GetInstance.TryResetError(((ErrorLine)sender).CurrentError, true, out tResult, out tErrorString);
                        ((ErrorLine)sender).SetResetResult(tResult);
                    }
                    else
                    {
                        ErrorManagement.GetInstance.TryResetError(((ErrorLine)sender).CurrentError, ((ErrorLine)sender).CurrentError.ToString().StartsWith("E"), out tResult, out tErrorString);
                        ((ErrorLine)sender).SetResetResult(tResult);
                    }
                }
                catch (Exception)
                {
                    ((ErrorLine)sender).SetResetResult(false);
                }
            });
            aThread.Start();
        }


        /// <summary>
        /// Builds the header and info text for a row and shows them in MyErrorInfo. E170/S170 raise
        /// GoToHydraulikErrors instead. E999 looks its texts up by MCU5 code and current language,
        /// and a missing key leaves that text empty. E153_Option uses fixed keys. All other errors
        /// derive resource keys from their enum name.
        /// </summary>
        private void Line_ShowDetails(object sender, EventArgs e)
        {
            String tHeader = "";
            String tInfo = "";
            var tErrorLine = (ErrorLine)sender;
            if (tErrorLine.CurrentError == ErrorManagement.RunningMachineError.E170_Hydraulic_Error
                || tErrorLine.CurrentError == ErrorManagement.RunningMachineError.S170_Hydraulic_Warning)
            {
                GoToHydraulikErrors?.Invoke(this, new EventArgs());
                return;
            }
            else if (tErrorLine.CurrentError == ErrorManagement.RunningMachineError.E999_MCU5_Error)
            {
                if (ErrorManagement.AvailableHeaderTextsMCU5.ContainsKey((int)(tErrorLine.CurrentErrorMCU5)) &&
                        ErrorManagement.AvailableHeaderTextsMCU5[(int)(tErrorLine.CurrentErrorMCU5)].ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage))
                {
                    tHeader = ErrorManagement.AvailableHeaderTextsMCU5[(int)(tErrorLine.CurrentErrorMCU5)][DisplayOptionsManagement.GetInstance.CurrentLanguage];
                }
                if (ErrorManagement.AvailableInfoTextsMCU5.ContainsKey((int)(tErrorLine.CurrentErrorMCU5)) &&
                        ErrorManagement.AvailableInfoTextsMCU5[(int)(tErrorLine.CurrentErrorMCU5)].ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage))
                {
                    tInfo = ErrorManagement.AvailableInfoTextsMCU5[(int)(tErrorLine.CurrentErrorMCU5)][DisplayOptionsManagement.GetInstance.CurrentLanguage];
                }
            }
            else if (tErrorLine.CurrentError == ErrorManagement.RunningMachineError.E153_Option)
            {
                tHeader = GuiHelper.GetString("E153_MissingOption");
                tInfo = GuiHelper.GetString("E153_MissingOptionInfo");
            }
            else
            {
                // The key is the first four characters of the enum name; for example
                // S102_Service_Interval gives header key "S102" and info key "S102Info". Enum
                // names must therefore be at least four characters long.
                String tMsgKey = tErrorLine.CurrentError.ToString().Substring(0, 4);
                if (tErrorLine.CurrentError == ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error)
                {
                    // The E160 header depends on whether the active MSR interface is the MCU5
                    // implementation.
                    if (MSRInterface.GetInstance is Logic.Control.MSR.MCU5.MSRMCU5)
                    {
                        tHeader = GuiHelper.GetString("E160MCU5");
                    }
                    else
                    {
                        tHeader = GuiHelper.GetString("E160MCU6");
                    }

                }
                else
                {
                    tHeader = GuiHelper.GetString(tMsgKey);
                }
                // S130 keeps its own header, "S130", but uses the info text "E130Info".
                if (tMsgKey == "S130")
                {
                    tMsgKey = "E130";
                }

                String tMsgKeyInfo = tMsgKey + "Info";
                // S153 shares E153's info text; its header still comes from "S153".
                if (tMsgKey == "S153")
                {
                    tMsgKeyInfo = "E153Info";
                }
                String tOut = GuiHelper.GetString(tMsgKeyInfo);
                if (tErrorLine.CurrentError == ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error)
                {
                    if (MSRInterface.GetInstance is Logic.Control.MSR.MCU5.MSRMCU5)
                    {
                        tOut = GuiHelper.GetString("E160MCU5Info") + Environment.NewLine;
                    }
                    else
                    {
                        tOut = GuiHelper.GetString("E160MCU6Info") + Environment.NewLine;
                    }
                }
                else if (tErrorLine.CurrentError == ErrorManagement.RunningMachineError.E151_FU_Error && MSRInterface.GetInstance.CurrentFiErrors != 0)
                {
                    tOut = "";
                    if (MSRInterface.GetInstance.CurrentFiErrors == 5)
                    {
                        tOut += GuiHelper.GetString(tMsgKeyInfo + "_5") + Environment.NewLine;
                        tHeader = GuiHelper.GetString(tMsgKey + "_5");
                    }
                    else if (MSRInterface.GetInstance.CurrentFiErrors == 9)
                    {
                        tOut += GuiHelper.GetString(tMsgKeyInfo + "_9") + Environment.NewLine;
                        tHeader = GuiHelper.GetString(tMsgKey + "_9");
                    }
                    else if (MSRInterface.GetInstance.CurrentFiErrors == 16)
                    {
                        tOut += GuiHelper.GetString(tMsgKeyInfo + "_16") + Environment.NewLine;
                        tHeader = GuiHelper.GetString(tMsgKey + "_16");
                    }
                    else if (MSRInterface.GetInstance.CurrentFiErrors == 17)
                    {
                        tOut += GuiHelper.GetString(tMsgKeyInfo + "_17") + Environment.NewLine;
                        tHeader = GuiHelper.GetString(tMsgKey + "_17");
                    }
                    else if (MSRInterface.GetInstance.CurrentFiErrors == 19)
                    {
                        tOut += GuiHelper.GetString(tMsgKeyInfo + "_19") + Environment.NewLine;
                        tHeader = GuiHelper.GetString(tMsgKey + "_19");
                    }
                    else if (MSRInterface.GetInstance.CurrentFiErrors == 20)
                    {
                        tOut += GuiHelper.GetString(tMsgKeyInfo + "_20") + Environment.NewLine;
                        tHeader = GuiHelper.GetString(tMsgKey + "_20");
                    }
                    else if (MSRInterface.GetInstance.CurrentFiErrors == 21)
                    {
                        tOut += GuiHelper.GetString(tMsgKeyInfo + "_21") + Environment.NewLine;
                        tHeader = GuiHelper.GetString(tMsgKey + "_21");
                    }
                    else if (MSRInterface.GetInstance.CurrentFiErrors == 22)
                    {
                        tOut += GuiHelper.GetString(tMsgKeyInfo + "_22") + Environment.NewLine;
                        tHeader = GuiHelper.GetString(tMsgKey + "_22");
                    }
                    else if (MSRInterface.GetInstance.CurrentFiErrors == 23)
                    {
                        tOut += GuiHelper.GetString(tMsgKeyInfo + "_23") + Environment.NewLine;
                        tHeader = GuiHelper.GetString(tMsgKey + "_23");
                    }
                    else if (MSRInterface.GetInstance.CurrentFiErrors == 32)
                    {
                        tOut += GuiHelper.GetString(tMsgKeyInfo + "_32") + Environment.NewLine;
                        tHeader = GuiHelper.GetString(tMsgKey + "_32");
                    }
                }
                // Falls back to the general info text when no specific text was found or the
                // lookup returned nothing.
                if (tOut == "" || tOut == null)
                {
                    tOut = GuiHelper.GetString("S_E_InfoGeneral");
                }
                tInfo = tOut;
            }

            // A missing header is shown as blank, while a missing info text falls back to the
            // general message.
            if (tHeader == null)
            {
                tHeader = "";
            }

            if (tInfo == null)
            {
                tInfo = GuiHelper.GetString("S_E_InfoGeneral");
            }

            MyErrorInfo.SetText(tHeader, tInfo);
            // The overlay takes this control's own visibility, so it only appears while the popup
            // itself is visible.
            MyErrorInfo.Visibility = this.Visibility;
        }

        /// <summary>
        /// External key changes are not handled by this popup.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }

        /// <summary>
        /// Only the password control reacts to presses, and only while it is visible and contains
        /// the point. While the file-name picker is open, presses are ignored; everything else acts
        /// on Release.
        /// </summary>
        public void Press(Point p)
        {
            if (MyEnterFileName.Visibility == Visibility.Visible)
            {
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.EnterPassword) && this.EnterPassword.Visibility == Visibility.Visible)
            {
                this.EnterPassword.Press(p);
                return;
            }
        }

        /// <summary>
        /// Routes a release to the first match in priority order: file-name picker, history,
        /// save-result dismissal, password entry, error info, history button, print button (only
        /// while the info overlay is closed), then the rows and the OK button.
        /// </summary>
        public void Release(Point p)
        {
            if (MyEnterFileName.Visibility == Visibility.Visible)
            {
                this.MyEnterFileName.Release(p);
                return;
            }

            if (MyErrorHistory.IsVisible)
            {
                MyErrorHistory.Release(p);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bSaveResult) && this.GridSaveResult.Visibility == Visibility.Visible)
            {
                // Dismissing the export result is the only way to turn hit testing back on after
                // an export.
                this.GridSaveResult.Visibility = Visibility.Collapsed;
                SetHitTestVisible(true);
            }
            else if (GuiHelper.IsPointInControl(p, this.EnterPassword) && this.EnterPassword.Visibility == Visibility.Visible)
            {
                this.EnterPassword.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, this.MyErrorInfo) && this.MyErrorInfo.Visibility == Visibility.Visible)
            {
                this.MyErrorInfo.Release(p);
            }
            else if (GuiHelper.IsPointInControl(p, this.ErrorHistrory))
            {
                this.LoadErrorHistory();
            }
            else if (GuiHelper.IsPointInControl(p, this.PrintErrors) && MyErrorInfo.Visibility == Visibility.Collapsed)
            {
                // Runs the export on the dispatcher so the awaited print call continues on the UI
                // thread and can update the result panel.
                this.Dispatcher.InvokeAsync(async () =>
                {
                    String rFileName = "";
                    Boolean rToUsb = true;
                    // With window control the user picks the path in a save dialog and the file is
                    // not sent to USB; cancelling the dialog ends the export silently.
                    if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                    {
                        String resultWindow = GuiHelper.SelectSaveFile("pdf files (*.pdf)|*.pdf", DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_341, typeof(OptionString))).Value + "_Errors");
                        if (resultWindow != null)
                        {
                            rFileName = resultWindow;
                            rToUsb = false;
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Without a removable drive, only the NoUSB message is shown.
                        if (!CommonFunctions.IsRemovableDevicePresent())
                        {
                            this.SaveResultText.Text = GuiHelper.GetString("NoUSB");
                            this.GridSaveResult.Visibility = Visibility.Visible;
                            SetHitTestVisible(false);
                            return;
                        }
                        // With several drives, the export is left to the picker and continues in
                        // MyEnterFileName_Apply.
                        if (MyEnterFileName.CountOfUSBDrives > 1)
                        {
                            this.MyEnterFileName.ShowUSBSticks();
                            this.MyEnterFileName.Visibility = Visibility.Visible;
                            return;
                        }
                        // With exactly one drive, the name is generated as in
                        // MyEnterFileName_Apply, and any spaces, for example in the serial value,
                        // become underscores.
                        rFileName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_341, typeof(OptionString))).Value + "_Errors.pdf";
                        rFileName = rFileName.Replace(' ', '_');
                    }

                    try
                    {
                        String tResult = await MCU_VI.Logic.Service.Print.Instance.PrintErrors(rFileName, rToUsb, OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString)).ValueToString() +  " sn. " + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value);

                        if (tResult != "")
                        {
                            this.SaveResultText.Text = GuiHelper.GetString("ExportSuccess") + Environment.NewLine + "(" + tResult + ")";
                        }
                        else
                        {
                            this.SaveResultText.Text = GuiHelper.GetString("ErrorOccured");
                        }
                    }
                    catch (Exception)
                    {
                        this.SaveResultText.Text = GuiHelper.GetString("ErrorOccured");
                    }

                    this.GridSaveResult.Visibility = Visibility.Visible;
                    SetHitTestVisible(false);
                });
            }
            else
            {
                // Only the first row that contains the point receives the release.
                foreach (var line in MyErrors.Children)
                {
                    if (GuiHelper.IsPointInControl(p, (ErrorLine)line))
                    {
                        ((ErrorLine)line).Release(p);
                        break;
                    }
                }
                // The OK button is checked separately from the rows and raises Done.
                if (GuiHelper.IsPointInControl(p, this.bOk) && Done != null)
                {
                    Done.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Shows the history overlay before asking it to load its entries.
        /// </summary>
        private void LoadErrorHistory()
        {
            MyErrorHistory.Visibility = Visibility.Visible;
            MyErrorHistory.LoadErrors();
        }

        private void MyErrors_PointerPressed(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Leaves the touch event unhandled so routing goes on to other elements.
            e.Handled = false;
        }

        /// <summary>
        /// Returns the popup to its starting state: PIN unlock cleared, overlays hidden, waiting
        /// row dropped, hit testing on. The row list is then rebuilt on the calling thread, so all
        /// rows start locked again.
        /// </summary>
        public void Reset()
        {
            GridSaveResult.Visibility = Visibility.Collapsed;
            PasswordSet = false;
            this.bEnterPB.Visibility = this.EnterPassword.Visibility = Visibility.Collapsed;
            MyErrorHistory.Visibility = Visibility.Collapsed;
            this.MyEnterFileName.ShowUSBSticks();
            this.MyEnterFileName.Visibility = Visibility.Collapsed;
            lock (this)
            {
                LineToReset = null;
            }
            SetHitTestVisible(true);
            ErrorManagement_CurrentErrorsChanged(this, new EventArgs());
        }

        /// <summary>
        /// Keys go only to the visible password prompt, and always as key-down regardless of
        /// isDown.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (this.EnterPassword.Visibility == Visibility.Visible)
            {
                this.EnterPassword.KeyboardInput(key, true);
            }
        }

        public void ShowErrorHistory()
        {
            LoadErrorHistory();
        }

        /// <summary>
        /// Returns true when Back was used to close the history overlay; false lets the caller
        /// handle Back itself.
        /// </summary>
        public bool DoGUIBack()
        {
            if (MyErrorHistory.Visibility == Visibility.Visible)
            {
                this.MyErrorHistory.Visibility = Visibility.Collapsed;
                return true;
            }
            return false;
        }
    }
}
