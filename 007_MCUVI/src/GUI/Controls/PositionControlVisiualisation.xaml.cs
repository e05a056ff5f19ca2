/*
 * Draws a position-control panel: a vertical track showing where the subject stands, coloured
 * zones with their acceleration levels, and buttons to start or stop control, switch mode and
 * switch subject type. The constructor builds ordered lists of the nine zone borders and their
 * labels, then subscribes to position-control, language, clock and profile-controller events.
 * Every handler that can arrive off the UI thread marshals its work through
 * Dispatcher.InvokeAsync. SetZones lays out the zones for the current mode and SetLabels
 * recomputes the speed labels. Touch input arrives through Press and Release, which hit-test the
 * point against the named child controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MCU_VI.GUI.Common;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for PositionControlVisiualisation.xaml
    /// </summary>
    public partial class PositionControlVisiualisation : UserControl, IGuiDialog
    {
        #region brushes
        /// <summary>
        /// Zone fills. All eight share alpha 97 and step from pure green at A0 through yellow at A3
        /// to pure red at A7, so a higher acceleration level gets a redder zone.
        /// </summary>
        public static SolidColorBrush A7 = new SolidColorBrush(Color.FromArgb(97, 255, 0, 0));
        public static SolidColorBrush A6 = new SolidColorBrush(Color.FromArgb(97, 255, 68, 0));
        public static SolidColorBrush A5 = new SolidColorBrush(Color.FromArgb(97, 255, 119, 0));
        public static SolidColorBrush A4 = new SolidColorBrush(Color.FromArgb(97, 255, 220, 0));
        public static SolidColorBrush A3 = new SolidColorBrush(Color.FromArgb(97, 255, 255, 0));
        public static SolidColorBrush A2 = new SolidColorBrush(Color.FromArgb(97, 220, 255, 0));
        public static SolidColorBrush A1 = new SolidColorBrush(Color.FromArgb(97, 119, 255, 0));
        public static SolidColorBrush A0 = new SolidColorBrush(Color.FromArgb(97, 0, 255, 0));
        /// <summary>
        /// Maps an acceleration level to its brush. Only 0 to 7 are accepted; any other value,
        /// including a negative one, throws. Callers truncate a level with an int cast first, so a
        /// level of 3.9 gets A3.
        /// </summary>
        public static SolidColorBrush GetBrush(int accelIndex)
        {
            if (accelIndex == 0)
                return A0;
            else if (accelIndex == 1)
                return A1;
            else if (accelIndex == 2)
                return A2;
            else if (accelIndex == 3)
                return A3;
            else if (accelIndex == 4)
                return A4;
            else if (accelIndex == 5)
                return A5;
            else if (accelIndex == 6)
                return A6;
            if (accelIndex == 7)
                return A7;
            else
                throw new Exception();
        }
        #endregion


        /// <summary>
        /// Opacity given to every zone that does not contain the current position; the active zone
        /// is set to 1.
        /// </summary>
        private double opacityDisabled = 0.55;
        /// <summary>
        /// Zone borders in track order, front to back. Indexes line up with aGrids and with the
        /// Zones list used in acceleration mode.
        /// </summary>
        private List<Border> grids = new List<Border>();
        /// <summary>
        /// Acceleration labels, one per border in grids at the same index.
        /// </summary>
        private List<TextBlock> aGrids = new List<TextBlock>();
        public PositionControlVisiualisation()
        {
            // Must run before the lists are filled, because the named elements only exist once the
            // XAML has loaded.
            InitializeComponent();

            grids.Add(Z1);
            grids.Add(Z2);
            grids.Add(Z3);
            grids.Add(Z4);
            grids.Add(Z5);
            grids.Add(Z6);
            grids.Add(Z7);
            grids.Add(Z8);
            grids.Add(Z9);

            aGrids.Add(aZ1);
            aGrids.Add(aZ2);
            aGrids.Add(aZ3);
            aGrids.Add(aZ4);
            aGrids.Add(aZ5);
            aGrids.Add(aZ6);
            aGrids.Add(aZ7);
            aGrids.Add(aZ8);
            aGrids.Add(aZ9);

            Logic.Control.Treadmill.PositionControl.PositionControl.Instance.PositionChanged += Instance_PositionChanged;
            Logic.Control.Treadmill.PositionControl.PositionControl.Instance.InitWarningDoneChanged += Instance_InitWarningDoneChanged;
            Logic.Control.Treadmill.PositionControl.PositionControl.Instance.StateChanged += Instance_StateChanged;
            Logic.Control.Treadmill.PositionControl.PositionControl.Instance.ModeChanged += Instance_ModeChanged;

            // The sprint storyboard starts paused; Instance_SprintChanged begins or pauses it
            // later.
            var t = (System.Windows.Media.Animation.Storyboard)Resources["MyBoard"];
            t.Pause();

            Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SprintChanged += Instance_SprintChanged;
            Logic.Control.Treadmill.PositionControl.PositionControl.Instance.OffsetOrBaseSpeedChanged += Instance_BaseSpeedChanged;

            Logic.Control.Treadmill.PositionControl.PositionControl.Instance.UpdateGUI += Instance_UpdateGUI;

            Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;

            Logic.Control.Treadmill.PositionControl.PositionControl.Instance.UpdatedSettings += GetInstance_OptionsSaved;
            // Fills every localised text and the start/stop state once, so the panel is correct
            // before any event arrives.
            HandleLanguageChanged(this, EventArgs.Empty);

            BaseSpeed.CurrentOffsetChanged += BaseSpeed_CurrentOffsetChanged;

            Common.ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;

            Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsBicycleChanged += Instance_IsBicycleChanged;

            Logic.Control.RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
            // Called by hand with no old instance, to attach to whichever profile controller is
            // active now. Later switches arrive through the event.
            RMControl_ActiveInstanceChanged(this, new Logic.Control.RMControl.EventArgsInstanceChanged(null, Logic.Control.RMControl.GetInstance));
        }

        private void Instance_InitWarningDoneChanged(object sender, EventArgs e)
        {
            // Hides the initialisation warning once it has been acknowledged and shows it again
            // otherwise.
            Dispatcher.InvokeAsync(() =>
            {
                InitWarning.Visibility = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.InitWarningDone ? Visibility.Collapsed : Visibility.Visible;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void RMControl_ActiveInstanceChanged(object sender, Logic.Control.RMControl.EventArgsInstanceChanged e)
        {
            // Detaches from the previous controller so its profile changes no longer reach this
            // panel. The new instance is assumed non-null.
            if (e.OldInstance != null)
                e.OldInstance.CurrentProfileStateChanged -= NewInstance_CurrentProfileStateChanged;
            e.NewInstance.CurrentProfileStateChanged += NewInstance_CurrentProfileStateChanged;
        }

        private void NewInstance_CurrentProfileStateChanged(object sender, Logic.Control.ProfileStateChangedEventArgs e)
        {
            // Acts only on the transition into Running, not on repeated Running notifications, and
            // only when the workout does not ask for automatic position control.
            if(e.NewState == Logic.Control.ProfileState.Running && e.OldState != Logic.Control.ProfileState.Running && !Logic.Control.RMControl.GetInstance.CurrentWorkoutInfo.DoAutomaticPositionControl)
            {
                // Any failure while disabling is ignored, so starting the workout continues either
                // way.
                try
                {
                    //Stop Position Control if new workout will be started without Automatic control if enabled
                    Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SetState(Logic.Control.Treadmill.PositionControl.PositionControl.State.Disabled, false, false, true);
                }
                catch(Exception)
                {
                }
            }
        }

        private void Instance_IsBicycleChanged(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Same label and icon update that Release and HandleLanguageChanged perform, here
                // driven by the model's event.
                tSubjectType.Text = GuiHelper.GetString(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsBicycle ? "RealBicycle" : "Runner");
                ImageSubjectType.Fill = (ImageBrush)Resources[Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsBicycle ? "Bicycle" : "Feet"];
            });
        }

        private void Instance_UpdateGUI(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Refreshes the labels and the offset shown in BaseSpeed. Passing false as
                // sendEvent keeps the change from being raised again by BaseSpeed.
                SetLabels(true, false);
            });
        }

        private void BaseSpeed_CurrentOffsetChanged(object sender, BaseSpeedAndOffset.EventArgsScale e)
        {
            // Compares at three decimals. For example, 1.2344 and 1.2341 both round to 1.234, so
            // no write happens, and pushing the model's own value back into BaseSpeed does not
            // cause another write.
            if(Math.Round(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.Offset.GetValueForCurrentUnit(),3) != Math.Round(BaseSpeed.CurrentOffset,3))
            {
                // Stores the new offset in the current display unit, then refreshes only the
                // min/max texts. SetLabels(false) does not write back into BaseSpeed, which
                // started this change.
                Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.Offset = new Logic.BaseUnits.SpeedValue(BaseSpeed.CurrentOffset, Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                SetLabels(false);
                Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.UpdateCoscom();
            }
        }

        /// <summary>
        /// Polled once per clock second rather than by event: the offline overlay follows IsOnline
        /// with up to a second of delay.
        /// </summary>
        private void GetInstance_SecondTimer(object sender, Common.ClockGenerator.EventArgsCallback e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                NotOnline.Visibility = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsOnline ? Visibility.Collapsed : Visibility.Visible;
            });
        }

        private void GetInstance_OptionsSaved(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Settings changes can alter zone limits and accelerations, so the whole layout is
                // rebuilt.
                SetZones();
            });
        }

        private void Instance_BaseSpeedChanged(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                SetLabels(true);
            });
        }
        private void Instance_SprintChanged(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Runs the storyboard while sprinting and pauses it otherwise; it is paused rather
                // than stopped.
                if (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsSprint)
                {
                    var t = (System.Windows.Media.Animation.Storyboard)Resources["MyBoard"];
                    t.Begin();
                }
                else
                {
                    var t = (System.Windows.Media.Animation.Storyboard)Resources["MyBoard"];
                    t.Pause();
                }
            });
        }

        private void Instance_ModeChanged(object sender, EventArgs e)
        {
            // Not dispatched here because SetZones marshals to the UI thread itself.
            SetZones();
        }
        private void Instance_StateChanged(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Also rerun inside HandleLanguageChanged, which additionally sets the button
                // colour.
                tStartStop.Text = GuiHelper.GetString(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentState == Logic.Control.Treadmill.PositionControl.PositionControl.State.Disabled ? "Start" : "Stop");
                HandleLanguageChanged(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Raised when the settings button is released; the host decides what to show.
        /// </summary>
        public event EventHandler ShowSettings;

        /// <summary>
        /// Returns the zone border containing a given pixel offset on the track. It picks the
        /// border just before the first one whose top lies below the offset. With tops 0, 67 and
        /// 268, an offset of 100 stops at index 2 and returns index 1. An offset above the first
        /// top returns the first border, and one past every top returns the last. Scaling is
        /// recomputed first from the current track length.
        /// </summary>
        public Border GetZone(double margin)
        {
            MyScaling = (double)TotalHeight / Logic.Control.Treadmill.PositionControl.PositionControl.Instance.MaxLen_CM;
            for (int a = 0; a < grids.Count; a++)
                if (grids[a].Margin.Top > margin)
                    return grids[a == 0 ? 0 : a - 1];
            return grids.Last();
        }

        /// <summary>
        /// Zone currently drawn at full opacity in acceleration mode; null until the first position
        /// arrives.
        /// </summary>
        private Border Last = null;
        /// <summary>
        /// Track height in pixels that the full track length maps onto.
        /// </summary>
        private int TotalHeight = 335;
        /// <summary>
        /// Pixels per centimetre, TotalHeight divided by MaxLen_CM. For example, 335 / 200 = 1.675.
        /// It stays 1 until SetZones or GetZone computes it.
        /// </summary>
        private double MyScaling = 1;
        private void Instance_PositionChanged(object sender, Logic.Control.Treadmill.PositionControl.PositionControl.EventArgsPositionChanged e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Centres the marker on the position: with scaling 1.675, 100 cm and a 20 px
                // marker, the top is 167.5 - 10 = 157.5.
                Position.Margin = new Thickness(0, MyScaling * e.Position - Position.Height / 2, 0, 0);
                DistanceText.Text = DistanceText1.Text = e.Position.ToString("N0") + " cm";
                if (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentMode == Logic.Control.Treadmill.PositionControl.PositionControl.Mode.Acceleration)
                {
                    Border grid = GetZone(MyScaling * e.Position);
                    // Only touches opacities when the zone changes, dimming the previous one
                    // before lighting the new one.
                    if (Last != grid)
                    {
                        if (Last != null)
                            Last.Opacity = opacityDisabled;
                        grid.Opacity = 1;
                        Last = grid;
                    }
                }
                else if (e.Position < Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.BeginDistanceDead_cm)
                {
                    Z1.Opacity = 1;
                    Z2.Opacity = Z3.Opacity = opacityDisabled;
                }
                else if (e.Position > Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.EndDistanceDead_cm)
                {
                    Z3.Opacity = 1;
                    Z1.Opacity = Z2.Opacity = opacityDisabled;
                }
                else
                {
                    Z2.Opacity = 1;
                    Z1.Opacity = Z3.Opacity = opacityDisabled;
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
        /// <summary>
        /// Rebuilds the zone layout for the current mode on the UI thread. Any exception is
        /// swallowed, so a failing step leaves the remaining elements as they were.
        /// </summary>
        public void SetZones()
        {
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    tCurrentMode.Text = GuiHelper.GetString(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentMode == Logic.Control.Treadmill.PositionControl.PositionControl.Mode.FixedOffset ? "PositionFixedMode" : "PositionAccelMode");
                    MyScaling = (double)TotalHeight / Logic.Control.Treadmill.PositionControl.PositionControl.Instance.MaxLen_CM;
                    if (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentMode == Logic.Control.Treadmill.PositionControl.PositionControl.Mode.Acceleration)
                    {
                        BaseSpeed.Visibility = maxSpeedFrontFixed.Visibility = maxSpeedRearFixed.Visibility = Visibility.Collapsed;
                        // Fixed mode collapses this label, so acceleration mode has to restore it.
                        aGrids[1].Visibility = Visibility.Visible;
                        int distance = 0;
                        // Each zone runs from the previous zone's MaxDistance_CM to its own. With
                        // scaling 1.675 and limits 40, 160 and 200, heights are 67, 201 and 67 px
                        // and tops 0, 67 and 268. More than nine zones runs past the end of grids
                        // and throws, which the catch absorbs.
                        for (int a = 0; a < Logic.Control.Treadmill.PositionControl.PositionControl.Instance.Zones.Count; a++)
                        {
                            var z = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.Zones[a];
                            grids[a].Height = (z.MaxDistance_CM - distance) * MyScaling;
                            // Dead zones show no number, deceleration zones get a leading minus,
                            // and a zone without an acceleration shows 0.
                            aGrids[a].Text = z.Type == Logic.Control.Treadmill.PositionControl.ControlZone.ZoneType.DeadZone ? "" : (z.Type == Logic.Control.Treadmill.PositionControl.ControlZone.ZoneType.Deceleration ? "-" : "") + (z.Acceleration == null ? "0" : z.Acceleration.GetValueString(Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level, 0));
                            grids[a].Margin = new Thickness(28, distance * MyScaling, 0, 0);
                            // The level is truncated to pick the brush, so a level outside 0 to 7
                            // makes GetBrush throw.
                            grids[a].Background = GetBrush(z.Acceleration == null ? 0 : (int)z.Acceleration.GetValue(Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level));
                            distance = z.MaxDistance_CM;
                        }
                        Z4.Visibility = Z5.Visibility = Z6.Visibility = Z7.Visibility = Z8.Visibility = Z9.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Fixed mode uses only the first three borders: front ramp, dead band and
                        // rear ramp.
                        maxSpeedFrontFixed.Visibility = maxSpeedRearFixed.Visibility = Visibility.Visible;
                        SetLabels(true);
                        BaseSpeed.Visibility = Visibility.Visible;
                        Z1.Height = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.BeginDistanceDead_cm * MyScaling;
                        Z1.Margin = new Thickness(28, 0, 0, 0);
                        aGrids[1].Visibility = Visibility.Collapsed;
                        aGrids[0].Text = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.AccelerationFront.GetValueString(Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level, 0);
                        aGrids[2].Text = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.AccelerationRear.GetValueString(Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level, 0);
                        // The rear acceleration is shown as negative unless its text begins with
                        // 0.
                        if (!aGrids[2].Text.StartsWith("0"))
                            aGrids[2].Text = "-" + aGrids[2].Text;
                        Z1.Background = GetBrush((int)Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.AccelerationFront.GetValue(Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level));
                        Z2.Height = (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.EndDistanceDead_cm - Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.BeginDistanceDead_cm) * MyScaling;
                        // The top is truncated to whole pixels. The rear zone starts exactly at
                        // the middle zone's bottom.
                        Z2.Margin = new Thickness(28, (int)(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.BeginDistanceDead_cm * MyScaling), 0, 0);
                        Z2.Background = A0;
                        var d = (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.MaxLen_CM - Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.EndDistanceDead_cm) * MyScaling;
                        // Clamped so an end limit beyond the track length gives an empty rear zone
                        // instead of a negative height.
                        Z3.Height = d < 0 ? 0 : d;
                        Z3.Margin = new Thickness(28, (int)(Z2.Height + Z2.Margin.Top), 0, 0);
                        Z3.Background = GetBrush((int)Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.AccelerationRear.GetValue(Logic.BaseUnits.AccelerationValue.AccelerationUnitEnum.Level));
                        Z4.Visibility = Z5.Visibility = Z6.Visibility = Z7.Visibility = Z8.Visibility = Z9.Visibility = Visibility.Collapsed;

                        BaseSpeed.CurrentValue = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.BaseSpeed.GetValueForCurrentUnit();
                        BaseSpeed.CurrentOffset = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.Offset.GetValueForCurrentUnit();
                        BaseSpeed.SetUnitText(Logic.BaseUnits.SpeedValue.GetCurrentUnitString());
                    }
                }
                catch (Exception) { }
            });
        }
        /// <summary>
        /// Computes the highest speed, at the front, and the lowest, at the rear, that fixed mode
        /// can reach. Front is CombinedSpeed plus the front slope times BeginDistanceDead_cm / 100.
        /// With 5.0, 0.5 and 40 this gives 5.0 + 0.5 * 40 / 100 = 5.2. Rear is CombinedSpeed minus
        /// the rear slope times the distance from EndDistanceDead_cm to MaxLen_CM, divided by 100.
        /// actBaseSpeed also pushes offset and base speed into BaseSpeed, and sendEvent is passed
        /// through to SetCurrentOffset.
        /// </summary>
        private void SetLabels(bool actBaseSpeed, bool sendEvent = true)
        {
            var value = new Logic.BaseUnits.SpeedValue(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.CombinedSpeed.GetValueForCurrentUnit() + (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.SpeedDiffPerMeterFront.GetValueForCurrentUnit() * Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.BeginDistanceDead_cm / 100), Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            var value1 = new Logic.BaseUnits.SpeedValue(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.CombinedSpeed.GetValueForCurrentUnit() - (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.SpeedDiffPerMeterRear.GetValueForCurrentUnit() * (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.MaxLen_CM - Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.EndDistanceDead_cm) / 100),Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
            // Results are clamped to zero so neither label crosses into the other running
            // direction. In forward running negatives become 0, and otherwise positives become 0.
            if(Logic.Service.OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                if(value.GetValueForCurrentUnit() < 0)
                {
                    value = new Logic.BaseUnits.SpeedValue(0, Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                }
                if (value1.GetValueForCurrentUnit() < 0)
                {
                    value1 = new Logic.BaseUnits.SpeedValue(0, Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                }
            }
            else
            {
                if (value.GetValueForCurrentUnit() > 0)
                {
                    value = new Logic.BaseUnits.SpeedValue(0, Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                }
                if (value1.GetValueForCurrentUnit() > 0)
                {
                    value1 = new Logic.BaseUnits.SpeedValue(0, Logic.Service.DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                }
            }
            maxSpeedFrontFixed.Text = "max. " + value.GetValueStringForCurrentUnit(1)
                 + Logic.BaseUnits.SpeedValue.GetCurrentUnitString();
            maxSpeedRearFixed.Text = "min. " + value1.GetValueStringForCurrentUnit(1)
                 + Logic.BaseUnits.SpeedValue.GetCurrentUnitString();

            if (actBaseSpeed)
            {
                BaseSpeed.SetCurrentOffset(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.Offset.GetValueForCurrentUnit(), sendEvent);
                BaseSpeed.CurrentValue = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.BaseSpeed.GetValueForCurrentUnit();
                BaseSpeed.SetUnitText(Logic.BaseUnits.SpeedValue.GetCurrentUnitString());
            }
        }

        /// <summary>
        /// Input is ignored while the offline overlay is visible. Otherwise only the BaseSpeed
        /// control reacts to a press, and only when visible and hit.
        /// </summary>
        public void Press(Point p)
        {
            if (NotOnline.IsVisible)
                return;
            if (BaseSpeed.IsVisible && GuiHelper.IsPointInControl(p, BaseSpeed))
            {
                BaseSpeed.Press(p);
            }
        }
        /// <summary>
        /// Actions fire on release. The offline overlay blocks all input. While the initialisation
        /// warning shows, only its done button counts, and every other touch is consumed. The
        /// remaining targets are tested in a fixed order, and the first hit wins.
        /// </summary>
        public void Release(Point p)
        {
            if (NotOnline.IsVisible)
                return;
            if (InitWarning.IsVisible)
            {
                if (GuiHelper.IsPointInControl(p, bDone))
                {
                    Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SetInitWarning(true);
                    InitWarning.Visibility = Visibility.Collapsed;
                }
                return;
            }
            if (GuiHelper.IsPointInControl(p, StartStop))
            {
                if (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentState == Logic.Control.Treadmill.PositionControl.PositionControl.State.Disabled)
                {
                    Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.ShortTerm, "Start position control");
                    // With a remote instance, the request is sent through SetPostionControl
                    // instead of changing local state. The button is switched to Stop at once in
                    // both cases.
                    if (Logic.Control.MSRInterface.GetInstance is Logic.Control.MSR.Remote.MSRRemote)
                        (Logic.Control.MSRInterface.GetInstance as Logic.Control.MSR.Remote.MSRRemote).SetPostionControl(0, 0);
                    else
                        Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SetState(Logic.Control.Treadmill.PositionControl.PositionControl.State.Enabled);
                    tStartStop.Text = GuiHelper.GetString("Stop");
                    StartStop.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["BorderRed"];
                }
                else
                {
                    Logic.Service.Logger.Instance.Log(Logic.Service.Logger.LogLevel.ShortTerm, "stop position control");
                    if (Logic.Control.MSRInterface.GetInstance is Logic.Control.MSR.Remote.MSRRemote)
                        (Logic.Control.MSRInterface.GetInstance as Logic.Control.MSR.Remote.MSRRemote).SetPostionControl(0, 2);
                    else
                        Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SetState(Logic.Control.Treadmill.PositionControl.PositionControl.State.Disabled);
                    tStartStop.Text = GuiHelper.GetString("Start");
                    StartStop.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["BorderGreen"];
                }
            }
            else if (GuiHelper.IsPointInControl(p, Settings))
            {
                // Null-conditional, so a release on the settings button with no subscriber does
                // nothing.
                ShowSettings?.Invoke(this, EventArgs.Empty);
            }
            else if (GuiHelper.IsPointInControl(p, SubjectType))
            {
                // The local path toggles IsBicycle directly. The label and icon are then refreshed
                // from the current IsBicycle value.
                if (Logic.Control.MSRInterface.GetInstance is Logic.Control.MSR.Remote.MSRRemote)
                    (Logic.Control.MSRInterface.GetInstance as Logic.Control.MSR.Remote.MSRRemote).SetPostionControl(2, (byte)(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsBicycle ? 0 : 1));
                else
                    Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SetIsBicycle(!Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsBicycle);
                tSubjectType.Text = GuiHelper.GetString(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsBicycle ? "RealBicycle" : "Runner");
                ImageSubjectType.Fill = (ImageBrush)Resources[Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsBicycle ? "Bicycle" : "Feet"];
            }
            else if (GuiHelper.IsPointInControl(p, SwitchMode))
            {
                // Switching mode is refused while control is Enabled, and a popup says so.
                if (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentState == Logic.Control.Treadmill.PositionControl.PositionControl.State.Enabled)
                {
                    Common.GuiHelper.SetPopup("Mode can only be switched if not active", 3);
                    return;
                }

                // Flips between Acceleration and FixedOffset. The zone layout follows through the
                // ModeChanged handler, which calls SetZones.
                if (Logic.Control.MSRInterface.GetInstance is Logic.Control.MSR.Remote.MSRRemote)
                    (Logic.Control.MSRInterface.GetInstance as Logic.Control.MSR.Remote.MSRRemote).SetPostionControl(1, (byte)(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentMode == Logic.Control.Treadmill.PositionControl.PositionControl.Mode.Acceleration? 1: 0));
                else
                    Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentMode = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentMode == Logic.Control.Treadmill.PositionControl.PositionControl.Mode.Acceleration ? Logic.Control.Treadmill.PositionControl.PositionControl.Mode.FixedOffset : Logic.Control.Treadmill.PositionControl.PositionControl.Mode.Acceleration;
            }
            else if (BaseSpeed.IsVisible && GuiHelper.IsPointInControl(p, BaseSpeed))
            {
                // Matches Press, so BaseSpeed receives the press and the release of the same
                // touch.
                BaseSpeed.Release(p);
            }
        }
        /// <summary>
        /// Shows the initialisation warning again and refreshes all texts. HandleLanguageChanged
        /// touches controls directly rather than through the dispatcher, so this has to be called
        /// on the UI thread.
        /// </summary>
        public void Reset()
        {
            Dispatcher.InvokeAsync(() =>
            {
                InitWarning.Visibility = Visibility.Visible;
            }, System.Windows.Threading.DispatcherPriority.Normal);
            HandleLanguageChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool DoGUIBack() { return false; }
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }
        public void ExternalKeysChanged(Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }
        /// <summary>
        /// Reapplies every localised string and also resyncs BaseSpeed, the start/stop colour and
        /// the subject icon from the model. This makes it the full refresh that the constructor,
        /// Reset and Instance_StateChanged rely on.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            HWnotOnline.Text = GuiHelper.GetString("HWNotOnline");
            WarningHeader.Text = GuiHelper.GetString("WarningAutomaticPositionControl");
            Warning.Text = GuiHelper.GetString("WarningPositionControl");
            tSettings.Text = GuiHelper.GetString("Settings");
            Header.Text = GuiHelper.GetString("PositionControl");
            tCurrentMode.Text = GuiHelper.GetString(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentMode == Logic.Control.Treadmill.PositionControl.PositionControl.Mode.FixedOffset ? "PositionFixedMode" : "PositionAccelMode");

            BaseSpeed.CurrentValue = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.BaseSpeed.GetValueForCurrentUnit();
            BaseSpeed.CurrentOffset = Logic.Control.Treadmill.PositionControl.PositionControl.Instance.SettingsModeFixed.Offset.GetValueForCurrentUnit();
            BaseSpeed.SetUnitText(Logic.BaseUnits.SpeedValue.GetCurrentUnitString());

            // Green Start only when Disabled; any other state shows red Stop.
            if (Logic.Control.Treadmill.PositionControl.PositionControl.Instance.CurrentState == Logic.Control.Treadmill.PositionControl.PositionControl.State.Disabled)
            {
                tStartStop.Text = GuiHelper.GetString("Start");
                StartStop.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["BorderGreen"];
            }
            else
            {
                tStartStop.Text = GuiHelper.GetString("Stop");
                StartStop.Background = (SolidColorBrush)System.Windows.Application.Current.Resources["BorderRed"];
            }
            tSubjectType.Text = GuiHelper.GetString(Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsBicycle ? "RealBicycle" : "Runner");
            ImageSubjectType.Fill = (ImageBrush)Resources[Logic.Control.Treadmill.PositionControl.PositionControl.Instance.IsBicycle ? "Bicycle" : "Feet"];

        }


    }
}
