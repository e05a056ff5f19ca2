/*
 * Lets the operator choose which self-check tests to run, filter that list by typed search text,
 * start the chosen tests, and export the check PDFs to a chosen folder or to a USB drive. The
 * constructor builds one SettingsLine per test plus a select-all line, sets the matching check
 * flags in SelfCheckManagement, and puts every line in both availableLines and the MySettings
 * panel. HandleLanguageChanged then labels the lines, sorts them by ListNo and rebuilds the panel
 * through ActView. Touches arrive through Release, which gives any open overlay priority over the
 * buttons. The ChangingAll and ChangingSingle flags stop the select-all line and the single test
 * lines from re-triggering each other, and export failures come from the CopyPDFs result while
 * success arrives through the CopyLogsDone event.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.GUI.Screens.Settings;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Selfcheck;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Screens.Selfchecks
{
    /// <summary>
    /// Interaction logic for SelectSelfcheck.xaml
    /// </summary>
    public partial class SelectSelfcheck : UserControl, IGuiDialog, INotifyPropertyChanged
    {
        public SelectSelfcheck()
        {
            // Must run first, because the named XAML elements used below (LogExportResult,
            // MyEnterFileName, MySettings) are null until the markup is loaded.
            InitializeComponent();

            LogExportResult.Done += LogExportResult_Done;

            MyEnterFileName.Apply += MyEnterFileName_Apply;
            MyEnterFileName.AbortInput += MyEnterFileName_AbortInput;

            // The handler wraps its UI work in Dispatcher.Invoke, so this event may be raised from
            // the background copy tasks started in Release.
            SelfCheckManagement.Instance.CopyLogsDone += Instance_CopyLogsDone;

            // While any popup is open, MainWindow_PopupCountChanged turns off hit testing on the
            // options container.
            MainWindow.PopupCountChanged += MainWindow_PopupCountChanged;

            // The second SetSelectable argument is the checked state, as
            // LineSelectAll_CheckChanged shows by passing its own isChecked there, so select-all
            // starts ticked.
            LineSelectAll = new SettingsLine();
            LineSelectAll.SetSelectable(true, true);
            LineSelectAll.CheckChanged += LineSelectAll_CheckChanged;



            LineSpeedTest = new SettingsLine();
            LineSpeedTest.SetSelectable(true, true);
            LineSpeedTest.CheckChanged += Test_CheckChanged;

            LineDisplayTest = new SettingsLine();
            // The display, keys and touch lines start ticked only when IsUT is set; speed,
            // elevation and E-stop always start ticked.
            LineDisplayTest.SetSelectable(true, OptionsManagement.GetInstance.IsUT);
            LineDisplayTest.CheckChanged += Test_CheckChanged;

            LineElevationTest = new SettingsLine();
            LineElevationTest.SetSelectable(true, true);
            LineElevationTest.CheckChanged += Test_CheckChanged;

            LineEStoppTest = new SettingsLine();
            LineEStoppTest.SetSelectable(true, true);
            LineEStoppTest.CheckChanged += Test_CheckChanged;

            LineKeysTest = new SettingsLine();
            LineKeysTest.SetSelectable(true, OptionsManagement.GetInstance.IsUT);
            LineKeysTest.CheckChanged += Test_CheckChanged;

            LineTouchTest = new SettingsLine();
            LineTouchTest.SetSelectable(true, OptionsManagement.GetInstance.IsUT);
            LineTouchTest.CheckChanged += Test_CheckChanged;

            // Sets the stored flags to the same initial state as the lines, so pressing Start
            // without touching any line runs exactly the tests shown as ticked.
            SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.SpeedTest, true);
            SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.DisplayTest, OptionsManagement.GetInstance.IsUT);
            SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.EStoppTest, true);
            SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.ElevationTest, true);
            SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.KeysTest, OptionsManagement.GetInstance.IsUT);
            SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.TouchText, OptionsManagement.GetInstance.IsUT);

            availableLines.Add(LineSelectAll);
            MySettings.Children.Add(LineSelectAll);

            availableLines.Add(LineSpeedTest);
            MySettings.Children.Add(LineSpeedTest);

            availableLines.Add(LineDisplayTest);
            MySettings.Children.Add(LineDisplayTest);

            availableLines.Add(LineEStoppTest);
            MySettings.Children.Add(LineEStoppTest);

            availableLines.Add(LineElevationTest);
            MySettings.Children.Add(LineElevationTest);

            availableLines.Add(LineKeysTest);
            MySettings.Children.Add(LineKeysTest);

            availableLines.Add(LineTouchTest);
            MySettings.Children.Add(LineTouchTest);

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;

            // Called once here to set the initial texts and build the sorted panel, because the
            // lines were just added in creation order.
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows only the success message; failures are reported where CopyPDFs returns false.
        /// Dispatcher.Invoke moves the work onto the UI thread, because the copy runs inside
        /// Task.Run.
        /// </summary>
        private void Instance_CopyLogsDone(object sender, EventArgsCopyLog e)
        {
            Dispatcher.Invoke(() =>
            {
                LogExportResult.SetText(GuiHelper.GetString("Success"), GuiHelper.GetString("SelfChecksCopySuccess"));
                LogExportResult.SetButtonVisible(true);
                LogResultPanel.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// The user confirmed the result message, so the panel is hidden and touches reach the
        /// screen again.
        /// </summary>
        private void LogExportResult_Done(object sender, EventArgs e)
        {
            LogResultPanel.Visibility = Visibility.Collapsed;
        }

        public event EventHandler Done;
        public event EventHandler ShowDisplayTest;

        /// <summary>
        /// Handles a tick change on a single test while select-all is ticked: if any test is now
        /// unticked, select-all is unticked too. Example: all ticked, user unticks Keys; the chain
        /// reaches the Keys branch and unticks select-all. ChangingSingle makes
        /// LineSelectAll_CheckChanged return early; otherwise it would untick all six tests.
        /// Ticking the last unticked test does not re-tick select-all, and the stored flags are not
        /// changed here; they are copied from the lines when Start is pressed.
        /// </summary>
        private void Test_CheckChanged(object sender, EventArgs e)
        {
            // Ignores the change events fired by LineSelectAll_CheckChanged while it sets every
            // line.
            if (ChangingAll) return;

            if (!LineSelectAll.isChecked) return;

            ChangingSingle = true;

            if (!LineSpeedTest.isChecked) { LineSelectAll.SetSelectable(true, false); }
            else if (!LineElevationTest.isChecked) { LineSelectAll.SetSelectable(true, false); }
            else if (!LineTouchTest.isChecked && availableLines.Contains(LineTouchTest)) { LineSelectAll.SetSelectable(true, false); }
            else if (!LineEStoppTest.isChecked) { LineSelectAll.SetSelectable(true, false); }
            else if (!LineKeysTest.isChecked) { LineSelectAll.SetSelectable(true, false); }
            else if (!LineDisplayTest.isChecked) { LineSelectAll.SetSelectable(true, false); }

            ChangingSingle = false;
        }

        private void MyEnterFileName_AbortInput(object sender, EventArgs e)
        {
            MyEnterFileName.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs when a USB stick is chosen in the overlay shown by Release for more than one drive.
        /// The result panel was already made visible there, and success is reported later through
        /// CopyLogsDone.
        /// </summary>
        private async void MyEnterFileName_Apply(object sender, EventArgs e)
        {
            MyEnterFileName.Visibility = Visibility.Collapsed;

            LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingFiles"));
            if (await SelfCheckManagement.Instance.CopyPDFs(CommonFunctions.SelectedUSBStick.FullName) == false)
            {
                LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("LogCopyFailure"));
                LogExportResult.SetButtonVisible(true);
            }
        }

        /// <summary>
        /// Copies the select-all state to every test line and to the stored flags. Example:
        /// unticking select-all unticks all six lines and sets all six flags to false. ChangingAll
        /// keeps Test_CheckChanged from reacting to each of these changes, and the early return
        /// skips the case where Test_CheckChanged itself unticked select-all.
        /// </summary>
        private void LineSelectAll_CheckChanged(object sender, EventArgs e)
        {
            if (ChangingSingle) return;

            ChangingAll = true;

            bool selected = LineSelectAll.isChecked;

            LineSpeedTest.SetSelectable(true, selected);
            if (availableLines.Contains(LineDisplayTest))
                LineDisplayTest.SetSelectable(true, selected);
            LineElevationTest.SetSelectable(true, selected);
            LineEStoppTest.SetSelectable(true, selected);
            if (availableLines.Contains(LineKeysTest))
                LineKeysTest.SetSelectable(true, selected);
            if (availableLines.Contains(LineTouchTest))
                LineTouchTest.SetSelectable(true, selected);

            SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.SpeedTest, selected);

            if (availableLines.Contains(LineDisplayTest))
                SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.DisplayTest, selected);

            SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.EStoppTest, selected);
            SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.ElevationTest, selected);

            if (availableLines.Contains(LineKeysTest))
                SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.KeysTest, selected);
            if (availableLines.Contains(LineTouchTest))
                SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.TouchText, selected);

            ChangingAll = false;
        }

        private void MainWindow_PopupCountChanged(object sender, EventArgs e)
        {
            if(MainWindow.PopupCount()>0)
            {
                MyOptionsContainer.IsHitTestVisible = false;
            }
            else
            {
                MyOptionsContainer.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// This screen does not react to external key changes.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Resets the texts of the buttons and lines for the current language. A resource of
        /// another type than BitmapImage would throw at the cast.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            tOK.Text = GuiHelper.GetString("Abort");
            tExport.Text = GuiHelper.GetString("ExportChecks");

            LineSelectAll.SetAppearance(null, GuiHelper.GetString("SelectAll"));
            LineSpeedTest.SetAppearance((System.Windows.Media.Imaging.BitmapImage)this.Resources["PowerIcon"], GuiHelper.GetString("SpeedTestHeader"), GuiHelper.GetString("TestSpeedInfoShort"), 6);
            LineDisplayTest.SetAppearance((System.Windows.Media.Imaging.BitmapImage)this.Resources["SettingsIcon"], GuiHelper.GetString("DisplayTest"), GuiHelper.GetString("TestDisplayInfoShort"), 2);
            LineElevationTest.SetAppearance((System.Windows.Media.Imaging.BitmapImage)this.Resources["SettingsIcon"], GuiHelper.GetString("ElevationTest"), GuiHelper.GetString("TestElevationInfoShort"), 8);
            LineEStoppTest.SetAppearance((System.Windows.Media.Imaging.BitmapImage)this.Resources["IconEStopp"], GuiHelper.GetString("EStoppTest"), GuiHelper.GetString("TestEStoppInfoShort"), 4);
            LineKeysTest.SetAppearance((System.Windows.Media.Imaging.BitmapImage)this.Resources["SettingsIcon"], GuiHelper.GetString("KeyTestHeader"), GuiHelper.GetString("TestKeysInfoShort"), 3);
            LineTouchTest.SetAppearance((System.Windows.Media.Imaging.BitmapImage)this.Resources["SettingsIcon"], GuiHelper.GetString("TestTouchHeader"), GuiHelper.GetString("TestTouchInfoShort"), 1);

            // ActView(false) below shows every line whatever the current search text is, while
            // MyCurrentSearchString and the delete button stay as they were.
            availableLines.Sort((SettingsLine a, SettingsLine b) => { return a.ListNo.CompareTo(b.ListNo); });

            ActView(false);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// search must not be null, because ToLower is called on it. The early exit compares the
        /// raw argument with the stored lowercase text, so "ABC" against a stored "abc" still runs,
        /// stores "abc" again and raises PropertyChanged. The UI work goes through
        /// Dispatcher.Invoke, so callers may be on any thread.
        /// </summary>
        public void SetSearchString(string search, bool UpdateGUI)
        {
            if (MyCurrentSearchString == search) return;

            MyCurrentSearchString = search.ToLower();

            Dispatcher.Invoke(() =>
            {
                DeleteSearch.Visibility = MyCurrentSearchString.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

                // An empty search calls ActView(false), which brings back the full sorted list
                // instead of a filtered one.
                if (UpdateGUI) ActView(MyCurrentSearchString.Length > 0);
            });
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentSearchString)));
        }

        /// <summary>
        /// Rebuilds the panel from availableLines. The panel is cleared first because a UIElement
        /// can have only one parent, so adding a line again without clearing would throw. With
        /// filterOnly, a line is kept when it matches the search or is the select-all line; without
        /// it, the list is sorted by ListNo and every line is added.
        /// </summary>
        private void ActView(bool filterOnly)
        {
            MySettings.Children.Clear();

            if (!filterOnly)
            {
                availableLines.Sort((SettingsLine a, SettingsLine b) => { return a.ListNo.CompareTo(b.ListNo); });
            }

            foreach (var l in availableLines)
            {
                if (!filterOnly || l.CheckAgainstSearchString(CurrentSearchString) || l == LineSelectAll)
                    MySettings.Children.Add(l);
            }
        }

        /// <summary>
        /// Holds every line, including lines hidden by the search filter, and is the only source
        /// ActView uses to rebuild the panel.
        /// </summary>
        private List<SettingsLine> availableLines = new List<SettingsLine>();

        private SettingsLine LineDisplayTest;
        private SettingsLine LineEStoppTest;
        private SettingsLine LineElevationTest;
        private SettingsLine LineSpeedTest;
        private SettingsLine LineKeysTest;
        private SettingsLine LineTouchTest;

        private SettingsLine LineSelectAll;

        /// <summary>
        /// Always stored in lowercase by SetSearchString; empty means no filter.
        /// </summary>
        private string MyCurrentSearchString = "";
        public string CurrentSearchString { get { return MyCurrentSearchString; } }

        /// <summary>
        /// isDown is not read, so every call changes the search. Example: "spe" plus Back gives
        /// "sp"; Back on an empty string does nothing; any other key appends the character
        /// GetInputChar returns and refilters the list.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (key == Key.Back)
            {
                if (CurrentSearchString.Length > 0)
                {
                    SetSearchString(CurrentSearchString.Substring(0, CurrentSearchString.Length - 1), true);
                }
            }
            else
            {
                SetSearchString(CurrentSearchString + GuiHelper.GetInputChar(key), true);
            }
        }

        /// <summary>
        /// Guards against re-entry between the select-all handler and the single-test handler; each
        /// one is true only while its handler is setting lines.
        /// </summary>
        bool ChangingAll = false;
        bool ChangingSingle = false;

        /// <summary>
        /// All touch handling is done on release.
        /// </summary>
        public void Press(Point p)
        {

            
        }

        /// <summary>
        /// The order of the checks sets the priority: the file-name overlay, then the result panel,
        /// then the delete-search button (only while visible), then Export, Start and Ok.
        /// </summary>
        public async void Release(Point p)
        {
            if (MyEnterFileName.IsVisible)
            {
                MyEnterFileName.Release(p);
                return;
            }

            if (LogResultPanel.IsVisible)
            {
                LogExportResult.Release(p);
                return;
            }

            if (GuiHelper.IsPointInControl(p, DeleteSearch) && DeleteSearch.Visibility == Visibility.Visible)
            {
                SetSearchString("", true);
                return;
            }

            if (GuiHelper.IsPointInControl(p, bExport))
            {
                // Hides the result button while the copy runs, so the "please wait" message cannot
                // be closed early.
                LogExportResult.SetButtonVisible(false);

                // Picks the export target: a folder picker for ParaControl without UT, a USB drive
                // in every other case. A null folder means the picker was cancelled, and nothing
                // is shown.
                if (OptionsManagement.GetInstance.IsParaControl() && !OptionsManagement.GetInstance.IsUT)
                {
                    string PDFfolder = GuiHelper.SelectSaveFolder();
                    if (PDFfolder != null)
                    {

                        MyEnterFileName.Visibility = Visibility.Collapsed;
                        LogResultPanel.Visibility = Visibility.Visible;
                        LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingFiles"));

                        // The copy runs in Task.Run and is not awaited, so Release returns at once
                        // and the UI stays responsive. Failure is put back on the UI thread with
                        // Dispatcher.Invoke, and success arrives through CopyLogsDone.
                        Task.Run(async () =>
                        {
                            bool success = await SelfCheckManagement.Instance.CopyPDFs(PDFfolder);

                            if (!success)
                            {
                                Dispatcher.Invoke(() =>
                                {
                                    LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("LogCopyFailure"));
                                    LogExportResult.SetButtonVisible(true);
                                });
                            }
                        });
                    }
                }
                else
                {
                    if (!CommonFunctions.IsRemovableDevicePresent())
                    {
                        LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("NoUSB"));
                        LogExportResult.SetButtonVisible(true);
                        LogResultPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {

                        // With more than one drive the user picks one in the overlay, and the copy
                        // starts in MyEnterFileName_Apply; otherwise the copy goes straight to
                        // CommonFunctions.SelectedUSBStick.
                        if (MyEnterFileName.CountOfUSBDrives > 1)
                        {
                            MyEnterFileName.ShowUSBSticks();
                            MyEnterFileName.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            MyEnterFileName.Visibility = Visibility.Collapsed;

                            LogResultPanel.Visibility = Visibility.Visible;
                            LogExportResult.SetText(GuiHelper.GetString("PleaseWait"), GuiHelper.GetString("CopyingFiles"));

                            Task.Run(async () =>
                            {

                                bool success = await SelfCheckManagement.Instance.CopyPDFs(CommonFunctions.SelectedUSBStick.FullName);

                                if (!success)
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        LogExportResult.SetText(GuiHelper.GetString("Failure"), GuiHelper.GetString("LogCopyFailure"));
                                        LogExportResult.SetButtonVisible(true);
                                    });
                                }

                            });
                        }

                        // Set in both branches. In the multi-drive case the overlay is also
                        // visible, and Release sends touches to it first.
                        LogResultPanel.Visibility = Visibility.Visible;
                    }
                }


                return;
            }

            // Copies the tick state of only the lines now in the panel into the stored flags. A
            // line hidden by the search keeps its earlier flag from the constructor or select-all.
            // The select-all line matches none of the checks, and the cast holds because ActView
            // adds only SettingsLine objects.
            if (GuiHelper.IsPointInControl(p, Start))
            {
                for(int i = 0; i < MySettings.Children.Count; i++)
                {
                    SettingsLine ch = (SettingsLine)MySettings.Children[i];

                    if (ch == LineDisplayTest)
                        SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.DisplayTest, ch.isChecked);
                    if (ch == LineSpeedTest)
                        SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.SpeedTest, ch.isChecked);
                    if (ch == LineEStoppTest)
                        SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.EStoppTest, ch.isChecked);
                    if (ch == LineKeysTest)
                        SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.KeysTest, ch.isChecked);
                    if (ch == LineTouchTest)
                        SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.TouchText, ch.isChecked);
                    if (ch == LineElevationTest)
                        SelfCheckManagement.Instance.SetCheck(SelfCheckManagement.SelfCheck.ElevationTest, ch.isChecked);
                }

                ShowDisplayTest?.Invoke(this, EventArgs.Empty);


                return;
            }

            // This button is labelled "Abort". If the previous state was SelfCheck, the main menu
            // is set directly instead of calling GoBack.
            if (GuiHelper.IsPointInControl(p, Ok))
            {
                if (GuiState.TheInstance.OldState == State.SelfCheck)
                    GuiState.TheInstance.CurrentState = State.MainMenu;
                else
                    GuiState.TheInstance.GoBack();
                return;
            }

            // Touches inside the options container need no action here.
            if (GuiHelper.IsPointInControl(p, MyOptionsContainer))
            {
                return;
            }
        }

        /// <summary>
        /// Hides both overlays, so the next visit starts on the plain list.
        /// </summary>
        public void Reset()
        {
            LogResultPanel.Visibility = MyEnterFileName.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Leaving Handled false lets the touch keep routing to parent elements.
        /// </summary>
        private void MySettings_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = false;
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
