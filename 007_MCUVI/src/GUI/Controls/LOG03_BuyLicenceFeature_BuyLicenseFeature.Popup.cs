/*
 * A popup control that shows a localized warning text and a caller-supplied header, refreshing the
 * warning whenever the display language changes.
 */
namespace MCU_VI.GUI.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using MCU_VI.GUI.Common;
    
    /// <summary>
    /// 
    /// The warningText is displayed
    /// 
    /// </summary>
    public partial class BuyLicenseFeature : System.Windows.Controls.UserControl, IGuiDialog {
        public BuyLicenseFeature() {
            InitializeComponent();
            MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged +=
                HandleLanguageChanged;
            // Called once directly so the warning is filled at construction, since the
            // subscription only covers later changes.
            HandleLanguageChanged(this, EventArgs.Empty);
        }
        public bool DoGUIBack() {
            throw new System.NotImplementedException();
        }

        public void ExternalKeysChanged(MCU_VI.Logic.Control.KeyboardKeyChangedEventArgs er) {
            throw new System.NotImplementedException();
        }

        public void HandleLanguageChanged(object sender, EventArgs e) {
            // Only the warning body is localized here; the header comes from SetTitle, so a
            // language change leaves it unchanged.
            Warning.Text = GuiHelper.GetString("UpgradeIsNotInstalled");
        }

        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true) {
            throw new System.NotImplementedException();
        }

        public void Press(System.Windows.Point p) {
            throw new System.NotImplementedException();
        }

        public void Release(System.Windows.Point p) {
            throw new System.NotImplementedException();
        }

        public void Reset() {
        }
        public void SetTitle(string title) {
            // Queued on the control's dispatcher, so callers on any thread can set the header; it
            // updates after this method returns.
            Dispatcher.InvokeAsync(() => {
                WarningHeader.Text = title;
            });
        }
    }
}
