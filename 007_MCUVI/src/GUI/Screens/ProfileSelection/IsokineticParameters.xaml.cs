/*
 * Dialog control that lets the user set a target RPM for an isokinetic profile and then start or
 * abort. Touch input arrives as points through Press and Release, which hit-test the RPM control
 * and the two buttons; only Release raises the Start or Abort events. Texts are set at
 * construction and refreshed whenever the shared display options report a language change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Control;
using MCU_VI.GUI.Common;

namespace MCU_VI.GUI.Screens.ProfileSelection
{
    public partial class IsokineticParameters : UserControl, IGuiDialog
    {
        public int IsoRPMSetting
        {
            get { return ((int)TargetRPM.CurrentValue); }
        }

        public event EventHandler Abort;
        public event EventHandler Start;

        public IsokineticParameters()
        {
            InitializeComponent();
            Reset();

            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(HandleLanguageChanged);
            // The handler runs once here because the subscription only covers later language
            // changes.
            this.HandleLanguageChanged(this, new EventArgs());
        }

        public void Press(System.Windows.Point p)
        {
            if (GuiHelper.IsPointInControl(p, TargetRPM, false)) TargetRPM.Press(p);
        }
        public void Release(System.Windows.Point p)
        {
            // Tests run in order, so the RPM control wins any overlap; Abort fires only while its
            // button is visible, Start regardless.
            if (GuiHelper.IsPointInControl(p, TargetRPM, false)) TargetRPM.Release(p);
            else if (GuiHelper.IsPointInControl(p, bStart, false)) Start?.Invoke(this, new EventArgs());
            else if ((GuiHelper.IsPointInControl(p, bAbort, false)) && bAbort.IsVisible) Abort?.Invoke(this, new EventArgs());
        }

        public void Reset()
        {
            this.tAbort.Text = GuiHelper.GetString("Abort");
        }
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {

        }
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("IsoStartHeader");
            TargetRPM.SetHeaderValue(false, GuiHelper.GetString("TargetRPM"), "RPM", 80, 1, 1, 140);
        }
        public void KeyboardInput(Key key, bool isDown = true)
        {

        }

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
