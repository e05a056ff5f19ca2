/*
 * Runs a timed color-screen check: a repeating 1.5-second timer calls Displaytest.Next and paints
 * the background red, green or blue from the current color index until Displaytest reports it is
 * waiting for a result. At that point the timer stops and a popup with OK, not-OK and Retry
 * buttons appears. Releases on those buttons hand a verdict to Displaytest or restart the
 * sequence. The timer is created stopped, so nothing runs until Reset is called, and Retry uses
 * Reset to begin again.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Service.Selfcheck;

namespace MCU_VI.GUI.Screens.SelfChecks.GUI
{
    public partial class scDisplayTest : UserControl, IGuiDialog
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so every UI change made from
        /// its callback goes through the Dispatcher.
        /// </summary>
        System.Timers.Timer MyTimer = new System.Timers.Timer();

        public scDisplayTest()
        {         
            InitializeComponent();
            // AutoReset keeps the callback firing every 1500 ms until it is stopped explicitly
            // once a result is awaited; the timer is not started here.
            this.MyTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerCallback);
            this.MyTimer.AutoReset = true;
            this.MyTimer.Interval = 1500;
            // Applies the current language once now, since the event only fires on later changes.
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(HandleLanguageChanged);
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        #region IGuiDialog Members


        /// <summary>
        /// Process back button. Backbutton is not allowed if screen is not finnished
        /// </summary>
        /// <returns>Always false</returns>
        public bool DoGUIBack()
        {
            // Returning false keeps the back button from leaving this screen at any stage of the
            // test.
            return false;
        }

        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("scDisplayHeader");
            StartText.Text = GuiHelper.GetString("yes");
            RetryText.Text = GuiHelper.GetString("Retry");
            CancelText.Text = GuiHelper.GetString("no");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void Press(System.Windows.Point p)
        {
        }

        public void Release(System.Windows.Point p)
        {

            // Buttons are checked only while the result popup is shown, so releases during the
            // color sequence are ignored; the first matching button handles the release and
            // returns.
            if (OkNotOkay.IsVisible)
            {
                if (GuiHelper.IsPointInControl(p, this.bTestOK))
                {
                    Displaytest.Instance.SetTestResult(true);
                    return;
                }
                if (GuiHelper.IsPointInControl(p, this.bTestNotOK))
                {
                    Displaytest.Instance.SetTestResult(false);
                    return;
                }
                if (GuiHelper.IsPointInControl(p, this.bRetry))
                {
                    // Reset restarts the timer, so the color sequence runs again.
                    Reset();
                    return;
                }
            }
        }

        #endregion

        private void TimerCallback(object sender, System.Timers.ElapsedEventArgs e)
        {   
                // Next is called before WaitforResult and CurrentColorTestIdx are read, so the
                // screen always reflects the state after this tick's step.
                Displaytest.Instance.Next();
                if (Displaytest.Instance.WaitforResult)
                {
                    if (MyTimer.Enabled != false)
                    {
                        // Once stopped, the timer only runs again through Reset.
                        this.MyTimer.Stop();
                    }
                    // InvokeAsync queues the change on the UI thread without blocking the timer
                    // thread.
                    this.Dispatcher.InvokeAsync(
                        new Action
                            (
                                delegate
                                {
                                    OkNotOkay.Visibility = Visibility.Visible;
                                    // Clearing the color background and applying the PopupBorder
                                    // resource turns the main grid into the result popup.
                                    BackGroundGrid.Background = null;
                                    MainGrid.Style = (Style)Application.Current.Resources["PopupBorder"];
                                }
                             )
                         );
                }
                else
                {
                    this.Dispatcher.InvokeAsync(
                        new Action
                            (
                                delegate
                                {
                                    // Clears any popup style left from a previous run before
                                    // painting the color.
                                    MainGrid.Style = null;
                                    // Index 0 gives red, 1 green, and any other value blue; for
                                    // example, index 2 paints blue.
                                    BackGroundGrid.Background = (Displaytest.Instance.CurrentColorTestIdx == 0 ? Brushes.Red : Displaytest.Instance.CurrentColorTestIdx == 1 ? Brushes.Green : Brushes.Blue);
                                }
                             )
                         );

                }
                return;
        }



        /// <summary>
        /// Unlike the timer callback, this touches controls directly, so it has to run on the UI
        /// thread.
        /// </summary>
        public void Reset()
        {
            Displaytest.Instance.Reset();
            OkNotOkay.Visibility = Visibility.Collapsed;
            // Paints the first color at once instead of leaving the screen unchanged for the 1.5 s
            // before the first tick.
            BackGroundGrid.Background = (Displaytest.Instance.CurrentColorTestIdx == 0 ? Brushes.Red : Displaytest.Instance.CurrentColorTestIdx == 1 ? Brushes.Green : Brushes.Blue);
            this.MyTimer.Start();
        }
    }
}
