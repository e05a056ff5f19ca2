/*
 * Drives the safety notes screen, which has three jobs: showing an elevation-referencing header
 * while the screen is in its initial state and the elevation is not referenced, turning an OK
 * release into navigation, and mapping Start and Stop keys to starting or aborting elevation
 * referencing. The screen keeps its elevation-state and key subscriptions on whichever
 * MSRInterface instance is currently active. The private IsInitial flag is the shared state. It
 * starts true and is cleared by the OK release, by a referenced elevation, by elevator type index
 * 0 or by either ergometer option. Clearing it can start a reference run.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Screens
{
    public sealed partial class SafetyNotes : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised when a release lands on the manual image; the screen only forwards the request to
        /// its subscribers.
        /// </summary>
        public event EventHandler ShowSafetyNotes;

        /// <summary>
        /// Time the Stop key went down while initial. It stays MinValue until the first recorded
        /// press, so a release with no recorded press counts as held longer than 10 s.
        /// </summary>
        private DateTime PressStopTime = DateTime.MinValue;

        public SafetyNotes()
        {
            InitializeComponent();
            // On a bicycle ergometer the arch safety panel is hidden and the header, OK button and
            // notes grid are moved to fill the space.
            if (OptionsManagement.IsBicycleErgometer)
            {
                StackSafetyArch.Visibility = Visibility.Hidden;
                HeaderElevationReference2.Margin = new Thickness(445, 440, 0, 0);
                Abort_Ok.Margin = new Thickness(0, 370, 0, 0);
                gSafetyNotes.Margin = new Thickness(180, 205, 0, 0);
            }

            // Queues SetNewElevatorSystemState on the dispatcher so that IsInitial and the header
            // match the current elevation state. It runs after the constructor, so it sees any
            // IsInitial change made below.
            RMControl_ElevationSystemStateChanged(this, new ElevationSystemStateChangedEventArgs(MSRInterface.GetInstance.CurrentElevationSystemState));

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());

            MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
            // Replays an instance change with no old instance so that the handlers attach to the
            // current instance.
            MSRInterface_ActiveInstanceChanged(this, new MSRInterface.EventArgsInstanceChanged(null, MSRInterface.GetInstance));
            // Both ergometer types skip the initial state; the setter then centers the OK texts
            // and hides the header.
            if (OptionsManagement.IsBicycleErgometer)
                IsInitial = false;
            else if (OptionsManagement.IsLadderErgometer)
                IsInitial = false;
        }

        /// <summary>
        /// Moves both subscriptions from the old instance to the new one, so events from a replaced
        /// instance no longer reach this screen. NewInstance must not be null.
        /// </summary>
        void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
                e.OldInstance.ElevationSystemStateChanged -= RMControl_ElevationSystemStateChanged;
            e.NewInstance.ElevationSystemStateChanged += RMControl_ElevationSystemStateChanged;
            // The header is rebuilt on the dispatcher from the current elevation state and
            // IsInitial.
            this.Dispatcher.InvokeAsync(() =>
            {
                HeaderElevationReference1.Text = IsInitial && MSRInterface.GetInstance.CurrentElevationSystemState != ElevationSystemState.Referenced ? GuiHelper.GetString("ElevationReferencing") : "";
                HeaderElevationReference1.Visibility = HeaderElevationReference1.Text == "" ? Visibility.Collapsed : Visibility.Visible;
            });

            if (e.OldInstance != null)
                e.OldInstance.KeyChanged -= NewInstance_KeyChanged;
            e.NewInstance.KeyChanged += NewInstance_KeyChanged;
        }

        void NewInstance_KeyChanged(object sender, KeyboardKeyChangedEventArgs e)
        {
            // Acts only in the InitialSafetyMessages GUI state and while IsInitial is set. A Stop
            // release more than 10000 ms after the Stop press plays a beep: a key held 12 s gives
            // 12000 > 10000 and beeps, while one held 3 s does not.
            if (GuiState.TheInstance.CurrentState == State.InitialSafetyMessages)
                foreach (var key in e.ChangedKeys)
                {
                    if (key.Key == KeyboardKey.Stop && key.IsDown && IsInitial)
                        PressStopTime = DateTime.Now;
                    if (key.Key == KeyboardKey.Stop && !key.IsDown && IsInitial)
                    {
                        if ((DateTime.Now.Subtract(PressStopTime).TotalMilliseconds > 10000))
                        {
                            // Beep failures are swallowed, so the remaining changed keys are still
                            // handled.
                            try
                            {
                                Sounds.Instance.Beep(254, false, true, true);
                            }
                            catch (Exception e1)
                            {
                            }
                        }
                    }
                }
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Abort_OkText.Text = GuiHelper.GetString("OK");
            // The text is empty once the screen is no longer initial or the elevation is
            // referenced. The empty text then collapses the header instead of leaving a blank gap.
            HeaderElevationReference1.Text = IsInitial && MSRInterface.GetInstance.CurrentElevationSystemState != ElevationSystemState.Referenced ? GuiHelper.GetString("ElevationReferencing") : "";
            HeaderElevationReference1.Visibility = HeaderElevationReference1.Text == "" ? Visibility.Collapsed : Visibility.Visible;
            BeltText.Text = GuiHelper.GetString("BeltText");
            SafetyNotesText.Text = GuiHelper.GetString("SafetyNotesText");
        }

        private void RMControl_ElevationSystemStateChanged(object sender, ElevationSystemStateChangedEventArgs e)
        {
            // State changes are only queued here; the work runs on the control's dispatcher.
            this.Dispatcher.InvokeAsync(SetNewElevatorSystemState, DispatcherPriority.Normal);
        }

        private bool MyIsInitial = true;
        /// <summary>
        /// Setting false, even a second time, centers the OK texts and hides the header. On a
        /// treadmill whose elevator type index is neither 0 nor 16, with elevation Unreferenced or
        /// Frozen, it also starts a reference run with argument false. Setting true only stores the
        /// value.
        /// </summary>
        private bool IsInitial
        {
            get { return this.MyIsInitial; }
            set
            {
                this.MyIsInitial = value;
                if (this.MyIsInitial == false)
                {
                    this.StackOkTexts.HorizontalAlignment = HorizontalAlignment.Center;
                    if (MSRInterface.GetInstance.CurrentElevationSystemState == ElevationSystemState.Unreferenced || MSRInterface.GetInstance.CurrentElevationSystemState == ElevationSystemState.Frozen)
                        if (OptionsManagement.IsTreadmill && ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection))).SelectedIndex != 0 && ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123, typeof (OptionSelection))).SelectedIndex != 16)
                            RMControl.GetInstance.StartReferenceElevation(false);
                    HeaderElevationReference1.Visibility = Visibility.Hidden;
                }
            }
        }

        private void SetNewElevatorSystemState()
        {
            // A referenced elevation clears IsInitial. Because the state is Referenced, the
            // setter's Unreferenced/Frozen check does not start another run.
            if (MSRInterface.GetInstance.CurrentElevationSystemState == ElevationSystemState.Referenced)
                this.IsInitial = false;
            // Elevator type index 0 also clears IsInitial. The setter excludes index 0, so no run
            // is started even while the elevation is Unreferenced.
            if (((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection))).SelectedIndex == 0)
                this.IsInitial = false;
            HeaderElevationReference1.Text = IsInitial && MSRInterface.GetInstance.CurrentElevationSystemState != ElevationSystemState.Referenced ? GuiHelper.GetString("ElevationReferencing") : "";
            HeaderElevationReference1.Visibility = HeaderElevationReference1.Text == "" ? Visibility.Collapsed : Visibility.Visible;
        }

        public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // An OK release that is not initial goes back if the message was already accepted and
            // the previous state was not TreadmillLocked; otherwise it marks the message accepted
            // and opens the main menu.
            if (GuiHelper.IsPointInControl(p, Abort_Ok, false))
            {
                if (IsInitial == false)
                {
                    if (GuiState.TheInstance.InitialSafetyMessageAccepted && GuiState.TheInstance.OldState != State.TreadmillLocked)
                        GuiState.TheInstance.GoBack();
                    else
                    {
                        GuiState.TheInstance.InitialSafetyMessageAccepted = true;
                        GuiState.TheInstance.CurrentState = State.MainMenu;
                    }
                }
                else
                {
                    GuiState.TheInstance.InitialSafetyMessageAccepted = true;
                    // On first acceptance, ParaControl with an offline MSR interface leads to
                    // external protocol settings; every other case goes to the main menu.
                    if (OptionsManagement.GetInstance.IsParaControl() && !MSRInterface.GetInstance.IsOnline)
                        GuiState.TheInstance.CurrentState = State.ExternalProtocolSettings;
                    else
                        GuiState.TheInstance.CurrentState = State.MainMenu;
                    // Cleared after navigation, so the setter may still start a reference run.
                    IsInitial = false;
                }
            }

            // Checked independently of the OK button, so one release can hit both controls.
            if (GuiHelper.IsPointInControl(p, ReadManualImage, true))
            {
                this.ShowSafetyNotes?.Invoke(this, new EventArgs());
            }
        }

        public void Reset()
        {
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            // Down and up branches act the same way. Stop aborts a running reference. Start begins
            // one with argument true when the elevation is Unreferenced or Frozen, on press and
            // again on release if the state has not changed in between.
            foreach (var key in er.ChangedKeys)
            {
                if (key.IsDown)
                    switch (key.Key)
                    {
                        case KeyboardKey.Stop:
                            if (MSRInterface.GetInstance.CurrentElevationSystemState == ElevationSystemState.Referencing)
                                MSRInterface.GetInstance.AbortElevationReference();
                            break;
                        case KeyboardKey.Start:
                            if (MSRInterface.GetInstance.CurrentElevationSystemState == ElevationSystemState.Unreferenced)
                                RMControl.GetInstance.StartReferenceElevation(true);
                            if (MSRInterface.GetInstance.CurrentElevationSystemState == ElevationSystemState.Frozen)
                                RMControl.GetInstance.StartReferenceElevation(true);
                            break;
                    }
                else
                    switch (key.Key)
                    {
                        case KeyboardKey.Stop:
                            if (MSRInterface.GetInstance.CurrentElevationSystemState == ElevationSystemState.Referencing)
                                MSRInterface.GetInstance.AbortElevationReference();
                            break;
                        case KeyboardKey.Start:
                            if (MSRInterface.GetInstance.CurrentElevationSystemState == ElevationSystemState.Unreferenced ||
                                MSRInterface.GetInstance.CurrentElevationSystemState == ElevationSystemState.Frozen)
                                RMControl.GetInstance.StartReferenceElevation(true);
                            break;
                    }
            }
        }

        internal void KeyboardInput(Key key)
        {
        }

        void IGuiDialog.KeyboardInput(Key key, bool isDown)
        {
        }

        public bool DoGUIBack()
        {
            // Returns false whatever the current state is.
            return false;
        }
    }
}
