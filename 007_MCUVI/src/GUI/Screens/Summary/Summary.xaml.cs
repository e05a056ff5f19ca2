/*
 * Runs the summary screen shown after a workout. It is a singleton created on first access, and
 * SetValues prepares it for each summary. SetValues moves the run chart into the summary grid,
 * renders the chart and the Poincare plot into PNG streams and starts building the PDF on a
 * background thread; with a remote MSR interface, the remote side is told to do this instead.
 * Touch, mouse and hardware keys arrive through Press, Release, KeyboardInput and
 * ExternalKeysChanged, which hand each event to whichever overlay is visible before falling
 * through to the main buttons. Each interaction arms or disarms a one-shot timer that stops the
 * profile once the configured summary timeout runs out, and a once-per-second tick shows the
 * remaining seconds on the main menu button. Export writes a CSV and a PDF on a worker task, and
 * Continue resumes the profile, for some profiles only after a warning and a PIN entry.
 */
#pragma warning disable 1591

namespace MCU_VI.GUI.Screens.Summary
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using MCU_VI.GUI.Common;
    using MCU_VI.GUI.Popups;
    using MCU_VI.Logic.BaseUnits;
    using MCU_VI.Logic.Control;
    using MCU_VI.Logic.Control.Treadmill;
    using MCU_VI.Logic.Control.Treadmill.HighPerformance;
    using MCU_VI.Logic.Service;
    using MCU_VI.Logic.Recording;
    using MCU_VI.Logic.Control.MSR.Remote;
    using ClockGenerator = MCU_VI.GUI.Common.ClockGenerator;
    using System.Threading.Tasks;
    using MCU_VI.Logic.HeartRate;
    using MCU_VI.Logic.Tests;
    using System.Threading;
    using System.Windows.Threading;
    using System.Text;

    public sealed partial class Summary : UserControl, IGuiDialog, IDisposable
    {
        /// <summary>
        /// Backing field for the singleton. It stays null until Instance is read for the first
        /// time.
        /// </summary>
        private static Summary TheInstance = null;
        private static object LockGetInstance = new object();
        /// <summary>
        /// The getter creates the screen on first access under LockGetInstance, so concurrent
        /// callers share one object, and later reads return the cached object. The constructor
        /// builds WPF controls, so the first read has to come from a thread that can create them.
        /// </summary>
        public static Summary Instance
        {
            get
            {
                lock (LockGetInstance)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new Summary();
                    }
                }

                return TheInstance;
            }
        }

        /// <summary>
        /// Resume countdown overlay. It is not part of the XAML tree: DoShowResume adds it to
        /// MainGrid, and it is removed again when the countdown finishes or on Reset.
        /// </summary>
        private Countdown MyCountDownResume = new Countdown();

        // AbortPDF class for abortion of pdf generation
        private AbortPDF MyAbortPDF = new AbortPDF();

        /// <summary>
        /// PNG image of the run chart. SetValues overwrites it from position 0, and the background
        /// PDF thread reads it when building the document.
        /// </summary>
        private MemoryStream streamChart = new MemoryStream();
        /// <summary>
        /// PNG image of the Poincare plot, filled and rewound the same way as streamChart.
        /// </summary>
        private MemoryStream streamPoincare = new MemoryStream();

        // last key or mouse interaction
        private DateTime MyLastInteraction = DateTime.MinValue;
        /// <summary>
        /// Time at which the summary timeout was last armed. DateTime.MinValue means no countdown
        /// is running, and GetInstance_SecondTimer relies on that to decide whether to show the
        /// remaining seconds.
        /// </summary>
        private DateTime InterActionTimerStart = DateTime.MinValue;
        /// <summary>
        /// Created disarmed in the constructor. SetLastInteraction arms it as a one-shot for the
        /// timeout option in seconds, and its callback runs on a thread-pool thread.
        /// </summary>
        private System.Threading.Timer InteractionTimer; // timer for settings timeout

        /// <summary>
        /// Set only when a Stop key goes down while this screen is active; Reset clears it. The
        /// matching release acts only if this flag is set, so a Stop press that began before the
        /// summary appeared is not acted on.
        /// </summary>
        private bool GotStopPress = false;

        /// <summary>
        /// Backing field of SummaryTimeoutIsDisabled. The code writes it through the property, so
        /// the change event and the remote notification fire.
        /// </summary>
        private bool MySummaryTimeoutIsDisabled = false;

        /// <summary>
        /// Raised by the SummaryTimeoutIsDisabled setter, and only when the value actually changes.
        /// </summary>
        public event EventHandler SummaryTimeoutDisabledChanged;

        /// <summary>
        /// Raised when the convert-to-profile button is released while enabled.
        /// </summary>
        internal event EventHandler ShowConvertProfileTime;
        internal event EventHandler ShowConvertProfileDistance;

        /// <summary>
        /// Result codes returned by PrintRun. FileNameSettings_Apply compares the returned string
        /// against these fields to choose the message shown in the result panel.
        /// </summary>
        private string ErrorString = "Error";
        private string NotPossibleString = "NotP";
        private string SuccessString = "Success";

        /// <summary>
        /// Constructor
        /// </summary>
        private Summary()
        {
            // This must run first, because the handlers wired below refer to controls that
            // InitializeComponent creates from the XAML.
            this.InitializeComponent();

            this.AddHandlers();

            // When the resume countdown ends, its handler removes the overlay and resumes the
            // profile unless the countdown was aborted.
            this.MyCountDownResume.CountdownDone += this.MyCountDownResume_CountdownDone;

            this.MyEnterLockPinCode.Apply += this.MyEnterLockPinCode_Apply;
            this.MyEnterLockPinCode.AbortInput += this.MyEnterLockPinCode_AbortInput;
            this.MyEnterLockPinCode.SetFallPreventionVisible();

            this.MyPerturbationWarning.AbortPerturbation += this.MyPerturbationWarning_AbortPerturbation;
            this.MyPerturbationWarning.Accepted += this.MyPerturbationWarning_Accepted;

            // The event covers only later language switches, so the handler is also called once
            // right away to fill the initial labels.
            DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;
            this.HandleLanguageChanged(this, new EventArgs());
            // Infinite due time and period keep the timer idle until SetLastInteraction arms it.
            this.InteractionTimer = new System.Threading.Timer(this.MyInteractionTimerCallback, null, Timeout.Infinite, Timeout.Infinite);

            OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_AllowConvertRecords_301, typeof(OptionSelection)).ValueChanged += AllowConvert_ValueChanged;
            // Called once with null arguments so the convert button starts out matching the
            // current option value.
            AllowConvert_ValueChanged(this, null);

            // The printer and the workout recording both report progress through the same handler,
            // which writes the percentage onto the main menu button.
            Print.Instance.PrintProgress += Instance_PrintProgress;
            WorkoutRecording.GetInstance.PrintProgress += Instance_PrintProgress;

            Print.Instance.PDFCreatedChanged += Instance_PDFCreatedChanged;
            // Ticks once a second to refresh the timeout countdown shown on the main menu button.
            ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;

            // Selecting a step in the result table highlights that step's time range in the run
            // chart.
            MyStandardResult.StepIndexChanged += MyStandardResult_StepIndexChanged;
        }

        /// <summary>
        /// Removes the overlay from MainGrid, which DoShowResume added to, so a later resume can
        /// add it again without it already having a parent.
        /// </summary>
        private void MyCountDownResume_CountdownDone(object sender, CountDownDoneEventArgs e)
        {
            MyCountDownResume.Visibility = Visibility.Hidden;
            this.MainGrid.Children.Remove(MyCountDownResume);

            // An aborted countdown only closes the overlay, and the profile stays on the summary.
            if (!e.Abort)
            {
                DoResume();
            }
        }

        /// <summary>
        /// An index of 0 or below clears the highlight with (0, 0). Any other index reads the start
        /// time and duration of that entry in CurrentSummValues, so the index has to lie within
        /// that list.
        /// </summary>
        private void MyStandardResult_StepIndexChanged(object sender, StandardResultSmall.EventArgsIndexChanged e)
        {
            if (e.Index <= 0) Run.GetChart().SetTimeHighlight(0, 0);
            else Run.GetChart().SetTimeHighlight(WorkoutRecording.GetInstance.CurrentSummValues[e.Index].StartTimeOfStep, WorkoutRecording.GetInstance.CurrentSummValues[e.Index].TimeInStep);
        }

        private void GetInstance_SecondTimer(object sender, ClockGenerator.EventArgsCallback e)
        {
            // Ticks arrive whatever screen is shown, so all work is skipped unless the summary is
            // the current state.
            if (GuiState.TheInstance.CurrentState != MCU_VI.GUI.State.Summary) return;

            // The countdown is shown only while the timeout is armed and the PDF exists. Before
            // the PDF exists, the button text belongs to Instance_PrintProgress.
            if (this.InterActionTimerStart != DateTime.MinValue && Print.Instance.PDFCreated)
            {
                int timeout = ((OptionTime)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SummaryTimeOut_304, typeof(OptionTime))).Value;
                // A timeout of 0 means no automatic exit, so no seconds are shown.
                if (timeout != 0)
                {
                    // Adding one second before truncating counts a started second as elapsed. With
                    // a 60 s timeout and 10.2 s elapsed, timeElapsed is 11 and the button reads 49
                    // s.
                    int timeElapsed = (int)(DateTime.Now.Subtract(this.InterActionTimerStart).TotalSeconds + 1);
                    // The tick may come from a thread other than the UI thread, so the text is set
                    // through the dispatcher.
                    this.Dispatcher.InvokeAsync(new Action(() => MainMenu.Text = GuiHelper.GetString("MainMenu") + Environment.NewLine + "(" + (timeout - timeElapsed).ToString() + " s)"));
                }
            }
            else if (Print.Instance.PDFCreated)
            {
                // When no countdown is armed, for example after a touch-down or with the timeout
                // disabled, the plain label is restored.
                this.Dispatcher.InvokeAsync(new Action(() => MainMenu.Text = GuiHelper.GetString("MainMenu")));
            }
        }

        private void Instance_PDFCreatedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Progress events can come from the PDF worker thread. The method posts itself to the UI
        /// dispatcher and returns, so the body below always runs on the UI thread.
        /// </summary>
        private void Instance_PrintProgress(object sender, PrintEventArgs e)
        {
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(new Action(() => this.Instance_PrintProgress(sender, e)), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            // Shows the wait text with the percentage, for example "(40 %)", until 100 percent is
            // reported and PDFCreated is set. If 100 arrives before the flag, the wait text stays
            // until the PDF thread or the second tick restores the label.
            if (e.Percent != 100 || !Print.Instance.PDFCreated)
            {
                this.MainMenu.Text = GuiHelper.GetString("PleaseWaitPDF") + Environment.NewLine + "(" + e.Percent.ToString() + " %)";
            }
            else
            {
                this.MainMenu.Text = GuiHelper.GetString("MainMenu");
            }
        }

        /// <summary>
        /// Re-dispatches to the UI thread, because the option may change from elsewhere. A selected
        /// index other than 0 enables the convert button with the active background and white text;
        /// index 0 disables it.
        /// </summary>
        private void AllowConvert_ValueChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(new Action(() => this.AllowConvert_ValueChanged(sender, e)), System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_AllowConvertRecords_301, typeof(OptionSelection))).SelectedIndex != 0)
            {
                this.bConvertToTime.Background = (ImageBrush)this.Resources["activeButton"];
                this.tConvertToTime.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                this.bConvertToTime.IsEnabled = true;
            }
            else
            {
                this.bConvertToTime.IsEnabled = false;
            }
        }

        /// <summary>
        /// Wires the file name entry dialog and gives it its prompt with empty values. Release
        /// fills in a default name each time before showing the dialog.
        /// </summary>
        private void AddHandlers()
        {
            this.MyFileNameExportSettings.Apply += this.FileNameSettings_Apply;
            this.MyFileNameExportSettings.AbortInput += this.MyExportCSVSettings_AbortInput;
            this.MyFileNameExportSettings.SetValues(GuiHelper.GetString("PleaseInsertFileName"), string.Empty, string.Empty);
        }

        /// <summary>
        /// Cancelling the name entry only hides the dialog; nothing is exported.
        /// </summary>
        private void MyExportCSVSettings_AbortInput(object sender, EventArgs e)
        {
            this.MyFileNameExportSettings.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Starts an export. The result panel appears in a waiting state with all its buttons
        /// hidden, and all file work runs inside Task.Run so the UI stays responsive. Every outcome
        /// is posted back through BeginInvoke: failures show Abort and Retry, and success shows OK.
        /// </summary>
        private void FileNameSettings_Apply(object sender, EventArgs e)
        {
            this.CSVResultText.Text = GuiHelper.GetString("PleaseWait");
            this.CSVResult.Visibility = Visibility.Visible;
            this.bCSVAbort.Visibility = this.bCSVOK.Visibility = this.bCSVRetry.Visibility = Visibility.Hidden;
            string fileName = this.MyFileNameExportSettings.CurrentValueString;
            // One trailing .pdf or .csv is stripped before .csv is appended. So "run.pdf" and
            // "run" both become "run.csv", while "run.csv.pdf" becomes "run.csv.csv".
            if (this.MyFileNameExportSettings.CurrentValueString.EndsWith(".pdf") ||
                    this.MyFileNameExportSettings.CurrentValueString.EndsWith(".csv"))
            {
                fileName = fileName.Substring(0, fileName.Length - 4);
            }

            fileName += ".csv";
            Task.Run(async () =>
            {
                // Outside window mode a USB stick must already be selected before anything is
                // fetched or written. In window mode the name usually holds a full path from the
                // save dialog.
                try
                {
                    // check if USB-Stick is present            
                    if (OptionsManagement.GetInstance.ParaControlType != OptionsManagement.ParaControlTypeEnum.Window && CommonFunctions.SelectedUSBStick == null)
                    {
                        this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                        {
                            this.CSVResultText.Text = GuiHelper.GetString("NoUSBFound");
                            this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                        }));
                        return;
                    }
                    else
                    {
                        // With a remote MSR interface, the CSV content is pulled from the remote
                        // side instead of being read from a local recording.
                        if (MSRInterface.GetInstance is MSRRemote)
                        {
                            // csv
                            byte status = 1;
                            byte[] bytes;
                            List<byte> allbytes = new List<byte>();
                            try
                            {
                                // Requests file 5 chunk by chunk and appends each chunk until the
                                // status reaches 2. A status of 9 ends the loop with a status
                                // other than 2, which leads to the error message below. Any
                                // exception during the transfer also shows the error and stops the
                                // export.
                                while (status != 2)
                                {
                                    ((MSRRemote)MSRInterface.GetInstance).GetFile(5, out bytes, out status);
                                    if (status == 9)
                                    {
                                        break; // nothing to do
                                    }

                                    allbytes.AddRange(bytes);
                                }
                            }
                            catch (Exception)
                            {
                                this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                                {
                                    this.CSVResultText.Text = GuiHelper.GetString("ErrorOccured");
                                    this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                                }));
                                return;
                            }

                            if (status == 2)
                            {
                                // A name containing a colon is treated as a full path, such as one
                                // from the save dialog, and written as it is. A bare name goes
                                // into the root of the selected USB stick, and with neither the
                                // user is asked to insert a stick.
                                if (fileName.Contains(":"))
                                {
                                    System.IO.File.WriteAllBytes(fileName, allbytes.ToArray());
                                }
                                else if (CommonFunctions.SelectedUSBStick != null)
                                {
                                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(CommonFunctions.SelectedUSBStick.FullName, fileName), allbytes.ToArray());
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                                    {
                                        this.CSVResultText.Text = GuiHelper.GetString("PleaseInsertUSB");
                                        this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                                    }));
                                    return;
                                }
                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                                {
                                    this.CSVResultText.Text = GuiHelper.GetString("ErrorOccured");
                                    this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                                }));
                                return;
                            }
                        }
                        else
                        {
                            // With a local recording, an empty CSV file name skips the CSV step
                            // without a message, and the export continues with the PDF.
                            if (WorkoutRecording.GetInstance.GetCSVFileName != string.Empty)
                            {
                                FileInfo fi = new FileInfo(WorkoutRecording.GetInstance.GetCSVFileName);
                                if (fi.Exists)
                                {
                                    string dest = fileName;
                                    // Unless IsParaControl(true) holds, the destination is the
                                    // root of the selected USB stick; otherwise the entered name
                                    // is used as the path.
                                    if (!OptionsManagement.GetInstance.IsParaControl(true))
                                    {
                                        dest = System.IO.Path.Combine(CommonFunctions.SelectedUSBStick.FullName, fileName);
                                    }

                                    // Any existing file is overwritten with the recording's CSV,
                                    // and the summary text is then appended in UTF-8. The exported
                                    // file is therefore the raw records followed by the summary
                                    // block.
                                    File.Copy(fi.FullName, dest, true);
                                    File.AppendAllText(dest, WorkoutRecording.GetInstance.GetCSVSumText(), Encoding.UTF8);
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                                    {
                                        this.CSVResultText.Text = "Error, file not found";
                                        this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                                    }));
                                    return;
                                }
                            }
                        }

                        // After the CSV comes the PDF. A remote interface builds it from data
                        // fetched the same way, while local mode goes through PrintRun.
                        if (MSRInterface.GetInstance is MSRRemote)
                        {
                            // pdf

                            // first get data
                            byte pdfStatus = 1;
                            List<byte> allpdfbytes = new List<byte>();
                            try
                            {
                                // Same chunked transfer as the CSV but for file 4. The collected
                                // bytes are decoded as UTF-8 text and passed to
                                // CreateRunPDFFromXML.
                                while (pdfStatus != 2)
                                {
                                    ((MSRRemote)MSRInterface.GetInstance).GetFile(4, out byte[] pdfbytes, out pdfStatus);

                                    if (pdfStatus == 9)
                                    {
                                        break; // nothing to do
                                    }

                                    allpdfbytes.AddRange(pdfbytes);
                                }
                            }
                            catch (Exception)
                            {
                                this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                                {
                                    this.CSVResultText.Text = GuiHelper.GetString("ErrorOccured");
                                    this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                                }));
                                return;
                            }

                            if (pdfStatus == 2)
                            {
                                // The name is derived again from the entered value, so the PDF
                                // gets the same base name as the CSV: "run.csv" becomes "run.pdf".
                                fileName = this.MyFileNameExportSettings.CurrentValueString;
                                if (this.MyFileNameExportSettings.CurrentValueString.EndsWith(".pdf") ||
                                        this.MyFileNameExportSettings.CurrentValueString.EndsWith(".csv"))
                                {
                                    fileName = fileName.Substring(0, fileName.Length - 4);
                                }

                                fileName += ".pdf";
                                // A separate AbortPDF keeps this export independent of MyAbortPDF,
                                // which DoResume sets to abort the background PDF.
                                AbortPDF abortRunPDF = new AbortPDF();
                                MemoryStream output = new MemoryStream();
                                // The finished document comes back through output and is written
                                // under the same colon and USB stick rules as the CSV.
                                Print.Instance.CreateRunPDFFromXML(System.Text.Encoding.UTF8.GetString(allpdfbytes.ToArray()), abortRunPDF, out output, true);

                                if (fileName.Contains(":"))
                                {
                                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(fileName), output.ToArray());
                                }
                                else if (CommonFunctions.SelectedUSBStick != null)
                                {
                                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(CommonFunctions.SelectedUSBStick.FullName, fileName), output.ToArray());
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                                    {
                                        this.CSVResultText.Text = GuiHelper.GetString("PleaseInsertUSB");
                                        this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                                    }));
                                    return;
                                }

                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                                {
                                    this.CSVResultText.Text = GuiHelper.GetString("ErrorOccured");
                                    this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                                }));
                                return;
                            }
                        }
                        else
                        {
                            // In local mode, PrintRun returns NotP when no PDF is ready yet or the
                            // print call declines, which shows "save not possible". Any other
                            // result besides success shows the general error.
                            string export = await this.PrintRun(this.streamChart, this.streamPoincare);
                            if (export == this.NotPossibleString)
                            {
                                this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                                {
                                    this.CSVResultText.Text = GuiHelper.GetString("SaveNotPossible");
                                    this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                                }));
                                return;
                            }
                            else if (export != this.SuccessString)
                            {
                                this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                                {
                                    this.CSVResultText.Text = GuiHelper.GetString("ErrorOccured");
                                    this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                                }));
                                return;
                            }
                        }
                    }

                    // Reached only when every step has completed: OK is shown, and Abort and Retry
                    // are hidden.
                    this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                    {
                        this.CSVResultText.Text = GuiHelper.GetString("SaveSuccess");
                        this.bCSVOK.Visibility = Visibility.Visible;
                        this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Hidden;
                    }));
                }
                catch (Exception ex)
                {
                    // Any unexpected exception in the task is logged with its stack trace and
                    // shown as the general error with Retry, so the panel does not stay in its
                    // waiting state.
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error saving summary: " + ex.Message + ex.StackTrace);

                    this.Dispatcher.BeginInvoke(new VoidDelegate(() =>
                    {
                        this.CSVResultText.Text = GuiHelper.GetString("ErrorOccured");
                        this.bCSVAbort.Visibility = this.bCSVRetry.Visibility = Visibility.Visible;
                    }));
                }
            });
        }

        /// <summary>
        /// Delegate type used for the Dispatcher.BeginInvoke calls in the export task.
        /// </summary>
        private delegate void VoidDelegate();

        /// <summary>
        /// Reloads every button label from the localized strings; the constructor also calls it
        /// once. It resets the main menu text to the plain label even while a progress or countdown
        /// text is shown, and the next progress event or second tick rewrites it.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.ExportCSV.Text = GuiHelper.GetString("ExportCSV");
            this.tConvertToTime.Text = GuiHelper.GetString("CreateProfile");
            this.MainMenu.Text = GuiHelper.GetString("MainMenu");
            this.ContinueControl.Text = GuiHelper.GetString("ContinueControl");
            this.OK.Text = GuiHelper.GetString("OK");
            this.Retry.Text = GuiHelper.GetString("Retry");
            this.Abort.Text = GuiHelper.GetString("Abort");
        }

        // Init page with values
        public async Task SetValues()
        {
            // Reset
            this.Reset();
            // Prepares the screen for a new summary. Clearing PDFCreated blocks the main menu
            // button and the Stop key exit until a new PDF exists, and it leaves the button text
            // to the progress handler meanwhile.
            Print.Instance.PDFCreated = false;
            this.MainMenu.Text = GuiHelper.GetString("PleaseWaitPDF");

            // Set UKK result
            if (BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.UKK)
            {
                // The UKK result panel is filled and shown only for a UKK profile; otherwise it is
                // hidden.
                this.MyUKKResult.Visibility = Visibility.Visible;
                this.MyUKKResult.SetValues();
            }
            else
            {
                this.MyUKKResult.Visibility = Visibility.Hidden;
            }

            // Get Table Summary
            this.MyStandardResult.Visibility = Visibility.Visible;
            // The step table is cleared and switched to total mode before it is shown.
            this.MyStandardResult.Reset();
            this.MyStandardResult.SetTotalMode();

            // Get Chart
            var chart = Run.GetChart();
            // The chart is borrowed from the run screen. Its visual state is saved here and
            // restored by DoResume or by the main menu button.
            chart.SaveVisualState();
            var par = VisualTreeHelper.GetParent(chart);
            bool alreadyChild = false;
            // If the chart already sits in SummaryChart from an earlier call, it is detached and
            // re-added without a new transform. This keeps the scale from being recomputed from
            // its already changed width. From any other parent it is detached, because a WPF
            // element can have only one parent.
            if (par != null && par == this.SummaryChart)
            {
                alreadyChild = true;
            }

            if (par != null)
            {
                ((Grid)par).Children.Remove(chart);
            }

            if (!alreadyChild)
            {
                // Use Scaling for chart
                ScaleTransform sc = new ScaleTransform(this.SummaryChart.Width / chart.Width, this.SummaryChart.Height / 407);
                chart.RenderTransform = sc;
                chart.Width = 621;
                chart.Height = 325;
            }

            // For UKK the chart is not placed in the summary, since the UKK result panel takes its
            // place, but it is still passed to the image rendering below.
            if (BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.UKK)
            {
                this.SummaryChart.Children.Add(chart);
            }

            // Arms the summary timeout as if the user had just released the screen.
            this.SetLastInteraction(false);

            // With a remote MSR interface, no images or PDF are produced locally; the remote side
            // is only notified.
            if (MSRInterface.GetInstance is MSRRemote)
            {
                MSRRemote.Instance.SetPDFCreated();
            }
            else
            {
                // Local rendering starts only when the chart sits in the summary or the profile is
                // UKK; otherwise no images or PDF are produced here.
                if ((this.SummaryChart.Children.Count > 0) || (BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.UKK))
                {

                    // Background priority is lower than WPF's layout and render priorities, so the
                    // newly placed chart is laid out before it is captured.
                    this.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        var PngEncoder = new PngBitmapEncoder();

                        RenderTargetBitmap rtb;

                        var crt = chart;

                        // Draw chart image
                        rtb = new RenderTargetBitmap(
                            (int)crt.Width * 2,
                            (MCU_VI.GUI.Controls.Chart.MyChartHeight + 20) * 2, // +20 so export in PDF does not show max row
                            192,
                            192,
                            PixelFormats.Pbgra32);
                        // PrepareForPrint and PrintDone bracket the capture, so any state set for
                        // printing is undone right after rendering.
                        crt.PrepareForPrint();
                        rtb.Render(crt);
                        crt.PrintDone();

                        PngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                        // The stream is rewound to 0 and written again, so the same buffer serves
                        // every summary.
                        this.streamChart.Seek(0, System.IO.SeekOrigin.Begin);
                        PngEncoder.Save(this.streamChart);

                        // Draw poincare
                        if (BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.UKK)
                        {
                            this.SummaryChart.Children.Remove(crt);
                        }

                        // The Poincare plot belongs to another screen. It is moved into an
                        // off-screen grid 30 wider and 20 taller than the plot, and the grid is
                        // measured and arranged by hand because it is not part of a visible tree.
                        // The plot is rendered into a bitmap 65 and 45 pixels larger than double
                        // size and then put back at index 0 of its original grid.
                        var poincare = Run.GetPoincare();
                        rtb = new RenderTargetBitmap(
                            (int)(poincare.Width) * 2 + 65,
                            (int)poincare.Height * 2 + 45,
                            192,
                            192,
                            PixelFormats.Pbgra32);
                        poincare.PrepareForPrint();

                        Grid temp = null;

                        if (poincare.Parent != null)
                        {
                            temp = (Grid)poincare.Parent;
                            ((Grid)poincare.Parent).Children.Remove(poincare);
                        }

                        Grid MyScreensTopView = new Grid();

                        MyScreensTopView.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        MyScreensTopView.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        MyScreensTopView.Width = poincare.Width + 30;
                        MyScreensTopView.Height = poincare.Height + 20;

                        MyScreensTopView.Children.Add(poincare);

                        MyScreensTopView.Measure(new Size(MyScreensTopView.Width, MyScreensTopView.Height));
                        MyScreensTopView.Arrange(new Rect(new Size(MyScreensTopView.Width, MyScreensTopView.Height)));
                        MyScreensTopView.ApplyTemplate();
                        MyScreensTopView.UpdateLayout();

                        rtb.Render(MyScreensTopView);
                        poincare.PrintDone();
                        MyScreensTopView.Children.Clear();
                        if (temp != null)
                        {
                            temp.Children.Insert(0, poincare);
                        }


                        PngEncoder = new PngBitmapEncoder();
                        PngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                        this.streamPoincare.Seek(0, System.IO.SeekOrigin.Begin);
                        PngEncoder.Save(this.streamPoincare);

                        // The PDF is built on a lowest-priority thread with a new MyAbortPDF,
                        // which DoResume can flag to stop the work. Afterwards the plain main menu
                        // label is restored through the dispatcher.
                        Thread t = new Thread(() =>
                        {
                            this.MyAbortPDF = new AbortPDF();
                            Print.Instance.CreateRunPDF(this.streamChart, this.streamPoincare, this.MyAbortPDF);
                            this.Dispatcher.InvokeAsync(new Action(() => MainMenu.Text = GuiHelper.GetString("MainMenu")));

                        });

                        t.Priority = ThreadPriority.Lowest;
                        t.Start();

                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timeout expires. It stops the profile only while
        /// the summary is still the current state, so a late firing after leaving the screen has no
        /// effect.
        /// </summary>
        private void MyInteractionTimerCallback(object o)
        {
            if (GuiState.TheInstance.CurrentState == MCU_VI.GUI.State.Summary)
            {
                Logic.Control.BasicControl.GetInstance.StopProfile(false, null, false);
            }
        }

        /// <summary>
        /// Turns off the timeout for the rest of this summary: the flag is set, which fires the
        /// change event, the countdown marker is cleared, and the timer is disarmed. Only Reset
        /// turns the timeout back on.
        /// </summary>
        internal void SetTimeouttimerDisabled()
        {
            this.SummaryTimeoutIsDisabled = true;
            this.InterActionTimerStart = DateTime.MinValue;
            this.InteractionTimer.Change(Timeout.Infinite, Timeout.Infinite); // prevent timeout            
        }

        /// <summary>
        /// Central interaction hook. It always records the time, then returns early when the
        /// timeout is disabled. A down event disarms the timer and clears the countdown. An up
        /// event re-arms it as a one-shot for the option in seconds times 1000, so 30 gives 30000
        /// ms; an option of 0 leaves the timer as it is.
        /// </summary>
        public void SetLastInteraction(bool keyOrMouseDown)
        {
            this.MyLastInteraction = DateTime.Now;

            if (this.SummaryTimeoutIsDisabled)
            {
                return;
            }

            if (keyOrMouseDown)
            {
                this.InteractionTimer.Change(Timeout.Infinite, Timeout.Infinite); // prevent timeout            
                this.InterActionTimerStart = DateTime.MinValue;
            }
            else if (((OptionTime)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SummaryTimeOut_304, typeof(OptionTime))).Value > 0)
            {
                this.InteractionTimer.Change(((OptionTime)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SummaryTimeOut_304, typeof(OptionTime))).Value * 1000, Timeout.Infinite); // reset
                this.InterActionTimerStart = DateTime.Now;
            }
        }

        /// <summary>
        /// Handles each changed hardware key. A key going down stops the timeout, and for Stop it
        /// records the press. A release re-arms the timeout. A Stop release ends the profile, and
        /// holds elevation, only if the press was seen here and the PDF exists, while a Start
        /// release resumes.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            foreach (var keyevent in er.ChangedKeys)
            {
                if (!keyevent.IsDown) // key was pressed
                {
                    this.SetLastInteraction(false);

                    if (keyevent.Key == KeyboardKey.Stop && this.GotStopPress)
                    {
                        if (Print.Instance.PDFCreated)
                        {
                            Logic.Control.BasicControl.GetInstance.StopProfile(false, null, false);
                            MSRInterface.GetInstance.HoldElevation();
                        }
                    }

                    if (keyevent.Key == KeyboardKey.Start)
                    {
                        this.DoResume();
                    }

                }
                else
                {
                    if (keyevent.Key == KeyboardKey.Stop)
                    {
                        this.GotStopPress = true;
                    }

                    this.SetLastInteraction(true);
                }
            }
        }

        /// <summary>
        /// Works out the speed, acceleration and elevation for the resumed run. It then either
        /// sends them to the remote MSR or shows the local countdown, which resumes when it
        /// finishes. Any value left null is passed on as not set.
        /// </summary>
        internal void DoShowResume()
        {
            SpeedValue resumeSpeed = null;
            ElevationValue resumeElevation = null;
            AccelerationValue sac = null;

            // Set resume speed and elevation. Usually taken from current step, except on UKK or
            // in external mode, where the quick start profile will be used.

            if ((BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.UKK && Test_UKK.GetInstance.Time2000 != 0) ||
                BasicControl.GetInstance.CurrentMode == ProfileMode.Extern)
            {
                // For UKK after Time2000, or in external mode, a treadmill takes the first step of
                // the quick start profile. A bicycle ergometer leaves all values null, and a
                // failing cast or a missing step leaves them null as well.
                if (!OptionsManagement.IsBicycleErgometer)
                {
                    try
                    {
                        resumeSpeed = ((RMProfileStepStandard)BasicProfile.QuickStartProfileTreadmill.ProfileSteps[0]).SpeedValue;
                        sac = ((RMProfileStepStandard)BasicProfile.QuickStartProfileTreadmill.ProfileSteps[0]).AccelerationSpeedValue;
                    }
                    catch { } // if no speed is set, do not perform
                }
            }
            else
            {
                // In all other cases the current profile step decides the values.
                BasicProfileStep currStep = RMControl.GetInstance.CurrentProfileStep;

                // get speed and elevation from current step
                if (currStep is RMProfileStepStandard)
                {
                    RMProfileStepStandard tr = (RMProfileStepStandard)currStep;
                    lock (this)
                    {
                        // With the maximum heart rate active and the current heart rate above its
                        // limit, a step value is used only if the target has already reached it,
                        // so the resume never starts above the last target. If the heart rate is
                        // not above the limit, nothing is taken and the values stay null.
                        if (RMControl.GetInstance.MaxHeartRateActive)
                        {
                            if (HeartRateManager.Instance.CurrentHeartRate.Value > RMControl.GetInstance.MaxHeartRateSetting)
                            {
                                // this step only involved in calculation and not yet reached, so do not take it into account
                                if (tr.SpeedValue != null && MSRInterface.GetInstance.TargetSpeed >= tr.SpeedValue)
                                {
                                    resumeSpeed = tr.SpeedValue;
                                    sac = tr.AccelerationSpeedValue;
                                }

                                if (tr.ElevationValue != null && MSRInterface.GetInstance.TargetElevation >= tr.ElevationValue && ElevationSystem.Instance.HasElevationSystem)
                                {
                                    resumeElevation = tr.ElevationValue;
                                }
                            }
                        }
                        else
                        {
                            // step reached, so completely take into account
                            if (tr.SpeedValue != null)
                            {
                                resumeSpeed = tr.SpeedValue;
                                sac = tr.AccelerationSpeedValue;
                            }

                            if (tr.ElevationValue != null && ElevationSystem.Instance.HasElevationSystem)
                            {
                                resumeElevation = tr.ElevationValue;
                            }
                        }
                    }
                }
                // A perturbation step supplies only a speed; acceleration and elevation stay null.
                if (currStep is ProfileStepPerturbation)
                {
                    ProfileStepPerturbation tr = (ProfileStepPerturbation)currStep;

                    lock (this)
                    {
                        if (RMControl.GetInstance.MaxHeartRateActive)
                        {
                            if (HeartRateManager.Instance.CurrentHeartRate.Value > RMControl.GetInstance.MaxHeartRateSetting &&
                                    tr.SpeedValue != null && MSRInterface.GetInstance.TargetSpeed >= tr.SpeedValue)
                            {
                                resumeSpeed = tr.SpeedValue;
                            }
                        }
                        else
                        {
                            if (tr.SpeedValue != null)
                            {
                                resumeSpeed = tr.SpeedValue;
                            }
                        }
                    }
                }
                else if (currStep is RMProfileStepHeartRate)
                {
                    // A heart-rate step supplies its start speed and start acceleration. If the
                    // last recorded speed is above the step's maximum, the resume uses that
                    // maximum with acceleration level 2.0. The minimum elevation is clamped to the
                    // option range, so a minimum above MaxElevation is replaced by a copy of
                    // MaxElevation.
                    lock (this)
                    {
                        RMProfileStepHeartRate tr = (RMProfileStepHeartRate)currStep;
                        if (tr.StartSpeedValue != null)
                        {
                            resumeSpeed = tr.StartSpeedValue;
                        }

                        sac = tr.StartSpeedAcceleration;
                        if (tr.MaxSpeedValue < WorkoutRecording.GetInstance.GetLastRecord.Speed)
                        {
                            resumeSpeed = tr.MaxSpeedValue;
                            sac = new AccelerationValue(2.0, AccelerationValue.AccelerationUnitEnum.Level);
                        }

                        if (tr.MinElevationValue != null)
                        {
                            ElevationValue el = tr.MinElevationValue;
                            if (el > OptionsManagement.GetInstance.MaxElevation)
                            {
                                el = OptionsManagement.GetInstance.MaxElevation.Copy();
                            }

                            if (el < OptionsManagement.GetInstance.MinElevation)
                            {
                                el = OptionsManagement.GetInstance.MinElevation.Copy();
                            }

                            resumeElevation = el;
                        }
                    }
                }


            }

            // The remote target carries only speed and acceleration; the elevation worked out
            // above is used only by the local countdown.
            if (MSRInterface.GetInstance is MSRRemote)
            {
                // The target goes out as one tab-separated string: the speed in m/s with four
                // decimals in GuiHelper.ifo format, the acceleration level, the word "Level", and
                // then the skip-countdowns option as a byte. A speed or acceleration that is not
                // set leaves its field empty.
                MSRRemote.Instance.SetNewTarget("Summary", resumeSpeed?.GetValue(SpeedValue.UnitType.ms).ToString("N4", GuiHelper.ifo) + "\t" + sac?.GetValue(AccelerationValue.AccelerationUnitEnum.Level).ToString() + "\tLevel", (byte)OptionsManagement.GetInstance.GetIntOptionValue(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138));
            }
            else
            {
                // show countdown
                LogicCountdown lc = new LogicCountdown(LogicCountdown.CountdownType.StartIn, false, 6, string.Empty, string.Empty, OptionsManagement.GetInstance.GetIntOptionValue(OptionsManagement.AvailableOptions.Basic_SkipCountdowns_138), "s",
                    resumeSpeed, sac, resumeElevation, null, null, null, string.Empty, true, true, false, true, LogicCountdown.HoldHandRailsEnum.Start);

                // The countdown is reset, loaded and laid on top of MainGrid, and
                // MyCountDownResume_CountdownDone removes it again.
                this.MyCountDownResume.Reset();
                this.MyCountDownResume.SetCountdown(lc, true);
                this.MyCountDownResume.Visibility = Visibility.Visible;
                this.MainGrid.Children.Add(MyCountDownResume);
            }
        }

        /// <summary>
        /// Touch-down stops the timeout while the finger is down. The press goes to the first
        /// visible overlay under the point, checked in the order countdown, perturbation warning,
        /// PIN entry, file name entry; the main buttons react only on Release.
        /// </summary>
        public void Press(Point p)
        {
            this.SetLastInteraction(true);

            if (this.MyCountDownResume.IsVisible && GuiHelper.IsPointInControl(p, this.MyCountDownResume))
            {
                this.MyCountDownResume.Press(p);
            }
            else if (this.MyPerturbationWarning.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.MyPerturbationWarning))
            {
                this.MyPerturbationWarning.Press(p);
            }
            else if (this.MyEnterLockPinCode.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.MyEnterLockPinCode))
            {
                this.MyEnterLockPinCode.Press(p);
            }
            else if (this.MyFileNameExportSettings.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.MyFileNameExportSettings))
            {
                this.MyFileNameExportSettings.Press(p);
            }
        }

        /// <summary>
        /// Release re-arms the timeout, then checks in order the PIN entry, the warning, the
        /// countdown, the result panel buttons and the file name entry before the main buttons.
        /// </summary>
        public void Release(Point p)
        {
            this.SetLastInteraction(false);

            if (this.MyEnterLockPinCode.Visibility == Visibility.Visible &&
                    GuiHelper.IsPointInControl(p, this.MyEnterLockPinCode))
            {
                this.MyEnterLockPinCode.Release(p);
            }
            else if (this.MyPerturbationWarning.Visibility == Visibility.Visible &&
                     GuiHelper.IsPointInControl(p, this.MyPerturbationWarning))
            {
                this.MyPerturbationWarning.Release(p);
            }
            else if (this.MyCountDownResume.IsVisible && GuiHelper.IsPointInControl(p, this.MyCountDownResume))
            {
                this.MyCountDownResume.Release(p);
            }
            else if (this.CSVResult.Visibility == Visibility.Visible && this.bCSVOK.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.bCSVOK))
            {
                // OK and Abort both close the result panel together with the file name dialog.
                this.CSVResult.Visibility = Visibility.Hidden;
                this.MyFileNameExportSettings.Visibility = Visibility.Hidden;
            }
            else if (this.CSVResult.Visibility == Visibility.Visible && this.bCSVAbort.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.bCSVAbort))
            {
                this.CSVResult.Visibility = Visibility.Hidden;
                this.MyFileNameExportSettings.Visibility = Visibility.Hidden;
            }
            else if (this.CSVResult.Visibility == Visibility.Visible && this.bCSVRetry.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.bCSVRetry))
            {
                // Retry runs the whole export again with the name still held by the file name
                // control.
                this.FileNameSettings_Apply(this, new EventArgs());
            }
            else if (this.CSVResult.Visibility == Visibility.Visible)
            {

            }
            else if (this.MyFileNameExportSettings.Visibility == Visibility.Visible && GuiHelper.IsPointInControl(p, this.MyFileNameExportSettings))
            {
                this.MyFileNameExportSettings.Release(p);
            }
            else
            {
                // The main menu works only after the PDF exists. It restores the chart's visual
                // state and then stops the profile.
                if (GuiHelper.IsPointInControl(p, this.bMainMenu) && Print.Instance.PDFCreated)
                {
                    Run.GetChart().RestoreVisualState();
                    Logic.Control.BasicControl.GetInstance.StopProfile(false, null, false);
                }
                else if (GuiHelper.IsPointInControl(p, this.bExportPDF_CSV))
                {
                    // Exporting disables the timeout, so the profile cannot be stopped while the
                    // user types a name or has the save dialog open.
                    this.SetTimeouttimerDisabled();
                    // Window mode opens a save dialog with a default name made of a timestamp, the
                    // device kind, the model, the serial number and the start mode with line
                    // breaks, spaces and slashes turned into underscores. A start mode "Quick
                    // start/Manual", for example, contributes "Quick_start_Manual". A chosen path
                    // is stored in the name control and exported at once, and cancelling does
                    // nothing.
                    if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                    {
                        // when Par direct control is connected use direct folder and filename and model and serial number
                        string defaultFilename = DateTime.Now.ToString("yyyyMMdd_HH-mm") +
                            "_quasano_" + (OptionsManagement.IsTreadmill ? "treadmill_" : (OptionsManagement.IsBicycleErgometer ? "bicycle_" : "ladder_")) +
                            ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value + "_" +
                            ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_" +
                            BasicControl.GetInstance.StartModeString.Replace(Environment.NewLine, " ").Replace(" ", "_").Replace("/", "_");

                        string defaultFileName = GuiHelper.SelectSaveFile("pdf files (*.pdf)|*.pdf", defaultFilename);

                        if (defaultFileName != null)
                        {
                            this.MyFileNameExportSettings.CurrentValueString = defaultFileName;
                            this.CSVResult.Visibility = Visibility.Hidden;
                            this.FileNameSettings_Apply(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // Outside window mode, the on-screen name entry opens with the same
                        // default name.
                        this.CSVResult.Visibility = Visibility.Hidden;
                        this.MyFileNameExportSettings.Reset();
                        this.MyFileNameExportSettings.SetValues(GuiHelper.GetString("PleaseInsertFileName"), DateTime.Now.ToString("yyyyMMdd_HH-mm") +
                            "_quasano_" + (OptionsManagement.IsTreadmill ? "treadmill_" : (OptionsManagement.IsBicycleErgometer ? "bicycle_" : "ladder_")) +
                            ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value + "_" +
                            ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_" +
                            BasicControl.GetInstance.StartModeString.Replace(Environment.NewLine, " ").Replace(" ", "_").Replace("/", "_"),
                            string.Empty);
                        this.MyFileNameExportSettings.Visibility = Visibility.Visible;
                    }
                }
                else if (GuiHelper.IsPointInControl(p, this.bContinue))
                {
                    // Perturbation and high-acceleration profiles go through the warning and then
                    // a PIN before resuming; all other profiles get the resume countdown straight
                    // away.
                    if (Logic.Control.BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation ||
                        Logic.Control.BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.HighAcceleration)
                    {
                        this.MyPerturbationWarning.SetMode(Logic.Control.BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.HighAcceleration);
                        this.MyPerturbationWarning.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.DoShowResume();
                    }
                }
                else if (GuiHelper.IsPointInControl(p, this.MyStandardResult) && this.MyStandardResult.Visibility == Visibility.Visible)
                {
                    // Touching the result table or the UKK result disables the timeout, so
                    // browsing the results is not cut off.
                    this.MyStandardResult.Release(p);
                    this.SetTimeouttimerDisabled();
                }
                else if (GuiHelper.IsPointInControl(p, this.MyUKKResult) && this.MyUKKResult.Visibility == Visibility.Visible)
                {
                    this.MyUKKResult.Release(p);
                    this.SetTimeouttimerDisabled();
                }
                else if (GuiHelper.IsPointInControl(p, this.bConvertToTime) && this.bConvertToTime.IsEnabled)
                {
                    // Disables the timeout and raises ShowConvertProfileTime; nothing else happens
                    // if no handler is attached.
                    this.SetTimeouttimerDisabled();
                    if (this.ShowConvertProfileTime != null)
                    {
                        this.ShowConvertProfileTime(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Keyboard input goes only to the PIN entry or the file name entry, whichever is visible,
        /// with the PIN entry checked first. It is always forwarded as a key-down, whatever isDown
        /// says.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (this.MyEnterLockPinCode.Visibility == Visibility.Visible)
            {
                this.MyEnterLockPinCode.KeyboardInput(key, true);
            }
            else if (this.MyFileNameExportSettings.Visibility == Visibility.Visible)
            {
                this.MyFileNameExportSettings.KeyboardInput(key, true);
            }
        }

        /// <summary>
        /// Back closes the topmost of the file name entry, the warning and the result panel, and
        /// returns true. False means nothing was open, so the caller carries out its own back
        /// action.
        /// </summary>
        public bool DoGUIBack()
        {
            if (this.MyFileNameExportSettings.Visibility == Visibility.Visible)
            {
                this.MyFileNameExportSettings.Visibility = Visibility.Hidden;
                return true;
            }
            else if (this.MyPerturbationWarning.Visibility == Visibility.Visible)
            {
                this.MyPerturbationWarning.Visibility = Visibility.Hidden;
                return true;
            }
            else if (this.CSVResult.Visibility == Visibility.Visible)
            {
                this.CSVResult.Visibility = Visibility.Hidden;
                return true;
            }

            return false;
        }

        #region perturbation warning & pin subscreen

        /// <summary>
        /// Accepting the warning sets up the PIN entry with a header that depends on the mode. It
        /// expects the global perturbation PIN or a personal password, hides the input and accepts
        /// values from 0 to 9999999.
        /// </summary>
        private void MyPerturbationWarning_Accepted(object sender, EventArgs e)
        {
            this.MyEnterLockPinCode.HeaderString = GuiHelper.GetString(this.MyPerturbationWarning.isHighAccelMode ? "HighAccelerationPin" : "PerturbationPin");
            this.MyEnterLockPinCode.ResetInput();
            this.MyEnterLockPinCode.ExpectedPassword = new string[] { OptionsManagement.PerturbationPin };
            this.MyEnterLockPinCode.CustomPWMode = Logic.PersonalisationSettings.CustomPWEnum.Pertrubation;
            this.MyEnterLockPinCode.UnitString = string.Empty;
            this.MyEnterLockPinCode.IsPassword = true;
            this.MyEnterLockPinCode.MinValue = 0;
            this.MyEnterLockPinCode.MaxValue = 9999999;

            this.MyPerturbationWarning.Visibility = Visibility.Hidden;
            this.MyEnterLockPinCode.Visibility = Visibility.Visible;
        }

        private void MyPerturbationWarning_AbortPerturbation(object sender, EventArgs e)
        {
            this.MyPerturbationWarning.Visibility = Visibility.Hidden;
        }

        private void MyEnterLockPinCode_AbortInput(object sender, EventArgs e)
        {
            this.MyEnterLockPinCode.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The profile resumes only if the entry matches the global PIN or the personal password,
        /// and the perturbation or high-acceleration state is then set to allowed. A wrong entry
        /// just closes the dialog without resuming.
        /// </summary>
        private void MyEnterLockPinCode_Apply(object sender, EventArgs e)
        {
            this.MyEnterLockPinCode.Visibility = Visibility.Hidden;

            if (this.MyEnterLockPinCode.CurrentValueString == OptionsManagement.PerturbationPin ||
                Logic.PersonalisationSettings.CheckPersonalPassword(Logic.PersonalisationSettings.CustomPWEnum.Pertrubation, this.MyEnterLockPinCode.CurrentValueString))
            {
                this.DoResume();

                if (this.MyPerturbationWarning.isHighAccelMode)
                {
                    Perturbation.Instance.SetHighAccelerationState(Perturbation.PerturbationStateEnum.Allowed, -99, false);
                }
                else
                {
                    Perturbation.Instance.SetPerturbationState(Perturbation.PerturbationStateEnum.Allowed, -99, false);
                }
            }
        }

        /// <summary>
        /// Does nothing while a belt stop is pending, and flags any running PDF generation to
        /// abort. UKK after Time2000 starts the quick start profile. External mode either starts it
        /// on a remote controller or switches to it as an external profile, and every other case
        /// resumes the current profile. The chart's visual state is restored only if the profile is
        /// actually running afterwards.
        /// </summary>
        private void DoResume()
        {
            if (MSRInterface.GetInstance.WaitingForBeltStop) return;

            this.MyAbortPDF.Abort = true;
            if (BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.UKK && Test_UKK.GetInstance.Time2000 != 0)
            {
                // special handling
                BasicControl.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill, ProfileMode.Quickstart, 0, false);
            }
            else if (BasicControl.GetInstance.CurrentMode == ProfileMode.Extern)
            {
                if (RMControl.GetInstance is Logic.Control.Treadmill.RMRemote)
                {
                    RMControl.GetInstance.StartProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill, ProfileMode.Quickstart, 0, false);
                }
                else
                {
                    BasicControl.GetInstance.SwitchToExternalProfile(OptionsManagement.IsBicycleErgometer ? BasicProfile.QuickStartProfileBicycle : BasicProfile.QuickStartProfileTreadmill, ProfileMode.Quickstart);
                }
            }
            else
            {
                BasicControl.GetInstance.ResumeProfile();
            }

            if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Running)
            {
                Run.GetChart().RestoreVisualState();
            }
        }

        #endregion

        /// <summary>
        /// Returns the screen to its starting state. The countdown is removed if it is still shown,
        /// the Stop tracking is cleared, the timeout is enabled again (firing the event if it was
        /// disabled), the panels are hidden and the plain label is set. The timer itself is not
        /// armed here; SetValues arms it through SetLastInteraction.
        /// </summary>
        public void Reset()
        {
            if (this.MainGrid.Children.Contains(this.MyCountDownResume))
            {
                this.MainGrid.Children.Remove(this.MyCountDownResume);
            }

            this.GotStopPress = false;

            this.SummaryTimeoutIsDisabled = false;

            this.CSVResult.Visibility = Visibility.Hidden;
            this.MyFileNameExportSettings.Visibility = Visibility.Hidden;
            this.MainMenu.Text = GuiHelper.GetString("MainMenu");
        }

        /// <summary>
        /// Each real change raises SummaryTimeoutDisabledChanged. With a remote MSR interface,
        /// switching to disabled also notifies the remote side; switching back to enabled is not
        /// sent.
        /// </summary>
        public bool SummaryTimeoutIsDisabled
        {
            get { return this.MySummaryTimeoutIsDisabled; }
            set
            {
                if (value != this.MySummaryTimeoutIsDisabled)
                {
                    this.MySummaryTimeoutIsDisabled = value;
                    if (this.SummaryTimeoutDisabledChanged != null)
                    {
                        this.SummaryTimeoutDisabledChanged(this, new EventArgs());
                    }

                    if (MSRInterface.GetInstance is MSRRemote && value == true)
                    // touch screen active and timer should be disabled -> disable it via IPC
                    {
                        ((MSRRemote)MSRInterface.GetInstance).Update_SummaryTimeoutDisabledChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Strips the extension like the export does and appends ".pdf". It returns NotP when no
        /// PDF exists yet or the print call returns false, the error code after logging an
        /// exception, and the success code otherwise. The print call's second argument is true in
        /// every mode except window mode.
        /// </summary>
        public async Task<string> PrintRun(MemoryStream streamChart, MemoryStream streamPoincare)
        {
            if (!Print.Instance.PDFCreated)
            {
                return this.NotPossibleString;
            }

            bool proceed = false;
            try
            {
                string defaultFileName = this.MyFileNameExportSettings.CurrentValueString;
                if (this.MyFileNameExportSettings.CurrentValueString.EndsWith(".pdf") ||
                        this.MyFileNameExportSettings.CurrentValueString.EndsWith(".csv"))
                {
                    defaultFileName = defaultFileName.Substring(0, defaultFileName.Length - 4);
                }

                defaultFileName += ".pdf";
                proceed = await Print.Instance.PrintRun(defaultFileName, OptionsManagement.GetInstance.ParaControlType != OptionsManagement.ParaControlTypeEnum.Window);
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "run printed");
            }
            catch (Exception e)
            // abort saving
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error saving summary: " + e.Message + e.StackTrace);
                return this.ErrorString;
            }


            if (!proceed)
            {
                return this.NotPossibleString;
            }

            return this.SuccessString;
        }

        /// <summary>
        /// Releases the interaction timer and the resume countdown.
        /// </summary>
        public void Dispose()
        {
            if (this.InteractionTimer != null)
            {
                this.InteractionTimer.Dispose();
            }

            if (this.MyCountDownResume != null)
            {
                this.MyCountDownResume.Dispose();
            }
        }
    }
}
