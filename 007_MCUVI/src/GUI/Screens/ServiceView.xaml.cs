/*
 * Runs a service screen that turns released touch points into actions. These either raise
 * navigation events for other screens or act directly: locking the device, copying log or workout
 * files, and resetting service intervals. A copy starts in Release or in the USB-stick chooser's
 * Apply handler and calls StartCopyToUSB on Logger or WorkoutRecording. Progress and completion
 * come back through their events, are marshalled onto the dispatcher, and are shown in the shared
 * LogExportResult panel. CopyIsLogFile carries the kind of copy from Release to the chooser's
 * Apply handler. Option and language change handlers keep button visibility and texts current.
 */
using log4net;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Service;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Control.Treadmill;
using MCU_VI.Logic.Communication.Protocols.Remote;

namespace MCU_VI.GUI.Screens
{
    /// <summary>
    /// Interaction logic for ServiceView.xaml
    /// </summary>
    public sealed partial class ServiceView : System.Windows.Controls.UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised when the OK area is released or when the hardware Stop key is released. Like the
        /// other events here, it is null-checked before raising, so nothing happens without
        /// subscribers.
        /// </summary>
        public event EventHandler Done;
        public event EventHandler ShowManufacturerOption;
        public event EventHandler ShowHydraulicOptions;
        public event EventHandler ShowMCU5Options;
        public event EventHandler ShowSoftwareUpdate;
        public event EventHandler ShowResetServicePassword;
        public event EventHandler ShowWifiSettings;
        public event EventHandler ShowOptions;

        /// <summary>
        /// Records which copy opened the USB-stick chooser: true for logs, false for workouts.
        /// MyEnterFileName_Apply reads it, because the chooser does not say which copy it was
        /// opened for.
        /// </summary>
        bool CopyIsLogFile = true;

