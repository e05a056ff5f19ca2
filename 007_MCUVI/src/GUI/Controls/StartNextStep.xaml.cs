/*
 * Asks the user to confirm going on to the next profile step: releasing on the Ok control moves
 * the running control to the next step and raises Done, and any other touch does nothing. NextStep
 * is a public field that no code here reads.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Controls;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Controls
{
    public partial class StartNextStep : UserControl, IGuiDialog
    {
        #region Attributes
        public BasicProfileStep NextStep;
        public event EventHandler Done;
        #endregion

        public StartNextStep()
        {
            InitializeComponent();

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        #region Language Management
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("StartNextStep");
        }
        #endregion

        #region IGuiDialog Members

        public void Press(System.Windows.Point p)
        {
        }

        public void Release(System.Windows.Point p)
        {
            if (GuiHelper.IsPointInControl(p,Ok))
            {
                // The step change is made before Done is raised, so Done handlers see the control
                // already on the next step.
                BasicControl.GetInstance.MoveToNextStep();

                if (Done != null)
                    Done(this, new EventArgs());
            }
        }

        public void Reset()
        {
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }

        #endregion
    }
}
