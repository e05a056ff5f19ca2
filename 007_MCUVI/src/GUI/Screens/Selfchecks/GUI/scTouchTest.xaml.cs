/*
 * Drives a seven-point touch check: TouchTest holds the current target state and a result per
 * target, and this control mirrors them on screen whenever TouchTest raises TestStateChanged. Each
 * release while the test runs is checked against the single target for the current state and
 * passed to TouchTest.NextState with a hit flag, so TouchTest decides how the sequence advances.
 * Once the state is Done, a result panel offers OK, which records a pass, and Retry, which resets
 * TouchTest. Labels are refreshed from GuiHelper.GetString whenever the display language changes.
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
    public partial class scTouchTest : UserControl,IGuiDialog
    {
        public scTouchTest()
        {
            InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(HandleLanguageChanged);
            HandleLanguageChanged(this, EventArgs.Empty);
            // The handler is not called here, so the targets keep their XAML defaults until
            // TouchTest raises the event for the first time.
            TouchTest.Instance.TestStateChanged += Instance_TestStateChanged;
        }

        /// <summary>
        /// All seven targets follow the same rules, driven by their TouchesOk entry: null means not
        /// yet tested, true passed, false failed.
        /// </summary>
        private void Instance_TestStateChanged(object sender, EventArgs e)
        {
            // Read once so every visibility check below compares against the same state.
            TouchTest.TestState cs = TouchTest.Instance.CurrentState;
            // The result panel is shown only in Done and collapsed in every other state.
            SetResult.Visibility = cs == TouchTest.TestState.Done ? Visibility.Visible : Visibility.Collapsed;
            // A target is visible while it is the current one or once it has a result, so untested
            // later targets stay hidden. For example, in state UM with UL passed, UL and UM show
            // and the other five are collapsed.
            tUL.Visibility = cs == TouchTest.TestState.UL ? Visibility.Visible : TouchTest.Instance.TouchesOk[TouchTest.TestState.UL] == null ? Visibility.Collapsed : Visibility.Visible;
            // A result shows as "OK" or "X"; an untested target has no text.
            tULText.Text = TouchTest.Instance.TouchesOk[TouchTest.TestState.UL] == null ? "" : (TouchTest.Instance.TouchesOk[TouchTest.TestState.UL].Value ? "OK" : "X");
            // Only a pass gets a green outline; failed and untested targets are outlined red.
            tUL.Stroke = TouchTest.Instance.TouchesOk[TouchTest.TestState.UL] == null ? Brushes.Red : (TouchTest.Instance.TouchesOk[TouchTest.TestState.UL].Value ? Brushes.Green : Brushes.Red);
            // A solid red fill marks a target still awaiting its touch; once a result exists the
            // fill is removed, leaving a colored ring with its text. Continuing the example, UL
            // becomes a hollow green ring with "OK" while UM is a filled red dot.
            tUL.Fill = TouchTest.Instance.TouchesOk[TouchTest.TestState.UL] == null ? Brushes.Red : null;

            // The same four rules repeat for UM here and for UR, BR, BM, BL and MM below.
            tUM.Visibility = cs == TouchTest.TestState.UM ? Visibility.Visible : TouchTest.Instance.TouchesOk[TouchTest.TestState.UM] == null ? Visibility.Collapsed : Visibility.Visible;
            tUMText.Text = TouchTest.Instance.TouchesOk[TouchTest.TestState.UM] == null ? "" : (TouchTest.Instance.TouchesOk[TouchTest.TestState.UM].Value ? "OK" : "X");
            tUM.Stroke = TouchTest.Instance.TouchesOk[TouchTest.TestState.UM] == null ? Brushes.Red : (TouchTest.Instance.TouchesOk[TouchTest.TestState.UM].Value ? Brushes.Green : Brushes.Red);
            tUM.Fill = TouchTest.Instance.TouchesOk[TouchTest.TestState.UM] == null ? Brushes.Red : null;

            tUR.Visibility = cs == TouchTest.TestState.UR ? Visibility.Visible : TouchTest.Instance.TouchesOk[TouchTest.TestState.UR] == null ? Visibility.Collapsed : Visibility.Visible;
            tURText.Text = TouchTest.Instance.TouchesOk[TouchTest.TestState.UR] == null ? "" : (TouchTest.Instance.TouchesOk[TouchTest.TestState.UR].Value ? "OK" : "X");
            tUR.Stroke = TouchTest.Instance.TouchesOk[TouchTest.TestState.UR] == null ? Brushes.Red : (TouchTest.Instance.TouchesOk[TouchTest.TestState.UR].Value ? Brushes.Green : Brushes.Red);
            tUR.Fill = TouchTest.Instance.TouchesOk[TouchTest.TestState.UR] == null ? Brushes.Red : null;

            tBR.Visibility = cs == TouchTest.TestState.BR ? Visibility.Visible : TouchTest.Instance.TouchesOk[TouchTest.TestState.BR] == null ? Visibility.Collapsed : Visibility.Visible;
            tBRText.Text = TouchTest.Instance.TouchesOk[TouchTest.TestState.BR] == null ? "" : (TouchTest.Instance.TouchesOk[TouchTest.TestState.BR].Value ? "OK" : "X");
            tBR.Stroke = TouchTest.Instance.TouchesOk[TouchTest.TestState.BR] == null ? Brushes.Red : (TouchTest.Instance.TouchesOk[TouchTest.TestState.BR].Value ? Brushes.Green : Brushes.Red);
            tBR.Fill = TouchTest.Instance.TouchesOk[TouchTest.TestState.BR] == null ? Brushes.Red : null;

            tBM.Visibility = cs == TouchTest.TestState.BM ? Visibility.Visible : TouchTest.Instance.TouchesOk[TouchTest.TestState.BM] == null ? Visibility.Collapsed : Visibility.Visible;
            tBMText.Text = TouchTest.Instance.TouchesOk[TouchTest.TestState.BM] == null ? "" : (TouchTest.Instance.TouchesOk[TouchTest.TestState.BM].Value ? "OK" : "X");
            tBM.Stroke = TouchTest.Instance.TouchesOk[TouchTest.TestState.BM] == null ? Brushes.Red : (TouchTest.Instance.TouchesOk[TouchTest.TestState.BM].Value ? Brushes.Green : Brushes.Red);
            tBM.Fill = TouchTest.Instance.TouchesOk[TouchTest.TestState.BM] == null ? Brushes.Red : null;

            tBL.Visibility = cs == TouchTest.TestState.BL ? Visibility.Visible : TouchTest.Instance.TouchesOk[TouchTest.TestState.BL] == null ? Visibility.Collapsed : Visibility.Visible;
            tBLText.Text = TouchTest.Instance.TouchesOk[TouchTest.TestState.BL] == null ? "" : (TouchTest.Instance.TouchesOk[TouchTest.TestState.BL].Value ? "OK" : "X");
            tBL.Stroke = TouchTest.Instance.TouchesOk[TouchTest.TestState.BL] == null ? Brushes.Red : (TouchTest.Instance.TouchesOk[TouchTest.TestState.BL].Value ? Brushes.Green : Brushes.Red);
            tBL.Fill = TouchTest.Instance.TouchesOk[TouchTest.TestState.BL] == null ? Brushes.Red : null;

            tMM.Visibility = cs == TouchTest.TestState.MM ? Visibility.Visible : TouchTest.Instance.TouchesOk[TouchTest.TestState.MM] == null ? Visibility.Collapsed : Visibility.Visible;
            tMMText.Text = TouchTest.Instance.TouchesOk[TouchTest.TestState.MM] == null ? "" : (TouchTest.Instance.TouchesOk[TouchTest.TestState.MM].Value ? "OK" : "X");
            tMM.Stroke = TouchTest.Instance.TouchesOk[TouchTest.TestState.MM] == null ? Brushes.Red : (TouchTest.Instance.TouchesOk[TouchTest.TestState.MM].Value ? Brushes.Green : Brushes.Red);
            tMM.Fill = TouchTest.Instance.TouchesOk[TouchTest.TestState.MM] == null ? Brushes.Red : null;

            // The header is hidden in Done, while the result panel is on screen.
            Header.Visibility = cs == TouchTest.TestState.Done ? Visibility.Collapsed : Visibility.Visible;
        }
        #region IGuiDialog Members

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }
        /// <summary>
        /// Process back button. Backbutton is not allowed if screen is not finnished
        /// </summary>
        /// <returns>Always false</returns>
        public bool DoGUIBack()
        {
            return false;
        }

        public void Press(System.Windows.Point p)
        {
        }

        public void Release(System.Windows.Point p)
        {
            // Stays false for any state without a case below, so such a release is reported as a
            // miss.
            bool hit = false;
            // While the test runs, every release is reported to TouchTest, whether it hits the
            // target or not.
            if (TouchTest.Instance.CurrentState != TouchTest.TestState.Done)
            {
                // Only the target for the current state is tested; touching any other target does
                // not count as a hit.
                switch (TouchTest.Instance.CurrentState)
                {

                    case TouchTest.TestState.UL:
                        hit = GuiHelper.IsPointInControl(p, tUL);
                        break;
                    case TouchTest.TestState.UM:
                        hit = GuiHelper.IsPointInControl(p, tUM);
                        break;
                    case TouchTest.TestState.UR:
                        hit = GuiHelper.IsPointInControl(p, tUR);
                        break;
                    case TouchTest.TestState.BL:
                        hit = GuiHelper.IsPointInControl(p, tBL);
                        break;
                    case TouchTest.TestState.BR:
                        hit = GuiHelper.IsPointInControl(p, tBR);
                        break;
                    case TouchTest.TestState.MM:
                        hit = GuiHelper.IsPointInControl(p, tMM);
                        break;
                    case TouchTest.TestState.BM:
                        hit = GuiHelper.IsPointInControl(p, tBM);
                        break;
                }

                // TouchTest decides from the point and flag how to advance; this control only
                // redraws through TestStateChanged.
                TouchTest.Instance.NextState(p, hit);
            }
            else
            {
                //TestOk or Retry pressed
                if (SetResult.IsVisible && GuiHelper.IsPointInControl(p, this.bTestOK))
                {
                    // Only a pass can be recorded from this screen; releases outside the OK and
                    // Retry buttons are ignored.
                    KeysTest.Instance.SetTestResult(true);
                }
                else if (SetResult.IsVisible && GuiHelper.IsPointInControl(p, this.bRetry))
                {
                    Reset();
                }
            }
        }
        #endregion
        #region Handlers
        /// <summary>
        /// Update language settings 
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event parameters</param>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // Called from the constructor and on every language change, so the labels always match
            // the current language.
            this.StartText.Text = GuiHelper.GetString("OK");
            this.RetryText.Text = GuiHelper.GetString("Retry");
            Header.Text = GuiHelper.GetString("TestTouchHeader1");
        }
        #endregion
        #region Actions
        /// <summary>
        /// Reset screen
        /// </summary>
        public void Reset()
        {
            // The result panel and targets are not touched here; they change only when TouchTest
            // next raises TestStateChanged and the handler redraws them.
            TouchTest.Instance.Reset();
            // The header is set directly because it is the one visual this method updates itself.
            Header.Visibility = Visibility.Visible;
        }

        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }
        #endregion

    }
}
