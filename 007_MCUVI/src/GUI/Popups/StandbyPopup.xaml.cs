namespace MCU_VI.GUI.Popups
{
    using MCU_VI.GUI.Common;
    using MCU_VI.Logic.Control;
    using MCU_VI.Logic.Service;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// PopUp window shown while the platform gets ready for standby
    /// </summary>
    public partial class StandbyPopup : UserControl, IGuiDialog
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StandbyPopup"/> class.
        /// </summary>
        public StandbyPopup()
        {
            this.InitializeComponent();

            // Subscribing here keeps both header texts in step with the current language for as
            // long as the popup exists.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Called once by hand so the headers are filled at construction instead of staying
            // empty until the first language change; the arguments are never read by the handler.
            this.HandleLanguageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Called when [back].
        /// </summary>
        /// <returns>false</returns>
        public bool DoGUIBack()
        {
            // Always false, whatever state the popup is in.
            return false;
        }

        /// <summary>
        /// External Keys are Changed
        /// </summary>
        /// <param name="er">Key States</param>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Handles the language changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // Both texts are looked up by key on every call, so each one always shows the string
            // for the current language.
            this.Header.Text = GuiHelper.GetString("GettingReadyStandby");
            this.Header1.Text = GuiHelper.GetString("GettingReadyStandby1");
        }

        /// <summary>
        /// Keyboards the input.
        /// THis comes from PC Keyboard
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="isDown">if set to <c>true</c> [is down].</param>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        /// <summary>
        /// Presses the specified p.
        /// </summary>
        /// <param name="p">A point to an absolute position on the data view window.</param>
        public void Press(Point p)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Realeases the specified p.
        /// </summary>
        /// <param name="p">A point to an absolute position on the data view window.</param>
        public void Release(Point p)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            throw new NotImplementedException();
        }
    }
}
