/*
 * Shows a self-check screen for the emergency stop and three quick-stop inputs. It draws one image
 * per quick stop, picked from the selected index of the matching option. It shows four trigger
 * counters kept by the EStopptest singleton and, when Start is released, reports a pass only if
 * every counter is above zero. Option, counter and language events may arrive on any thread, so
 * the option and counter handlers re-post themselves to the UI dispatcher before touching
 * controls. Reset only resets EStopptest.Instance.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Selfcheck;

namespace MCU_VI.GUI.Screens.SelfChecks.GUI
{
    public partial class scEStopps : UserControl, IGuiDialog
    {
        #region constructor
        /// <summary>
        /// Builds the controls first, then hooks all three quick-stop options to one shared
        /// handler, because each call of that handler redraws all three images, whichever option
        /// fired.
        /// </summary>
        public scEStopps()
        {
            InitializeComponent();

            //register on option changes
            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop1_135, typeof(OptionSelection))).ValueChanged += QuickStopSetting_ValueChanged;
            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop2_136, typeof(OptionSelection))).ValueChanged += QuickStopSetting_ValueChanged;
            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop3_137, typeof(OptionSelection))).ValueChanged += QuickStopSetting_ValueChanged;

            // Runs the option handler once so the images match the current settings before any
            // option changes.
            QuickStopSetting_ValueChanged(this, new EventArgs());

            //register on changes
            EStopptest.Instance.CountersChanged += Instance_CountersChanged;

            //register language handler
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Fills the texts once for the current language; later changes arrive through the
            // event.
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        private void Instance_CountersChanged(object sender, EventArgs e)
        {
            // Counter events can come from another thread, and WPF controls may only be touched on
            // their dispatcher's thread, so the call is re-posted there with the same arguments
            // and this invocation returns without drawing.
            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    Instance_CountersChanged(sender, e);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            // Reads all four counters fresh from the singleton on every event, so any single
            // change redraws every count.
            tCountES.Text = EStopptest.Instance.CountE_Stopp.ToString();
            tCountQS1.Text = EStopptest.Instance.CountQS1.ToString();
            tCountQS2.Text = EStopptest.Instance.CountQS2.ToString();
            tCountQS3.Text = EStopptest.Instance.CountQS3.ToString();
        }
        #endregion

        public bool DoGUIBack()
        {
            return false;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            //noop
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("EStoppTest");
            Info.Text = GuiHelper.GetString("EStoppInstruction");
            TDone.Text = GuiHelper.GetString("OK");

            HeaderQS1.Text = GuiHelper.GetString("scQS1");
            HeaderQS2.Text = GuiHelper.GetString("scQS2");
            HeaderQS3.Text = GuiHelper.GetString("scQS3");
            HeaderEStopp.Text = GuiHelper.GetString("scEStopp");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            //noop
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, this.Start))
            {
                // Passes only when the E-stop and all three quick stops have each been counted at
                // least once; for example, counts 1, 2, 0, 3 give false because QS2 is still zero.
                EStopptest.Instance.SetTestResult(EStopptest.Instance.CountE_Stopp > 0 && EStopptest.Instance.CountQS1 > 0 && EStopptest.Instance.CountQS2 > 0 && EStopptest.Instance.CountQS3 > 0);
            }
        }

        private void QuickStopSetting_ValueChanged(object sender, EventArgs e)
        {
            // Same dispatcher check as the counter handler; the constructor's direct call already
            // runs on the thread that created the control, so it draws at once.
            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    QuickStopSetting_ValueChanged(sender, e);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            //QS1
            if (((Logic.Service.OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop1_135, typeof(OptionSelection))).SelectedIndex == 0)
            {
                // Indices 0 to 2 pick the line, arch or light image from the control's resources;
                // any other index leaves QS1Image as it was.
                QS1Image.Source = (BitmapImage)this.Resources["QSLineImage"];
            }
            else if (((Logic.Service.OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop1_135, typeof(OptionSelection))).SelectedIndex == 1)
            {
                QS1Image.Source = (BitmapImage)this.Resources["QSArchImage"];
            }
            else if (((Logic.Service.OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop1_135, typeof(OptionSelection))).SelectedIndex == 2)
            {
                QS1Image.Source = (BitmapImage)this.Resources["QSLightImage"];
            }

            //QS2
            if (((Logic.Service.OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop2_136, typeof(OptionSelection))).SelectedIndex == 0)
            {
                // QS2 uses the same three-way mapping as QS1.
                QS2Image.Source = (BitmapImage)this.Resources["QSLineImage"];
            }
            else if (((Logic.Service.OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop2_136, typeof(OptionSelection))).SelectedIndex == 1)
            {
                QS2Image.Source = (BitmapImage)this.Resources["QSArchImage"];
            }
            else if (((Logic.Service.OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop2_136, typeof(OptionSelection))).SelectedIndex == 2)
            {
                QS2Image.Source = (BitmapImage)this.Resources["QSLightImage"];
            }

            //QS3
            if (((Logic.Service.OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop3_137, typeof(OptionSelection))).SelectedIndex == 0)
            {
                // QS3 has four choices: index 2 shows the E-stop image and index 3 the light
                // image, so index 2 means something different here than for QS1 and QS2.
                QS3Image.Source = (BitmapImage)this.Resources["QSLineImage"];
            }
            else if (((Logic.Service.OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop3_137, typeof(OptionSelection))).SelectedIndex == 1)
            {
                QS3Image.Source = (BitmapImage)this.Resources["QSArchImage"];
            }
            else if (((Logic.Service.OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop3_137, typeof(OptionSelection))).SelectedIndex == 2)
            {
                QS3Image.Source = (BitmapImage)this.Resources["QSEStopImage"];
            }
            else if (((Logic.Service.OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_QuickStop3_137, typeof(OptionSelection))).SelectedIndex == 3)
            {
                QS3Image.Source = (BitmapImage)this.Resources["QSLightImage"];
            }
        }

        public void Reset()
        {
            // Clears the test state held by the singleton; this screen redraws its counts only
            // through CountersChanged.
            EStopptest.Instance.Reset();
        }
    }
}
