/*
 * Shows a profile before it is started and passes the user's decision back. The profile and a
 * result callback arrive through SetProfileToShow, which queues the name, description, chart,
 * total time and step table onto the dispatcher. The chart comes from MakeProfileImage, which
 * turns the option limits for speed or power and elevation into pixel scale factors for
 * Chart.SetProfile. The table comes from SetProfileTable, which rebuilds the ProfileTable grid
 * with one header row and one row per step. Release hit-tests the abort and start buttons, raises
 * the matching event and then calls the stored callback with false or true.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.Communication.Protocols.ExtendedRemote;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for ExternalProfileToStart.xaml
    /// </summary>
    public partial class ExternalProfileToStart : UserControl, IGuiDialog
    {
        public event EventHandler Abort;
        public event EventHandler Start;

        /// <summary>
        /// Construktor
        /// </summary>
        public ExternalProfileToStart()
        {
            InitializeComponent();
            // Subscribing keeps the texts in step with later language switches, and the direct
            // call fills them once at construction.
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// Set the current language for the text in the dialog
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            ProfileSteps.Text = GuiHelper.GetString("ProfileSteps");
            tAbort.Text = GuiHelper.GetString("Abort");
            Header.Text = GuiHelper.GetString("ExtProfileStart");
            tStartProfile.Text = GuiHelper.GetString("ProfileStart");

            // No profile is set yet when the constructor calls this, so the name line is only
            // refreshed after SetProfileToShow.
            if (MyCurrentSelectedProfile != null)
            {
                // An empty DefaultName clears the name line instead of showing the label alone.
                tbProfileName.Text = (MyCurrentSelectedProfile.DefaultName != "") ? GuiHelper.GetString("ProfileName") + ": " + MyCurrentSelectedProfile.DefaultName : "";
            }
        }

        /// <summary>
        /// Read by the owner after Start to learn which profile was confirmed. It is the same
        /// object passed to SetProfileToShow.
        /// </summary>
        public Logic.Control.BasicProfile ProfileToStart => MyCurrentSelectedProfile;

        #region private members

        //current profile to show
        private BasicProfile MyCurrentSelectedProfile;

        /// <summary>
        /// Set by SetProfileToShow and called by Release with false on abort and true on start.
        /// </summary>
        private ExtendedRemote_Service_IDevice.StartProfileEventArgs.ResultDelegate ResultCallback;

        //show the profile-description if available
        public void SetProfileToShow(BasicProfile p, ExtendedRemote_Service_IDevice.StartProfileEventArgs.ResultDelegate resultCallback)
        {
            // Both fields are set synchronously, before the queued UI work runs, so ProfileToStart
            // and Release see the new profile at once.
            MyCurrentSelectedProfile = p;
            ResultCallback = resultCallback;

            // do async
            Dispatcher.InvokeAsync(async () =>
            {
                // Profile Name
                tbProfileName.Text = (p.DefaultName != "") ? GuiHelper.GetString("ProfileName") + ": " + p.DefaultName : "";

                // Profile Description
                string lang = DisplayOptionsManagement.GetLanguageCode(DisplayOptionsManagement.GetInstance.CurrentLanguage);
                // Descriptions are keyed by the current language code, and a profile without one
                // for that language shows no text.
                OptionalProfileDescription.Text = p.Description.ContainsKey(lang) ? p.Description[lang] : "";

                // Profile Image
                MakeProfileImage();

                // The chart, total time and table all read MyCurrentSelectedProfile rather than p.
                // Both refer to the same object here.
                SetTotalIntervalValue();

                // Profile Data Table
                SetProfileTable();
            });
        }

        /// <summary>
        /// Set the TotalIntervalValue
        /// </summary>
        private void SetTotalIntervalValue()
        {
            // Time
            if (MyCurrentSelectedProfile.TimeLength != null)
            {
                // Whole-second lengths are shown with FormatTime, and fractional ones in
                // milliseconds. For example, 90.0 gives FormatTime(90), while 90.5 gives
                // FormatTimeMilliSeconds(90500).
                if (MyCurrentSelectedProfile.TimeLength == (int)MyCurrentSelectedProfile.TimeLength)
                {
                    TotalTime.Text = GuiHelper.GetString("TotalTime") + ": " + TimeValueConverter.FormatTime((int)MyCurrentSelectedProfile.TimeLength) + " " + TimeValueConverter.GetUnitStringForTime((uint)MyCurrentSelectedProfile.TimeLength);
                }
                else
                {
                    TotalTime.Text = GuiHelper.GetString("TotalTime") + ": " + TimeValueConverter.FormatTimeMilliSeconds((int)(MyCurrentSelectedProfile.TimeLength * 1000)) + " " + TimeValueConverter.GetUnitStringForTimeMilli((uint)MyCurrentSelectedProfile.TimeLength * 1000);
                }
            }
            else
            {
                TotalTime.Text = "";
            }
        }

        void SetProfileTable()
        {
            // Old rows and cells are cleared first, so the early returns below leave an empty
            // table instead of the previous profile's data.
            ProfileTable.Children.Clear();
            ProfileTable.RowDefinitions.Clear();

            // A table is built only for a non-null, non-perturbation profile with at least one
            // step.
            if ((MyCurrentSelectedProfile != null) && (MyCurrentSelectedProfile.SpecialProfileIndicator != BasicProfile.SpecialProfile.Perturbation) && (MyCurrentSelectedProfile.ProfileSteps.Count > 0))
            {
                if (MyCurrentSelectedProfile == RMStandardTests.UKKProfile)
                {
                    // Profile Table für UKK nicht anzeigen
                    return;
                }

                // Only time-based or distance-based profiles get a table, because column 3 shows
                // either time or distance.
                if (!MyCurrentSelectedProfile.IsTimeProfile && !MyCurrentSelectedProfile.IsDistanceProfile)
                {
                    return;
                }

                FontFamily fontFamily = new FontFamily("Arial");

                #region header
                // Row 0 is the header. The five columns are step, heart rate, speed or
                // power/torque, time or distance, and elevation.
                ProfileTable.RowDefinitions.Add(new RowDefinition());

                // The background rectangle spans all five columns and is added before the texts,
                // so it is drawn beneath them.
                System.Windows.Shapes.Rectangle r = new System.Windows.Shapes.Rectangle();
                r.Fill = GuiHelper.BrushTableHeaderRow;
                r.SetValue(Grid.ColumnSpanProperty, 5);
                r.SetValue(Grid.RowProperty, 0);
                ProfileTable.Children.Add(r);

                TextBlock tb = new TextBlock();
                tb.FontFamily = fontFamily;
                tb.FontWeight = FontWeights.Bold;
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.FontStretch = FontStretches.Condensed;
                tb.FontSize = 20;
                tb.SetValue(Grid.RowProperty, 0);
                tb.SetValue(Grid.ColumnProperty, 0);
                tb.Text = GuiHelper.GetString("StepOnly");
                ProfileTable.Children.Add(tb);

                tb = new TextBlock();
                tb.FontFamily = fontFamily;
                tb.FontStretch = FontStretches.Condensed;
                tb.FontSize = 20;
                tb.FontWeight = FontWeights.Bold;
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.SetValue(Grid.RowProperty, 0);
                tb.SetValue(Grid.ColumnProperty, 1);
                tb.TextAlignment = TextAlignment.Center;
                tb.TextWrapping = TextWrapping.Wrap;
                tb.Text = GuiHelper.GetString("HeartRate") + System.Environment.NewLine + "[bpm]";
                ProfileTable.Children.Add(tb);

                tb = new TextBlock();
                tb.FontFamily = fontFamily;
                tb.FontStretch = FontStretches.Condensed;
                tb.FontSize = 20;
                tb.FontWeight = FontWeights.Bold;
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.SetValue(Grid.RowProperty, 0);
                tb.SetValue(Grid.ColumnProperty, 2);
                // On a bicycle ergometer column 2 shows power or torque, depending on the profile.
                // Otherwise it shows speed in the current speed unit.
                if (OptionsManagement.IsBicycleErgometer)
                {
                    if (MyCurrentSelectedProfile.IsPowerProfile)
                    {
                        tb.Text = GuiHelper.GetString("Power") + System.Environment.NewLine + "[W]";
                    }
                    else if (MyCurrentSelectedProfile.IsTorqueProfile)
                    {
                        tb.Text = GuiHelper.GetString("Torque") + System.Environment.NewLine + "[Nm]";
                    }
                    else
                    {
                        tb.Text = "";
                    }
                }
                else
                {
                    tb.Text = GuiHelper.GetString("Speed") + System.Environment.NewLine + "[" + SpeedValue.GetCurrentUnitString() + "]";
                }
                tb.TextAlignment = TextAlignment.Center;
                ProfileTable.Children.Add(tb);

                tb = new TextBlock();
                tb.FontFamily = fontFamily;
                tb.FontStretch = FontStretches.Condensed;
                tb.FontSize = 20;
                tb.FontWeight = FontWeights.Bold;
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.SetValue(Grid.RowProperty, 0);
                tb.SetValue(Grid.ColumnProperty, 3);
                // Column 3 is labeled time for time profiles. Any other profile that passed the
                // earlier check is a distance profile, shown in meters.
                if (MyCurrentSelectedProfile.IsTimeProfile)
                {
                    tb.Text = GuiHelper.GetString("Time") + System.Environment.NewLine + "[mm:ss]";
                }
                else
                {
                    tb.Text = GuiHelper.GetString("Distance") + System.Environment.NewLine + "[m]";
                }
                tb.TextAlignment = TextAlignment.Center;
                ProfileTable.Children.Add(tb);

                tb = new TextBlock();
                tb.FontFamily = fontFamily;
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.FontStretch = FontStretches.Condensed;
                tb.FontSize = 20;
                tb.FontWeight = FontWeights.Bold;
                tb.SetValue(Grid.RowProperty, 0);
                tb.SetValue(Grid.ColumnProperty, 4);
                // The elevation column keeps an empty header on a bicycle ergometer.
                if (OptionsManagement.IsBicycleErgometer)
                {
                    tb.Text = "";
                }
                else
                {
                    tb.Text = GuiHelper.GetString("Elevation") + System.Environment.NewLine + "[" + ElevationValue.GetCurrentUnitString() + "]";
                }
                tb.TextAlignment = TextAlignment.Center;
                ProfileTable.Children.Add(tb);
                #endregion

                #region content
                // Numbering starts at 1 because row 0 holds the header. The same number is the
                // grid row and the step number shown in column 0.
                int index = 1;
                foreach (BasicProfileStep BPS in MyCurrentSelectedProfile.ProfileSteps)
                {
                    // Even rows (2, 4, …) get the alternate background, which stripes the table.
                    if (index % 2 == 0)
                    {
                        r = new System.Windows.Shapes.Rectangle();
                        r.Fill = GuiHelper.BrushTableAlternateRow;
                        r.SetValue(Grid.ColumnSpanProperty, 5);
                        r.SetValue(Grid.RowProperty, index);
                        ProfileTable.Children.Add(r);
                    }

                    ProfileTable.RowDefinitions.Add(new RowDefinition());

                    tb = new TextBlock();
                    tb.HorizontalAlignment = HorizontalAlignment.Center;
                    tb.FontFamily = fontFamily;
                    tb.FontStretch = FontStretches.Condensed;
                    tb.FontSize = 20;
                    tb.TextAlignment = TextAlignment.Center;
                    tb.SetValue(Grid.RowProperty, index);
                    tb.SetValue(Grid.ColumnProperty, 0);
                    tb.Text = index.ToString();
                    ProfileTable.Children.Add(tb);

                    tb = new TextBlock();
                    tb.HorizontalAlignment = HorizontalAlignment.Center;
                    tb.FontFamily = fontFamily;
                    tb.FontStretch = FontStretches.Condensed;
                    tb.FontSize = 20;
                    tb.SetValue(Grid.RowProperty, index);
                    tb.SetValue(Grid.ColumnProperty, 1);
                    // Heart-rate steps put a small icon, right-aligned, in the same cell as the
                    // centered value. The value is the midpoint of MinHeartRate and MaxHeartRate
                    // plus 0.5, shown with no decimals.
                    if (BPS is RMProfileStepHeartRate)
                    {
                        Image img = new Image();
                        img.Source = (BitmapImage)Resources["HeartRateSmall"];
                        img.Width = 20;
                        img.HorizontalAlignment = HorizontalAlignment.Right;
                        img.SetValue(Grid.RowProperty, index);
                        img.SetValue(Grid.ColumnProperty, 1);
                        ProfileTable.Children.Add(img);
                        tb.Text = " " + (((((RMProfileStepHeartRate)BPS).MaxHeartRate + ((RMProfileStepHeartRate)BPS).MinHeartRate) / 2) + 0.5).ToString("N0");
                    }
                    else
                    {
                        tb.Text = "-";
                    }
                    ProfileTable.Children.Add(tb);

                    tb = new TextBlock();
                    tb.FontFamily = fontFamily;
                    tb.HorizontalAlignment = HorizontalAlignment.Center;
                    tb.FontStretch = FontStretches.Condensed;
                    tb.FontSize = 20;
                    tb.SetValue(Grid.RowProperty, index);
                    tb.SetValue(Grid.ColumnProperty, 2);
                    // Treadmill standard steps show speed with one decimal. Bicycle steps show
                    // power with no decimals, otherwise torque, otherwise "-". Heart-rate steps
                    // show their speed ceiling prefixed "max.". Any other step type leaves the
                    // cell empty.
                    if (BPS is RMProfileStepStandard)
                    {
                        if (((RMProfileStepStandard)BPS).SpeedValue == null)
                        {
                            tb.Text = "-";
                        }
                        else
                        {
                            tb.Text = ((RMProfileStepStandard)BPS).SpeedValue.GetValueStringForCurrentUnit(1);
                        }
                    }
                    else if (BPS is Logic.Control.Bicycle.BEProfileStepStandard)
                    {
                        if (((Logic.Control.Bicycle.BEProfileStepStandard)BPS).PowerValue != null)
                        {
                            tb.Text = ((Logic.Control.Bicycle.BEProfileStepStandard)BPS).PowerValue.GetValueStringForCurrentUnit(0);
                        }
                        else if (((Logic.Control.Bicycle.BEProfileStepStandard)BPS).TorqueValue != null)
                        {
                            tb.Text = ((Logic.Control.Bicycle.BEProfileStepStandard)BPS).TorqueValue.Value.ToString("N0");
                        }
                        else
                        {
                            tb.Text = "-";
                        }
                    }
                    else
                    {
                        if (BPS is RMProfileStepHeartRate)
                        {
                            tb.Text = "max. " + ((RMProfileStepHeartRate)BPS).MaxSpeedValue.GetValueStringForCurrentUnit(1);
                        }
                    }
                    ProfileTable.Children.Add(tb);

                    tb = new TextBlock();
                    tb.FontFamily = fontFamily;
                    tb.HorizontalAlignment = HorizontalAlignment.Center;
                    tb.FontStretch = FontStretches.Condensed;
                    tb.FontSize = 20;
                    tb.SetValue(Grid.RowProperty, index);
                    tb.SetValue(Grid.ColumnProperty, 3);

                    // A time interval of int.MaxValue marks an open-ended step and is shown as ∞.
                    // Other times go through FormatTime, and distance intervals show the raw
                    // value.
                    if (BPS.Interval.Type == IntervalType.TypeEnum.Time)
                    {
                        if (BPS.Interval.Value == int.MaxValue)
                        {
                            tb.Text = "∞";
                        }
                        else
                        {
                            tb.Text = TimeValueConverter.FormatTime(BPS.Interval.Value);
                        }
                    }
                    else
                    {
                        tb.Text = BPS.Interval.Value.ToString();
                    }
                    ProfileTable.Children.Add(tb);

                    tb = new TextBlock();
                    tb.FontFamily = fontFamily;
                    tb.HorizontalAlignment = HorizontalAlignment.Center;
                    tb.FontStretch = FontStretches.Condensed;
                    tb.FontSize = 20;
                    tb.SetValue(Grid.RowProperty, index);
                    tb.SetValue(Grid.ColumnProperty, 4);

                    // Standard steps show their elevation with one decimal, or "-" if none is set.
                    // Heart-rate steps show their elevation floor prefixed "min.".
                    if (BPS is RMProfileStepStandard)
                    {
                        if (((RMProfileStepStandard)BPS).ElevationValue == null)
                        {
                            tb.Text = "-";
                        }
                        else
                        {
                            tb.Text = ((RMProfileStepStandard)BPS).ElevationValue.GetValueStringForCurrentUnit(1);
                        }
                    }
                    else
                    {
                        if (BPS is RMProfileStepHeartRate)
                        {
                            if (((RMProfileStepHeartRate)BPS).MinElevationValue == null)
                            {
                                tb.Text = "-";
                            }
                            else
                            {
                                tb.Text = "min. " + ((RMProfileStepHeartRate)BPS).MinElevationValue.GetValueStringForCurrentUnit(1);
                            }
                        }
                    }
                    ProfileTable.Children.Add(tb);

                    // Advances both the grid row and the displayed step number for the next step.
                    index++;
                }
                #endregion

            }
        }

        /// <summary>
        /// Individuelles Profilbild erstellen
        /// </summary>
        void MakeProfileImage()
        {
            // Drawing area of the chart in pixels: 605 wide and 255 high.
            double YAxis_Width = 605;
            int YAxis_Height = 255;

            BasicProfile p = MyCurrentSelectedProfile;

            int marginTop = 5;
            int marginBottom = 5;

            // Geschwindigkeit, oder Leistung
            double YAxis_MaxValue1 = OptionsManagement.IsBicycleErgometer ? OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W) : OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.kmh);
            double YAxis_MinValue1 = OptionsManagement.IsBicycleErgometer ? 0 : OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.kmh);

            // Steigung
            double YAxis_MaxValue2 = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
            double YAxis_MinValue2 = OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);

            double YAxis_Center = 0;

            // The center line sits above the bottom by half the lowest minimum, scaled by the
            // usable height (255 - 5 - 5 - 5 = 240) over half the full range. For example, with
            // min -10 and max 25 the scale is 240 / 17.5 ≈ 13.71 and the offset is 5 × 13.71 ≈
            // 68.6, so the center is 255 - 68.6 - 5 ≈ 181.4.
            YAxis_Center = YAxis_Height - (System.Math.Abs(System.Math.Min(YAxis_MinValue1, YAxis_MinValue2) / 2) * (System.Math.Abs((YAxis_Height - marginTop - marginBottom - 5) / ((System.Math.Max(YAxis_MaxValue1, YAxis_MaxValue2) - System.Math.Min(YAxis_MinValue1, YAxis_MinValue2)) / 2)))) - 5;

            // These are pixels per unit above the center (center / max) and below it (remaining
            // height / |min|), computed separately for the first axis and for elevation.
            double YAxis_Factor1_Top = System.Math.Abs(YAxis_Center / YAxis_MaxValue1);
            double YAxis_Factor1_Bottom = System.Math.Abs((YAxis_Height - YAxis_Center) / YAxis_MinValue1);

            double YAxis_Factor2_Top = System.Math.Abs(YAxis_Center / YAxis_MaxValue2);
            double YAxis_Factor2_Bottom = System.Math.Abs((YAxis_Height - 5 - YAxis_Center) / YAxis_MinValue2);

            // Pixels per watt over the height minus both margins. For example, a 500 W maximum
            // gives 245 / 500 = 0.49.
            double YAxis_Factor_Power = System.Math.Abs((YAxis_Height - marginTop - marginBottom) / OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W));
            double XAxis_Factor = 1;

            if (p != null)
            {
                if (p.TimeLength.HasValue == true)
                {
                    // The x scale spreads the whole profile across the 605-pixel width, using time
                    // if present and distance otherwise. For example, 1210 s gives 0.5 px per
                    // second.
                    XAxis_Factor = YAxis_Width / p.TimeLength.Value;
                }
                else if(p != null && p.DistanceLength.HasValue == true)
                {
                    XAxis_Factor = YAxis_Width / ((double)p.DistanceLength.Value);
                }
            }

            // A zero length makes the division infinite, so the scale falls back to 1.
            if (Double.IsInfinity(XAxis_Factor))
            {
                XAxis_Factor = 1;
            }

            if (!OptionsManagement.IsBicycleErgometer)
            {
                // When not a bicycle ergometer, the height passed to the chart is the center line
                // rather than the full 255.
                YAxis_Height = (int)YAxis_Center;
            }

            bool res = Chart.SetProfile(p, LineSpeed, LineElevation, LineDistanceAltitude, YAxis_Height, XAxis_Factor, YAxis_Factor1_Top, YAxis_Factor1_Bottom, YAxis_Factor2_Top, YAxis_Factor2_Bottom, YAxis_Factor_Power, false, false);

            // When SetProfile reports false, the chart area's background is made transparent.
            if (!res)
            {
                GridProfileImage.Background = new SolidColorBrush(Colors.Transparent);
            }
        }
        #endregion

        #region gui handling

        /// <summary>
        /// Presses do nothing, and buttons react only on release.
        /// </summary>
        public void Press(Point p)
        {
        }

        /// <summary>
        /// Get pressed Buttons
        /// </summary>
        /// <param name="p">release point</param>
        public void Release(Point p)
        {
            // The event is raised before the callback, so subscribers run before the requester
            // gets the result.
            if (p.IsPointInControl(bAbort, false))
            {
                Abort?.Invoke(this, new EventArgs());
                ResultCallback(false);
            }
            else if (p.IsPointInControl(bStart, false))
            {
                Start?.Invoke(this, new EventArgs());
                ResultCallback(true);
            }
        }


        /// <summary>
        /// Reset the Dialog
        /// <remarks>usualy called after calling StartDialog()</remarks>
        /// </summary>
        public void Reset()
        {
        }


        /// <summary>
        /// Handling of the keybord input
        /// </summary>
        /// <param name="key">key from keybord</param>
        /// <param name="isDown"></param>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Dialog sagen, dass er eine Ebene zurückgehen soll
        /// </summary>
        /// <returns></returns>
        public bool DoGUIBack()
        {
            // Returning false means this dialog handles no back step of its own.
            return false;
        }
        #endregion
    }
}
