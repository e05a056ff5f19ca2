/*
 * A WPF user control that lets the operator step back, step forward, or pause and resume the
 * running profile, and shows which step is active. The constructor subscribes to changes of the
 * active RMControl instance and to language changes, and calls each handler once at once so the
 * current instance and texts are set up. Step and state events from the active instance refresh
 * the step label on the UI thread. Released touch points are hit-tested against the three buttons
 * and forwarded to BasicControl, unless the "not possible" overlay is showing.
 */
using MCU_VI.Logic.Control;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for ProfileButtons.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public partial class ProfileButtons : System.Windows.Controls.UserControl , IGuiDialog
    {
        public ProfileButtons()
        {
            InitializeComponent();
            
            RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
            // Passing the current instance as both old and new removes and then adds the handlers,
            // so they end up attached to the present instance without a real instance change.
            RMControl_ActiveInstanceChanged(this,
                new RMControl.EventArgsInstanceChanged(RMControl.GetInstance, RMControl.GetInstance));

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, EventArgs.Empty);
        }

        public void SetPossible(bool possible)
        {
            // The overlay is shown when control is not possible, and Release ignores all input
            // while it is visible.
            bNotPossible.Visibility = possible ? Visibility.Collapsed : Visibility.Visible;
        }

        public bool DoGUIBack()
        {
            // Returns false on every call.
            return false;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            StepBackText.Text = GuiHelper.GetString("ProfileStepBack");
            StepForwardText.Text = GuiHelper.GetString("ProfileStepForward");
            Header.Text = GuiHelper.GetString("ProfileControl");
            tNotPossible.Text = GuiHelper.GetString("ProfileControlNotPossible");
        }

        private void RMControl_ProfileStepChanged(object sender, EventArgs e)
        {
            // The events can be raised off the UI thread, so the handler re-posts itself through
            // the dispatcher. Null arguments are harmless there because the handler never reads
            // them.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(
                    () => RMControl_ProfileStepChanged(null, null), 
                    System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            // A profile must be set, and the mode must be Profile or Test.
            if(BasicControl.GetInstance.CurrentProfile != null && (BasicControl.GetInstance.CurrentMode == ProfileMode.Profile
                               || BasicControl.GetInstance.CurrentMode == ProfileMode.Test))
            {
                DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                // The step index is zero-based, so one is added. For example, index 2 in a profile
                // of 5 steps shows step 3 of 5, with the words taken from the localized strings.
                ActualProfilNameAndStep.Text = GuiHelper.GetString("ProfileStep") + " " + (BasicControl.GetInstance.CurrentProfileStepIndex + 1) + " " + GuiHelper.GetString("of") + " " + 
                                                          BasicControl.GetInstance.CurrentProfile.ProfileSteps.Count;
            }
        }

        private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
        {
            // Both events share one handler, so step and state changes both refresh the label. The
            // old instance is detached first, so the control stops reacting to an instance that
            // has been replaced.
            e.OldInstance.ProfileStepChanged -= RMControl_ProfileStepChanged;
            e.OldInstance.CurrentProfileStateChanged -=RMControl_ProfileStepChanged;
            e.NewInstance.ProfileStepChanged += RMControl_ProfileStepChanged;
            e.NewInstance.CurrentProfileStateChanged += RMControl_ProfileStepChanged;
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            if (bNotPossible.IsVisible)
                return;
            if (GuiHelper.IsPointInControl(p, StepBack, false))
            {
                BasicControl.GetInstance.MoveToPreviousStep();
            }
            else if (GuiHelper.IsPointInControl(p, StepPause, false))
            {
                // The middle button toggles: a frozen profile is unfrozen, and any other state is
                // frozen.
                if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen)
                    BasicControl.GetInstance.UnFreezeProfile(false);
                else
                    BasicControl.GetInstance.FreezeProfile(false);
            }
            else if (GuiHelper.IsPointInControl(p, StepForward, false))
            {
                BasicControl.GetInstance.MoveToNextStep();
            }
        }

        public void Reset()
        {
        }

        public void SetPauseText()
        {
            // The label and image match the state only when this method is called, because the
            // step-changed handler does not call it. A frozen profile shows Continue with the play
            // image, and any other state shows the pause text and image.
            if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen)
            {
                StepPauseText.Text = GuiHelper.GetString("Continue");
                PauseImage.Visibility = Visibility.Collapsed;
                PlayImage.Visibility = Visibility.Visible;
            }
            else
            {
                StepPauseText.Text = GuiHelper.GetString("PauseText");
                PauseImage.Visibility = Visibility.Visible;
                PlayImage.Visibility = Visibility.Collapsed;
            }
        }
    }
}
