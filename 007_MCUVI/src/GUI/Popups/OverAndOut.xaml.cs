/*
 * Shows an error screen with a stack trace, a password field that leads to the Windows login, and
 * a button that copies the logs to the selected USB stick. The copy runs in two stages: DoCopyLog
 * awaits the start of the copy and shows either failure or a wait text, and the logger's
 * CopyLogsDone event later sets the final result. IsCopyEnabled is shared between both stages and
 * blocks further copies until one of them ends.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Screens.OptionSettings;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaction logic for OverAndOut.xaml
    /// </summary>
    public partial class OverAndOut : UserControl, IGuiDialog
    {

        /// <summary>
        /// False from the start of a copy until a failure or the done event, so repeated taps do
        /// not start overlapping copies.
        /// </summary>
        private bool IsCopyEnabled = true;
        public OverAndOut()
        {
            InitializeComponent();
            EnterPassword.HideAbort();
            EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.ExitToWindows, "");
            EnterPassword.Apply += EnterPassword_Apply;
            HandleLanguageChanged(this, new EventArgs());
        }

        private void Instance_CopyLogsDone(object sender, EventArgsCopyLog e)
        {
            // The logger's event may arrive off the UI thread, so the text and flag are set
            // through the dispatcher.
            Dispatcher.Invoke(() =>
            {
                // Success needs at least one successful target and at least one non-empty file
                // path. The paths are not matched to the flags, so a remote success with only a
                // local path still counts.
                CopyLogText.Text = (e.SuccessLocal || e.SuccessRemote) && (e.FileLocationLocal != "" || e.FileLocationRemote != "") ? GuiHelper.GetString("Success") : GuiHelper.GetString("Failure");
                IsCopyEnabled = true;
            });
        }

        private void EnterPassword_Apply(object sender, EventArgs e)
        {
           GuiHelper.GoToWindowLogin();
        }
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("OverandOut");
            EnterPassword.SetPasswordMode(OptionsManagement.PasswortMode.ExitToWindows, "");
            CopyLogText.Text = GuiHelper.GetString("CopyLog");
            StackNote.Text = GuiHelper.GetString("PleaseRestartErrorNote");
        }

        public void SetStackTrace(string s)
        {
            StackTrace.Text = s;
            // Copy results reach this screen only once a stack trace is set, and each call adds
            // one more handler.
            Logger.Instance.CopyLogsDone += Instance_CopyLogsDone;
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            EnterPassword.KeyboardInput(key);
        }

        public void Press(Point p)
        {
            if (GuiHelper.IsPointInControl(p, EnterPassword,true))
            {
                EnterPassword.Press(p);
            }
        }
        public void Release(Point p)
        {
            // The copy button is checked first and returns, so a release there never also reaches
            // the password field.
            if (GuiHelper.IsPointInControl(p, CopyLog) && IsCopyEnabled)
            {
                DoCopyLog();
                return;
            }
            if (GuiHelper.IsPointInControl(p, EnterPassword,true))
            {
                EnterPassword.Release(p);
            }
        }

        public void Reset()
        {
        }

        private async void DoCopyLog()
        {
            try
            {
                IsCopyEnabled = false;
                var result = await Logger.Instance.StartCopyToUSB(CommonFunctions.SelectedUSBStick);
                if (!result)
                {
                    CopyLogText.Text = GuiHelper.GetString("Failure");
                    IsCopyEnabled = true;
                }
                else
                {
                    // A true result only means the copy has started; the flag stays false until
                    // Instance_CopyLogsDone sets the final text.
                    CopyLogText.Text = GuiHelper.GetString("PleaseWait");                
                }              
            }
            catch (Exception)
            {
                CopyLogText.Text = GuiHelper.GetString("Failure");
                IsCopyEnabled = true;
            }
        }

        public bool DoGUIBack()
        {
            // Returns false and raises nothing, so back navigation does not leave this screen.
            return false;
        }
    }
}
