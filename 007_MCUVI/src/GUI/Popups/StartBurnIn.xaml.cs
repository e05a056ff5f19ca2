/*
 * Shows a burn-in start popup with a time scale and start and cancel buttons, all driven by press
 * and release points passed in by the host rather than by mouse events. A press is forwarded only
 * to the scale. A release is forwarded to the scale and, if it lands on a button, raises
 * StartBurnInTest or Abort; the chosen duration is read through Hours. Keyboard input is ignored.
 */
using System;
using System.CodeDom.Compiler;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Popups
{
    /// <summary>
    /// Interaktionslogik für StartBurnIn.xaml
    /// </summary>
    public partial class StartBurnIn : UserControl, IGuiDialog
    {
        public event EventHandler Abort;
        public event EventHandler StartBurnInTest;
        public int Hours { get => (int)ScaleTime.CurrentValue; }
        public StartBurnIn()
        {
            InitializeComponent();

            // Subscribing and then calling the handler once means the labels are localized at
            // creation, not only after the first language switch.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            tAbort.Text = GuiHelper.GetString("Abort");
            tStart.Text = GuiHelper.GetString("StartProfile");
        }

        public void Press(Point p)
        {
            // The scale gets the press only when the point lies inside it and it is visible.
            if(GuiHelper.IsPointInControl(p, ScaleTime, false))
            {
                if(ScaleTime.Visibility == Visibility.Visible)
                {
                    ScaleTime.Press(p);
                }
            }
        }

        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, ScaleTime, false))
            {
                if (ScaleTime.Visibility == Visibility.Visible)
                {
                    ScaleTime.Release(p);
                }
            }

            // The buttons act on release. These checks are separate ifs, not else-if, so a release
            // inside the scale is still tested against both buttons.
            if (GuiHelper.IsPointInControl(p, bStart, false))
            {
                StartBurnInTest?.Invoke(this, new EventArgs());
            }

            if (GuiHelper.IsPointInControl(p, bCancel, false))
            {
                Abort?.Invoke(this, new EventArgs());
            }
        }

        public void Reset()
        {
            ScaleTime.Reset();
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
