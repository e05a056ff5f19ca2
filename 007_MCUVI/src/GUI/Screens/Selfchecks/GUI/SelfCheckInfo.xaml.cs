/*
 * Shows a header and info text as a touch dialog and raises Done when a touch is released over the
 * Start control. Its OK label follows the display language.
 */
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MCU_VI.Logic.Control;

namespace MCU_VI.GUI.Screens.SelfChecks.GUI
{
    /// <summary>
    /// Interaction logic for SelfCheckInfo.xaml
    /// </summary>
    public partial class SelfCheckInfo : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised only from Release.
        /// </summary>
        public event EventHandler Done;

        public SelfCheckInfo()
        {
            InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Called once directly so the label is localized before any language change arrives.
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        public void Press(Point p)
        { }

        public void SetTexts(string header, string content)
        {
            this.Header.Text = header;
            this.Info.Text = content;
        }

        public void Release(Point p)
        {
            // Only the release position is checked, and Press does nothing, so a touch that began
            // elsewhere still counts.
            if (GuiHelper.IsPointInControl(p, Start, false))
            {
                Done?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Reset()
        { }

        public bool DoGUIBack()
        {
            return false;
        }

        public void KeyboardInput(Key key, bool isDown = true)
        { }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        { }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // Only this label is localized here. SetTexts shows header and content as given.
            tOK.Text = GuiHelper.GetString("OK");
        }
    }
}
