/*
 * Hosts the touch-driven form for entering Conconi test parameters: start speed, speed increment
 * and lap length. Press and Release hit-test each child control and pass the point on to it. A
 * release on the start or abort button raises the matching event instead. Reset fills the three
 * controls with defaults, units and limits chosen from the ergometer type and running direction,
 * and it runs again on every language change. Callers read the entered values back through the
 * Conconi properties, which wrap the raw control numbers in the unit Reset used.
 */
namespace MCU_VI.GUI.Screens.ProfileSelection
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using MCU_VI.GUI.Common;
    using MCU_VI.Logic.BaseUnits;
    using MCU_VI.Logic.Control;
    using MCU_VI.Logic.Service;



    /// <summary>
    /// Interaction logic for ConconiParameters.xaml
    /// </summary>
    public sealed partial class ConconiParameters : UserControl, IGuiDialog
    {
        /// <summary>
        /// Raised when a release lands on the abort button while it is visible; it carries no data.
        /// </summary>
        public event EventHandler Abort;
        /// <summary>
        /// Raised when a release lands on the start button; the handler can then read the Conconi
        /// properties.
        /// </summary>
        public event EventHandler Start;

        public ConconiParameters()
        {
            InitializeComponent();
            this.Reset();
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(this.HandleLanguageChanged);
            // Runs Reset a second time and sets the abort caption, so the first display already
            // shows localised text; the subscribed handler repeats this on each later language
            // switch.
            this.HandleLanguageChanged(this, new EventArgs());
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            Reset();
            tAbort.Text = GuiHelper.GetString("Abort");
        }

        /// <summary>
        /// Every child control under the point gets the press, because these checks do not stop at
        /// the first hit; the buttons react only on release.
        /// </summary>
        public void Press(Point p)
        {
            if (GuiHelper.IsPointInControl(p, this.StartSpeed))
            {
                this.StartSpeed.Press(p);
            }

            if (GuiHelper.IsPointInControl(p, this.LapLength))
            {
                this.LapLength.Press(p);
            }

            if (GuiHelper.IsPointInControl(p, this.Increment))
            {
                this.Increment.Press(p);
            }
        }

        public SpeedValue ConconiStartSpeed
        {
            get
            {
                // The number is not converted here: it is tagged with m/min on a ladder ergometer
                // and otherwise with the current display unit, which matches the unit Reset used
                // to fill the control.
                return new SpeedValue(StartSpeed.CurrentValue, OptionsManagement.IsLadderErgometer ? SpeedValue.UnitType.mmin : DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
        }

        public SpeedValue ConconiIncrement
        {
            get
            {
                return new SpeedValue(Increment.CurrentValue, OptionsManagement.IsLadderErgometer ? SpeedValue.UnitType.mmin : DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            }
        }

        public Int32 ConconiLapLength
        {
            get
            {
                // The cast truncates any fraction, so a control value of 10.9 yields 10.
                return (Int32)LapLength.CurrentValue;
            }
        }


        /// <summary>
        /// Unlike Press, the first control that contains the point handles the release and the
        /// method returns, so the order of these checks decides which control wins.
        /// </summary>
        public void Release(Point p)
        {
            if (GuiHelper.IsPointInControl(p, this.StartSpeed))
            {
                this.StartSpeed.Release(p);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.LapLength))
            {
                this.LapLength.Release(p);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.Increment))
            {
                this.Increment.Release(p);
                return;
            }

            if (GuiHelper.IsPointInControl(p, this.bStart)) { if (this.Start != null) { this.Start(this, new EventArgs()); } return; }
            if (GuiHelper.IsPointInControl(p, this.bAbort))
            {
                // A release on a hidden abort button is swallowed: it raises nothing and does not
                // fall through to later checks.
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

            // Ladder ergometers always use m/min, fixed literal values and a speed limit read in
            // m/min, whatever the display unit.
            if (OptionsManagement.IsLadderErgometer)
            {
                StartSpeed.SetHeaderValue(false, GuiHelper.GetString("StartSpeed"), SpeedValue.GetUnitString(SpeedValue.UnitType.mmin), 8.0, 0.1, 0.0, OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.mmin));
                Increment.SetHeaderValue(false, GuiHelper.GetString("Increment"),SpeedValue.GetUnitString(SpeedValue.UnitType.mmin), 0.5, 0.1, 0.1, OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.mmin));
                LapLength.SetHeaderValue(false, GuiHelper.GetString("LapLength"), DistanceValue.GetUnitString(DistanceValue.DistanceUnitEnum.m), 10.0, 1.0, 1.0, 1000.0); ;


            }
            else
            {
                if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    // Defaults are written as km/h literals (8.0 and 0.5) and converted into the
                    // current display unit, so the number shown depends on that unit.
                    StartSpeed.SetHeaderValue(false, GuiHelper.GetString("StartSpeed"), SpeedValue.GetCurrentUnitString(), SpeedValue.GetValue(8.0, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), 0.1, 0.0, OptionsManagement.GetInstance.MaxSpeed.GetValueForCurrentUnit());
                    Increment.SetHeaderValue(false, GuiHelper.GetString("Increment"), SpeedValue.GetCurrentUnitString(), SpeedValue.GetValue(0.5, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), 0.1, 0.1, SpeedValue.GetValue(10.0, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit));
                }
                else
                {
                    // Backward running uses negated km/h literals and takes its bound from
                    // MinSpeed instead of MaxSpeed.
                    StartSpeed.SetHeaderValue(false, GuiHelper.GetString("StartSpeed"), SpeedValue.GetCurrentUnitString(), SpeedValue.GetValue(-8.0, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), -0.1, OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(), 0.0);
                    Increment.SetHeaderValue(false, GuiHelper.GetString("Increment"), SpeedValue.GetCurrentUnitString(), SpeedValue.GetValue(-0.5, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), 0.1, OptionsManagement.GetInstance.MinSpeed.GetValueForCurrentUnit(), -0.1);

                }
                // Lap length is always in metres, and it uses larger values here than on the
                // ladder ergometer.
                LapLength.SetHeaderValue(false, GuiHelper.GetString("LapLength"), DistanceValue.GetUnitString(DistanceValue.DistanceUnitEnum.m), 200.0, 10.0, 1.0, 10000.0); ;
            }

            Header.Text = GuiHelper.GetString("ConconiTestParameter");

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
