/*
 * Shows the workout values recorded at a movable cursor position and lets the user move that
 * position with touch buttons or the Left and Right keys. The position is a time in seconds or a
 * distance in metres. Press starts a 200 ms repeat timer that steps the position by 1 or 10, and
 * Release stops it and applies one final step. Every move ends in SetTime or SetDistance, which
 * look up the recorded values, fill the text blocks, update the bound time model and raise the
 * static CursorChanged event. An optional overlay workout is loaded from an XML file, picked in a
 * dialog or from a tile list, and its values appear in a third column. State is shared through
 * CurrentTime, CurrentDistance and IsTime. Nothing is redrawn while CursorEnabled is false, and
 * stopping the profile sets it to false.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.GUI.Screens.ProfileSelection.Editor;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Recording;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Control.MSR.MCU5;
using static MCU_VI.Logic.BaseUnits.DistanceValue;
using System.Xml;
using System.Text;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for CursorInfo.xaml
    /// </summary>
    public partial class CursorInfo : UserControl, IGuiDialog
    {
        #region invokes

        /// <summary>
        /// Payload of CursorChanged. Time holds seconds in time mode and the distance in metres cut
        /// to a whole number in distance mode, so 12.7 m arrives as 12.
        /// </summary>
        public class EventArgsCursorChanged : EventArgs
        {
            public int Time;
            public bool IsEnabled;
            /// <summary>
            /// Stores the cursor position and the enabled flag exactly as the raiser passes them;
            /// no range check is made.
            /// </summary>
            public EventArgsCursorChanged(int time, bool isenabled)
            {
                this.Time = time;
                IsEnabled = isenabled;
            }
        }

        /// <summary>
        /// Static, so listeners need no reference to a particular control. It is raised by SetTime,
        /// SetDistance and the CursorEnabled setter.
        /// </summary>
        public static event EventHandler<EventArgsCursorChanged> CursorChanged;

        #endregion invokes

        #region fields

        /// <summary>
        /// Supplies the bound time/distance value and unit text. SetTime and SetDistance update it
        /// through SetValue instead of writing tbTimeValue directly.
        /// </summary>
        private StepParameterModel MyTimeModel = new StepParameterModel();

        /// <summary>
        /// Direction for the repeat timer: true steps backwards, false forwards. Press sets it.
        /// </summary>
        public bool IsDown;

        /// <summary>
        /// Step size for the repeat timer: true steps by 10, false by 1. Press sets it.
        /// </summary>
        public bool IsLarge;

        /// <summary>
        /// Backing field of IsTime. It starts in time mode, so the first redraw uses CurrentTime.
        /// </summary>
        public bool MyIsTime = true;

        /// <summary>
        /// Repeat timer for a held step button. Press starts it; Release, Reset or a tick with the
        /// cursor disabled stops it.
        /// </summary>
        private DispatcherTimer MyTimer;

        /// <summary>
        /// Set to the most recently constructed control. Instance, IsCursorEnabled and several
        /// handlers go through it rather than through this.
        /// </summary>
        private static CursorInfo MyInstance;

        /// <summary>
        /// Cursor position in whole seconds in time mode. Release, the key handler and the tick
        /// handler keep it between 0 and CurrentProfileTime.
        /// </summary>
        public int CurrentTime = 0; // kann negativ werden!!!

        /// <summary>
        /// Cursor position in metres in distance mode. It is compared against
        /// CurrentWorkoutDistance converted to metres.
        /// </summary>
        public double CurrentDistance = 0; // kann negativ werden!!!

        /// <summary>
        /// When false, SetTime and SetDistance return at once, so the display freezes. The tick
        /// handler also stops the timer.
        /// </summary>
        private bool MyCursorEnabled = false;

        /// <summary>
        /// Border colour for each overlay file tile that SetUSBDriveFound builds.
        /// </summary>
        private SolidColorBrush BrushInactive = new SolidColorBrush(Color.FromArgb(255, 218, 225, 230));

        #endregion fields

        #region constructor

        public CursorInfo()
        {
            // Must run first, because every later step uses named elements from the XAML.
            InitializeComponent();

            MyTimer = new DispatcherTimer();
            // 200 ms means a held button moves the cursor five steps per second, for example 50
            // seconds per second with the large buttons.
            MyTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            MyTimer.Tick += new EventHandler(MyTimer_Tick);

            RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
            // Called by hand with no old instance so that the current RMControl instance's
            // profile-state event is subscribed right away, not only after the next instance
            // switch.
            RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(null, RMControl.GetInstance));
            // Set before HandleLanguageChanged runs below, because that handler reads MyInstance
            // to pick the header text.
            MyInstance = this;

            MyTimeModel.IsCursor = true;
            MyTimeModel.EmptyString = "--:--";
            MyTimeModel.Mode = MCU_VI.GUI.Screens.ProfileSelection.Editor.StepParameterModel.ModeEnum.Time;
            MyTimeModel.SetActualUnitStringTimeMode();
            // Read only once here; GetInstance_SecondTimer refreshes it each second while the
            // cursor is enabled.
            MyTimeModel.MaxValue = RMControl.GetInstance.CurrentProfileTime;

            // The value and unit text blocks follow MyTimeModel by binding, so they change only
            // through the model's properties.
            Binding b1 = new Binding("CurrentValueString");
            b1.Source = MyTimeModel;
            this.tbTimeValue.SetBinding(TextBlock.TextProperty, b1);
            Binding b2 = new Binding("UnitString");
            b2.Source = MyTimeModel;
            this.tbTimeUnit.SetBinding(TextBlock.TextProperty, b2);

            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            // Run once by hand so the labels are filled before the first language change.
            HandleLanguageChanged(this, System.EventArgs.Empty);

            ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;

            Overlay.Instance.OverlayChanged += Instance_OverlayChanged;
        }

        /// <summary>
        /// Shows or hides the overlay column and blanks its old text. When an overlay is loaded it
        /// redraws the current position so the new overlay values appear at once.
        /// </summary>
        private void Instance_OverlayChanged(object sender, EventArgs e)
        {
            // Queued on the dispatcher so the grid and text blocks are touched on the UI thread,
            // whatever thread raised the event.
            Dispatcher.InvokeAsync(() =>
            {
                // Column 2 holds the bracketed overlay values. It is collapsed to zero width when
                // no overlay is loaded.
                GridValues.ColumnDefinitions[2].Width = (Overlay.Instance.IsLoaded() ? GridLength.Auto : new GridLength(0));
                this.tbSpeedValueOverlay.Text = "";
                this.tbElevationValueOverlay.Text = "";
                this.tbDistanceValueOverlay.Text = "";
                this.tbHRValueOverlay.Text = "";
                this.tbStepCountValueOverlay.Text = "";
                this.tbStepLengthValueOverlay.Text = "";
                this.tbCadenceValueOverlay.Text = "";

                if (Overlay.Instance.IsLoaded())
                {
                    Act();
                }
            });
        }

        #endregion constructor

        #region event handling

        /// <summary>
        /// Handles one repeat step while a button is held. Small steps stop at 0 going down and at
        /// the profile time or workout distance going up. Large steps move only while 10 more still
        /// fits: time 15 goes to 5 and then stays, and with a 100 s profile time 89 goes to 99 and
        /// then stays.
        /// </summary>
        private void MyTimer_Tick(object sender, EventArgs e)
        {
            // Uses the shared instance's flag. The step below still runs in this tick, but SetTime
            // and SetDistance return without redrawing when the cursor is off.
            if (!MyInstance.CursorEnabled)
            {
                MyTimer.Stop();
            }
            if (this.IsDown)
            {
                if (this.IsTime)
                {
                    // A small step down is taken only above 0, so the time never goes negative
                    // here.
                    if (this.CurrentTime > 0 && !this.IsLarge)
                    {
                        this.CurrentTime--;
                        this.SetTime(this.CurrentTime);
                        return;
                    }
                    // Reached only in large mode while CurrentTime is 0 or more; values from 1 to
                    // 10 are left unchanged.
                    if (this.CurrentTime > 10)
                    {
                        this.CurrentTime -= 10;
                        this.SetTime(this.CurrentTime);
                    }
                }
                else
                {
                    if (this.CurrentDistance > 0 && !this.IsLarge)
                    {
                        this.CurrentDistance--;
                        this.SetDistance(this.CurrentDistance);
                        return;
                    }
                    if (this.CurrentDistance > 10 && this.IsLarge)
                    {
                        this.CurrentDistance -= 10;
                        this.SetDistance(this.CurrentDistance);
                        return;
                    }
                }
                return;
            }
            if (this.IsTime)
            {
                // The upper bound is read fresh on every tick because the profile time can change
                // while the button is held.
                if (this.CurrentTime < RMControl.GetInstance.CurrentProfileTime && !this.IsLarge)
                {
                    this.CurrentTime++;
                    this.SetTime(this.CurrentTime);
                    return;
                }
                if (this.CurrentTime + 10 < RMControl.GetInstance.CurrentProfileTime && this.IsLarge)
                {
                    this.CurrentTime += 10;
                    this.SetTime(this.CurrentTime);
                    return;
                }
            }
            else
            {
                // Distance limits are compared in metres, whatever unit is on screen.
                if (this.CurrentDistance < RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m) && !this.IsLarge)
                {
                    this.CurrentDistance++;
                    this.SetDistance(this.CurrentDistance);
                    return;
                }
                if (this.CurrentDistance + 10 < RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m) && this.IsLarge)
                {
                    this.CurrentDistance += 10;
                    this.SetDistance(this.CurrentDistance);
                }
            }
        }

        /// <summary>
        /// Moves the profile-state subscription from the old RMControl instance to the new one so
        /// that only the active instance's events reach this control.
        /// </summary>
        private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
        {
            // unregister from old instance
            if (e.OldInstance != null)
            {
                // Removing the handler first keeps the old instance from still calling this
                // control after the switch.
                e.OldInstance.CurrentProfileStateChanged -= NewInstance_CurrentProfileStateChanged;
            }

            // register at new instancre
            e.NewInstance.CurrentProfileStateChanged += NewInstance_CurrentProfileStateChanged;
        }

        /// <summary>
        /// When a profile stops, the cursor is turned off and the overlay cleared. On every state
        /// change, the time model's mode follows whether the current profile is distance based;
        /// with no profile it falls back to time mode.
        /// </summary>
        private void NewInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            if (e.NewState == ProfileState.Stopped)
            {
                // Going through the property raises CursorChanged, so listeners learn that the
                // cursor is off.
                CursorEnabled = false;
                ClearOverlay();
            }
            if (RMControl.GetInstance.CurrentProfile != null && RMControl.GetInstance.CurrentProfile.IsDistanceProfile)
            {
                MyInstance.MyTimeModel.SetTimeMode(StepParameterModel.ModeEnum.Distance);
            }
            else
            {
                MyInstance.MyTimeModel.SetTimeMode(StepParameterModel.ModeEnum.Time);
            }
        }

        /// <summary>
        /// Once a second, while the cursor is enabled, copies CurrentProfileTime into the model's
        /// MaxValue, which the constructor only read once.
        /// </summary>
        private void GetInstance_SecondTimer(object sender, ClockGenerator.EventArgsCallback e)
        {
            if (this.CursorEnabled)
            {
                MyTimeModel.MaxValue = RMControl.GetInstance.CurrentProfileTime;
            }
        }

        /// <summary>
        /// false: distance
        /// true time to cursor
        /// </summary>

        private bool IsTime
        {
            // true means the cursor is a time in seconds; false means a distance in metres.
            get
            {
                return MyIsTime;
            }

            // The header change is queued only when the mode really flips. The lambda reads IsTime
            // when it runs, not when it was queued.
            set
            {
                if (MyIsTime != value)
                {
                    MyIsTime = value;
                    Dispatcher.InvokeAsync(() =>
                    {
                        // HeaderDistance labels the second row, which holds the other quantity:
                        // the distance in time mode and the time in distance mode.
                        this.HeaderDistance.Text = GuiHelper.GetString(IsTime ? "Distance" : "Time") + ":";
                    });
                }
            }
        }

        /// <summary>
        /// Moves the cursor to a distance in metres and switches to distance mode. It fills the
        /// live column from the recording, fills the overlay column from the overlay's record at
        /// the same distance, updates the model and raises CursorChanged. It does nothing while the
        /// cursor is disabled.
        /// </summary>
        public void SetDistance(double distance)
        {
            if (!CursorEnabled)
            {
                return;
            }
            // Checked before IsTime is set below, so the header is rewritten only when switching
            // over from time mode.
            if (IsTime)
            {
                this.HeaderTime.Text = GuiHelper.GetString("Distance") + ":";
            }
            IsTime = false;
            CurrentDistance = distance;

            WorkoutRecord wr = WorkoutRecording.GetInstance.GetRecordAtDistance(distance);
            if (wr != null)
            {
                this.tbSpeedValue.Text = wr.Speed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed) + " " + SpeedValue.GetCurrentUnitString();
                this.tbElevationValue.Text = wr.ElevationGrade.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) + " " + ElevationValue.GetCurrentUnitString();
                // In distance mode the row under the distance header shows the elapsed time at
                // that distance, with a unit chosen from the time value.
                this.tbDistanceValue.Text = TimeValueConverter.FormatTime(wr.Time) + " " + TimeValueConverter.GetUnitStringForTime((uint)wr.Time);
                this.tbHRValue.Text = wr.HeartRate + " bpm";
                this.tbStepCount_CyclePower_Value.Text =wr.Steps.ToString();
                // Only the last stored step length is shown; an empty array shows "-".
                this.tbStepLength_CycleTorque_Value.Text = (wr.StepLengths.Length > 0 ? (wr.StepLengths.Last().ToString() + " cm") : "-");
                this.tbCadenceValue.Text = wr.Cadence.ToString() + " 1/min";
            }
            else
            {
                // No record at that distance: every live value shows a dash, but the overlay
                // column is still filled below.
                this.tbSpeedValue.Text = "-";
                this.tbElevationValue.Text = "-";
                this.tbDistanceValue.Text = "-";
                this.tbHRValue.Text = "-";
                this.tbStepCount_CyclePower_Value.Text = "-";
                this.tbStepLength_CycleTorque_Value.Text = "-";
                this.tbCadenceValue.Text = "-";
            }

            DistanceUnitEnum unit = DisplayOptionsManagement.GetInstance.CurrentDistanceUnit;
            WorkoutRecord wr_overlay = Overlay.Instance.GetRecordAtDistance(distance);
            if (wr_overlay != null)
            {
                this.tbSpeedValueOverlay.Text = "(" + wr_overlay.Speed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed) + " " + SpeedValue.GetCurrentUnitString() + ")";
                this.tbElevationValueOverlay.Text = "(" + wr_overlay.ElevationGrade.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) + " " + ElevationValue.GetCurrentUnitString() + ")";
                this.tbDistanceValueOverlay.Text = "(" + TimeValueConverter.FormatTime(wr_overlay.Time) + ")";
                this.tbHRValueOverlay.Text = "(" + wr_overlay.HeartRate + " bpm)";
                this.tbStepCountValueOverlay.Text = "(" + wr_overlay.Steps.ToString() + ")";
                this.tbStepLengthValueOverlay.Text = "(" + (wr_overlay.StepLengths.Length > 0 ? (wr_overlay.StepLengths.Last().ToString() + " cm") : "-") + ")";
                this.tbCadenceValueOverlay.Text = "(" + wr_overlay.Cadence.ToString() + " 1/min)";
            }
            else
            {
                // Blank rather than "-" so the overlay column stays empty when the overlay has no
                // record there.
                this.tbSpeedValueOverlay.Text = "";
                this.tbElevationValueOverlay.Text = "";
                this.tbDistanceValueOverlay.Text = "";
                this.tbHRValueOverlay.Text = "";
                this.tbStepCountValueOverlay.Text = "";
                this.tbStepLengthValueOverlay.Text = "";
                this.tbCadenceValueOverlay.Text = "";
            }

            MyTimeModel.SetValue(distance);
            // Passes the control's IsEnabled property as the flag, not CursorEnabled, and cuts the
            // distance to whole metres.
            CursorChanged?.Invoke(MyInstance, new EventArgsCursorChanged(((int)distance), MyInstance.IsEnabled));
        }

        /// <summary>
        /// Redraws the current position in the current mode, for example after an overlay is
        /// loaded. Negative positions are skipped, and any exception while redrawing is swallowed
        /// so a caller on the dispatcher is not interrupted.
        /// </summary>
        public void Act()
        {
            try
            {
                if (this.IsTime)
                {
                    if (this.CurrentTime >= 0)
                    {
                        SetTime(CurrentTime);
                    }
                }
                else if (this.CurrentDistance >= 0)
                {
                    SetDistance(CurrentDistance);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves the cursor to a time in seconds and switches to time mode. It fills the live
        /// column from the recording and the overlay column from the overlay's list of records,
        /// updates the model and its unit text, and raises CursorChanged. It does nothing while the
        /// cursor is disabled.
        /// </summary>
        public void SetTime(int time)
        {
            if (!CursorEnabled)
            {
                return;
            }
            // Checked before IsTime is set below, so the header is rewritten only when switching
            // over from distance mode.
            if (!IsTime)
            {
                this.HeaderTime.Text = GuiHelper.GetString("Time") + ":";
            }
            IsTime = true;
            CurrentTime = time;

            WorkoutRecord wr = WorkoutRecording.GetInstance.GetRecordAt(time);
            // Chosen unit for distance: km and miles get 3 decimals and other units 1, so 1.234 km
            // keeps metre detail while a metre value shows 1234.5.
            var unit = DisplayOptionsManagement.GetInstance.CurrentDistanceUnit;
            if (wr != null)
            {
                // Unlike the distance path, speed and grade are checked for null. A missing speed
                // shows "-", but a missing grade leaves the field blank.
                if (wr.Speed != null)
                {
                    this.tbSpeedValue.Text = wr.Speed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed) + " " + SpeedValue.GetCurrentUnitString();
                }
                else
                {
                    this.tbSpeedValue.Text = "-";
                }

                if (wr.ElevationGrade != null)
                {
                    this.tbElevationValue.Text = wr.ElevationGrade.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) + " " + ElevationValue.GetCurrentUnitString();
                }
                else
                {
                    this.tbElevationValue.Text = "";
                }

                this.tbDistanceValue.Text = wr.Distance.GetValueStringForCurrentUnit(unit == DistanceUnitEnum.miles || unit == DistanceUnitEnum.km ? 3 : 1) + " " + DistanceValue.GetCurrentUnitString();
                this.tbHRValue.Text = wr.HeartRate + " bpm";
                // On a bicycle ergometer the step count, step length and cadence rows are reused
                // for power, torque and RPM, each rounded to a whole number.
                if(OptionsManagement.IsBicycleErgometer)
                {
                    this.tbStepCount_CyclePower_Value.Text = wr.BE_Power.Value.ToString("N0") + " W";
                    this.tbStepLength_CycleTorque_Value.Text = wr.BE_Torque.Value.ToString("N0") + " Nm";
                    this.tbCadenceValue.Text = wr.BE_RPM.Value.ToString("N0") + " 1/min";
                }
                else
                { 
                    this.tbStepCount_CyclePower_Value.Text = wr.Steps.ToString();
                    this.tbStepLength_CycleTorque_Value.Text = (wr.StepLengths.Length > 0 ? (wr.StepLengths.Last().ToString() + " cm") : "-");
                    this.tbCadenceValue.Text = wr.Cadence.ToString() + " 1/min";
                }

            }
            else
            {
                this.tbSpeedValue.Text = "-";
                this.tbElevationValue.Text = "-";
                this.tbDistanceValue.Text = "-";
                this.tbHRValue.Text = "-";
                this.tbStepCount_CyclePower_Value.Text = "-";
                this.tbStepLength_CycleTorque_Value.Text = "-";
                this.tbCadenceValue.Text = "-";
            }
            // The time is used straight as an index into the overlay records, so a record shows
            // only while the list holds more than time entries. With 120 records, time 119 shows
            // values and time 120 blanks the column.
            if (Overlay.Instance.IsLoaded() && Overlay.Instance.CurrentOverlayRecords.Count > time)
            {
                this.tbSpeedValueOverlay.Text = "(" + Overlay.Instance.CurrentOverlayRecords[time].Speed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed) + " " + SpeedValue.GetCurrentUnitString() + ")";
                this.tbElevationValueOverlay.Text = "(" + Overlay.Instance.CurrentOverlayRecords[time].ElevationGrade.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) + " " + ElevationValue.GetCurrentUnitString() + ")";
                this.tbDistanceValueOverlay.Text = "(" + Overlay.Instance.CurrentOverlayRecords[time].Distance.GetValueStringForCurrentUnit(unit == DistanceUnitEnum.miles || unit == DistanceUnitEnum.km ? 3 : 1) + " " + DistanceValue.GetCurrentUnitString() + ")";
                this.tbHRValueOverlay.Text = "(" + Overlay.Instance.CurrentOverlayRecords[time].HeartRate + " bpm)";
                this.tbStepCountValueOverlay.Text = "(" + Overlay.Instance.CurrentOverlayRecords[time].Steps.ToString() + ")";
                this.tbStepLengthValueOverlay.Text = "(" + (Overlay.Instance.CurrentOverlayRecords[time].StepLengths.Length > 0 ? (Overlay.Instance.CurrentOverlayRecords[time].StepLengths.Last().ToString() + " cm") : "-") + ")";
                this.tbCadenceValueOverlay.Text = "(" + Overlay.Instance.CurrentOverlayRecords[time].Cadence.ToString() + " 1/min)";
            }
            else
            {
                this.tbSpeedValueOverlay.Text = "";
                this.tbElevationValueOverlay.Text = "";
                this.tbDistanceValueOverlay.Text = "";
                this.tbHRValueOverlay.Text = "";
                this.tbStepCountValueOverlay.Text = "";
                this.tbStepLengthValueOverlay.Text = "";
                this.tbCadenceValueOverlay.Text = "";
            }

            MyTimeModel.SetValue(time);
            // Called after SetValue so the unit text matches the new time.
            MyTimeModel.SetActualUnitStringTimeMode();
            // Passes the control's IsEnabled property as the flag, the same as SetDistance.
            CursorChanged?.Invoke(MyInstance, new EventArgsCursorChanged(time, IsEnabled));
        }

        #endregion event handling

        #region input

        /// <summary>
        /// Starts repeat stepping when a touch lands on one of the four step buttons. The first
        /// button hit sets the direction and step size; a touch anywhere else does nothing here.
        /// </summary>
        public void Press(Point p)
        {
            if ((GuiHelper.IsPointInControl(p, TimeLeft, false)))
            {
                this.IsDown = true;
                this.IsLarge = false;
                MyTimer.Start();
                return;
            }

            if ((GuiHelper.IsPointInControl(p, TimeRigth, false)))
            {
                this.IsDown = false;
                this.IsLarge = false;
                MyTimer.Start();
                return;
            }

            if ((GuiHelper.IsPointInControl(p, TimeLeftLarge, false)))
            {
                this.IsDown = true;
                this.IsLarge = true;
                MyTimer.Start();
                return;
            }

            if ((GuiHelper.IsPointInControl(p, TimeRightLarge, false)))
            {
                this.IsDown = false;
                this.IsLarge = true;
                MyTimer.Start();
            }
        }

        /// <summary>
        /// Returns the last constructed control, or null before any has been built.
        /// </summary>
        public static CursorInfo Instance
        {
            get
            {
                return MyInstance;
            }
        }

        /// <summary>
        /// Reads through MyInstance, so a control must already exist when this is called.
        /// </summary>
        public static bool IsCursorEnabled
        {
            get
            {
                return MyInstance.CursorEnabled;
            }
        }

        /// <summary>
        /// Setting it always raises CursorChanged with CurrentTime and the new flag, even in
        /// distance mode and even when the value is unchanged.
        /// </summary>
        public bool CursorEnabled
        {
            get
            {
                return MyCursorEnabled;
            }
            set
            {
                MyCursorEnabled = value;
                // From another thread the event is queued on the UI dispatcher, so subscribers run
                // on the UI thread; from the UI thread it is raised right away.
                if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        CursorChanged?.Invoke(this, new EventArgsCursorChanged(CurrentTime, MyCursorEnabled));
                    },DispatcherPriority.Normal);
                }
                else
                {
                    CursorChanged?.Invoke(this, new EventArgsCursorChanged(CurrentTime, MyCursorEnabled));
                }
            }
        }

        /// <summary>
        /// Ends a touch. The repeat timer stops first, and then one final step is applied for the
        /// released button. A short tap therefore moves exactly one step even when no tick has
        /// fired. The step is clamped to the valid range: down stops at 0, and up stops at the
        /// profile time or at the workout distance in metres.
        /// </summary>
        public void Release(Point p)
        {
            MyTimer.Stop();
            // While the file selection panel is open, only its cancel button is handled here. A
            // tap elsewhere does nothing; tiles are handled by their own mouse-up handler.
            if (SelectUSBSpace.IsVisible && GuiHelper.IsPointInControl(p, CancelOverlay, false))
            {
                SelectUSBSpace.Visibility = Visibility.Hidden;
                return;
            }
            if (!SelectUSBSpace.IsVisible)
            {
                if ((GuiHelper.IsPointInControl(p, TimeLeft, false)))
                {
                    if (this.IsTime)
                    {
                        this.CurrentTime--;
                        // Clamping here, unlike the tick handler's skip, lets a step cross the
                        // limit and land on it: time 5 with a large step down becomes 0.
                        if (this.CurrentTime < 0)
                        {
                            this.CurrentTime = 0;
                        }
                        this.SetTime(CurrentTime);
                    }
                    else
                    {
                        this.CurrentDistance--;
                        if (this.CurrentDistance < 0)
                        {
                            this.CurrentDistance = 0;
                        }
                        this.SetDistance(CurrentDistance);
                    }
                    return;
                }

                if ((GuiHelper.IsPointInControl(p, TimeLeftLarge, false)))
                {
                    if (this.IsTime)
                    {
                        this.CurrentTime -= 10;
                        if (this.CurrentTime < 0)
                        {
                            this.CurrentTime = 0;
                        }
                        this.SetTime(CurrentTime);
                    }
                    else
                    {
                        this.CurrentDistance -= 10;
                        if (this.CurrentDistance < 0)
                        {
                            this.CurrentDistance = 0;
                        }
                        this.SetDistance(CurrentDistance);
                    }
                    return;
                }

                if ((GuiHelper.IsPointInControl(p, TimeRigth, false)))
                {
                    if (this.IsTime)
                    {
                        this.CurrentTime++;
                        if (this.CurrentTime > RMControl.GetInstance.CurrentProfileTime)
                        {
                            this.CurrentTime = RMControl.GetInstance.CurrentProfileTime;
                        }
                        this.SetTime(CurrentTime);
                    }
                    else
                    {
                        this.CurrentDistance++;
                        if (this.CurrentDistance > RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m))
                        {
                            // For example, with a 1000 m workout, a step up from 1000 m is pulled
                            // back to 1000 m.
                            this.CurrentDistance = RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m);
                        }
                        this.SetDistance(CurrentDistance);
                    }
                    return;
                }

                if ((GuiHelper.IsPointInControl(p, TimeRightLarge, false)))
                {
                    if (this.IsTime)
                    {
                        this.CurrentTime += 10;
                        if (this.CurrentTime > RMControl.GetInstance.CurrentProfileTime)
                        {
                            this.CurrentTime = RMControl.GetInstance.CurrentProfileTime;
                        }
                        this.SetTime(CurrentTime);
                    }
                    else
                    {
                        this.CurrentDistance += 10;
                        if (this.CurrentDistance > RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m))
                        {
                            this.CurrentDistance = RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m);
                        }
                        this.SetDistance(CurrentDistance);
                    }
                    return;
                }

                // Toggles the overlay: a loaded overlay is cleared; otherwise a file is picked on
                // a worker thread so the UI is not blocked while it is chosen and loaded.
                if (GuiHelper.IsPointInControl(p, LoadOverlay, false))
                {
                    if (Overlay.Instance.IsLoaded())
                    {
                        ClearOverlay();
                    }
                    else
                    {
                        Task.Run(() =>
                        {
                            // This branch picks the file with a file dialog and loads it directly.
                            if (OptionsManagement.GetInstance.IsParaControl() && !OptionsManagement.GetInstance.IsUT)
                            {
                                bool bResult;
                                string sFile = GuiHelper.SelectFile(".xml", "xml files (*.xml)|*.xml", out bResult);
                                if (bResult)
                                {
                                    try
                                    {
                                        Overlay.Instance.LoadOverlay(sFile);
                                        // The button text is refreshed on the UI thread whether
                                        // the load worked or not, so it always matches IsLoaded.
                                        Dispatcher.Invoke(() =>
                                        {
                                            this.tLoadOverlay.Text = GuiHelper.GetString(Overlay.Instance.IsLoaded() ? "ClearOverlay" : "LoadOverlay");
                                        });

                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Error loading overlay: " + ex.Message);
                                        Dispatcher.Invoke(() =>
                                        {
                                            this.tLoadOverlay.Text = GuiHelper.GetString(Overlay.Instance.IsLoaded() ? "ClearOverlay" : "LoadOverlay");
                                        });
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Otherwise the tile list is built, and the panel opens only
                                    // when at least one workout file was found and the interface
                                    // is not an MSRMCU5, unless IsUT is set.
                                    if (SetUSBDriveFound() >= 1 && (OptionsManagement.GetInstance.IsUT || MSRInterface.GetInstance is MSRMCU5 == false))
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            SelectUSBSpace.Visibility = Visibility.Visible;
                                            // Lets the control take the taps on the opened panel.
                                            // B_PreviewMouseDown turns this off again after a tile
                                            // is chosen.
                                            IsHitTestVisible = true;
                                        }, DispatcherPriority.Normal);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Error loading overlay: " + ex.Message);
                                    Dispatcher.Invoke(() =>
                                    {
                                        this.tLoadOverlay.Text = GuiHelper.GetString(Overlay.Instance.IsLoaded() ? "ClearOverlay" : "LoadOverlay");
                                    });
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Clears the loaded overlay and resets the button text. Off the UI thread it queues itself
        /// on the dispatcher and returns at once, so the clear happens later; on the UI thread it
        /// runs right away.
        /// </summary>
        private void ClearOverlay()
        {
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    ClearOverlay();
                }, DispatcherPriority.Normal);

                return;
            }
            Overlay.Instance.Clear();
            this.tLoadOverlay.Text = GuiHelper.GetString("LoadOverlay");
        }

        /// <summary>
        /// Only stops the repeat timer; position, mode and overlay stay as they are.
        /// </summary>
        public void Reset()
        {
            MyTimer.Stop();

        }

        #endregion input

        #region look for overlay files

        /// <summary>
        /// Fills the selection panel with one tile per workout XML file and returns the tile count.
        /// The whole body runs synchronously on the UI thread through Dispatcher.Invoke, so a
        /// worker caller waits for it. The count is final when returned.
        /// </summary>
        public int SetUSBDriveFound()
        {
            int count = 0;

            Dispatcher.Invoke(() =>
            {
                // This is ClockGenerator's shared collection, so folders added below stay in it
                // for later callers.
                var ht = ClockGenerator.GetInstance.CUSBStickNames;
                StackUSBSticks.Children.Clear();
                // Searches the user data Workouts folder and all its subfolders; the second pass
                // below lists each found folder non-recursively.
                string[] files = Directory.GetFiles(System.IO.Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Workouts"), "*.xml", SearchOption.AllDirectories);
                foreach (string f in files)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        XmlReaderSettings settings = new XmlReaderSettings();
                        // External resolution is off and DTDs are refused, so parsing reads only
                        // the file's own text.
                        settings.XmlResolver = null;
                        settings.DtdProcessing = DtdProcessing.Prohibit;

                        using (StringReader sreader = new StringReader(File.ReadAllText(f)))
                        using (XmlReader reader = XmlReader.Create(sreader, settings))
                        {
                            doc.Load(reader);
                        }
                        // A file counts as a workout only when its document element is named
                        // Workout.
                        if (doc.SelectSingleNode("Workout") != null)
                        {
                            var fi = new FileInfo(f);
                            var d = fi.Directory;
                            {
                                // The prefix marks internal folders, which the tile label uses.
                                // The check stops a folder holding several workouts from being
                                // added more than once.
                                if (!ht.ContainsKey("internhpc_" + d.FullName))
                                {
                                    ht.Add("internhpc_" + d.FullName, d);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // An unreadable file is only logged and skipped, so one bad file does not
                        // stop the scan.
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "error loading overlay at file: " + f);
                    }
                }
            
            // Second pass: every folder in the collection, including ones already there before
            // this call, is listed and each workout file gets a tile.
            foreach (var s in ht.Keys)
            {
                
                foreach (var f in ht[s].GetFiles())
                {
                    // This name check is case-sensitive, so only files ending exactly in lowercase
                    // ".xml" get a tile.
                    if (f.Name.EndsWith(".xml"))
                    {
                        try
                        {
                           
                            XmlDocument doc = new XmlDocument();
                            XmlReaderSettings settings = new XmlReaderSettings();
                            settings.XmlResolver = null;
                            settings.DtdProcessing = DtdProcessing.Prohibit;

                            using (StringReader sreader = new StringReader(File.ReadAllText(f.FullName)))
                            using (XmlReader reader = XmlReader.Create(sreader, settings))
                            {
                                doc.Load(reader);
                            }
                            if (doc.SelectSingleNode("Workout") != null)
                            {

                                Border bOuter = new Border();
                                bOuter.HorizontalAlignment = HorizontalAlignment.Center;
                                bOuter.BorderBrush = BrushInactive;
                                bOuter.BorderThickness = new Thickness(3);
                                bOuter.Margin = new Thickness(8);
                                // The full path is stored in Tag so the tile's handler knows which
                                // file to load.
                                bOuter.Tag = f.FullName;
                                
                                bOuter.CornerRadius = new CornerRadius(3);
                                TextBlock tb = new TextBlock();
                                tb.MinWidth = 150;
                                tb.MinHeight = 50;
                                tb.FontFamily = new FontFamily("Arial");
                                tb.FontStretch = FontStretches.Condensed;
                                tb.FontSize = 18;
                                tb.HorizontalAlignment = HorizontalAlignment.Center;
                                tb.VerticalAlignment = VerticalAlignment.Center;
                                tb.TextAlignment = TextAlignment.Center;
                                // Internal folders show a fixed localized label. Any other key is
                                // shown as a USB drive under its key.
                                tb.Text = f.Name + Environment.NewLine + (s.StartsWith("internhpc_") ? GuiHelper.GetString("internWorkout") : (GuiHelper.GetString("OnUSBdrive") + ": \"" + s + "\""));
                                tb.TextTrimming = TextTrimming.CharacterEllipsis;
                                tb.TextWrapping = TextWrapping.Wrap;
                                tb.Tag = f.FullName;
                                tb.Padding = new Thickness(5);
                                tb.Margin = new Thickness(0, 5, 5, 5);
                                // The handler is attached to the mouse-up event despite its name.
                                bOuter.PreviewMouseUp += B_PreviewMouseDown;
                                bOuter.Child = tb;
                                StackUSBSticks.Children.Add(bOuter);
                                // With exactly one folder in the collection, that folder becomes
                                // the selected stick.
                                if (ht.Count == 1)
                                {
                                    CommonFunctions.SelectedUSBStick = ht[s];
                                }
                                count++;
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            }, DispatcherPriority.Normal);
            return count;
        }

        /// <summary>
        /// Loads the overlay file whose path is in the tapped tile's Tag. The panel is hidden and
        /// hit testing is turned off at once, while the file is loaded on a worker thread and the
        /// button text is then refreshed on the UI thread.
        /// </summary>
        private void B_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the tap does not also reach the control's own touch handling.
            e.Handled = true;
            SelectUSBSpace.Visibility = Visibility.Hidden;
            string sFile = (string)((Border)sender).Tag;
            Task.Run
                (()=>
                {
                    Overlay.Instance.LoadOverlay(sFile);
                this.Dispatcher.Invoke
                (new Action(() =>
                {
                    this.tLoadOverlay.Text = GuiHelper.GetString(Overlay.Instance.IsLoaded() ? "ClearOverlay" : "LoadOverlay");
                }));
            });
            this.IsHitTestVisible = false;
        }
        #endregion look for overlay files

        #region IGuiDialog

        /// <summary>
        /// Not supported here; any call throws NotSupportedException.
        /// </summary>
        public bool DoGUIBack()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Moves the cursor one small step per Left or Right call, clamped the same way as Release.
        /// isDown is not read, and other keys are ignored.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
            if (key == Key.Left)
            {
                if (this.IsTime)
                {
                    this.CurrentTime--;
                    if (this.CurrentTime < 0)
                    {
                        this.CurrentTime = 0;
                    }
                    this.SetTime(CurrentTime);
                }
                else
                {
                    this.CurrentDistance--;
                    if (this.CurrentDistance < 0)
                    {
                        this.CurrentDistance = 0;
                    }
                    this.SetDistance(CurrentDistance);
                }
            }
            if (key == Key.Right)
            {
                if (this.IsTime)
                {
                    this.CurrentTime++;
                    if (this.CurrentTime > RMControl.GetInstance.CurrentProfileTime)
                    {
                        this.CurrentTime = RMControl.GetInstance.CurrentProfileTime;
                    }
                    this.SetTime(CurrentTime);
                }
                else
                {
                    this.CurrentDistance++;
                    if (this.CurrentDistance > RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m))
                    {
                        this.CurrentDistance = RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m);
                    }
                    this.SetDistance(CurrentDistance);
                }
            }
        }

        /// <summary>
        /// Not supported here; any call throws NotSupportedException.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            throw new NotSupportedException();
        }

        #endregion IGuiDialog

        #region language

        /// <summary>
        /// Rewrites every header in the current language. It is also called once from the
        /// constructor.
        /// </summary>
        public void HandleLanguageChanged(object sender, System.EventArgs e)
        {
            // The main header follows MyInstance's mode, treating a missing instance as time mode.
            HeaderTime.Text = (MyInstance != null && !MyInstance.IsTime? GuiHelper.GetString("Distance"):GuiHelper.GetString("Time")) + ":";
            HeaderCadence.Text = GuiHelper.GetString("CadenceSteps") +":";
            HeaderCursor.Text = GuiHelper.GetString("CursorInfo");
            // The second row header names the quantity the cursor is not in, as the IsTime setter
            // does.
            HeaderDistance.Text = GuiHelper.GetString(IsTime? "Distance":"Time") + ":";
            if (OptionsManagement.IsBicycleErgometer)
            {
                // Row 4 is collapsed on a bicycle ergometer. Once set, nothing shown here restores
                // it.
                GridValues.RowDefinitions[4].Height = new GridLength(0);
            }
            HeaderElevation.Text = GuiHelper.GetString("Elevation") + ":";
            HeaderHR.Text = GuiHelper.GetString("HeartRate") + ":";
            HeaderSpeed.Text = GuiHelper.GetString("Speed") + ":";
            // These rows are relabelled for power and torque on a bicycle ergometer, matching what
            // SetTime writes into them.
            HeaderStepCount_CyclePower.Text = GuiHelper.GetString(OptionsManagement.IsBicycleErgometer?"Power":"Steps") + ":";
            HeaderStepLength_CycleTorque.Text = GuiHelper.GetString(OptionsManagement.IsBicycleErgometer?"Torque":"StepLengthSteps") + ":";

            // Refreshed here as well so the overlay button follows both the language and the load
            // state.
            this.tLoadOverlay.Text = GuiHelper.GetString(Overlay.Instance.IsLoaded() ? "ClearOverlay" : "LoadOverlay");
        }

        #endregion language
    }
}
