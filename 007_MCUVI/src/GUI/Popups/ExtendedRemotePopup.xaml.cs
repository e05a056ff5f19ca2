/*
 * Shows an external message or image in a popup that can close itself after a countdown. Each
 * SetExtendedRemotePopup overload fills the header, image and text on the UI thread and starts or
 * stops a one-second timer. The timer callback counts the remaining seconds down in the OK label
 * and raises Hide when the count reaches zero. The Done button raises Hide at any time.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic for ExtendedRemotePopup.xaml
    /// </summary>
    public partial class ExtendedRemotePopup : UserControl, IGuiDialog
    {
        #region Construction
        public ExtendedRemotePopup()
        {
            InitializeComponent();

            // Created stopped, with due time and period of -1; SetExtendedRemotePopup starts it
            // only when a countdown is wanted.
            MyExtendedRemotePopupTimer = new Timer(MyExtendedRemoteTimerCallback, null, -1, -1);
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, EventArgs.Empty);
        }
        #endregion
        #region IGuiDialog
        public event EventHandler Hide;
        #endregion
        #region callback
        Timer MyExtendedRemotePopupTimer;
        /// <summary>
        /// Seconds left before the popup hides itself; set on the UI thread and counted down on the
        /// timer thread.
        /// </summary>
        uint MyExtendedRemotePopupTimerTime;
        /// <summary>
        /// Runs on a timer thread once per second, so every UI change goes through
        /// Dispatcher.Invoke. With 3 seconds the label shows OK (3), the ticks show OK (2) and OK
        /// (1), and the third tick reaches zero, stops the timer and raises Hide.
        /// </summary>
        private void MyExtendedRemoteTimerCallback(object o)
        {
            try
            {
                MyExtendedRemotePopupTimerTime--;
                // The count is unsigned, so this test only fires at exactly zero.
                if (MyExtendedRemotePopupTimerTime <= 0)
                {
                    MyExtendedRemotePopupTimer.Change(-1, -1);
                    this.Dispatcher.Invoke(() =>
                    {
                        Hide?.Invoke(this, EventArgs.Empty);
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.tScan.Text = "OK (" + MyExtendedRemotePopupTimerTime.ToString() + ")";
                    });
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region functions
        /// <summary>
        /// Shows an image with an optional source name in the header; secsToShow of 0 leaves the
        /// popup open until the Done button is pressed.
        /// </summary>
        public void SetExtendedRemotePopup(string extSourceName, ImageSource source, uint secsToShow, bool ToSlowMessage = false)
        {
            // While ClockGenerator's ShowToSlowPopup is set, only calls with ToSlowMessage true
            // get through and all others are dropped.
            if (ClockGenerator.GetInstance.ShowToSlowPopup && !ToSlowMessage)
            {
                return;
            }
            // Calls from other threads re-enter this method on the UI thread and wait for it to
            // finish.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(() =>
                {
                    SetExtendedRemotePopup(extSourceName, source, secsToShow, ToSlowMessage);
                });
                return;
            }
            // A non-empty name is shown in brackets, so Remote becomes (Remote); an empty name
            // leaves the header blank.
            this.ExternMessageOrImageHeaderName.Text = (extSourceName.Length > 0) ? ("(" + extSourceName + ")") : "";
            this.ExtendedRemotePopupImage.Source = source;
            this.ExtendedRemotePopupText.Text = "";
            MyExtendedRemotePopupTimerTime = secsToShow;
            // A positive count starts the timer with its first tick one second from now and shows
            // the starting count, such as OK (5); zero stops any running countdown and shows plain
            // OK.
            if (secsToShow > 0)
            {
                MyExtendedRemotePopupTimer.Change(1000, 1000);
                this.tScan.Text = "OK (" + MyExtendedRemotePopupTimerTime.ToString() + ")";
            }
            else
            {
                MyExtendedRemotePopupTimer.Change(-1, -1);
                this.tScan.Text = "OK";
            }
        }

        /// <summary>
        /// Same as the image overload, but shows the text and clears the image.
        /// </summary>
        public void SetExtendedRemotePopup(string extSourceName, string text, uint secsToShow, bool ToSlowMessage = false)
        {
            if (ClockGenerator.GetInstance.ShowToSlowPopup && !ToSlowMessage)
            {
                return;
            }
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(() =>
                {
                    SetExtendedRemotePopup(extSourceName, text, secsToShow, ToSlowMessage);
                });
                return;
            }
            this.ExternMessageOrImageHeaderName.Text = (extSourceName.Length > 0) ? ("(" + extSourceName + ")") : "";
            this.ExtendedRemotePopupImage.Source = null;
            this.ExtendedRemotePopupText.Text = text;
            MyExtendedRemotePopupTimerTime = secsToShow;
            if (secsToShow > 0)
            {
                MyExtendedRemotePopupTimer.Change(1000, 1000);
                this.tScan.Text = "OK (" + MyExtendedRemotePopupTimerTime.ToString() + ")";
            }
            else
            {
                MyExtendedRemotePopupTimer.Change(-1, -1);
                this.tScan.Text = "OK";
            }
        }
        #endregion
        #region Event definitions
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.ExternMessageOrImageHeader.Text = GuiHelper.GetString("ExternMessageOrImage");
        }

        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
        }

        public void Press(Point p)
        {
        }

        /// <summary>
        /// The Done button raises Hide, whether or not a countdown is running.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, this.ExtendedRemotePopupDone, false))
            {
                Hide?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Reset()
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }
        #endregion
    }
}
