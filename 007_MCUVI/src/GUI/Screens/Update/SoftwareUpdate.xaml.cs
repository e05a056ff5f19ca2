/*
 * Drives the software-update screen through a private State machine that covers checking for a
 * package, offering it, running it, and showing abort, error or success. Button and pointer input
 * arrives through Press and Release. Update file checks and long device operations run on Task.Run
 * threads. Progress and result events come from the update services. Every UI change is marshalled
 * back through the Dispatcher. Assigning CurrentState is the single point that re-renders the
 * screen: its setter toggles the Ok button and the progress panel, then calls
 * HandleLanguageChanged, which rebuilds texts, colours and button visibility for the new state.
 */
namespace MCU_VI.GUI.Screens.Update
{
    using MCU_VI.GUI.Common;
    using MCU_VI.Logic.Control;
    using MCU_VI.Logic.Control.MSR;

    using MCU_VI.Logic.Service;
    using MCU_VI.Logic.Service.Update;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using MSR = MCU_VI.Logic.Control.MSR;

    /// <summary>
    /// Interaction logic for SoftwareUpdate.xaml.
    /// </summary>
    public partial class SoftwareUpdate : UserControl, IGuiDialog
    {
        /// <summary>
        /// Backing field of CurrentState. Writing it directly skips the re-render, so only the
        /// IsCurrentlyUpdating getter reads it. Before the constructor assigns a state, its default
        /// is the first enum member, CheckForUpdate.
        /// </summary>
        private State MyCurrentState;
        private int CountOfUSBDrives;
        /// <summary>
        /// Stays at DateTime.MinValue until Instance_UpdateProgressChanged sees a completed MCU5
        /// programming run. It then holds the local time of that moment, so callers can tell
        /// whether and when MCU5 programming finished.
        /// </summary>
        public DateTime MCU5UpdateSuccessSet = DateTime.MinValue;


        public SoftwareUpdate()
        {
            // InitializeComponent must run first, because the handlers wired below touch named
            // XAML elements such as PbUpdate, Ok and MCU5UpdateKey.
            this.InitializeComponent();


            // When the remote service implementation accepts an update, the screen jumps straight
            // to UpdateAvailableSW, with no local file check.
            MCU_VI.Logic.Communication.Protocols.Remote.coscomParaControl_Service_DeviceImplementation.AcceptableUpdateReceived += this.CoscomParaControl_Service_DeviceImplementation_AcceptableUpdateReceived;

            DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;
            // Called once by hand so the texts are filled before the first language change.
            // MyCurrentState still holds its default CheckForUpdate here, so the texts match the
            // state assigned four lines below.
            this.HandleLanguageChanged(this, new EventArgs());

            // Progress from the generic update service is the main input for the SW and FI update
            // states. See Instance_UpdateProgress.
            Update.Instance.UpdateProgress += this.Instance_UpdateProgress;

            // Assigning through the property, not the field, also sets Ok and progress-panel
            // visibility and re-renders the texts.
            this.CurrentState = State.CheckForUpdate;
            this.PbUpdate.Value = 0;
            Update.Instance.UpdateAborted += this.Instance_UpdateAborted;
            // Encrypt and decrypt progress both feed the same handler, so either operation drives
            // the single progress bar PbUpdate.
            ImageUpdate.EncryptFileProgressChanged += this.ImageUpdate_EncryptFileProgressChanged;
            ImageUpdate.DecryptFileProgressChanged += this.ImageUpdate_EncryptFileProgressChanged;
            // The MCU5 progress handler and the key pad's Apply and AbortInput events are wired
            // only on para-control devices that are not UT. On other devices the MCU5 key pad
            // raises nothing that this screen reacts to.
            if (MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsParaControl() && !OptionsManagement.GetInstance.IsUT)
            {
                MCU5Update.Instance.UpdateProgressChanged += this.Instance_UpdateProgressChanged;

                this.MCU5UpdateKey.Apply += this.MCU5UpdateKey_Apply;
                this.MCU5UpdateKey.AbortInput += this.MCU5UpdateKey_AbortInput;
            }
        } // SoftwareUpdate

        /// <summary>
        /// A concrete delegate type lets lambdas be cast for the Dispatcher.BeginInvoke and Invoke
        /// overloads that take a plain Delegate, which cannot accept an untyped lambda.
        /// </summary>
        private delegate void VoidDelegate();

        /// <summary>
        /// Raised to tell the host the screen is finished, from the Ok button, from the
        /// USB-selection Ok, or from the OK after a FI read or MCU5 update.
        /// </summary>
        public event EventHandler Done;
        /// <summary>
        /// Raised to ask the host to restart. This happens after a successful update when a main
        /// button is pressed, and at the end of the image-update preparation.
        /// </summary>
        public event EventHandler RestartDevice;

        /// <summary>
        /// True only in the two success states, where the main buttons offer Restart.
        /// </summary>
        public bool WaitingForRestart => (this.CurrentState == State.UpdateSuccessSW) || (this.CurrentState == State.UpdateSuccessFi);

        /// <summary>
        /// Reads the backing field. The image update (UpdatingImage) is not counted as updating
        /// here.
        /// </summary>
        public bool IsCurrentlyUpdating => this.MyCurrentState == State.UpdatingSW || this.MyCurrentState == State.UpdatingFi;

        /// <summary>
        /// Private state of the screen. Assign it only on the UI thread, because the setter writes
        /// to WPF controls.
        /// </summary>
        private State CurrentState
        {
            get => this.MyCurrentState;

            set
            {
                this.MyCurrentState = value;
                // Ok is hidden in all three running states, so an update cannot be left through Ok
                // while it runs. HandleLanguageChanged may override this afterwards for the state
                // it renders.
                this.Ok.Visibility = ((value != State.UpdatingSW) && (value != State.UpdatingFi) && (value != State.UpdatingImage)) ? Visibility.Visible : Visibility.Collapsed;
                // The progress panel is shown exactly in the three running states and collapsed in
                // all others.
                this.StackProgress.Visibility = (value == State.UpdatingImage || value == State.UpdatingSW || value == State.UpdatingFi) ? Visibility.Visible : Visibility.Collapsed;

                // Runs last so the per-state switch in HandleLanguageChanged has the final say on
                // button visibility and texts.
                this.HandleLanguageChanged(this, new EventArgs());
            }
        } // CurrentState


        /// <summary>
        /// An opaque brush used as the border of each generated USB update-file entry in
        /// SetUSBDriveFound.
        /// </summary>
        private SolidColorBrush BrushInactive = new SolidColorBrush(Color.FromArgb(255, 218, 225, 230));

        /// <summary>
        /// Time at which Press saw a touch on the FI button, with MinValue meaning never. Release
        /// compares it with now to detect a press held longer than ten seconds.
        /// </summary>
        private DateTime PressFiUpdate = DateTime.MinValue;
        /// <summary>
        /// Raised from the remote service implementation, possibly on another thread, so the change
        /// is queued on the UI thread with BeginInvoke. The mode-selection hint is hidden because
        /// the update type is already known.
        /// </summary>
        private void CoscomParaControl_Service_DeviceImplementation_AcceptableUpdateReceived(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((VoidDelegate)(() =>
            {
                this.SelectUpdateMode.Visibility = Visibility.Hidden;
                this.CurrentState = State.UpdateAvailableSW;
            }));
        }



