/*
 * Draws a live workout chart for a treadmill or a bicycle ergometer. SetProfile turns a profile's
 * steps into target polylines. On each SecondTimer tick, Clockgenerator_SecondTimer samples actual
 * speed or power, grade or cadence, torque, heart rate and distance, and InternalAct appends or
 * extends points on the actual-value lines. SetScale derives the zero line and every vertical
 * scale from the device limits. The horizontal scale is static state shared through the
 * myScalewidth setter: whenever the lines run out of room it shrinks by 10 % and every polyline is
 * converted to the new scale. Event handlers for options, the active control instance, rating
 * points, the cursor and GUI state keep the chart in step, most of them re-posting themselves onto
 * the UI thread first. Reset must run before new data is drawn, because the line-drawing code
 * relies on the starting points it adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Screens;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.HeartRate;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.Treadmill;
using MCU_VI.Logic.Recording;
using MCU_VI.Logic.BaseUnits;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for Chart.xaml
    /// </summary>
    public sealed partial class Chart : UserControl, IGuiDialog
    {
        #region private fields

        /// <summary>
        /// MarginBottom and MarginTop bound the vertical plot area: every scale maps its maximum
        /// value to y = MarginTop, and SetScale puts NullLineY 5 px above the bottom plus any room
        /// needed for negative values. With a 404 px tall control the usable span is 404 − 0 − 33 −
        /// 5 = 366 px.
        /// </summary>
        static int MarginBottom = 0;
        static int MarginTop = 33;

        /// <summary>
        /// Pixels per km/h above the zero line on a treadmill; on the ergometer SetScale stores
        /// pixels per watt here instead. A NaN result is replaced by 1 at the end of SetScale.
        /// </summary>
        private double ScaleSpeedPositive = 0;// Ratio geforderte max. Geschwindigkeit zu Laufband max Geschwindigkeit
        /// <summary>
        /// Pixels per km/h below the zero line, applied only to negative speeds; it divides by
        /// MinSpeed, so it becomes Infinity or NaN when MinSpeed is 0.
        /// </summary>
        private double ScaleSpeedNegative = 0;// Ratio geforderte min. Geschwindigkeit zu Laufband min Geschwindigkeit
        /// <summary>
        /// Pixels per percent grade above the zero line on a treadmill; on the ergometer the blue
        /// line carries cadence, and this holds pixels per rpm with 180 rpm at the top margin.
        /// </summary>
        private double ScaleElevationPositive = 0;
        /// <summary>
        /// Pixels per percent grade below the zero line, used only for negative elevation values.
        /// </summary>
        private double ScaleElevationNegative = 0;
        /// <summary>
        /// Y coordinate of value zero. WPF y grows downward, so every series is drawn at NullLineY
        /// minus value times its scale; changing it without redrawing leaves old points on the
        /// previous baseline.
        /// </summary>
        private double NullLineY = 0;
        /// <summary>
        /// Pixels per bpm, chosen so that MaxHeartRate from the display options lands on MarginTop;
        /// SetScale computes it last because it depends on NullLineY.
        /// </summary>
        private double ScaleHeartRate = 0;
        /// <summary>
        /// Pixels per watt for the green line on the ergometer. RescalePowerForBike reads the
        /// previous value to convert existing points, so it is replaced only after that conversion.
        /// </summary>
        private double ScalePower = 0;
        /// <summary>
        /// Pixels per Nm for the orange torque line, with MaxTorque from the options at the top
        /// margin.
        /// </summary>
        private double ScaleTorque = 0;

        /// <summary>
        /// Set by SetSize; selects whether SpaceLeftbeforeScroll measures against ChartSmallSize or
        /// the 1232 px layout.
        /// </summary>
        private bool CharSizeIsSmall = false;


        // Private Member für sSaved (Zustand gespeichert)
        private bool sSaved = false;
        // Private Member für sWidth (Breite gespeichert)
        private double sWidth = 0d;
        // Private Member für sHeigth (Höhe gespeichert)
        private double MysHeigth = 0d;
        // Private Member für sDep (Parent Grid gespeichert)
        private Grid sDep = null;
        // Private Member für RunControlGrid (Haupt-GUI Dialog Grid)
        public Grid RunControlGrid = null;
        // Temporärer Member, um bei beschleunigter Wiederherstellung Mehrfachausführung auszuschließen
        private bool alreadyRestoring = false;

        /// <summary>
        /// Target heart rate drawn on the previous tick. InternalAct compares it with the new
        /// target to decide whether to open a new rectangle in ClipTargetHeartRateHistory, widen
        /// the last one or shorten it.
        /// </summary>
        private double LastTargetHeartRateHistory = 0d;

        /// <summary>
        /// Horizontal scale captured by SaveVisualState and put back by RestoreVisualState,
        /// together with the saved width, height and parent grid.
        /// </summary>
        private double sscaleWidthX = 1d;
        #endregion

        private int CurrentScrollPoint = 800;

        #region Scalings

        /// <summary>
        /// Backing field for ScaleAltitude, the pixels per meter of accumulated altitude on the
        /// distance profile line. It is static so the static SetProfile can publish the scale it
        /// used for the run chart; InternalAct and LoadOverlay recompute it from MaxAltitude and
        /// MinAltitude.
        /// </summary>
        static double MyScaleAltitude = 0;
        private static double ScaleAltitude
        {
            get { return MyScaleAltitude; }
            set { MyScaleAltitude = value; }
        }

        /// <summary>
        /// Unit of the x axis: Time plots seconds, Distance plots meters, and None marks a profile
        /// that is neither time nor distance based.
        /// </summary>
        public enum ChartMode
        {
            Time,
            Distance,
            None
        }

        /// <summary>
        /// Static, so the static SetProfile and every Chart instance read and write the same mode.
        /// </summary>
        static ChartMode MyCurrentMode = ChartMode.Time;

        public static ChartMode CurrentMode
        {
            get { return MyCurrentMode; }
            // Assigning a mode reloads an already loaded overlay into the chart returned by
            // Run.GetChart(), because LoadOverlay places overlay points by record time in Time
            // mode and by record distance in Distance mode. The reload runs even when the assigned
            // value equals the current one.
            set
            {
                MyCurrentMode = value;
                if (Overlay.Instance.IsLoaded())
                    Run.GetChart().LoadOverlay();
            }
        }

        /// <summary>
        /// Highest and lowest accumulated altitude in meters along a distance profile. SetProfile
        /// resets both to 0 for distance profiles before scanning the steps, so the range always
        /// contains 0; LoadOverlay can raise MaxAltitude when the overlay ends higher.
        /// </summary>
        static double MaxAltitude = 0d;
        static double MinAltitude = 0d;


        #endregion

        /// <summary>
        /// Rating markers currently on MyCanvas. ScaleBorgs moves them when the horizontal scale
        /// changes, the removal handler drops single entries, and Reset clears the list.
        /// </summary>
        private List<RatingElement> MyBorgs = new List<RatingElement>();

        /// <summary>
        /// Power in watts drawn at the top margin. It starts at 500; InternalAct raises it to 1000
        /// once actual power exceeds it, and Reset sets it back to 500.
        /// </summary>
        private double MyMaxPowerForChart_W = 500;
        #region function for MaxPowerForChart_W
        /// <summary>
        /// Geht immer in Watt
        /// </summary>
        private double MaxPowerForChart_W
        {
            get
            {
                return MyMaxPowerForChart_W;
            }
            set
            {
                // Equal values return early. Otherwise the existing green points are converted
                // with the old ScalePower before SetScale overwrites it, which is why
                // RescalePowerForBike must run first.
                if (value == MyMaxPowerForChart_W) return;
                MyMaxPowerForChart_W = value;
                RescalePowerForBike(value);
                SetScale();
            }
        }

        /// <summary>
        /// Recovers each green point's watt value from its y with the current ScalePower and
        /// redraws it with the new scale, keeping x. Example: NullLineY 399 and MarginTop 33 give a
        /// 366 px span; going from 500 to 1000 W changes the scale from 0.732 to 0.366 px/W, so a
        /// point at y 216 (250 W) moves to 399 − 91.5 = 307.5.
        /// </summary>
        private void RescalePowerForBike(double newMaxPower)
        {
            double NewScalePower = Math.Abs(NullLineY - MarginTop) / newMaxPower;
            for (int i = 0; i < LineGreen.Points.Count; ++i)
            {
                // The watt value is not stored with a point, so it is derived back from the
                // point's distance to the zero line.
                double alterPointToPower = (NullLineY - LineGreen.Points[i].Y) / ScalePower;
                LineGreen.Points[i] = new Point(LineGreen.Points[i].X, NullLineY - alterPointToPower * NewScalePower);
            }
            ScalePower = NewScalePower;
        }

        /// <summary>
        /// Derives NullLineY and every vertical scale from the device limits and the current
        /// Height, then writes the axis labels and positions the guide lines. Lines that are
        /// already drawn are not rescaled here, so the option handler follows this call with Reset.
        /// </summary>
        private void SetScale()
        {
            // On the run screen the saved size is restored first, so Height below is the run
            // layout's height. RestoreVisualState calls SetScale itself; that nested call finds
            // alreadyRestoring set and does not restore again.
            if (GuiState.TheInstance.CurrentState == State.Run)
            {
                RestoreVisualState();
            }
            double MaxSpeed;
            double MinSpeed;
            double MaxElevation;
            double MinElevation;
            // On the ergometer the green line carries power and the blue line carries cadence,
            // both starting at zero, so the zero line sits 5 px above the bottom and the negative
            // guides are hidden.
            if (OptionsManagement.IsBicycleErgometer)
            {
                ScaleYMid_Torque.Visibility = ScaleYMax_Torque.Visibility = Visibility.Visible;
                NullLineY = this.Height - MarginBottom - 5;
                if (double.IsNaN(NullLineY)) NullLineY = this.Height;

                // Example with Height 404: NullLineY is 399 and the span 366 px, so at 500 W each
                // watt takes 0.732 px and each rpm 366 / 180 ≈ 2.03 px.
                ScaleSpeedPositive = ScaleSpeedNegative = Math.Abs(NullLineY - MarginTop) / MaxPowerForChart_W;
                ScaleElevationPositive = ScaleElevationNegative = Math.Abs(NullLineY - MarginTop) / 180;

                ScalePower = Math.Abs(NullLineY - MarginTop) / MaxPowerForChart_W;
                ScaleTorque = Math.Abs(NullLineY - MarginTop) / OptionsManagement.GetInstance.MaxTorque;

                ScaleYMax_Torque.Text = OptionsManagement.GetInstance.MaxTorque.ToString("N0") + " Nm";
                ScaleYMid_Torque.Text = (OptionsManagement.GetInstance.MaxTorque / 2d).ToString("N0") + " Nm";

                ScaleYMax_Speed.Text = MaxPowerForChart_W.ToString("N0") + " W";
                ScaleYMax_Speed.Visibility = Visibility.Visible;
                ScaleYMax_Elevation.Text = "180 rpm";
                ScaleYMid_Elevation.Text = "90 rpm";
                ScaleYMaxMinus_Elevation.Text = "0 rpm";
                ScaleYMax_Speed.Text = MaxPowerForChart_W.ToString("N0") + " W";
                ScaleYMid_Speed.Text = (MaxPowerForChart_W / 2).ToString("N0") + " W";
                ScaleYMaxMinus_Speed.Text = "0 W";

                MaxSpeed = MaxPowerForChart_W;
                MinSpeed = 0;
                MaxElevation = 180;
                MinElevation = 0;

                ScaleYMaxMinus.Visibility = ScaleYMaxMinus_Stroke.Visibility = ScaleYMidMinus.Visibility = ScaleYMidMinus_Stroke.Visibility = LineHighNegativ.Visibility = LineMidNegativ.Visibility = Visibility.Collapsed;
            }
            else
            {
                // On a treadmill, speed in km/h and grade in percent share one pixel span. The
                // larger of the two maxima and the smaller of the two minima decide where zero
                // sits.
                ScaleYMid_Torque.Visibility = ScaleYMax_Torque.Visibility = Visibility.Collapsed;

                MaxSpeed = OptionsManagement.GetInstance.MaxSpeed_wo_Cardio.GetValue(SpeedValue.UnitType.kmh);
                MinSpeed = OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.kmh);

                MaxElevation = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                MinElevation = OptionsManagement.GetInstance.MinElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);

                // The part of the span below zero is |min| / (max − min) of it. Example: Height
                // 404, speed 0 to 20 km/h, grade −5 to 15 %: the span is 366 and the half range
                // 12.5, so 366 / 12.5 = 29.28 and 2.5 × 29.28 = 73.2, giving NullLineY = 404 −
                // 73.2 − 5 = 325.8. With no negative minimum NullLineY is Height − 5.
                NullLineY = Height - Math.Abs(Math.Min(MinSpeed, MinElevation) / 2) * Math.Abs((Height - MarginBottom - MarginTop - 5) / ((Math.Max(MaxSpeed, MaxElevation) - Math.Min(MinSpeed, MinElevation)) / 2)) - 5;
                if (double.IsNaN(NullLineY)) NullLineY = this.Height;
                // Continuing the example: speed gets 292.8 / 20 = 14.64 px per km/h, grade 292.8 /
                // 15 = 19.52 px per percent, and negative grade 73.2 / 5 = 14.64 px per percent. A
                // zero limit yields Infinity or NaN; NaN becomes 1 below, and Infinity is handled
                // when the mid guide is placed.
                ScaleSpeedPositive = Math.Abs(NullLineY - MarginTop) / MaxSpeed;
                ScaleSpeedNegative = Math.Abs((this.Height - NullLineY) / MinSpeed);
                ScaleElevationPositive = Math.Abs(NullLineY - MarginTop) / MaxElevation;
                ScaleElevationNegative = Math.Abs((this.Height - 5 - NullLineY) / MinElevation);

                // Labels are converted from km/h to the user's speed unit and shown with one
                // decimal in the current number format; a non-positive MaxSpeed leaves the label
                // empty and collapsed.
                ScaleYMax_Speed.Text = MaxSpeed > 0 ? (SpeedValue.GetValue(MaxSpeed, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit)).ToString("N1", DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + SpeedValue.GetCurrentUnitString() : "";

                ScaleYMax_Speed.Visibility = MaxSpeed > 0 ? Visibility.Visible : Visibility.Collapsed;
                ScaleYMax_Elevation.Text = (ElevationValue.GetValue(MaxElevation, ElevationValue.ElevationUnitEnum.Percent, DisplayOptionsManagement.GetInstance.CurrentElevationUnit)).ToString("N1", DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + ElevationValue.GetCurrentUnitString();
                ScaleYMid_Speed.Text = MaxSpeed > 0 ? (SpeedValue.GetValue(MaxSpeed / 2, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit)).ToString("N1", DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + SpeedValue.GetCurrentUnitString() : "";

                ScaleYMid_Speed.Visibility = MaxSpeed > 0 ? Visibility.Visible : Visibility.Collapsed;
                ScaleYMid_Elevation.Text = (ElevationValue.GetValue(MaxElevation / 2, ElevationValue.ElevationUnitEnum.Percent, DisplayOptionsManagement.GetInstance.CurrentElevationUnit)).ToString("N1", DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + ElevationValue.GetCurrentUnitString();


                // Negative guides and labels appear only when the minimum speed or the minimum
                // grade is non-zero.
                ScaleYMaxMinus.Visibility = ScaleYMaxMinus_Stroke.Visibility = ScaleYMidMinus.Visibility = ScaleYMidMinus_Stroke.Visibility = LineHighNegativ.Visibility = LineMidNegativ.Visibility = MinElevation != 0 || MinSpeed != 0 ? Visibility.Visible : Visibility.Collapsed;
                if (MinElevation != 0 || MinSpeed != 0)
                {
                    ScaleYMidMinus_Speed.Text = (MinSpeed < 0 ? (SpeedValue.GetValue(MinSpeed / 2, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit)).ToString("N1", DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + SpeedValue.GetCurrentUnitString() : "");
                    ScaleYMidMinus_Speed.Visibility = MinSpeed < 0 ? Visibility.Visible : Visibility.Collapsed;
                    ScaleYMidMinus_Elevation.Text = (MinElevation < 0 ? (ElevationValue.GetValue(MinElevation / 2, ElevationValue.ElevationUnitEnum.Percent, DisplayOptionsManagement.GetInstance.CurrentElevationUnit)).ToString("N1", DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + ElevationValue.GetCurrentUnitString() : "");
                    ScaleYMidMinus_Elevation.Visibility = MinElevation < 0 ? Visibility.Visible : Visibility.Collapsed;

                    // The lower mid guide sits halfway to the minimum. It uses the grade when the
                    // grade goes negative and the speed otherwise; in the example above it lands
                    // at 325.8 + 14.64 × 2.5 = 362.4.
                    if (MinElevation < 0)
                    {
                        ScaleYMidMinus.Margin = new Thickness(15, NullLineY - 17.5 + ScaleElevationNegative * Math.Abs(MinElevation / 2), 0, 0);
                        ScaleYMidMinus_Stroke.Y2 = ScaleYMidMinus_Stroke.Y1 = NullLineY + ScaleElevationNegative * Math.Abs(MinElevation / 2);
                        LineMidNegativ.Y2 = LineMidNegativ.Y1 = NullLineY - 1 + ScaleElevationNegative * Math.Abs(MinElevation / 2);
                    }
                    else if (MinSpeed < 0)
                    {
                        ScaleYMidMinus.Margin = new Thickness(15, NullLineY - 17.5 + ScaleSpeedNegative * Math.Abs(MinSpeed / 2), 0, 0);
                        ScaleYMidMinus_Stroke.Y2 = ScaleYMidMinus_Stroke.Y1 = NullLineY + ScaleSpeedNegative * Math.Abs(MinSpeed / 2);
                        LineMidNegativ.Y2 = LineMidNegativ.Y1 = NullLineY - 1 + ScaleSpeedNegative * Math.Abs(MinSpeed / 2);
                    }

                    ScaleYMaxMinus_Speed.Text = (MinSpeed < 0 ? (SpeedValue.GetValue(MinSpeed, SpeedValue.UnitType.kmh, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit)).ToString("N1", DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + SpeedValue.GetCurrentUnitString() : "");
                    ScaleYMaxMinus_Speed.Visibility = MinSpeed < 0 ? Visibility.Visible : Visibility.Collapsed;

                    ScaleYMaxMinus_Elevation.Visibility = MinElevation < 0 ? Visibility.Visible : Visibility.Collapsed;
                    ScaleYMaxMinus_Elevation.Text = (MinElevation < 0 ? (ElevationValue.GetValue(MinElevation, ElevationValue.ElevationUnitEnum.Percent, DisplayOptionsManagement.GetInstance.CurrentElevationUnit)).ToString("N1", DisplayOptionsManagement.GetInstance.CurrentNumberIfo) + " " + ElevationValue.GetCurrentUnitString() : "");
                    LineHighNegativ.Y2 = LineHighNegativ.Y1 = 402;
                }
            }
            // Heart-rate labels show the full and half MaxHeartRate in bpm on both device types.
            ScaleYMid_HR.Text = (DisplayOptionsManagement.GetInstance.MaxHeartRate / 2d).ToString("N0") + " bpm";
            ScaleYMax_HR.Text = DisplayOptionsManagement.GetInstance.MaxHeartRate.ToString() + " bpm";
            LineHighPositiv.Y2 = LineHighPositiv.Y1 = MarginTop - 1;
            // NaN scales come from 0 / 0, when a limit and its span are both zero; they fall back
            // to 1 so that later products stay finite.
            if (double.IsNaN(ScaleElevationPositive)) ScaleElevationPositive = 1;
            if (double.IsNaN(ScaleElevationNegative)) ScaleElevationNegative = 1;
            if (double.IsNaN(ScaleSpeedPositive)) ScaleSpeedPositive = 1;
            if (double.IsNaN(ScaleSpeedNegative)) ScaleSpeedNegative = 1;
            ScaleYNull_Stroke.Y2 = ScaleYNull_Stroke.Y1 = NullLineY;

            // The upper mid guide marks half the maximum grade, or half the maximum speed when the
            // grade scale is infinite because MaxElevation is 0; when both scales are infinite it
            // is hidden. In the example it lands at 325.8 − 19.52 × 7.5 = 179.4.
            if (!double.IsInfinity(ScaleElevationPositive))
            {
                ScaleYMid.Margin = new Thickness(15, NullLineY - 27d - ScaleElevationPositive * Math.Abs(MaxElevation / 2), 0, 0);
                ScaleYMid_Stroke.Y2 = ScaleYMid_Stroke.Y1 = NullLineY - ScaleElevationPositive * Math.Abs(MaxElevation / 2);
                LineMidPositiv.Y2 = LineMidPositiv.Y1 = NullLineY + 1 - ScaleElevationPositive * Math.Abs(MaxElevation / 2);
                ScaleYMid.Visibility = ScaleYMid_Stroke.Visibility = Visibility.Visible;
            }
            else if (!double.IsInfinity(ScaleSpeedPositive))
            {
                ScaleYMid.Margin = new Thickness(15, NullLineY - 27d - ScaleSpeedPositive * Math.Abs(MaxSpeed / 2), 0, 0);
                ScaleYMid_Stroke.Y2 = ScaleYMid_Stroke.Y1 = NullLineY - ScaleSpeedPositive * Math.Abs(MaxSpeed / 2);
                LineMidPositiv.Y2 = LineMidPositiv.Y1 = NullLineY + 1 - ScaleSpeedPositive * Math.Abs(MaxSpeed / 2);
                ScaleYMid.Visibility = ScaleYMid_Stroke.Visibility = Visibility.Visible;
            }
            else
            {
                ScaleYMid.Visibility = ScaleYMid_Stroke.Visibility = Visibility.Collapsed;
            }
            LineNull.Y2 = LineNull.Y1 = NullLineY;
            // Example: a 292.8 px span and MaxHeartRate 200 give 1.464 px per bpm, so 150 bpm is
            // drawn at 325.8 − 219.6 = 106.2.
            ScaleHeartRate = Math.Abs((NullLineY - MarginTop) / DisplayOptionsManagement.GetInstance.MaxHeartRate);
        }

        #endregion

        #region private methods
        /// <summary>
        /// Option changes can arrive on any thread: off the UI thread the handler re-posts itself
        /// to the dispatcher and returns. On the UI thread it rebuilds the scales and then resets
        /// the chart, since points drawn with the old scales would no longer match the axis.
        /// </summary>
        private void MaxSpeedOption_ValueChanged(object sender, EventArgs e)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.InvokeAsync(() =>
                {
                    MaxSpeedOption_ValueChanged(sender, e);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            SetScale();
            Reset();
        }

        /// <summary>
        /// Uses the same re-dispatch pattern. During cool down the speed and elevation profile
        /// lines are collapsed, and they show again once it ends.
        /// </summary>
        private void RMControl_IsInCoolDownChanged(object sender, EventArgs e)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.InvokeAsync(() =>
                {
                    RMControl_IsInCoolDownChanged(sender, e);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            LineElevationProfile.Visibility = LineSpeedProfile.Visibility = BasicControl.GetInstance.IsInCoolDown ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Small mode hides the last three x labels and clips the canvas to ChartSmallSize px;
        /// large mode clips at 1232 px. Both modes clip at MyChartHeight.
        /// </summary>
        public void SetSize(bool small)
        {
            CharSizeIsSmall = small;
            ScaleX8_Text.Visibility = ScaleX7_Text.Visibility = ScaleX9_Text.Visibility = small ? Visibility.Collapsed : Visibility.Visible;
            if (small)
            {
                MyCanvas.Clip = new RectangleGeometry(new Rect(0, 0, ChartSmallSize, (double)MyChartHeight));
                CurrentScrollPoint = 560;
            }
            else
            {
                MyCanvas.Clip = new RectangleGeometry(new Rect(0, 0, 1232, (double)MyChartHeight));
                CurrentScrollPoint = 800;
            }
        }

        /// <summary>
        /// Gives the chart an opaque white background for printing and invalidates it so that the
        /// next render includes it; PrintDone restores the transparent background.
        /// </summary>
        public void PrepareForPrint()
        {
            PrintBackground.Background = new SolidColorBrush(Colors.White);
            this.InvalidateVisual();
        }

        public void PrintDone()
        {
            PrintBackground.Background = new SolidColorBrush(Colors.Transparent);
        }

        #endregion

        #region initialization

        /// <summary>
        /// Chart
        /// </summary>
        public Chart()
        {
            // Each option subscribed below changes a speed, direction or elevation setting, and
            // each change rescales and resets the chart. The clock tick drives live drawing, and
            // the language handler performs the first SetScale.
            InitializeComponent();

            ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed))).ValueChanged += MaxSpeedOption_ValueChanged;
            ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_244, typeof(OptionSpeed))).ValueChanged += MaxSpeedOption_ValueChanged;
            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_RunningDirectionForward_240, typeof(OptionSelection))).ValueChanged += MaxSpeedOption_ValueChanged;
            ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140, typeof(OptionSpeed))).ValueChanged += MaxSpeedOption_ValueChanged;
            ((OptionElevation)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).ValueChanged += MaxSpeedOption_ValueChanged;
            ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection))).ValueChanged += MaxSpeedOption_ValueChanged;

            ClockGenerator.GetInstance.SecondTimer += Clockgenerator_SecondTimer;
            RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
            // Called once by hand with the same instance as old and new: the removals run before
            // the additions, so the handlers end up attached exactly once to the current control.
            RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(RMControl.GetInstance, RMControl.GetInstance));

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;

            HandleLanguageChanged(this, new EventArgs());

            LineElevationProfile.Clip = new RectangleGeometry(new Rect(0, 0, this.Height, this.Width));
            LineSpeedProfile.Clip = new RectangleGeometry(new Rect(0, 0, this.Height, this.Width));
            LineMaxHeartRate.X1 = LineCardioHeartRate.X1 = 0;
            SetScale();

            CursorInfo.CursorChanged += CursorInfo_CursorChanged;

            // Rating points added or removed during a workout become markers on the canvas.
            RatingScale.Instance.PointAdded += Instance_PointAdded;
            RatingScale.Instance.PointRemoved += Instance_PointRemoved;

            GuiState.TheInstance.GuiStateChanged += TheInstance_GuiStateChanged;
        }

        /// <summary>
        /// Entering the run state puts the chart back into its saved parent, size and scale.
        /// </summary>
        private void TheInstance_GuiStateChanged(object sender, GuiStateChangedEventArgs e)
        {
            if (e.NewState == State.Run)
            {
                RestoreVisualState();
            }
        }

        /// <summary>
        /// ChartSmallSize is the clip width of the small layout in pixels; MyChartHeight is the
        /// clip height used by SetSize and by the profile line clips.
        /// </summary>
        public static int ChartSmallSize = 778;
        public static int MyChartHeight = 404;

        #endregion

        /// <summary>
        /// Finds the marker named after the removed rating's time, as set by Instance_PointAdded,
        /// and removes it from the canvas and from MyBorgs. The loop stops after the first match
        /// because removing from Children while enumerating it would throw, so only one marker per
        /// time is removed.
        /// </summary>
        private void Instance_PointRemoved(object sender, RatingScale.EventAgsRating e)
        {
            foreach (UIElement shape in MyCanvas.Children)
            {
                if (shape is RatingElement && ((RatingElement)shape).Name.Equals("Borg" + e.NewBorgValue.Time.ToString()))
                {
                    MyCanvas.Children.Remove(shape);
                    if (MyBorgs.Contains((RatingElement)shape)) MyBorgs.Remove((RatingElement)shape);
                    break;
                }
            }
        }

        /// <summary>
        /// Re-posts itself from other threads. The marker's x is the rating time times
        /// myScalewidth, and the time is kept in Tag so that ScaleBorgs can move the marker after
        /// rescaling.
        /// </summary>
        private void Instance_PointAdded(object sender, RatingScale.EventAgsRating e)
        {

            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.InvokeAsync(() =>
                {
                    Instance_PointAdded(sender, e);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            RatingElement element = new RatingElement(e.NewBorgValue);
            element.Opacity = 0.8;
            MyCanvas.Children.Add(element);
            element.Tag = e.NewBorgValue.Time;
            element.Name = "Borg" + e.NewBorgValue.Time.ToString();
            element.HorizontalAlignment = HorizontalAlignment.Left;
            element.VerticalAlignment = VerticalAlignment.Top;
            // The span from the zero line to the top margin is divided into 21 equal steps.
            // Example: NullLineY 399 gives 366 / 21 ≈ 17.43 px per step, so point 10 sits at 399 −
            // 174.3 = 224.7, and on the pain scale at 399 − 191.7 = 207.3.
            double MyScale = Math.Abs((NullLineY - MarginTop) / 21);
            // The pain scale is drawn one step higher, so its point 0 is not on the
            // zero line.
            if (e.NewBorgValue.Scale == RatingScale.Scale.RatingScalePain)
                element.Margin = new Thickness(e.NewBorgValue.Time * myScalewidth, NullLineY - (e.NewBorgValue.Point + 1) * MyScale, 0, 0);
            else
                element.Margin = new Thickness(e.NewBorgValue.Time * myScalewidth, NullLineY - e.NewBorgValue.Point * MyScale, 0, 0);
            MyBorgs.Add(element);
        }

        /// <summary>
        /// The cursor line is visible only while the cursor is enabled, and it sits at the event's
        /// time times the current horizontal scale; the myScalewidth setter moves it again after
        /// rescaling.
        /// </summary>
        private void CursorInfo_CursorChanged(object sender, CursorInfo.EventArgsCursorChanged e)
        {
            LineCursor.Visibility = e.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
            LineCursor.X1 = LineCursor.X2 = (e.Time) * myScalewidth;
        }

        /// <summary>
        /// Moves every control subscription from the old instance to the new one.
        /// CurrentProfileStateChanged receives two handlers here, and both run on each state
        /// change.
        /// </summary>
        private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.CurrentProfileStateChanged -= RMControl_CurrentProfileStateChanged;
                e.OldInstance.ProfileStepChanged -= GetInstance_ProfileStepChanged;
                e.OldInstance.CurrentProfileStateChanged -= GetInstance_CurrentProfileStateChanged;
                e.OldInstance.MaxHeartRateSettingChanged -= RMControl_MaxHeartRateSettingChanged;
                e.OldInstance.SecondsSkipped -= RMControl_SecondsSkipped;
                e.OldInstance.IsInCoolDownChanged -= RMControl_IsInCoolDownChanged;
            }

            e.NewInstance.CurrentProfileStateChanged += RMControl_CurrentProfileStateChanged;
            e.NewInstance.ProfileStepChanged += GetInstance_ProfileStepChanged;
            e.NewInstance.CurrentProfileStateChanged += GetInstance_CurrentProfileStateChanged;
            e.NewInstance.MaxHeartRateSettingChanged += RMControl_MaxHeartRateSettingChanged;
            e.NewInstance.SecondsSkipped += RMControl_SecondsSkipped;
            e.NewInstance.IsInCoolDownChanged += RMControl_IsInCoolDownChanged;
        }

        /// <summary>
        /// On Running, Invoke rescales synchronously on the UI thread before anything else. When
        /// the step is a treadmill heart-rate step and the call comes from another thread, showing
        /// the target history line is posted and the method returns, so SetTimeHighlight(0, 0) at
        /// the end is skipped in that case.
        /// </summary>
        private void GetInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            if (e.NewState == ProfileState.Running)
            {
                this.Dispatcher.Invoke(new Action(() => { SetScale(); }));
                if (BasicControl.GetInstance.CurrentProfileStep != null &&
                    BasicControl.GetInstance.CurrentProfileStep is RMProfileStepHeartRate)
                {
                    if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
                    {
                        Dispatcher.InvokeAsync(() =>
                        {
                            this.LineTargetHeartRateHistory.Visibility = Visibility.Visible;
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                        return;
                    }
                    this.LineTargetHeartRateHistory.Visibility = Visibility.Visible;
                }
            }

            // On Stopped the overlay's ghost dot is hidden; off the UI thread this is posted and
            // the method returns.
            if (e.NewState == ProfileState.Stopped)
            {
                if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        this.AltitudePointGhost.Visibility = Visibility.Collapsed;
                    });
                    return;
                }
                this.AltitudePointGhost.Visibility = Visibility.Collapsed;
            }

            if (e.NewState == ProfileState.Running)
            {
                // A zero width at x 0 collapses the step highlight when a run starts.
                SetTimeHighlight(0, 0);
            }
        }

        /// <summary>
        /// Shows the target heart-rate history line for heart-rate steps of either device type,
        /// then places or hides the target line for the current state. This handler never hides the
        /// history line; Reset does.
        /// </summary>
        private void GetInstance_ProfileStepChanged(object sender, EventArgs e)
        {
            if (BasicControl.GetInstance.CurrentProfileStep != null)
            {
                if (BasicControl.GetInstance.CurrentProfileStep is RMProfileStepHeartRate
                    || BasicControl.GetInstance.CurrentProfileStep is BEProfileStepHeartRate)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        this.LineTargetHeartRateHistory.Visibility = Visibility.Visible;
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
            }

            SetHRLineVisibility(RMControl.GetInstance.CurrentProfileState);
        }

        /// <summary>
        /// Shows the target heart rate line of the current heart rate step, otherwise hides it
        /// </summary>
        private void SetHRLineVisibility(ProfileState state)
        {
            // Only states other than Paused and Stopped, with a valid step index, can show the
            // line; every other case falls through to the hide at the end. The target y is the
            // midpoint of the step's minimum and maximum heart rate: for example, 120 and 140 give
            // 130, drawn at 399 − 130 × 1.83 ≈ 161.1.
            if (state != ProfileState.Paused && state != ProfileState.Stopped && BasicControl.GetInstance.CurrentProfileStepIndex >= 0)
            {
                BasicProfileStep currentStep = BasicControl.GetInstance.CurrentProfile.ProfileSteps[BasicControl.GetInstance.CurrentProfileStepIndex];
                if ((currentStep is RMProfileStepHeartRate || currentStep is BEProfileStepHeartRate) && !RMControl.GetInstance.IsInCoolDown)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            // The step is read again inside the posted action because the index
                            // may have changed before the action runs. If that step is no longer a
                            // heart-rate step, the cast throws and the line is hidden.
                            BasicProfileStep step = BasicControl.GetInstance.CurrentProfile.ProfileSteps[BasicControl.GetInstance.CurrentProfileStepIndex];
                            double y;
                            if (step is RMProfileStepHeartRate)
                            {
                                y = NullLineY - (((RMProfileStepHeartRate)step).MaxHeartRate + ((RMProfileStepHeartRate)step).MinHeartRate) / 2 * ScaleHeartRate;
                            }
                            else
                            {
                                y = NullLineY - (((BEProfileStepHeartRate)step).MaxHeartRate + ((BEProfileStepHeartRate)step).MinHeartRate) / 2 * ScaleHeartRate;
                            }
                            LineCardioHeartRate.Y1 = LineCardioHeartRate.Y2 = y;
                            LineCardioHeartRate.Visibility = Visibility.Visible;
                        }
                        catch (InvalidCastException)
                        {
                            LineCardioHeartRate.Visibility = Visibility.Collapsed;
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                    return;
                }
            }

            // Every path that did not post the show action hides the line, always asynchronously.
            Dispatcher.InvokeAsync(() =>
            {
                LineCardioHeartRate.Visibility = Visibility.Collapsed;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Pushes the part of each profile line that lies at or beyond the end of its actual line
        /// one scale width to the right, so the target keeps waiting while the profile is held. It
        /// is called on every tick of a hold, so the shift accumulates. Point 0 is copied
        /// unchanged; of the points ahead, the first moves only if it is level with its
        /// predecessor, so a vertical step edge stays in place, and every later point moves.
        /// </summary>
        private void AddFreeezePointToProfileLines()
        {
            // Both lines need a first point because it is copied below.
            if (LineSpeedProfile.Points.Count == 0) return;
            if (LineElevationProfile.Points.Count == 0) return;
            PointCollection speedProfilePointCollection = new PointCollection();
            PointCollection elevationProfilePointCollection = new PointCollection();

            speedProfilePointCollection.Add(new Point(LineSpeedProfile.Points[0].X, LineSpeedProfile.Points[0].Y));
            elevationProfilePointCollection.Add(new Point(LineElevationProfile.Points[0].X, LineElevationProfile.Points[0].Y));
            bool isSpeedProfileHorizontalLine = false;
            bool isElevationProfileHorizontalLine = false;

            for (int i = 1; i < LineSpeedProfile.Points.Count; ++i)
            {
                // Positions are compared on screen by adding each line's left margin, since
                // ProfileStepsSecondsSkipped shifts profile lines with a negative margin. Example
                // with scale 1 and the actual line ending at x 100: a point (150, 300) after (2,
                // 300) becomes (151, 300), and every later point also moves by 1.
                if (LineSpeedProfile.Points[i].X + LineSpeedProfile.Margin.Left >= LineGreen.Points.Last().X + LineGreen.Margin.Left)
                {
                    if (isSpeedProfileHorizontalLine || LineSpeedProfile.Points[i].Y == LineSpeedProfile.Points[i - 1].Y)
                    {
                        speedProfilePointCollection.Add(new Point(LineSpeedProfile.Points[i].X + myScalewidth, LineSpeedProfile.Points[i].Y));
                    }
                    else
                    {
                        speedProfilePointCollection.Add(new Point(LineSpeedProfile.Points[i].X, LineSpeedProfile.Points[i].Y));
                    }
                    isSpeedProfileHorizontalLine = true;
                }
                else { speedProfilePointCollection.Add(new Point(LineSpeedProfile.Points[i].X, LineSpeedProfile.Points[i].Y)); }
            }
            for (int i = 1; i < LineElevationProfile.Points.Count; ++i)
            {
                if (LineElevationProfile.Points[i].X + LineElevationProfile.Margin.Left >= LineBlue.Points.Last().X + LineBlue.Margin.Left)
                {
                    if (isElevationProfileHorizontalLine || LineElevationProfile.Points[i].Y == LineElevationProfile.Points[i - 1].Y)
                    {
                        elevationProfilePointCollection.Add(new Point(LineElevationProfile.Points[i].X + myScalewidth, LineElevationProfile.Points[i].Y));
                    }
                    else
                    {
                        elevationProfilePointCollection.Add(new Point(LineElevationProfile.Points[i].X, LineElevationProfile.Points[i].Y));
                    }
                    isElevationProfileHorizontalLine = true;
                }
                else { elevationProfilePointCollection.Add(new Point(LineElevationProfile.Points[i].X, LineElevationProfile.Points[i].Y)); }
            }
            // The new collections replace the old ones in one assignment per line.
            LineSpeedProfile.Points = speedProfilePointCollection;
            LineElevationProfile.Points = elevationProfilePointCollection;
        }

        /// <summary>
        /// Lock shared with code outside this class. The clock tick draws only if it can take the
        /// lock at once, so while another holder is drawing, that second's sample is dropped rather
        /// than queued.
        /// </summary>
        public object LockRemoteUpdate = new object();

        private void Clockgenerator_SecondTimer(object sender, ClockGenerator.EventArgsCallback e)
        {
            // A paused or stopped profile adds no points, so the time axis does not advance.
            if (BasicControl.GetInstance.CurrentProfileState == ProfileState.Paused || BasicControl.GetInstance.CurrentProfileState == ProfileState.Stopped) return;
            double speed_kmh;
            double elevation_percent;
            double torque_Nm = 0;
            // On the ergometer, power in watts goes into the speed argument and cadence in rpm
            // into the elevation argument; InternalAct scales them with ScalePower and with the
            // rpm-based elevation scales.
            if (OptionsManagement.IsBicycleErgometer)
            {
                speed_kmh = Math.Abs(HBSInterface.Instance.ActualPower.GetValue(PowerValue.PowerUnitEnum.W));
                elevation_percent = HBSInterface.Instance.ActualRPM;
                torque_Nm = HBSInterface.Instance.ActualTorque;
            }
            else
            {
                // On a treadmill, the measured display speed is used when the speed sensor option
                // is on and the speed indication option is 1; otherwise the actual speed from
                // MSRInterface is used.
                if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedSensor_146) &&
                    OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_SpeedIndication_170) == 1)
                {
                    speed_kmh = MSRInterface.GetInstance.DisplayMeasuredSpeed.GetValue(SpeedValue.UnitType.kmh);
                }
                else
                {
                    speed_kmh = MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.kmh);
                }

                elevation_percent = MSRInterface.GetInstance.ActualElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent);
            }
            double heartRate = HeartRateManager.Instance.CurrentHeartRate.Value;
            double distance = RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m);
            if (System.Threading.Monitor.TryEnter(LockRemoteUpdate))
            {
                // isDistanceProfile is false when there is no profile; RPMDisplayTarget is passed
                // as the cadence target.
                InternalAct(BasicControl.GetInstance.CurrentProfile != null ? BasicControl.GetInstance.CurrentProfile.IsDistanceProfile : false, speed_kmh, elevation_percent, torque_Nm,
                    heartRate, distance, true, true, BasicControl.GetInstance.CurrentWorkoutInfo.RPMDisplayTarget);
                System.Threading.Monitor.Exit(LockRemoteUpdate);
            }
        }

        /// <summary>
        /// Horizontal scale in pixels per second in Time mode, or per meter in Distance mode. Being
        /// static, it is shared by every Chart instance.
        /// </summary>
        static double MyMyScalewidth = 1;

        /// <summary>
        /// Infinity becomes 1, and an unchanged value is ignored. Otherwise the new value is stored
        /// first, because ShrinkToNewScaleWidth reads it while converting every polyline from the
        /// old scale; then the cursor and the rating markers are moved to match.
        /// </summary>
        private double myScalewidth
        {
            get
            {
                return MyMyScalewidth;
            }
            set
            {
                if (double.IsInfinity(value)) { value = 1; }
                if (MyMyScalewidth == value) return;
                var olScaleWidth = MyMyScalewidth;
                MyMyScalewidth = value;
                ShrinkToNewScaleWidth(olScaleWidth);
                LineCursor.X1 = LineCursor.X2 = ((CursorInfo.Instance.MyIsTime ? CursorInfo.Instance.CurrentTime : CursorInfo.Instance.CurrentDistance) * myScalewidth);
                ScaleBorgs();
            }
        }

        /// <summary>
        /// Labels the nine x ticks. The tick spacing is ScaleX1_Text's left margin plus 30 px,
        /// converted to seconds or meters through the scale. Example: a margin of 90 gives 120 px,
        /// so at scale 1 the ticks read 120, 240 and so on in seconds or meters; at scale 0.9 the
        /// first tick is 133.3, truncated to 133 s on time labels.
        /// </summary>
        private void SetXScale(bool isTime)
        {
            double MinuteWidth = ((ScaleX1_Text.Margin.Left + 30) / myScalewidth);
            ScaleX1_Text.Text = isTime ? Common.ValueConverter.TimeValueConverter.FormatTime((int)MinuteWidth) : MinuteWidth.ToString("N0") + " m";
            ScaleX2_Text.Text = isTime ? Common.ValueConverter.TimeValueConverter.FormatTime((int)(2 * MinuteWidth)) : (2 * MinuteWidth).ToString("N0") + " m";
            ScaleX3_Text.Text = isTime ? Common.ValueConverter.TimeValueConverter.FormatTime((int)(3 * MinuteWidth)) : (3 * MinuteWidth).ToString("N0") + " m";
            ScaleX4_Text.Text = isTime ? Common.ValueConverter.TimeValueConverter.FormatTime((int)(4 * MinuteWidth)) : (4 * MinuteWidth).ToString("N0") + " m";
            ScaleX5_Text.Text = isTime ? Common.ValueConverter.TimeValueConverter.FormatTime((int)(5 * MinuteWidth)) : (5 * MinuteWidth).ToString("N0") + " m";
            ScaleX6_Text.Text = isTime ? Common.ValueConverter.TimeValueConverter.FormatTime((int)(6 * MinuteWidth)) : (6 * MinuteWidth).ToString("N0") + " m";
            ScaleX7_Text.Text = isTime ? Common.ValueConverter.TimeValueConverter.FormatTime((int)(7 * MinuteWidth)) : (7 * MinuteWidth).ToString("N0") + " m";
            ScaleX8_Text.Text = isTime ? Common.ValueConverter.TimeValueConverter.FormatTime((int)(8 * MinuteWidth)) : (8 * MinuteWidth).ToString("N0") + " m";
            ScaleX9_Text.Text = isTime ? Common.ValueConverter.TimeValueConverter.FormatTime((int)(9 * MinuteWidth)) : (9 * MinuteWidth).ToString("N0") + " m";
        }

        /// <summary>
        /// Recomputes each marker's left margin from the time in its Tag and keeps the vertical
        /// position, since rescaling the x axis does not change it.
        /// </summary>
        private void ScaleBorgs()
        {
            foreach (RatingElement item in MyBorgs)
            {
                item.Margin = new Thickness(((int)item.Tag) * myScalewidth, item.Margin.Top, 0, 0);
            }
        }

        #region Line Handling

        /// <summary>
        /// Rebuilds the profile lines with the current scales, then shifts them left so that the
        /// point for the current profile time sits where the actual line ends. TotalXCounter sums
        /// the lengths of the earlier steps plus the time spent in the current step. Called from
        /// other threads, it blocks on the UI thread through Invoke.
        /// </summary>
        internal void ProfileStepsSecondsSkipped(int seconds)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.Invoke(() =>
                {
                    ProfileStepsSecondsSkipped(seconds);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            SetProfile(
                BasicControl.GetInstance.CurrentProfile, LineSpeedProfile, LineElevationProfile, LineBlueDistanceProfile,
                (int)NullLineY, myScalewidth, ScaleSpeedPositive, ScaleSpeedNegative, ScaleElevationPositive,
                ScaleElevationNegative, ScalePower, true, false);

            int TotalXCounter = 0;
            for (int i = 0; i < BasicControl.GetInstance.CurrentProfileStepIndex; ++i)
            {
                BasicProfileStep step = BasicControl.GetInstance.CurrentProfile.ProfileSteps[i];
                // A distance interval cannot be added to seconds, so the method returns and the
                // profile stays unshifted.
                if (step.Interval.Type == IntervalType.TypeEnum.Distance) { return; }
                TotalXCounter += step.Interval.Value;
            }
            // Example: steps of 60 s and 120 s, now 30 s into the second one, at scale 1:
            // TotalXCounter is 90. If the actual line ends at x 80, skippedWidth is 10, and both
            // profile lines get a −10 left margin.
            TotalXCounter += RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTime - RMControl.GetInstance.CurrentWorkoutInfo.StartSecondOfCurrentStep;
            double NewWidth = TotalXCounter * myScalewidth;
            double oldSecond = LineGreen.Points.Last().X + LineGreen.Margin.Left;
            double skippedWidth = NewWidth - oldSecond;
            LineSpeedProfile.Margin = new Thickness(-skippedWidth, 0, 0, 0);
            // The clip starts one scale width before the end of the actual line, in the profile
            // line's own coordinates, which hides the part of the profile already passed.
            LineSpeedProfile.Clip = new RectangleGeometry(new Rect(LineGreen.Points.Last().X + LineGreen.Margin.Left - LineSpeedProfile.Margin.Left - myScalewidth, 0, this.Width, MyChartHeight));
            LineElevationProfile.Margin = new Thickness(-skippedWidth, 0, 0, 0);
            LineElevationProfile.Clip = new RectangleGeometry(new Rect(LineBlue.Points.Last().X + LineBlue.Margin.Left - LineElevationProfile.Margin.Left - myScalewidth, 0, this.Width, MyChartHeight));
        }

        /// <summary>
        /// Uses the same re-dispatch pattern as the option handler and forwards to
        /// ProfileStepsSecondsSkipped.
        /// </summary>
        private void RMControl_SecondsSkipped(object sender, SkippedSecondsEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.InvokeAsync(() =>
                {
                    ProfileStepsSecondsSkipped(e.SkippedSeconds);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }

            ProfileStepsSecondsSkipped(e.SkippedSeconds);
        }

        /// <summary>
        /// When the limit is active, moves the maximum heart-rate line to the current setting; the
        /// icon is visible only while the limit is active. Example: a limit of 180 at 1.464 px per
        /// bpm with NullLineY 325.8 gives y 62.3.
        /// </summary>
        private void RMControl_MaxHeartRateSettingChanged(object sender, EventArgs e)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.InvokeAsync(() =>
                {
                    RMControl_MaxHeartRateSettingChanged(sender, e);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            if (BasicControl.GetInstance.MaxHeartRateActive)
            {
                var Y = NullLineY - (BasicControl.GetInstance.MaxHeartRateSetting * ScaleHeartRate);
                LineMaxHeartRate.Y1 = LineMaxHeartRate.Y2 = Y;
            }

            MaxHeartRateIcon.Visibility = BasicControl.GetInstance.MaxHeartRateActive ? Visibility.Visible : Visibility.Collapsed;

            if (!BasicControl.GetInstance.MaxHeartRateActive)
            {
                MaxHeartRateIcon.Visibility = Visibility.Collapsed;
            }
        }

        #region CurrentProfileStateChanged
        /// <summary>
        /// Rebuilds the profile lines when the profile enters Running from Running, Stopped or
        /// Paused. A Running-to-Running change is treated as an online profile change: it is passed
        /// as isOnlineChangeOfProfile and followed by re-aligning the lines with
        /// ProfileStepsSecondsSkipped(0).
        /// </summary>
        private void RMControl_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {

            // Without a profile, neither the heart-rate line nor the profile lines are touched.
            if (BasicControl.GetInstance.CurrentProfile == null)
                return;

            SetHRLineVisibility(e.NewState);

            if ((e.NewState == ProfileState.Running && e.OldState == ProfileState.Running) ||

                (e.NewState == ProfileState.Running && e.OldState == ProfileState.Stopped) ||

                // From Pause to Run
                (e.NewState == ProfileState.Running && e.OldState == ProfileState.Paused))
            {

                Dispatcher.InvokeAsync(() =>
                {

                    // Special profiles keep the current scale, capped at 1 px per second or meter.
                    if (BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.QuickStart
                    || BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.BikeIso
                    || BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.BikePower
                    || BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.BikeTorque
                    || BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation
                    || BasicControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.HighAcceleration)
                    {
                        if (myScalewidth < 1)
                        {
                            SetProfile(BasicControl.GetInstance.CurrentProfile, LineSpeedProfile, LineElevationProfile, LineBlueDistanceProfile, (int)NullLineY,
                            myScalewidth, ScaleSpeedPositive, ScaleSpeedNegative, ScaleElevationPositive,
                            ScaleElevationNegative, ScalePower, true, e.NewState == ProfileState.Running && e.OldState == ProfileState.Running);
                        }
                        else
                        {
                            SetProfile(BasicControl.GetInstance.CurrentProfile, LineSpeedProfile, LineElevationProfile, LineBlueDistanceProfile, (int)NullLineY,
                            1, ScaleSpeedPositive, ScaleSpeedNegative, ScaleElevationPositive,
                            ScaleElevationNegative, ScalePower, true, e.NewState == ProfileState.Running && e.OldState == ProfileState.Running);
                        }
                    }
                    else if (!BasicControl.GetInstance.CurrentProfile.IsDistanceProfile && !BasicControl.GetInstance.CurrentProfile.IsTimeProfile)
                    {
                        // Profiles that are neither time nor distance based are built with every
                        // scale and the base height set to 1.
                        SetProfile(BasicControl.GetInstance.CurrentProfile, LineSpeedProfile, LineElevationProfile, LineBlueDistanceProfile, 1, 1, 1, 1, 1, 1, 1, true, e.NewState == ProfileState.Running && e.OldState == ProfileState.Running);
                    }
                    else
                    {
                        // Otherwise the scale fits the profile length plus what has already
                        // elapsed into Width: for example, 1232 px over 1800 s gives 0.684 px/s.
                        // Cardio and external modes use a scale of 1.
                        var time = RMControl.GetInstance.CurrentProfileTime;
                        DistanceValue distance = RMControl.GetInstance.CurrentWorkoutDistance;
                        SetProfile(BasicControl.GetInstance.CurrentProfile, LineSpeedProfile, LineElevationProfile, LineBlueDistanceProfile, (int)NullLineY,
                        (BasicControl.GetInstance.CurrentMode != ProfileMode.Cardio && BasicControl.GetInstance.CurrentMode != ProfileMode.Extern) ? (BasicControl.GetInstance.CurrentProfile.IsDistanceProfile ? Width / (BasicControl.GetInstance.CurrentProfile.DistanceLength.Value + distance.GetValue(DistanceValue.DistanceUnitEnum.m)) : Width / (BasicControl.GetInstance.CurrentProfile.TimeLength.Value + time)) : 1,
                        ScaleSpeedPositive, ScaleSpeedNegative, ScaleElevationPositive, ScaleElevationNegative, ScalePower,
                        true, e.NewState == ProfileState.Running && e.OldState == ProfileState.Running);
                    }

                    if (e.NewState == ProfileState.Running && e.OldState == ProfileState.Running)
                    {
                        ProfileStepsSecondsSkipped(0);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// The labels contain unit names and the current number format, so a language change
        /// rebuilds them through SetScale.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            SetScale();
        }

        /// <summary>
        /// Re-aligns the profile lines after a profile change, using the same path as skipped
        /// seconds.
        /// </summary>
        public void ActProfileAfterProfileChange()
        {
            RMControl_SecondsSkipped(this, new SkippedSecondsEventArgs());
        }

        /// <summary>
        /// This method forms the profile lines from the given profile and sets it to the corresponding profil lines
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="lineGreen"></param>
        /// <param name="lineBlue"></param>
        /// <param name="height"></param>
        /// <param name="scaleSpeedPositive"></param>
        /// <param name="scaleSpeedNegative"></param>
        /// <param name="scaleElevationPositive"></param>
        /// <param name="scaleElevationNegative"></param>
        /// <param name="scaleBicycle"></param>
        /// <param name="isOnlineChangeOfProfile"> this parameter only implies the clear, which is not executed if online chaneg needed </param>
        /// <returns></returns>
        internal static bool SetProfile(BasicProfile profile, Polyline lineGreen, Polyline lineBlue, Polyline lineDistanceProfileAltitude, 
        int height, double scaleWidth, double scaleSpeedPositive, double scaleSpeedNegative, double scaleElevationPositive, 
        double scaleElevationNegative, double scaleBicycle, bool IsRunChart = false, bool isOnlineChangeOfProfile = false)
        {
            // Builds the target lines of a profile: lineGreen gets speed, power or torque,
            // lineBlue gets elevation, and lineDistanceProfileAltitude gets the accumulated
            // altitude of distance steps. All three are cleared first, so a rejected profile
            // leaves them empty. Returns false for a null profile, a zero height, special, power,
            // torque or external profiles, a profile without steps, any heart-rate step, ergometer
            // steps with IsoRev or Level, or mixed time and distance steps.
            lineBlue.Points.Clear();
            lineDistanceProfileAltitude.Points.Clear();
            lineGreen.Points.Clear();
            if (profile == null) return false;
            ChartMode mode = profile.IsDistanceProfile ? ChartMode.Distance : profile.IsTimeProfile ? ChartMode.Time : ChartMode.None;
            if (mode == ChartMode.Distance) { MaxAltitude = 0; MinAltitude = 0; }
            // For the run chart, switching between Time and Distance first resets it, since its
            // actual lines use the other x unit; then the mode, the scale and the x labels are
            // applied. This happens before the checks below, so rejected profiles still set them.
            if (IsRunChart)
            {
                if (mode != ChartMode.None && CurrentMode != mode) { Run.GetChart().Reset(); }
                CurrentMode = mode;
                Run.GetChart().myScalewidth = scaleWidth;
                Run.GetChart().SetXScale(CurrentMode == ChartMode.Time);
            }
            if (height == 0) return false;
            if (profile.SpecialProfileIndicator == BasicProfile.SpecialProfile.QuickStart) { return false; }
            if (profile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation) { return false; }
            if (profile.SpecialProfileIndicator == BasicProfile.SpecialProfile.HighAcceleration) { return false; }
            if (profile.SpecialProfileIndicator == BasicProfile.SpecialProfile.UKK) { return false; }
            if (BasicProfile.PowerProfile == profile) { return false; }
            if (BasicProfile.TorqueProfile == profile) { return false; }   
            if (BasicProfile.ExternalProfileTreadmill == profile || BasicProfile.ExternalProfileBicycle == profile) { return false; }
            int lastXBike = 0;
            int lastXRun = 0;
            if (profile.ProfileSteps.Count < 1) return false;
            double currentElevationValue = 0;
            // First pass: validation and the altitude range. Each treadmill distance step adds
            // length × grade / 100 meters. Example: 200 m at 5 % reaches 10 m, then 100 m at −8 %
            // comes down to 2 m, leaving MaxAltitude 10 and MinAltitude 0.
            foreach (var bpStep in profile.ProfileSteps)
            {
                if (bpStep is RMProfileStepHeartRate) { return false; }
                if (bpStep is BEProfileStepHeartRate) { return false; }
                if (bpStep is BEProfileStepStandard)
                {
                    if (((BEProfileStepStandard)bpStep).IsoRev.HasValue || ((BEProfileStepStandard)bpStep).Level.HasValue) { return false; }
                }
                if (bpStep.Interval.Type == IntervalType.TypeEnum.Time)
                {
                    if (mode == ChartMode.Distance) { return false; }
                    mode = ChartMode.Time;
                    if (IsRunChart) { CurrentMode = mode; }
                }
                else if (bpStep.Interval.Type == IntervalType.TypeEnum.Distance)
                {
                    if (mode == ChartMode.Time) { return false; }
                    mode = ChartMode.Distance;
                    if (IsRunChart) { CurrentMode = mode; }
                    if (bpStep is RMProfileStepStandard)
                    {
                        currentElevationValue += (((RMProfileStepStandard)bpStep).Interval.Value) * 0.01 * (((RMProfileStepStandard)bpStep)).ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                        if (MaxAltitude < currentElevationValue) MaxAltitude = currentElevationValue;
                        if (MinAltitude > currentElevationValue) MinAltitude = currentElevationValue;
                    }
                }
            }
            // Second-pass state: lastBikeValue and lastSpeedValue hold the value reached so far,
            // and lastXBike and lastXRun are the x counters, in interval units, of the green and
            // blue lines.
            double lastBikeValue = 0;
            double lastSpeedValue = 0;
            currentElevationValue = 0;
            double ElevationScaleClaculator = (MaxAltitude - MinAltitude);
            // Pixels per meter of altitude; a zero range divides by 1. Example: height 399 leaves
            // 399 − 33 − 5 = 361 px, and a 10 m range gives 36.1 px/m.
            double myScaleAltitude = Math.Abs((height - MarginBottom - MarginTop - 5) / (ElevationScaleClaculator == 0 ? 1 : ElevationScaleClaculator));
            if (IsRunChart) { ScaleAltitude = myScaleAltitude; }

            // Every line starts at x 2 on the base. On the ergometer the green line starts at the
            // first step's power when that step has one: for example, 100 W at 0.732 px/W with
            // height 399 gives y 325.8.
            if (OptionsManagement.IsBicycleErgometer)
            {
                if (profile.ProfileSteps[0] is BEProfileStepStandard && ((BEProfileStepStandard)profile.ProfileSteps[0]).PowerValue != null)
                {
                    lineGreen.Points.Add(new Point(2, height - ((BEProfileStepStandard)profile.ProfileSteps[0]).PowerValue.GetValue(PowerValue.PowerUnitEnum.W) * scaleBicycle));
                }
                else
                {
                    lineGreen.Points.Add(new Point(2, height));
                }
                lineBlue.Points.Add(new Point(2, height));
                lineDistanceProfileAltitude.Points.Add(new Point(2, height));
            }
            else
            {
                lineBlue.Points.Add(new Point(2, height));
                lineDistanceProfileAltitude.Points.Add(new Point(2, height));
                lineGreen.Points.Add(new Point(2, height));
            }

            double x = 0;
            foreach (var bpStep in profile.ProfileSteps)
            {
                double interval = 0;
                // x accumulates the meters of the distance steps and positions only the altitude
                // line.
                if (bpStep.Interval.Type == IntervalType.TypeEnum.Distance)
                {
                    if (bpStep is RMProfileStepStandard)
                    {
                        var rStep = (RMProfileStepStandard)bpStep;
                        x += rStep.Interval.Value;

                        if (rStep.ElevationValue != null)
                        {
                            currentElevationValue += (((RMProfileStepStandard)bpStep).Interval.Value) * 0.01 * (((RMProfileStepStandard)bpStep)).ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                        }
                        // Continuing the altitude example: after 200 m at 5 %, the altitude of 10
                        // m is drawn at 399 − 10 × 36.1 = 38, the top of the span.
                        lineDistanceProfileAltitude.Points.Add(new Point(x * scaleWidth, height - currentElevationValue * myScaleAltitude));
                    }
                    else if (bpStep is BEProfileStepStandard)
                    {
                        // Power ramps at 25 W per interval unit, so interval holds the ramp
                        // length. If the ramp is longer than the step, only the part reached
                        // inside the step is drawn; otherwise the step gets a ramp point and a
                        // hold point at its end.
                        double normalizedSpeed = 0;

                        BEProfileStepStandard bs = (BEProfileStepStandard)bpStep;
                        double diffrence = 0;
                        if (bs.PowerValue != null)
                        {
                            diffrence = Math.Abs(Math.Abs(bs.PowerValue.GetValue(PowerValue.PowerUnitEnum.W)) - lastBikeValue);
                            normalizedSpeed = bs.PowerValue.GetValue(PowerValue.PowerUnitEnum.W);
                            // Power above the device maximum is drawn at the maximum, while the
                            // ramp length still uses the requested value.
                            if (bs.PowerValue > OptionsManagement.GetInstance.MaxPower) { normalizedSpeed = OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W); }
                            // With no change in power, interval stays 0.
                            if (diffrence != 0) { interval = diffrence / 25; }
                            // Example: going from 0 to 200 W needs 8 units, so a 5-unit step ends
                            // at 25 × 5 = 125 W, and that value carries into the next step.
                            if (interval > bpStep.Interval.Value)
                            {
                                lastXBike += bpStep.Interval.Value;
                                var calculatedBikeBefore = diffrence / interval * bpStep.Interval.Value;
                                if (lastBikeValue < Math.Abs(bs.PowerValue.GetValue(PowerValue.PowerUnitEnum.W)))
                                {
                                    var tmpBike = lastBikeValue + calculatedBikeBefore;
                                    lastBikeValue = tmpBike;
                                }
                                else
                                {
                                    var tmpBike = lastBikeValue - calculatedBikeBefore;
                                    lastBikeValue = tmpBike;
                                }
                                var calculatedBike = lastBikeValue;
                                var y = height - calculatedBike * scaleBicycle;
                                lineGreen.Points.Add(new Point(lastXBike * scaleWidth, y < 0 ? 0 : y));
                            }
                            else
                            {
                                // The ramp is rounded to whole units and is at least 1 whenever
                                // the value changes, so a jump is drawn as a one-unit slope.
                                // Example: 0 to 200 W in a 60-unit step gives a point at +8 with
                                // 200 W and a hold point at +60; 100 to 110 W gives 0.4, which
                                // rounds to 0 and is forced to 1.
                                int tmpInt = (int)(interval + 0.5);
                                if (tmpInt != 0 || diffrence != 0)
                                {
                                    if (tmpInt == 0) { tmpInt = 1; }
                                    lastXBike += tmpInt;
                                    lastBikeValue = normalizedSpeed;
                                    var calculatedBike = lastBikeValue;
                                    var y = height - calculatedBike * scaleBicycle;
                                    lineGreen.Points.Add(new Point(lastXBike * scaleWidth, y < 0 ? 0 : y));
                                }
                                // The rest of the step is a flat segment at the new value.
                                if (bpStep.Interval.Value - tmpInt > 0)
                                {
                                    lastXBike += bpStep.Interval.Value - tmpInt;
                                    lastBikeValue = normalizedSpeed;
                                    var calculatedBike = lastBikeValue;
                                    var y = height - calculatedBike * scaleBicycle;
                                    lineGreen.Points.Add(new Point(lastXBike * scaleWidth, y < 0 ? 0 : y));
                                }
                            }
                        }
                        else
                        {
                            // Without power, the step draws its torque, or 0, with the same
                            // scaleBicycle factor.
                            lastXBike += bpStep.Interval.Value;
                            double torque = bs.TorqueValue.HasValue ? bs.TorqueValue.Value : 0;
                            lineGreen.Points.Add(new Point(lastXBike * scaleWidth, height - torque * scaleBicycle));
                        }
                    }
                }
                else if (bpStep.Interval.Type == IntervalType.TypeEnum.Time)
                {
                    // Treadmill time step: the blue line first ramps the grade at the step's
                    // elevation speed, or at the default from the options; then the green line
                    // ramps the speed at the step's acceleration.
                    if (bpStep is RMProfileStepStandard)
                    {
                        RMProfileStepStandard rs = (RMProfileStepStandard)bpStep;
                        double speedDiffrence = 0;
                        double normalizedSpeed = 0;
                        if (rs.SpeedValue != null)
                        {
                            // Speeds are handled in m/s and raised to the minimum speed when below
                            // it; speedDiffrence keeps its sign.
                            normalizedSpeed = rs.SpeedValue.GetValue(SpeedValue.UnitType.ms);
                            if (rs.SpeedValue < OptionsManagement.GetInstance.MinSpeed) { normalizedSpeed = OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms); }
                            speedDiffrence = normalizedSpeed - lastSpeedValue;
                        }

                        double elevationDiffrence = 0;
                        if (rs.ElevationValue != null)
                        {
                            // The grade change divided by the grade change per second gives the
                            // ramp length in seconds.
                            elevationDiffrence = Math.Abs(rs.ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.grade) - currentElevationValue);
                            var elevationSpeed = (rs.ElevationSpeed != null ? rs.ElevationSpeed.SpeedinGpS : OptionsManagement.GetInstance.DefaultElevationSpeed);
                            interval = elevationDiffrence / elevationSpeed;
                            // If the ramp is longer than the step, the grade advances by diff /
                            // interval × step length, the part reachable within the step, and that
                            // grade carries into the next step.
                            if (interval > bpStep.Interval.Value)
                            {
                                lastXRun += bpStep.Interval.Value;
                                var calculatedElevationBefore = elevationDiffrence / interval * bpStep.Interval.Value;

                                if (currentElevationValue < rs.ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.grade))
                                {
                                    var tmpElevation = currentElevationValue + calculatedElevationBefore;
                                    currentElevationValue = tmpElevation;
                                }
                                else
                                {
                                    var tmpElevation = currentElevationValue - calculatedElevationBefore;
                                    currentElevationValue = tmpElevation;

                                }
                                // The grade is drawn in percent and scaled by the positive or
                                // negative elevation scale according to its sign.
                                var calculatedElevation = ElevationValue.GetValue(currentElevationValue, ElevationValue.ElevationUnitEnum.grade, ElevationValue.ElevationUnitEnum.Percent);
                                lineBlue.Points.Add(new Point(lastXRun * scaleWidth, height - (calculatedElevation * (calculatedElevation >= 0 ? scaleElevationPositive : scaleElevationNegative))));
                            }
                            else
                            {
                                // Uses the same rounding as the power ramp: for example, a 12.4 s
                                // ramp in a 60 s step gives a point at +12 with the target grade
                                // and a hold point at +60.
                                int tmpInt = (int)(interval + 0.5);
                                if (tmpInt != 0 || elevationDiffrence != 0)
                                {
                                    if (tmpInt == 0) { tmpInt = 1; }
                                    lastXRun += tmpInt;
                                    currentElevationValue = rs.ElevationValue.GetValue(ElevationValue.ElevationUnitEnum.grade);
                                    var calculatedElevation = ElevationValue.GetValue(currentElevationValue, ElevationValue.ElevationUnitEnum.grade, ElevationValue.ElevationUnitEnum.Percent);
                                    lineBlue.Points.Add(new Point(lastXRun * scaleWidth, height - (calculatedElevation * (calculatedElevation >= 0 ? scaleElevationPositive : scaleElevationNegative))));
                                }
                                if (bpStep.Interval.Value - tmpInt > 0)
                                {
                                    lastXRun += bpStep.Interval.Value - tmpInt;
                                    var calculatedElevation = ElevationValue.GetValue(currentElevationValue, ElevationValue.ElevationUnitEnum.grade, ElevationValue.ElevationUnitEnum.Percent);
                                    lineBlue.Points.Add(new Point(lastXRun * scaleWidth, height - (calculatedElevation * (calculatedElevation >= 0 ? scaleElevationPositive : scaleElevationNegative))));
                                }
                            }
                        }
                        else
                        {
                            // Without an elevation value, the current grade is held across the
                            // step.
                            lastXRun += bpStep.Interval.Value;
                            var calculatedElevation = ElevationValue.GetValue(currentElevationValue, ElevationValue.ElevationUnitEnum.grade, ElevationValue.ElevationUnitEnum.Percent);
                            lineBlue.Points.Add(new Point(lastXRun * scaleWidth, height - calculatedElevation * (calculatedElevation >= 0 ? scaleElevationPositive : scaleElevationNegative)));
                        }
                        // Levels 1 to 7 map to a time (131 by default), and the speed change per
                        // second is the max speed option divided by that time; other acceleration
                        // types use Value directly as the change per second. Example: at level 3
                        // with a max speed of 5 m/s, 5 / 32.8 ≈ 0.152 m/s per second, so a 2 m/s
                        // change takes about 13.1 s.
                        if (rs.AccelerationSpeedValue != null)
                        {
                            if (rs.AccelerationSpeedValue.AccelerationType == AccelerationValue.AccelerationUnitEnum.Level)
                            {
                                var wishedAccTime = 131.0;
                                if (rs.AccelerationSpeedValue.Value == 1)
                                {
                                    wishedAccTime = 131.0;
                                }
                                else if (rs.AccelerationSpeedValue.Value == 2)
                                {
                                    wishedAccTime = 65.5;
                                }
                                else if (rs.AccelerationSpeedValue.Value == 3)
                                {
                                    wishedAccTime = 32.8;
                                }
                                else if (rs.AccelerationSpeedValue.Value == 4)
                                {
                                    wishedAccTime = 16.0;
                                }
                                else if (rs.AccelerationSpeedValue.Value == 5)
                                {
                                    wishedAccTime = 8.0;
                                }
                                else if (rs.AccelerationSpeedValue.Value == 6)
                                {
                                    wishedAccTime = 5.0;
                                }
                                else if (rs.AccelerationSpeedValue.Value == 7)
                                {
                                    wishedAccTime = 3.0;
                                }
                                var maxAccTime = ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed))).Value.GetValue(SpeedValue.UnitType.ms);
                                interval = Math.Abs(speedDiffrence) / (maxAccTime / wishedAccTime);
                            }
                            else
                            {
                                interval = Math.Abs(speedDiffrence) / rs.AccelerationSpeedValue.Value;
                            }
                            // If the ramp is longer than the step: speedDiffrence is signed, so
                            // adding diff / interval × step length moves toward the target in
                            // either direction. The green x counter here is lastXBike, the same
                            // one the ergometer branches use.
                            if (interval > bpStep.Interval.Value)
                            {
                                lastXBike += bpStep.Interval.Value;
                                var calculatedSpeedBefore = speedDiffrence / interval * bpStep.Interval.Value;
                                if (lastSpeedValue < Math.Abs(rs.SpeedValue.GetValue(SpeedValue.UnitType.ms)))
                                {
                                    var tmpSpeed = lastSpeedValue + calculatedSpeedBefore;
                                    lastSpeedValue = tmpSpeed;
                                }
                                else
                                {
                                    var tmpSpeed = lastSpeedValue + calculatedSpeedBefore;
                                    lastSpeedValue = tmpSpeed;
                                }
                                // Speed is converted back to km/h for drawing, and any y below 0
                                // is clamped to the top edge.
                                var calculatedSpeed = SpeedValue.GetValue(lastSpeedValue, SpeedValue.UnitType.ms, SpeedValue.UnitType.kmh);
                                var y = height - calculatedSpeed * (calculatedSpeed >= 0 ? scaleSpeedPositive : scaleSpeedNegative);
                                lineGreen.Points.Add(new Point(lastXBike * scaleWidth, y < 0 ? 0 : y));
                            }
                            else
                            {
                                // Draws a rounded ramp and then a hold, as for power: for example,
                                // a 13.1 s ramp becomes a point at +13 with the new speed.
                                int tmpInt = (int)(interval + 0.5);
                                if (tmpInt != 0 || speedDiffrence != 0)
                                {
                                    if (tmpInt == 0) { tmpInt = 1; }
                                    lastXBike += tmpInt;
                                    lastSpeedValue = normalizedSpeed;
                                    var calculatedSpeed = SpeedValue.GetValue(lastSpeedValue, SpeedValue.UnitType.ms, SpeedValue.UnitType.kmh);
                                    var y = height - calculatedSpeed * (calculatedSpeed >= 0 ? scaleSpeedPositive : scaleSpeedNegative);
                                    lineGreen.Points.Add(new Point(lastXBike * scaleWidth, y < 0 ? 0 : y));
                                }
                                if (bpStep.Interval.Value - tmpInt > 0)
                                {
                                    lastXBike += bpStep.Interval.Value - tmpInt;
                                    lastSpeedValue = normalizedSpeed;
                                    var calculatedSpeed = SpeedValue.GetValue(lastSpeedValue, SpeedValue.UnitType.ms, SpeedValue.UnitType.kmh);
                                    var y = height - calculatedSpeed * (calculatedSpeed >= 0 ? scaleSpeedPositive : scaleSpeedNegative);
                                    lineGreen.Points.Add(new Point(lastXBike * scaleWidth, y < 0 ? 0 : y));
                                }
                            }
                        }
                        else
                        {
                            // Without an acceleration, the green line is extended across the step
                            // at lastSpeedValue.
                            lastXBike += bpStep.Interval.Value;
                            var calculatedSpeed = SpeedValue.GetValue(lastSpeedValue, SpeedValue.UnitType.ms, SpeedValue.UnitType.kmh);
                            var y = height - calculatedSpeed * (calculatedSpeed >= 0 ? scaleSpeedPositive : scaleSpeedNegative);
                            lineGreen.Points.Add(new Point(lastXBike * scaleWidth, y < 0 ? 0 : y));
                        }
                    }
                    else if (bpStep is BEProfileStepStandard)
                    {
                        // Ergometer time step: uses the same power ramp as the distance branch.
                        double normalizedSpeed = 0;

                        BEProfileStepStandard bs = (BEProfileStepStandard)bpStep;
                        double diffrence = 0;
                        if (bs.PowerValue != null)
                        {
                            diffrence = Math.Abs(Math.Abs(bs.PowerValue.GetValue(PowerValue.PowerUnitEnum.W)) - lastBikeValue);
                            normalizedSpeed = bs.PowerValue.GetValue(PowerValue.PowerUnitEnum.W);
                            if (bs.PowerValue > OptionsManagement.GetInstance.MaxPower) { normalizedSpeed = OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W); }
                            if (diffrence != 0) { interval = diffrence / 25; }
                            if (interval > bpStep.Interval.Value)
                            {
                                lastXBike += bpStep.Interval.Value;
                                var calculatedBikeBefore = diffrence / interval * bpStep.Interval.Value;
                                if (lastBikeValue < Math.Abs(bs.PowerValue.GetValue(PowerValue.PowerUnitEnum.W)))
                                {
                                    var tmpBike = lastBikeValue + calculatedBikeBefore;
                                    lastBikeValue = tmpBike;
                                }
                                else
                                {
                                    var tmpBike = lastBikeValue - calculatedBikeBefore;
                                    lastBikeValue = tmpBike;
                                }
                                var calculatedBike = lastBikeValue;
                                var y = height - calculatedBike * scaleBicycle;
                                lineGreen.Points.Add(new Point(lastXBike * scaleWidth, y < 0 ? 0 : y));
                            }
                            else
                            {
                                int tmpInt = (int)(interval + 0.5);
                                if (tmpInt != 0 || diffrence != 0)
                                {
                                    if (tmpInt == 0) { tmpInt = 1; }
                                    lastXBike += tmpInt;
                                    lastBikeValue = normalizedSpeed;
                                    var calculatedBike = lastBikeValue;
                                    var y = height - calculatedBike * scaleBicycle;
                                    lineGreen.Points.Add(new Point(lastXBike * scaleWidth, y < 0 ? 0 : y));
                                }
                                if (bpStep.Interval.Value - tmpInt > 0)
                                {
                                    lastXBike += bpStep.Interval.Value - tmpInt;
                                    lastBikeValue = normalizedSpeed;
                                    var calculatedBike = lastBikeValue;
                                    var y = height - calculatedBike * scaleBicycle;
                                    lineGreen.Points.Add(new Point(lastXBike * scaleWidth, y < 0 ? 0 : y));
                                }
                            }
                        }
                        else
                        {
                            lastXBike += bpStep.Interval.Value;
                            double torque = bs.TorqueValue.HasValue ? bs.TorqueValue.Value : 0;
                            lineGreen.Points.Add(new Point(lastXBike * scaleWidth, height - torque * scaleBicycle));
                        }
                    }
                }
            }
            // Reached only when every step passed validation and all lines were built.
            return true;
        }
        #endregion

        #endregion

        /// <summary>
        /// Loads the recorded overlay workout into the overlay lines
        /// </summary>
        public bool LoadOverlay()
        {
            // Clears the overlay lines and starts the green and blue ones at (0, NullLineY);
            // returns false when there are no overlay records or on any exception. A first pass
            // finds the overlay's final altitude, and a second pass draws the lines.
            try
            {
                LineBlueDistanceProfileOverlay.Points.Clear();
                AltitudePointGhost.Visibility = Visibility.Collapsed;
                LineGreenOverlay.Points.Clear();
                LineGreenOverlay.Points.Add(new Point(0, (int)NullLineY));
                LineBlueOverlay.Points.Clear();
                LineBlueOverlay.Points.Add(new Point(0, (int)NullLineY));
                // The altitude overlay is shown only in Distance mode.
                LineBlueDistanceProfileOverlay.Visibility = CurrentMode == ChartMode.Distance ? Visibility.Visible : Visibility.Collapsed;
                if (Overlay.Instance.CurrentOverlayRecords == null || Overlay.Instance.CurrentOverlayRecords.Count == 0)
                {
                    return false;
                }

                double altitude = 0;
                // In Distance mode each record adds speed in m/s × grade / 100 meters: for
                // example, 3 m/s at 4 % adds 0.12 m.
                foreach (WorkoutRecord record in Overlay.Instance.CurrentOverlayRecords)
                {
                    if (CurrentMode == ChartMode.Distance)
                    {
                        altitude += record.Speed.GetValue(SpeedValue.UnitType.ms) * 0.01 * record.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                    }
                }
                // When the overlay ends higher than the profile's maximum, the altitude scale is
                // recomputed, and every point of the live distance profile line is converted from
                // the old scale to the new one, measured from NullLineY.
                if (altitude > MaxAltitude)
                {
                    double oldScaleAltitude = ScaleAltitude;
                    MaxAltitude = altitude;
                    ScaleAltitude = Math.Abs((NullLineY - MarginBottom - MarginTop - 5) / (MaxAltitude - MinAltitude == 0 ? 1 : MaxAltitude - MinAltitude));
                    for (int i = 0; i < LineBlueDistanceProfile.Points.Count; i++)
                    {
                        double pointAltitude = (NullLineY - LineBlueDistanceProfile.Points[i].Y) / oldScaleAltitude;
                        LineBlueDistanceProfile.Points[i] = new Point(LineBlueDistanceProfile.Points[i].X, (int)NullLineY - pointAltitude * ScaleAltitude);
                    }
                }

                altitude = 0;
                foreach (WorkoutRecord record in Overlay.Instance.CurrentOverlayRecords)
                {
                    // Green points are compacted: if the last two points share the new y, or the
                    // last segment is under 1 px wide and the new y is within 10 px of the point
                    // before it, the last point is moved instead of a new one being added. Zero
                    // speed lands exactly on the zero line.
                    double speed = record.Speed.GetValue(SpeedValue.UnitType.kmh);
                    // Uses the power scale on the ergometer and the signed speed scales otherwise;
                    // x comes from record time in Time mode and from record distance in Distance
                    // mode.
                    double speedPoint = NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative));
                    double speedX = CurrentMode == ChartMode.Time ? record.Time * myScalewidth : record.Distance.GetValue(DistanceValue.DistanceUnitEnum.m) * myScalewidth;
                    if (LineGreenOverlay.Points.Count > 1
                        && ((LineGreenOverlay.Points.Last().Y == speedPoint && LineGreenOverlay.Points[LineGreenOverlay.Points.Count - 2].Y == speedPoint)
                        || (LineGreenOverlay.Points.Last().X - LineGreenOverlay.Points[LineGreenOverlay.Points.Count - 2].X < 1 && Math.Abs(speedPoint - LineGreenOverlay.Points[LineGreenOverlay.Points.Count - 2].Y) < 10)))
                    {
                        double Value = NullLineY;
                        if (record.Speed.Value != 0)
                        {
                            Value = speedPoint;
                        }
                        LineGreenOverlay.Points[LineGreenOverlay.Points.Count - 1] = new Point(speedX, Value);
                    }
                    else
                    {
                        LineGreenOverlay.Points.Add(new Point(speedX, speedPoint));
                    }

                    double elevation = record.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                    double elevationPoint = NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative);
                    double elevationX = (CurrentMode == ChartMode.Time ? record.Time + myScalewidth : record.Distance.GetValue(DistanceValue.DistanceUnitEnum.m)) * myScalewidth;
                    // The blue line merges only runs of equal y.
                    if (LineBlueOverlay.Points.Count > 1
                        && LineBlueOverlay.Points.Last().Y == elevationPoint
                        && LineBlueOverlay.Points[LineBlueOverlay.Points.Count - 2].Y == elevationPoint)
                    {
                        LineBlueOverlay.Points[LineBlueOverlay.Points.Count - 1] = new Point(elevationX, elevationPoint);
                    }
                    else
                    {
                        LineBlueOverlay.Points.Add(new Point(elevationX, elevationPoint));
                    }

                    if (CurrentMode == ChartMode.Distance)
                    {
                        altitude += record.Speed.GetValue(SpeedValue.UnitType.ms) * 0.01 * record.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent);
                        // The altitude overlay is plotted from NullLineY with ScaleAltitude.
                        LineBlueDistanceProfileOverlay.Points.Add(new Point(record.Distance.GetValue(DistanceValue.DistanceUnitEnum.m) * myScalewidth, (int)NullLineY - altitude * ScaleAltitude));
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method paints the last two points as a line between them
        /// </summary>
        /// <param name="speed">Speed in KM/H</param>
        /// <param name="elevation">Elevation in %</param>
        /// <param name="distance">Current Distance in M</param>
        /// <param name="isLive">indicates if the call is in real time or if a replay is active</param>
        /// <param name="callbeginInit">indicates whether is CallbeginInit needed</param>
        public void InternalAct(bool isDistanceProfile, double speed, double elevation, double torque, double heartRate, double distance, bool isLive, bool callbeginInit, int targetDisplayRPM = -1)
        {
            // Marshals synchronously to the UI thread. BeginInit and EndInit bracket the update
            // when callbeginInit is set, and DisableProcessing suspends dispatcher processing
            // until the using block ends, so the point changes of one sample are applied together.
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.Invoke(() =>
                {
                    InternalAct(isDistanceProfile, speed, elevation, torque, heartRate, distance, isLive, callbeginInit, -1);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            if (callbeginInit) this.BeginInit();

            using (var disposedContext = this.Dispatcher.DisableProcessing())
            {

                // Auto-range: the first sample above 500 W switches the chart to 1000 W, rescaling
                // the drawn power line through the property setter; the maximum never goes beyond
                // 1000.
                if (OptionsManagement.IsBicycleErgometer && speed > MaxPowerForChart_W && MaxPowerForChart_W < 1000)
                {
                    MaxPowerForChart_W = 1000;
                }

                if (BasicControl.GetInstance.CurrentProfile != null)
                {
                    // Hidden, unlike Collapsed, keeps the dot's space in the layout.
                    AltitudePoint.Visibility = isDistanceProfile ? Visibility.Visible : Visibility.Hidden;
                }

                if (OptionsManagement.IsBicycleErgometer)
                {
                    // Torque points are compacted: if the last two points already lie on the new
                    // y, the last point moves one scale width to the right; otherwise a point is
                    // added one scale width after the last. With fewer than two points this relies
                    // on Reset's starting point, since Last() throws on an empty collection.
                    if (LineOrange.Points.Count > 1)
                    {
                        if (LineOrange.Points.Last().Y == NullLineY - torque * ScaleTorque)
                        {
                            if (LineOrange.Points[LineOrange.Points.Count - 2].Y == NullLineY - torque * ScaleTorque)
                            {
                                LineOrange.Points[LineOrange.Points.Count - 1] = new Point(LineOrange.Points.Last().X + myScalewidth, NullLineY - torque * ScaleTorque);
                            }
                            else
                            {
                                LineOrange.Points.Add(new Point(LineOrange.Points.Last().X + myScalewidth, NullLineY - torque * ScaleTorque));
                            }
                        }
                        else
                        {
                            LineOrange.Points.Add(new Point(LineOrange.Points.Last().X + myScalewidth, NullLineY - torque * ScaleTorque));
                        }
                    }
                    else
                    {
                        LineOrange.Points.Add(new Point(LineOrange.Points.Last().X + myScalewidth, NullLineY - torque * ScaleTorque));
                    }
                    if (targetDisplayRPM >= 0)
                    {
                        if (RPMTargetContainer.Children.Count > 0)
                        {
                            var last = (Rectangle)RPMTargetContainer.Children[RPMTargetContainer.Children.Count - 1];


                        }
                        else
                        {
                            Rectangle blub = new Rectangle();
                            blub.Fill = new SolidColorBrush(Colors.Tomato);
                            blub.HorizontalAlignment = HorizontalAlignment.Left;
                            blub.VerticalAlignment = VerticalAlignment.Top;
                            blub.Margin = new Thickness(LineBlue.Points[LineBlue.Points.Count - 1].X + myScalewidth, (targetDisplayRPM - 5) * ScaleElevationPositive, LineBlue.Points[LineBlue.Points.Count - 1].X + myScalewidth, (targetDisplayRPM + 5) * ScaleElevationPositive);
                        }
                    }
                }

                // Distance mode places points at the current distance times the scale, instead of
                // stepping one scale width per tick.
                if (CurrentMode == ChartMode.Distance)
                {

                    var calculatorScale = MaxAltitude - MinAltitude;
                    // ScaleAltitude is recomputed on every tick from the altitude range, with
                    // NullLineY as the drawn height.
                    ScaleAltitude = Math.Abs(NullLineY - MarginBottom - MarginTop - 5) / (calculatorScale == 0 ? 1 : calculatorScale);
                    if (Logic.Recording.Overlay.Instance.CurrentOverlayRecords != null)
                    {
                        if (CurrentMode == ChartMode.Distance)
                            this.AltitudePointGhost.Visibility = Visibility.Visible;
                        // Ghost dot: the overlay's distance at the current time is located on the
                        // overlay altitude line, and its y is interpolated linearly between the
                        // neighbouring points; before the first point, the dot sits at the left
                        // edge on the zero line.
                        var point = Logic.Recording.Overlay.Instance.GetDistanceAtCurrentTime();
                        if (LineBlueDistanceProfileOverlay.Points.Count > 0 && LineBlueDistanceProfileOverlay.Points[0].X / myScalewidth > point)
                        {
                            AltitudePointGhost.Margin = new Thickness(2 - AltitudePointGhost.Width / 2, NullLineY - AltitudePointGhost.Width / 2, 0, 0);
                        }
                        else
                        {
                            for (int i = 1; i < LineBlueDistanceProfileOverlay.Points.Count; i++)
                            {
                                if (LineBlueDistanceProfileOverlay.Points[i - 1].X / myScalewidth == point)
                                {
                                    AltitudePointGhost.Margin = new Thickness((point * myScalewidth) - AltitudePointGhost.Width / 2, LineBlueDistanceProfileOverlay.Points[i - 1].Y - AltitudePointGhost.Width / 2, 0, 0);
                                    break;
                                }
                                else if ((LineBlueDistanceProfileOverlay.Points[i - 1].X / myScalewidth < point))
                                {
                                    if (LineBlueDistanceProfileOverlay.Points[i].X / myScalewidth > point)
                                    {
                                        // Example at scale 1: points at 100 m, y 300 and at 200 m,
                                        // y 250 give m −0.5 and b 350, so 150 m lies at y 275.
                                        // Dividing by ScaleAltitude and multiplying back cancel
                                        // out.
                                        double x1 = LineBlueDistanceProfileOverlay.Points[i - 1].X / myScalewidth;
                                        double x2 = LineBlueDistanceProfileOverlay.Points[i].X / myScalewidth;
                                        double y1 = (LineBlueDistanceProfileOverlay.Points[i - 1].Y) / ScaleAltitude;
                                        double y2 = (LineBlueDistanceProfileOverlay.Points[i].Y) / ScaleAltitude;
                                        double m = (y2 - y1) / (x2 - x1);
                                        double b = y2 - m * x2;
                                        double y = point * m + b;
                                        // The dot's left edge is clamped at 0.
                                        double xx = point * myScalewidth - AltitudePointGhost.Width / 2 + LineBlueDistanceProfileOverlay.Margin.Left;
                                        if (xx < 0)
                                            xx = 0;
                                        AltitudePointGhost.Margin = new Thickness(xx, (y * ScaleAltitude) - AltitudePointGhost.Width / 2, 0, 0);
                                    }
                                }
                            }
                        }
                    }

                    // The live altitude dot uses the same lookup, on the profile's altitude line
                    // with the workout distance.
                    if (LineBlueDistanceProfile.Points.Count > 0 && LineBlueDistanceProfile.Points[0].X / myScalewidth > distance)
                    {
                        AltitudePoint.Margin = new Thickness(2 - AltitudePoint.Width / 2, NullLineY - AltitudePoint.Width / 2, 0, 0);
                    }
                    else
                    {
                        for (int i = 1; i < LineBlueDistanceProfile.Points.Count; i++)
                        {
                            if (LineBlueDistanceProfile.Points[i - 1].X / myScalewidth == distance)
                            {
                                AltitudePoint.Margin = new Thickness((distance * myScalewidth) - AltitudePoint.Width / 2, LineBlueDistanceProfile.Points[i - 1].Y - AltitudePoint.Width / 2, 0, 0);
                                break;
                            }
                            else if ((LineBlueDistanceProfile.Points[i - 1].X / myScalewidth < distance))
                            {
                                if (LineBlueDistanceProfile.Points[i].X / myScalewidth > distance)
                                {
                                    double x1 = LineBlueDistanceProfile.Points[i - 1].X / myScalewidth;
                                    double x2 = LineBlueDistanceProfile.Points[i].X / myScalewidth;
                                    double y1 = (LineBlueDistanceProfile.Points[i - 1].Y) / ScaleAltitude;
                                    double y2 = (LineBlueDistanceProfile.Points[i].Y) / ScaleAltitude;
                                    double m = (y2 - y1) / (x2 - x1);
                                    double b = y2 - m * x2;
                                    double y = distance * m + b;
                                    double x = distance * myScalewidth - AltitudePoint.Width / 2 + LineBlueDistanceProfile.Margin.Left;
                                    if (x < 0)
                                        x = 0;
                                    AltitudePoint.Margin = new Thickness(x, (y * ScaleAltitude) - AltitudePoint.Width / 2, 0, 0);
                                }
                            }
                        }
                    }

                    // Heart rate, grade and speed use the same compaction as the torque line, but
                    // take x from the distance; a repeated y moves the last point to the new
                    // distance.
                    if (LineHeartRate.Points.Count > 1)
                    {
                        if (LineHeartRate.Points.Last().Y == NullLineY - heartRate * ScaleHeartRate)
                        {
                            if (LineHeartRate.Points[LineHeartRate.Points.Count - 2].Y == NullLineY - heartRate * ScaleHeartRate)
                            {
                                LineHeartRate.Points[LineHeartRate.Points.Count - 1] = new Point(distance * myScalewidth, NullLineY - heartRate * ScaleHeartRate);
                            }
                            else
                            {
                                LineHeartRate.Points.Add(new Point(distance * myScalewidth, NullLineY - heartRate * ScaleHeartRate));
                            }
                        }
                        else
                        {
                            LineHeartRate.Points.Add(new Point(distance * myScalewidth, NullLineY - heartRate * ScaleHeartRate));
                        }
                    }
                    else
                    {
                        LineHeartRate.Points.Add(new Point(distance * myScalewidth, NullLineY - heartRate * ScaleHeartRate));
                    }

                    if (LineBlue.Points.Count > 1)
                    {
                        if (LineBlue.Points.Last().Y == NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative))
                        {
                            if (LineBlue.Points[LineBlue.Points.Count - 2].Y == NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative))
                            {
                                LineBlue.Points[LineBlue.Points.Count - 1] = new Point(distance * myScalewidth, NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative));
                            }
                            else
                            {
                                LineBlue.Points.Add(new Point(distance * myScalewidth, NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative)));
                            }
                        }
                        else
                        {
                            LineBlue.Points.Add(new Point(distance * myScalewidth, NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative)));
                        }
                    }
                    else
                    {
                        LineBlue.Points.Add(new Point(distance * myScalewidth, NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative)));
                    }

                    if (LineGreen.Points.Count > 1)
                    {
                        if (LineGreen.Points.Last().Y == NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative)))
                        {
                            if (LineGreen.Points[LineGreen.Points.Count - 2].Y == NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative)))
                            {
                                LineGreen.Points[LineGreen.Points.Count - 1] = new Point(distance * myScalewidth, NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative)));
                            }
                            else
                            {
                                LineGreen.Points.Add(new Point(distance * myScalewidth, NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative))));
                            }
                        }
                        else
                        {
                            LineGreen.Points.Add(new Point(distance * myScalewidth, NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative))));
                        }
                    }
                    else
                    {
                        LineGreen.Points.Add(new Point(distance * myScalewidth, NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative))));
                    }
                }
                else
                {
                    // In Time mode each tick advances one scale width from the line's last x.
                    // Example: at 0.684 px per tick, 1800 ticks span about 1232 px.
                    if (LineHeartRate.Points.Count > 1)
                    {
                        if (LineHeartRate.Points.Last().Y == NullLineY - heartRate * ScaleHeartRate)
                        {
                            if (LineHeartRate.Points[LineHeartRate.Points.Count - 2].Y == NullLineY - heartRate * ScaleHeartRate)
                            {
                                LineHeartRate.Points[LineHeartRate.Points.Count - 1] = new Point(LineHeartRate.Points[LineHeartRate.Points.Count - 1].X + myScalewidth, NullLineY - heartRate * ScaleHeartRate);
                            }
                            else
                            {
                                LineHeartRate.Points.Add(new Point(LineHeartRate.Points[LineHeartRate.Points.Count - 1].X + myScalewidth, NullLineY - heartRate * ScaleHeartRate));
                            }
                        }
                        else
                        {
                            LineHeartRate.Points.Add(new Point(LineHeartRate.Points[LineHeartRate.Points.Count - 1].X + myScalewidth, NullLineY - heartRate * ScaleHeartRate));
                        }
                    }
                    else
                    {
                        LineHeartRate.Points.Add(new Point(LineHeartRate.Points[LineHeartRate.Points.Count - 1].X + myScalewidth, NullLineY - heartRate * ScaleHeartRate));
                    }

                    if (LineBlue.Points.Count > 1)
                    {
                        if (LineBlue.Points.Last().Y == NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative))
                        {
                            if (LineBlue.Points[LineBlue.Points.Count - 2].Y == NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative))
                            {
                                LineBlue.Points[LineBlue.Points.Count - 1] = new Point(LineBlue.Points[LineBlue.Points.Count - 1].X + myScalewidth, NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative));
                            }
                            else
                            {
                                LineBlue.Points.Add(new Point(LineBlue.Points[LineBlue.Points.Count - 1].X + myScalewidth, NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative)));
                            }
                        }
                        else
                        {
                            LineBlue.Points.Add(new Point(LineBlue.Points[LineBlue.Points.Count - 1].X + myScalewidth, NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative)));
                        }
                    }
                    else
                    {
                        LineBlue.Points.Add(new Point(LineBlue.Points[LineBlue.Points.Count - 1].X + myScalewidth, NullLineY - elevation * (elevation >= 0 ? ScaleElevationPositive : ScaleElevationNegative)));
                    }

                    // The green line in Time mode uses the same merge rules as the overlay: the
                    // last point moves when the last two points share the new y, or when the last
                    // segment is under 1 px wide and the new y is within 10 px of the point before
                    // it. Zero speed is drawn on the zero line.
                    double speedPoints = NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative));
                    if (LineGreen.Points.Count > 1)
                    {
                        if (LineGreen.Points.Last().Y == speedPoints
                            && LineGreen.Points[LineGreen.Points.Count - 2].Y == speedPoints)
                        {
                            double Value = NullLineY;
                            if (speed != 0)
                            {
                                Value = NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative));
                            }
                            LineGreen.Points[LineGreen.Points.Count - 1] = new Point(LineGreen.Points[LineGreen.Points.Count - 1].X + myScalewidth, Value);
                        }
                        else if (LineGreen.Points.Last().X - LineGreen.Points[LineGreen.Points.Count - 2].X < 1 && Math.Abs((speedPoints) - LineGreen.Points[LineGreen.Points.Count - 2].Y) < 10)
                        {
                            double Value = NullLineY;
                            if (speed != 0)
                            {
                                Value = NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative));
                            }
                            LineGreen.Points[LineGreen.Points.Count - 1] = new Point(LineGreen.Points[LineGreen.Points.Count - 1].X + myScalewidth, Value);
                        }
                        else
                        {
                            double Value = NullLineY;
                            if (speed != 0)
                            {
                                Value = NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative));
                            }
                            LineGreen.Points.Add(new Point(LineGreen.Points[LineGreen.Points.Count - 1].X + myScalewidth, Value));
                        }
                    }
                    else
                    {
                        double Value = NullLineY;
                        if (speed != 0)
                        {
                            Value = NullLineY - speed * (OptionsManagement.IsBicycleErgometer ? ScalePower : (speed >= 0 ? ScaleSpeedPositive : ScaleSpeedNegative));
                        }
                        LineGreen.Points.Add(new Point(LineGreen.Points[LineGreen.Points.Count - 1].X + myScalewidth, Value));
                    }
                    // An infinite or NaN scale would give an unusable y, so the point is put at 0.
                    if (double.IsInfinity(LineGreen.Points.Last().Y) || double.IsNaN(LineGreen.Points[LineGreen.Points.Count - 1].Y))
                    {
                        LineGreen.Points[LineGreen.Points.Count - 1] = new Point(LineGreen.Points[LineGreen.Points.Count - 1].X, 0);

                    }

                }

                #region Freeze point handling
                // Freeze handling runs only for live data. For the checked control types, when the
                // next step starts manually, the profile lines are pushed once the current step's
                // time has run out or its distance is covered; in the frozen states they are
                // pushed on every tick.
                if (isLive)
                {
                    if (BasicControl.GetInstance is RMControl || BasicControl.GetInstance is RMRemote || RMControl.GetInstance is BERemoteControl)
                    {
                        BasicProfileStep nextStep = null;
                        if (BasicControl.GetInstance.CurrentProfile != null && BasicControl.GetInstance.CurrentProfileStepIndex < BasicControl.GetInstance.CurrentProfile.ProfileSteps.Count - 1)
                        {
                            nextStep = BasicControl.GetInstance.CurrentProfile.ProfileSteps[BasicControl.GetInstance.CurrentProfileStepIndex + 1];
                        }
                        if (nextStep != null && nextStep.StartManual)
                        {
                            if (BasicControl.GetInstance.CurrentProfileStep.Interval.Type == IntervalType.TypeEnum.Time)
                            {
                                if (BasicControl.GetInstance.TimeToNextProfileStep <= 0) { AddFreeezePointToProfileLines(); }
                            }
                            else if (BasicControl.GetInstance.CurrentProfileStep.Interval.Type == IntervalType.TypeEnum.Distance)
                            {
                                // The distance covered in this step is the workout distance minus
                                // the distance at the start of the step.
                                if (((BasicControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m) - RMControl.GetInstance.StartDistanceOfCurrentStep) >= (BasicControl.GetInstance.CurrentProfileStep.Interval.Value)))
                                {
                                    AddFreeezePointToProfileLines();
                                }
                            }
                        }
                    }
                    if ((BasicControl.GetInstance.CurrentProfileState == ProfileState.Frozen) ||
                         BasicControl.GetInstance.CurrentProfileState == ProfileState.FrozenNullSpeed)
                    {

                        AddFreeezePointToProfileLines();
                    }
                }
                #endregion
                #region Scroll
                // SpaceLeftbeforeScroll returns −1 when the lines no longer fit, and one 10 %
                // shrink is applied per tick until they do. Otherwise the profile clips follow the
                // end of the actual lines so that only the profile ahead stays visible, and the
                // heart-rate limit and target lines start there.
                double leftSpace = SpaceLeftbeforeScroll();
                if (leftSpace != double.MinValue && leftSpace < 0)
                {
                    ShrinkXToFit(null, !isDistanceProfile);
                }
                else
                {
                    if (LineElevationProfile.Clip != null && LineBlue.Points.Count > 0)
                    {
                        LineElevationProfile.Clip = new RectangleGeometry(new Rect(LineBlue.Points.Last().X - LineElevationProfile.Margin.Left - myScalewidth, 0, this.Width, MyChartHeight));
                    }
                    if (LineSpeedProfile.Clip != null && LineGreen.Points.Count > 0)
                    {
                        LineSpeedProfile.Clip = new RectangleGeometry(new Rect(LineGreen.Points.Last().X - LineSpeedProfile.Margin.Left - myScalewidth, 0, this.Width, MyChartHeight));
                    }
                    LineMaxHeartRate.X1 = LineCardioHeartRate.X1 = LineGreen.Points[LineGreen.Points.Count - 1].X + myScalewidth;
                }
                #endregion
                // Set Max Heart Rate
                if (BasicControl.GetInstance.MaxHeartRateActive)
                {
                    // With the limit active the line is shown; the icon appears beside the latest
                    // heart-rate point, 13 px above it, and only while the heart rate is at or
                    // above the limit.
                    LineMaxHeartRate.Visibility = Visibility.Visible;
                    if (heartRate >= BasicControl.GetInstance.MaxHeartRateSetting)
                    {
                        MaxHeartRateIcon.Visibility = Visibility.Visible;
                        MaxHeartRateIcon.Margin = new Thickness(LineHeartRate.Points.Last().X + 5 + LineHeartRate.Margin.Left, NullLineY - heartRate * ScaleHeartRate - 13, 0, 0);
                    }
                    else { MaxHeartRateIcon.Visibility = Visibility.Collapsed; }
                }
                else
                {
                    MaxHeartRateIcon.Visibility = LineMaxHeartRate.Visibility = Visibility.Collapsed;
                }
                // Calculate Target HR
                double Target = 0;
                // Target is the midpoint of the current heart-rate step's range; it is 0 for other
                // steps and during cool down, and a target of 0 is drawn on the zero line.
                if (BasicControl.GetInstance.CurrentProfileStep != null && BasicControl.GetInstance.CurrentProfileStep.StepTypeEnum == BasicProfileStep.StepType.HeartRate && !RMControl.GetInstance.IsInCoolDown)
                {
                    if (BasicControl.GetInstance.CurrentProfileStep is RMProfileStepHeartRate)
                    {
                        Target = (((RMProfileStepHeartRate)BasicControl.GetInstance.CurrentProfileStep).MaxHeartRate + ((RMProfileStepHeartRate)BasicControl.GetInstance.CurrentProfileStep).MinHeartRate) / 2d;
                    }
                    else
                    {
                        Target = (((BEProfileStepHeartRate)BasicControl.GetInstance.CurrentProfileStep).MaxHeartRate + ((BEProfileStepHeartRate)BasicControl.GetInstance.CurrentProfileStep).MinHeartRate) / 2d;
                    }
                }
                // Draw targer HR History Line
                if (LineTargetHeartRateHistory.Points.Count > 1)
                {
                    // Uses the same compaction as the torque line, stepping one scale width per
                    // tick.
                    if (LineTargetHeartRateHistory.Points.Last().Y == NullLineY - Target * ScaleHeartRate)
                    {
                        if (LineTargetHeartRateHistory.Points[LineTargetHeartRateHistory.Points.Count - 2].Y == NullLineY - Target * ScaleHeartRate)
                        {
                            LineTargetHeartRateHistory.Points[LineTargetHeartRateHistory.Points.Count - 1] = new Point(LineTargetHeartRateHistory.Points[LineTargetHeartRateHistory.Points.Count - 1].X + myScalewidth, NullLineY - Target * ScaleHeartRate);
                        }
                        else
                        {
                            LineTargetHeartRateHistory.Points.Add(new Point(LineTargetHeartRateHistory.Points[LineTargetHeartRateHistory.Points.Count - 1].X + myScalewidth, NullLineY - Target * ScaleHeartRate));
                        }
                    }
                    else
                    {
                        LineTargetHeartRateHistory.Points.Add(new Point(LineTargetHeartRateHistory.Points[LineTargetHeartRateHistory.Points.Count - 1].X + myScalewidth, NullLineY - Target * ScaleHeartRate));
                    }
                }
                else
                {
                    LineTargetHeartRateHistory.Points.Add(new Point(LineTargetHeartRateHistory.Points[LineTargetHeartRateHistory.Points.Count - 1].X + myScalewidth, NullLineY - Target * ScaleHeartRate));
                }

                // The rectangles in ClipTargetHeartRateHistory follow the stretches with a target:
                // a new or changed target opens a zero-width, 2 px high rectangle just after the
                // last point, each tick with a target widens the last rectangle by one scale
                // width, and the tick where the target drops to 0 shortens it by two. Reset seeds
                // one rectangle so that Last() has something to return.
                if (Target > 0 && Target != LastTargetHeartRateHistory)
                {
                    ClipTargetHeartRateHistory.Children.Add(new RectangleGeometry(new Rect(LineTargetHeartRateHistory.Points[LineTargetHeartRateHistory.Points.Count - 1].X + MyMyScalewidth, LineTargetHeartRateHistory.Points[LineTargetHeartRateHistory.Points.Count - 1].Y - 1, 0, 2)));
                }
                else if (Target == 0 && LastTargetHeartRateHistory > 0)
                {
                    RectangleGeometry g = (RectangleGeometry)ClipTargetHeartRateHistory.Children.Last();
                    g.Rect = new Rect(g.Rect.X, g.Rect.Y, g.Rect.Width - (2 * myScalewidth), g.Rect.Height);
                }
                else if (Target > 0)
                {
                    RectangleGeometry g = (RectangleGeometry)ClipTargetHeartRateHistory.Children.Last();
                    g.Rect = new Rect(g.Rect.X, g.Rect.Y, g.Rect.Width + myScalewidth, g.Rect.Height);
                }
                LastTargetHeartRateHistory = Target;
            }

            // Closes the BeginInit opened at the top, outside the DisableProcessing block.
            if (callbeginInit) this.EndInit();
        }

        /// <summary>
        /// This method checks if the view should be scrolled right because there is to less space before the end of the chart
        /// </summary>
        internal double SpaceLeftbeforeScroll()
        {
            #region Scroll
            // In Distance mode this returns −1 once the last green point passes the visible width,
            // and double.MinValue otherwise, which the caller treats as room left. Time mode looks
            // ahead: the whole run, elapsed plus remaining profile time, must fit. Example: 1232
            // px with 600 s elapsed and 900 s left needs 1500 px at scale 1, so it returns −1;
            // after shrinks to 0.9 and 0.81 it needs 1215 px and fits.
            if (CurrentMode != ChartMode.Time)
            {
                if (LineGreen.Points.Count > 0 && ((CharSizeIsSmall ? ChartSmallSize : 1232) - LineGreen.Points.Last().X) < 0)
                {
                    // scrollen
                    return -1;
                }
            }
            else
            {
                double distanceProfileInSeconds = RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTimeInThisRun + RMControl.GetInstance.CurrentWorkoutInfo.TimeLeftInProfile;
                if (((CharSizeIsSmall ? ChartSmallSize : 1232) - (distanceProfileInSeconds * myScalewidth)) < 0)
                {
                    // scrollen
                    return -1;
                }
                else
                {
                    // Otherwise returns the remaining room, with both terms multiplied by the
                    // scale.
                    return ((CharSizeIsSmall ? ChartSmallSize : 1232) * myScalewidth) - (LineBlue.Points.Last().X * myScalewidth);
                }
            }

            return double.MinValue;
            #endregion
        }

        /// <summary>
        /// Set Summary Scale Width for Summary screen
        /// </summary>
        /// <param name="width"></param>
        public void SetSummaryScaleWidth(double width)
        {
            // Goes through the property setter, so every line, the cursor and the rating markers
            // are rescaled.
            myScalewidth = width;
        }

        /// <summary>
        /// Get Summary Scale width from Chart usercontrol
        /// </summary>
        /// <returns></returns>
        public double GetSummaryScaleWidth()
        {
            return myScalewidth;
        }

        /// <summary>
        /// Shrinks the horizontal scale by 10 % and relabels the x axis; the callers here pass null
        /// for min. The new value goes through the myScalewidth setter, which moves all drawn
        /// points.
        /// </summary>
        private void ShrinkXToFit(int? min, bool isTime)
        {
            double OldScaleWidth = myScalewidth;
            double newScaleWidth = OldScaleWidth;
            if (min.HasValue)
            {
                while ((LineGreen.Points.Count * OldScaleWidth) - (LineGreen.Points.Count * newScaleWidth) * 0.7 >
                       (min.Value * newScaleWidth * 0.7))
                {
                    newScaleWidth = newScaleWidth * 0.9;
                }
            }
            else
            {
                newScaleWidth = newScaleWidth * 0.9;
            }
            myScalewidth = newScaleWidth;

            SetXScale(isTime);
        }

        /// <summary>
        /// Converts each polyline's x values from the old scale to the new one as X / old × new:
        /// for example, 100 at scale 1 becomes 90 at 0.9. Point 0 keeps its x. A point that ends up
        /// less than 1 px after the already converted previous point, and within 10 px of it
        /// vertically, is removed if the next point has a different y, which thins dense stretches;
        /// the last point is never removed.
        /// </summary>
        private void ShrinkToNewScaleWidth(double olScaleWidth)
        {


            foreach (var item in new List<Polyline> { LineBlue, LineGreen, LineHeartRate, LineTargetHeartRateHistory, LineBlueDistanceProfile, LineSpeedProfile, LineElevationProfile, LineOrange, LineGreenOverlay, LineBlueOverlay, LineBlueDistanceProfileOverlay })
            {
                if (item.Points.Count == 0) continue;
                double oldX = 0;
                double newX;
                for (int i = 1; i < item.Points.Count; i++)
                {
                    double DeltaY = 0;
                    DeltaY = Math.Abs(item.Points[i].Y - item.Points[i - 1].Y);
                    double delta = item.Points[i].X / olScaleWidth * myScalewidth - item.Points[i - 1].X;
                    oldX = item.Points[i].X / olScaleWidth * myScalewidth;

                    if (delta < 1 && i < item.Points.Count - 1)
                    {
                        bool removed = false;

                        if (DeltaY < 10 && item.Points.Count > i + 1)
                        {
                            if (item.Points[i + 1].Y != item.Points[i].Y)
                            {
                                item.Points.RemoveAt(i);
                                i--;
                                removed = true;
                            }
                        }


                        if (!removed)
                        {
                            newX = item.Points[i].X / olScaleWidth * myScalewidth;
                            item.Points[i] = new Point(newX, item.Points[i].Y);
                        }
                    }
                    else
                    {
                        newX = item.Points[i].X / olScaleWidth * myScalewidth;
                        item.Points[i] = new Point(newX, item.Points[i].Y);
                    }
                }
                // If the last point's x differs from the converted value, a point at that x with
                // the same y is appended.
                if (item.Points.Last().X != oldX)
                {
                    item.Points.Add(new Point(oldX, item.Points.Last().Y));
                }
            }

            // Clip rectangles from index 1 onward are rescaled in x and width; index 0 is the seed
            // rectangle that Reset adds.
            for (int i = 1; i < ClipTargetHeartRateHistory.Children.Count; ++i)
            {
                double oldX = 0;
                double newX;
                oldX = ((RectangleGeometry)ClipTargetHeartRateHistory.Children[i]).Rect.X / olScaleWidth * myScalewidth;
                newX = ((RectangleGeometry)ClipTargetHeartRateHistory.Children[i]).Rect.Width / olScaleWidth * myScalewidth;
                ((RectangleGeometry)ClipTargetHeartRateHistory.Children[i]).Rect = new Rect(oldX, ((RectangleGeometry)ClipTargetHeartRateHistory.Children[i]).Rect.Y, newX, ((RectangleGeometry)ClipTargetHeartRateHistory.Children[i]).Rect.Height);
            }
        }

        #region Cursor (press + move)
        /// <summary>
        /// True while a finger or mouse button is down on the chart; cursor moves are acted on only
        /// then.
        /// </summary>
        bool IsDown = false;
        public void Press(Point p)
        {
            IsDown = true;
        }

        public void Release(Point p)
        {
            IsDown = false;
        }

        #endregion

        #region IGuiDialog Member

        private double sHeigth
        {
            get
            {
                return MysHeigth;
            }
            set
            {
                MysHeigth = value;
            }
        }

        /// <summary>
        /// Records the scale, size and parent grid once; further calls are ignored until
        /// RestoreVisualState or AddToRunDialogIfNeeded clears sSaved. The parent is cast to Grid,
        /// so a parent of any other type throws.
        /// </summary>
        public void SaveVisualState()
        {
            lock (this)
            {

                if (sSaved == false)
                {
                    sscaleWidthX = myScalewidth;
                    sWidth = this.Width;
                    sHeigth = this.Height;
                    if (this.Parent != null)
                    {
                        sDep = (Grid)(this.Parent);
                    }
                    else
                    {
                        sDep = null;
                    }
                    sSaved = true;
                }
            }
        }

        /// <summary>
        /// Works in two locked phases. The first rejects re-entry and moves the call onto the UI
        /// thread; the second sets alreadyRestoring, so the nested call from SetScale, which can
        /// re-enter the lock on the same thread, returns at once. Restoring brings back the scale
        /// (rescaling all lines), the size and the vertical scales, clears the render transform,
        /// and moves the control back to its saved grid. sSaved is cleared even if nothing was
        /// saved.
        /// </summary>
        public void RestoreVisualState()
        {
            lock (this)
            {
                if (alreadyRestoring)

                    return;

                if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        RestoreVisualState();
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                    return;
                }
            }
            lock (this)
            {
                if (alreadyRestoring)
                {
                    return;
                }
                alreadyRestoring = true;
                if (sSaved == true)
                {
                    myScalewidth = sscaleWidthX;
                    this.Width = sWidth;
                    this.Height = sHeigth;
                    SetScale();
                    this.RenderTransform = null;
                    if (this.Parent != null)
                        ((Grid)this.Parent).Children.Remove(this);
                    if (sDep != null) { sDep.Children.Add(this); }
                }
                sSaved = false;
                alreadyRestoring = false;
            }
        }

        /// <summary>
        /// Hiding removes the three actual-value lines from the canvas and opens BeginInit; showing
        /// closes it with EndInit and adds the lines back. Calls must alternate, since adding a
        /// line that is already a child of the canvas throws.
        /// </summary>
        public void SetVisualState(bool visible)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.Invoke(() =>
                {
                    SetVisualState(visible);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            this.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (visible)
            {
                this.EndInit();
                MyCanvas.Children.Add(LineGreen);
                MyCanvas.Children.Add(LineBlue);
                MyCanvas.Children.Add(LineHeartRate);
            }
            else
            {
                this.BeginInit();
                MyCanvas.Children.Remove(LineGreen);
                MyCanvas.Children.Remove(LineBlue);
                MyCanvas.Children.Remove(LineHeartRate);
            }
        }

        /// <summary>
        /// Brings the control back into the run screen. It restores the saved size but not the
        /// saved scale, detaches the control from any grid other than RunControlGrid, then adds it
        /// to the saved grid or, when there is none, to RunControlGrid.
        /// </summary>
        public void AddToRunDialogIfNeeded()
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.InvokeAsync(() =>
                {
                    AddToRunDialogIfNeeded();
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            lock (this)
            {
                if (sSaved == true)
                {
                    this.Width = sWidth;
                    this.Height = sHeigth;
                    this.RenderTransform = null;
                    sSaved = false;
                }
                if (this.Parent != null && this.Parent != RunControlGrid)
                    ((Grid)this.Parent).Children.Remove(this);
                if (sDep != null && this.Parent == null)
                {
                    sDep.Children.Add(this);
                }
                else if (RunControlGrid != null && this.Parent == null)
                {
                    RunControlGrid.Children.Add(this);
                }
            }
        }

        #endregion

        /// <summary>
        /// Starts a fresh chart: removes the rating markers, clears the target heart-rate history
        /// and its clip rectangles, and restarts the actual lines at x 2 on the zero line, with
        /// heart rate starting at the current value when it is non-zero. The scale and the power
        /// maximum are reset last, so their setters move only the starting points and the profile
        /// lines.
        /// </summary>
        public void Reset()
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.Invoke(() =>
                {
                    Reset();
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            //Lists
            MyBorgs.Clear();

            //UI
            for (int i = 0; i < MyCanvas.Children.Count; i++)
            {
                // Walks the children by index and steps back after each removal, so no element is
                // skipped.
                UIElement shape = MyCanvas.Children[i];
                if (shape is RatingElement && ((RatingElement)shape).Name.StartsWith("Borg"))
                {
                    MyCanvas.Children.Remove(shape);
                    i--;
                }
            }
            LineElevationProfile.Visibility = LineSpeedProfile.Visibility = Visibility.Visible;
            LineBlueDistanceProfileOverlay.Visibility = Visibility.Collapsed;
            LineTargetHeartRateHistory.Visibility = Visibility.Collapsed;
            LineTargetHeartRateHistory.Points.Clear();
            LineTargetHeartRateHistory.Points.Add(new Point(2, NullLineY));
            ClipTargetHeartRateHistory.Children.Clear();
            // Seed rectangle: InternalAct reads the last rectangle of this group and needs at
            // least one to exist.
            ClipTargetHeartRateHistory.Children.Add(new RectangleGeometry(new Rect(0, 0, 0, this.Height)));
            LastTargetHeartRateHistory = 0;
            LineTargetHeartRateHistory.Margin = new Thickness(0, 0, 0, 0);
            LineGreen.Points.Clear();
            LineGreen.Points.Add(new Point(2, NullLineY));
            LineGreen.Margin = new Thickness(0, 0, 0, 0);
            LineMaxHeartRate.X1 = LineCardioHeartRate.X1 = 0;
            LineSpeedProfile.Margin = new Thickness(0, 0, 0, 0);
            LineBlue.Points.Clear();
            LineBlue.Points.Add(new Point(2, NullLineY));
            LineBlue.Margin = new Thickness(0, 0, 0, 0);
            LineOrange.Points.Clear();
            LineOrange.Visibility = OptionsManagement.IsBicycleErgometer ? Visibility.Visible : Visibility.Collapsed;
            LineOrange.Points.Add(new Point(2, 392));
            LineOrange.Margin = new Thickness(0, 0, 0, 0);
            LineElevationProfile.Margin = new Thickness(0, 0, 0, 0);
            LineHeartRate.Points.Clear();
            if (HeartRateManager.Instance.CurrentHeartRate.Value != 0) { LineHeartRate.Points.Add(new Point(2, NullLineY - HeartRateManager.Instance.CurrentHeartRate.Value * ScaleHeartRate)); }
            else { LineHeartRate.Points.Add(new Point(2, NullLineY)); }
            LineHeartRate.Margin = new Thickness(0, 0, 0, 0);
            myScalewidth = 1;
            MaxPowerForChart_W = 500;
        }

        internal void DisableCursor()
        {
            IsDown = false;
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        public void KeyboardInput(System.Windows.Input.Key key, bool isDown = true)
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }

        /// <summary>
        /// While the pointer is down and the cursor is enabled, the pointer's x is turned into
        /// seconds or meters by dividing by the scale, truncated and clamped at 0: for example, x
        /// 300 at 0.5 px per unit gives 600.
        /// </summary>
        private void UserControl_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (IsDown && CursorInfo.IsCursorEnabled)
            {
                System.Windows.Point p = e.GetPosition(this);
                if (CurrentMode == ChartMode.Time)
                {
                    int time = (int)(p.X / myScalewidth);
                    if (time < 0) { time = 0; }
                    CursorInfo.Instance.SetTime(time);
                }
                else if (CurrentMode == ChartMode.Distance)
                {
                    double distance = (int)(p.X / myScalewidth);
                    if (distance < 0) { distance = 0; }
                    CursorInfo.Instance.SetDistance(distance);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Works like the mouse handler, but for points in main-window coordinates: the chart's
        /// origin in the main window is divided by GuiHelper.ScaleFactor and subtracted before the
        /// conversion.
        /// </summary>
        public void CursorMove(System.Windows.Point p)
        {
            if (IsDown && CursorInfo.IsCursorEnabled)
            {
                Point origin = this.TranslatePoint(new Point(0, 0), Application.Current.MainWindow);
                origin.X = origin.X / GUI.Common.GuiHelper.ScaleFactor;
                origin.Y = origin.Y / GUI.Common.GuiHelper.ScaleFactor;
                p.X = p.X - origin.X;
                p.Y = p.Y - origin.Y;
                if (CurrentMode == ChartMode.Time)
                {
                    int time = (int)(p.X / myScalewidth);
                    if (time < 0) { time = 0; }
                    CursorInfo.Instance.SetTime(time);
                }
                else if (CurrentMode == ChartMode.Distance)
                {
                    double distance = (int)(p.X / myScalewidth);
                    if (distance < 0) { distance = 0; }
                    CursorInfo.Instance.SetDistance(distance);
                }
            }
        }

        /// <summary>
        /// Touch version of the move handler; it also marks the event as handled.
        /// </summary>
        private void UserControl_PreviewTouchMove(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (IsDown && CursorInfo.IsCursorEnabled)
            {
                System.Windows.Point p = e.GetTouchPoint(this).Position;
                if (CurrentMode == ChartMode.Time)
                {
                    int time = (int)(p.X / myScalewidth);
                    if (time < 0) { time = 0; }
                    CursorInfo.Instance.SetTime(time);
                }
                else if (CurrentMode == ChartMode.Distance)
                {
                    double distance = (int)(p.X / myScalewidth);
                    if (distance < 0) { distance = 0; }
                    CursorInfo.Instance.SetDistance(distance);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// The press and release handlers set IsDown, and leaving the control also clears it, so a
        /// drag does not continue after the pointer has left.
        /// </summary>
        private void UserControl_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            IsDown = true;
            e.Handled = true;
        }

        private void UserControl_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsDown = true;
        }

        private void UserControl_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsDown = false;
        }

        private void UserControl_PreviewTouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            IsDown = false;
            e.Handled = true;
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            IsDown = false;
            e.Handled = true;
        }

        private void UserControl_TouchLeave(object sender, System.Windows.Input.TouchEventArgs e)
        {
            IsDown = false;
            e.Handled = true;
        }

        private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Marshals synchronously to the UI thread. The highlight covers timeInStep seconds
        /// starting at startTime, both multiplied by the scale, and sits 29 px from the top.
        /// Example: a start of 120 s and a length of 60 s at 0.5 px/s give left 60 and width 30.
        /// </summary>
        internal void SetTimeHighlight(int startTime, int timeInStep)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.Invoke(() =>
                {
                    SetTimeHighlight(startTime, timeInStep);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            StepHighlight.Width = timeInStep * myScalewidth;
            StepHighlight.Margin = new Thickness(startTime * myScalewidth, 29, 0, 0);
        }
    }
}
