/*
 * Shows a workout summary as a grid of SmallSummaryDisplay tiles, either for the whole run (index
 * 0) or for one entry of WorkoutRecording.GetInstance.CurrentSummValues. The combo box cbTotalStep
 * and the bStepLeft/bStepRight buttons both choose the index; every change goes through
 * CurrentSumValueIndex, which raises StepIndexChanged, and then through SetValues, which reads the
 * chosen entry and fills the tiles. A language change calls Reset to rebuild the combo items from
 * the number of recorded entries, relabels every tile and puts a localized "Total" at position 0.
 * SetValues also switches tiles on and off and moves the speed tile, depending on whether a
 * bicycle ergometer is configured and on the current profile (PWC test, Fitkids, QuickStart).
 */
namespace MCU_VI.GUI.Screens.Summary
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MCU_VI.GUI.Common;
    using MCU_VI.GUI.Common.ValueConverter;
    using MCU_VI.Logic.BaseUnits;
    using MCU_VI.Logic.Control;
    using MCU_VI.Logic.Control.Bicycle;
    using MCU_VI.Logic.Recording;
    using MCU_VI.Logic.Service;

    /// <summary>
    /// Interaction logic for StandardResultSmall.xaml
    /// </summary>
    public partial class StandardResultSmall : System.Windows.Controls.UserControl, IGuiDialog
    {
        /// <summary>
        /// Carries the newly set summary index to StepIndexChanged subscribers; 0 means the total
        /// view.
        /// </summary>
        public class EventArgsIndexChanged : EventArgs
        {
            public int Index;

            public EventArgsIndexChanged(int index)
            {
                this.Index = index;
            }
        }

        /// <summary>
        /// Raised from the CurrentSumValueIndex setter on every assignment, including one that
        /// repeats the current value.
        /// </summary>
        public event EventHandler<EventArgsIndexChanged> StepIndexChanged;

        public StandardResultSmall()
        {
            this.InitializeComponent();
            DisplayOptionsManagement.GetInstance.LanguageChanged += this.HandleLanguageChanged;
            // Runs the handler once at once, so the headers and combo items exist before anything
            // is shown.
            this.HandleLanguageChanged(this, new EventArgs());

            if (OptionsManagement.IsBicycleErgometer)
            {
                // The altitude, cadence, step count and step length tiles are never shown on a
                // bicycle ergometer; SetValues still fills them but does not make them visible.
                this.DetailAltitude.Visibility = this.DetailCadence.Visibility = this.DetailStepCount.Visibility = this.DetailStepLength.Visibility = Visibility.Collapsed;
            }
            // Subscribed after the first HandleLanguageChanged, so setting SelectedIndex inside
            // Reset during construction does not trigger SetValues.
            this.cbTotalStep.SelectionChanged += this.CbTotalStep_SelectionChanged;
            
        }

        private void CbTotalStep_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Release sets CurrentSumValueIndex before SelectedIndex, so when the change comes
            // from the buttons this check is false and SetValues is not run a second time.
            if (this.CurrentSumValueIndex != this.cbTotalStep.SelectedIndex)
            {
                // Clearing the items in Reset makes SelectedIndex -1; that case falls back to the
                // total view.
                if (this.cbTotalStep.SelectedIndex == -1)
                {
                    this.CurrentSumValueIndex = 0;
                }
                else
                {
                    this.CurrentSumValueIndex = this.cbTotalStep.SelectedIndex;
                }
                this.SetValues(this.CurrentSumValueIndex);
            }
        }

        /// <summary>
        /// Reset runs first so the step labels are rebuilt in the new language. It fills item 0
        /// with a "Step 0" label, which the end of this method replaces with "Total".
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.Reset();

            this.DetailTime.SetHeader(GuiHelper.GetString("TimeSummary"));
            this.DetailHeartRate.SetHeader(GuiHelper.GetString("HRSummary"));
            this.DetailSpeed.SetHeader(GuiHelper.GetString("SpeedSummary"));
            this.DetailElevation.SetHeader(GuiHelper.GetString("ElevationSummary"));
            this.DetailDistance.SetHeader(GuiHelper.GetString("DistanceSummary"));
            this.DetailEnergy.SetHeader(GuiHelper.GetString("EnergySummary"));
            this.DetailPower.SetHeader(GuiHelper.GetString("PowerSummary"));
            this.DetailRPM.SetHeader(GuiHelper.GetString("RPMSummary"));
            this.DetailTorque.SetHeader(GuiHelper.GetString("TorqueSummary"));
            // The MET caption is a fixed string and is not localized.
            this.DetailMET.SetHeader("MET");

            this.DetailAltitude.SetHeader(GuiHelper.GetString("AltitudeDifference"));
            this.DetailCadence.SetHeader(GuiHelper.GetString("Cadence"));
            this.DetailStepCount.SetHeader(GuiHelper.GetString("Steps"));
            this.DetailStepLength.SetHeader(GuiHelper.GetString("FootStepLength"));

            // Removes the "Step 0" item that Reset created. For example, with four recorded
            // entries the list becomes Total, Step 1, Step 2, Step 3.
            if (this.cbTotalStep.Items.Count != 0)
            {
                this.cbTotalStep.Items.RemoveAt(0);
            }

            this.cbTotalStep.Items.Insert(0, GuiHelper.GetString("Total"));
        }

        /// <summary>
        /// Nothing happens on press; navigation is handled entirely in Release.
        /// </summary>
        public void Press(Point p)
        {
        }

        /// <summary>
        /// Backing field for CurrentSumValueIndex; 0 is the total and 1 upward are the recorded
        /// steps.
        /// </summary>
        private int MyCurrentSumValueIndex;

        public int CurrentSumValueIndex
        {
            get
            {
                return this.MyCurrentSumValueIndex;
            }

            set
            {
                this.MyCurrentSumValueIndex = value;

                if (this.StepIndexChanged != null)
                {
                    this.StepIndexChanged(this, new EventArgsIndexChanged(value));
                }
            }
        }

        /// <summary>
        /// Switches back to the total view. It also raises StepIndexChanged through the setter.
        /// </summary>
        public void SetTotalMode()
        {
            this.CurrentSumValueIndex = 0;
            this.SetValues(this.CurrentSumValueIndex);
        }

        public void Release(Point p)
        {
            // Buttons react only while the navigation panel is visible; IsVisible is also false
            // when any parent element is not shown.
            if (GuiHelper.IsPointInControl(p, this.bStepRight) && this.Navi.IsVisible)
            {
                // More than two entries means at least two steps besides the total. With exactly
                // two entries Reset collapses Navi, so stepping is unnecessary.
                if (WorkoutRecording.GetInstance.CurrentSummValues.Count > 2)
                {
                    // Moving right wraps from the last step back to step 1 and skips the total.
                    // For example, with 4 entries the index runs 0→1→2→3→1.
                    if (this.CurrentSumValueIndex + 1 > WorkoutRecording.GetInstance.CurrentSummValues.Count - 1)
                    {
                        this.CurrentSumValueIndex = 1;
                    }
                    else
                    {
                        this.CurrentSumValueIndex++;
                    }

                    this.SetValues(this.CurrentSumValueIndex);

                    // Keeps the combo box in step; its SelectionChanged handler sees an equal
                    // index and does nothing.
                    this.cbTotalStep.SelectedIndex = this.CurrentSumValueIndex;
                }
            }
            else if (GuiHelper.IsPointInControl(p, this.bStepLeft) && this.Navi.IsVisible)
            {
                if (WorkoutRecording.GetInstance.CurrentSummValues.Count > 2)
                {
                    // Moving left from step 1 (or from the total) lands on the total and never
                    // wraps to the last step. SetTotalMode has already called SetValues, so the
                    // next line repeats that work for index 0.
                    if (this.CurrentSumValueIndex - 1 < 1)
                    {
                        this.SetTotalMode();
                    }
                    else
                    {
                        this.CurrentSumValueIndex--;
                    }

                    this.SetValues(this.CurrentSumValueIndex);

                    this.cbTotalStep.SelectedIndex = this.CurrentSumValueIndex;
                }
            }
        }

        /// <summary>
        /// Builds one combo item per entry in CurrentSummValues, each labeled with its position.
        /// Clearing the items and setting SelectedIndex fire SelectionChanged once the handler is
        /// subscribed.
        /// </summary>
        public void Reset()
        {
            this.cbTotalStep.Items.Clear();
            while (this.cbTotalStep.Items.Count < WorkoutRecording.GetInstance.CurrentSummValues.Count)
            {
                this.cbTotalStep.Items.Add(GuiHelper.GetString("Step") + " " + this.cbTotalStep.Items.Count);
            }

            // With exactly two entries (total plus one step), only the first item is kept. Navi is
            // then collapsed below because a single item remains.
            if (WorkoutRecording.GetInstance.CurrentSummValues.Count == 2)
            {
                this.cbTotalStep.Items.RemoveAt(this.cbTotalStep.Items.Count - 1);
            }

            this.cbTotalStep.SelectedIndex = 0;

            this.Navi.Visibility = this.cbTotalStep.Items.Count == 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Index 0 is the total view: time comes from the run time in BasicControl and the step
        /// count from the last record. Every other value, including the total's averages and
        /// maxima, comes from CurrentSummValues[valueIndex]. The index must therefore be inside
        /// that list.
        /// </summary>
        public void SetValues(int valueIndex)
        {
            if (valueIndex == 0)
            {
                this.DetailTime.SetValues(string.Empty, TimeValueConverter.FormatTime(BasicControl.GetInstance.CurrentProfileTimeInThisRun), TimeValueConverter.GetUnitStringForTime((uint)BasicControl.GetInstance.CurrentProfileTimeInThisRun), string.Empty, string.Empty, string.Empty);
            }
            else
            {
                this.DetailTime.SetValues(string.Empty, TimeValueConverter.FormatTime(WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].TimeInStep), TimeValueConverter.GetUnitStringForTime((uint)WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].TimeInStep), string.Empty, string.Empty, string.Empty);
            }

            // "ø" marks the average and "max." the maximum, and Unit1/Unit2 repeat the same unit
            // for both rows. The same pattern is used by the later two-row tiles.
            this.DetailHeartRate.SetValues("ø", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].AvgHeartRate.ToString(), "bpm", "max.", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MaxHeartRate.ToString(), "bpm");
            
            // Fitkids
            int timeIndaniger;
            if (BasicControl.GetInstance.CurrentProfile != null && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Fitkids)
            {
                timeIndaniger = BasicControl.GetInstance.CurrentTimeinMainSteps;
                // A non-positive main-step time is shown as "-" with a fixed mm:ss unit instead of
                // a formatted time.
                if (timeIndaniger <= 0)
                {
                    this.DetailFitkids.SetValues(string.Empty, "-", "mm:ss", string.Empty, string.Empty, string.Empty);
                }
                else
                {
                    this.DetailFitkids.SetValues(string.Empty, TimeValueConverter.FormatTime(timeIndaniger), TimeValueConverter.GetUnitStringForTime((uint)timeIndaniger), string.Empty, string.Empty, string.Empty);
                }

                this.DetailFitkids.SetHeader(GuiHelper.GetString("Fitkids"));
            }

            // Step cnt
            if (valueIndex == 0)
            {
                this.DetailStepCount.SetValues(string.Empty, WorkoutRecording.GetInstance.GetLastRecord.Steps.ToString(), string.Empty, string.Empty, string.Empty, string.Empty);
            }
            else
            {
                this.DetailStepCount.SetValues(string.Empty, WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].StepsInStep.ToString(), string.Empty, string.Empty, string.Empty, string.Empty);
            }

            this.DetailStepLength.SetValues("ø", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].AvgStepLength.ToString("N0"), "cm", "max.", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MaxStepLength.ToString("N0"), "cm");
            this.DetailCadence.SetValues("ø", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].AvgStepCadence.ToString("N0"), "1/min", "max.", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MaxStepCadence.ToString(), "1/min");

            // TEST PWC
            if (BasicControl.GetInstance.CurrentProfile == BEStandardProfiles.Instance.PWCTest.MyProfile)
            {
                // The PWC result is recalculated on every refresh, so switching steps or language
                // also reruns CalcResult.
                BEStandardProfiles.Instance.PWCTest.CalcResult();
                // A result is shown only when the test has finished and the result is non-zero;
                // otherwise the tile shows "n/a" and a header without the norm rating.
                if (BEStandardProfiles.Instance.PWCTest.IsFinished && BEStandardProfiles.Instance.PWCTest.PWCResult != 0)
                {
                    this.DetailPWC.SetValues(string.Empty, BEStandardProfiles.Instance.PWCTest.PWCResult.ToString("N2"), "W / Kg", string.Empty, BEStandardProfiles.Instance.PWCTest.PWCAssessment.ToString("N2"), "%");
                    // The sign of PWCAssessment decides the caption: negative reads BelowNorm,
                    // zero or positive reads AboveNorm.
                    this.DetailPWC.SetHeader("PWC " + BEStandardProfiles.Instance.PWCTest.AbortHR.ToString() + " (" + GuiHelper.GetString(BEStandardProfiles.Instance.PWCTest.PWCAssessment < 0 ? "BelowNorm" : "AboveNorm") + ")");
                }
                else
                {
                    this.DetailPWC.SetValues(string.Empty, "n/a", string.Empty, string.Empty, string.Empty, string.Empty);
                    this.DetailPWC.SetHeader("PWC " + BEStandardProfiles.Instance.PWCTest.AbortHR.ToString());
                }
            }

            // For other profiles the PWC tile is Hidden, not Collapsed, so it keeps its grid
            // space. The MET tile is shown exactly when the PWC tile is not.
            this.DetailPWC.Visibility = (BasicControl.GetInstance.CurrentProfile == BEStandardProfiles.Instance.PWCTest.MyProfile) ? Visibility.Visible : Visibility.Hidden;
            this.DetailFitkids.Visibility = BasicControl.GetInstance.CurrentProfile != null && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Fitkids ? Visibility.Visible : Visibility.Collapsed;
            this.DetailMET.Visibility = this.DetailPWC.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

            if (OptionsManagement.IsBicycleErgometer)
            {
                this.DetailPower.SetValues("ø", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].AvgPower.GetValueStringForCurrentUnit(1), PowerValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentPowerUnit), "max.", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MaxPower.GetValueStringForCurrentUnit(1), PowerValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentPowerUnit));
                this.DetailRPM.SetValues("ø", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].AvgRPM.ToString("N1"), "1/min", "max.", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MaxRPM.ToString("N0"), "1/min");
                this.DetailTorque.SetValues("ø", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].AvgTorque.ToString("N1"), "Nm", "max.", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MaxTorque.ToString("N0"), "Nm");
                
                this.DetailElevation.Visibility = Visibility.Collapsed;
                
                // Moves the speed tile to row 3, column 2 of the grid.
                this.DetailSpeed.SetValue(Grid.RowProperty, 3);
                this.DetailSpeed.SetValue(Grid.ColumnProperty, 2);
                
                this.DetailPower.Visibility = this.DetailTorque.Visibility = this.DetailRPM.Visibility = Visibility.Visible;
                // Overrides the line above for the RPM tile only: it is hidden during the PWC
                // test.
                this.DetailRPM.Visibility = BasicControl.GetInstance.CurrentProfile == BEStandardProfiles.Instance.PWCTest.MyProfile ? Visibility.Collapsed : Visibility.Visible;

                // On the ergometer, distance and speed appear only for a QuickStart profile, and
                // their values are filled only in that case.
                this.DetailDistance.Visibility = this.DetailSpeed.Visibility = BasicControl.GetInstance.CurrentProfile != null && BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.QuickStart ? Visibility.Visible : Visibility.Collapsed;

                if (this.DetailSpeed.Visibility == Visibility.Visible)
                {
                    // The decimal count follows the display unit: 3 for km, 0 for m and 2 for any
                    // other unit.
                    this.DetailDistance.SetValues(string.Empty, DistanceValue.GetValueString(WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MyDistance_m, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.km ? 3 : (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 0 : 2)), DistanceValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit), String.Empty, String.Empty, String.Empty);
                    this.DetailSpeed.SetValues("ø", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].AvgSpeed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed), SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), "max.", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MaxSpeed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed), SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit));
                }
            }
            else
            {
                this.DetailSpeed.SetValues("ø", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].AvgSpeed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed), SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit), "max.", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MaxSpeed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed), SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit));
                this.DetailElevation.SetValues("ø", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].AvgElevation.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation), ElevationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit), "max.", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MaxElevation.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation), ElevationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit));
                // Altitude difference is always shown in meters with one decimal, whatever
                // distance unit is selected.
                this.DetailAltitude.SetValues(string.Empty, DistanceValue.GetValueString(WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MyAltitudeDistance_m, DistanceValue.DistanceUnitEnum.m, DistanceValue.DistanceUnitEnum.m, 1), "m", string.Empty, string.Empty, string.Empty);
                this.DetailDistance.SetValues(string.Empty, DistanceValue.GetValueString(WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MyDistance_m, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.km ? 3 : (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 0 : 2)), DistanceValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit), string.Empty, string.Empty, string.Empty);

                this.DetailSpeed.Visibility = this.DetailElevation.Visibility = this.DetailDistance.Visibility = Visibility.Visible;
                this.DetailPower.Visibility = this.DetailTorque.Visibility = this.DetailRPM.Visibility = Visibility.Collapsed;
            }

            // Energy is stored in kcal, converted to the selected display unit and shown without
            // decimals.
            this.DetailEnergy.SetValues(string.Empty, EnergyValue.GetValueString(WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].MyEnergyConsumption_kcal, EnergyValue.EnergyUnitEnum.kcal, DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit, 0), EnergyValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit), string.Empty, string.Empty, string.Empty);
            this.DetailMET.SetValues("ø", WorkoutRecording.GetInstance.CurrentSummValues[valueIndex].AvgMET.ToString("N0"), string.Empty, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// External key changes have no effect on this view.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Keyboard input is ignored by this view.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        /// <summary>
        /// Always returns false, whatever the view's state.
        /// </summary>
        public bool DoGUIBack()
        {
            return false;
        }
    }
}
