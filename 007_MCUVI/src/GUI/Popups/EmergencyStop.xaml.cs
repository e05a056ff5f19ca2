/*
 * Shows the emergency-stop or quick-stop state as a WPF dialog control. The constructor subscribes
 * to language changes and to the three quick-stop option settings, then runs both handlers once so
 * text and icons start out current. QuickStopSetting_ValueChanged picks each quick-stop icon from
 * its option's selected index. SetMode then shows either the quick-stop icons or the
 * emergency-stop icon from a QuickStopsAndEStop value. HandleLanguageChanged rebuilds the same
 * texts from the current EStop visibility and from MSRInterface's current stop state; the input
 * methods of IGuiDialog do nothing.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using MCU_VI.Logic.Control;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic for EmergencyStop.xaml
    /// </summary>
    public sealed partial class EmergencyStop : UserControl, IGuiDialog
    {
        public EmergencyStop()
        {
            InitializeComponent();
            // The handler is attached before the first manual call so later language switches
            // refresh the texts too.
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(HandleLanguageChanged);
            // Runs before the quick-stop icons are set at the end of the constructor, so the
            // line-image check inside the handler sees whatever sources the images hold at this
            // point.
            HandleLanguageChanged(this, new EventArgs());

            //Listen for changes to the quickstop setting
            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop1_135, typeof(OptionSelection))).ValueChanged += new EventHandler(QuickStopSetting_ValueChanged);
            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop2_136, typeof(OptionSelection))).ValueChanged += new EventHandler(QuickStopSetting_ValueChanged);
            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop3_137, typeof(OptionSelection))).ValueChanged += new EventHandler(QuickStopSetting_ValueChanged);
            // Initial call so the icons match the stored options without waiting for a change
            // event.
            QuickStopSetting_ValueChanged(this, new EventArgs());
        }

        /// <summary>
        /// Handles when the quickstop setting is changed to update the graphics.
        /// </summary>
        private void QuickStopSetting_ValueChanged(object sender, EventArgs e)
        {
            // Option changes may be raised off the UI thread; WPF elements may only be touched
            // from their dispatcher thread.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                // Re-enters this same method on the UI thread with the original arguments, queued
                // asynchronously at Normal priority.
                Dispatcher.InvokeAsync(() =>
                    QuickStopSetting_ValueChanged(sender, e),
                    System.Windows.Threading.DispatcherPriority.Normal
                );
                // Returning here keeps the body from running on the wrong thread; the queued call
                // does the work.
                return;
            }
            
            // Indexes 0, 1 and 2 map to the line, arch and light images; any other index leaves
            // the current image unchanged.
            if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop1_135, typeof(OptionSelection))).SelectedIndex == 0)
                QS1Image.Source = (BitmapImage)Resources["QSLineImage"];
            else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop1_135, typeof(OptionSelection))).SelectedIndex == 1)
                QS1Image.Source = (BitmapImage)Resources["QSArchImage"];
            else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop1_135, typeof(OptionSelection))).SelectedIndex == 2)
                QS1Image.Source = (BitmapImage)Resources["QSLightImage"];

            if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop2_136, typeof(OptionSelection))).SelectedIndex == 0)
                QS2Image.Source = (BitmapImage)Resources["QSLineImage"];
            else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop2_136, typeof(OptionSelection))).SelectedIndex == 1)
                QS2Image.Source = (BitmapImage)Resources["QSArchImage"];
            else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop2_136, typeof(OptionSelection))).SelectedIndex == 2)
                QS2Image.Source = (BitmapImage)Resources["QSLightImage"];

            // Quick stop 3 has four choices: index 2 gives the emergency-stop image and index 3
            // the light image, unlike quick stops 1 and 2.
            if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop3_137, typeof(OptionSelection))).SelectedIndex == 0)
                QS3Image.Source = (BitmapImage)Resources["QSLineImage"];
            else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop3_137, typeof(OptionSelection))).SelectedIndex == 1)
                QS3Image.Source = (BitmapImage)Resources["QSArchImage"];
            else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop3_137, typeof(OptionSelection))).SelectedIndex == 2)
                QS3Image.Source = (BitmapImage)Resources["QSEStopImage"];
            else if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop3_137, typeof(OptionSelection))).SelectedIndex == 3)
                QS3Image.Source = (BitmapImage)Resources["QSLightImage"];
        }

        /// <summary>
        /// Sets which icons are displayed.
        /// </summary>
        public void SetMode(QuickStopsAndEStop newStops)
        {
            // DIPSW3 together with QS3 is handled like an active emergency stop. For example,
            // EStop false, DIPSW3 true and QS3 true collapses all quick-stop icons and shows the
            // EStop icon.
            if (newStops.EStop || (newStops.DIPSW3 && newStops.QS3))
            {
                QS1.Visibility = QS2.Visibility = QS3.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Without an emergency stop, each quick-stop icon is shown only when its own flag
                // is set.
                QS1.Visibility = newStops.QS1 ? Visibility.Visible : Visibility.Collapsed;
                QS2.Visibility = newStops.QS2 ? Visibility.Visible : Visibility.Collapsed;
                QS3.Visibility = newStops.QS3 ? Visibility.Visible : Visibility.Collapsed;
            }
            

            // Uses the same condition as the branch above, so the EStop icon is visible exactly
            // when the quick-stop icons are all collapsed.
            EStop.Visibility = newStops.EStop || (newStops.DIPSW3 && newStops.QS3) ? Visibility.Visible : Visibility.Collapsed;

            // Reads back the visibility just set to choose between emergency-off and
            // emergency-stop wording.
            if (EStop.Visibility == Visibility.Visible)
            {
                HeaderText.Text = GuiHelper.GetString("EmergencyOffActive");
                EStopOnlyinEmergency.Text = GuiHelper.GetString("EOffOnlyinEmergency");
                StopDetail.Text = GuiHelper.GetString("EOffButton");
            }
            else
            {
                HeaderText.Text = GuiHelper.GetString("EmergencyStop");
                EStopOnlyinEmergency.Text = GuiHelper.GetString("EStopOnlyinEmergency");

                // The images are compared by reference, so this matches only an icon assigned from
                // the QSLineImage resource. For example, QS1 active with option index 0 shows the
                // EOffMagnet text.
                if ((newStops.QS1 && QS1Image.Source == (BitmapImage)Resources["QSLineImage"]) ||
                    (newStops.QS2 && QS2Image.Source == (BitmapImage)Resources["QSLineImage"]) ||
                    (newStops.QS3 && QS3Image.Source == (BitmapImage)Resources["QSLineImage"]))
                {
                    StopDetail.Text = GuiHelper.GetString("EOffMagnet");
                }
                else
                    StopDetail.Text = "";
            }
        }

        /// <summary>
        /// Handles when the language is changed in options to update all the text.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // Depends on the EStop visibility set by the last SetMode call; only the language of
            // the texts changes here, not which case is shown.
            if (EStop.Visibility == Visibility.Visible)
            {
                HeaderText.Text = GuiHelper.GetString("EmergencyOffActive");
                EStopOnlyinEmergency.Text = GuiHelper.GetString("EOffOnlyinEmergency");
                StopDetail.Text = GuiHelper.GetString("EOffButton");
            }
            else
            {
                HeaderText.Text = GuiHelper.GetString("EmergencyStop");
                EStopOnlyinEmergency.Text = GuiHelper.GetString("EStopOnlyinEmergency");

                // Unlike SetMode, the flags come from MSRInterface's current stop state rather
                // than from a passed value.
                if ((MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS1 && QS1Image.Source == (BitmapImage)Resources["QSLineImage"]) ||
                    (MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS2 && QS2Image.Source == (BitmapImage)Resources["QSLineImage"]) ||
                    (MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS3 && QS3Image.Source == (BitmapImage)Resources["QSLineImage"]))
                {
                    StopDetail.Text = GuiHelper.GetString("EOffMagnet");
                }
                else
                    StopDetail.Text = "";
            }
            // These three texts do not depend on the stop mode, so they are set in both cases.
            ReportToStaff.Text = GuiHelper.GetString("ReportToStaff");
            UseSafetyArch.Text = GuiHelper.GetString("UseSafetyArch");
            StopEliminate.Text = GuiHelper.GetString("EOffEliminiateProblems");     
        }

        /// <summary>
        /// The dialog takes no input; these IGuiDialog members are empty.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }
        public void Press(Point p) { }
        public void Release(Point p) { }
        public void Reset() { }
        void IGuiDialog.KeyboardInput(Key key, bool isDown) { }
        internal void KeyboardInput(Key key) { }
        /// <summary>
        /// Returning false leaves back navigation unhandled by this dialog.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }

}
