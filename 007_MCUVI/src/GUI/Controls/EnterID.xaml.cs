using MCU_VI.GUI.Common;
using MCU_VI.GUI.Popups;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.Treadmill;
using MCU_VI.Logic.Service;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for EnterID.xaml
    /// </summary>
    public partial class EnterID : UserControl, IGuiDialog
    {
        /// <summary>
        /// Occurs when [done].
        /// </summary>
        public event EventHandler Done;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnterID" /> class.
        /// </summary>
        public EnterID()
        {
            // The handler is subscribed to the shared language event so the header follows later
            // language changes.
            InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Called once here so the header is set before the first display, without waiting for
            // a language change.
            HandleLanguageChanged(this, EventArgs.Empty);
            MyBase.AbortInput += MyBase_AbortInput;
            MyBase.Apply += MyBase_Apply;
            MyBase.MinValue = 0;
            // Allows IDs of up to ten digits. That bound is above Int32.MaxValue, so the input
            // control has to carry a wider numeric type.
            MyBase.MaxValue = 9999999999;
            MyBase.PossibleRangeString = "";
        }

        /// <summary>
        /// Handles the AbortInput event of the MyBase control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void MyBase_AbortInput(object sender, EventArgs e)
        {
            // Aborting still calls SetExtRFID before closing, so the NFC side is set on both exits
            // and not only on Apply.
            NFC.Instance.SetExtRFID("");
            Done?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the Apply event of the MyBase control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void MyBase_Apply(object sender, EventArgs e)
        {
            // The typed number is handed to the NFC layer in place of a card read. It is set
            // before Done so handlers of Done already see it.
            NFC.Instance.SetExtRFID(MyBase.CurrentValue.Value.ToString());
            Done?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the gui back.
        /// </summary>
        /// <returns></returns>
        public bool DoGUIBack()
        {
            return false;
        }

        /// <summary>
        /// Externals the keys changed.
        /// </summary>
        /// <param name="er">The <see cref="KeyboardKeyChangedEventArgs"/> instance containing the event data.</param>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Handles the language changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            MyBase.HeaderString = GuiHelper.GetString("EnterLoginId");
            MyBase.UnitString = "";
        }

        /// <summary>
        /// Keyboards the input.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="isDown">if set to <c>true</c> [is down].</param>
        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
            // All key, touch and reset input is forwarded to MyBase, which raises Apply or
            // AbortInput; this dialog only reacts to those two events.
            MyBase.KeyboardInput(key, isDown);
        }

        /// <summary>
        /// Presses the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        public void Press(Point p)
        {
            MyBase.Press(p);
        }

        /// <summary>
        /// Releases the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        public void Release(Point p)
        {
            MyBase.Release(p);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            MyBase.Reset();
        }
    }
}
