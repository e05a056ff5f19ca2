namespace MCU_VI.GUI.Popups {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    
    
    /// <summary>
    /// Required popup on button clicked "shutdown".
    /// </summary>
    public sealed partial class Shutdown : System.Windows.Controls.UserControl, MCU_VI.GUI.IGuiDialog {
        
        /// <summary>
        /// Language is subscribed first and then applied once, so the texts are filled before the
        /// popup is first shown, without waiting for a language change.
        /// </summary>
        public Shutdown() {
            this.InitializeComponent();
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;
            this.HandleLanguageChanged(this, new System.EventArgs());
        }
        
        /// <summary>
        /// Called, when the back key is hit, then handle internal dialog levels.
        /// </summary>
        /// <returns>False if dialog is on base level.</returns>
        public bool DoGUIBack() {
            return false;
        }
        
        public void ExternalKeysChanged(MCU_VI.Logic.Control.KeyboardKeyChangedEventArgs er) {
            throw new System.NotImplementedException();
        }
        
        public void HandleLanguageChanged(object sender, System.EventArgs e) {
            this.HeaderText1.Text = MCU_VI.GUI.Common.GuiHelper.GetString("EmergencyOffActive");
            // This resets the header to the normal shutdown text, so a language change after
            // SetShutdownFailed replaces the failure message.
            this.HeaderText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("SystemShutdown");
            this.PleaseWait.Text = MCU_VI.GUI.Common.GuiHelper.GetString("PleaseWait");
        }
        
        /// <summary>
        /// Not implemented in this user control - no buttons are used.
        /// </summary>
        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true) {
        }
        
        /// <summary>
        /// Not implemented in this user control - no buttons are used.
        /// </summary>
        public void Press(System.Windows.Point p) {
            throw new System.NotImplementedException();
        }
        
        /// <summary>
        /// Not implemented in this user control - no buttons are used.
        /// </summary>
        public void Release(System.Windows.Point p) {
            throw new System.NotImplementedException();
        }
        
        /// <summary>
        /// Reset all GUI to a defined state.
        /// </summary>
        public void Reset() {
            // Only the emergency-off line is touched; the header text stays as last set by
            // SetShutdownFailed or a language change.
            this.HeaderText1.Visibility = System.Windows.Visibility.Visible;
        }
        
        /// <summary>
        /// Collapsed rather than Hidden, so the line takes no space and the other texts move up in
        /// the StackPanel.
        /// </summary>
        public void SetIsEmergencyOff(bool isEmergencyOff) {
            this.HeaderText1.Visibility = isEmergencyOff ? (System.Windows.Visibility.Visible) : (System.Windows.Visibility.Collapsed);
        }
        
        /// <summary>
        /// A failed shutdown is never shown together with the emergency-off line.
        /// </summary>
        public void SetShutdownFailed() {
            this.HeaderText1.Visibility = System.Windows.Visibility.Collapsed;
            this.HeaderText.Text = MCU_VI.GUI.Common.GuiHelper.GetString("ShutdownFailed");
        }
    }
}
