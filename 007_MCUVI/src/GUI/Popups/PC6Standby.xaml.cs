using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic for PC6Standby.xaml
    /// </summary>
    public partial class PC6Standby : UserControl, IGuiDialog
    {
        /// <summary>
        /// constructor
        /// </summary>
        public PC6Standby()
        {
            InitializeComponent();
            
            // Hidden rather than Collapsed keeps the notice's layout space, so the centred stack
            // does not shift when it appears.
            Failed.Visibility = Visibility.Hidden;

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Fill the texts now so they are set before any LanguageChanged event arrives.
            HandleLanguageChanged(this, new EventArgs());

        }

        /// <summary>
        /// Back button handler
        /// </summary>
        /// <returns></returns>
        public bool DoGUIBack()
        {
            return false;
        }

        /// <summary>
        /// External key changed event handler.
        /// Only called if device supports external keyboard
        /// </summary>
        /// <param name="er"></param>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Called when language is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("DeviceInStandby");
            WakeupText.Text = GuiHelper.GetString("Wakeup");
        }

        /// <summary>
        /// called on press event
        /// </summary>
        /// <param name="p"></param>
        public void Press(System.Windows.Point p)
        {
        }

        /// <summary>
        /// On screen touch released handling
        /// </summary>
        /// <param name="p"></param>
        public void Release(System.Windows.Point p)
        {
            // Wake-up is triggered only on touch release; Press does nothing.
            if (GuiHelper.IsPointInControl(p, Wakeup, true))
            {
                try
                {
                    MSRInterface.GetInstance.WakeUp(false);
                }
                catch (XDOP.Core.Exception.XDOPException ex)
                {
                    // Only these two error codes show the failure notice. Any other XDOPException
                    // is caught and dropped with no visible change, and other exception types
                    // reach the caller.
                    if(ex.ErrorCode.Code == 0x25e || ex.ErrorCode.Code == 0x25f)
                    {
                        // Once shown, the notice stays until Reset runs; a later successful
                        // wake-up does not hide it.
                        Failed.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// reset the controls
        /// </summary>
        public void Reset()
        {
            Failed.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Keyboard input handling
        /// </summary>
        /// <param name="key"></param>
        internal void KeyboardInput(Key key)
        {
        }

        /// <summary>
        /// Keyboard input handling
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDown"></param>
        void IGuiDialog.KeyboardInput(Key key, bool isDown)
        {
        }
    }
}
