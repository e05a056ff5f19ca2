/*
 * Turns input on a numeric pad into string key events raised through NewInputKey, for both
 * keyboard keys and touch or pointer releases. KeyboardInput maps a key to a character through
 * GuiHelper, while Release hit-tests the point against the pad's buttons. The constructor
 * subscribes to language changes and applies them once at once, so the decimal separator label and
 * the clear caption follow the current display options. Press, Reset and ExternalKeysChanged do
 * nothing.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for NumPad.xaml
    /// </summary>
    public partial class NumPad : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised by both KeyboardInput and Release; the null-conditional invoke means nothing
        /// happens when no handler is attached.
        /// </summary>
        public event EventHandler<EventArgsKey> NewInputKey;

        public class EventArgsKey : EventArgs
        {
            public EventArgsKey(string key) { Key = key; }
            public string Key;
        }
        public NumPad()
        {
            InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Calling the handler directly sets the labels before the first language change ever
            // fires.
            HandleLanguageChanged(this, new EventArgs());
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            // Only the label follows the culture's separator; pressing bC still sends "." in
            // Release.
            tbc.Text = DisplayOptionsManagement.GetInstance.CurrentNumberIfo.NumberDecimalSeparator;
            tClear.Text = GuiHelper.GetString("Clear");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            // The isDown flag is ignored, and an empty result is dropped so unmapped keys raise no
            // event.
            string taste = GuiHelper.GetInputChar(key, false);
            if (taste != "")
                NewInputKey?.Invoke(this, new EventArgsKey(taste));
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // Buttons are tested in this order and the first one containing p wins; a point
            // outside all of them raises nothing.
            if (GuiHelper.IsPointInControl(p, b1, false))
                NewInputKey?.Invoke(this, new EventArgsKey("1"));
            else if (GuiHelper.IsPointInControl(p, b2, false))
                NewInputKey?.Invoke(this, new EventArgsKey("2"));
            else if (GuiHelper.IsPointInControl(p, b3, false))
                NewInputKey?.Invoke(this, new EventArgsKey("3"));
            else if (GuiHelper.IsPointInControl(p, b4, false))
                NewInputKey?.Invoke(this, new EventArgsKey("4"));
            else if (GuiHelper.IsPointInControl(p, b5, false))
                NewInputKey?.Invoke(this, new EventArgsKey("5"));
            else if (GuiHelper.IsPointInControl(p, b6, false))
                NewInputKey?.Invoke(this, new EventArgsKey("6"));
            else if (GuiHelper.IsPointInControl(p, b7, false))
                NewInputKey?.Invoke(this, new EventArgsKey("7"));
            else if (GuiHelper.IsPointInControl(p, b8, false))
                NewInputKey?.Invoke(this, new EventArgsKey("8"));
            else if (GuiHelper.IsPointInControl(p, b9, false))
                NewInputKey?.Invoke(this, new EventArgsKey("9"));
            else if (GuiHelper.IsPointInControl(p, b0, false))
                NewInputKey?.Invoke(this, new EventArgsKey("0"));
            else if (GuiHelper.IsPointInControl(p, bClear, false))
                NewInputKey?.Invoke(this, new EventArgsKey("bbs"));
            else if (GuiHelper.IsPointInControl(p, bC, false))
                NewInputKey?.Invoke(this, new EventArgsKey("."));
            else if (GuiHelper.IsPointInControl(p, bM, false))
                NewInputKey?.Invoke(this, new EventArgsKey("pm"));
        }

        public void Reset()
        {
        }

        public bool DoGUIBack()
        {
            // Always returns false without changing any state.
            return false;
        }
    }
}
