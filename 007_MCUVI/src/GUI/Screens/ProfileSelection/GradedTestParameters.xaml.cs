/*
 * Hosts the touch-driven form for a graded test: start speed, start elevation, speed increment,
 * step length, pause length and acceleration level. Press and Release hit-test each child control
 * and pass the point on to it, and a release on the start or abort button raises the matching
 * event. The acceleration control can request a level above 4, which opens a confirmation popup.
 * While that popup is visible, presses are ignored and releases reach only its two buttons. Reset
 * restores default values, units and limits from the ergometer type and running direction, returns
 * the acceleration to level 4 and closes the popup; it runs again on each language change.
 */
namespace MCU_VI.GUI.Screens.ProfileSelection
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using MCU_VI.GUI.Common;
    using MCU_VI.GUI.Controls;
    using MCU_VI.Logic.BaseUnits;
    using MCU_VI.Logic.Control;
    using MCU_VI.Logic.Service;

    /// <summary>
    /// Interaction logic for GradedTestParameters.xaml
    /// </summary>
    public sealed partial class GradedTestParameters : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised when a release lands on the abort button while it is visible and no popup is
        /// open.
        /// </summary>
        public event EventHandler Abort;
        /// <summary>
        /// Raised when a release lands on the start button while no popup is open; the handler can
        /// then read the GradedTest properties.
        /// </summary>
        public event EventHandler Start;

        public GradedTestParameters()
        {
            InitializeComponent();
            this.Reset();
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(this.HandleLanguageChanged);
            // Runs Reset again and sets the abort caption, so the first display already shows
            // localised text.
            this.HandleLanguageChanged(this, new EventArgs());
            Acceleration.NewHighAccelerationLevelRequested += new AccelerationLevel.AccelerationLevelChangedDelegate(MyAccelerationControl_AccelerationChanged);
        }


        /// <summary>
        /// Only levels above 4 need confirmation: a request for 5 opens the popup, while 4 or lower
        /// leaves it closed. Release later calls AcceptHighAccleration when OK is pressed, or just
        /// hides the popup when abort is pressed.
        /// </summary>
        private void MyAccelerationControl_AccelerationChanged(object sender, int newLevel)
        {
            if (newLevel > 4)
            {
                PopupHighAcceleration.Visibility = Visibility.Visible;
            }

        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Reset();
            tAbort.Text = GuiHelper.GetString("Abort");
        }

        public SpeedValue GradedTestStartSpeed
        {
            get
            {
                // The number is not converted: it is tagged with m/min on a ladder ergometer and
                // otherwise with the display unit Reset used to fill the control.
                return new SpeedValue(StartSpeed.CurrentValue, OptionsManagement.IsLadderErgometer ? SpeedValue.UnitType.mmin : DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
        }

        public ElevationValue GradedTestStartElevation
        {
            get
            {
                // Reads the elevation control even on a ladder ergometer, where Reset hides it and
                // sets no values for it.
                return new ElevationValue(StartElevation.CurrentValue, DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
            }
        }

        public SpeedValue GradedTestSpeedIncrement
        {
            get
            {
                return new SpeedValue(Increment.CurrentValue, OptionsManagement.IsLadderErgometer ? SpeedValue.UnitType.mmin : DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
        }

        public Int32 GradedTestStepInterval
        {
            get
            {
                // The cast truncates to an integer, so 180.0 returns 180; Reset labels this
                // control with mm:ss.
                return (Int32)StepLength.CurrentValue;
            }
        }

        public Int32 GradedTestPauseInterval
        {
            get
            {
                // Truncated the same way as the step interval, so 30.0 returns 30.
                return (Int32)Pause.CurrentValue;
            }
        }

        public AccelerationValue GradedTestAcceleration
        {
            get
            {
                // Wraps the control's current index as a Level-unit value, not a physical
                // acceleration.
                return new AccelerationValue((double)Acceleration.CurrentAccelerationIndex, AccelerationValue.AccelerationUnitEnum.Level);
            }
        }

        public void Press(Point p)
        {
            // While the confirmation popup is open, no press reaches any control.
            if (PopupHighAcceleration.IsVisible) { return; }

            // Every control under the point gets the press, because these checks do not stop at
            // the first hit.
            if (GuiHelper.IsPointInControl(p, this.StartSpeed))
            {
                this.StartSpeed.Press(p);
            }

            if (GuiHelper.IsPointInControl(p, this.Pause))
            {
                this.Pause.Press(p);
            }

            if (GuiHelper.IsPointInControl(p, this.StartElevation))
            {
                this.StartElevation.Press(p);
            }

            if (GuiHelper.IsPointInControl(p, this.Acceleration))
            {
                this.Acceleration.Press(p);
            }

            if (GuiHelper.IsPointInControl(p, this.Increment))
            {
                this.Increment.Press(p);
            }

            if (GuiHelper.IsPointInControl(p, this.StepLength))
            {
                this.StepLength.Press(p);
            }
        }

        public void Release(Point p)
        {
            // The popup captures every release. OK accepts the high level and closes the popup,
            // abort only closes it, and a release anywhere else is swallowed by the return.
            if (PopupHighAcceleration.IsVisible)
            {
                if (GuiHelper.IsPointInControl(p, this.bHighAccelOk))
                {
                    Acceleration.AcceptHighAccleration();
                    PopupHighAcceleration.Visibility = Visibility.Hidden;

                }
                else if (GuiHelper.IsPointInControl(p, this.bHighAccelAbort))
                {
                    PopupHighAcceleration.Visibility = Visibility.Hidden;
                }
                return;
            }

            // The first control that contains the point handles the release and the method
            // returns, so the order of these checks decides which control wins.
            if (GuiHelper.IsPointInControl(p, this.StartSpeed))
            {
                this.StartSpeed.Release(p);
                return;
            }
            if (GuiHelper.IsPointInControl(p, this.Pause))
            {
                this.Pause.Release(p);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.StartElevation))
            {
                this.StartElevation.Release(p);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.Increment))
            {
                this.Increment.Release(p);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.StepLength))
            {
                this.StepLength.Release(p);
                return;
            }

            // Acceleration is checked after the other inputs here, while in Press it is checked in
            // the middle of them.
            if (GuiHelper.IsPointInControl(p, this.Acceleration))
            {
                this.Acceleration.Release(p);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bStart)) { if (this.Start != null) { this.Start(this, new EventArgs()); } return; }
            if (GuiHelper.IsPointInControl(p, this.bAbort))
            {
                // A release on a hidden abort button raises nothing and does not fall through.
                if (bAbort.IsVisible)
                {
                    if (this.Abort != null) { this.Abort(this, new EventArgs()); }
                }
                return;
            }
        }


        public void Reset()
        {
            // Returns early in the designer, so the layout renders without reading options or
            // localised strings.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) { return; }

            // Returns the acceleration to level 4, the highest level that does not open the
            // confirmation popup, and then closes any popup left open.
            Acceleration.Reset();
            Acceleration.SetAcceleration(4);
            PopupHighAcceleration.Visibility = Visibility.Hidden;

            this.Header.Text = GuiHelper.GetString("GradedTestHeader");

            // Ladder ergometers use m/min literals with a speed limit read in m/min. The elevation
            // control is hidden and not configured in this branch.
            if (OptionsManagement.IsLadderErgometer)
            {
                StartSpeed.SetHeaderValue(false, GuiHelper.GetString("StartSpeed"),SpeedValue.GetUnitString(SpeedValue.UnitType.mmin), 8.0, 0.1, 0.0, OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.mmin));
                Increment.SetHeaderValue(false, GuiHelper.GetString("Increment"), SpeedValue.GetUnitString(SpeedValue.UnitType.mmin), 2.0, 0.1, 0.0, OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.mmin));
                StartElevation.Visibility = Visibility.Hidden;
            }
            else
            {
                if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    // Defaults are km/h literals (8.0 and 2.0) converted into the current display
                    // unit, so the number shown depends on that unit.
                    StartSpeed.SetHeaderValue(false, GuiHelper.GetString("StartSpeed"), SpeedValue.GetCurrentUnitString(), SpeedValue.GetValue(8.0, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), 0.1, 0.0, OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit());
                    Increment.SetHeaderValue(false, GuiHelper.GetString("Increment"), SpeedValue.GetCurrentUnitString(), SpeedValue.GetValue(2.0, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), 0.1, 0.0, OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit());
                }
                else
                {
                    // Backward running uses negated km/h literals and takes its speed bound from
                    // MinSpeed instead of MaxSpeed.
                    StartSpeed.SetHeaderValue(false, GuiHelper.GetString("StartSpeed"), SpeedValue.GetCurrentUnitString(), SpeedValue.GetValue(-8.0, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), -0.1, OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(), 0.0);
                    Increment.SetHeaderValue(false, GuiHelper.GetString("Increment"), SpeedValue.GetCurrentUnitString(), SpeedValue.GetValue(-2.0, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), -0.1, OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(), 0.0);
                }

                // Elevation starts at 0.0 and uses MinElevation and MaxElevation from the options,
                // read in the current elevation unit.
                StartElevation.SetHeaderValue(false, GuiHelper.GetString("StartElevation"), ElevationValue.GetCurrentUnitString(), 0.0, 0.1, OptionsManagement.GetInstance.MinElevation.GetValueForCurrentUnit(), OptionsManagement.GetInstance.MaxElevation.GetValueForCurrentUnit());
            }

            // Pause and step length are set in every mode, both with true as the first argument
            // and an mm:ss unit label instead of a unit from the options.
            Pause.SetHeaderValue(true, GuiHelper.GetString("DurationPause"), "mm:ss", 30.0, 5.0, 1.0, 300.0);
            StepLength.SetHeaderValue(true, GuiHelper.GetString("StepLength"), "mm:ss", 180.0, 5.0, 1.0, 1200.0);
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