        /// <summary>
        /// Mirrors encrypt or decrypt progress into the progress bar. InvokeAsync queues the update
        /// without blocking the worker thread that reports it.
        /// </summary>
        private void ImageUpdate_EncryptFileProgressChanged(object sender, ImageUpdate.EventArgsProgress e)
        {
            this.Dispatcher.InvokeAsync(new Action(() =>
            {
                this.PbUpdate.Value = e.Progress;
            }));
        }
        /// <summary>
        /// Closing the key pad leaves the state unchanged, so the screen stays on UpdateAvailableSW
        /// and the update can be started again.
        /// </summary>
        private void MCU5UpdateKey_AbortInput(object sender, EventArgs e)
        {
            this.MCU5UpdateKey.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Called when the MCU5 key pad confirms a key, and also directly from Release when a
        /// matching .pwd file is found.
        /// </summary>
        private void MCU5UpdateKey_Apply(object sender, EventArgs e)
        {
            // The state is switched before the background call starts, so the abort button and
            // progress bar are already shown while programming begins.
            this.CurrentState = State.UpdatingSW;
            this.MCU5UpdateKey.Visibility = Visibility.Collapsed;
            // StartProgramDevice runs off the UI thread. Its progress arrives through
            // Instance_UpdateProgressChanged, and only an immediate false return is handled here.
            Task.Run(() =>
            {
                string error = "";
                // The key entered in the pad, as CurrentValueString, is handed to the device
                // programming. The error text it returns is not shown, because the header gets the
                // generic ErrorOccured text.
                if (!MCU5Update.Instance.StartProgramDevice(this.MCU5UpdateKey.CurrentValueString, out error))
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                        this.CurrentState = State.UpdateError;
                    });
                }
            });
        }
        /// <summary>
        /// Maps the MCU5 programming progress onto the 0 to 100 bar: the write phase fills the
        /// first 60 percent and the completion phase fills the last 40 percent.
        /// </summary>
        private void Instance_UpdateProgressChanged(object sender, UpdateEventArgs e)
        {
            this.Dispatcher.InvokeAsync(() =>
                    {
                        // A reported failure ends the run at once. The bar keeps its last value
                        // and the screen shows the error state.
                        if (e.Failure)
                        {
                            this.CurrentState = State.UpdateError;
                            return;
                        }

                        // Completion needs both DoneCounter at 100 and the Step3Done flag. When
                        // both hold, the success time is recorded and the screen moves to the
                        // OK-to-reconnect state.
                        if (e.DoneCounter == 100 && e.Step3Done)
                        {
                            this.PbUpdate.Value = 100;
                            this.MCU5UpdateSuccessSet = DateTime.Now;
                            this.CurrentState = State.UpdateSuccessReadFiOrUpdateMCU5;
                        }

                        // The formula below is still applied after the success branch. With
                        // DoneCounter 100 it gives 60 + 40 = 100, so the bar stays full.
                        if (e.DoneCounter == 0)
                        {
                            // Write phase, example: WriteCounter 50 gives 0.6 × 50 = 30 percent on
                            // the bar.
                            this.PbUpdate.Value = 0.6 * e.WriteCounter;
                        }
                        else
                        {
                            // Completion phase, example: DoneCounter 50 gives 60 + 0.4 × 50 = 80
                            // percent.
                            this.PbUpdate.Value = 60 + (0.4 * e.DoneCounter);
                        }
                    });
        }
        /// <summary>
        /// Rebuilds the list of update files on all known USB sticks and returns how many were
        /// found. It is called from a worker thread. Dispatcher.Invoke blocks until the UI thread
        /// has finished, so count is final before the return.
        /// </summary>
        public int SetUSBDriveFound()
        {
            int count = 0;
            this.Dispatcher.Invoke(() =>
                    {
                        Dictionary<string, DirectoryInfo> AvailableUSBSticks = ClockGenerator.GetInstance.CUSBStickNames;

                        // Old entries are removed first, so repeated calls never duplicate
                        // buttons.
                        this.StackUSBSticks.Children.Clear();
                        this.CountOfUSBDrives = AvailableUSBSticks.Count;
                        foreach (string item in AvailableUSBSticks.Keys)
                        {
                            foreach (FileInfo file in AvailableUSBSticks[item].GetFiles())
                            {
                                // Only files whose name ends in update.upd become entries. Other
                                // files on the stick are ignored, and a stick without such a file
                                // adds nothing to the count.
                                if (file.Name.EndsWith("update.upd"))
                                {
                                    #region create button for update file
                                    // Label with update file name                        
                                    Border b = new System.Windows.Controls.Border();
                                    b.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                    b.BorderBrush = this.BrushInactive;
                                    b.BorderThickness = new Thickness(5);
                                    b.Margin = new Thickness(10);
                                    // The full path is stored in the Tag of both the border and
                                    // the text. The click handler reads it back from the Border
                                    // that raised the event.
                                    b.Tag = file.FullName;
                                    b.CornerRadius = new CornerRadius(3);
                                    TextBlock tbSticks = new TextBlock();
                                    tbSticks.MinWidth = 150;
                                    tbSticks.MinHeight = 80;
                                    tbSticks.FontFamily = new FontFamily("Arial");
                                    tbSticks.FontStretch = FontStretches.Condensed;
                                    tbSticks.FontSize = 25;
                                    tbSticks.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                    tbSticks.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                    tbSticks.TextAlignment = TextAlignment.Center;
                                    tbSticks.Text = file.Name + Environment.NewLine + GuiHelper.GetString("OnUSBdrive") + ": \"" + item + "\"";
                                    tbSticks.Tag = file.FullName;
                                    tbSticks.Padding = new Thickness(5);
                                    tbSticks.Margin = new Thickness(10);
                                    // The handler is attached to PreviewMouseUp, so a file is
                                    // chosen when the pointer is released over its border.
                                    b.PreviewMouseUp += this.B_PreviewMouseDown;

                                    b.Child = tbSticks;
                                    this.StackUSBSticks.Children.Add(b);

                                    // With exactly one stick, that stick becomes the selected one
                                    // for later steps, even when it holds several update files.
                                    if (AvailableUSBSticks.Count == 1)
                                    {
                                        CommonFunctions.SelectedUSBStick = AvailableUSBSticks[item];
                                    }

                                    count++;
                                    #endregion
                                }
                            }
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
            // Example: two sticks holding one update file each return 2. The caller then shows the
            // selection panel instead of checking a file directly.
            return count;
        }
        /// <summary>
        /// Runs when a USB update-file entry is released. It checks that file in the background and
        /// blocks further touches until the check finishes.
        /// </summary>
        private void B_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps the same pointer release from also reaching controls
            // underneath.
            e.Handled = true;
            this.SelectUSBSpace.Visibility = Visibility.Collapsed;
            string file = (string)((Border)sender).Tag;
            Task.Run(() =>
            {
                this.DoCheckUpdateFile(file);
            });
            // Hit testing is disabled while DoCheckUpdateFile runs. The shown code re-enables it
            // only when the USB selection panel is opened again.
            this.IsHitTestVisible = false;
        }

        /// <summary>
        /// The abort notice may come from a service thread, so the state change is queued on the UI
        /// thread. SetPC6OnlineUpdateMode checks for this state after its download.
        /// </summary>
        private void Instance_UpdateAborted(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((VoidDelegate)(() =>
            {
                this.CurrentState = State.UpdateAborted;
            }), null);
        }

        /// <summary>
        /// Handles progress of SW, FI write, FI verify and FI read runs from the update service. It
        /// moves the screen through progress, error and the matching success or follow-up state.
        /// Several steps use Dispatcher.Invoke, so the reporting thread waits for the UI work.
        /// </summary>
        private void Instance_UpdateProgress(object sender, UpdateProgressEventArgs e)
        {
            // On para-control devices an update can be started from outside. If the GUI is on
            // another screen, it is switched here and the running state is derived from the
            // reported mode.
            if (OptionsManagement.GetInstance.IsParaControl(false) && GuiState.TheInstance.CurrentState != MCU_VI.GUI.State.SoftwareUpdate)
            {
                this.Dispatcher.Invoke((VoidDelegate)(() =>
                {
                    GuiState.TheInstance.CurrentState = MCU_VI.GUI.State.SoftwareUpdate;
                    this.CurrentState = e.CurrentUpdateMode == UpdateProgressEventArgs.UpdateMode.SW ? State.UpdatingSW : State.UpdatingFi;
                }), null);
            }

            // Once the screen is in UpdateAborted or UpdateError, later progress reports are
            // dropped, so a late event cannot overwrite the result.
            if (this.CurrentState == State.UpdateAborted || this.CurrentState == State.UpdateError)
            {
                return;
            }

            this.Dispatcher.Invoke((VoidDelegate)(() =>
            {
                // Normalization:
                if ((e.Percent < 100 && this.CurrentState != State.UpdatingSW)
                    || (this.CurrentState != State.UpdatingFi))
                {
                    this.CurrentState = State.UpdatingSW;
                }

                // On error the bar is left as it is. The header shows the service message only
                // when it begins with the localized FIUpdateError text, otherwise the generic
                // error text set by the state render remains.
                if (e.UpdateError)
                {
                    this.CurrentState = State.UpdateError;
                    if (e.Message != null && e.Message.Length > 0 && e.Message.StartsWith(GuiHelper.GetString("FIUpdateError")))
                    {
                        this.HeaderText.Text = e.Message;
                    }

                    return;
                }

                // The reported percent is applied first, so the bar reads 100 before any success
                // state is entered.
                this.PbUpdate.Value = e.Percent;

                if (e.CurrentUpdateMode == UpdateProgressEventArgs.UpdateMode.FI_Write)
                {
                    // The retry suffix appears only from the second loop on, and counts from one.
                    // Example: UpdateLoopCount 0 shows no suffix, UpdateLoopCount 1 shows the
                    // retry text with 2.
                    this.HeaderText.Text = GuiHelper.GetString("UpdateLoopWrite") + (e.UpdateLoopCount > 0 ? " " + GuiHelper.GetString("RetryCount") + " " + (e.UpdateLoopCount + 1).ToString() : "");
                }
                else if (e.CurrentUpdateMode == UpdateProgressEventArgs.UpdateMode.FI_Verify)
                {
                    this.HeaderText.Text = GuiHelper.GetString("UpdateLoopVerify") + (e.UpdateLoopCount > 0 ? " " + GuiHelper.GetString("RetryCount") + " " + (e.UpdateLoopCount + 1).ToString() : "");
                }

                // Completion handling: a finished SW run may chain into a FI parameter update.
                // Otherwise the mode decides between SW success, FI success, or saving read FI
                // parameters.
                if (e.Percent == 100)
                {
                    if ((e.CurrentUpdateMode == UpdateProgressEventArgs.UpdateMode.SW)
                        && Update.Instance.FI_UpdateAvailable
                        && MSRInterface.GetInstance.IsOnline
                        && ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiBausteinVersion_160, typeof(OptionString))).Value != MSRInterface.N_A_String)
                    {
                        this.HeaderText.Text = GuiHelper.GetString("FIParameterUpdateWillFollow");
                        // The chained FI update runs in the background, so the UI thread is not
                        // held during the delay and the start.
                        Task.Run(async () =>
                        {
                            // The header shows the follow-up notice for 8.5 seconds before the
                            // screen switches to the FI update state.
                            await Task.Delay(8500);
                            this.Dispatcher.Invoke((VoidDelegate)(() =>
                            {
                                this.CurrentState = State.UpdatingFi;
                            }));

                            // The FI update is started here only for devices that are neither a
                            // bicycle ergometer nor remote-controlled. For those two, the state
                            // still becomes UpdatingFi but nothing is started in the shown code.
                            if (!OptionsManagement.IsBicycleErgometer && !(MSRInterface.GetInstance is MSR.Remote.MSRRemote))
                            {
                                if (!Update.Instance.StartUpdateFi(false))
                                {
                                    this.Dispatcher.Invoke((VoidDelegate)(() =>
                                    {
                                        this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                                        this.CurrentState = State.UpdateError;
                                    }));
                                }
                            }
                        });
                    }
                    else
                    {
                        // When the service passes a message on SW success, it is used as a key for
                        // GuiHelper.GetString, not shown as raw text.
                        if (e.CurrentUpdateMode == UpdateProgressEventArgs.UpdateMode.SW)
                        {
                            this.CurrentState = State.UpdateSuccessSW;
                            if (e.Message != null && e.Message.Length > 0)
                            {
                                this.HeaderText.Text = GuiHelper.GetString(e.Message);
                            }
                        }
                        else if (e.CurrentUpdateMode == UpdateProgressEventArgs.UpdateMode.FI_Write || e.CurrentUpdateMode == UpdateProgressEventArgs.UpdateMode.FI_Verify)
                        {
                            this.CurrentState = State.UpdateSuccessFi;
                        }
                        else if (!License.LicenseCreationPossible)
                        {
                            // For read mode a license must be creatable before any FI parameters
                            // are saved. Without it the run ends as an error and a popup asks for
                            // the master file.
                            this.CurrentState = State.UpdateError;
                            MainWindow.AddPopupMessage(GuiHelper.GetString("MasterFileNeeded"));
                        }
                        else
                        {
                            string fileName;
                            // The read parameters are written to a file whose name is shown under
                            // the success text. A failed save turns the run into an error.
                            if (ATV_FU_Update.Instance.SaveFiParameters(out fileName))
                            {
                                this.CurrentState = State.UpdateSuccessReadFiOrUpdateMCU5;
                                this.HeaderText.Text = GuiHelper.GetString("UpdateSuccessReadFi") + Environment.NewLine + GuiHelper.GetString("File") + ": " + fileName;
                            }
                            else
                            {
                                this.CurrentState = State.UpdateError;
                            }
                        }
                    }
                }
            }));
        }

        #region IGuiDialog methods

        /// <summary>
        /// The external keyboard-key hook required by IGuiDialog does nothing on this screen.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Also serves as the state renderer, because the CurrentState setter calls it after every
        /// change. The fixed labels are re-localized first, then the switch sets header text,
        /// button texts, colours and visibility for the current state.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.HeaderNotCompatible.Text = GuiHelper.GetString("IncompatibleVersion");
            this.UpdateProgressHeader.Text = GuiHelper.GetString("Progress");
            this.SelectUpdateMode.Text = GuiHelper.GetString("PleaseSelect");
            this.FileDownloadText.Text = GuiHelper.GetString("FileDownloadText");
            this.SelectFileHeader.Text = GuiHelper.GetString("SelectUpdateFile");
            // Ok is labelled as an abort button, with an X above the localized word, in every
            // state.
            this.OKText.Text = "X" + Environment.NewLine + GuiHelper.GetString("Abort");
            this.ImageVersion.Text = GuiHelper.GetString("ImageVersion") + ": " + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ImageVersion_004)).Value;

            // The QR panel is collapsed by default and only the CheckForUpdate case shows it
            // again.
            this.StackQR.Visibility = Visibility.Collapsed;
            switch (this.CurrentState)
            {
                case State.CheckForUpdate:
                    this.StackQR.Visibility = Visibility.Visible;
                    // isMSR is true when the device interface object is of type MSRInterface. Only
                    // then does the IsLT option decide whether FI updates are offered.
                    bool isMSR = MSRInterface.GetInstance is MSRInterface;

                    this.MainButtonSW.Visibility = Visibility.Visible;
                    // FI button visibility: collapsed on a bicycle ergometer. With isMSR it is
                    // visible only when the IsLT option is true. In all other cases it is visible.
                    this.MainButtonFi.Visibility = OptionsManagement.IsBicycleErgometer ? Visibility.Collapsed : (isMSR ? (((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156)).Value ? Visibility.Visible : Visibility.Collapsed) : Visibility.Visible);
                    if (isMSR && !((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156)).Value)
                    {
                        this.SelectUpdateMode.Visibility = Visibility.Hidden;
                    }

                    this.MainButtonFi.Background = this.MainButtonSW.Background = (SolidColorBrush)this.Resources["BrushGray"];
                    this.Ok.Visibility = Visibility.Visible;
                    this.MainButtonSWText.Text = GuiHelper.GetString("CheckForUpdate");
                    this.MainButtonFiText.Text = GuiHelper.GetString("CheckForUpdateFi");

                    // Header priority: an incompatible MSR version wins, then an incompatible FI
                    // version (not on MSRMini), then window-mode para control, and otherwise the
                    // prompt to insert a USB stick.
                    if (MSRInterface.GetInstance.IncompatibelMSRVersion)
                    {
                        string text = "";
                        // CurrentErrorInformations is read under the lock on CurrentErrors, so the
                        // detail text is taken in step with the error list. It is used only when
                        // an E153_MSRV entry exists.
                        lock (ErrorManagement.GetInstance.CurrentErrors)
                        {
                            if (ErrorManagement.GetInstance.CurrentErrorInformations.ContainsKey(ErrorManagement.RunningMachineError.E153_MSRV))
                            {
                                text = ErrorManagement.GetInstance.CurrentErrorInformations[ErrorManagement.RunningMachineError.E153_MSRV];
                            }
                        }

                        this.HeaderText.Text = GuiHelper.GetString("IncompatibleMSR_UpdateNeeded") + (text != "" ? "\r\n" + text : "");
                    }
                    else if (!(MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MSRMini) && MSRInterface.GetInstance.IncompatibelFiVersion)
                    {
                        // Without a stored E153_FIV detail, the header falls back to the FI
                        // version read from the device interface.
                        this.Ok.Visibility = Visibility.Visible;

                        string text = "";
                        lock (ErrorManagement.GetInstance.CurrentErrors)
                        {
                            if (ErrorManagement.GetInstance.CurrentErrorInformations.ContainsKey(ErrorManagement.RunningMachineError.E153_FIV))
                            {
                                text = ErrorManagement.GetInstance.CurrentErrorInformations[ErrorManagement.RunningMachineError.E153_FIV];
                            }
                        }
                        this.HeaderText.Text = GuiHelper.GetString("IncompatibleFi_UpdateNeeded") + (text != "" ? "\r\n" + text : "\r\ncurrent version: " + MSRInterface.GetInstance.GetFiVersion());
                    }
                    else if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                    {
                        // Window-mode para-control devices take the update file from a file
                        // dialog, not a USB stick, so the prompt asks for a file.
                        this.HeaderText.Text = GuiHelper.GetString("SelectUpdateFile");
                    }
                    else
                    {
                        this.HeaderText.Text = GuiHelper.GetString("InsertUSBStick");
                    }

                    break;
                case State.UpdateAvailableSW:
                    // The wrong flag hides the update button and shows the incompatibility header
                    // for packages that this hardware must not install.
                    bool wrong = false;
                    if (OptionsManagement.GetInstance.IsUT && OptionsManagement.GetInstance.IsNUC1)
                    {
                        //MCU6.0.23.*
                        try
                        {
                            int index1 = Update.Instance.MainSWVersionFile.IndexOf(".");
                            int index2 = Update.Instance.MainSWVersionFile.IndexOf(".", index1 + 1);
                            // Parses the second dot-separated part of the package version.
                            // Example: "6.9.1" gives index1 = 1 and index2 = 3, so Substring(2, 1)
                            // is "9" and 9 > 8 marks it wrong. A version without two dots or with
                            // a non-numeric part throws, and the catch leaves wrong false.
                            if (int.Parse(Update.Instance.MainSWVersionFile.Substring(index1 + 1, index2 - index1 - 1)) > 8)
                            {
                                wrong = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                    // The update button disappears only when wrong is set. Ok always stays
                    // available so the screen can be left.
                    this.HeaderNotCompatible.Visibility = wrong ? Visibility.Visible : Visibility.Collapsed;
                    this.Ok.Visibility = Visibility.Visible;
                    this.MainButtonSW.Visibility = wrong ? Visibility.Collapsed : Visibility.Visible;
                    this.MainButtonFi.Background = this.MainButtonSW.Background = (SolidColorBrush)this.Resources["BrushGreen"];
                    // For a non-UT MCU5 device only one button is offered. The header shows the
                    // device firmware version and the version from the loaded MCU5 file.
                    if (MSRInterface.GetInstance is MSR.MCU5.MSRMCU5 && !OptionsManagement.GetInstance.IsUT)
                    {
                        this.HeaderText.Text = GuiHelper.GetString("UpdateAvailable") + " " + MSR.MCU5.MSRMCU5.Instance.DeviceFWVersion + " -> " + MCU5UpdateFile.Instance.FileSoftWareVersion;
                        this.MainButtonFi.Visibility = Visibility.Collapsed;
                        this.MainButtonSWText.Text = GuiHelper.GetString("Update");
                    }
                    else if (MSRInterface.GetInstance is MSR.Remote.MSRRemote)
                    {
                        this.MainButtonSWText.Text = GuiHelper.GetString("UpdateDeviceSW");
                        this.MainButtonFiText.Text = GuiHelper.GetString("UpdatePC6SW");
                        // For a remote device the second button, which starts the PC6 software
                        // update, is offered only on UT devices.
                        this.MainButtonFi.Visibility = OptionsManagement.GetInstance.IsUT ? Visibility.Visible : Visibility.Collapsed;
                        ((MSR.Remote.MSRRemote)MSRInterface.GetInstance).GetSWFWVersions(out string MSRMiniFi, out string MSRMiniSW);

                        string fwV;
                        string fwV2 = "-";
                        // In Remote para-control mode the header lists old and new versions for
                        // both the main terminal and this terminal. The first version comes from
                        // the remote interface and the second from the MSRMini instance.
                        if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Remote)
                        {
                            fwV = MSRInterface.GetInstance.GetFirmwareVersion(out string phoneVersion);
                            string miniFwV = MSR.MSRMini.GetInstance.GetFirmwareVersion(out fwV2);

                            this.HeaderText.Text = GuiHelper.GetString("UpdateMainTerminal") + Environment.NewLine + GuiHelper.GetString("UpdateGUI") + " " + phoneVersion + " -> "
                                 + Update.Instance.MainSWVersionFile + Environment.NewLine + GuiHelper.GetString("UpdateMSR") + " " + fwV + " -> " + Update.Instance.FirmwareVersionMSRFile + Environment.NewLine +
                                 GuiHelper.GetString("UpdateThisTerminal") + Environment.NewLine + GuiHelper.GetString("UpdateGUI") + " " + fwV2 + " -> " + Update.Instance.MainSWVersionFile + Environment.NewLine + GuiHelper.GetString("UpdateMSR") + " " + miniFwV + " -> " + Update.Instance.FirmwareVersionMSRFile + Environment.NewLine; ;
                        }
                        else
                        {
                            string fwV3 = "";
                            try
                            {
                                // The GUI version comes from MSRMini when it is online, otherwise
                                // from the remote instance. Any exception is swallowed, leaving
                                // the placeholders "-" for the GUI version and "" for the MSR
                                // version.
                                if (MSR.MSRMini.GetInstance.IsOnline)
                                {
                                    MSR.MSRMini.GetInstance.GetFirmwareVersion(out fwV2);
                                }
                                else
                                {
                                    fwV3 = MSR.Remote.MSRRemote.Instance.GetFirmwareVersion(out fwV2);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            this.HeaderText.Text = GuiHelper.GetString("UpdateMainTerminal") + Environment.NewLine + GuiHelper.GetString("UpdateGUI") + " " + fwV2 + " -> "
                                 + Update.Instance.MainSWVersionFile + Environment.NewLine + GuiHelper.GetString("UpdateAvailableMSR") + " " + (OptionsManagement.GetInstance.IsUT && (MSRInterface.GetInstance is MSR.MCU5.MSRMCU5) ? MSRInterface.GetInstance.GetFirmwareVersion(out fwV) : fwV3) + " -> " + Update.Instance.FirmwareVersionMSRFile + Environment.NewLine;
                            ;
                        }
                    }
                    else
                    {
                        string fwV;

                        string fwV2 = "";
                        try
                        {
                            // On UT MCU5 devices the versions are read from MSRMini, otherwise
                            // from the active interface. On an exception fwV2 stays empty and the
                            // header shows an empty old version.
                            if (OptionsManagement.GetInstance.IsUT && (MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
                            {
                                fwV2 = MSR.MSRMini.GetInstance.GetFirmwareVersion(out fwV);
                            }
                            else
                            {
                                fwV2 = MSRInterface.GetInstance.GetFirmwareVersion(out fwV);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        this.HeaderText.Text = GuiHelper.GetString("UpdateAvailable") + " " + OptionsManagement.SoftwareVersion + " -> " + Update.Instance.MainSWVersionFile + Environment.NewLine + GuiHelper.GetString("UpdateAvailableMSR") + " " + fwV2 + " -> " + Update.Instance.FirmwareVersionMSRFile;
                        this.MainButtonFi.Visibility = OptionsManagement.GetInstance.IsUT && OptionsManagement.GetInstance.IsParaControl() ? Visibility.Visible : Visibility.Collapsed;
                        this.MainButtonSWText.Text = GuiHelper.GetString("Update");
                        this.MainButtonFiText.Text = GuiHelper.GetString("UpdatePC6SW");
                    }

                    // Bicycle ergometers also list the HBS firmware change, appended to whichever
                    // header text was built above.
                    if (OptionsManagement.IsBicycleErgometer)
                    {
                        this.HeaderText.Text += ", HBS: " + MCU_VI.Logic.Control.Bicycle.HBSInterface.Instance.GetFirmwareVersion() + " -> " + Update.Instance.FirmwareVersionHBSFile;
                    }
                    break;
                case State.UpdateAvailableFi:
                    // Only the FI button is offered. Release completes the header with the file
                    // name and parameter count after this render.
                    this.Ok.Visibility = Visibility.Visible;
                    this.MainButtonSW.Visibility = Visibility.Collapsed;
                    this.MainButtonFi.Visibility = Visibility.Visible;
                    this.MainButtonFi.Background = this.MainButtonSW.Background = (SolidColorBrush)this.Resources["BrushGreen"];
                    this.HeaderText.Text = GuiHelper.GetString("UpdateAvailable") + " ";
                    this.MainButtonSWText.Text = GuiHelper.GetString("Update");
                    this.MainButtonFiText.Text = GuiHelper.GetString("Update");
                    break;
                // Both running states share one layout. Only the button of the running mode stays
                // visible, relabelled as abort, and Release maps a press on it to the abort call
                // for the device type.
                case State.UpdatingSW:
                case State.UpdatingFi:
                    this.Ok.Visibility = Visibility.Collapsed;
                    this.SelectUpdateMode.Visibility = Visibility.Hidden;
                    this.MainButtonFi.Background = this.MainButtonSW.Background = (SolidColorBrush)this.Resources["BrushRed"];
                    this.MainButtonSW.Visibility = this.CurrentState == State.UpdatingSW ? Visibility.Visible : Visibility.Collapsed;
                    this.MainButtonFi.Visibility = this.CurrentState == State.UpdatingFi ? Visibility.Visible : Visibility.Collapsed;
                    this.MainButtonSWText.Text = "X" + Environment.NewLine + GuiHelper.GetString("Abort");
                    this.MainButtonFiText.Text = "X" + Environment.NewLine + GuiHelper.GetString("Abort");
                    if (OptionsManagement.GetInstance.IsParaControl(false))
                    {
                        this.HeaderText.Text = GuiHelper.GetString("TransferDataToParaControl");
                    }
                    else
                    {
                        this.HeaderText.Text = GuiHelper.GetString("TransferData");
                    }

                    break;
                // The image update reuses the SW button as its abort button. Release then sets
                // ImageUpdate.AbortUpdate for the background sequence to check.
                case State.UpdatingImage:
                    this.Ok.Visibility = Visibility.Collapsed;
                    this.SelectUpdateMode.Visibility = Visibility.Hidden;
                    this.MainButtonFi.Background = this.MainButtonSW.Background = (SolidColorBrush)this.Resources["BrushRed"];
                    this.MainButtonSW.Visibility = Visibility.Visible;
                    this.MainButtonFi.Visibility = Visibility.Collapsed;
                    this.MainButtonSWText.Text = "X" + Environment.NewLine + GuiHelper.GetString("Abort");
                    this.HeaderText.Text = GuiHelper.GetString("TransferData");

                    break;
                // In UpdateAborted and UpdateError both main buttons are collapsed, so only Ok
                // remains to leave the screen.
                case State.UpdateAborted:
                    this.Ok.Visibility = Visibility.Visible;
                    this.MainButtonSW.Visibility = Visibility.Collapsed;
                    this.MainButtonFi.Visibility = Visibility.Collapsed;
                    this.MainButtonFi.Background = this.MainButtonSW.Background = (SolidColorBrush)this.Resources["BrushGray"];
                    this.MainButtonSWText.Text = GuiHelper.GetString("Done");
                    this.MainButtonFiText.Text = GuiHelper.GetString("Done");
                    this.HeaderText.Text = GuiHelper.GetString("UpdateAborted");
                    this.SelectUpdateMode.Visibility = Visibility.Hidden;
                    break;
                case State.UpdateError:
                    this.Ok.Visibility = Visibility.Visible;
                    this.MainButtonSW.Visibility = Visibility.Collapsed;
                    this.MainButtonFi.Visibility = Visibility.Collapsed;
                    this.MainButtonFi.Background = this.MainButtonSW.Background = (SolidColorBrush)this.Resources["BrushGray"];
                    this.MainButtonSWText.Text = GuiHelper.GetString("Done");
                    this.MainButtonFiText.Text = GuiHelper.GetString("Done");
                    this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                    break;
                case State.UpdateSuccessSW:
                case State.UpdateSuccessFi:
                    // Para-control devices that are not UT offer only Ok after success, so no
                    // Restart button is shown here.
                    if ((Update.Instance.LastUpdateWasParaControl && OptionsManagement.GetInstance.IsParaControl() && !OptionsManagement.GetInstance.IsUT)
                        || (OptionsManagement.GetInstance.IsParaControl() && !OptionsManagement.GetInstance.IsUT))
                    {
                        // MSR Mini
                        this.MainButtonSW.Visibility = Visibility.Collapsed;
                        this.MainButtonFi.Visibility = Visibility.Collapsed;
                        this.Ok.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Window PC6 oder geräte mit KWG
                        this.MainButtonSW.Visibility = this.CurrentState == State.UpdateSuccessFi ? Visibility.Collapsed : Visibility.Visible;
                        // Only the button of the mode that succeeded is shown, relabelled Restart
                        // below. Release raises RestartDevice for it.
                        this.MainButtonFi.Visibility = this.CurrentState == State.UpdateSuccessSW ? Visibility.Collapsed : Visibility.Visible;


                        // After a SW success the firmware version is read again. Versions ending
                        // in one of the two suffixes below change the perturbation option and save
                        // the options to disk.
                        if (this.CurrentState == State.UpdateSuccessSW && MSRInterface.GetInstance is MSRInterface)
                        {
                            // Change MCU6.0.36 perturbationOption. Now is update from an older MSR
                            String phoneVersion;
                            var fwVNew = MSRInterface.GetInstance.GetFirmwareVersion(out phoneVersion);
                            if (fwVNew.EndsWith("0065") || fwVNew.EndsWith("0068"))
                            {
                                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Changed perturbation option 209 because of update from old MSR to new MSR. Perturbation will be locked.");
                                // Version is of a update device MSR -> change from TestMode to opened
                                ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209)).Value = false;  // in nonLocked default value is false
                                ((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209)).Value = true;
                                OptionsManagement.GetInstance.Save(false);
                            }
                        }


                        // Ok is hidden so the only way on from this success is the Restart button.
                        this.Ok.Visibility = Visibility.Collapsed;
                    }

                    this.MainButtonFi.Background = this.MainButtonSW.Background = (SolidColorBrush)this.Resources["BrushGreen"];
                    this.MainButtonFiText.Text = GuiHelper.GetString("Restart");
                    this.MainButtonSWText.Text = GuiHelper.GetString("Restart");
                    this.HeaderText.Text = GuiHelper.GetString("UpdateSuccess");
                    break;
                // This state follows either a saved FI read or a finished MCU5 programming run,
                // and offers a single OK on the FI button.
                case State.UpdateSuccessReadFiOrUpdateMCU5:
                    this.MainButtonSW.Visibility = Visibility.Collapsed;
                    this.MainButtonFi.Visibility = Visibility.Visible;
                    this.MainButtonFi.Background = this.MainButtonSW.Background = (SolidColorBrush)this.Resources["BrushGray"];
                    this.MainButtonFiText.Text = GuiHelper.GetString("OK");
                    this.MainButtonSWText.Text = GuiHelper.GetString("OK");
                    // After MCU5 programming Ok is hidden. The OK button is then the only exit,
                    // and Release uses it to reconnect to the device.
                    if (MSRInterface.GetInstance is MSR.MCU5.MSRMCU5 && !OptionsManagement.GetInstance.IsUT)
                    {
                        this.HeaderText.Text = GuiHelper.GetString("UpdateSuccessMCU5");
                        this.Ok.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.HeaderText.Text = GuiHelper.GetString("UpdateSuccessWriteFi");
                        this.Ok.Visibility = Visibility.Visible;
                    }

                    break;
            }
        } // HandleLanguageChanged
        /// <summary>
        /// Pointer-down input. While the key pad is shown it takes all presses. While the wait
        /// panel is shown presses are ignored.
        /// </summary>
        public void Press(Point p)
        {
            if (this.MCU5UpdateKey.Visibility == Visibility.Visible)
            {
                this.MCU5UpdateKey.Press(p);
                return;
            }
            if (this.PleaseWaitStack.Visibility == Visibility.Visible)
            {
                //do nothing, do not hide PleaseWait Page,  will be closed soon
                return;
            }
            // Stores the time of the FI button press. Release uses it to tell a long press, which
            // starts a FI read, from a normal press.
            if (GuiHelper.IsPointInControl(p, this.MainButtonFi))
            {
                this.PressFiUpdate = DateTime.Now;
            }
        }

        /// <summary>
        /// Pasted text goes into the key pad one character at a time, as if typed. It is ignored
        /// while the pad is hidden.
        /// </summary>
        public void ClipboardData(string data)
        {
            if (this.MCU5UpdateKey.IsVisible)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    this.MCU5UpdateKey.NewInputChar(data[i].ToString());
                }
            }
        }
        /// <summary>
        /// Pointer-up input and the main dispatcher for all buttons. Overlays are checked first in
        /// a fixed order: image update button, key pad, USB selection, wait panel. Only then are
        /// the main buttons and Ok handled according to the current state.
        /// </summary>
        public void Release(Point p)
        {
            // The image update is offered only when its button is visible, which Reset allows on
            // UT devices only.
            if (GuiHelper.IsPointInControl(p, this.bImageUpdate) && this.bImageUpdate.IsVisible)
            {
                // UpdatingImage shows the progress bar and turns the SW button into an abort
                // button before the background sequence starts.
                this.CurrentState = State.UpdatingImage;
                this.PbUpdate.Value = 0;
                this.HeaderText.Text = GuiHelper.GetString("SearchingForUpdate") + " " + GuiHelper.GetString("DoNotUnpluggMemoryStick");
                this.bImageUpdate.Visibility = Visibility.Collapsed;

                Task.Run(async () =>
                {
                    // Clears a leftover abort flag from an earlier run. Setting it again through
                    // the abort button is the only way to stop the sequence below.
                    ImageUpdate.AbortUpdate = false;
                    // Missing image files send the screen back to CheckForUpdate with a not-found
                    // header. The later failure branches below only change the header and leave
                    // the state at UpdatingImage.
                    if (!ImageUpdate.Instance.CheckFilesExists())
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.CurrentState = State.CheckForUpdate;
                            this.HeaderText.Text = GuiHelper.GetString("NoImageUpdateFound");
                        }, System.Windows.Threading.DispatcherPriority.Normal);

                        return;
                    }

                    // When the image info cannot be read, only the header changes. The abort
                    // button remains as the way back to CheckForUpdate.
                    if (!ImageUpdate.Instance.ReadImageInfo())
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.HeaderText.Text = GuiHelper.GetString("NoImageUpdateFound");
                        }, System.Windows.Threading.DispatcherPriority.Normal);

                        return;
                    }

                    // Generation check in both directions: an image marked "WIN10 2016" needs an
                    // installed image version containing "2016", and an unmarked image needs an
                    // installed version without it. A mismatch is logged and ends the run as
                    // aborted.
                    if (ImageUpdate.Instance.ImageVersionFile.Contains("WIN10 2016") && !((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ImageVersion_004)).Value.Contains("2016"))
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Update Image not valid for this system. " + ImageUpdate.Instance.ImageVersionFile + ", " + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ImageVersion_004)).Value);

                        this.Dispatcher.Invoke(() =>
                        {
                            this.CurrentState = State.UpdateAborted;
                            this.HeaderText.Text = GuiHelper.GetString("ImageNotForThisGeneration");
                        }, System.Windows.Threading.DispatcherPriority.Normal);

                        return;
                    }
                    if (!ImageUpdate.Instance.ImageVersionFile.Contains("WIN10 2016") && ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ImageVersion_004)).Value.Contains("2016"))
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Update Image not valid for this system. " + ImageUpdate.Instance.ImageVersionFile + ", " + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ImageVersion_004)).Value);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.CurrentState = State.UpdateAborted;
                            this.HeaderText.Text = GuiHelper.GetString("ImageNotForThisGeneration");
                        }, System.Windows.Threading.DispatcherPriority.Normal);

                        return;
                    }


                    this.Dispatcher.Invoke(() =>
                    {
                        this.HeaderText.Text = GuiHelper.GetString("ImageValidation");

                    });
                    // The hash check runs before any files are unpacked or copied, so an invalid
                    // image changes nothing on the device.
                    if (!ImageUpdate.Instance.CheckHashPE())
                    {
                        // checksum wrong
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Update Image not valid. file validation fail.");
                        this.Dispatcher.Invoke(() =>
                        {
                            this.HeaderText.Text = GuiHelper.GetString("ImageInvalid");
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                        return;
                    }

                    // First point where a pressed abort is honoured. Returning here leaves the
                    // state at CheckForUpdate, as set by the abort press.
                    if (ImageUpdate.AbortUpdate)
                    {
                        return;
                    }
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Image Update: before pe");


                    this.Dispatcher.Invoke(() =>
                    {
                        this.HeaderText.Text = GuiHelper.GetString("CopyBasicBootFile");

                    }, System.Windows.Threading.DispatcherPriority.Normal);
                    // On failure the abort flag decides the message. When the user aborted, the
                    // result is UpdateAborted, otherwise the copy error is shown.
                    if (!ImageUpdate.Instance.UnzippPE())
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Image Update: error pe");
                        this.Dispatcher.Invoke(() =>
                        {
                            if (ImageUpdate.AbortUpdate)
                            {
                                this.HeaderText.Text = GuiHelper.GetString("UpdateAborted");
                                this.CurrentState = State.UpdateAborted;
                            }
                            else
                            {
                                this.HeaderText.Text = GuiHelper.GetString("ErrorCopyBasicBootFile");
                            }
                        }, System.Windows.Threading.DispatcherPriority.Normal);

                        return;
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        this.HeaderText.Text = GuiHelper.GetString("CreateDeviceBackup");

                    }, System.Windows.Threading.DispatcherPriority.Normal);
                    // Device data is packed and saved before the restart is prepared. As with the
                    // unzip step, failure shows either the aborted state or the backup error.
                    if (!ImageUpdate.Instance.ZipAndSaveDataFiles())
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "not able to zip and save data files");
                        this.Dispatcher.Invoke(() =>
                        {
                            if (ImageUpdate.AbortUpdate)
                            {
                                this.HeaderText.Text = GuiHelper.GetString("UpdateAborted");
                                this.CurrentState = State.UpdateAborted;
                            }
                            else
                            {
                                this.HeaderText.Text = GuiHelper.GetString("ErrorCreateDeviceBackup");
                            }
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                        return;
                    }

                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "create reboot pe");
                    // The update directory is created when missing, so writing the marker file
                    // cannot fail on a fresh system.
                    if (!Directory.Exists(@"c:\quasano\update\"))
                    {
                        Directory.CreateDirectory(@"c:\quasano\update\");
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "update dir not found, create");
                    }
                    // The marker file is written before the restart is requested. Its fixed
                    // content tells the next boot to start the PE environment.
                    File.WriteAllText(@"c:\quasano\update\" + @"BootPE.txt", "Do PE boot");
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "update file written");
                    // Two seconds remain for the user to abort before the restart is requested.
                    await Task.Delay(2000);

                    this.Dispatcher.Invoke(() =>
                    {
                        // An abort at this last point deletes the marker file again, so the next
                        // boot is a normal one.
                        if (ImageUpdate.AbortUpdate)
                        {
                            File.Delete(@"c:\quasano\update\" + @"BootPE.txt");
                            this.HeaderText.Text = GuiHelper.GetString("UpdateAborted");
                            this.CurrentState = State.UpdateAborted;
                        }
                        else
                        {
                            this.RestartDevice?.Invoke(this, new EventArgs());
                        }
                    });
                });
            }
            else if (this.MCU5UpdateKey.Visibility == Visibility.Visible)
            {
                // While the key pad is open, Ok closes it and every other release goes to the pad.
                if (GuiHelper.IsPointInControl(p, this.Ok))
                {
                    this.MCU5UpdateKey.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    this.MCU5UpdateKey.Release(p);
                    return;
                }
            }
            else if (this.SelectUSBSpace.Visibility == Visibility.Visible)
            {
                // While the USB selection panel is open, only Ok is acted on. Releases on the file
                // entries are handled by B_PreviewMouseDown.
                if (GuiHelper.IsPointInControl(p, this.Ok))
                {
                    if (this.Done != null)
                    {
                        this.Done(this, new EventArgs());
                    }
                }

                return;
            }
            else if (this.PleaseWaitStack.Visibility == Visibility.Visible)
            {
                return;
            }

            // A button counts as clicked only when it is visible, so hidden buttons cannot be
            // triggered through their screen area.
            bool clickedSWUpdate = (this.MainButtonSW.Visibility == Visibility.Visible) && GuiHelper.IsPointInControl(p, this.MainButtonSW);
            bool clickedFIUpdate = (this.MainButtonFi.Visibility == Visibility.Visible) && GuiHelper.IsPointInControl(p, this.MainButtonFi);

            // Long-press path: the FI button released more than ten seconds after PressFiUpdate
            // starts a FI parameter read. Example: pressed at 12:00:00 and released at 12:00:12 is
            // 12 s > 10, so a read starts. Pressed and released within 10 s falls through to the
            // normal branch below.
            if (clickedFIUpdate
                && PressFiUpdate != DateTime.MinValue
                && DateTime.Now.Subtract(PressFiUpdate).TotalSeconds > 10)
            {
                this.CurrentState = State.UpdatingFi;
                this.SelectUpdateMode.Visibility = Visibility.Hidden;

                // A read is started only on devices that are neither bicycle ergometers nor
                // para-control. On the others the state still becomes UpdatingFi with nothing
                // started here.
                if (!OptionsManagement.IsBicycleErgometer && !OptionsManagement.GetInstance.IsParaControl())
                {
                    if (!License.LicenseCreationPossible)
                    {
                        this.CurrentState = State.UpdateError;
                        MainWindow.AddPopupMessage(GuiHelper.GetString("MasterFileNeeded"));
                        return;
                    }

                    // The read is started synchronously. Its progress and completion arrive
                    // through Instance_UpdateProgress in read mode, which ends in saving the
                    // parameters.
                    if (!Update.Instance.StartReadFi())
                    {
                        this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                        this.CurrentState = State.UpdateError;
                    }
                    else
                    {
                        this.HeaderText.Text = GuiHelper.GetString("ReadFI");
                    }
                }
            }
            else if (clickedSWUpdate || clickedFIUpdate)
            {
                string file = null;
                string error = "";
                string atv;
                // The same two buttons do different things in each state: check, start, abort,
                // restart or finish.
                switch (this.CurrentState)
                {
                    case State.CheckForUpdate:
                        this.SelectUpdateMode.Visibility = Visibility.Hidden;
                        file = null;
                        // SW check: PC6 window mode takes the file from a dialog, and other
                        // devices scan USB sticks. The check itself runs in the background.
                        if (clickedSWUpdate)
                        {
                            // Fetched on the UI thread before the task starts, so the background
                            // code uses the mode as it was at the time of the click.
                            bool isPC6WindowMode = OptionsManagement.GetInstance.IsPC6(false);

                            if (file != null || !isPC6WindowMode)
                            {
                                this.PleaseWaitStack.Visibility = Visibility.Visible;
                            }

                            Task.Run(async () =>
                            {
                                if (isPC6WindowMode)
                                {
                                    // Non-UT MCU5 devices take .bin files, all others take .upd
                                    // packages.
                                    string extension = ".upd";
                                    string extensionDescription = "upd files (*.upd)|*.upd";
                                    if (MCU_VI.Logic.Control.MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5 && !MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsUT)
                                    {
                                        extension = ".bin";
                                        extensionDescription = "bin files (*.bin)|*.bin";
                                    }
                                    // mcu5update
                                    file = GuiHelper.SelectFile(extension, extensionDescription, out bool isOpen);
                                    // isOpen with a null file means the dialog was cancelled. Only
                                    // the SW button text changes to "no update found", and the
                                    // state stays CheckForUpdate.
                                    if (isOpen && file == null)
                                    {
                                        // canceled select file                                   
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            this.MainButtonSWText.Text = GuiHelper.GetString("NoUpdateFound");
                                        }, System.Windows.Threading.DispatcherPriority.Normal);
                                        return;
                                    }

                                    // When isOpen is false, neither check runs in this branch and
                                    // the screen stays as it is.
                                    if (isOpen)
                                    {
                                        if (MCU_VI.Logic.Control.MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5 && !OptionsManagement.GetInstance.IsUT)
                                        {
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                this.PleaseWaitStack.Visibility = Visibility.Visible;
                                            }, System.Windows.Threading.DispatcherPriority.Normal);

                                            this.DoCheckUpdateFileMCU5(file);
                                        }
                                        else
                                        {
                                            this.DoCheckUpdateFile(file);
                                        }
                                    }
                                }
                                else
                                {
                                    // More than one update file opens the selection panel, except
                                    // on non-UT MCU5 devices. Otherwise the check runs with file
                                    // still null.
                                    if (this.SetUSBDriveFound() > 1 && (OptionsManagement.GetInstance.IsUT || !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5)))
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            this.SelectUSBSpace.Visibility = Visibility.Visible;
                                            this.IsHitTestVisible = true;
                                        }, System.Windows.Threading.DispatcherPriority.Normal);
                                    }
                                    else
                                    {
                                        // Non-UT MCU5 devices verify an MCU5 image. All others use
                                        // the generic package check.
                                        if (MCU_VI.Logic.Control.MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5 && !OptionsManagement.GetInstance.IsUT)
                                        {
                                            this.DoCheckUpdateFileMCU5(file);
                                        }
                                        else
                                        {
                                            this.DoCheckUpdateFile(file);
                                        }
                                    }
                                }
                            });
                        }
                        else
                        {
                            // FI Update
                            Task.Run(async () =>
                            {
                                // FI check: PC6 devices pick a .fip file in a dialog. Other
                                // devices pass a null file to the FI check.
                                string bausteinversion = "";
                                bool FIUpdateAvailable = false;

                                if (OptionsManagement.GetInstance.IsPC6(false))
                                {
                                    bool isOpen;
                                    file = GuiHelper.SelectFile(".fip", "fip files (*.fip)|*.fip", out isOpen);
                                    // A cancelled dialog shows "no update found". The null check
                                    // below then ends the task without a FI check.
                                    if (isOpen && file == null)
                                    {
                                        // nothing selected, show again no updates found
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            if (error != "")
                                            {
                                                this.HeaderText.Text = error;
                                            }

                                            this.MainButtonFiText.Text = GuiHelper.GetString("NoUpdateFound");
                                        }, System.Windows.Threading.DispatcherPriority.Normal);
                                    }

                                    if (file == null)
                                    {
                                        return;
                                    }
                                }

                                // show please wait and check for update with file
                                this.Dispatcher.Invoke(() =>
                                {
                                    this.PleaseWaitStack.Visibility = Visibility.Visible;
                                }, System.Windows.Threading.DispatcherPriority.Normal);

                                // file is passed by ref, so whatever path the check leaves in it
                                // is the one shown in the header below. When no update is found,
                                // the returned error text replaces the header if it is not empty.
                                FIUpdateAvailable = ATV_FU_Update.Instance.CheckForUpdate(ref file, out bausteinversion, out error, out atv);

                                this.Dispatcher.Invoke(() =>
                                {
                                    this.PleaseWaitStack.Visibility = Visibility.Collapsed;

                                    if (FIUpdateAvailable)
                                    {
                                        this.CurrentState = State.UpdateAvailableFi;
                                        this.HeaderText.Text = GuiHelper.GetString("AvailableFiFile") + " " + file + (bausteinversion != null && bausteinversion.Length > 0 ? Environment.NewLine + "(" + bausteinversion + ")" : "") + Environment.NewLine + GuiHelper.GetString("NoOfParameter") + " " + ATV_FU_Update.Instance.NoOfUpdateWords.ToString();
                                    }
                                    else
                                    {
                                        if (error != "")
                                        {
                                            this.HeaderText.Text = error;
                                        }

                                        this.MainButtonFiText.Text = GuiHelper.GetString("NoUpdateFound");
                                    }
                                }, System.Windows.Threading.DispatcherPriority.Normal);

                                // After any FI check the SW button is hidden, so only the FI path
                                // stays available from this screen.
                                this.Dispatcher.Invoke(() =>
                                {
                                    this.MainButtonSW.Visibility = Visibility.Collapsed;
                                }, System.Windows.Threading.DispatcherPriority.Normal);
                            });
                        }

                        break;
                    // These states reach this point only through a visible main button, which in
                    // the success states is labelled Restart. Pressing it hands the restart to the
                    // host through RestartDevice.
                    case State.UpdateAborted:
                    case State.UpdateError:
                    case State.UpdateSuccessSW:
                    case State.UpdateSuccessFi:
                        if (this.RestartDevice != null)
                        {
                            this.RestartDevice(this, new EventArgs());
                        }

                        break;

                    // On an MCU5 device the device is reconnected in the background and Done is
                    // raised at once, without waiting for the reconnection result.
                    case State.UpdateSuccessReadFiOrUpdateMCU5:
                        if (MCU_VI.Logic.Control.MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5)
                        {
                            // The device is disposed and connected again. A failed connect raises
                            // error E153, unless it is already active. A connect that leaves a
                            // device object clears E160.
                            Task.Run(() =>
                            {
                                MCU_VI.Logic.Control.MSRInterface.GetInstance.DisposeDevice(true);
                                if (!MCU_VI.Logic.Control.MSRInterface.GetInstance.TryConnect("", "", out string connectError, false))
                                {
                                    // error           
                                    MCU_VI.Logic.Service.ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                                    return;
                                }

                                if (MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.MyDevice != null)
                                {
                                    // reset error if set and connection ok
                                    MCU_VI.Logic.Service.ErrorManagement.GetInstance.ResetErrorOrServiceNote(MCU_VI.Logic.Service.ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error);
                                }
                            });
                        }

                        if (this.Done != null)
                        {
                            this.Done(this, new EventArgs());
                        }

                        break;
                    // Sets the flag that the image sequence checks at its stages and returns to
                    // CheckForUpdate at once. A step already running finishes before the flag is
                    // seen.
                    case State.UpdatingImage:
                        ImageUpdate.AbortUpdate = true;
                        this.CurrentState = State.CheckForUpdate;

                        break;

                    case State.UpdateAvailableSW:
                        // UpdatingSW is set before starting, so the progress bar and abort button
                        // are shown. Each failed start below switches to UpdateError.
                        this.CurrentState = State.UpdatingSW;
                        // Bicycle ergometers update the HBS, whichever button was pressed.
                        if (OptionsManagement.IsBicycleErgometer)
                        {
                            if (!Update.Instance.StartUpdateHBS(null, false))
                            {
                                this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                                this.CurrentState = State.UpdateError;
                            }
                        }
                        else if (clickedSWUpdate)
                        {
                            if ((MCU_VI.Logic.Control.MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5) && !OptionsManagement.GetInstance.IsUT)
                            {
                                // The MCU5 services are handed to the updater before the key pad
                                // is configured, because GetUpdateKeys is read from the same
                                // updater.
                                MCU5Update.Instance.SetServices(MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.MyDevice,
                                    MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.MyUpdate,
                                    MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.MyTerminal,
                                    MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.MyGeneralConfig);
                                this.MCU5UpdateKey.HeaderString = GuiHelper.GetString("MCU5UpdateKey");
                                this.MCU5UpdateKey.ResetInput();
                                this.MCU5UpdateKey.UnitString = "";
                                // The pad accepts only one of the keys returned by the updater.
                                // Apply passes the entered value to StartProgramDevice.
                                this.MCU5UpdateKey.ExpectedPassword = MCU_VI.Logic.Service.Update.MCU5Update.Instance.GetUpdateKeys();
                                this.MCU5UpdateKey.IsPassword = true;
                                this.MCU5UpdateKey.HidePasswordWithAterixs = false;
                                this.MCU5UpdateKey.MinValue = 0;
                                this.MCU5UpdateKey.MaxValue = 999999999999999;
                                this.MCU5UpdateKey.Visibility = Visibility.Visible;

                                // Found normal (not dev) passworts
                                this.CurrentState = State.UpdateAvailableSW;
                                // Looks for a .pwd file. If its content equals one of the update
                                // keys, the key is filled in and Apply runs as if it had been
                                // typed. Any exception is swallowed, leaving the pad open for
                                // manual entry.
                                try
                                {
                                    // exe Folder
                                    string exePfad = Assembly.GetExecutingAssembly().Location;
                                    var dirInfo = new DirectoryInfo(exePfad);
                                    var pwfiles = dirInfo.GetFiles("*.pwd");
                                    for (int i = 0; i < pwfiles.Length; i++)
                                    {
                                        string pwContent = File.ReadAllText(pwfiles[i].FullName);
                                        foreach (string key in MCU5Update.Instance.GetUpdateKeys())
                                        {
                                            if (key == pwContent)
                                            {
                                                this.MCU5UpdateKey.CurrentPWValueString = pwContent;
                                                this.MCU5UpdateKey_Apply(this, EventArgs.Empty);
                                                break;
                                            }
                                        }

                                        break;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                // PLCcom update + PC device update
                                if (OptionsManagement.GetInstance.IsUT && (MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5 || MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.Remote.MSRRemote))
                                {
                                    // UT devices controlling an MCU5 or remote device need the
                                    // MSRMini online when an MSRMini instance exists, otherwise
                                    // the update stops with a dedicated error.
                                    if (MSR.MSRMini.GetInstanceExists && !MSR.MSRMini.GetInstance.IsOnline)
                                    {
                                        this.CurrentState = State.UpdateError;
                                        this.HeaderText.Text = GuiHelper.GetString("ErrorOccuredMSRMiniNotOnline");
                                        return;
                                    }
                                }

                                // The second argument is true only for UT devices with an MCU5
                                // interface. Elsewhere the SW button passes false.
                                if (!Update.Instance.StartUpdateMSR(null, (OptionsManagement.GetInstance.IsUT && (MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5))))
                                {
                                    this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                                    this.CurrentState = State.UpdateError;
                                }
                            }
                        }
                        else if (clickedFIUpdate)
                        {
                            // The FI button in UpdateAvailableSW starts the same MSR update with
                            // the flag set to true. On the remote path this button is labelled as
                            // the PC6 software update.
                            if (!Update.Instance.StartUpdateMSR(null, true))
                            {
                                this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                                this.CurrentState = State.UpdateError;
                            }
                        }
                        break;
                    case State.UpdateAvailableFi:
                        // The state is set before the start, so the abort button appears at once.
                        // Bicycle ergometers get the state but no FI start.
                        this.CurrentState = State.UpdatingFi;
                        if (!OptionsManagement.IsBicycleErgometer)
                        {
                            if (clickedFIUpdate)
                            {
                                // A remote device receives the loaded FI file content directly.
                                // Other devices start the FI update in the background and switch
                                // to UpdateError when the start fails.
                                if (MSRInterface.GetInstance is MSR.Remote.MSRRemote)
                                {
                                    MSR.Remote.MSRRemote.Instance.StartUpdateFI(ATV_FU_Update.Instance.MyFileContent);
                                }
                                else
                                {
                                    Task.Run(() =>
                                                         {
                                                             if (!Update.Instance.StartUpdateFi(true))
                                                             {
                                                                 this.Dispatcher.Invoke(() =>
                                                                 {
                                                                     this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                                                                     this.CurrentState = State.UpdateError;
                                                                 });
                                                             }
                                                         });
                                }
                            }
                        }

                        break;
                    case State.UpdatingSW:
                    case State.UpdatingFi:
                        // Abort depends on the device. A non-UT MCU5 device gets the updater's
                        // Abort flag. A remote device is told to abort and the local update and
                        // online download are also aborted. All others abort the local update and
                        // online download.
                        if ((MCU_VI.Logic.Control.MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5) && !OptionsManagement.GetInstance.IsUT)
                        {
                            MCU5Update.Instance.Abort = true;
                        }
                        else if (MSRInterface.GetInstance is MSR.Remote.MSRRemote)
                        {
                            MCU_VI.Logic.Control.MSR.Remote.MSRRemote.Instance.Update_Abort();
                            Update.Instance.AbortUpdate();
                            Update.Instance.AbortOnlineUpdate();
                        }
                        else
                        {
                            Update.Instance.AbortUpdate();
                            Update.Instance.AbortOnlineUpdate();
                        }

                        break;
                    default:
                        break;
                }
            }
            else
            {
                // When no main button was hit, a visible Ok ends the screen through Done.
                if (GuiHelper.IsPointInControl(p, this.Ok) && this.Ok.IsVisible)
                {
                    if (this.Done != null)
                    {
                        this.Done(this, new EventArgs());
                    }
                }
            }
        } // Release

        /// <summary>
        /// Runs on a worker thread after a package has been chosen or found. It checks the package,
        /// hides the wait panel and moves to UpdateAvailableSW, or shows "no update found".
        /// </summary>
        private void DoCheckUpdateFile(string file)
        {
            string errorm;
            string version;
            string fileProducer;
            string fileCompany;
            string fileDetails;
            byte option;
            // A null file leaves the package search to Update.CheckForUpdate. The version,
            // producer and detail outputs are not used here.
            bool result = Update.Instance.CheckForUpdate(file, out version, out fileProducer, out fileCompany, false, out errorm, out option, out fileDetails);
            // The wait panel is hidden synchronously before the result is shown, so it never
            // covers the result texts.
            this.Dispatcher.Invoke(() =>
            {
                this.PleaseWaitStack.Visibility = Visibility.Collapsed;
            }, System.Windows.Threading.DispatcherPriority.Normal);
            // InvokeAsync queues the state change without blocking the worker.
            // HandleLanguageChanged then builds the version header for UpdateAvailableSW.
            if (result)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    this.CurrentState = State.UpdateAvailableSW;
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                // A non-empty error text replaces the header. Either way the SW button reads "no
                // update found" and the state stays CheckForUpdate.
                this.Dispatcher.Invoke(() =>
                {
                    if (errorm != "")
                    {
                        this.HeaderText.Text = errorm;
                    }

                    this.MainButtonSWText.Text = GuiHelper.GetString("NoUpdateFound");
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        } // DoCheckUpdateFile

        /// <summary>
        /// MCU5 counterpart of DoCheckUpdateFile. It verifies and loads a .bin image, and on
        /// success the UpdateAvailableSW render shows the file's software version.
        /// </summary>
        private void DoCheckUpdateFileMCU5(string file)
        {
            string error;
            // The same version string "1.0" is passed for every image checked here.
            string version = "1.0";
            bool result = MCU5UpdateFile.Instance.VerifyAndLoadUpdateFile(file, version, out error);

            this.Dispatcher.Invoke(() =>
            {
                this.PleaseWaitStack.Visibility = Visibility.Collapsed;
            }, System.Windows.Threading.DispatcherPriority.Normal);
            if (result)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    this.CurrentState = State.UpdateAvailableSW;
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (error != "")
                    {
                        this.HeaderText.Text = error;
                    }

                    this.MainButtonSWText.Text = GuiHelper.GetString("NoUpdateFound");
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Brings the screen back to CheckForUpdate with all overlays closed. It may also start an
        /// update by itself: an MSR update for certain firmware versions, or a FI update when
        /// E153_FIV is active.
        /// </summary>
        public void Reset()
        {
            this.CurrentState = State.CheckForUpdate;
            // The image-update button is offered only on UT devices.
            this.bImageUpdate.Visibility = OptionsManagement.GetInstance.IsUT ? Visibility.Visible : Visibility.Collapsed;
            this.SelectUSBSpace.Visibility = Visibility.Collapsed;
            this.MCU5UpdateKey.Visibility = Visibility.Collapsed;
            this.PleaseWaitStack.Visibility = Visibility.Collapsed;

            // Here isMSR means an MCU5 device. Only for those does the IsLT option hide the FI
            // button and the mode-selection hint.
            bool isMSR = MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5;

            this.MainButtonFi.Visibility = OptionsManagement.IsBicycleErgometer ? Visibility.Collapsed : (isMSR ? (((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156)).Value ? Visibility.Visible : Visibility.Collapsed) : Visibility.Visible);
            this.MainButtonSW.Visibility = Visibility.Visible;
            this.SelectUpdateMode.Visibility = isMSR && !((OptionBool)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ParaControl_IsLT_156)).Value ? Visibility.Hidden : Visibility.Visible;
            this.MainButtonFi.Background = this.MainButtonSW.Background = (SolidColorBrush)this.Resources["BrushGray"];

            // With an incompatible MSR or FI version, Ok is hidden so the screen cannot be left
            // until an update has been done.
            if (MSRInterface.GetInstance.IncompatibelMSRVersion || MSRInterface.GetInstance.IncompatibelFiVersion)
            {
                this.Ok.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Ok.Visibility = Visibility.Visible;
            }

            this.PbUpdate.Value = 0;
            // Picks the interface whose firmware is checked. An online MSRInterface comes first.
            // On para-control devices an online MSRMini replaces it. With neither online, no
            // automatic update is started.
            IMSRInterface msrI = null;
            if (MSRInterface.GetInstance is MCU_VI.Logic.Control.MSRInterface && MCU_VI.Logic.Control.MSRInterface.GetInstance.IsOnline)
            {
                msrI = MCU_VI.Logic.Control.MSRInterface.GetInstance;
            }

            if (OptionsManagement.GetInstance.IsParaControl() && MSR.MSRMini.GetInstance.IsOnline)
            {
                msrI = MSR.MSRMini.GetInstance;
            }

            if (msrI != null)
            {
                String phoneVersion;
                string fwV = msrI.GetFirmwareVersion(out phoneVersion);
                // Firmware versions ending in either of these two suffixes start an MSR update at
                // once, using the package found by CheckForUpdate with a null file. Bicycle
                // ergometers start the HBS update instead.
                if (fwV.EndsWith("0065") || fwV.EndsWith("0068"))
                {
                    // trigger update for MSR
                    string FIUpdateAvailable = "";
                    string bausteinversion = "";
                    string error = "";
                    string checkError;
                    string fileDetails;
                    byte selectionOption;
                    // The first out value receives the package version. Only the boolean result is
                    // used here.
                    if (Update.Instance.CheckForUpdate(null, out FIUpdateAvailable, out bausteinversion, out error, true, out checkError, out selectionOption, out fileDetails))
                    {
                        this.CurrentState = State.UpdatingSW;
                        if (OptionsManagement.IsBicycleErgometer)
                        {
                            if (!Update.Instance.StartUpdateHBS(null, false))
                            {
                                this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                                this.CurrentState = State.UpdateError;
                            }
                        }
                        else
                        {
                            if (!Update.Instance.StartUpdateMSR(null, false))
                            {
                                this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                                this.CurrentState = State.UpdateError;
                            }
                        }
                    }
                }

                // An active E153_FIV error triggers a FI-only update. It is skipped only when the
                // GUI was already on this screen before, with both current and old state
                // SoftwareUpdate.
                if (ErrorManagement.GetInstance.CurrentErrors.Contains(ErrorManagement.RunningMachineError.E153_FIV))
                {
                    // trigger fi only update  wenn current mode not update
                    if (GuiState.TheInstance.CurrentState != GuiState.TheInstance.OldState || GuiState.TheInstance.CurrentState != MCU_VI.GUI.State.SoftwareUpdate)
                    {
                        string FIUpdateAvailable = "";
                        string bausteinversion = "";
                        string error = "";
                        string checkError;
                        string fileDetails;
                        byte selectionOption;
                        // Needs a known FI block version, meaning the option is not the N/A
                        // string, and an available package, before the follow-up FI update is
                        // scheduled.
                        if (((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiBausteinVersion_160)).Value != MSRInterface.N_A_String
                            && Update.Instance.CheckForUpdate(null, out FIUpdateAvailable, out bausteinversion, out error, true, out checkError, out selectionOption, out fileDetails))
                        {
                            // Shows the follow-up notice for three seconds, then switches to
                            // UpdatingFi and starts the FI update off the UI thread. Only a failed
                            // start is handled here, and later progress goes through
                            // Instance_UpdateProgress.
                            Task.Run(async () =>
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    this.HeaderText.Text = GuiHelper.GetString("FIParameterUpdateWillFollow");
                                });
                                await Task.Delay(3000);
                                this.Dispatcher.Invoke(() =>
                                {
                                    this.CurrentState = State.UpdatingFi;
                                });

                                if (!Update.Instance.StartUpdateFi(true))
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                                        this.CurrentState = State.UpdateError;
                                    });
                                }
                            });
                        }
                    }
                }
            }
        } // Reset

        /// <summary>
        /// Physical keys are forwarded to the key pad only while it is visible. The isDown flag is
        /// not used.
        /// </summary>
        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
            if (this.MCU5UpdateKey.Visibility == Visibility.Visible)
            {
                this.MCU5UpdateKey.KeyboardInput(key);
            }
        }

        /// <summary>
        /// Online update for PC6 devices. It runs on the calling thread's context, so the state
        /// changes after each await happen there. Nothing changes when no server or no version is
        /// found.
        /// </summary>
        internal async void SetPC6OnlineUpdateMode()
        {
            Update.UpdateResponse result = await Update.Instance.CheckOnlineUpdateAvailable();
            // Both a reachable server and a non-empty version are needed. Otherwise the method
            // ends without changing the screen.
            if (result.ServerFound && result.Version != "")
            {
                // Update found online
                this.CurrentState = State.UpdatingSW;

                string fileName = await Update.Instance.StartDownloadUpdate();
                // An abort during the download arrives through Instance_UpdateAborted and sets
                // UpdateAborted. The downloaded file is then not installed.
                if (this.CurrentState == State.UpdateAborted)
                {
                    // online update canceled
                    return;
                }

                // An empty file name means the download failed and the screen shows the error
                // state. Otherwise the installer is started with the downloaded file.
                if (fileName != "")
                {
                    Update.Instance.DoStartUpdatePC6AndExit(fileName);
                }
                else
                {
                    this.HeaderText.Text = GuiHelper.GetString("ErrorOccured");
                    this.CurrentState = State.UpdateError;
                }
            }
        }

        /// <summary>
        /// Returns true while an SW or FI update runs, which blocks the GUI back button. During an
        /// image update back stays allowed.
        /// </summary>
        public bool DoGUIBack()
        {
            if (this.CurrentState == State.UpdatingSW || this.CurrentState == State.UpdatingFi)
            {
                return true; // Disable BackButton
            }

            return false;
        }
        #endregion IGuiDialog methods


        /// <summary>
        /// Screen states. The Updating states show the progress bar and abort button. The Success
        /// states offer restart or OK. UpdatingImage is the USB image-update preparation run from
        /// Release.
        /// </summary>
        private enum State
        {
            CheckForUpdate,
            UpdateAvailableSW,
            UpdateAvailableFi,
            UpdatingSW,
            UpdatingFi,
            UpdateAborted,
            UpdateError,
            UpdateSuccessSW,
            UpdateSuccessFi,
            UpdateSuccessReadFiOrUpdateMCU5,
            UpdatingImage
        }
    } // SoftwareUpdate
}
