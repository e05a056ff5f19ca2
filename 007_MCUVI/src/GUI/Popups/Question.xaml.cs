/*
 * A yes/no popup control: SetTexts fills the header and button labels, and Release turns a pointer
 * release over the OK or Abort control into the Yes or No event. Keyboard, press, reset and
 * language hooks do nothing, and DoGUIBack returns false.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MCU_VI.GUI.Common;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaktionslogik für Question.xaml
    /// </summary>
    public partial class Question : UserControl , IGuiDialog
    {
        public Question()
        {
            InitializeComponent();
        }
        public void ExternalKeysChanged(MCU_VI.Logic.Control.KeyboardKeyChangedEventArgs er)
        { 
        }
        /// <summary>
        /// The yes label goes into DoneText and the no label into AbortText.
        /// </summary>
        public void SetTexts(string header, string yes, string no)
        {
            Header.Text = header;
            DoneText.Text = yes;
            AbortText.Text = no;
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
        }
        #region IGui methods 
        public void KeyboardInput(Key key, bool isDown = true) { }
        public event EventHandler Yes;
        public event EventHandler No;        
        public void Press(Point p) { }
        /// <summary>
        /// Hits are tested only on release. Both checks run, so a point inside both controls raises
        /// both events.
        /// </summary>
        public void Release(Point p)
        {

            if (GuiHelper.IsPointInControl(p, OK))
            {
                // The null check skips raising when no handler is subscribed.
                if (Yes != null)
                    Yes(this, new EventArgs());
            }
            if (GuiHelper.IsPointInControl(p, Abort))
            {
                if (No != null)
                    No(this, new EventArgs());
            }
        }
        public void Reset() {   }
        public bool DoGUIBack() { return false; }
        #endregion
    }
}
