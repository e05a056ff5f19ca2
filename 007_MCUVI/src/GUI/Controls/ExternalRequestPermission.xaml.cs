/*
 * Asks the operator whether an external controller may keep the permissions it requested, and
 * stores the answer. SetRequestedPermissions keeps the permission list and fills the dialog texts.
 * Release then marks every entry allowed or not allowed, depending on which button contains the
 * point. It passes the list to ProtocolManagement under the first entry's IP, saves, and raises
 * Done. SetRequestedPermissions must run before Release with a non-empty list, or Release throws.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Communication;
using static MCU_VI.Logic.Communication.ProtocolManagement;
using MCU_VI.Logic.Control;
using MCU_VI.Properties;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaktionslogik für ExternalRequestPermission.xaml
    /// </summary>
    public partial class ExternalRequestPermission : UserControl, IGuiDialog
    {
        public event EventHandler Done;
        /// <summary>
        /// Holds the same list objects the caller passed in, so Release changes the caller's
        /// entries in place before handing them on.
        /// </summary>
        List<ExtendedRemoteServicePermissions> CurrentPermissions;

        public ExternalRequestPermission()
        {
            InitializeComponent();
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
          
        }

        public void SetRequestedPermissions(String name, List<ExtendedRemoteServicePermissions> permissions) {
            this.CurrentPermissions = permissions;
            // The text updates are queued on the UI dispatcher, so this method may be called from
            // a non-UI thread and returns before the texts change.
            Dispatcher.InvokeAsync(() =>
            {
                        tbHeaderText.Text = "Die externe Steuerung (" + name + ") fordert folgende Rechte an:";
                        tbQuestion.Text = "Die Erlaubnis kann jederzeit im Schnittstellenmenü wieder entzogen werden."+
                            System.Environment.NewLine+ System.Environment.NewLine + "Soll dies dauerhaft erlaubt werden?";
                        // Clearing first keeps repeated calls from piling up lines; only the
                        // ImageAndText flag adds a line, so other flags leave no visible entry.
                        tbRights.Text = "";
                        foreach (ExtendedRemoteServicePermissions e in permissions)
                        {
                            if (e.Flag == ExtendedRemoteServicePermissionsFlag.ImageAndText)
                            {
                                tbRights.Text += "Bilder und Texte senden" + System.Environment.NewLine;
                            }
                        }
                    });
        }

        public void Press(Point p)
        {
           
        }

        public void Release(Point p)
        {
            // Abort is tested before start; a release outside both buttons changes nothing and
            // does not raise Done.
            if (GuiHelper.IsPointInControl(p, bAbort, false))
            {
                foreach (ExtendedRemoteServicePermissions e in CurrentPermissions) {
                    e.FlagValue= ExtendedRemoteServicePermissionsFlagValue.NotAllowed;
                 }
                  
                // The IP of the first entry keys the whole list, so all entries are treated as
                // coming from one controller.
                ProtocolManagement.Instance.SetNewExtendRemotePermissions(CurrentPermissions[0].IP, CurrentPermissions);
                ProtocolManagement.Instance.Save();
                Done?.Invoke(this, new EventArgs());
            }
            else if (GuiHelper.IsPointInControl(p, bStart, false))
            {
                foreach (ExtendedRemoteServicePermissions e in CurrentPermissions)
                {
                    e.FlagValue = ExtendedRemoteServicePermissionsFlagValue.Allowed;
                }

                ProtocolManagement.Instance.SetNewExtendRemotePermissions(CurrentPermissions[0].IP, CurrentPermissions);
                ProtocolManagement.Instance.Save();
                Done?.Invoke(this, new EventArgs());

            }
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
