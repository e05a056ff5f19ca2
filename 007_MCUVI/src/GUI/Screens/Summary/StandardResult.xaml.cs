/*
 * Fills an end-of-workout summary screen. SetValues takes the run time from BasicControl and takes
 * averages, maxima and last-record totals from WorkoutRecording, formats them in the current
 * display units, and then switches which grids are shown. A bicycle ergometer gets power, RPM and
 * torque rows; any other device gets speed, elevation and distance rows. The PWC result grid
 * replaces the MET grid only while the current profile is the PWC test profile. Captions are set
 * from GuiHelper strings at construction and again on every LanguageChanged event.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.GUI.Screens.Summary
{
    /// <summary>
    /// Interaktionslogik für StandardResult.xaml
    /// </summary>
    public sealed partial class StandardResult : UserControl, IGuiDialog
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        public StandardResult()
        {
            InitializeComponent();

            // Subscribing alone would leave the captions empty until the first language switch, so
            // the handler is also called once directly.
            DisplayOptionsManagement.GetInstance.LanguageChanged += new EventHandler(HandleLanguageChanged);
            HandleLanguageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Looks up each caption by its resource key. The power, RPM and torque captions are set on
        /// every device type; the grid visibility in SetValues decides whether they appear.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.TimeSummary.Text = GuiHelper.GetString("TimeSummary");
            this.HRSummary.Text = GuiHelper.GetString("HRSummary");
            this.SpeedSummary.Text = GuiHelper.GetString("SpeedSummary");
            this.ElevationSummary.Text = GuiHelper.GetString("ElevationSummary");
            this.DistanceSummary.Text = GuiHelper.GetString("DistanceSummary");
            this.EnergySummary.Text = GuiHelper.GetString("EnergySummary");
            {
                this.PowerSummary.Text = GuiHelper.GetString("PowerSummary");
                this.RPMSummary.Text = GuiHelper.GetString("RPMSummary");
                this.TorqueSummary.Text = GuiHelper.GetString("TorqueSummary");
            }
        }
	
        #region IGuiDialog Members
        /// <summary>
        /// The input handlers and Reset are empty, so pointer presses, releases and external keys
        /// have no effect on this screen.
        /// </summary>
        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er) { }

        public void Press(Point p) { }

        public void Release(Point p) { }

        public void Reset()
        {
        }

        #endregion
        /// <summary>
        /// Sets values to layout.
        /// </summary>
        public void SetValues()
        {
            // The time value and its unit label come from the same CurrentProfileTimeInThisRun
            // reading. The unit lookup receives it cast to uint.
            Time.Text = TimeValueConverter.FormatTime(BasicControl.GetInstance.CurrentProfileTimeInThisRun);
            this.TimeUnit.Text = TimeValueConverter.GetUnitStringForTime((uint)BasicControl.GetInstance.CurrentProfileTimeInThisRun);

            // A unit label longer than five characters gets a right margin of 145 instead of 115.
            // This moves the time value 30 units further from the longer label.
            if (TimeUnit.Text.Length > 5)
            {
                Time.Margin = new Thickness(0,0,145,9);
            }
            else
            {
                Time.Margin = new Thickness(0,0,115,9);
            }

            // Heart rate
            this.AvgHeartRate.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgHeartRate.ToString();
            this.MaxHeartRate.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxHeartRate.ToString();

            #region PWC
            // The profiles are compared with ==, so the PWC block runs only while the PWC test
            // profile is the current one.
            if (BasicControl.GetInstance.CurrentProfile == BEStandardProfiles.Instance.PWCTest.MyProfile)
            {
                // CalcResult runs before IsFinished and PWCResult are read, so both reflect the
                // run just shown.
                BEStandardProfiles.Instance.PWCTest.CalcResult();
                // A PWCResult of 0 counts as no result, just like an unfinished test, and shows
                // "n/a" with empty level fields.
                if (BEStandardProfiles.Instance.PWCTest.IsFinished && BEStandardProfiles.Instance.PWCTest.PWCResult != 0)
                {
                    this.PWCResult.Text = BEStandardProfiles.Instance.PWCTest.PWCResult.ToString("N2");
                    this.PWCResultLevel.Text = BEStandardProfiles.Instance.PWCTest.PWCAssessment.ToString("N2");
                    // The sign of the assessment picks the text. For example, -12.5 shows "-12.50"
                    // with the BelowNorm string, while 0 or above uses AboveNorm.
                    this.PWCResultLevelUnit.Text = "% " + GuiHelper.GetString(BEStandardProfiles.Instance.PWCTest.PWCAssessment < 0 ? "BelowNorm" : "AboveNorm");
                    // Both branches label the grid with AbortHR, so the caption appears even when
                    // there is no result.
                    this.PWCSummary.Text = "PWC " + BEStandardProfiles.Instance.PWCTest.AbortHR.ToString();
                }
                else
                {
                    this.PWCResult.Text = "n/a";
                    this.PWCResultLevel.Text = "";
                    this.PWCResultLevelUnit.Text = "";
                    this.PWCSummary.Text = "PWC " + BEStandardProfiles.Instance.PWCTest.AbortHR.ToString();
                }
            }

            // Hidden keeps the PWC grid's layout space. GridMET is collapsed exactly when GridPWC
            // is visible, so only one of the two is ever shown.
            this.GridPWC.Visibility = BasicControl.GetInstance.CurrentProfile == BEStandardProfiles.Instance.PWCTest.MyProfile ? Visibility.Visible : Visibility.Hidden;
            this.GridMET.Visibility = this.GridPWC.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            #endregion

            #region SPEED...
            if (OptionsManagement.IsBicycleErgometer)
            {
                AvgPowerUnit.Text = PowerValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentPowerUnit);
                // Power values are formatted with one decimal in the current power unit. Below,
                // average RPM and torque get one decimal, and the maxima get none.
                AvgPowerValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgPower.GetValueStringForCurrentUnit(1);
                MaxPowerUnit.Text = PowerValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentPowerUnit);
                MaxPowerValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxPower.GetValueStringForCurrentUnit(1);

                AvgRPMValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgRPM.ToString("N1");
                MaxRPMValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxRPM.ToString("N0");
                AvgTorqueValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgTorque.ToString("N1");
                MaxTorqueValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxTorque.ToString("N0");

                // Chained assignment gives all three grids the same visibility. The opposite
                // branch below swaps the two groups.
                this.GridSpeed.Visibility = this.GridElevation.Visibility = this.GridDistance.Visibility = Visibility.Collapsed;
                this.GridPower.Visibility = this.GridTorque.Visibility = this.GridRPM.Visibility = Visibility.Visible;
            }
            else
            {
                AvgSpeedUnit.Text = SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                // Speed and elevation decimals come from OptionsManagement, not from a fixed count
                // as with power.
                AvgSpeedValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgSpeed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed);
                MaxSpeedUnit.Text = SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                MaxSpeedValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxSpeed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed);

                AvgElevationUnit.Text = ElevationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
                AvgElevationValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.AvgElevation.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation);
                MaxElevationUnit.Text = ElevationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
                MaxElevationValue.Text = WorkoutRecording.GetInstance.CurrentSummValues.MaxElevation.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation);

                DistanceUnit.Text = Logic.BaseUnits.DistanceValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
                // Distance is read from the last recorded sample rather than from the summary
                // values, so it shows the value at the end of the run.
                DistanceValue.Text = WorkoutRecording.GetInstance.GetLastRecord.Distance.GetValueStringForCurrentUnit(1);

                this.GridSpeed.Visibility = this.GridElevation.Visibility = this.GridDistance.Visibility = Visibility.Visible;
                this.GridPower.Visibility = this.GridTorque.Visibility = this.GridRPM.Visibility = Visibility.Collapsed;
            }
            #endregion SPEED...

            #region ENERGY...
            EnergyConsumptionUnit.Text = EnergyValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit);            
            // Energy consumption also comes from the last record and is shown with no decimals.
            EnergyConsumptionValue.Text = WorkoutRecording.GetInstance.GetLastRecord.EnergyConsumption.GetValueStringForCurrentUnit(0);
            #endregion ENERGY...

            #region MET
            // MET is taken from the last record and rounded to a whole number.
            MetValue.Text = WorkoutRecording.GetInstance.GetLastRecord.MET.ToString("N0");
            #endregion MET
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {
            // do nothing
        }

        /// <summary>
        /// Always returns false, whatever the screen state.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
