/*
 * Shows the settings screen as a scrollable list of SettingsLine rows. The constructor builds
 * every row and subscribes to option, language, popup and copy events. HandleLanguageChanged then
 * fills in each row's texts and calls ActView, which rebuilds MySettings from availableLines,
 * either sorted by ListNo or filtered by the typed search string. Release sends a tap first to any
 * open overlay (lock question, USB stick chooser, copy result panel), then to the search-clear and
 * OK buttons, and otherwise works out the tapped row from fixed row heights and raises a Show...
 * event or starts an action. Log and workout copies show LogResultPanel at once, and the progress
 * and done handlers later update its text through the dispatcher.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Popups;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Wifi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MCU_VI.GUI.Screens.Settings
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl, IGuiDialog, INotifyPropertyChanged
    {
        #region Events

        public event EventHandler Done;
        /// <summary>
        /// Release raises each Show... event when its row is tapped. The sender is the tapped row,
        /// except ShowAllTimeWorkoutLogs, ShowServiceChecks and ShowInstalledUpgrades, which pass
        /// this screen.
        /// </summary>
        public event EventHandler ShowManufacturerOption;
        public event EventHandler ShowHydraulicOptions;
        public event EventHandler ShowAllTimeWorkoutLogs;
        public event EventHandler ShowMCU5Options;
        public event EventHandler ShowSoftwareUpdate;
        public event EventHandler ShowHRSelection;
        public event EventHandler ShowResetServicePassword;
        public event EventHandler ShowWifiSettings;
        public event EventHandler ShowExternalSettings;
        public event EventHandler ShowErrorHistory;
        public event EventHandler ShowManual;
        public event EventHandler ShowPositionControlSettings;
        public event EventHandler ShowInstalledUpgrades;
        public event EventHandler ShowServiceChecks;

        #endregion

        #region Internal Members
        /// <summary>
        /// Holds every row that can appear. ActView clears MySettings and refills it only from this
        /// list, so a row missing from it disappears at the next redraw. The position control row
        /// is added or removed here by the constructor and Settings_ValueChanged.
        /// </summary>
        List<SettingsLine> availableLines = new List<SettingsLine>();

        /// <summary>
        /// Holds the moment the update row was last pressed; Release measures the hold from it. It
        /// starts at MaxValue, so the elapsed time is negative until a real press is recorded, and
        /// Release resets it to MinValue after each handled tap.
        /// </summary>
        DateTime PressTimeUpdate = DateTime.MaxValue;

        /// <summary>
        /// Creates the containing items
        /// </summary>
        public Settings()
        {
            // Must run first, because the named XAML elements used below (MySettings,
            // LockDeviceQuestion, MyEnterFileName and others) exist only after it.
            InitializeComponent();
            // Keeps the row list from taking taps while any popup is open.
            MainWindow.PopupCountChanged += MainWindow_PopupCountChanged;
            LockDeviceQuestion.Yes += LockDeviceQuestion_Yes;
            LockDeviceQuestion.No += LockDeviceQuestion_No;

            #region Load settings lines

            // Each row goes into availableLines and straight into MySettings. The order of
            // creation does not decide the final order, because HandleLanguageChanged sorts
            // availableLines by ListNo and ActView rebuilds MySettings from it.
            LineExternalSettings = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            availableLines.Add(LineExternalSettings);
            MySettings.Children.Add(LineExternalSettings);

            LineManuOptions = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            availableLines.Add(LineManuOptions);
            MySettings.Children.Add(LineManuOptions);

            LineCopyLog = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            availableLines.Add(LineCopyLog);
            MySettings.Children.Add(LineCopyLog);

            LinePersonalisation = new SettingsLine();
            availableLines.Add(LinePersonalisation);
            MySettings.Children.Add(LinePersonalisation);

            LineInstalledUpgrades = new SettingsLine();
            availableLines.Add(LineInstalledUpgrades);
            MySettings.Children.Add(LineInstalledUpgrades);

            LineCopyWorkouts = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            availableLines.Add(LineCopyWorkouts);
            MySettings.Children.Add(LineCopyWorkouts);

            LineUpdate = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            // Records when the update row is pressed, by mouse or touch. Release then uses this
            // time to tell a hold of more than 10 seconds from a short tap.
            LineUpdate.MouseDown += (o, e) => { PressTimeUpdate = DateTime.Now; };
            LineUpdate.TouchDown += (o, e) => { PressTimeUpdate = DateTime.Now; };
            availableLines.Add(LineUpdate);
            MySettings.Children.Add(LineUpdate);

            LineSelectHRSource = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            availableLines.Add(LineSelectHRSource);
            MySettings.Children.Add(LineSelectHRSource);

            LineServiceInterval = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            availableLines.Add(LineServiceInterval);
            MySettings.Children.Add(LineServiceInterval);

            LineLockDevice = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            availableLines.Add(LineLockDevice);
            MySettings.Children.Add(LineLockDevice);

            LineWifi = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            availableLines.Add(LineWifi);
            MySettings.Children.Add(LineWifi);

            LineBeast = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            availableLines.Add(LineBeast);
            MySettings.Children.Add(LineBeast);

            LineMCU5Options = new MCU_VI.GUI.Screens.Settings.SettingsLine();
            availableLines.Add(LineMCU5Options);
            MySettings.Children.Add(LineMCU5Options);
            
            LineErrorHistory = new SettingsLine();
            availableLines.Add(LineErrorHistory);
            MySettings.Children.Add(LineErrorHistory);

            LineShowAllTimeWorkoutLog = new SettingsLine();
            availableLines.Add(LineShowAllTimeWorkoutLog);
            MySettings.Children.Add(LineShowAllTimeWorkoutLog);

            LineShowManual = new SettingsLine();
            availableLines.Add(LineShowManual);
            MySettings.Children.Add(LineShowManual);

            LinePositionControlSettings = new SettingsLine();
            // The position control row is listed only while the speed control option is on and the
            // device is not a bicycle ergometer. Settings_ValueChanged applies the same test again
            // whenever that option changes.
            if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790) && !OptionsManagement.IsBicycleErgometer)
            {
                availableLines.Add(LinePositionControlSettings);
                MySettings.Children.Add(LinePositionControlSettings);
            }

            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790).ValueChanged += Settings_ValueChanged;

            #endregion

            // The USB stick chooser and the copy result panel report back through these handlers.
            MyEnterFileName.Apply += MyEnterFileName_Apply;
            MyEnterFileName.AbortInput += MyEnterFileName_AbortInput;
            LogExportResult.Done += LogExportResult_Done;

            // The workout recorder's CopyLogsDone event is handled as the end of a workout copy.
            // The logger's CopyLogsDone event is handled as the end of a log copy.
            WorkoutRecording.GetInstance.CopyLogsDone += Instance_CopyWorkoutsDone;
            Logger.Instance.CopyLogsDone += Instance_CopyLogsDone;
            WorkoutRecording.GetInstance.CopyWorkoutsProgress += WorkoutRecording_CopyWorkoutsProgress;
            Logger.Instance.CopyLogsProgress += Logger_CopyLogsProgress;

            // Whenever the elevator type changes, the Beast row's visibility is recomputed; the
            // direct call below sets it once for the current value.
            OptionsManagement.GetInstance.GetOption<OptionSelection>(OptionsManagement.AvailableOptions.RM_ElevatorType_123).ValueChanged += ServiceView_ValueChanged;
            ServiceView_ValueChanged(this, new EventArgs());

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;

            // The service checks row is created after the subscriptions but before
            // HandleLanguageChanged. That call sets the appearance of every row field, so all rows
            // must exist by then.
            LineServiceChecks = new SettingsLine();
            availableLines.Add(LineServiceChecks);
            MySettings.Children.Add(LineServiceChecks);

            // Sets the localized texts, sorts the rows and shows the full list for the first time.
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds / removes posoition control options from menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Settings_ValueChanged(object sender, EventArgs e)
        {
            // The option change may come from another thread, so the list is changed on the UI
            // thread. The Contains checks keep the row from being added twice: adding an element
            // that is already a child of MySettings would throw. When added, the row goes at the
            // end of MySettings until the next ActView sorts it into place.
            Dispatcher.InvokeAsync(() => 
            {
                try
                {
                    if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790) && !OptionsManagement.IsBicycleErgometer)
                    {
                        if (!availableLines.Contains(LinePositionControlSettings))
                        {
                            availableLines.Add(LinePositionControlSettings);
                        }

                        if (!MySettings.Children.Contains(LinePositionControlSettings))
                        {
                            MySettings.Children.Add(LinePositionControlSettings);
                        }
                    }
                    else
                    {
                        if (availableLines.Contains(LinePositionControlSettings))
                        {
                            availableLines.Remove(LinePositionControlSettings);
                        }

                        if (MySettings.Children.Contains(LinePositionControlSettings))
                        {
                            MySettings.Children.Remove(LinePositionControlSettings);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while changing the list is only written to the short-term log;
                    // the list stays as it was.
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Exception settings: " + ex.Message);
                }
                
            });
        }

        void MainWindow_PopupCountChanged(object sender, EventArgs e)
        {
            // Rows respond to hits only while no popup is open (PopupCount is 0).
            MyOptionsContainer.IsHitTestVisible = MainWindow.PopupCount() == 0;
        }
        #endregion

        #region External Interface

        #region IGuiDialog Members
        /// <summary>
        /// External keys (MCU5)
        /// </summary>
        /// <param name="er"></param>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Called at construction and whenever the display language changes. It sets the icon,
        /// title and info text of every row and the OK button text, sorts availableLines, sets the
        /// lock question texts and redraws the full list with ActView(false). Values shown in the
        /// info texts, such as the firmware version and the WiFi network, are only read here, so
        /// they stay as they were at the last call.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.tOK.Text = GuiHelper.GetString("OK");
            LineSelectHRSource.SetAppearance((BitmapImage)Resources["HRSelectionIcon"], GuiHelper.GetString("SelectHRSource"), GuiHelper.GetString("SelectHRSourceInfoText"), 4);
            // The info text differs depending on whether IsParaControl(false) is true.
            LineExternalSettings.SetAppearance((BitmapImage)Resources["IconExtSettings"], GuiHelper.GetString("ExternalProtocolSettings"), GuiHelper.GetString(OptionsManagement.GetInstance.IsParaControl(false) == true ? "ifoExternalSettingsPC6" : "ifoExternalSettings"), 5);
            LineManuOptions.SetAppearance((BitmapImage)Resources["MenuIcon"], GuiHelper.GetString("Options"), GuiHelper.GetString("ifoOptions"), 0);
            LineInstalledUpgrades.SetAppearance((BitmapImage)Resources["MenuIcon"], GuiHelper.GetString("InstalledUpgrades"), GuiHelper.GetString("InstalledUpgradesInfo"), 7);
            LineCopyLog.SetAppearance((BitmapImage)Resources["CopyIcon"], GuiHelper.GetString("CopyLog"), GuiHelper.GetString("ifoCopyLog"), 9);
            LinePersonalisation.SetAppearance((BitmapImage)Resources["MenuIcon"], GuiHelper.GetString("Personalisation"), GuiHelper.GetString("ifoPersonalisation"), 3);
            LineCopyWorkouts.SetAppearance((BitmapImage)Resources["CopyIcon"], GuiHelper.GetString("CopyWorkouts"), GuiHelper.GetString("ifoCopyWorkouts"), 8);

            string fw = "";
            if (MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5)
            {
                fw = " / " + MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5.Instance.DeviceFWVersion;
            }

            string fdfw;
            // With ParaControl on a UT device, the firmware version comes from MSRMini; otherwise
            // it comes from the current MSRInterface instance. Either way the value is prefixed
            // with " / " and follows the software version on the update row.
            if (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT)
            {
                // We don't refer to the generic MSRInterface.GetInstance because that one (currently) is a MSRMCU5
                fw = " / " + MCU_VI.Logic.Control.MSR.MSRMini.GetInstance.GetFirmwareVersion(out fdfw);
            }
            else
            {
                fw = " / " + MSRInterface.GetInstance.GetFirmwareVersion(out fdfw);
            }

            LineUpdate.SetAppearance((BitmapImage)Resources["IconUpdate"], GuiHelper.GetString("ServiceSoftwareUpdate"), GuiHelper.GetString("ifoCurrentSWVersion") + " " + OptionsManagement.SoftwareVersion + fw, 6);

            LineServiceInterval.SetAppearance((BitmapImage)Resources["IconService"], GuiHelper.GetString("ResetServiceInterval"), GuiHelper.GetString("ifoResetServiceInterval"), 11);
            LineLockDevice.SetAppearance((BitmapImage)Resources["IconLock"], GuiHelper.GetString("LockDevice"), GuiHelper.GetString("ifoLockDevice"), 11);

            // A null network name is shown as the localized "not connected" text.
            string wifiNetwork = Wifi.Instance.GetCurrentWifiNetwork();
            if (wifiNetwork == null)
            {
                wifiNetwork = GuiHelper.GetString("WifiNotConnected");
            }

            LineShowAllTimeWorkoutLog.SetAppearance((BitmapImage)Resources["MenuIcon"], GuiHelper.GetString("AllTimeWorkoutLog"), GuiHelper.GetString("ifoAllTimeWorkoutLog"), 14);
            LineWifi.SetAppearance((BitmapImage)Resources["MenuIcon"], GuiHelper.GetString("WifiSettings"), GuiHelper.GetString("ifoCurrentWifiState") + " " + wifiNetwork, 13);
            // This row's title is a fixed literal and is not translated.
            LineBeast.SetAppearance((BitmapImage)Resources["MenuIcon"], "SPS 450/300", GuiHelper.GetString("ifoOptionsBeast"), 1);
            LineMCU5Options.SetAppearance((BitmapImage)Resources["MenuIcon"], GuiHelper.GetString("MCU5_Options"), GuiHelper.GetString("ifoOptionMCU5"), 2);
            LineErrorHistory.SetAppearance((BitmapImage)Resources["MenuIcon"], GuiHelper.GetString("ErrorHistoryFull"), GuiHelper.GetString("ifoErrorHistory"), 12);
            LineShowManual.SetAppearance((BitmapImage)Resources["HelpIcon"], GuiHelper.GetString("ShowManual"), GuiHelper.GetString("ifoShowManual"), 14);
            LineServiceChecks.SetAppearance((BitmapImage)Resources["IconService"], GuiHelper.GetString("ServiceChecks"), GuiHelper.GetString("ifoServiceChecks"), 14);
            LinePositionControlSettings.SetAppearance((BitmapImage)Resources["PositionIcon"], GuiHelper.GetString("ShowPositionControlSettings"), GuiHelper.GetString("ifoPositionControlSettings"), 16);

            // List.Sort is not stable, so rows with equal ListNo may swap places between sorts.
            availableLines.Sort(new Comparison<SettingsLine>((a, b) => a.ListNo.CompareTo(b.ListNo)));

            // Question text
            LockDeviceQuestion.SetTexts(GuiHelper.GetString("LockDeviceQuestion"), GuiHelper.GetString("Lock"), GuiHelper.GetString("Abort"));

            // show all
            ActView(false);
        }

        /// <summary>
        /// Stored in lowercase, and shared by SetSearchString, ActView and KeyboardInput.
        /// </summary>
        string myCurrentSearchString = "";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the new search text in lowercase and shows the clear button only while the text
        /// is not empty. With UpdateGUI set, it also redraws: any non-empty text filters the rows,
        /// and empty text shows them all again. Dispatcher.Invoke waits for the UI work, so the
        /// list is already updated when PropertyChanged is raised. The early return compares the
        /// incoming text with the stored lowercase value.
        /// </summary>
        public void SetSearchString(string search, bool UpdateGUI)
        {
            if (myCurrentSearchString == search)
            {
                return;
            }

            myCurrentSearchString = search.ToLower();

            Dispatcher.Invoke(
                new Action(
                () =>
                {
                    if (myCurrentSearchString.Length > 0)
                        DeleteSearch.Visibility = Visibility.Visible;
                    else
                        DeleteSearch.Visibility = Visibility.Collapsed;

                    if (UpdateGUI)
                    {
                        ActView(myCurrentSearchString.Length > 0);
                    }

                }));

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("CurrentSearchString"));
            }
        }

        /// <summary>
        /// Rebuilds MySettings from availableLines. With filterOnly false, the list is sorted by
        /// ListNo and every row is shown. With true, the current order is kept and only rows whose
        /// CheckAgainstSearchString accepts the search text are added.
        /// </summary>
        private void ActView(bool filterOnly)
        {
            MySettings.Children.Clear();
            if (!filterOnly)
            {
                availableLines.Sort(new Comparison<SettingsLine>((a, b) => a.ListNo.CompareTo(b.ListNo)));
            }
            foreach (var line in availableLines)
            {
                if (!filterOnly || line.CheckAgainstSearchString(CurrentSearchString))
                {
                    MySettings.Children.Add(line);
                }
            }

            // add option, if searched number
            {
                int foundOption;
                // If the search text starts with three characters that int.TryParse accepts, they
                // are read as an option number. For example, "123x" gives 123. A row for that
                // option is appended only if 123 is a defined AvailableOptions value.
                if (CurrentSearchString.Length > 2 && int.TryParse(CurrentSearchString.Substring(0, 3), out foundOption))
                {
                    if (Enum.IsDefined(typeof(OptionsManagement.AvailableOptions), foundOption))
                    {
                        // This row is not in availableLines and has no field, so tapping it in
                        // Release matches no branch and opens nothing. The next ActView removes
                        // it.
                        var l = new SettingsLine();
                        var o = OptionsManagement.GetInstance.GetOption((OptionsManagement.AvailableOptions)foundOption);
                        // The title shows the option number padded to three digits (7 shows as
                        // "007") with its name in the current language; the info text shows its
                        // current value.
                        l.SetAppearance(null, "Option " + ((int)o.OptionNumber).ToString("000") + ": " + o.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage], GuiHelper.GetString("CurrentValueText") + " " + o.ValueToString(), 0);
                        MySettings.Children.Add(l);
                    }
                }
            }
        }

        public string CurrentSearchString
        {
            get { return myCurrentSearchString; }
        }

        /// <summary>
        /// Backspace removes the last character if there is one ("ab" becomes "a"). Any other key
        /// appends whatever GuiHelper.GetInputChar returns for it. Both cases redraw the list.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            switch (key)
            {
                case Key.Back:
                    if (CurrentSearchString.Length > 0)
                        SetSearchString(CurrentSearchString.Substring(0, CurrentSearchString.Length - 1), true);
                    return;
                default:

                    SetSearchString(CurrentSearchString + GuiHelper.GetInputChar(key), true);
                    break;
            }

        }
        #endregion

        #endregion

        #region Private Functions

        /// <summary>
        /// Progress may arrive from a copy task off the UI thread, so the text is set through the
        /// dispatcher. For example, 42 shows " (42 %)", while exactly 100 shows the "a few moments"
        /// text instead of a percentage.
        /// </summary>
        private void Logger_CopyLogsProgress(object sender, EventArgsProgress e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                LogExportResult.SetText(GuiHelper.GetString("PleaseWait"),
                    GuiHelper.GetString("CopyingLogFiles") + (e.Progress_Percent == 100  ? GuiHelper.GetString("AFewMoments") : " (" + e.Progress_Percent.ToString() + " %)"));
            });
        }

        private void WorkoutRecording_CopyWorkoutsProgress(object sender, EventArgsProgress e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                LogExportResult.SetText(GuiHelper.GetString("PleaseWait"),
                   GuiHelper.GetString("CopyingWorkoutFiles") + (e.Progress_Percent == 100 ? GuiHelper.GetString("AFewMoments") : " (" + e.Progress_Percent.ToString() + " %)"));
            });
        }

        /// <summary>
        /// The Beast row is shown when the elevator type selection index is 16 or the IsBeast
        /// connection selection is non-zero; otherwise it is collapsed.
        /// </summary>
        private void ServiceView_ValueChanged(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
                {
                    int result = Logic.Service.OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_MCU5_Connection_IsBeast_175);
                    LineBeast.Visibility = (OptionsManagement.GetInstance.GetOption<OptionSelection>(Logic.Service.OptionsManagement.AvailableOptions.RM_ElevatorType_123).SelectedIndex == 16 || result != 0) ? Visibility.Visible : Visibility.Collapsed; 
                }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Ends a workout copy that was started from this screen. The result panel's button is
        /// shown again in both cases, so the panel can be closed. The copy counts as successful if
        /// either the local or the remote part succeeded, and only a success is written to the
        /// long-term log.
        /// </summary>
        private void Instance_CopyWorkoutsDone(object sender, EventArgsCopyLog e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                LogExportResult.SetButtonVisible(true);

                if (e.SuccessLocal || e.SuccessRemote)
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "Copy Workouts to USB");

                    LogExportResult.SetText(GuiHelper.GetString("Success" ), GuiHelper.GetString("WorkoutCopySuccess"));
                }
                else
                {
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void LockDeviceQuestion_No(object sender, EventArgs e)
        {
            LockDeviceQuestion.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Logs the lock, switches the GUI state to TreadmillLocked, then hides the question.
        /// </summary>
        private void LockDeviceQuestion_Yes(object sender, EventArgs e)
        {
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Device manually locked");
            GuiState.TheInstance.CurrentState = State.TreadmillLocked;
            LockDeviceQuestion.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closing the result panel is the only way out of it other than DoGUIBack and Reset.
        /// </summary>
        private void LogExportResult_Done(object sender, EventArgs e)
        {
            LogResultPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Records whether the USB stick chooser was opened for a log copy (true) or a workout copy
        /// (false). MyEnterFileName_Apply reads it. Release sets it before showing the chooser, and
        /// Reset sets it back to true.
        /// </summary>
        bool CopyIsLogFile = true;

        private void MyEnterFileName_AbortInput(object sender, EventArgs e)
        {
            MyEnterFileName.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs when a stick is confirmed in the chooser. It hides the chooser, shows the result
        /// panel with a waiting text and starts the copy to CommonFunctions.SelectedUSBStick. Only
        /// a false start result is handled here; after a successful start, the copy's done event
        /// reports the result.
        /// </summary>
        private async void MyEnterFileName_Apply(object sender, EventArgs e)
        {
            if (CopyIsLogFile)
            {
                MyEnterFileName.Visibility = Visibility.Collapsed;
                LogResultPanel.Visibility = Visibility.Visible;
                LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingLogFiles"));

                if (!await Logger.Instance.StartCopyToUSB(CommonFunctions.SelectedUSBStick))
                {
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("LogCopyFailure"));
                    LogExportResult.SetButtonVisible(true);
                }
            }
            else
            {
                MyEnterFileName.Visibility = Visibility.Collapsed;
                LogResultPanel.Visibility = Visibility.Visible;
                LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingWorkoutFiles"));
                if (!await WorkoutRecording.GetInstance.StartCopyToUSB(CommonFunctions.SelectedUSBStick, null, Logic.Communication.Protocols.Remote.coscomParaControl_Service_DeviceImplementation.FileTypeEnum.Workouts))
                {
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));
                    LogExportResult.SetButtonVisible(true);
                }
            }
        }

        /// <summary>
        /// Ends a log copy. It follows the same rules as Instance_CopyWorkoutsDone, with the log
        /// texts.
        /// </summary>
        private void Instance_CopyLogsDone(object sender, EventArgsCopyLog e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                LogExportResult.SetButtonVisible(true);

                if (e.SuccessLocal || e.SuccessRemote)
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "Copy Log to USB");

                    LogExportResult.SetText(GuiHelper.GetString("Success"), GuiHelper.GetString("LogCopySuccess"));
                }
                else
                {
                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("LogCopyFailure"));
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
        #endregion

        #region Setting Lines

        /// <summary>
        /// Release identifies the tapped row by comparing it by reference with these fields.
        /// </summary>
        SettingsLine LineManuOptions;
        SettingsLine LineCopyLog;
        SettingsLine LineCopyWorkouts;
        SettingsLine LineUpdate;
        SettingsLine LineServiceInterval;
        SettingsLine LineLockDevice;
        SettingsLine LineSelectHRSource;
        SettingsLine LineWifi;
        SettingsLine LineBeast;
        SettingsLine LineMCU5Options;
        SettingsLine LinePersonalisation;
        SettingsLine LineInstalledUpgrades;
        SettingsLine LineExternalSettings;
        SettingsLine LineErrorHistory;
        SettingsLine LineShowManual;
        SettingsLine LineShowAllTimeWorkoutLog;
        SettingsLine LinePositionControlSettings;
        SettingsLine LineServiceChecks;

        public void Press(Point p)
        {
        }

        /// <summary>
        /// Executes clicks of if anything is to be opend over the options.
        /// </summary>
        /// <param name="p"></param>
        public async void Release(Point p)
        {
            // Overlays are checked in a fixed order. While the lock question is visible, it
            // receives every tap. The chooser and the result panel only receive taps inside their
            // bounds; taps outside them are ignored. The search-clear and OK buttons and the row
            // list are reached only when no overlay is visible.
            if (LockDeviceQuestion.IsVisible)
            {
                LockDeviceQuestion.Release(p);
            }
            else if (MyEnterFileName.IsVisible)
            {
                if (GuiHelper.IsPointInControl(p, MyEnterFileName))
                {
                    MyEnterFileName.Release(p);
                }
            }
            else if (LogResultPanel.IsVisible)
            {
                if (GuiHelper.IsPointInControl(p, LogExportResult))
                {
                    LogExportResult.Release(p);
                }

                PressTimeUpdate = DateTime.MinValue;
            }
            else if (GuiHelper.IsPointInControl(p, DeleteSearch) && DeleteSearch.Visibility == Visibility.Visible)
            {
                SetSearchString("", true);
                PressTimeUpdate = DateTime.MinValue;
            }
            else if (GuiHelper.IsPointInControl(p, Ok))
            {
                GuiState.TheInstance.GoBack();
            }
            else if (GuiHelper.IsPointInControl(p, MyOptionsContainer))
            {
                // Finds the top of the options container in main window coordinates and divides it
                // by the GUI scale factor. The tap point p is compared against these values, so it
                // is taken to be in the same units.
                Point pos = new Point(0, 0);
                Point otherPos = MyOptionsContainer.TransformToVisual(Application.Current.MainWindow).Transform(pos);
                otherPos.X /= GuiHelper.ScaleFactor;
                otherPos.Y /= GuiHelper.ScaleFactor;
                // currentHeight is the bottom edge of the first row: the container top plus 67 +
                // 5. Each visible row then adds 72. For example, with the top at 100 and no
                // scrolling, the first row ends at 172 and the second at 244. A tap at y = 200
                // fails the first test, passes the second and selects row 1.
                int currentHeight = (int)otherPos.Y + 67 + 5;

                for (int i = 0; i < MySettings.Children.Count; i++)
                {
                    // Adding VerticalOffset turns the tap into a position within the scrolled
                    // content, so a scrolled-down list still maps to the correct row.
                    if (p.Y + (int)MyOptionsContainer.VerticalOffset < currentHeight)
                    {
                        SettingsLine s = (SettingsLine)MySettings.Children[i];
                        if (s.Visibility == Visibility.Visible)
                        {
                            if (s == LineManuOptions)
                            {
                                ShowManufacturerOption?.Invoke(s, EventArgs.Empty);
                            }
                            else if (s == LineExternalSettings)
                            {
                                ShowExternalSettings?.Invoke(s, EventArgs.Empty);
                            }
                            else if (s == LineSelectHRSource)
                            {
                                ShowHRSelection?.Invoke(s, EventArgs.Empty);
                            }
                            else if (s == LineCopyLog)
                            {
                                // Hides the result panel's button while a copy runs. The done
                                // handlers, or a failed start, show it again.
                                LogExportResult.SetButtonVisible(false);
                                // ParaControl on a non-UT device copies logs into a folder the
                                // user picks. If the picker returns null, nothing is shown or
                                // copied. All other devices copy to a USB stick.
                                if (OptionsManagement.GetInstance.IsParaControl() && !OptionsManagement.GetInstance.IsUT)
                                {
                                    // Copy to selected folder.

                                    var folderName = GuiHelper.SelectSaveFolder();
                                    if (folderName != null)
                                    {
                                        LogResultPanel.Visibility = Visibility.Visible;
                                        StartCopyLogs(new System.IO.DirectoryInfo(folderName));
                                    }
                                }
                                else
                                {
                                    // Without a removable drive, the failure text is shown at once
                                    // and the button lets the user close the panel.
                                    if (!CommonFunctions.IsRemovableDevicePresent())
                                    {
                                        LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("NoUSB"));
                                        LogExportResult.SetButtonVisible(true);
                                        LogResultPanel.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        // With more than one drive, the chooser opens and
                                        // MyEnterFileName_Apply later copies logs to the chosen
                                        // stick. With one drive, the copy starts at once. The
                                        // result panel becomes visible in both cases, but while
                                        // the chooser is open, Release still sends taps to the
                                        // chooser first.
                                        if (MyEnterFileName.CountOfUSBDrives > 1)
                                        {
                                            CopyIsLogFile = true;
                                            MyEnterFileName.ShowUSBSticks();
                                            MyEnterFileName.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            LogResultPanel.Visibility = Visibility.Visible;
                                            StartCopyLogs(CommonFunctions.SelectedUSBStick);
                                        }
                                        LogResultPanel.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                            else if (s == LineCopyWorkouts)
                            {
                                LogExportResult.SetButtonVisible(false);
                                // With the Window ParaControl type, workouts are saved to a zip
                                // file chosen in a save dialog. The default file name comes from
                                // the serial number with '.' and ',' replaced by '_': "12.34,5"
                                // gives "12_34_5_WorkoutsFile.zip".
                                if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                                {
                                    // Copy to selected folder.

                                    string filter = "zip files (*.zip)|*.zip";
                                    var displayID = OptionsManagement.GetInstance.GetOption<OptionString>(OptionsManagement.AvailableOptions.Basic_SerialNumber_103).Value;
                                    displayID = displayID.Replace(".", "_");
                                    displayID = displayID.Replace(",", "_");
                                    var folderName = GuiHelper.SelectSaveFile(filter,  displayID + "_WorkoutsFile.zip");
                                    if (folderName != null)
                                    {
                                        LogResultPanel.Visibility = Visibility.Visible;
                                        LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingWorkoutFiles"));

                                        // Release is async void, so this await hands control back
                                        // to the caller while the copy starts. A false result
                                        // shows the failure; a started copy reports through
                                        // Instance_CopyWorkoutsDone.
                                        if (!await WorkoutRecording.GetInstance.StartCopyToUSB_FromXML(CommonFunctions.SelectedUSBStick, folderName))
                                        {
                                            LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));
                                            LogExportResult.SetButtonVisible(true);
                                            
                                        }
                                        LogResultPanel.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        // A cancelled save dialog leaves the result panel closed.
                                        LogResultPanel.Visibility = Visibility.Collapsed;
                                    }
                                }
                                else
                                {
                                    // Copy to USB Stick.
                                    if (!CommonFunctions.IsRemovableDevicePresent())
                                    {
                                        LogResultPanel.Visibility = Visibility.Visible;
                                        LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("NoUSB"));
                                        LogExportResult.SetButtonVisible(true);
                                    }
                                    else
                                    {
                                        // Same choice as for logs: several drives open the chooser
                                        // with CopyIsLogFile false, and a single drive starts the
                                        // workout copy to SelectedUSBStick at once.
                                        if (MyEnterFileName.CountOfUSBDrives > 1)
                                        {
                                            CopyIsLogFile = false;
                                            MyEnterFileName.ShowUSBSticks();
                                            MyEnterFileName.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            LogResultPanel.Visibility = Visibility.Visible;
                                            LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingWorkoutFiles"));
                                            if (!await WorkoutRecording.GetInstance.StartCopyToUSB(CommonFunctions.SelectedUSBStick, null, Logic.Communication.Protocols.Remote.coscomParaControl_Service_DeviceImplementation.FileTypeEnum.Workouts))
                                            {
                                                LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("WorkoutCopyFailure"));
                                                LogExportResult.SetButtonVisible(true);
                                            }
                                        }
                                    }
                                    LogResultPanel.Visibility = Visibility.Visible;
                                }
                            }
                            else if (s == LinePersonalisation)
                            {
                                // Personalisation is opened by switching the GUI state directly
                                // instead of raising an event.
                                GuiState.TheInstance.CurrentState = State.Personalisation;
                                PressTimeUpdate = DateTime.MinValue;
                                return;
                            }
                            else if (s == LineInstalledUpgrades)
                            {
                                PressTimeUpdate = DateTime.MinValue;
                                ShowInstalledUpgrades?.Invoke(this, EventArgs.Empty);
                                return;
                            }
                            else if (s == LineUpdate)
                            {
                                // A press held for more than 10 seconds deletes the stored update
                                // file instead of opening the update screen. For example,
                                // releasing 12 seconds after pressing takes this branch, while
                                // releasing after 3 seconds raises ShowSoftwareUpdate.
                                if (DateTime.Now.Subtract(this.PressTimeUpdate).TotalSeconds > 10)
                                {
                                    try
                                    {
                                        // Any exception while checking or deleting the file is
                                        // caught and ignored, and no popup is shown in that case.
                                        string filePath = "c:\\quasano\\LatestUpdate.zip";

                                        if (System.IO.File.Exists(filePath))
                                        {
                                            System.IO.File.Delete(filePath);
                                            GuiHelper.SetPopup(GuiHelper.GetString("UpdateFileDeleted"), 4);
                                        }
                                        else
                                        {
                                            GuiHelper.SetPopup(GuiHelper.GetString("NoUpdateFile"), 4);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else
                                {
                                    ShowSoftwareUpdate?.Invoke(s, EventArgs.Empty);
                                }
                            }
                            else if (s == LineServiceInterval)
                            {
                                this.ShowResetServicePassword?.Invoke(s, EventArgs.Empty);
                            }
                            else if (s == LineLockDevice)
                            {
                                // Only shows the question; the lock happens in
                                // LockDeviceQuestion_Yes.
                                LockDeviceQuestion.Visibility = Visibility.Visible;
                            }
                            else if (s == LineWifi)
                            {
                                ShowWifiSettings?.Invoke(s, EventArgs.Empty);
                            }
                            else if (s == LineBeast)
                            {
                                ShowHydraulicOptions?.Invoke(s, EventArgs.Empty);
                            }
                            else if (s == LineShowAllTimeWorkoutLog)
                            {
                                ShowAllTimeWorkoutLogs?.Invoke(this, EventArgs.Empty);
                            }
                            else if (s == LineServiceChecks)
                            {
                                ShowServiceChecks?.Invoke(this, EventArgs.Empty);
                            }
                            else if (s == LineMCU5Options)
                            {
                                ShowMCU5Options?.Invoke(s, EventArgs.Empty);
                            }
                            else if (s == LineErrorHistory)
                            {
                                ShowErrorHistory?.Invoke(s, EventArgs.Empty);
                            }
                            else if (s == LineShowManual)
                            {
                                ShowManual?.Invoke(s, EventArgs.Empty);
                            }
                            else if (s == LinePositionControlSettings)
                            {
                                ShowPositionControlSettings?.Invoke(s, EventArgs.Empty);
                            }

                            // Each handled row ends the tap and clears the recorded press time, so
                            // the next hold on the update row is timed afresh.
                            PressTimeUpdate = DateTime.MinValue;
                            return;
                        }
                    }
                    // Only visible rows take up height. Collapsed rows, such as a hidden Beast or
                    // MCU5 row, are skipped without moving the boundary.
                    if (MySettings.Children[i].IsVisible)
                    {
                        currentHeight += 72;
                    }
                }
            }
            // Reached when the tap hit no row or no handled area; the press time is still cleared.
            PressTimeUpdate = DateTime.MinValue;
        }

        /// <summary>
        /// Shows the waiting text, then runs the log copy on a thread-pool task. A false start
        /// result must be shown through Dispatcher.Invoke, because LogExportResult belongs to the
        /// UI thread. A started copy reports its end through Instance_CopyLogsDone.
        /// </summary>
        private void StartCopyLogs(System.IO.DirectoryInfo folder)
        {
            LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingLogFiles"));

            Task.Run(async () =>
            {
                if (!await Logger.Instance.StartCopyToUSB(folder))
                {
                    Dispatcher.Invoke(() =>
                    {
                        LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("LogCopyFailure"));
                        LogExportResult.SetButtonVisible(true);
                    });
                }
            });
        }

        /// <summary>
        /// Puts the screen back in its starting state: all overlays are closed, the press time and
        /// the copy type are reset, and the chooser is told to show its USB sticks. The MCU5
        /// options row is visible only when the current MSRInterface instance is an MSRMCU5.
        /// </summary>
        public void Reset()
        {
            PressTimeUpdate = DateTime.MinValue;
            CopyIsLogFile = true;
            LockDeviceQuestion.Visibility = Visibility.Collapsed;
            LogResultPanel.Visibility = Visibility.Collapsed;
            MyEnterFileName.Visibility = Visibility.Collapsed;
            LineMCU5Options.Visibility = MSRInterface.GetInstance is MCU_VI.Logic.Control.MSR.MCU5.MSRMCU5 ? Visibility.Visible : Visibility.Collapsed;
            
            MyEnterFileName.ShowUSBSticks();
        }

        private void MySettings_TouchDown(object sender, TouchEventArgs e)
        {
            // Leaves the touch unhandled, so it keeps routing to the other handlers.
            e.Handled = false;
        }

        /// <summary>
        /// Closes one overlay per back press, in this order: lock question, result panel, USB stick
        /// chooser. It returns true if it closed one. It returns false when none was open, leaving
        /// the back action to the caller.
        /// </summary>
        public bool DoGUIBack()
        {
            if (LockDeviceQuestion.Visibility == Visibility.Visible)
            {
                LockDeviceQuestion.Visibility = Visibility.Collapsed;
                return true;

            }
            if (LogResultPanel.Visibility == Visibility.Visible)
            {
                LogResultPanel.Visibility = Visibility.Collapsed;
                return true;
            }
            if (MyEnterFileName.Visibility == Visibility.Visible)
            {
                MyEnterFileName.Visibility = Visibility.Collapsed;
                return true;
            }
            return false;
        }
        #endregion
    }
}
