using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Asks the user whether the device's own perturbations may run, and sets the perturbation
    /// state of the internal perturbation accordingly.
    /// </summary>
    public partial class AllowPerturbation : UserControl, IGuiDialog
    {
        public event EventHandler Done;

        public AllowPerturbation()
        {
            InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        private void Answer(Perturbation.PerturbationStateEnum state)
        {
            // The answer always applies to the internal perturbation. Done fires after the state
            // is set, so its handlers see the new state.
            Perturbation.Instance.SetPerturbationState(state, Perturbation.InternalPerturbationIndex, false);
            Done?.Invoke(this, EventArgs.Empty);
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // Press does nothing, so only the point of release counts. A release outside both
            // buttons leaves the dialog open.
            if (GuiHelper.IsPointInControl(p, Allow))
            {
                Answer(Perturbation.PerturbationStateEnum.Allowed);
            }
            else if (GuiHelper.IsPointInControl(p, Deny))
            {
                Answer(Perturbation.PerturbationStateEnum.NotAllowed);
            }
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Header.Text = GuiHelper.GetString("Warning");
            QuestionText.Text = GuiHelper.GetString("AllowPerturbation");
            AllowText.Text = GuiHelper.GetString("Allow");
            DenyText.Text = GuiHelper.GetString("Deny");
        }

        /// <summary>
        /// The device keys have no effect on this dialog. Only a tap answers it.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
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
