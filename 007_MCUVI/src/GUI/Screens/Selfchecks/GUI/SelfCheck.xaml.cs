/*
 * Runs a sequence of device self-checks as a wizard inside one control. The ordered check list and
 * the current index are kept in SelfCheckManagement. Reset sets the index to -1 and shows an info
 * panel for the upcoming check. When that panel signals Done, ShowNextTest advances the index and
 * swaps in the matching test control. A completion event from a test's shared instance brings back
 * the info panel for the following check, and after the last check a filename entry appears.
 * Applying that name builds a PDF report on a background task and shows the outcome; closing the
 * outcome or aborting the name raises Done for the parent.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Selfcheck;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MCU_VI.GUI.Screens.SelfChecks.GUI
{
    /// <summary>
    /// Interaction logic for SelfCheck.xaml
    /// </summary>
    public partial class SelfCheck : UserControl, IGuiDialog
    {
        /// <summary>
        /// The parent reads this after FullScreenChanged; true removes the 10-unit margin around
        /// MainGrid. Test controls run with it set, and info panels other than the touch one clear
        /// it.
        /// </summary>
        public bool FullScreenNeeded = false;

        /// <summary>
        /// Raised when the sequence ends: after the report result is closed, when name entry is
        /// aborted, or when the index moves past the last check.
        /// </summary>
        public event EventHandler Done;
        public event EventHandler FullScreenChanged;

        private void SetFullScreenNeeded(bool needed)
        {
            // Margin and flag are both set before the event fires, so handlers see the new state.
            MainGrid.Margin = new Thickness(needed ? 0 : 10);

            FullScreenNeeded = needed;
            FullScreenChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each control is created once and reused across runs; SetNewGUI calls Reset on a test
        /// control each time before showing it.
        /// </summary>
        SelfCheckInfo MyInfo = new SelfCheckInfo();
        scSpeedTest MySpeedTest = new scSpeedTest();
        scDisplayTest MyDisplayTest = new scDisplayTest();
        scEStopps MyEStoppTest = new scEStopps();
        scTouchTest MyTouchTest = new scTouchTest();
        scElevationTest MyElevationTest = new scElevationTest();
        scKeys MyKeyTest = new scKeys();
        /// <summary>
        /// Holds the test control SetNewGUI chose for the current index. ShowNextTest casts it to
        /// UserControl to add it to MainGrid, so every candidate must derive from UserControl or
        /// that cast throws.
        /// </summary>
        private IGuiDialog CurrentGUI;

        public SelfCheck()
        {
            InitializeComponent();

            // One handler is shared by the five test singletons subscribed here; each advances the
            // flow only when it reports IsCompleted as true.
            Displaytest.Instance.IsCompletedChanged += Instance_IsCompletedChanged;
            EStopptest.Instance.IsCompletedChanged += Instance_IsCompletedChanged;
            ElevationTest.Instance.IsCompletedChanged += Instance_IsCompletedChanged;
            SpeedTest.Instance.IsCompletedChanged += Instance_IsCompletedChanged;
            KeysTest.Instance.IsCompletedChanged += Instance_IsCompletedChanged;

            MyEnterFileName.Apply += MyEnterFileName_Apply;
            MyEnterFileName.AbortInput += MyEnterFileName_AbortInput;

            // The user confirming an info panel is the only path shown here from an info panel
            // into a test.
            MyInfo.Done += MyInfo_Done;

            PDFResult.Done += PDFResult_Done;
        }

        private void PDFResult_Done(object sender, EventArgs e)
        {
            PDFResultPanel.Visibility = Visibility.Hidden;
            Done?.Invoke(this, EventArgs.Empty); // works like back button
        }

        private void MyEnterFileName_AbortInput(object sender, EventArgs e)
        {
            MyEnterFileName.Visibility = Visibility.Hidden;
            Done?.Invoke(this, EventArgs.Empty); // works like back button
        }

        private void MyEnterFileName_Apply(object sender, EventArgs e)
        {
            // Emptying the grid removes the name entry and any test control, leaving the result
            // panel as its only child.
            MainGrid.Children.Clear();
            MainGrid.Children.Add(PDFResultPanel);
            PDFResultPanel.Visibility = Visibility.Visible;
            MyEnterFileName.Visibility = Visibility.Hidden;
            // The name is read on the UI thread before Task.Run, because the control must not be
            // touched from the worker.
            string name = MyEnterFileName.CurrentValueString;

            PDFResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CreateSelfCheckReport"));
            // CreatePDF runs off the UI thread so the please-wait text can render; every update to
            // PDFResult from inside the task is posted back through the Dispatcher.
            Task.Run(async () =>
            {
                string filename = await SelfCheckManagement.Instance.CreatePDF(name);
                if (filename == "") //Empty - FileError
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        PDFResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("SelfCheckCreateError"));
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        PDFResult.SetText(GuiHelper.GetString("Success"), GuiHelper.GetString("SelfCheckPDFCopySuccess"));
                    }));
                }

                // This is queued after the outcome text, so the button appears only once the
                // success or failure message has been set.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    PDFResult.SetButtonVisible(true);
                }));
            });
        }

        private void MyInfo_Done(object sender, EventArgs e)
        {
            ShowNextTest();
        }


        bool CopyIsLogFile = true;
        /// <summary>
        /// Tests may report completion from another thread; in that case SetNextTestInfo is queued
        /// on the UI thread, otherwise it runs at once. A false IsCompleted is ignored.
        /// </summary>
        private void Instance_IsCompletedChanged(object sender, Displaytest.EventArgsIsCompleted e)
        {
            if (e.IsCompleted)
            {
                //Thread Safe Call
                if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                {
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        SetNextTestInfo();
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                else
                {
                    SetNextTestInfo();
                }
            }
        }
        public bool DoGUIBack()
        {
            return false; // nothing to do, parent gui should initiate back process
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only the speed test and the filename entry take keys. While any other step is visible
        /// the key is dropped, and with nothing visible nothing happens.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (MyInfo.IsVisible) return;
            if (MyDisplayTest.IsVisible) return;
            if (MySpeedTest.IsVisible) { MySpeedTest.KeyboardInput(key, isDown); return; }
            if (MyEStoppTest.IsVisible) return;
            if (MyElevationTest.IsVisible) return;
            if (MyEnterFileName.IsVisible) { MyEnterFileName.KeyboardInput(key, isDown); return; }
            if (MyKeyTest.IsVisible) return;
            if (MyTouchTest.IsVisible) return;
        }
        public void Press(Point p)
        {
            // The controls are tried in this order and the first visible one gets the press. The
            // PDF result panel is not part of this chain.
            if (MyInfo.IsVisible) MyInfo.Press(p);
            else if (MyDisplayTest.IsVisible) MyDisplayTest.Press(p);
            else if (MySpeedTest.IsVisible) MySpeedTest.Press(p);
            else if (MyEStoppTest.IsVisible) MyEStoppTest.Press(p);
            else if (MyElevationTest.IsVisible) MyElevationTest.Press(p);
            else if (MyEnterFileName.IsVisible) MyEnterFileName.Press(p);
            else if (MyKeyTest.IsVisible) MyKeyTest.Press(p);
            else if (MyTouchTest.IsVisible) MyTouchTest.Press(p);
        }
        public void Release(Point p)
        {
            // The result panel is checked first and gets the release only if the point lies inside
            // PDFResult. Elsewhere on that panel the release is dropped instead of falling through
            // to later controls.
            if (PDFResultPanel.IsVisible) { if (GuiHelper.IsPointInControl(p, PDFResult, false)) PDFResult.Release(p); }
            else if (MyEnterFileName.IsVisible) MyEnterFileName.Release(p);
            else if (MyInfo.IsVisible) MyInfo.Release(p);
            else if (MyDisplayTest.IsVisible) MyDisplayTest.Release(p);
            else if (MySpeedTest.IsVisible) MySpeedTest.Release(p);
            else if (MyEStoppTest.IsVisible) MyEStoppTest.Release(p);
            else if (MyElevationTest.IsVisible) MyElevationTest.Release(p);
            else if (MyTouchTest.IsVisible) MyTouchTest.Release(p);
            else if (MyKeyTest.IsVisible) MyKeyTest.Release(p);
        }
        private void SetNextTestInfo()
        {
            // True when no check follows the current index. Example: with three checks, index 2
            // gives 2 >= 2. With an empty list, Reset's -1 gives -1 >= -1, so the name entry comes
            // at once.
            if (SelfCheckManagement.Instance.CurrentTestIndex >= SelfCheckManagement.Instance.ChecksToDo.Count - 1)
            {
                MainGrid.Children.Clear();
                MyEnterFileName.Visibility = Visibility.Visible;
                // The default name joins the current time in yyyyMMdd_HH-mm form with a
                // device-type word taken from the options (treadmill, bicycle, otherwise ladder).
                // It then adds the model-name and serial-number options and a _SelfCheck suffix;
                // .pdf is passed as a separate argument.
                MyEnterFileName.Reset();

                //Set Default Filename
                MyEnterFileName.SetValues(GuiHelper.GetString("EnterReportFileName"), DateTime.Now.ToString("yyyyMMdd_HH-mm") + "_quasano_" + (OptionsManagement.IsTreadmill ? "treadmill_" : OptionsManagement.IsBicycleErgometer ? "bicycle_" : "ladder_") + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + "_SelfCheck", ".pdf");

                MainGrid.Children.Add(MyEnterFileName);
            }
            else
            {
                // This looks at the check after the current index, because the info panel
                // describes what comes next rather than what just finished. Only the touch test's
                // panel keeps full screen. A check type matching no branch leaves the grid
                // unchanged.
                if (SelfCheckManagement.Instance.ChecksToDo[SelfCheckManagement.Instance.CurrentTestIndex + 1] == SelfCheckManagement.SelfCheck.SpeedTest)
                {
                    MyInfo.SetTexts(GuiHelper.GetString("SpeedTestHeader"), GuiHelper.GetString("TestSpeedInfoLong"));
                    MainGrid.Children.Clear();
                    MainGrid.Children.Add(MyInfo);

                    SetFullScreenNeeded(false);
                }
                else if (SelfCheckManagement.Instance.ChecksToDo[SelfCheckManagement.Instance.CurrentTestIndex + 1] == SelfCheckManagement.SelfCheck.DisplayTest)
                {
                    MyInfo.SetTexts(GuiHelper.GetString("DisplayTest"), GuiHelper.GetString("TestDisplayInfoLong"));
                    MainGrid.Children.Clear();
                    MainGrid.Children.Add(MyInfo);

                    SetFullScreenNeeded(false);
                }
                else if (SelfCheckManagement.Instance.ChecksToDo[SelfCheckManagement.Instance.CurrentTestIndex + 1] == SelfCheckManagement.SelfCheck.KeysTest)
                {
                    MyInfo.SetTexts(GuiHelper.GetString("KeyTestHeader"), GuiHelper.GetString("TestKeysInfoLong"));
                    MainGrid.Children.Clear();
                    MainGrid.Children.Add(MyInfo);

                    SetFullScreenNeeded(false);
                }
                else if (SelfCheckManagement.Instance.ChecksToDo[SelfCheckManagement.Instance.CurrentTestIndex + 1] == SelfCheckManagement.SelfCheck.EStoppTest)
                {
                    MyInfo.SetTexts(GuiHelper.GetString("EStoppTest"), GuiHelper.GetString("TestEStopInfoLong"));
                    MainGrid.Children.Clear();
                    MainGrid.Children.Add(MyInfo);

                    SetFullScreenNeeded(false);
                }
                else if (SelfCheckManagement.Instance.ChecksToDo[SelfCheckManagement.Instance.CurrentTestIndex + 1] == SelfCheckManagement.SelfCheck.TouchText)
                {
                    MyInfo.SetTexts(GuiHelper.GetString("TestTouchHeader"), GuiHelper.GetString("TestTouchInfoLong"));
                    MainGrid.Children.Clear();
                    MainGrid.Children.Add(MyInfo);

                    SetFullScreenNeeded(true);
                }
                else if (SelfCheckManagement.Instance.ChecksToDo[SelfCheckManagement.Instance.CurrentTestIndex + 1] == SelfCheckManagement.SelfCheck.ElevationTest)
                {
                    MyInfo.SetTexts(GuiHelper.GetString("ElevationTest"), GuiHelper.GetString("TestElevationInfoLong"));
                    MainGrid.Children.Clear();
                    MainGrid.Children.Add(MyInfo);

                    SetFullScreenNeeded(false);
                }
            }
        }

        private void ShowNextTest()
        {
            //Remove Info Panel
            if (MainGrid.Children.Contains(MyInfo)) MainGrid.Children.Remove(MyInfo);

            // Every test control runs in full screen, whatever the info panel before it used.
            SetFullScreenNeeded(true);

            // Only this method advances the index; SetNextTestInfo just reads it. Example: index
            // -1 becomes 0, so SetNewGUI shows ChecksToDo[0].
            SelfCheckManagement.Instance.CurrentTestIndex++;
            // Past the end there is no control to show, so the parent is told to go back instead.
            if (SelfCheckManagement.Instance.CurrentTestIndex > SelfCheckManagement.Instance.ChecksToDo.Count - 1)
            {
                Done?.Invoke(this, EventArgs.Empty); //sends GUI Back Signal through MCU_VI.Xaml.cs
                return;
            }
            SetNewGUI();
            MainGrid.Children.Add((UserControl)CurrentGUI);
        }

        private void SetNewGUI()
        {
            // An unknown check type falls back to the display test control, without resetting it.
            switch (SelfCheckManagement.Instance.ChecksToDo[SelfCheckManagement.Instance.CurrentTestIndex])
            {
                case SelfCheckManagement.SelfCheck.SpeedTest:
                    MySpeedTest.Reset();
                    CurrentGUI = MySpeedTest;
                    break;
                case SelfCheckManagement.SelfCheck.DisplayTest:
                    MyDisplayTest.Reset();
                    CurrentGUI = MyDisplayTest;
                    break;
                case SelfCheckManagement.SelfCheck.EStoppTest:
                    MyEStoppTest.Reset();
                    CurrentGUI = MyEStoppTest;
                    break;
                case SelfCheckManagement.SelfCheck.TouchText:
                    MyTouchTest.Reset();
                    CurrentGUI = MyTouchTest;
                    break;
                case SelfCheckManagement.SelfCheck.ElevationTest:
                    MyElevationTest.Reset();
                    CurrentGUI = MyElevationTest;
                    break;
                case SelfCheckManagement.SelfCheck.KeysTest:
                    MyKeyTest.Reset();
                    CurrentGUI = MyKeyTest;
                    break;
                default:
                    CurrentGUI = MyDisplayTest;
                    break;
            }
        }

        public void Reset()
        {
            MainGrid.Children.Clear();
            // Starting at -1 makes the first SetNextTestInfo describe ChecksToDo[0], since it
            // reads index + 1.
            SelfCheckManagement.Instance.CurrentTestIndex = -1;
            SetNextTestInfo();

            // This clears visibility left over from a previous run's report and name steps.
            PDFResultPanel.Visibility = Visibility.Hidden;
            MyEnterFileName.Visibility = Visibility.Hidden;
        }
    }
}
