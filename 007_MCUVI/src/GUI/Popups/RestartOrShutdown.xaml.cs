/*
 * Shows a popup that either asks whether to restart or shut down, or tells the user that a restart
 * is needed, and acts when a touch is released. setMode stores the restart flag and the choice
 * mode, then refreshes the texts and the Abort visibility through HandleLanguageChanged. Reset
 * goes back to non-choice mode the same way. When a touch is released over a visible Ok, Release
 * asks MSRInterface to restart with the stored flag, shows PleaseWait, hides Ok and raises
 * DoShutdown.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Popups
{
    public partial class RestartOrShutdown : UserControl, IGuiDialog
    {
        /// <summary>
        /// When false, the header says a restart is needed and Abort is collapsed, so Ok is the
        /// only way out of the popup.
        /// </summary>
        private bool IsChoice;

        #region shutdown event interface
        public class EventArgsShutdown : EventArgs
        {
            public bool Restart;
            public EventArgsShutdown(bool restart)
            {
                this.Restart = restart;
            }
        }

        public event EventHandler<EventArgsShutdown> DoShutdown;
        #endregion

        public RestartOrShutdown()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passed unchanged to MSRInterface.Restart and to DoShutdown; it stays true until setMode
        /// changes it.
        /// </summary>
        private bool IsRestart = true;

        #region IGuiDialog interface
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            HeaderText1.Text = GuiHelper.GetString(IsChoice?"ShutdownQuestion":"RestartNeeded");
            OkText.Text = GuiHelper.GetString(IsChoice ? "Shutdown" : "Shutdown");

            Abort.Visibility = (IsChoice ? Visibility.Visible : Visibility.Collapsed);

            PleaseWait.Text = GuiHelper.GetString("PleaseWait");
            AbortText.Text = GuiHelper.GetString("Abort");
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, Ok) && Ok.Visibility == Visibility.Visible)
            {
                MSRInterface.GetInstance.Restart(IsRestart);

                PleaseWait.Visibility = Visibility.Visible;
                // While Ok is hidden, later releases on either Ok or Abort do nothing, so the
                // restart call and the event are not repeated.
                Ok.Visibility = Visibility.Hidden;
                if (DoShutdown != null)
                    DoShutdown(this, new EventArgsShutdown(IsRestart));
            }

            // Abort only works while Ok is still visible, that is, before a restart or shutdown
            // has been started.
            if (GuiHelper.IsPointInControl(p, Abort) && Ok.Visibility == Visibility.Visible)
                GuiState.TheInstance.GoBack();
        }

        public void setMode(bool restart, bool isChoice)
        {
            IsRestart = restart;
            IsChoice = isChoice;

            //required to reset or you might get the shutdown screen needlessly until you update the screen once.
            this.HandleLanguageChanged(this, new EventArgs());
        }

        public void Reset()
        {
            // IsRestart keeps its last value; only the choice mode and the texts are reset.
            IsChoice = false;
            HandleLanguageChanged(this, new EventArgs());
        }

        #region vestiges
        internal void KeyboardInput(Key key)
        {
        }
        void MCU_VI.GUI.IGuiDialog.KeyboardInput(Key key, bool isDown)
        {
        }
        public bool DoGUIBack()
        {
            return false;
        }
        #endregion
        #endregion
    }
}
