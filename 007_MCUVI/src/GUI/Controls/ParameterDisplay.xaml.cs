using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Service;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// One tile of the parameter ribbon: the current value of one parameter, refreshed on every
    /// clock tick. A tap on the tile raises ShowNewParameterTarget, which opens the input of a new
    /// target for that parameter.
    /// </summary>
    public partial class ParameterDisplay : UserControl
    {
        public enum ParameterEnum
        {
            Speed,
            MainMenuSpeed,
            Distance,
            Elevation,
            Incline,
            RampAngle,
            LE_HighestStepHeight,
            BE_Slope,
            HeartRate,
            Power,
            BE_Power,
            BE_SpecialPower,
            ErgoPower,
            Cadence,
            ErgoRPM,
            ErgoTorque,
            Gear,
            MainMenuErgoLevel,
        }

        public event EventHandler<ParameterDisplayClickEventArgs> ShowNewParameterTarget;

        private ParameterEnum MyCurrentParameter;

        public bool IsPressed { get; private set; }

        public ParameterDisplay()
        {
            InitializeComponent();
            // Both handlers go through the dispatcher, so the texts change on the UI thread
            // whatever thread raises the event. The subscriptions are never removed.
            DisplayOptionsManagement.GetInstance.LanguageChanged += (s, e) => Dispatcher.InvokeAsync(SetHeader);
            ClockGenerator.GetInstance.SecondTimer += (s, e) => Dispatcher.InvokeAsync(UpdateValue);
        }

        public ParameterEnum CurrentParameter
        {
            get { return MyCurrentParameter; }
            set
            {
                // Stored at once, so the getter returns the new parameter before the header and
                // value follow.
                MyCurrentParameter = value;
                Dispatcher.InvokeAsync(() =>
                {
                    SetHeader();
                    UpdateValue();
                });
            }
        }

        private void SetHeader()
        {
            string key;
            switch (MyCurrentParameter)
            {
                case ParameterEnum.Speed:
                case ParameterEnum.MainMenuSpeed:
                    key = "Speed";
                    break;
                case ParameterEnum.Power:
                case ParameterEnum.BE_Power:
                case ParameterEnum.BE_SpecialPower:
                case ParameterEnum.ErgoPower:
                    key = "Power";
                    break;
                case ParameterEnum.Cadence:
                case ParameterEnum.ErgoRPM:
                    key = "Cadence";
                    break;
                case ParameterEnum.ErgoTorque:
                    key = "Torque";
                    break;
                case ParameterEnum.Gear:
                case ParameterEnum.MainMenuErgoLevel:
                    key = "Gear";
                    break;
                case ParameterEnum.BE_Slope:
                    key = "Slope";
                    break;
                case ParameterEnum.LE_HighestStepHeight:
                    key = "HighestStepHeight";
                    break;
                default:
                    // Other members use their own name as the resource key, such as Distance,
                    // Elevation, Incline, RampAngle and HeartRate.
                    key = MyCurrentParameter.ToString();
                    break;
            }
            Header.Text = GuiHelper.GetString(key);
        }

        /// <summary>
        /// Runs on the UI thread. A value that cannot be read yet (no device, no heart rate) shows
        /// as "-".
        /// </summary>
        private void UpdateValue()
        {
            string value = "-";
            string unit = "";
            try
            {
                switch (MyCurrentParameter)
                {
                    case ParameterEnum.Speed:
                    case ParameterEnum.MainMenuSpeed:
                        value = MSRInterface.GetInstance.ActualSpeed.GetValueString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, OptionsManagement.GetInstance.DecimalsSpeed);
                        unit = SpeedValue.GetCurrentUnitString();
                        break;
                    case ParameterEnum.Distance:
                        value = BasicControl.GetInstance.CurrentWorkoutDistance.GetValueStringForCurrentUnit(2);
                        unit = DistanceValue.GetCurrentUnitString();
                        break;
                    case ParameterEnum.Elevation:
                    // All of these show the same actual elevation grade with the elevation unit.
                    // Only the header differs.
                    case ParameterEnum.Incline:
                    case ParameterEnum.RampAngle:
                    case ParameterEnum.BE_Slope:
                    case ParameterEnum.LE_HighestStepHeight:
                        value = MSRInterface.GetInstance.ActualElevationGrade.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation);
                        unit = ElevationValue.GetCurrentUnitString();
                        break;
                    case ParameterEnum.HeartRate:
                        SingleHeartRate heartRate = HeartRateManager.Instance.CurrentHeartRate;
                        // A missing reading or a value of 0 shows as "-", still with bpm.
                        value = (heartRate != null && heartRate.Value > 0) ? heartRate.Value.ToString() : "-";
                        unit = "bpm";
                        break;
                    case ParameterEnum.Power:
                    case ParameterEnum.BE_Power:
                    case ParameterEnum.BE_SpecialPower:
                    case ParameterEnum.ErgoPower:
                        // A bicycle ergometer reads its power from HBSInterface, other devices
                        // from BasicControl. Both show whole watts.
                        value = (OptionsManagement.IsBicycleErgometer ? HBSInterface.Instance.ActualPower : BasicControl.GetInstance.CurrentPower).GetValueString(PowerValue.PowerUnitEnum.W, 0);
                        unit = "W";
                        break;
                    case ParameterEnum.Cadence:
                    case ParameterEnum.ErgoRPM:
                        value = HBSInterface.Instance.ActualRPM.ToString("N0");
                        unit = "1/min";
                        break;
                    case ParameterEnum.ErgoTorque:
                        value = HBSInterface.Instance.ActualTorque.ToString("N1");
                        unit = "Nm";
                        break;
                    case ParameterEnum.Gear:
                    case ParameterEnum.MainMenuErgoLevel:
                        // Gear has no unit, so the unit text stays empty.
                        value = BEControl.GetInstance.CurrentWorkoutInfo.BE_CurrentGear.ToString();
                        break;
                }
            }
            catch (Exception)
            {
                // Every case sets the unit last, so any failure shows "-" with no unit.
                value = "-";
            }
            ValueText.Text = value;
            Unit.Text = unit;
        }

        public void Press(Point p)
        {
            // The pressed state is set without checking the point.
            IsPressed = true;
            Opacity = 0.7;
        }

        /// <summary>
        /// Only a release on the tile counts as a tap; MainWindow also releases a pressed tile
        /// when the pointer leaves it.
        /// </summary>
        public void Release(Point p)
        {
            // A release without a press does nothing, so one tap raises the event at most once.
            if (!IsPressed)
            {
                return;
            }
            IsPressed = false;
            Opacity = 1;
            if (GuiHelper.IsPointInControl(p, this))
            {
                ShowNewParameterTarget?.Invoke(this, new ParameterDisplayClickEventArgs(MyCurrentParameter));
            }
        }

        /// <summary>
        /// The device's own speed and elevation keys: a key down drives the speed or elevation up
        /// or down, the release holds it; the tile shows pressed while one is held.
        /// </summary>
        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
            foreach (KeyboardKeyChangedEventArgs.KeyEvent keyEvent in er.ChangedKeys)
            {
                bool isDown = keyEvent.IsDown;
                // Every key change dims or restores the tile, also keys this tile does not handle,
                // such as Stop. With several changes in one event, the last one decides the
                // opacity.
                Dispatcher.InvokeAsync(() => Opacity = isDown ? 0.7 : 1);
                // The device calls below run on the thread that raised the key event. Only the
                // opacity goes through the dispatcher.
                if (keyEvent.Key == KeyboardKey.SpeedPlus || keyEvent.Key == KeyboardKey.SpeedMinus)
                {
                    // Read on every speed key change, also on a release, where it is not used.
                    AccelerationValue acceleration = ((OptionAcceleration)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_StandardAccelerationLevel_248, typeof(OptionAcceleration))).Value;
                    if (!isDown)
                        MSRInterface.GetInstance.HoldSpeed();
                    else if (keyEvent.Key == KeyboardKey.SpeedPlus)
                        MSRInterface.GetInstance.IncrementSpeed(acceleration);
                    else
                        MSRInterface.GetInstance.DecrementSpeed(acceleration);
                }
                else if (keyEvent.Key == KeyboardKey.ElevationUp || keyEvent.Key == KeyboardKey.ElevationDown)
                {
                    if (!isDown)
                        MSRInterface.GetInstance.HoldElevation();
                    else if (keyEvent.Key == KeyboardKey.ElevationUp)
                        MSRInterface.GetInstance.IncrementElevation(null);
                    else
                        MSRInterface.GetInstance.DecrementElevation(null);
                }
            }
        }
    }
}
