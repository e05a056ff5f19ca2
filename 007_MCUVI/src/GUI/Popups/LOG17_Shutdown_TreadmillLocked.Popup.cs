namespace MCU_VI.GUI.Popups {
    using MCU_VI.GUI.Common;
    using MCU_VI.GUI.Controls;
    using MCU_VI.Logic.Control;
    using MCU_VI.Logic.Service;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    
    
    /// <summary>
    /// Build to the treadmill lock and to enable, if necessary, the unlocking.
    /// </summary>
    public sealed partial class TreadmillLocked : System.Windows.Controls.UserControl, MCU_VI.GUI.IGuiDialog {

        /// <summary>
        /// The texts are applied once here so they are filled before the first language change.
        /// </summary>
        public TreadmillLocked() {
            this.InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;
            this.HandleLanguageChanged(this, new System.EventArgs());
        }
        
        /// <summary>
        /// On button unlock pin code pressed.
        /// </summary>
        public event System.EventHandler EnterPinCode;
        
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er) {
            throw new System.NotImplementedException();
        }
        
        public void HandleLanguageChanged(object sender, System.EventArgs e) {
            this.HeaderText1.Text = GuiHelper.GetString("TreadmillLocked");
            this.tUnlock.Text = GuiHelper.GetString("Unlock");
            this.WrongPin.Text = GuiHelper.GetString("WrongPin");
        }
        
        public void Press(System.Windows.Point p) {
        }
        
        /// <summary>
        /// Seting the status bar after unlock pc code pressed and evaluated.
        /// </summary>
        public void SetInvalid() {
            // The wrong-PIN line stays visible until Reset hides it again.
            this.WrongPin.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Only the release inside the unlock label starts the unlock; Press does nothing.
        /// </summary>
        public void Release(System.Windows.Point p) {
            // Touch-Screen Mode.
            if (GuiHelper.IsPointInControl(p, this.Unlock, false)) {
                // The PIN is not handled here; a wrong entry is shown by calling SetInvalid.
                this.EnterPinCode(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Reset all GUI to a defined state.
        /// </summary>
        public void Reset() {
            // Hides the wrong-PIN message so the next attempt starts without it.
            this.WrongPin.Visibility = Visibility.Collapsed;
        }
        
        internal void KeyboardInput(Key key) {
            // not used currently
        }
        
        /// <summary>
        /// Explicit implementation, reachable only through IGuiDialog; the internal overload serves
        /// callers in this assembly.
        /// </summary>
        void MCU_VI.GUI.IGuiDialog.KeyboardInput(System.Windows.Input.Key key, bool isDown) {
            // not used currently
        }
        
        /// <summary>
        /// Called, when the back key is hit, then handle internal dialog levels.
        /// </summary>
        /// <returns>False if dialog is on base level.</returns>
        public bool DoGUIBack() {
            return false;
        }
    }
}
