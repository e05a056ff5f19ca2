using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Asks the user whether an external interface may take control of the device. The answer is
    /// handed to ProtocolManagement for the interface given with SetDetails.
    /// </summary>
    public partial class AllowExternalControl : UserControl, IGuiDialog
    {
        public event EventHandler Done;

        private ProtocolBase CurrentInterface;

        public AllowExternalControl()
        {
            InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called off the UI thread by the protocol that asks for control.
        /// </summary>
        public void SetDetails(ProtocolBase externalInterface, string message)
        {
            // Stored at once on the calling thread. Only the texts wait for the dispatcher, so an
            // answer given before they show still goes to this interface.
            CurrentInterface = externalInterface;
            Dispatcher.InvokeAsync(() =>
            {
                InterfaceName.Text = externalInterface.ExternalProtocol.ToString();
                // A null message shows as empty text.
                MessageText.Text = message ?? "";
            });
        }

        private void Answer(RequestControlState state)
        {
            // Without SetDetails nothing is forwarded, but Done still fires, so the dialog closes.
            if (CurrentInterface != null)
            {
                ProtocolManagement.Instance.SetExternalControlAllowed(CurrentInterface.Id, state, true);
            }
            Done?.Invoke(this, EventArgs.Empty);
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // Only the release decides. A release outside both buttons leaves the dialog open.
            if (GuiHelper.IsPointInControl(p, Allow))
            {
                Answer(RequestControlState.Allowed);
            }
            else if (GuiHelper.IsPointInControl(p, Deny))
            {
                Answer(RequestControlState.NotAllowed);
            }
        }

        /// <summary>
        /// The stop key of the device denies the request.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            foreach (KeyboardKeyChangedEventArgs.KeyEvent keyEvent in er.ChangedKeys)
            {
                if (keyEvent.Key == KeyboardKey.Stop && keyEvent.IsDown)
                {
                    // Answer runs on the dispatcher thread, as a tap does. The return after the
                    // first stop press makes one key event answer only once.
                    Dispatcher.InvokeAsync(() => Answer(RequestControlState.NotAllowed));
                    return;
                }
            }
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("ExternalControlRequest");
            AllowText.Text = GuiHelper.GetString("Allow");
            DenyText.Text = GuiHelper.GetString("Deny");
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void Reset()
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