        public ServiceView()
        {
            
            InitializeComponent();
            MyEnterFileName.Apply += MyEnterFileName_Apply;
            MyEnterFileName.AbortInput += MyEnterFileName_AbortInput;
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Called once directly so the texts are filled in before the first language change
            // occurs.
            HandleLanguageChanged(this, new System.EventArgs());

            LogExportResult.Done += LogExportResult_Done;

            // The workout recorder's completion event is named CopyLogsDone but is routed to the
            // workout handler, so the result panel shows the workout success or failure texts.
            WorkoutRecording.GetInstance.CopyLogsDone += Instance_CopyWorkoutsDone;
            Logger.Instance.CopyLogsDone += Instance_CopyLogsDone;

            WorkoutRecording.GetInstance.CopyWorkoutsProgress += WorkoutRecording_CopyWorkoutsProgress;
            Logger.Instance.CopyLogsProgress += Logger_CopyLogsProgress;

            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection))).ValueChanged += ServiceView_ValueChanged;
            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175, typeof(OptionSelection))).ValueChanged += ServiceView_ValueChanged;
            // Runs the visibility check once so HydraulicOptions is correct before either option
            // changes.
            ServiceView_ValueChanged(this, new System.EventArgs());
        }

        private void Logger_CopyLogsProgress(object sender, EventArgsProgress e)
        {
            // Progress may arrive off the UI thread, so the panel update is queued on the
            // dispatcher. At 42 the text ends with " (42 %)". At exactly 100 it ends with the
            // "AFewMoments" string instead, because completion is still pending until CopyLogsDone
            // fires.
            Dispatcher.InvokeAsync(() => LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingLogFiles") + (e.Progress_Percent == 100 ? GuiHelper.GetString("AFewMoments") : " (" + e.Progress_Percent.ToString() + " %)")));
        }

        private void WorkoutRecording_CopyWorkoutsProgress(object sender, EventArgsProgress e)
        {
            // Same as the log progress handler, but with the workout text. At 100 the percentage
            // is replaced because the done event has not fired yet.
            Dispatcher.InvokeAsync(() => LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingWorkoutFiles") + (e.Progress_Percent == 100 ? GuiHelper.GetString("AFewMoments") : " (" + e.Progress_Percent.ToString() + " %)")));
        }

        private void MyEnterFileName_AbortInput(object sender, System.EventArgs e)
        {
            MyEnterFileName.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Continues a copy after the user picks a stick when more than one drive is present. A
        /// false result from StartCopyToUSB shows failure at once and re-enables the close button.
        /// Otherwise "please wait" stays until the matching done event replaces it.
        /// </summary>
        private async void MyEnterFileName_Apply(object sender, EventArgs e)
        {
            if (CopyIsLogFile)
            {
                MyEnterFileName.Visibility = Visibility.Collapsed;
                LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingLogFiles"));
                if (await Logger.Instance.StartCopyToUSB(CommonFunctions.SelectedUSBStick) == false)
                {
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("LogCopyFailure"));
                    LogExportResult.SetButtonVisible(true);
                }
            }
            else
            {
                MyEnterFileName.Visibility = Visibility.Collapsed;
                LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingWorkoutFiles"));
                // No target path is passed, unlike the save-dialog path in Release, so only the
                // selected stick is given as destination.
                if (await WorkoutRecording.GetInstance.StartCopyToUSB(CommonFunctions.SelectedUSBStick, null, coscomParaControl_Service_DeviceImplementation.FileTypeEnum.Workouts) == false)
                {
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));
                    LogExportResult.SetButtonVisible(true);
                }
            }
        }

        private void ServiceView_ValueChanged(object sender, EventArgs e)
        {
            // Queued on the dispatcher because option ValueChanged may be raised from any thread.
            Dispatcher.InvokeAsync(() =>
            {
          // HydraulicOptions is shown only when the elevator-type selection index equals 16. It is
          // re-evaluated on changes to either subscribed option, although only the elevator type
          // enters the expression.
          HydraulicOptions.Visibility = ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection))).SelectedIndex == 16 ? Visibility.Visible : Visibility.Collapsed;
            }, DispatcherPriority.Normal);
        }

        private void Instance_CopyLogsDone(object sender, EventArgsCopyLog e)
        {
            // The close button is re-enabled in both outcomes so the user can always dismiss the
            // panel. A copy counts as successful if either the local or the remote part succeeded.
            Dispatcher.InvokeAsync(() =>
            {
                LogExportResult.SetButtonVisible(true);
                if (e.SuccessLocal || e.SuccessRemote)
                {
                    // Only successful copies are written to the long-term log; failures only
                    // change the panel text.
                    Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.LongTerm, "Copy Log to USB");
                    LogExportResult.SetText(GuiHelper.GetString("Success"), GuiHelper.GetString("LogCopySuccess"));
                }
                else
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("LogCopyFailure"));
            }, DispatcherPriority.Normal);
        }

        private void Instance_CopyWorkoutsDone(object sender, EventArgsCopyLog e)
        {
            // Same logic as the log completion handler: the button is re-enabled either way, and
            // local or remote success is enough.
            Dispatcher.InvokeAsync(() =>
            {
                LogExportResult.SetButtonVisible(true);
                if (e.SuccessLocal || e.SuccessRemote)
                {
                    Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.LongTerm, "Copy Workouts to USB");
                    LogExportResult.SetText(GuiHelper.GetString("Success"), GuiHelper.GetString("WorkoutCopySuccess"));
                }
                else
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));

            }, DispatcherPriority.Normal);
        }

        private void LogExportResult_Done(object sender, EventArgs e)
        {
            // Dismissing the result panel only collapses it; the text stays until the next
            // SetText.
            LogResultPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Re-reads every localized label, so it must be extended whenever a new text element is
        /// added to the screen.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            ServiceManufacturerOptions.Text = GuiHelper.GetString("ServiceManufacturerOptions");
            CopyLogText.Text = GuiHelper.GetString("CopyLog");
            CopyWorkoutsText.Text = GuiHelper.GetString("CopyWorkouts");
            ServiceSoftwareUpdate.Text = GuiHelper.GetString("ServiceSoftwareUpdate");
            ResetServiceText.Text = GuiHelper.GetString("ResetServiceInterval");
            LockDeviceText.Text = GuiHelper.GetString("LockDevice");
            ServiceOwnerOptions.Text = GuiHelper.GetString("Options");
            ServiceWifiSettings.Text = GuiHelper.GetString("WifiSettings");
            Phone.Text = GuiHelper.GetString("Hotline");
        }

        /// <summary>
        /// Called if this reset service interval button is pressed
        /// </summary>
        public void DoResetServiceInterval()
        {
            // A remote controller is reset through RMRemote, and any other controller through
            // OptionsManagement. Both paths end by showing LogResultPanel with a success or
            // failure text.
            if (MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.Remote.MSRRemote)
            {
                // Returns early when offline, so no remote call is attempted; the user sees the
                // connection failure text.
                if (MSRInterface.GetInstance.IsOnline == false)
                {
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("NoPC6Connection"));
                    LogResultPanel.Visibility = Visibility.Visible;
                    return;
                }
                try
                {
                    // A false result and a thrown exception are shown the same way as being
                    // offline, with the connection failure text rather than a reset failure text.
                    if (RMRemote.GetInstance.ResetServiceintervalls(true, true))
                    {
                        LogExportResult.SetText(GuiHelper.GetString("Success"), GuiHelper.GetString("ServiceResetDone"));
                        LogResultPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("NoPC6Connection"));
                        LogResultPanel.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception)
                {
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("NoPC6Connection"));
                    LogResultPanel.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // The local reset reports failure with its own "ServiceResetFailure" text instead
                // of the connection text used on the remote path.
                if (OptionsManagement.GetInstance.ResetServiceintervalls(true, true))
                {
                    LogExportResult.SetText(GuiHelper.GetString("Success"), GuiHelper.GetString("ServiceResetDone"));
                    LogResultPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("ServiceResetFailure"));
                    LogResultPanel.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Reacts only to key releases; presses are ignored. Stop is the only key handled, so
        /// releasing Stop acts like the OK button.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            foreach (KeyboardKeyChangedEventArgs.KeyEvent i in er.ChangedKeys)
            {
                if (i.IsDown == false)
                {
                    switch (i.Key)
                    {
                        case KeyboardKey.Stop:
                            if (Done != null)
                                Done(this, new EventArgs());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Intentionally empty: every action is taken on release.
        /// </summary>
        public void Press(Point p)
        {
        }

        /// <summary>
        /// Overlays are tested first so a touch on the open chooser or result panel is not also
        /// treated as a button underneath. After that, the first matching button wins. OK,
        /// ResetServiceIntervals and WifiSettings react without a visibility check, while the other
        /// buttons must be visible.
        /// </summary>
        public async void Release(Point p)
        {
            if ((MyEnterFileName.IsVisible) && (GuiHelper.IsPointInControl(p, MyEnterFileName)))
            {
                MyEnterFileName.Release(p);
            }
            else if ((LogResultPanel.IsVisible) && (GuiHelper.IsPointInControl(p, LogExportResult)))
            {
                LogExportResult.Release(p);
            }
            else
            {
                if (GuiHelper.IsPointInControl(p, Ok))
                {
                    if (Done != null)
                        Done(this, new EventArgs());
                }
                else if ((GuiHelper.IsPointInControl(p, OwnerOptions)) && (OwnerOptions.Visibility == Visibility.Visible))
                {
                    if (ShowOptions != null)
                        ShowOptions(this, new EventArgs());
                }
                else if (GuiHelper.IsPointInControl(p, ResetServiceIntervals))
                {
                    // The reset button does not reset directly; it asks for the password screen
                    // through ShowResetServicePassword.
                    if (ShowResetServicePassword != null)
                        ShowResetServicePassword(this, new EventArgs());
                }
                else if (GuiHelper.IsPointInControl(p, WifiSettings))
                {
                    if (ShowWifiSettings != null)
                        ShowWifiSettings(this, new EventArgs());
                }
                else if ((GuiHelper.IsPointInControl(p, ManufacturerOptions)) && (ManufacturerOptions.Visibility == Visibility.Visible))
                {
                    if (ShowManufacturerOption != null)
                        ShowManufacturerOption(this, new EventArgs());
                }
                else if ((GuiHelper.IsPointInControl(p, HydraulicOptions)) && (HydraulicOptions.Visibility == Visibility.Visible))
                {
                    if (ShowHydraulicOptions != null)
                        ShowHydraulicOptions(this, new EventArgs());
                }
                else if ((GuiHelper.IsPointInControl(p, MCU5Options)) && (MCU5Options.Visibility == Visibility.Visible))
                {
                  if (ShowMCU5Options != null)
                    ShowMCU5Options(this, new EventArgs());
                }
                else if ((GuiHelper.IsPointInControl(p, LockDevice)) && (LockDevice.Visibility == Visibility.Visible))
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "Device manually locked" );
                    // Switching the global GUI state locks the treadmill; the log entry is written
                    // first so the lock is recorded even if the state change moves away from this
                    // screen.
                    GuiState.TheInstance.CurrentState = State.TreadmillLocked;
                }
                else if ((GuiHelper.IsPointInControl(p, CopyLog)) && (CopyLog.Visibility == Visibility.Visible))
                {
                    ///----------------- Download Log file ----------------
                    LogExportResult.SetButtonVisible(false);
                    // There are three outcomes. With no removable device, a failure is shown. With
                    // more than one drive, the chooser opens and the copy waits for its Apply.
                    // Otherwise the copy starts at once to CommonFunctions.SelectedUSBStick.
                    if (CommonFunctions.IsRemovableDevicePresent() == false)
                    {
                        LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("NoUSB"));
                        LogExportResult.SetButtonVisible(true);
                    }
                    else if (MyEnterFileName.CountOfUSBDrives > 1)
                    {
                        // Set before showing the chooser so MyEnterFileName_Apply starts the log
                        // copy, not the workout copy.
                        CopyIsLogFile = true;
                        MyEnterFileName.ShowUSBSticks(); 
                        MyEnterFileName.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingLogFiles"));
                        // Awaited inside async void, so the panel stays in "please wait" until
                        // StartCopyToUSB returns; completion text comes later from
                        // Instance_CopyLogsDone.
                        if (await Logger.Instance.StartCopyToUSB(CommonFunctions.SelectedUSBStick) == false)
                        {
                            LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("LogCopyFailure"));
                            LogExportResult.SetButtonVisible(true);
                        }
                    }
                    // Shown in all three branches, so the no-USB failure and the chooser case both
                    // display the result panel too.
                    LogResultPanel.Visibility = Visibility.Visible;
                }
                else if ((GuiHelper.IsPointInControl(p, CopyWorkouts)) && (CopyLog.Visibility == Visibility.Visible))
                {
                    ///----------------- Download Workouts file ----------------

                    LogExportResult.SetButtonVisible(false);

                    // When the para-control type is Window, workouts are saved through a file
                    // dialog instead of to a detected USB stick.
                    if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                    {
                        string xFilter = "zip files (*.zip)|*.zip";
                        string XMLName = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value;
                        // The serial number is turned into a file name by replacing '.' and ','
                        // with '_'. For example, "12.3,4" becomes "12_3_4", and the suggested name
                        // becomes "12_3_4_WorkoutsFile.zip".
                        XMLName = XMLName.Replace(".", "_");
                        XMLName = XMLName.Replace(",", "_");
                        string RetVal = GuiHelper.SelectSaveFile(xFilter, XMLName + "_WorkoutsFile.zip");
                        // A null result from the dialog means nothing was chosen; the panel is
                        // collapsed and no copy starts.
                        if (RetVal != null)
                        {
                            LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingWorkoutFiles"));
                            // The chosen path is passed alongside SelectedUSBStick. A false result
                            // shows failure immediately; otherwise the done event supplies the
                            // final text.
                            if (await WorkoutRecording.GetInstance.StartCopyToUSB(CommonFunctions.SelectedUSBStick, RetVal, coscomParaControl_Service_DeviceImplementation.FileTypeEnum.Workouts) == false)
                            {
                                LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));
                                LogExportResult.SetButtonVisible(true);
                            }
                            LogResultPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            LogResultPanel.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        if (CommonFunctions.IsRemovableDevicePresent() == false)
                        {
                            LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("NoUSB"));
                            LogExportResult.SetButtonVisible(true);
                        }
                        else if (MyEnterFileName.CountOfUSBDrives > 1)
                        {
                            // False here makes the chooser's Apply start the workout copy instead
                            // of the log copy.
                            CopyIsLogFile = false;
                            MyEnterFileName.ShowUSBSticks();
                            MyEnterFileName.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingWorkoutFiles"));
                            // Same call as in the chooser's Apply handler, with no explicit path,
                            // so the copy goes to the selected stick.
                            if (await WorkoutRecording.GetInstance.StartCopyToUSB(CommonFunctions.SelectedUSBStick, null, coscomParaControl_Service_DeviceImplementation.FileTypeEnum.Workouts) == false)
                            {
                                LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));
                                LogExportResult.SetButtonVisible(true);
                            }
                        }
                        // As in the log branch, the panel is shown whatever the outcome of the
                        // checks above.
                        LogResultPanel.Visibility = Visibility.Visible;
                    }
                }
                else if ((GuiHelper.IsPointInControl(p, SoftwareUpdate)) && (SoftwareUpdate.Visibility == Visibility.Visible))
                {
                    if (ShowSoftwareUpdate != null)
                        ShowSoftwareUpdate(this, new EventArgs());
                }
            }
        }

        public void Reset()
        {
            // Restores the default copy kind and hides both overlays, so a reopened screen never
            // shows a stale result or chooser.
            CopyIsLogFile = true;
            LogResultPanel.Visibility = Visibility.Collapsed;
            MyEnterFileName.Visibility = Visibility.Collapsed;
            // MCU5Options is shown only when the active controller instance is an MSRMCU5; Release
            // also checks this visibility before raising ShowMCU5Options.
            MCU5Options.Visibility = MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5 ? Visibility.Visible : Visibility.Collapsed;
            // Calls ShowUSBSticks on every reset, as the copy branches do before opening the
            // chooser.
            MyEnterFileName.ShowUSBSticks(); 
        }

        /// <summary>
        /// Keyboard input is ignored; hardware keys reach this screen only through
        /// ExternalKeysChanged.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        #region IGuiDialog Members

        /// <summary>
        /// Always returns false; leaving this screen goes through the Done event instead.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }

        #endregion
    }
}
