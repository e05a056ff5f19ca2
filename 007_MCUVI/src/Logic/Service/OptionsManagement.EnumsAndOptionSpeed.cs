/*
 * Defines the enums the option management works with (control types and modes, last-connection
 * kinds, device types, numbered option identifiers and password modes) and OptionSpeed, an option
 * that holds a speed kept between a minimum and a maximum. OptionSpeed routes writes through its
 * Value setter, which clamps the value, skips unchanged writes, logs the new value and fires a
 * change event. Replace takes the value from another OptionSpeed and then notifies each depending
 * option. Serialize writes min, max and value in m/s with six decimals. DeSerialize reads those
 * three numbers back as SpeedValues that line up with the constructor's value, min and max
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Threading;
using System.Security.Cryptography;

using log4net;

using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Control;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;


namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// This class offers all the options managed by the MSR
    /// </summary>
    /// 
    public partial class OptionsManagement
    {
        public enum ParaControlTypeEnum
        {
            Off,
            Window,
            Remote
        }
        /// <summary>
        /// Only 0 and 2 are named here, so casting the integer 1 to this enum gives a value with no
        /// name.
        /// </summary>
        public enum ParaControlMode
        {
            Off = 0,
            pc6 = 2
        }
        public enum O688_LastConnection
        {
            Internal,
            MCU6,
            MCU5,
            Simulation,
            hbs_coscomv4,
            hbs_ergoline
        }

        public enum DeviceTypeEnum
        {
            Treadmill = 0,
            Ladder = 1,
            Bicycle = 2
        }

        /// <summary>
        /// Serialize writes the integer value of a member, not its name, as the option's Number
        /// attribute, so changing a member's assigned number changes how saved options are
        /// identified.
        /// </summary>
        public enum AvailableOptions
        {
            // Treadmill Basic
            pc6_Basic_SoftwareVersion_601 = 601,
            pc6_Basic_SoftwareVersionMSR_602 = 602,
            pc6_Basic_SoftwareVersionHBS_603 = 603,
            pc6_Basic_ImageVersion_604 = 604,
            pc6_Basic_MSR_DisplayBrightness_612 = 612,

            // Basic
            Basic_HeartRateSourceIDSetting_213 = 213,
            Basic_HeartRateSourceIDString_214 = 214,
            Basic_HeartRateFTMSLocked_215 = 215,
            Basic_ChangeableDisplayKeepDefault_199 = 199,
            Basic_DefaultSex_206 = 206,
            Basic_DefaultWeight_205 = 205,
            Basic_ResetWeightAndSexAfterRun_207 = 207,
            Basic_Beep_208 = 208,
            Basic_AllowConvertRecords_301 = 301,
            Basic_SummaryTimeOut_304 = 304,
            Basic_SerialNumber_103 = 103,
            Basic_ModelName_101 = 101,
            Basic_QueryRequestControl_311 = 311,

            Basic_LockRemoteTerminal_152 = 152,
            Basic_IPAddress_153 = 153,
            Basic_IPAddress_ParaControl_154 = 154,

            pc6_Intern_LastConnectionWasTLS_158 = 158,

            Basic_ParaControl_IsLT_156 = 156,
            Basic_SerialPort_MCU5_157 = 157,
            Basic_MCU5_Connection_IsBeast_175 = 175,

            Basic_SoftwareVersion_001 = 1,
            Basic_SoftwareVersionMSR_002 = 2,
            Basic_SoftwareVersionHBS_003 = 3,
            Basic_ImageVersion_004 = 4,
            Basic_InternalRS232_216 = 216,
            Basic_FriendlyName_981 = 981,
            Basic_DeviceType_987 = 987,

            Basic_LockDevice_200 = 200,
            Basic_MSR_DisplayBrightness_312 = 312,
            Basic_SerialNumber_341 = 341,

            Basic_SystemTime_300 = 300,

            // Remote Management
            Basic_DipSwitch1_132 = 132,
            Basic_DipSwitch2_133 = 133,
            Basic_DipSwitch3_134 = 134,
            Basic_QuickStop1_135 = 135,
            Basic_QuickStop2_136 = 136,
            Basic_QuickStop3_137 = 137,
            Basic_SkipCountdowns_138 = 138,

            Basic_ReportHeaderLines_188 = 139,
            Basic_ServiceView_986 = 986,

            Basic_Operation_Mode_997 = 997,
            Basic_AutoStart_984 = 984,

            // Running modes
            RM_RunningDirectionForward_240 = 240,
            RM_StopTime_241 = 241,
            RM_StartSpeedQuickStart_242 = 242,
            Basic_HighFrequency_WorkoutData_360=360,
            RM_StartSpeedCardio_243 = 243,
            RM_MaxSpeed_244 = 244,
            RM_MaxAccelerationLevel_246 = 246,
            RM_StandardAccelerationLevel_248 = 248,

            RM_DefaultElevationSpeed_221 = 221,
            RM_ResetElevationSystemAfterStopp_220 = 220,
            RM_MaxElevation_222 = 222,
            RM_LagUPIncrements_223 = 223,
            RM_LagDOWNIncrements_224 = 224,


            RM_MaxSpeedCardio_212 = 212,
            RM_LockProfiles_201 = 201,
            RM_LockTests_202 = 202,
            RM_LockCardio_203 = 203,
            RM_LockQuickstart_204 = 204,

            // Lactat
            LT_RS232ConnectionType_500 = 500,
            LT_USBConnectionType_501 = 501,

            // Common
            Basic_Remote_TLS_505 = 505,
            Basic_NFCLocked_226 = 226,

            RM_CoolDownInterval_302 = 302,
            RM_CoolDownSpeed_303 = 303,

            RM_DecimaldigitsSpeed_306=306,
            RM_DecimaldigitsElevation_308=308,
            RM_DecimaldigitsDistance_310=310,

            RM_MSR_TotalRunTimeBeltOnly_110 = 110,
            RM_MSR_TotallUpNUC_111 = 111,
            RM_MSR_TotalElevationTime_112 = 112,
            RM_MSR_TotalDistance_114 = 114,
            RM_ElevatorType_123 = 123,
            RM_OilIntervall_130 = 130,
            RM_ServiceInterval_131 = 131,
            // Speed options
            RM_MaxSpeedReverse_140 = 140,
            RM_MaxSpeed_142 = 142,
            RM_MaxAcceleration_143 = 143,
            RM_MaxFUSpeed_144 = 144,
            RM_MaxFUFrequency_145 = 145,
            RM_SpeedSensor_146 = 146,
            RM_SpeedIndication_170 = 170,
            RM_SpeedIndicationExternalInterfaces_171 = 171,
            RM_SpeedSensor_163 = 163,

            Basic_WriteAllTimeLogFile_700 = 700,
            Basic_CardioRange_218 = 218,
   
            // Regulation
            RM_SpeedRegulationTime_777 = 777,
            RM_SpeedRegulationDivisor_778 = 778,
            RM_SpeedSpeedUpdateInterval_779 = 779,
            RM_SpeedRegulation_Active_780 = 780,

            // MCUConnector
            RM_SpeedControlEnabled_790 = 790,
            RM_SpeedControlConnectorPosition_791 = 791,
            RM_SpeedControlMaxLength_792 = 792,

            RM_MaxSpeedTolerance_147 = 147,

            RM_SpeedIncrements_149 = 149,
            RM_LockRunningDirectionChange_150 = 150,

            RM_FiVersion_159 = 159,
            RM_FiBausteinVersion_160 = 160,
            RM_FiType_161 = 161,
            RM_FuRotationInverted_162 = 162,

            RM_StepDetectionOn_164 = 164,

            RM_MaxSpeedPerturbation_155 = 155,

            RM_Speed_PID_P0_166 = 166,
            RM_Speed_PID_P1_167 = 167,
            RM_Speed_PID_V0_168 = 168,
            RM_Speed_PID_V1_169 = 169,
            RM_Speed_Motorbrake_165 = 165,
            RM_Hydraulic_IP_174 = 174,
            RM_Pertubation_Locked_209 = 209,
            RM_HighAcceleration_Locked_210 = 210,
            RM_CognitiveTest_Locked_270 = 270,
            RM_Metronom_Locked_271 = 271,

            // Bicycle Ergometer
            BE_StartPowerCardio_249 = 249,
            BE_Wind_250 = 250,
            BE_Roll_251 = 251,
            BE_Efficiency_252 = 252,
            BE_CooldownPower_253 = 253,
            BE_RPMRangeMin_254 = 254,
            BE_RPMRangeMax_255 = 255,
            BE_LockPower_256 = 256,
            BE_LockTorque_257 = 257,
            BE_ElevationFactor_258 = 258,
            BE_StartWithRPM_261 = 261,

            pc6_Intern_Last_pc_connection_was_MCU5_688 = 688,

            // Ladder
            LE_LadderStepDistance_369 = 369,
            LE_LadderElevation_370 = 370,

            #region Position Programming

            Position_Z1_Distance_1001 = 1001,
            Position_Z1_Acceleration_1002 = 1002,
            Position_Z2_Distance_1003 = 1003,
            Position_Z2_Acceleration_1004 = 1004,
            Position_Z3_Distance_1005 = 1005,
            Position_Z3_Acceleration_1006 = 1006,
            Position_Z4_Distance_1007 = 1007,
            Position_Z4_Acceleration_1008 = 1008,
            Position_Z5_Distance_1009 = 1009,
            Position_Z5_Acceleration_1010 = 1010,
            Position_Z6_Distance_1011 = 1011,
            Position_Z7_Distance_1013 = 1013,
            Position_Z7_Acceleration_1014 = 1014,
            Position_Z8_Distance_1015 = 1015,
            Position_Z8_Acceleration_1016 = 1016,
            Position_Z9_Distance_1017 = 1017,
            Position_Z9_Acceleration_1018 = 1018,
            Position_Fix_SpeedDiffMeterFront_1020 = 1020,
            Position_Fix_SpeedDiffMeterRear_1021 = 1021,
            Position_Fix_AccelFront_1022 = 1022,
            Position_Fix_AccelRear_1023 = 1023,
            Position_Fix_BaseSpeed_1024 = 1024,
            Position_Fix_BeginDeadCM_1025 = 1025,
            Position_Fix_EndDeadCM_1026 = 1026

            #endregion
        }

        public enum PasswortMode
        {
            ResetManufacturer,
            SetManufacturer,
            Owner,
            Manufacturer,
            BurnIn,
            ResetError,
            ExitToWindows,
            WifiPW,
            Perturbation,
            Unlock,
            EnterNewPW,
            User

        }
    }

    internal class OptionSpeed : Option
    {
        public int CountDecimalDigits = 1;
        /// <summary>
        /// Backing field for the OptionalUnitString override. It starts empty and is set only
        /// through that property.
        /// </summary>
        private string MyOptionalUnitString = "";
        /// <summary>
        /// The value is stored directly first, and only then are MinValue and MaxValue assigned
        /// through their setters. Those setters compare the bound with Value, so a start value
        /// outside the range is clamped at construction. For example, a value of 5 and a max of 3
        /// ends up as 3, with a log entry and a change event. When MinValue is set, MaxValue is
        /// still null, and the Value setter's null checks skip the missing bound.
        /// </summary>
        internal OptionSpeed(OptionsManagement.AvailableOptions number, Dictionary<DisplayOptionsManagement.Language, string> names, Dictionary<DisplayOptionsManagement.Language, string> infos, string unitString, MCU_VI.Logic.Service.Option.Category category, MCU_VI.Logic.Service.Option.HierarchyEnum hierarchy, SpeedValue value, SpeedValue minValue, SpeedValue maxValue, List<Option> dependingOptions = null, string msrOptionToSet = "", bool readOptionFromMSR = false)
          : base(number, names, infos, unitString, category, hierarchy, dependingOptions, msrOptionToSet, readOptionFromMSR)
        {
            MySpeedValue = value;
            MinValue = minValue;
            MaxValue = maxValue;
        }
        public SpeedValue Value
        {
            get
            {
                return MySpeedValue;
            }
            set
            {
                // Clamping checks the minimum first and then the maximum, and each check is
                // skipped while its bound is null. For example, with a min of 1 m/s an incoming
                // 0.5 m/s becomes MinValue.Copy(), and that copy is stored instead of the bound
                // object.
                if (MinValue != null && value < MinValue)
                {
                    value = MinValue.Copy();
                }
                if (MaxValue != null && value > MaxValue)
                {
                    value = MaxValue.Copy();
                }
                // The clamped value is compared with the stored one by ==. If they are equal, the
                // setter returns before logging or firing, so listeners are only told about writes
                // that change the value.
                if (value == MySpeedValue)
                {
                    return;
                }
                // The log always reports km/h with two decimals, whatever unit the display uses.
                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Set Option " + OptionNumber.ToString() + ": " + value.GetValueString(SpeedValue.UnitType.kmh, 2) + "km/h");
                MySpeedValue = value;
                FireValueChangedEvent();
            }
        }
        /// <summary>
        /// Replace's internal path writes this field directly, which skips the setter's equality
        /// check and log entry.
        /// </summary>
        private SpeedValue MySpeedValue;
        private SpeedValue MyMinValue;
        private SpeedValue MyMaxValue;
        internal override string OptionalUnitString
        {
            get
            {
                return MyOptionalUnitString;
            }
            set
            {
                MyOptionalUnitString = value;
            }
        }
        public override void Replace(Option optionToReplace, bool internalReplacement)
        {
            // The check is on the exact runtime type, so a type derived from OptionSpeed is
            // rejected as well as any other Option.
            if (optionToReplace.GetType() != typeof(OptionSpeed))
            {
                throw new Exception("wrong type");
            }
            if (Value != ((OptionSpeed)optionToReplace).Value)
            {
                // An internal replacement clamps against MinValue and MaxValue without the null
                // checks the setter has, stores the result without logging, and fires the change
                // event. Any other replacement goes through the Value setter, which clamps, logs
                // and fires.
                if (internalReplacement)
                {
                    SpeedValue nvalue = ((OptionSpeed)optionToReplace).Value;
                    if (nvalue < MinValue)
                    {
                        nvalue = MinValue.Copy();
                    }
                    if (nvalue > MaxValue)
                    {
                        nvalue = MaxValue.Copy();
                    }
                    MySpeedValue = nvalue;
                    FireValueChangedEvent();
                }
                else
                {
                    Value = ((OptionSpeed)optionToReplace).Value;
                }
            }
            // Depending options are notified after every Replace, even when the values were
            // already equal, with one CallMasterOptionChanged call per depending option.
            if (DependingOptions != null)
            {
                foreach (Option option in DependingOptions)
                {
                    CallMasterOptionChanged(new MasterOptionValueChangedEventArgs(option));
                }
            }
        }
        /// <summary>
        /// Raising the minimum above the current value pulls the value up through the Value setter.
        /// For example, a value of 2 with a new min of 3 becomes 3, is logged and fires a change
        /// event. No check keeps the minimum at or below MaxValue.
        /// </summary>
        public SpeedValue MinValue
        {
            get
            {
                return MyMinValue;
            }
            set
            {
                MyMinValue = value;
                if (Value < MyMinValue)
                {
                    Value = MyMinValue.Copy();
                }
            }
        }
        /// <summary>
        /// Lowering the maximum below the current value pulls the value down through the Value
        /// setter. For example, a value of 4 with a new max of 3 becomes 3, with a log entry and a
        /// change event.
        /// </summary>
        public SpeedValue MaxValue
        {
            get
            {
                return MyMaxValue;
            }
            set
            {
                MyMaxValue = value;
                if (MyMaxValue < Value)
                {
                    Value = MyMaxValue.Copy();
                }
            }
        }

        /// <summary>
        /// Builds a new OptionSpeed with the same number, texts, unit, category, hierarchy, bounds,
        /// depending options and MSR target, but with newValue. Because the constructor applies the
        /// bounds, newValue is clamped into range. readOptionFromMSR is always passed as false.
        /// </summary>
        internal OptionSpeed Copy(SpeedValue newValue)
        {
            return new OptionSpeed(OptionNumber, OptionName, OptionInfo, OptionalUnitString, OptionCategory, Hierarchy, newValue, MinValue, MaxValue, DependingOptions, MSROptionToSet, false);
        }

        /// <summary>
        /// The display text uses the current unit and takes its number of decimals from
        /// DecimalsSpeed on the OptionsManagement instance, followed by a space and the current
        /// unit's string.
        /// </summary>
        public override string ValueToString()
        {
            return MySpeedValue.GetValueStringForCurrentUnit(MCU_VI.Logic.Service.OptionsManagement.GetInstance.DecimalsSpeed) + " " + SpeedValue.GetCurrentUnitString();
        }

        /// <summary>
        /// Writes one Option element whose Type attribute holds the full runtime type name and
        /// whose Number attribute holds the enum's integer value. The min and max attributes and
        /// the element text are all written in m/s with format N6 in SerializeCulture, so saved
        /// files do not depend on the display unit. For example, 2.5 m/s is written as 2.500000
        /// when that culture uses a period as its decimal separator.
        /// </summary>
        internal override void Serialize(XmlWriter wr)
        {
            wr.WriteStartElement("Option");
            wr.WriteAttributeString("Type", GetType().ToString());
            wr.WriteAttributeString("Number", ((int)OptionNumber).ToString());
            wr.WriteAttributeString("min", MinValue.GetValue(SpeedValue.UnitType.ms).ToString("N6", SerializeCulture));
            wr.WriteAttributeString("max", MaxValue.GetValue(SpeedValue.UnitType.ms).ToString("N6", SerializeCulture));

            // always as ms as unit

            wr.WriteValue(Value.GetValue(SpeedValue.UnitType.ms).ToString("N6", SerializeCulture));
            wr.WriteEndElement();
        }

        /// <summary>
        /// Parses the min and max attributes and the element text with SerializeCulture, rounds
        /// each to six decimals and wraps it as a SpeedValue in m/s. This mirrors Serialize's
        /// format. If the min or max attribute is absent, the indexer gives null and reading Value
        /// throws. Text that does not parse makes double.Parse throw.
        /// </summary>
        internal static void DeSerialize(XmlNode node, out SpeedValue speed, out SpeedValue minSpeed, out SpeedValue maxSpeed)
        {
            minSpeed = new SpeedValue(Math.Round(double.Parse(node.Attributes["min"].Value, SerializeCulture), 6), SpeedValue.UnitType.ms);
            maxSpeed = new SpeedValue(Math.Round(double.Parse(node.Attributes["max"].Value, SerializeCulture), 6), SpeedValue.UnitType.ms);
            speed = new SpeedValue(Math.Round(double.Parse(node.InnerText, SerializeCulture), 6), SpeedValue.UnitType.ms);
        }
    }
}
