using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using Valvorix.OptoJump;
using Valvorix.OptoJump.Transport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace MCU_VI.Logic.Control.Treadmill.PositionControl
{
    class PositionControl
    {
        public PositionControlFixedSettings SettingsModeFixed;
        public class EventArgsSpeed : EventArgs { public SpeedValue NewSpeed; public EventArgsSpeed(SpeedValue newSpeed) { NewSpeed = newSpeed; } }

        public int Offset_CM;
        public SpeedValue MaxSpeed;

        private ControlSettings MySettings = new ControlSettings();
        public bool IsBicycle => MySettings.IsBicycle;
        public bool IsMaster => MyOptoJump != null;

        /// <summary>
        /// UpdateCoscom fires on every change. IsBicycleChanged fires only when fireEvent is true.
        /// </summary>
        public void SetIsBicycle(bool isBicycle, bool fireEvent = true)
        {
            if (MySettings.IsBicycle != isBicycle)
            {
                MySettings.IsBicycle = isBicycle;
                if (fireEvent)
                    IsBicycleChanged?.Invoke(this, EventArgs.Empty);
                Instance.UpdateCoscom?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Before serializing, IsOnline is recomputed unless this is para control on a non-MCU5
        /// interface. It is online only with an open device and a frame received within the last 6
        /// s.
        /// </summary>
        public string SettingsString { get
            {
                if (!OptionsManagement.GetInstance.IsParaControl() || MSRInterface.GetInstance is MSR.MCU5.MSRMCU5)
                {
                    if (MyOptoJump == null)
                    {
                        MySettings.IsOnline = false;
                    }
                    else if (LastUpdateTime == DateTime.MinValue)
                    {
                        MySettings.IsOnline = false;
                    }
                    else if (DateTime.Now.Subtract(LastUpdateTime).TotalSeconds > 6)
                    {
                        MySettings.IsOnline = false;
                    }
                    else
                    {
                        MySettings.IsOnline = true;
                    }
                }

                return MySettings.ToCoscomString(); } set { MySettings.FromString(value); } }
        public State CurrentState { get => MySettings.CurrentState; }
        /// <summary>
        /// This is set only when a position is produced. For runners that means only on a detected
        /// step, while LastUpdateTime is set on every frame. The DoControl watchdog uses this
        /// value.
        /// </summary>
        private DateTime LastDetectedPosition = DateTime.MinValue;


        /// <summary>
        /// Disabled is 2, so the state digit in the remote string is 0 or 2.
        /// </summary>
        public enum State { Enabled, Disabled = 2 }
        public enum Mode { Acceleration, FixedOffset }
        /// <summary>
        /// ModeChanged and SprintAllowedChanged pass the new value as the sender, not this
        /// instance.
        /// </summary>
        public Mode CurrentMode { get => MySettings.CurrentMode; set { if (value != MySettings.CurrentMode) { MySettings.CurrentMode = value; ModeChanged?.Invoke(value, EventArgs.Empty); } } }
        public bool SprintAllowed { get => MySettings.IsSprintAllowed; set { if (value != MySettings.IsSprintAllowed) { MySettings.IsSprintAllowed = value; SprintAllowedChanged?.Invoke(value, EventArgs.Empty); } } }

        public event EventHandler ModeChanged, FixedSettingsChanged, SprintAllowedChanged, OffsetOrBaseSpeedChanged, UpdateGUI, UpdateCoscom, IsBicycleChanged, UpdatedSettings;

        public void ApplyOffsetChanges()
        {
            UpdateGUI?.Invoke(this, EventArgs.Empty);
        }

        public void ApplyFixedSettingsChanges()
        {
            FixedSettingsChanged?.Invoke(this, EventArgs.Empty);
        }


        public event EventHandler SprintChanged;
        public bool IsSprint { get => MySettings.IsInSprint; set { if (value != MySettings.IsInSprint) { MySettings.IsInSprint = value; SprintChanged?.Invoke(this, EventArgs.Empty); } } }

        private DateTime GetLastDetectedPosition()
        {
            lock (this)
            {
                return LastDetectedPosition;
            }
        }

        private void SetLastDetectedPosition()
        {
            lock (this)
            {
                LastDetectedPosition = DateTime.Now;
            }
        }

        public List<ControlZone> Zones = new List<ControlZone>();
        
        private int MyCurrentPosition = 0;
        public int CurrentPosition { get { lock (this) { return MyCurrentPosition; } } set {MyCurrentPosition=value; SetLastDetectedPosition(); } }
        public event EventHandler StateChanged;
        public event EventHandler MaxLen_CMChanged;

        private int MyMaxLen_CM = 600;
        /// <summary>
        /// On a change, zone ends and dead band limits longer than the new length are clamped, but
        /// only after the first Init. Init does its own clamping. Options are saved only if
        /// something was clamped.
        /// </summary>
        public int MaxLen_CM { get => MyMaxLen_CM; set { if(MyMaxLen_CM != value) {
                        MyMaxLen_CM = value;
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Max len position control set: " + value.ToString());
                MaxLen_CMChanged?.Invoke(this, EventArgs.Empty);
                if (FirstInitDone)
                {
                    bool trigger = false;
                    foreach (var item in Zones)
                    {
                        if(item.MaxDistance_CM > MyMaxLen_CM)
                        {
                            item.MaxDistance_CM = MyMaxLen_CM; trigger=true;
                        }
                    }
                    if(SettingsModeFixed.EndDistanceDead_cm > MyMaxLen_CM)
                    {
                        SettingsModeFixed.EndDistanceDead_cm = MyMaxLen_CM;trigger = true;
                    }
                    if (SettingsModeFixed.BeginDistanceDead_cm > MyMaxLen_CM)
                    {
                        SettingsModeFixed.BeginDistanceDead_cm = MyMaxLen_CM;trigger = true;
                    }
                    if(trigger)
                        Save();
                }
            } } }

        DateTime SetEnabledTimeStamp = DateTime.MinValue;

        /// <summary>
        /// Does nothing on a bicycle ergometer or when the state is unchanged. forceOffsetMode
        /// switches the mode before the enable logic reads it.
        /// </summary>
        public void SetState(State state, bool forceEnabledAndSetAccordingToProfileStep = false, bool forceOffsetMode = false, bool DoHoldSpeedIfDisabled = true)
        {
            if (OptionsManagement.IsBicycleErgometer)
                return;
            if (state == MySettings.CurrentState)
                return;

            if (forceOffsetMode)
                CurrentMode = Mode.FixedOffset;
            if(state == State.Enabled && MySettings.CurrentState != State.Enabled)
            {
                if (CurrentMode == Mode.FixedOffset)
                {
                    if(CurrentPosition > SettingsModeFixed.BeginDistanceDead_cm && CurrentPosition < SettingsModeFixed.EndDistanceDead_cm)
                    {

                    }
                }
                else
                {
                    var z = GetZone(CurrentPosition).Type;
                   
                }

                // This timestamp delays the DoControl watchdog by 5 s after enabling.
                SetEnabledTimeStamp = DateTime.Now;

                state = State.Enabled;
                // The base speed comes from the profile step only when forced and the step is
                // standard. If that step has no speed, the previous base speed is kept. Otherwise
                // the current target speed becomes the base and the offset is reset to 0.
                if (RMControl.GetInstance.CurrentProfileStep is RMProfileStepStandard sstd && forceEnabledAndSetAccordingToProfileStep)
                {
                    if(sstd.SpeedValue != null)
                        SettingsModeFixed.BaseSpeed = sstd.SpeedValue.Copy();
                }
                else
                {
                    SettingsModeFixed.BaseSpeed = MSRInterface.GetInstance.TargetSpeed.Copy();
                    SettingsModeFixed.Offset = new SpeedValue(0, SpeedValue.UnitType.kmh);
                }


                OffsetOrBaseSpeedChanged?.Invoke(this, new EventArgsSpeed(SettingsModeFixed.BaseSpeed));

            }
            else if (state == State.Disabled && DoHoldSpeedIfDisabled)
            {
                MSRInterface.GetInstance.HoldSpeed();
            }
            // The state is stored before StateChanged fires, so handlers read the new state.
            MySettings.CurrentState = state;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public class ControlSettings
        {
            public bool IsAvailable;
            public bool IsOnline;
            public bool IsInSprint;
            public bool IsSprintAllowed;
            public bool IsBicycle = true;
            public State CurrentState = State.Disabled;
            public Mode CurrentMode = Mode.FixedOffset;

            public event EventHandler IsBicycleChanged;

            /// <summary>
            /// Builds a fixed 10-character layout: available, in sprint, sprint allowed, state
            /// digit, mode digit, three-digit max length, online, bicycle. For example, available
            /// 0, sprint 0, allowed 1, Disabled, FixedOffset, 600 cm, online, bicycle gives
            /// "0012160011".
            /// </summary>
            public string ToCoscomString()
            {
                return (IsAvailable ? "1" : "0") + (IsInSprint ? "1" : "0") + (IsSprintAllowed ? "1" : "0") + ((int)CurrentState).ToString() + ((int)CurrentMode).ToString() + Instance.MaxLen_CM.ToString("000") + (IsOnline ? "1" : "0") + (IsBicycle ? "1" : "0");
            }

            /// <summary>
            /// Parses the ToCoscomString layout. The length field is read as exactly three digits,
            /// so the layout holds only for lengths up to 999. A short or malformed string stops at
            /// the first failing field. Fields before it stay applied, with their events already
            /// raised.
            /// </summary>
            public void FromString(string newValue)
            {
                try
                {
                    IsAvailable = newValue[0] == '1';

                    bool inSprint = newValue[1] == '1';
                    if (inSprint != IsInSprint)
                    {
                        IsInSprint = inSprint;
                        // These events are raised with a null sender.
                        Instance.SprintChanged?.Invoke(null, EventArgs.Empty);
                    }

                    bool sprintAllowed = newValue[2] == '1';
                    if (sprintAllowed != IsSprintAllowed)
                    {
                        IsSprintAllowed = sprintAllowed;
                        Instance.SprintAllowedChanged?.Invoke(null, EventArgs.Empty);
                    }

                    var state = (State)int.Parse(newValue[3].ToString());
                    if (state != CurrentState)
                    {
                        CurrentState = state;
                        Instance.StateChanged?.Invoke(null, EventArgs.Empty);
                    }

                    var mode = (Mode)int.Parse(newValue[4].ToString());
                    if (mode != CurrentMode)
                    {
                        CurrentMode = mode;
                        Instance.ModeChanged?.Invoke(null, EventArgs.Empty);
                    }

                    int maxLen = int.Parse(newValue.Substring(5, 3));
                    // This goes through the MaxLen_CM setter, so after Init the zones and dead
                    // band limits are clamped and saved.
                    if (Instance.MaxLen_CM != maxLen)
                        Instance.MaxLen_CM = maxLen;

                    IsOnline = newValue[8] == '1';

                    bool bicycle = newValue[9] == '1';
                    if (bicycle != IsBicycle)
                    {
                        IsBicycle = bicycle;
                        // The outer class forwards this as its own IsBicycleChanged.
                        IsBicycleChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public class PositionControlFixedSettings : BasicProfileStep
        {
            private SpeedValue MyOffset = new SpeedValue(0, SpeedValue.UnitType.kmh);
            public SpeedValue Offset { get => MyOffset; set { MyOffset = value; } }
            public SpeedValue SpeedDiffPerMeterFront;
            public AccelerationValue AccelerationFront;
            public int BeginDistanceDead_cm;
            public int EndDistanceDead_cm;
            public SpeedValue BaseSpeed;
            public SpeedValue SpeedDiffPerMeterRear;
            public AccelerationValue AccelerationRear;

            public string ToCoscom()
            {
                return Offset.GetValue(SpeedValue.UnitType.kmh).ToString("N2", GuiHelper.ifo) + ";" + SpeedDiffPerMeterFront.GetValue(SpeedValue.UnitType.kmh).ToString("N2", GuiHelper.ifo) + ";" + AccelerationFront.GetValue(AccelerationValue.AccelerationUnitEnum.Level).ToString("N0") + ";" + BeginDistanceDead_cm + ";" + EndDistanceDead_cm + ";" + BaseSpeed.GetValue(SpeedValue.UnitType.kmh).ToString("N2", GuiHelper.ifo);
            }

            /// <summary>
            /// Reads six semicolon-separated fields in the order ToCoscom writes them: offset,
            /// front diff, front acceleration level, begin, end, base speed. Rear values are not
            /// part of this exchange.
            /// </summary>
            public void ApplyCosom(string newValues)
            {
                var s = newValues.Split(';');
                Offset = new SpeedValue(double.Parse(s[0], GuiHelper.ifo), SpeedValue.UnitType.kmh);
                SpeedDiffPerMeterFront = new SpeedValue(double.Parse(s[1], GuiHelper.ifo), SpeedValue.UnitType.kmh);
                AccelerationFront = new AccelerationValue((int)double.Parse(s[2], GuiHelper.ifo), AccelerationValue.AccelerationUnitEnum.Level);
                BeginDistanceDead_cm = int.Parse(s[3]);
                EndDistanceDead_cm = int.Parse(s[4]);
                BaseSpeed = new SpeedValue(double.Parse(s[5], GuiHelper.ifo), SpeedValue.UnitType.kmh);
                Instance.ApplyOffsetChanges();
            }

            /// <summary>
            /// The sum is taken in the display unit. A base of 10 plus an offset of 1.5 gives 11.5.
            /// </summary>
            public SpeedValue CombinedSpeed { get  { return new SpeedValue(Offset.GetValueForCurrentUnit() + BaseSpeed.GetValueForCurrentUnit(), DisplayOptionsManagement.GetInstance.CurrentSpeedUnit); } }
            public PositionControlFixedSettings(SpeedValue frontSpeedDiff, AccelerationValue accelFront, int beginDead, int endDead, SpeedValue rearSpeedDiff, AccelerationValue accelRear)
            {
                AccelerationFront = accelFront;
                BeginDistanceDead_cm = beginDead;
                EndDistanceDead_cm = endDead;
                SpeedDiffPerMeterFront = frontSpeedDiff;
                SpeedDiffPerMeterRear = rearSpeedDiff;
                AccelerationRear = accelRear;

            }

            public override BasicProfileStep Copy()
            {
                return null;
            }

            public override BasicProfileStep Scale(double time, double speed, double elevation)
            {
                return null;
            }

            internal void UpdateCoscom()
            {
                Instance.UpdateCoscom?.Invoke(this, EventArgs.Empty);
            }
        }

        private double LEDDistanceCM = 100.0 / 96.0;
        private int debug = 1;

        /// <summary>
        /// Lazily created under LockMe, so only one instance is ever built.
        /// </summary>
        public static PositionControl Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (MyInstance == null)
                    {
                        MyInstance = new PositionControl();
                    }
                }
                return MyInstance;
            }
        }

        AccelerationValue AccelerationSprint = new AccelerationValue(7, AccelerationValue.AccelerationUnitEnum.Level);

        private static PositionControl MyInstance = null;
        private static object LockMe = new object();


        /// <summary>
        /// Copies the stored options into the zones and the fixed settings. An acceleration level
        /// of 0 becomes null, which DoControl treats as hold. The sixth zone has only a distance
        /// option. Indices 0 to 8 require the nine zones created in the constructor.
        /// </summary>
        public void Init()
        {
            var tmp1 = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z1_Acceleration_1002);
            var tmp2 = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z2_Acceleration_1004);
            var tmp3 = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z3_Acceleration_1006);
            var tmp4 = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z4_Acceleration_1008);
            var tmp5 = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z5_Acceleration_1010);
            var tmp7 = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z7_Acceleration_1014);
            var tmp8 = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z8_Acceleration_1016);
            var tmp9 = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z9_Acceleration_1018);
            Zones[0].Acceleration = tmp1 == 0 ? null : new AccelerationValue(tmp1, AccelerationValue.AccelerationUnitEnum.Level);
            Zones[0].MaxDistance_CM = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z1_Distance_1001);
            Zones[1].Acceleration = tmp2 == 0 ? null : new AccelerationValue(tmp2, AccelerationValue.AccelerationUnitEnum.Level);
            Zones[1].MaxDistance_CM = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z2_Distance_1003);
            Zones[2].Acceleration = tmp3 == 0 ? null : new AccelerationValue(tmp3, AccelerationValue.AccelerationUnitEnum.Level);
            Zones[2].MaxDistance_CM = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z3_Distance_1005);
            Zones[3].Acceleration = tmp4 == 0 ? null : new AccelerationValue(tmp4, AccelerationValue.AccelerationUnitEnum.Level);
            Zones[3].MaxDistance_CM = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z4_Distance_1007);
            Zones[4].Acceleration = tmp5 == 0 ? null : new AccelerationValue(tmp5, AccelerationValue.AccelerationUnitEnum.Level);
            Zones[4].MaxDistance_CM = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z5_Distance_1009);
            Zones[5].MaxDistance_CM = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z6_Distance_1011);
            Zones[6].Acceleration = tmp7 == 0 ? null : new AccelerationValue(tmp7, AccelerationValue.AccelerationUnitEnum.Level);
            Zones[6].MaxDistance_CM = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z7_Distance_1013);
            Zones[7].Acceleration = tmp8 == 0 ? null : new AccelerationValue(tmp8, AccelerationValue.AccelerationUnitEnum.Level);
            Zones[7].MaxDistance_CM = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z8_Distance_1015);
            Zones[8].Acceleration = tmp9 == 0 ? null : new AccelerationValue(tmp9, AccelerationValue.AccelerationUnitEnum.Level);
            Zones[8].MaxDistance_CM = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Z9_Distance_1017);

            // Stored distances can exceed the current length, so they are clamped here.
            foreach (var item in Zones)
            {
                if (item.MaxDistance_CM > MyMaxLen_CM)
                {
                    item.MaxDistance_CM = MyMaxLen_CM;
                }
            }
            SettingsModeFixed.EndDistanceDead_cm = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Fix_EndDeadCM_1026);
            SettingsModeFixed.BeginDistanceDead_cm = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Fix_BeginDeadCM_1025);
            SettingsModeFixed.SpeedDiffPerMeterRear = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.Position_Fix_SpeedDiffMeterRear_1021).Copy();
            SettingsModeFixed.SpeedDiffPerMeterFront = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.Position_Fix_SpeedDiffMeterFront_1020).Copy();
            SettingsModeFixed.AccelerationFront = new AccelerationValue(OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Fix_AccelFront_1022), AccelerationValue.AccelerationUnitEnum.Level);
            SettingsModeFixed.AccelerationRear = new AccelerationValue(OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.Position_Fix_AccelRear_1023), AccelerationValue.AccelerationUnitEnum.Level);
            if (SettingsModeFixed.EndDistanceDead_cm > MyMaxLen_CM)
                SettingsModeFixed.EndDistanceDead_cm = MyMaxLen_CM;
            if (SettingsModeFixed.BeginDistanceDead_cm > MyMaxLen_CM)
                SettingsModeFixed.BeginDistanceDead_cm = MyMaxLen_CM;

            UpdatedSettings?.Invoke(this, new EventArgs());
            // Set last, so the MaxLen_CM setter clamps only after the first full load.
            FirstInitDone = true;
        }

        public void ResetValuesToDefault()
        {
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z1_Acceleration_1002, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z2_Acceleration_1004, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z3_Acceleration_1006, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z4_Acceleration_1008, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z5_Acceleration_1010, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z7_Acceleration_1014, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z8_Acceleration_1016, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z9_Acceleration_1018, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z1_Distance_1001, typeof(OptionInt))).Value = 22;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z2_Distance_1003, typeof(OptionInt))).Value = 22;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z3_Distance_1005, typeof(OptionInt))).Value = 22;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z4_Distance_1007, typeof(OptionInt))).Value = 22;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z5_Distance_1009, typeof(OptionInt))).Value = 22;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z6_Distance_1011, typeof(OptionInt))).Value = 22;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z7_Distance_1013, typeof(OptionInt))).Value = 22;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z8_Distance_1015, typeof(OptionInt))).Value = 22;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Z9_Distance_1017, typeof(OptionInt))).Value = 22;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Fix_EndDeadCM_1026, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Fix_BeginDeadCM_1025, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Fix_AccelFront_1022, typeof(OptionInt))).Value = 1;
            ((OptionInt)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Fix_AccelRear_1023, typeof(OptionInt))).Value = 1;
            ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Fix_SpeedDiffMeterRear_1021, typeof(OptionSpeed))).Value = new SpeedValue(4, SpeedValue.UnitType.kmh);
            ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Position_Fix_SpeedDiffMeterFront_1020, typeof(OptionSpeed))).Value = new SpeedValue(4, SpeedValue.UnitType.kmh);
            OptionsManagement.GetInstance.Save(false);
        }

        /// <summary>
        /// In debug builds and for para control on a non-MCU5 interface, only option 790 decides.
        /// Otherwise an open OptoJump is also required. The result is also stored for the remote
        /// string.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                if (OptionsManagement.IsBicycleErgometer)
                    return false;

                if (OptionsManagement.GetInstance.IsDebugVersion)
                {
                    MySettings.IsAvailable = OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790);
                    return MySettings.IsAvailable;
                }

                if (OptionsManagement.GetInstance.IsParaControl() && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
                {
                    MySettings.IsAvailable = OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790);
                }
                else
                {
                    MySettings.IsAvailable = MyOptoJump != null && OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790);
                }
                return MySettings.IsAvailable;
            }
        }

        public void Save()
        {
            void SetInt(OptionsManagement.AvailableOptions option, int value)
            {
                ((OptionInt)OptionsManagement.GetInstance.GetOption(option, typeof(OptionInt))).Value = value;
            }

            void SetSpeed(OptionsManagement.AvailableOptions option, SpeedValue value)
            {
                ((OptionSpeed)OptionsManagement.GetInstance.GetOption(option, typeof(OptionSpeed))).Value = value;
            }

            // A null acceleration is stored as 0, the value Init turns back into null.
            int ZoneAccelerationLevel(int zoneIndex)
            {
                var acceleration = Zones[zoneIndex].Acceleration;
                return acceleration == null ? 0 : (int)acceleration.GetValue(AccelerationValue.AccelerationUnitEnum.Level);
            }

            SetInt(OptionsManagement.AvailableOptions.Position_Z1_Acceleration_1002, ZoneAccelerationLevel(0));
            SetInt(OptionsManagement.AvailableOptions.Position_Z1_Distance_1001, Zones[0].MaxDistance_CM);
            SetInt(OptionsManagement.AvailableOptions.Position_Z2_Acceleration_1004, ZoneAccelerationLevel(1));
            SetInt(OptionsManagement.AvailableOptions.Position_Z2_Distance_1003, Zones[1].MaxDistance_CM);
            SetInt(OptionsManagement.AvailableOptions.Position_Z3_Acceleration_1006, ZoneAccelerationLevel(2));
            SetInt(OptionsManagement.AvailableOptions.Position_Z3_Distance_1005, Zones[2].MaxDistance_CM);
            SetInt(OptionsManagement.AvailableOptions.Position_Z4_Acceleration_1008, ZoneAccelerationLevel(3));
            SetInt(OptionsManagement.AvailableOptions.Position_Z4_Distance_1007, Zones[3].MaxDistance_CM);
            SetInt(OptionsManagement.AvailableOptions.Position_Z5_Acceleration_1010, ZoneAccelerationLevel(4));
            SetInt(OptionsManagement.AvailableOptions.Position_Z5_Distance_1009, Zones[4].MaxDistance_CM);
            SetInt(OptionsManagement.AvailableOptions.Position_Z6_Distance_1011, Zones[5].MaxDistance_CM);
            SetInt(OptionsManagement.AvailableOptions.Position_Z7_Acceleration_1014, ZoneAccelerationLevel(6));
            SetInt(OptionsManagement.AvailableOptions.Position_Z7_Distance_1013, Zones[6].MaxDistance_CM);
            SetInt(OptionsManagement.AvailableOptions.Position_Z8_Acceleration_1016, ZoneAccelerationLevel(7));
            SetInt(OptionsManagement.AvailableOptions.Position_Z8_Distance_1015, Zones[7].MaxDistance_CM);
            SetInt(OptionsManagement.AvailableOptions.Position_Z9_Acceleration_1018, ZoneAccelerationLevel(8));
            SetInt(OptionsManagement.AvailableOptions.Position_Z9_Distance_1017, Zones[8].MaxDistance_CM);
            SetInt(OptionsManagement.AvailableOptions.Position_Fix_EndDeadCM_1026, SettingsModeFixed.EndDistanceDead_cm);
            SetInt(OptionsManagement.AvailableOptions.Position_Fix_BeginDeadCM_1025, SettingsModeFixed.BeginDistanceDead_cm);
            SetSpeed(OptionsManagement.AvailableOptions.Position_Fix_SpeedDiffMeterRear_1021, SettingsModeFixed.SpeedDiffPerMeterRear.Copy());
            SetSpeed(OptionsManagement.AvailableOptions.Position_Fix_SpeedDiffMeterFront_1020, SettingsModeFixed.SpeedDiffPerMeterFront.Copy());
            SetInt(OptionsManagement.AvailableOptions.Position_Fix_AccelFront_1022, (int)SettingsModeFixed.AccelerationFront.GetValue(AccelerationValue.AccelerationUnitEnum.Level));
            SetInt(OptionsManagement.AvailableOptions.Position_Fix_AccelRear_1023, (int)SettingsModeFixed.AccelerationRear.GetValue(AccelerationValue.AccelerationUnitEnum.Level));
            OptionsManagement.GetInstance.Save(false);
        }

        /// <summary>
        /// Reads from HKEY_CURRENT_USER. A missing key, a missing value, an empty value or a
        /// non-string kind all return "".
        /// </summary>
        private static string RegHKLMQuerySZ(string SubKey, string ValueName)
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SubKey);
            if (key == null)
                return "";

            string value;
            if (key.GetValue(ValueName) != null)
                value = key.GetValue(ValueName).ToString();
            else
                return "";

            if (value == "")
                return "";

            if (key.GetValueKind(ValueName) != Microsoft.Win32.RegistryValueKind.String)
                value = "";

            key.Close();
            return value;
        }

        /// <summary>
        /// True only when the registry value is a non-empty string. Any exception gives false.
        /// </summary>
        public bool CheckDriver()
        {
            try
            {
                string version = RegHKLMQuerySZ("Software\\Valvorix Srl\\QuasaNo.SpeedControl\\AutoUpdate", "PreviousVersionRun");
                if (version == "")
                    return false;
                if (version.Length < 1)
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A position set from outside counts as both a detection and a frame, so it keeps the
        /// device reported online.
        /// </summary>
        public void SetPosition(double pos)
        {
            CurrentPosition = (int)pos;
            SetLastDetectedPosition();
            LastUpdateTime = DateTime.Now;
            PositionChanged?.Invoke(this, new EventArgsPositionChanged(pos));
        }

        /// <summary>
        /// Runs under the singleton lock on first access to Instance.
        /// </summary>
        public PositionControl()
        {
            SpeedConrolMaxLength_ValueChanged(null, EventArgs.Empty);

            if (MaxLen_CM == 0)
                MaxLen_CM = 600;
            SettingsModeFixed = new PositionControlFixedSettings( new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(4, AccelerationValue.AccelerationUnitEnum.Level), 100, 120, new SpeedValue(4, SpeedValue.UnitType.kmh), new AccelerationValue(4, AccelerationValue.AccelerationUnitEnum.Level));
            SettingsModeFixed.BaseSpeed = new SpeedValue(4, SpeedValue.UnitType.kmh);
            // Nine zones in ascending MaxDistance_CM order, as GetZone requires. The fifth is the
            // dead zone and the sixth keeps its zero acceleration.
            Zones.Add(new ControlZone(new AccelerationValue(0.38f), ControlZone.ZoneType.Acceleration, 22, false));
            Zones.Add(new ControlZone(new AccelerationValue(0.19f), ControlZone.ZoneType.Acceleration, 44, false));
            Zones.Add(new ControlZone(new AccelerationValue(0.09f), ControlZone.ZoneType.Acceleration, 66, false));
            Zones.Add(new ControlZone(new AccelerationValue(0.05f), ControlZone.ZoneType.Acceleration, 88, true));
            Zones.Add(new ControlZone(new AccelerationValue(0f), ControlZone.ZoneType.DeadZone, 111, false));
            Zones.Add(new ControlZone(new AccelerationValue(0.05f), ControlZone.ZoneType.Deceleration, 133, false));
            Zones.Add(new ControlZone(new AccelerationValue(0.09f), ControlZone.ZoneType.Deceleration, 155, false));
            Zones.Add(new ControlZone(new AccelerationValue(0.19f), ControlZone.ZoneType.Deceleration, 177, false));
            Zones.Add(new ControlZone(new AccelerationValue(0.38f), ControlZone.ZoneType.Deceleration, 200, false));

            MCU_VI.GUI.Common.ClockGenerator.GetInstance.SecondTimer += GetInstance_SecondTimer;
            RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
            OptionsManagement.GetInstance.OptionsChangedFromPC6 += GetInstance_OptionsSaved;
            OptionsManagement.GetInstance.OptionsSaved += GetInstance_OptionsSaved1;
            if (RMControl.InstanceCreated())
            {
                RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(null, RMControl.GetInstance));
            }
            // This is queued on the dispatcher of the thread that creates the instance.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(new Action(() =>
            {
                Application.Current.Exit += Current_Exit;
            })); 
            Abort = false;
            MySettings.IsBicycleChanged += MySettings_IsBicycleChanged;
            // Polls every second until options are loaded, then subscribes to option changes and
            // starts the device lookup if control is enabled.
            var task1 = Task.Run(async () =>
            {
                while (!OptionsManagement.GetInstance.OptionsAreInitialized)
                    await Task.Delay(1000);
                MSRInterface.ActiveInstanceChanged += MSRInterface_ActiveInstanceChanged;
                OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_SpeedControlMaxLength_792).ValueChanged += SpeedConrolMaxLength_ValueChanged;


                if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790))
                {
                    var task = Task.Run(() => OptoTask = StartLookupd());
                }

                OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790).ValueChanged += PositionControlEnabled_ValueChanged;
                // Selection 0 means false, any other value true.
                MaxOrientation = OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_SpeedControlConnectorPosition_791) == 0 ? false : true;
                OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_SpeedControlConnectorPosition_791).ValueChanged += ConnectorPositionChanged_ValueChanged;
            });
        }

        private void MSRInterface_ActiveInstanceChanged(object sender, MSRInterface.EventArgsInstanceChanged e)
        {
            PositionControlEnabled_ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A length of 0 keeps the current value, and DoNewPosition then derives it from the device
        /// count.
        /// </summary>
        private void SpeedConrolMaxLength_ValueChanged(object sender, EventArgs e)
        {
            if (OptionsManagement.GetInstance.OptionsAreInitialized)
            {
                var speedControlMaxLength = OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_SpeedControlMaxLength_792);
                if (speedControlMaxLength != 0)
                {
                    MaxLen_CM = speedControlMaxLength;
                }
            }
        }

        private void MySettings_IsBicycleChanged(object sender, EventArgs e)
        {
            IsBicycleChanged?.Invoke(this, e);
        }

        public bool MaxOrientation = true;
        private void ConnectorPositionChanged_ValueChanged(object sender, EventArgs e)
        {
            MaxOrientation = OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_SpeedControlConnectorPosition_791) == 0 ? false : true;
        }

        /// <summary>
        /// Disabling aborts the lookup loop and releases the device. Enabling restarts the lookup
        /// unless the application is exiting. Errors from disposing the task are ignored.
        /// </summary>
        private void PositionControlEnabled_ValueChanged(object sender, EventArgs e)
        {
            if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedControlEnabled_790))
            {
                Abort = true;
                Stop();
                try
                {
                    if (OptoTask != null)
                        OptoTask.Dispose();
                }
                catch (Exception)
                {

                }
                OptoTask = null;
            }
            else
            {
                if (!ExitWasTrigged)
                {
                    Abort = false;
                    Task.Run(() =>
                    {
                        if (OptoTask == null || OptoTask.IsCompleted)
                            OptoTask = StartLookupd();
                    });
                }
            }
        }

        private DateTime LastEvent = DateTime.MinValue;

        private DateTime SprintNeutral = DateTime.MinValue;

        /// <summary>
        /// Makes one reconnect attempt per silence. DoNewPosition clears the flag when frames
        /// arrive again. It returns early if a frame is less than 2 s old. The lock is held for the
        /// whole attempt, so the lookup in StartLookupd waits meanwhile.
        /// </summary>
        public void TryReConnect()
        {

            lock (LockIsInReconnect)
            {
                if (ReconnectTriedForThisInstance)
                    return;
                if (DateTime.Now.Subtract(LastUpdateTime).TotalSeconds < 2)
                    return;

                // While this is true, IsOnline reports true and the watchdog allows 5 s instead of
                // 4.
                IsInReconnect = true;
                ReconnectTriedForThisInstance = true;
                try
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTerm, "Try reconnect position control");

                    // The retry loop runs about every 300 ms, but only while the last frame is
                    // less than 5 s old.
                    while (LastUpdateTime != DateTime.MinValue && DateTime.Now.Subtract(LastUpdateTime).TotalSeconds < 5)
                    {
                        Stop();
                        System.Threading.Thread.Sleep(200);
                        transport = FTDITransport.LookupDevice(0x963, 0x16d0);

                        if (transport != null)
                        {
                            MyOptoJump = new OptoJump(transport, true);
                            transport.Open();
                            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Reconnect position control successful. Last detected pos: " + DateTime.Now.Subtract(LastDetectedPosition).TotalSeconds.ToString("N2"));
                            MyOptoJump.StopAcquisition();
                            StartOutputData(MyOptoJump);
                            break;
                        }

                        System.Threading.Thread.Sleep(100);

                    }
                }
                catch
                {
                }
                IsInReconnect = false;
            }
        }
        /// <summary>
        /// Loops until Abort. With no device it looks one up every 15 s. With a device it checks
        /// every 5 s and closes it after 60 s without frames, so the next pass looks up a device
        /// again. For para control it runs only on UT and not with a non-MCU5 interface.
        /// </summary>
        public async Task StartLookupd()
        {
            if (OptionsManagement.GetInstance.IsParaControl())
            {
                if (!OptionsManagement.GetInstance.IsUT || (MSRInterface.IsInstanceCreated && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5)))
                {
                    OptoTask = null;
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "no position control on none UT or MCU5");
                    return;
                }
            }

            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start position control lookup");
            do
            {
                if (MyOptoJump == null)
                {
                    transport = null;
                    try
                    {
                        do
                        {
                            if (transport == null)
                            {
                                bool needWait = false;
                                // The lookup runs under the reconnect lock so it cannot open the
                                // device at the same time as TryReConnect. The null check is
                                // repeated inside the lock for that reason.
                                lock(LockIsInReconnect)
                                {
                                    if (transport == null)
                                    {
                                        transport = FTDITransport.LookupDevice(0x963, 0x16d0);

                                        if (transport != null)
                                        {
                                            MyOptoJump = new OptoJump(transport, true);
                                            transport.Open();
                                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "new position control opened");
                                            MyOptoJump.StopAcquisition();
                                            StartOutputData(MyOptoJump);
                                            break;
                                        }
                                        needWait = true;
                                    }
                                }

                                if (needWait)
                                {
                                    await Task.Delay(15000);
                                    if (Abort)
                                    {
                                        OptoTask = null;
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // Abort is checked before and after the delay so disabling ends
                                // the loop promptly.
                                if (Abort)
                                {
                                    OptoTask = null;
                                    return;
                                }
                                await Task.Delay(8000);

                                if (Abort)
                                {
                                    OptoTask = null;
                                    return;
                                }
                            }
                        } while (transport == null);
                    }
                    catch (Exception e)
                    {
                        var s = e;
                        try
                        {
                            if (transport != null)
                                transport.Dispose();
                        }
                        catch(Exception)
                        {

                        }
                        MyOptoJump = null;
                        transport = null;
                        await Task.Delay(8000);
                    }

                }
                else
                {

                    if (Abort)
                    {
                        OptoTask = null;
                        return;
                    }
                    await Task.Delay(5000);
                    if (LastUpdateTime != DateTime.MinValue)
                    {
                        
                        if (DateTime.Now.Subtract(LastUpdateTime).TotalSeconds > 60)
                        {
                            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Position control no longer available. Last power from battery: " + MySupplyFromBattery + ", low battery:" + MyLowBattery + ", current position: " + LastPosition.ToString());

                            Stop();
                        }
                        

                    }
                }

                

            } while (!Abort);

            OptoTask = null;
        }

        



        private void GetInstance_OptionsSaved1(object sender, EventArgs e)
        {
            Init();
        }

        private void GetInstance_OptionsSaved(object sender, EventArgs e)
        {
            Init();
        }

        /// <summary>
        /// Handlers are removed from the old instance so events are not handled twice. A new
        /// instance is always expected.
        /// </summary>
        private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
        {
            if (e.OldInstance != null)
            {
                e.OldInstance.CurrentProfileStateChanged -= NewInstance_CurrentProfileStateChanged;
                e.OldInstance.ProfileStepChanged -= NewInstance_ProfileStepChanged;
            }
            e.NewInstance.CurrentProfileStateChanged += NewInstance_CurrentProfileStateChanged;
            e.NewInstance.ProfileStepChanged += NewInstance_ProfileStepChanged;
            
        }

        private void NewInstance_ProfileStepChanged(object sender, EventArgs e)
        {
            if (OptionsManagement.GetInstance.IsParaControl() && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
            {
                return;
            }

            ActBaseSpeed();

        }

        /// <summary>
        /// Runs only with automatic position control. Control runs immediately instead of waiting
        /// for the next second tick.
        /// </summary>
        private void ActBaseSpeed()
        {
            if (BasicControl.GetInstance.CurrentWorkoutInfo.DoAutomaticPositionControl)
            {
                if (RMControl.GetInstance.CurrentProfileStep is RMProfileStepStandard tmp)
                {
                    if (tmp.UsePositionControl && tmp.SpeedValue != null)
                        SettingsModeFixed.BaseSpeed = tmp.SpeedValue.Copy();
                }
                CheckProfileStep();


                OffsetOrBaseSpeedChanged?.Invoke(this, new EventArgsSpeed(SettingsModeFixed.BaseSpeed));


                if (!OptionsManagement.GetInstance.IsParaControl() || MSRInterface.GetInstance is MSR.MCU5.MSRMCU5)
                    DoControl();
            }
        }

        /// <summary>
        /// A standard step using position control enables forced offset mode with the step's speed.
        /// Any other step disables without holding speed.
        /// </summary>
        private void CheckProfileStep()
        {
            if (OptionsManagement.GetInstance.IsParaControl() && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
            {
                return;
            }

            if (RMControl.GetInstance.CurrentProfileStep is RMProfileStepStandard tmp)
            {
                if (tmp.UsePositionControl)
                {

                    if (CurrentState == State.Disabled)
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "start auto step position control");
                    SetState(State.Enabled, true, true, true);
                }
                else
                {
                    if (CurrentState != State.Disabled)
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "stop auto step position control");
                    SetState(State.Disabled, false, false, false);
                }
            }
            else
            {
                if (CurrentState != State.Disabled)
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "stop auto step position control");
                SetState(State.Disabled, false, false, false);
            }

        }

        public class EventArgsInitWarning : EventArgs { public bool PC6SendEvent; public EventArgsInitWarning(bool send) { PC6SendEvent = send; } }
        public event EventHandler<EventArgsInitWarning> InitWarningDoneChanged;
        public bool InitWarningDone { get => MyInitWarningDone; }
        bool MyInitWarningDone = false;
        /// <summary>
        /// No event is raised when the value is unchanged.
        /// </summary>
        public void SetInitWarning(bool warning, bool sendEvent = true) 
        {
            if (warning == MyInitWarningDone)
                return;

            MyInitWarningDone = warning;
            InitWarningDoneChanged?.Invoke(this, new EventArgsInitWarning(sendEvent));
        }

        private void NewInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
        {
            // This runs before the para control return, so the warning is cleared on every setup.
            if (e.NewState == ProfileState.Stopped)
            {
                SetInitWarning(false, false);
            }

            if (OptionsManagement.GetInstance.IsParaControl() && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
            {                
                return;
            }

            if (e.NewState == ProfileState.Running && e.OldState == ProfileState.Stopped)
                SetInitWarning(RMControl.GetInstance.CurrentWorkoutInfo.DoAutomaticPositionControl, false);

            if (e.NewState == ProfileState.Running && RMControl.GetInstance.CurrentWorkoutInfo.DoAutomaticPositionControl)
                SetInitWarning(true, false);
            if (e.NewState == ProfileState.Running && e.OldState != ProfileState.Running)
            {
                ActBaseSpeed();
            }

            // Leaving Running disables control without holding speed.
            if (e.NewState != ProfileState.Running)
                SetState(State.Disabled, false, false, false);

            // Returning to Stopped resets a non-zero offset, and the remote console is updated unless
            // this is para control.
            if(e.NewState == ProfileState.Stopped && SettingsModeFixed.Offset.Value != 0d)
            {
                SettingsModeFixed.Offset = new SpeedValue(0, SpeedValue.UnitType.kmh);
                OffsetOrBaseSpeedChanged?.Invoke(this, new EventArgsSpeed(SettingsModeFixed.BaseSpeed));
                if (!OptionsManagement.GetInstance.IsParaControl())
                {
                    Instance.SettingsModeFixed.UpdateCoscom();
                }
            }
        }

        static List<int> d = new List<int>();
        static List<double> dd = new List<double>();

        /// <summary>
        /// ExitWasTrigged blocks later enable changes from restarting the lookup.
        /// </summary>
        private async void Current_Exit(object sender, ExitEventArgs e)
        {
            Abort = true;
            ExitWasTrigged = true;
            if (MyOptoJump != null)
                Stop();
            try
            {
                if (OptoTask != null)
                    OptoTask.Dispose();
            }
            catch (Exception)
            {

            }
            OptoTask = null;
        }

        OptoJump MyOptoJump = null;

        bool Abort = false;
        private Task OptoTask;

        private bool MySupplyFromBattery = false;
        public bool SupplyFromBattery => MySupplyFromBattery;
        private bool MyLowBattery = false;
        public bool LowBattery => MyLowBattery;
        bool ReconnectTriedForThisInstance = false;
        bool IsInReconnect = false;
        object LockIsInReconnect = new object();
        private FTDITransport transport;
        bool ExitWasTrigged = false;

        private bool FirstInitDone=false;
        
        uint MySteps = 0;

        public uint Steps { get => MySteps; }

        private double MyLastPosition = 0;
        public double LastPosition { get {lock(this) { return MyLastPosition; } }
            set { lock(this) { MyLastPosition= value;} } }
        private DateTime MyLastUpdateTime = DateTime.MinValue;
        private DateTime LastUpdateTime { get { lock(this) { return MyLastUpdateTime; } } set { lock (this) { MyLastUpdateTime = value; } } }

        /// <summary>
        /// Debug builds always report online. Para control on a non-MCU5 interface reports the
        /// value received remotely. A running reconnect counts as online. Any change of the result
        /// pushes an UpdateCoscom.
        /// </summary>
        public bool IsOnline { get
            {
                bool res;

                if (OptionsManagement.GetInstance.IsDebugVersion)
                {
                    res = true;
                }
                else if (OptionsManagement.GetInstance.IsParaControl() && !(MSRInterface.GetInstance is MSR.MCU5.MSRMCU5))
                {
                    res = MySettings.IsOnline;
                }
                else
                {
                    if (!OptionsManagement.GetInstance.IsParaControl(false) && MyOptoJump == null)
                    {
                        if (IsInReconnect)
                        {
                            res = true;
                        }
                        else
                        {
                            res = false;
                        }
                    }
                    else if (LastUpdateTime == DateTime.MinValue)
                    {
                        res = false;
                    }
                    else if (DateTime.Now.Subtract(LastUpdateTime).TotalSeconds > 6)
                    {
                        res = false;
                    }
                    else
                    {
                        res = true;
                    }
                }

                if(res != this.LastValueOfIsOnline)
                {
                    Instance.SettingsModeFixed.UpdateCoscom();
                    LastValueOfIsOnline = res;
                }
                return res;
            } }

        private int[] AVGX = new int[10];
        int AVGXSum = 0;
        int avgidx = 0;

        private enum DetectionState
        {
            LoadPhase,
            RollPhase
        }

        bool LastValueOfIsOnline = false;
        int LastBest = 0;
        int CountUp = 0;
        int CurrentMin = 0;
        int latestHigh = 0;
        double V1 = 0;
        double V2 = 0;
        double V3 = 0;
        DetectionState CurrentDetectionState = DetectionState.LoadPhase;

        DateTime BicycleLastPosUpdate = DateTime.MinValue;

        public event EventHandler<EventArgsPositionChanged> PositionChanged;

        public class EventArgsPositionChanged : EventArgs { public double Position; public EventArgsPositionChanged(double position) { Position = position; } }

        object LockStartStop = new object();

        ControlZone LastZone;
       
        /// <summary>
        /// Handles one OptoJump frame. It finds the interrupted run of bars and its gap, smooths
        /// the raw value over ten frames, then either reports a bicycle position directly or runs
        /// the runner step detector, which reports a position only once per detected step.
        /// </summary>
        private void DoNewPosition(object sender, TimeSpan timestamp, OJFrameHeader header, List<RxBarStatus> statusList)
        {
            try
            {
                
                // This is refreshed on every frame, even one dropped below. IsOnline,
                // SettingsString and the reconnect logic all time out from this value. Clearing
                // ReconnectTriedForThisInstance allows one new reconnect attempt after the next
                // silence.
                LastUpdateTime = DateTime.Now;
                ReconnectTriedForThisInstance = false;
                if(header != null)
                {
                    // MaxLen_CM is derived from the frame only when option 792 is 0. For example,
                    // 3 receiver devices give 300 cm.
                    if (OptionsManagement.GetInstance.GetOptionIntValue(OptionsManagement.AvailableOptions.RM_SpeedControlMaxLength_792) == 0)
                    {
                        MaxLen_CM = (header != null ? header.NumRXDevices : 2) * 100;
                    }
                    MyLowBattery = header.LowBattery;
                    MySupplyFromBattery = header.SupplyFromBattery;
                }
               
                int retPositionLeft = 0;
                int gapBegin = 0;
                int retPositionRight = 0;
                int gapEnd = 0;
                // With MaxOrientation the defaults start at MaxLen_CM, so a frame that records
                // nothing reads as the far end. Otherwise they stay 0.
                if (MaxOrientation)
                {
                    retPositionLeft = MaxLen_CM;
                    gapBegin = MaxLen_CM;
                    retPositionRight = MaxLen_CM;
                    gapEnd = MaxLen_CM;
                }

                bool firstLED = true;
                // Frames with fewer than two bar entries are dropped before averaging, yet they
                // have already refreshed LastUpdateTime, so they still count as online.
                if (statusList.Count < 2)
                {
                    return;
                }

                foreach (RxBarStatus status in statusList)
                {
                    if (status.Position == 0) continue;

                    int newpos = status.Position;
                    // When MaxLen_CM is not a multiple of 100, bar positions are shifted down by
                    // 48 and clamped at 0. For example, 30 becomes 0 and 100 becomes 52.
                    if (MaxLen_CM % 100 != 0)
                    {
                        newpos = status.Position-48 < 0 ? 0:status.Position-48;
                    }

                    // While firstLED is true the loop is still inside the leading run of set bars.
                    // The first clear bar records gapBegin and ends that run. A set bar less than
                    // 3 after gapBegin is treated as belonging to the leading run again. A set bar
                    // at least 3 beyond gapEnd becomes the right-hand position.
                    if (status.State)
                    {
                        if (firstLED)
                        {
                            retPositionLeft = newpos;
                        }
                        else if ((newpos - gapBegin) < 3)
                        {
                            firstLED = true;
                        }
                        else if ((newpos - gapEnd) >= 3)
                        {
                            retPositionRight = newpos;
                        }
                    }
                    else if (firstLED)
                    {
                        gapBegin = newpos;
                        retPositionRight = 0;
                        gapEnd = 0;
                        firstLED = false;
                    }
                    else
                    {
                        gapEnd = newpos;
                    }
                }

                // Without MaxOrientation the result is where the gap begins. If no gap is found,
                // MaxLen_CM * 96 / 100 is used, so 600 gives 576. When a right-hand run exists,
                // the smaller of gapBegin and gapEnd is taken, with a gapEnd of 0 replaced by that
                // same 576.
                int abserg;
                if (!MaxOrientation)
                {
                    if (retPositionRight == 0)
                    {
                        if (gapBegin == 0)
                        {
                            abserg = (int)(((double)MaxLen_CM * 96) / 100);
                        }
                        else
                        {
                            abserg = gapBegin;
                        }
                    }
                    else
                    {
                        abserg = Math.Min(gapBegin, gapEnd == 0 ? (int)(((double)MaxLen_CM * 96) / 100) : gapEnd);
                    }
                }
                else
                {
                    // If the left position still equals its MaxLen_CM default it is kept.
                    // Otherwise the larger of the left and right positions is used.
                    if (retPositionLeft == MaxLen_CM)
                    {
                        abserg = retPositionLeft;
                    }
                    else
                    {
                        abserg = Math.Max(retPositionLeft, retPositionRight);
                    }
                }


                // AVGX is a ring buffer of the last ten raw values, and AVGXSum is always kept
                // equal to its sum. Until ten frames have arrived the empty slots count as zero,
                // so the first frame at 300 averages to 30. Integer division truncates.
                AVGXSum += abserg;
                AVGXSum -= AVGX[avgidx];
                AVGX[avgidx] = abserg;
                avgidx++;
                if(avgidx == 10)
                {
                    avgidx = 0;
                }
                abserg = AVGXSum / 10;

                // LastBest holds the previous smoothed value, so best is the mean of this and the
                // last smoothed value. A LastBest of 0 is taken as having no history.
                var best = LastBest == 0 ? abserg : (abserg + LastBest) / 2;

                if (IsBicycle)
                {
                    if (MaxOrientation)
                    {
                        // The smoothed value is scaled by 100/96, so 480 becomes 500 cm.
                        var lll = best * 100.0 / 96.0;
                        LastPosition = lll;
                    }
                    else
                    {
                        // The mirrored orientation counts from the far end. With MaxLen_CM 600 and
                        // best 480 the position is 100 cm.
                        LastPosition = this.MaxLen_CM - best * 100.0 / 96.0;
                    }

                    // Bicycle updates are throttled. PositionChanged fires only on a move of more
                    // than 5 cm or after 333 ms. Between those, only the detection time is
                    // refreshed, so the DoControl watchdog does not stop the belt.
                    if(Math.Abs(CurrentPosition - (int)LastPosition) > 5 || DateTime.Now.Subtract(BicycleLastPosUpdate).TotalMilliseconds > 333)
                    {
                        CurrentPosition = (int)LastPosition;
                        BicycleLastPosUpdate = DateTime.Now;
                        PositionChanged?.Invoke(this, new EventArgsPositionChanged(LastPosition));
                    }
                    else
                    {
                        SetLastDetectedPosition();
                    }
                }
                else
                {
                    if (MaxOrientation)
                    {
                        // The load phase follows the lowest value in latestHigh. Once the last
                        // three deltas are all non-negative and the value has risen more than 5
                        // above that low, the low is reported as the foot position, a step is
                        // counted and the detector enters the roll phase.
                        if (CurrentDetectionState == DetectionState.LoadPhase)
                        {
                            if (latestHigh > best)
                            {
                                latestHigh = best;
                            }

                            if (V1 >= 0 && V2 >= 0 && V3 >= 0 && best - latestHigh > 5)
                            {

                                LastPosition = latestHigh * 100.0 / 96.0;
                                CurrentPosition = (int)LastPosition;
                                PositionChanged?.Invoke(this, new EventArgsPositionChanged(LastPosition));
                                MySteps++;
                                CurrentMin = best;
                                CountUp = 0;

                                CurrentDetectionState = DetectionState.RollPhase;

                            }
                        }
                        else
                        {
                            // In the roll phase CurrentMin holds the highest value seen. After at
                            // least two frames with a non-negative delta, a fall of more than 4
                            // below that peak returns to the load phase.
                            if (best > CurrentMin)
                            {
                                CurrentMin = best;
                            }
                            if (V1 >= 0)
                            {
                                CountUp++;
                            }
                            if (CountUp >= 2 && CurrentMin - best > 4)
                            {
                                CurrentDetectionState = DetectionState.LoadPhase;

                                // This restarts the search for the low from the far end, so the
                                // next step can lower it again.
                                latestHigh = MaxLen_CM;

                            }
                            if (best - 10 < V1 && best - CurrentMin > 4)
                            {
                                CurrentDetectionState = DetectionState.LoadPhase;
                            }
                        }
                    }
                    else
                    {
                        // The mirrored detector looks for the highest value in the load phase. It
                        // fires when the last three deltas are all non-positive and the value has
                        // dropped more than 5 below that high.
                        if (CurrentDetectionState == DetectionState.LoadPhase)
                        {
                            if (latestHigh < best)
                            {
                                latestHigh = best;
                            }
                            if (V1 <= 0 && V2 <= 0 && V3 <= 0 && latestHigh - best > 5)
                            {
                                // Mirrored and scaled as in the bicycle branch. With MaxLen_CM 600
                                // and latestHigh 480 this gives 600 - 500 = 100 cm.
                                LastPosition = MaxLen_CM - latestHigh * 100.0 / 96.0;
                                CurrentPosition = (int)LastPosition;
                                PositionChanged?.Invoke(this, new EventArgsPositionChanged(LastPosition));
                                MySteps++;
                                CurrentMin = best;
                                CountUp = 0;

                                CurrentDetectionState = DetectionState.RollPhase;

                            }
                        }
                        else
                        {
                            // In the mirrored roll phase CurrentMin really is the lowest value
                            // seen. A rise of more than 4 above it returns to the load phase.
                            if (best < CurrentMin)
                            {
                                CurrentMin = best;
                            }
                            if (best >= V1 && best > V1)
                            {
                                CountUp++;
                            }
                            if (CountUp >= 2 && best - CurrentMin > 4)
                            {
                                CurrentDetectionState = DetectionState.LoadPhase;

                                // This restarts the search for the high from zero.
                                latestHigh = 0;

                            }
                            // A value more than 10 above the last delta that is also more than 4
                            // above the minimum returns to the load phase at once, without waiting
                            // for CountUp.
                            if (best - 10 > V1 && best - CurrentMin > 4)
                            {
                                CurrentDetectionState = DetectionState.LoadPhase;
                            }
                        }
                    }
                }


                // V1, V2 and V3 are the last three changes of the smoothed value, newest first.
                // They are shifted after detection, so the step tests above always see the deltas
                // of earlier frames.
                V3 = V2;
                V2 = V1;
                V1 = abserg - LastBest;
                LastBest = abserg;
                
               

            }
            catch(Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Error position control: " + e.Message + ", " + e.StackTrace);
            }
        }

        /// <summary>
        /// The handler is attached before acquisition starts. An "Already in acquisition" error
        /// keeps the device. Any other error releases it.
        /// </summary>
        private void StartOutputData(OptoJump oj)
        {
            try
            {
                oj.RxBarStatus += new RxBarStatusDel(DoNewPosition);
                oj.StartAcquisition();
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "error position control: " + e.Message + Environment.NewLine + e.StackTrace);
                if (e.Message.Equals("Already in acquisition"))
                    return;

                Stop();
            }
        }

        /// <summary>
        /// Releases the device under LockStartStop and ignores errors. Clearing both references
        /// makes StartLookupd search again.
        /// </summary>
        public void Stop()
        {
            lock (LockStartStop)
            {
                try
                {
                    if (MyOptoJump != null)
                        MyOptoJump.StopAcquisition();
                    if (transport != null)
                        transport.Dispose();
                }
                catch (Exception)
                {
                }
                MyOptoJump = null;
                transport = null;
            }
        }

        /// <summary>
        /// Every second, control runs. A reconnect starts only in FixedOffset mode, after 2 s
        /// without frames, and once until frames resume.
        /// </summary>
        private void GetInstance_SecondTimer(object sender, GUI.Common.ClockGenerator.EventArgsCallback e)
        {
            if(!OptionsManagement.GetInstance.IsParaControl() || MSRInterface.GetInstance is MSR.MCU5.MSRMCU5)
            {
                DoControl();
            }
            if (LastUpdateTime != DateTime.MinValue)
            {
                
                if (DateTime.Now.Subtract(LastUpdateTime).TotalSeconds > 2 && CurrentMode == Mode.FixedOffset && !ReconnectTriedForThisInstance)
                {
                    
                    
                    Task.Run(() =>
                    {
                        Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Postion control: No updates received. Try to reconnect");
                        TryReConnect();
                    });


                }
            }
        }

        /// <summary>
        /// Returns the first zone whose MaxDistance_CM is greater than the distance, so zones must
        /// be in ascending order. A distance beyond all zones gets the last zone. With the
        /// constructor values, 50 maps to the third zone, and 111 maps to the sixth because 111 is
        /// not greater than 111.
        /// </summary>
        public ControlZone GetZone(int distance)
        {
            for (int i = 0; i < Zones.Count; i++)
            {
                if (Zones[i].MaxDistance_CM > distance)
                    return Zones[i];
            }
            return Zones[Zones.Count - 1];
        }

        public void SetTempAcceleration(AccelerationValue accel, int ms)
        {
            MyTempAccel = accel;
            TempAccel_ms = ms;
            TempAccelSet = DateTime.Now;
        }

        AccelerationValue MyTempAccel;
        int TempAccel_ms = 0;
        DateTime TempAccelSet = DateTime.MinValue;

        /// <summary>
        /// Runs each second from the clock and once right after a base speed change. It acts only
        /// for the MCU5 or simulation interfaces, and only while the state is Enabled.
        /// </summary>
        public void DoControl()
        {
            if (
#if LEGACY_VERSION // another version's para control type Binary, which this version's ParaControlTypeEnum lacks
                (MSRInterface.GetInstance is MSRInterface && OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypes.Binary) ||
#endif
                (MSRInterface.GetInstance is MSR.MCU5.MSRMCU5 || MSRInterface.GetInstance is MSR.Simulation.MSRSimulation))
            {
                if (MySettings.CurrentState != State.Enabled)
                    return;

                // The watchdog waits 5 s after enabling and acts only above 4 km/h. Without a
                // detected position for more than 4 s, or 5 s while reconnecting, it stops the
                // belt and disables control.
                if(DateTime.Now.Subtract(SetEnabledTimeStamp).TotalSeconds > 5 && MSRInterface.GetInstance.ActualSpeed.GetValue(SpeedValue.UnitType.kmh) > 4)
                {
                    if(DateTime.Now.Subtract(GetLastDetectedPosition()).TotalSeconds > (IsInReconnect ? 5:4))
                    {
                        try
                        {
                            Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Set 0 km/h because no position detected and position control is active: Power supply from battery: " + MySupplyFromBattery + ", low battery:" + MyLowBattery+ ", last update: "+ DateTime.Now.Subtract(LastUpdateTime).TotalSeconds.ToString("N2") + ", current position: " + LastPosition.ToString());

                            GuiHelper.SetPopup(GuiHelper.GetString("StopPositionControlNoPosition"), 5);
                            MSRInterface.GetInstance.StopBelt();
                        }
                        catch (Exception)
                        {
                        }
                        // This disables with speed hold requested, right after StopBelt.
                        SetState(State.Disabled, false, false,true);
                        return;
                    }
                }
                switch (CurrentMode)
                {
                    case Mode.Acceleration:

                        var z = GetZone(CurrentPosition);

                        if (z != LastZone)
                        {
                            if (z.Type == ControlZone.ZoneType.DeadZone)
                            {
                                SprintNeutral = DateTime.Now;
                                IsSprint = false;
                                MSRInterface.GetInstance.HoldSpeed();
                                
                                break;
                            }
                            else if (z.Type == ControlZone.ZoneType.Acceleration)
                            {
                                // Entering an acceleration zone starts a sprint at level 7 when
                                // sprint is allowed, no sprint is running and the zone is not a
                                // sprint overrun zone. While sprinting, acceleration zones change
                                // nothing further. Only the dead zone clears the sprint.
                                if (SprintAllowed && !IsSprint && !z.IsSprintOverrunZone)
                                {
                                    IsSprint = true;
                                    MSRInterface.GetInstance.IncrementSpeed(AccelerationSprint);
                                    break;
                                }
                                else if(IsSprint)
                                {
                                    break;
                                }
                                else
                                {
                                    // A zone acceleration that is null or zero means hold the
                                    // current speed. Init stores a level of 0 as null.
                                    if (z.Acceleration == null || z.Acceleration.Value == 0)
                                    {
                                        MSRInterface.GetInstance.HoldSpeed();
                                        break;
                                    }
                                    else
                                    {
                                        MSRInterface.GetInstance.IncrementSpeed(z.Acceleration);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if(z.Acceleration == null || z.Acceleration.Value == 0)
                                {
                                    MSRInterface.GetInstance.HoldSpeed();
                                    break;
                                }
                                else
                                {
                                    MSRInterface.GetInstance.DecrementSpeed(z.Acceleration);
                                    break;
                                }
                            }

                        }
                        break;


                    case Mode.FixedOffset:
                        // Ahead of the dead band, speed rises in proportion to the distance. With
                        // Begin 100, position 70, CombinedSpeed 10 and a front diff of 4 per
                        // meter, this gives 10 + 4 * 30 / 100 = 11.2, capped at MaxSpeed. All
                        // terms use the current display unit.
                        if (CurrentPosition < SettingsModeFixed.BeginDistanceDead_cm)
                        {
                            int diff = SettingsModeFixed.BeginDistanceDead_cm - CurrentPosition;
                            var speed = new SpeedValue(SettingsModeFixed.CombinedSpeed.GetValueForCurrentUnit() + (SettingsModeFixed.SpeedDiffPerMeterFront.GetValueForCurrentUnit() * diff / 100.0), DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                            if (speed > OptionsManagement.GetInstance.MaxSpeed)
                            {
                                speed = OptionsManagement.GetInstance.MaxSpeed.Copy();
                            }
                            var accel = SettingsModeFixed.AccelerationFront;
                            // A temporary acceleration from SetTempAcceleration overrides the
                            // configured one until TempAccel_ms has passed since it was set.
                            if (TempAccelSet != DateTime.MinValue)
                            {
                                if(DateTime.Now.Subtract(TempAccelSet).TotalMilliseconds < TempAccel_ms)
                                {
                                    accel = MyTempAccel;
                                }
                            }
                            MSRInterface.GetInstance.SetSpeed(speed, accel);
                        }
                        else if (CurrentPosition > SettingsModeFixed.EndDistanceDead_cm)
                        {
                            // Behind the dead band, speed falls in proportion to the distance.
                            // With End 120, position 150 and a rear diff of 4, this gives 10 - 1.2
                            // = 8.8.
                            int diff = CurrentPosition - SettingsModeFixed.EndDistanceDead_cm;
                            var speed = new SpeedValue(SettingsModeFixed.CombinedSpeed.GetValueForCurrentUnit() - (SettingsModeFixed.SpeedDiffPerMeterRear.GetValueForCurrentUnit() * diff / 100.0), DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                            // The result is clamped at zero so the belt never reverses. Running
                            // forward, speeds stay at or above 0. Running backward, speeds stay at
                            // or below 0.
                            if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                            {
                                if (speed.GetValueForCurrentUnit() < 0)
                                {
                                    speed = new SpeedValue(0, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                                }
                            }
                            else
                            {
                                if (speed.GetValueForCurrentUnit() > 0)
                                {
                                    speed = new SpeedValue(0, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                                }
                            }
                            var accel = SettingsModeFixed.AccelerationRear;
                            if (TempAccelSet != DateTime.MinValue)
                            {
                                if (DateTime.Now.Subtract(TempAccelSet).TotalMilliseconds < TempAccel_ms)
                                {
                                    accel = MyTempAccel;
                                }
                            }

                            MSRInterface.GetInstance.SetSpeed(speed, accel);
                        }
                        else
                        {
                            // Inside the dead band, both ends inclusive, the belt runs at
                            // CombinedSpeed using the rear acceleration.
                            var accel = SettingsModeFixed.AccelerationRear;
                            if (TempAccelSet != DateTime.MinValue)
                            {
                                if (DateTime.Now.Subtract(TempAccelSet).TotalMilliseconds < TempAccel_ms)
                                {
                                    accel = MyTempAccel;
                                }
                            }
                            MSRInterface.GetInstance.SetSpeed(SettingsModeFixed.CombinedSpeed, accel);
                        }
                        break;
                }
            }
        }


    }
}
