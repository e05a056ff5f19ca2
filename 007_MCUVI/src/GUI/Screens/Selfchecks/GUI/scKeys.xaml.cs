/*
 * Drives the on-screen key self-check. KeysTest.Instance steps through a fixed order of nine keys
 * and raises KeysChanged. Each event marks the previous key done with a check image and highlights
 * the next one in red. In this code only Reset starts KeysTest: it resets the test, draws the
 * initial state with Minus active, then calls Start. Drawing goes through two SetKeyActive
 * overloads, one for Border keys and one for Path keys, and each overload moves itself onto the UI
 * thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Selfcheck;

namespace MCU_VI.GUI.Screens.SelfChecks.GUI
{
    public partial class scKeys :  UserControl, IGuiDialog
    {
        #region constructor
        public scKeys()
        {
            InitializeComponent();
            
            //register on changes
            KeysTest.Instance.KeysChanged += Instance_KeysChanged;

            //register language handler
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Subscribes to key progress first, then fills the texts once for the current
            // language.
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        private void Instance_KeysChanged(object sender, EventArgs e)
        {
            // Each state marks the key before it as done (not active, check shown) and the key it
            // names as active; a state outside these cases changes nothing. For example, on Plus,
            // Minus gets its check and its white look back while Plus turns red at 0.3 opacity.
            switch (KeysTest.Instance.TestState)
            {
				//minus first
                case KeysTest.TestOrder.Minus:
                    SetKeyActive(this.dMinus, this.dMinusDone, true, false);
                    break;

				//plus second
                case KeysTest.TestOrder.Plus:
                    SetKeyActive(this.dMinus, this.dMinusDone, false, true);
                    SetKeyActive(this.dPlus, this.dPlusDone, true, false);
                    break;

				//menu third
                case KeysTest.TestOrder.Menu:
                    SetKeyActive(this.dPlus, this.dPlusDone, false, true);
                    
                    SetKeyActive(this.dMenu, this.dMenuDone, true,  false);
                    break;

				//start fourth
                case KeysTest.TestOrder.Start:
                    SetKeyActive(this.dMenu, this.dMenuDone, false, true);

                    SetKeyActive(this.dStart, this.dStartDone, true, false);
                    break;

				//pause fifth
				case KeysTest.TestOrder.Pause:
				    SetKeyActive(this.dStart, this.dStartDone, false, true);

				    // Pause uses the dPauseDown image as its check, where the other keys use their
				    // Done images.
				    SetKeyActive(this.dPause, this.dPauseDown, true, false);
				    break;

				//CoolDown sixth
				case KeysTest.TestOrder.CoolDown:
				    SetKeyActive(this.dPause, this.dPauseDown, false, true);

				    SetKeyActive(this.dCoolDown, this.dCoolDownDone, true, false);
				    break;

				//stop seventh
				case KeysTest.TestOrder.Stop:
				    SetKeyActive(this.dCoolDown, this.dCoolDownDone, false, true);

				    SetKeyActive(this.dStop, this.dStopDone, true, false);
					break;

				//down eight
				case KeysTest.TestOrder.Down:
				    SetKeyActive(this.dStop, this.dStopDone, false, true);

				    SetKeyActive(this.dDown, this.dDownDone, true, false);
				    break;

				//up ninth
				case KeysTest.TestOrder.Up:
				    SetKeyActive(this.dDown, this.dDownDone, false, true);

				    SetKeyActive(this.dUp, this.dUpDone, true, false);
				    break;
				
				//whenever we are finished seting done
                case KeysTest.TestOrder.WaitingForDone:
                    // No key follows Up, so WaitingForDone only marks Up as done.
                    SetKeyActive(this.dUp, this.dUpDone, false, true);
                    break;
            }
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
            Header.Text = GuiHelper.GetString("KeyTestHeader");
            Info.Text = GuiHelper.GetString("KeyTestInfo");
            TDone.Text = GuiHelper.GetString("Done");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            //noop
        }

        /// <summary>
        /// Sets the state of one key
        /// </summary>
        /// <param name="b">Button background</param>
        /// <param name="i">Imagefor the check</param>
        /// <param name="active">is the key the active key</param>
        /// <param name="done">is the key tested</param>
        private void SetKeyActive(Border b, Image i, bool active, bool done)
        {
            // The handler calls this on whatever thread KeysTest raised the event, so drawing is
            // re-posted to the dispatcher and this call returns; calls queued at equal priority
            // run in order, so earlier steps are drawn before later ones.
            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    SetKeyActive(b, i, active, done);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            // The check image is shown whenever done is set, whatever the value of active.
            i.Visibility = done ? Visibility.Visible : Visibility.Collapsed;
            // Only active with not done gives the dimmed red look (opacity 0.3, red background);
            // every other combination gives opacity 1 and white, as with active=false, done=true
            // for a finished key.
            b.Opacity = active ? done ? 1 : 0.3 : 1;
            b.Background = (active ? done ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White);
        }

        /// <summary>
        /// Sets the state of one key
        /// </summary>
        /// <param name="b">Path backgournd</param>
        /// <param name="i">Image for the check</param>
        /// <param name="active">is the key the active key</param>
        /// <param name="done">is the key tested</param>
        private void SetKeyActive(System.Windows.Shapes.Path b, Image i, bool active, bool done)
        {
            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    SetKeyActive(b, i, active, done);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            // Same mapping as the Border overload, applied to Fill because a Path has no
            // Background.
            i.Visibility = done ? Visibility.Visible : Visibility.Collapsed;
            b.Opacity = active ? done ? 1 : 0.3 : 1;
            b.Fill = (active ? done ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White);
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, this.Start))
            {
                // Reports a pass whenever the release falls on Start, without checking here how
                // far the key sequence got.
                KeysTest.Instance.SetTestResult(true);
            }
        }

        public void Reset()
        {
            //reset display
            KeysTest.Instance.Reset();

            // After the reset, redraws the starting state by hand: Minus active and every other
            // key neither active nor done, so no checks from an earlier run remain.
            this.SetKeyActive(this.dMinus, this.dMinusDone, true, false);
            this.SetKeyActive(this.dPlus, this.dPlusDone, false, false);
            this.SetKeyActive(this.dMenu, this.dMenuDone, false, false);
            this.SetKeyActive(this.dStart, this.dStartDone, false, false);
            this.SetKeyActive(this.dPause, this.dPauseDown, false, false);
            this.SetKeyActive(this.dCoolDown, this.dCoolDownDone, false, false);
            this.SetKeyActive(this.dStop, this.dStopDone, false, false);
            this.SetKeyActive(this.dDown, this.dDownDone, false, false);
            this.SetKeyActive(this.dUp, this.dUpDone, false, false);

            // Called only after the display is reset, so the run begins from the freshly drawn
            // starting state.
            KeysTest.Instance.Start();
        }
    }
}
