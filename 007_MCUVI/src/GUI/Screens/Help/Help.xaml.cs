/*
 * Shows help content in MyViewer as a touch-driven screen that closes through its Done button. The
 * constructor subscribes to language, GUI-state and popup events on shared singletons, and a
 * language change reloads the viewer. Release hit-tests the Done control and raises ViewDone for
 * the owner. Browser navigation is cancelled, and JumpToSafety and Reset are passed straight to
 * the viewer.
 */
namespace MCU_VI.GUI.Screens.Help
{
    using MCU_VI.GUI.Common;
    using MCU_VI.Logic.Control;
    using MCU_VI.Logic.Service;
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public sealed partial class Help : UserControl, IGuiDialog
    {
        bool ScreenSaverIsVisible = false;

        public event EventHandler ViewDone;

        public Help()
        {
            this.InitializeComponent();
            // With this subscription each language switch calls LoadHelp, so the help text follows
            // the selected language.
            DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;
            GuiState.TheInstance.GuiStateChanged += new EventHandler<GuiStateChangedEventArgs>(this.TheInstance_GuiStateChanged);
            GuiState.TheInstance.ActivePopupChanged += new EventHandler<ActivePopupChangedEventArgs>(this.TheInstance_ActivePopupChanged);
        }

        void TheInstance_ActivePopupChanged(object sender, ActivePopupChangedEventArgs e)
        {
        }

        internal void SetScreenSaverVisible(bool visible)
        {
            // The flag is stored before the state handler is replayed with GuiState's current old
            // and new states, so that handler sees the new value.
            ScreenSaverIsVisible = visible;

            // Update background.
            this.TheInstance_GuiStateChanged(this, new GuiStateChangedEventArgs(GuiState.TheInstance.OldState, GuiState.TheInstance.CurrentState));
        }

        void TheInstance_GuiStateChanged(object sender, GuiStateChangedEventArgs e)
        {
            // GuiState events may be raised on another thread, so the handler re-queues itself on
            // the control's dispatcher and returns; its body then runs only on the UI thread.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() => { this.TheInstance_GuiStateChanged(sender, e); }, DispatcherPriority.Normal);
                return;
            }
        }

        private void MyBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Every navigation request is cancelled, so following a link cannot move the browser
            // to other content.
            e.Cancel = true;
        }

        public void LoadHelp()
        {
            this.MyViewer.Load();

        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            LoadHelp();
        }
        
        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // A release counts only when it falls inside Done and Done is visible.
            if (GuiHelper.IsPointInControl(p, this.Done, false) && this.Done.IsVisible)
            {
                // With no subscriber the release is ignored.
                if (this.ViewDone != null)
                {
                    this.ViewDone(this, new EventArgs());
                }
                    
            }        
               
        }

        public void JumpToSafety()
        {
            this.MyViewer.JumpToSafety();

        }

        public void MyFocus()
        {

        }

        public void Reset()
        {
            this.MyViewer.Reset();

        }

#region [Key handling]

        internal void KeyboardInput(Key key)
        {
        }

        // The implementation of the IGuiDialog interface.
        void IGuiDialog.KeyboardInput(Key key, bool isDown = true)
        {
            
        }

        /// <summary>
        /// Immediate handling of the GUI "back" button.
        /// </summary>
        public bool DoGUIBack()
        {
            // The back press is reported as not handled by this screen.
            return false;
        }
    }
#endregion 
}
