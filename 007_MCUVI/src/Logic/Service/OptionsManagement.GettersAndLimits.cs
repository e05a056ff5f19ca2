/*
 * Reads typed option values and derives machine limits, device type and service data for the one
 * shared OptionsManagement instance. GetOption looks an option up in the free, owner and
 * manufacturer tables, in that order, and checks its exact runtime type. The typed getters and
 * most limit properties go through GetOption, while the cool-down and maximum-elevation properties
 * index the owner table directly. Speed limits combine several speed options by taking minima, and
 * RunningDirectionIsForward decides whether the forward or the reverse limit is zero.
 * Service-interval and elevation code branches on the runtime type of the active MSRInterface, and
 * ActSerialPorts_157 rebuilds the serial-port choices from the ports present now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.NFC;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.Control.Treadmill;
using MCU_VI.Logic.Control.Treadmill.HighPerformance;
using MCU_VI.Logic.Service.Update;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.HeartRate.BLED112;
using System.Windows;
using System.Threading.Tasks;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// This class has the logic for reading the options from the remote service.
    /// Do not handle the options values by yourself. Just use OptionManagement instance and functions.
    /// </summary>
    public partial class OptionsManagement
    {
        /// <summary>
        /// Returns the first match for op from OptionsFree, then OptionsOwner, then
        /// OptionsManufacturer, so a key present in several tables resolves to the earliest one.
        /// The type check compares GetType() for equality, so a subclass of expectedOptionType is
        /// rejected, and passing null skips the check. An op found in no table throws an Exception
        /// without a message.
        /// </summary>
        public Option GetOption(AvailableOptions op, Type expectedOptionType)
        {
            // Only the initialization check is locked; the table reads below run outside the lock.
            // While IsInInitializationMethod is set the check passes even before
            // OptionsAreInitialized, so code running during initialization can read the options
            // already present.
            lock (this)
            {
                if (!OptionsAreInitialized && !IsInInitializationMethod)
                {
                    throw new Exception("Options must be initialized first!");
                }
            }

            if (OptionsFree.ContainsKey(op))
            {
                if (expectedOptionType != null && OptionsFree[op].GetType() != expectedOptionType)
                {
                    throw new Exception("Type exception while getting option: " + op.ToString());
                }
                return OptionsFree[op];
            }
            if (OptionsOwner.ContainsKey(op))
            {
                if (expectedOptionType != null && OptionsOwner[op].GetType() != expectedOptionType)
                {
                    throw new Exception("Type exception while getting option: " + op.ToString());
                }
                return OptionsOwner[op];
            }
            if (OptionsManufacturer.ContainsKey(op))
            {
                if (expectedOptionType != null && OptionsManufacturer[op].GetType() != expectedOptionType)
                {
                    throw new Exception("Type exception while getting option: " + op.ToString());
                }
                return OptionsManufacturer[op];
            }
            throw new Exception();
        }

        /// <summary>
        /// Each typed getter passes its own option class, so asking for the wrong kind of option
        /// throws the type exception from GetOption before the cast is reached.
        /// </summary>
        public bool GetOptionBoolValue(AvailableOptions op)
        {
            return ((OptionBool)GetOption(op, typeof(OptionBool))).Value;
        }

        public int GetOptionSelectionValue(AvailableOptions op)
        {
            return ((OptionSelection)GetOption(op, typeof(OptionSelection))).SelectedIndex;
        }


        public SpeedValue GetOptionSpeedValue(AvailableOptions op)
        {
            return ((OptionSpeed)GetOption(op, typeof(OptionSpeed))).Value;
        }

        /// <summary>
        /// Unlike GetOption, this throws even while IsInInitializationMethod is set, so it only
        /// works after initialization has finished. It returns true when op is in any of the three
        /// tables and does not check the option's type.
        /// </summary>
        public bool IsOptionDefined(AvailableOptions op)
        {
            lock (this)
            {
                if (!OptionsAreInitialized)
                {
                    throw new Exception("Options must be initialized first!");
                }
            }
            if (OptionsFree.ContainsKey(op))
            {
                return true;
            }
            if (OptionsOwner.ContainsKey(op))
            {
                return true;
            }
            if (OptionsManufacturer.ContainsKey(op))
            {
                return true;
            }
            return false;
        }

        public int GetIntOptionValue(AvailableOptions op)
        {
            return ((OptionInt)GetOption(op, typeof(OptionInt))).Value;
        }

        public static OptionsManagement GetInstance
        {
            get
            {
                // The instance is created lazily on first access; the null check and the
                // assignment both sit inside the lock, so concurrent first calls cannot create two
                // instances.
                lock (LockGetInstance)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new OptionsManagement();
                    }
                }
                return TheInstance;
            }
        }

        public class ShutdownEventArgs : EventArgs
        {
            public bool Restart;

            public ShutdownEventArgs(bool restart)
            {
                Restart = restart;
            }
        }



        /// <summary>
        /// Both bounds are inclusive. Because MinSpeed is 0 km/h in forward direction and MaxSpeed
        /// is 0 km/h in reverse, the accepted range is either zero up to the forward limit or the
        /// reverse limit up to zero; with a forward limit of 16 km/h, 16 km/h is accepted and -1
        /// km/h is not.
        /// </summary>
        public bool IsSpeedInAllowedRange(SpeedValue speed)
        {
            if (speed > MaxSpeed)
            {
                return false;
            }
            if (speed < MinSpeed)
            {
                return false;
            }
            return true;
        }



        public SpeedValue MaxSpeed_wo_Cardio
        {
            get
            {
                // Same as MaxSpeed except that GetMaxSpeedAnyDirection gets withCardio false, so a
                // running heart-rate step's own speed ceiling is left out.
                if (RunningDirectionIsForward)
                {
                    return GetMaxSpeedAnyDirection(false);
                }
                else
                {
                    return new SpeedValue(0.0, SpeedValue.UnitType.kmh);
                }
            }
        }
        /// <summary>
        /// only value from 0.0 kmh to positive values here
        /// use MinSpeed for negative speed Value
        /// </summary>
        public SpeedValue MaxSpeed
        {
            get
            {
                // In reverse direction the forward limit is zero, so any positive speed fails
                // IsSpeedInAllowedRange.
                if (RunningDirectionIsForward)
                {
                    return GetMaxSpeedAnyDirection();
                }
                else
                {
                    return new SpeedValue(0.0, SpeedValue.UnitType.kmh);
                }
            }
        }
        /// <summary>
        /// only value from 0.0 kmh to positive values here
        /// use MinSpeedWithPerturbationLimit for negative speed Value
        /// </summary>
        public SpeedValue MaxSpeedWithPerturbationLimit
        {
            get
            {
                if (RunningDirectionIsForward)
                {
                    // The nested comparisons return the smallest of RM_MaxSpeed_142,
                    // RM_MaxSpeed_244 and RM_MaxSpeedPerturbation_155; for example 20, 18 and 12
                    // km/h give 12 km/h. Unlike GetMaxSpeedAnyDirection, RM_MaxFUSpeed_144 and
                    // heart-rate steps are not considered, and the perturbation value is included
                    // whether or not perturbation is enabled.
                    SpeedValue valuereverse = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed)))).Value;
                    SpeedValue valueMRC = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeed_244, typeof(OptionSpeed)))).Value;
                    SpeedValue valuePerturbation = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeedPerturbation_155, typeof(OptionSpeed)))).Value;
                    if (valuereverse < valueMRC)
                    {
                        if (valuereverse < valuePerturbation)
                        {
                            return valuereverse;
                        }
                        else
                        {
                            return valuePerturbation;
                        }
                    }
                    else
                    {
                        if (valueMRC < valuePerturbation)
                        {
                            return valueMRC;
                        }
                        else
                        {
                            return valuePerturbation;
                        }
                    }
                }
                else
                {
                    return new SpeedValue(0.0, SpeedValue.UnitType.kmh);
                }
            }
        }

        public AccelerationValue MaxAcceleration
        {
            get
            {
                // The smaller of the two integer options is returned, and both branches tag it
                // with the Level unit; for example 3 and 5 give level 3.
                int valueLevel = ((OptionInt)GetOption(AvailableOptions.RM_MaxAccelerationLevel_246, typeof(OptionInt))).Value;
                int valuePercent = ((OptionInt)GetOption(AvailableOptions.RM_MaxAcceleration_143, typeof(OptionInt))).Value;
                if (valueLevel < valuePercent)
                {
                    return new AccelerationValue(valueLevel, AccelerationValue.AccelerationUnitEnum.Level);
                }
                return new AccelerationValue(valuePercent, AccelerationValue.AccelerationUnitEnum.Level);
            }
        }

        public int DecimalsSpeed
        {
            get
            {
                return ((OptionInt)GetOption(AvailableOptions.RM_DecimaldigitsSpeed_306, typeof(OptionInt))).Value;
            }
        }

        public int DecimalsTorquePowerBicycle
        {
            get
            {
                // Fixed at one decimal; no option is read.
                return 1;
            }
        }

        public static DeviceTypeEnum DeviceType
        {
            get
            {
                // Option values 0 and 3 both map to Treadmill, 1 to Bicycle and 2 to Ladder, and
                // any other value throws. GetInstance is used here, so reading this property
                // creates the instance if none exists, and GetDeviceTypeOption may be called up to
                // four times per read.
                if ((GetInstance.GetDeviceTypeOption() == 0) || (GetInstance.GetDeviceTypeOption() == 3))
                {
                    return DeviceTypeEnum.Treadmill;
                }
                if ((GetInstance.GetDeviceTypeOption() == 1))
                {
                    return DeviceTypeEnum.Bicycle;
                }
                if (GetInstance.GetDeviceTypeOption() == 2)
                {
                    return DeviceTypeEnum.Ladder;
                }
                throw new Exception("unknown device type:");
            }
        }


        public static bool IsBicycleErgometer
        {
            get
            {
                // TheInstance is checked directly instead of through GetInstance, so no instance
                // is created; without one the answer is false.
                if (TheInstance == null)
                {
                    return false;
                }
                return GetInstance.GetDeviceTypeOption() == 1;
            }
        }

        public static bool IsTreadmill
        {
            get
            {
                // Without an instance this reports true and creates none; values 0 and 3 count as
                // treadmill, matching DeviceType.
                if (TheInstance == null)
                {
                    return true;
                }
                return (GetInstance.GetDeviceTypeOption() == 0) || (GetInstance.GetDeviceTypeOption() == 3);
            }
        }

        public static bool IsLadderErgometer
        {
            get
            {
                if (TheInstance == null)
                {
                    return true;
                }
                return GetInstance.GetDeviceTypeOption() == 2;
            }
        }

        /// <summary>
        /// return true if the PC6connection Option is defined and true
        /// </summary>
        public bool PC6ConnectionIsLTDevice
        {
            get
            {
                // The value comes through GetOption, so an option missing from all three tables
                // throws rather than yielding false.
                return ((OptionBool)GetOption(AvailableOptions.Basic_ParaControl_IsLT_156, typeof(OptionBool))).Value;
            }
        }

        public int DecimalsElevation
        {
            get
            {
                return ((OptionInt)GetOption(AvailableOptions.RM_DecimaldigitsElevation_308, typeof(OptionInt))).Value;
            }
        }

        /// <summary>
        /// Use this function to reset the service intervalls
        /// </summary>
        /// <param name="oil">True to reset the oil intervall</param>
        /// <param name="serviceTime">True to reset the service(?) intervall</param>
        public bool ResetServiceintervalls(bool oil, bool serviceTime)
        {
            #region old code with new msr
            // The branches are tried in order (MCU5, simulation, remote variants) and each
            // returns, so only one of them runs and only other MSR implementations reach the
            // generic call at the end.
            if (MSRInterface.GetInstance is MSRMCU5)
            {
                uint stateOut = 0;
                uint param = 0;
                // The two flags set separate bits, so oil and serviceTime both true give
                // 0x00300000 and both false give 0. No try/catch guards this branch, so an
                // exception from ResetSystemErrors reaches the caller.
                param += (uint)(oil ? 0x00100000 : 0);
                param += (uint)(serviceTime ? 0x00200000 : 0);
                MSRInterface.GetInstance.ResetSystemErrors(param, out stateOut);
                // The result is false when the state reported back equals the requested bits and
                // true otherwise; with both flags false, param is 0 and a returned state of 0
                // gives false.
                if (stateOut == param)
                {
                    return false;
                }

                return true;
            }
            #endregion

            // incase of MSRSim we delete them directly
            if (MSRInterface.GetInstance is MSRSimulation)
            {
                // For the simulation the matching service notes are cleared in ErrorManagement
                // directly, and the result is true whatever the flags.
                if (oil)
                {
                    ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.S101_Service_OilInterval);
                }
                if (serviceTime)
                {
                    ErrorManagement.GetInstance.ResetErrorOrServiceNote(ErrorManagement.RunningMachineError.S102_Service_Interval);
                }
                return true;
            }

            // Either an RMRemote MSR or a BERemoteControl control sends the request through
            // RMRemote.GetInstance and passes its result back.
            if ((MSRInterface.GetInstance is RMRemote) || (RMControl.GetInstance is BERemoteControl))
            {
                return RMRemote.GetInstance.ResetServiceintervalls(oil, serviceTime);
            }

            uint Param = 0;
            // This path uses different bit positions from the MCU5 branch: both flags give
            // 0x000300. A failing call is logged with both flags and turns into false; the state
            // written to trash is not examined.
            Param += (uint)(oil ? 0x000100 : 0);
            Param += (uint)(serviceTime ? 0x000200 : 0);
            try
            {
                uint trash;
                MSRInterface.GetInstance.ResetSystemErrors(Param, out trash);
            }
            catch (Exception)
            {
                Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Error reseting oil or/and service: " +
                    oil + serviceTime);
                return false;
            }
            return true;
        }

        public UInt32 KmSinceLastOilService
        {
            get
            {
                string Value;
                MSRInterface.GetInstance.GetMSROption("OilMeter", out Value, true);
                // An empty reply yields UInt32.MaxValue. Otherwise the text is parsed as an
                // unsigned integer and divided by 1000, and the cast cuts off the fraction:
                // "12345" gives 12. Non-numeric text makes UInt32.Parse throw.
                if (Value == "")
                {
                    return UInt32.MaxValue;
                }
                return (UInt32)(UInt32.Parse(Value) / 1000.0);
            }
        }

        public double getDaysLeftofServiceIntervall()
        {
            string Value1;
            MSRInterface.GetInstance.GetMSROption("ServiceInterval", out Value1, true);
            string Value2;
            MSRInterface.GetInstance.GetMSROption("ServiceTime", out Value2, true);
            // Either reply empty yields Double.MinValue. Otherwise the result is ServiceInterval
            // minus ServiceTime as whole numbers, for example "365" and "100" give 265, and it
            // turns negative once ServiceTime exceeds ServiceInterval.
            if ((Value1 == "") || (Value2 == ""))
            {
                return Double.MinValue;
            }
            return Int32.Parse(Value1) - Int32.Parse(Value2);
        }

        /// <summary>
        /// Rebuilds the choices of Basic_SerialPort_MCU5_157 from the serial ports present now,
        /// replaces the option's whole AvailableValues dictionary and then sets SelectedIndex. The
        /// previous choice stays selected when an entry with the same English text still exists;
        /// otherwise index 0 is selected, even when the new list is empty.
        /// </summary>
        internal void ActSerialPorts_157()
        {
            // find out which port is selectet by the user
            int SelectedIndex = ((OptionSelection)GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection))).SelectedIndex;
            // The previous choice is remembered by its English text, not its index, because
            // indexes can shift when the list is rebuilt. If the selected index has no entry, Key
            // stays empty and no rebuilt entry matches it.
            string Key = "";
            if (((OptionSelection)GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection))).AvailableValues.ContainsKey(SelectedIndex))
            {
                Key = ((OptionSelection)GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection))).AvailableValues[SelectedIndex][DisplayOptionsManagement.Language.en];
            }


            int Default = -1;         // we need an index and not a string to write it into the new dictionary
            Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> PossibleValues = new Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>>();
            // Keys are handed out 0, 1, 2 and so on in insertion order, so Count - 1 right after
            // each Add is the key of the entry just added.
            int PossibleValuesIndexCounter = 0;
            // find all serial ports:
            List<string> PortList = new List<string>(System.IO.Ports.SerialPort.GetPortNames().ToList());
            // The ports held by the TWN4 reader and the two BLED112 instances are fetched up front
            // so the loop can leave them out; any of them may be null, and then nothing is
            // excluded for it.
            string TWNPort = TWN4Basic.GetTWNPortName(0);
            System.IO.Ports.SerialPort NFCPort = BLED112_API.GetPort(BLED112_API.InstanceType.Sensor);
            System.IO.Ports.SerialPort FTMSPort = BLED112_API.GetPort(BLED112_API.InstanceType.FTMSMaster);

            // On IsUT devices that are not IsNUC1, two internal X900 entries come first, at keys 0
            // and 1, ahead of every physical port.
            if ((MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsUT) && (!OptionsManagement.GetInstance.IsNUC1))  // for the lower ones
            {
                // support for X900
                Dictionary<DisplayOptionsManagement.Language, string> X900Language = new Dictionary<DisplayOptionsManagement.Language, string>();
                foreach (DisplayOptionsManagement.Language lang in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
                {
                    // Every language gets the same text, since port names are not translated; only
                    // the English text is compared with Key.
                    X900Language.Add(lang, ProtocolManagement.InternalX900 + " 9600");
                }
                PossibleValues.Add(PossibleValuesIndexCounter++, X900Language);
                if (X900Language[DisplayOptionsManagement.Language.en] == Key)
                {
                    Default = PossibleValues.Count - 1;
                }
                X900Language = new Dictionary<DisplayOptionsManagement.Language, string>();
                foreach (DisplayOptionsManagement.Language lang in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
                {
                    X900Language.Add(lang, ProtocolManagement.InternalX900 + " " + 115200.ToString());
                }
                PossibleValues.Add(PossibleValuesIndexCounter++, X900Language);
                if (X900Language[DisplayOptionsManagement.Language.en] == Key)
                {
                    Default = PossibleValues.Count - 1;
                }
            }




            // Each remaining port yields two entries, one with 9600 and one with 115200 appended.
            // Example: ports COM1 and COM3, the TWN4 reader on COM3 and no X900 entries give "COM1
            // 9600" at key 0 and "COM1 115200" at key 1, and a previous Key of "COM1 115200"
            // selects 1.
            foreach (string item in PortList)
            {
                if ((TWNPort == null) || (!item.Equals(TWNPort)))    // we prevent the listing of TWN4 here, because main needs it for the NFC Interface
                {
                    if ((NFCPort != null) && (item.Equals(NFCPort.PortName)))
                    {
                        continue;
                    }
                    if ((FTMSPort != null) && (item.Equals(FTMSPort.PortName)))
                    {
                        continue;
                    }
                    Dictionary<DisplayOptionsManagement.Language, string> Language_9600 = new Dictionary<DisplayOptionsManagement.Language, string>();
                    foreach (DisplayOptionsManagement.Language lang in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
                    {
                        Language_9600.Add(lang, item + " 9600");
                    }
                    PossibleValues.Add(PossibleValuesIndexCounter++, Language_9600);
                    if (Language_9600[DisplayOptionsManagement.Language.en] == Key)
                    {
                        Default = PossibleValues.Count - 1;
                    }
                    Language_9600 = new Dictionary<DisplayOptionsManagement.Language, string>();
                    foreach (DisplayOptionsManagement.Language lang in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
                    {
                        Language_9600.Add(lang, item + " " + 115200.ToString());
                    }
                    PossibleValues.Add(PossibleValuesIndexCounter++, Language_9600);
                    if (Language_9600[DisplayOptionsManagement.Language.en] == Key)
                    {
                        Default = PossibleValues.Count - 1;
                    }
                }
            }

            // write the current Serial Ports in the options and then set the default one to the selected one
            ((OptionSelection)GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection))).AvailableValues = PossibleValues;
            ((OptionSelection)GetOption(OptionsManagement.AvailableOptions.Basic_SerialPort_MCU5_157, typeof(OptionSelection))).SelectedIndex = ((Default != -1) ? Default : 0);
        }



        public SpeedValue CoolDownSpeed
        {
            get
            {
                // The owner table is indexed directly instead of through GetOption, so there is no
                // initialization check; a missing key throws KeyNotFoundException and a different
                // option class throws InvalidCastException.
                return ((OptionSpeed)OptionsOwner[OptionsManagement.AvailableOptions.RM_CoolDownSpeed_303]).Value;
            }
        }

        public PowerValue BECoolDownPower
        {
            get
            {
                // Same direct owner-table read; the stored double is wrapped in a new PowerValue.
                return new PowerValue(((OptionDouble)OptionsOwner[OptionsManagement.AvailableOptions.BE_CooldownPower_253]).Value);
            }
        }

        public int CoolDownInterval
        {
            get
            {
                // Same direct owner-table read, returning the time option's integer value.
                return ((OptionTime)OptionsOwner[OptionsManagement.AvailableOptions.RM_CoolDownInterval_302]).Value;
            }
        }

        /// <summary>
        /// Maximum negative speed Value
        /// For usage with treadmills please check the treadmill direction changes
        /// </summary>
        public SpeedValue MinSpeed
        {
            get
            {
                // In forward direction no negative speed is allowed, so the lower bound is 0 km/h;
                // reverse limits come from GetMinSpeedAnyDirection.
                if (RunningDirectionIsForward == true)
                {
                    return new SpeedValue(0.0, SpeedValue.UnitType.kmh); ;
                }
                return GetMinSpeedAnyDirection();
            }
        }

        /// <summary>
        /// Returns the smallest forward limit that applies. The base is the smaller of
        /// RM_MaxSpeed_142 and RM_MaxSpeed_244, capped by RM_MaxFUSpeed_144; 20, 18 and 16 km/h
        /// give 16 km/h. While a profile runs with withCardio true, a heart-rate step outside
        /// cool-down also caps by its MaxSpeedValue. Otherwise a perturbation profile on a
        /// non-bicycle device, or enabled perturbation, adds RM_MaxSpeedPerturbation_155 to the
        /// minimum.
        /// </summary>
        internal SpeedValue GetMaxSpeedAnyDirection(bool withCardio = true)
        {
            SpeedValue value1 = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed)))).Value;
            SpeedValue value2 = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeed_244, typeof(OptionSpeed)))).Value;
            SpeedValue value3 = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxFUSpeed_144, typeof(OptionSpeed)))).Value;
            if (RMControl.GetInstance.CurrentProfileState != ProfileState.Stopped)
            {
                BasicProfileStep currentStep = RMControl.GetInstance.CurrentProfileStep;
                if (withCardio && currentStep != null)
                {
                    if ((currentStep is RMProfileStepHeartRate) && (!RMControl.GetInstance.IsInCoolDown))
                    {
                        // Takes the smallest of RM_MaxSpeed_142, RM_MaxSpeed_244 and the step's
                        // MaxSpeedValue, then caps it by RM_MaxFUSpeed_144; with 20, 18, 10 and 16
                        // km/h this returns 10 km/h.
                        SpeedValue hrValue = value1 < value2 ? (value1 < ((RMProfileStepHeartRate)currentStep).MaxSpeedValue ? value1 : ((RMProfileStepHeartRate)currentStep).MaxSpeedValue) :
                                            (value2 < ((RMProfileStepHeartRate)currentStep).MaxSpeedValue ? value2 : ((RMProfileStepHeartRate)currentStep).MaxSpeedValue);
                        return hrValue > value3 ? value3 : hrValue;
                    }
                }
            }

            // The heart-rate case has already returned by this point, so a running heart-rate step
            // takes precedence over the perturbation cap.
            if (((BasicControl.GetInstance.CurrentProfile != null) && (IsBicycleErgometer == false) &&
                    (RMControl.GetInstance.CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation))
                || (Perturbation.Instance.IsPerturbationEnabled == true))
            {
                SpeedValue valuePertubation = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeedPerturbation_155, typeof(OptionSpeed)))).Value;
                SpeedValue resultspeed2 = value1 < value2 ? (value1 < valuePertubation ? value1 : valuePertubation) : (value2 < valuePertubation ? value2 : valuePertubation);
                return resultspeed2 > value3 ? value3 : resultspeed2;
            }
            SpeedValue resultspeed = value1 < value2 ? value1 : value2;
            return resultspeed > value3 ? value3 : resultspeed;
        }

        internal SpeedValue GetMinSpeedAnyDirection()
        {
            // With RM_LockRunningDirectionChange_150 set, reverse running is locked and the
            // reverse limit is 0 km/h.
            if (GetOptionBoolValue(AvailableOptions.RM_LockRunningDirectionChange_150) == true)
            {
                return new SpeedValue(0.0, SpeedValue.UnitType.kmh);
            }
            SpeedValue minSpeed = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeedReverse_140, typeof(OptionSpeed)))).Value.Copy();

            SpeedValue speedAbsolute = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeed_142, typeof(OptionSpeed)))).Value;
            SpeedValue speedAbsolute244 = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeed_244, typeof(OptionSpeed)))).Value;
            SpeedValue speedHr = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxFUSpeed_144, typeof(OptionSpeed)))).Value;

            // The forward limits are negated in m/s so they compare with the reverse limit, and
            // Math.Max picks the candidate nearest zero, the tightest one. Example:
            // RM_MaxSpeedReverse_140 at -2 m/s and the other three at 5, 3 and 4 m/s give -2, -5,
            // -3 and -4, so -2 m/s. RM_MaxSpeedReverse_140 is used with its own sign.
            double speedAbsoluteSpeed = speedAbsolute.GetValue(SpeedValue.UnitType.ms) * (-1.0);
            double speedAbsolute244Speed = speedAbsolute244.GetValue(SpeedValue.UnitType.ms) * (-1.0);
            double speedHrSpeed = speedHr.GetValue(SpeedValue.UnitType.ms) * (-1.0);


            minSpeed = new SpeedValue(Math.Max(Math.Max(Math.Max(minSpeed.GetValue(SpeedValue.UnitType.ms), speedAbsoluteSpeed), speedAbsolute244Speed), speedHrSpeed), SpeedValue.UnitType.ms);

            if (Perturbation.Instance.IsPerturbationEnabled == true)
            {
                SpeedValue valuePertubation = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeedPerturbation_155, typeof(OptionSpeed)))).Value.Copy();
                // The perturbation limit is forced negative and wins only when it is closer to
                // zero; with -2 m/s from above and 1.5 m/s stored, -1.5 m/s is returned.
                if (valuePertubation.Value > 0)
                {
                    valuePertubation.SetValue(valuePertubation.Value * -1);
                }
                if (valuePertubation > minSpeed)
                {
                    return valuePertubation;
                }
                return minSpeed;
            }

            return minSpeed;
        }

        /// <summary>
        /// only value from 0.0 kmh to negative values here
        /// use MaxSpeedWithPerturbationLimit for positive speed Value
        /// </summary>
        public SpeedValue MinSpeedWithPerturbationLimit
        {
            get
            {
                if (RunningDirectionIsForward == true)
                {
                    return new SpeedValue(0.0, SpeedValue.UnitType.kmh); ;
                }
                // Only RM_MaxSpeedReverse_140 and the negated perturbation limit are compared;
                // unlike GetMinSpeedAnyDirection, the forward limits and
                // RM_LockRunningDirectionChange_150 are not considered.
                SpeedValue minSpeed = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeedReverse_140, typeof(OptionSpeed)))).Value.Copy();
                SpeedValue valuePertubation = ((OptionSpeed)(GetOption(AvailableOptions.RM_MaxSpeedPerturbation_155, typeof(OptionSpeed)))).Value.Copy();
                if (valuePertubation.Value > 0)
                {
                    valuePertubation.SetValue(valuePertubation.Value * -1);
                }
                if (valuePertubation > minSpeed)
                {
                    return valuePertubation;
                }
                return minSpeed;
            }
        }

        public ElevationValue MaxElevation
        {
            get
            {
                // Same direct owner-table read as the cool-down properties, with the same
                // exceptions on a missing key or other option class.
                return ((OptionElevation)OptionsOwner[OptionsManagement.AvailableOptions.RM_MaxElevation_222]).Value;
            }
        }

        public PowerValue MaxPower
        {
            get
            {
                return this.MyMaxPower;
            }
        }

        public double MaxTorque
        {
            get
            {
                return this.MyMaxTorque;
            }
        }

        public ElevationValue MinElevation
        {
            get
            {
                // The selected index of RM_ElevatorType_123 is cast to ElevationSystemEnum, and
                // ElevationSystem returns that system's lower bound, given back in percent.
                double minElevation = ElevationSystem.Instance.GetMinElevation((ElevationSystem.ElevationSystemEnum)((OptionSelection)(GetOption(AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection)))).SelectedIndex);
                return new ElevationValue(minElevation, ElevationValue.ElevationUnitEnum.Percent);
            }
        }

        /// <summary>
        /// Keeps the elevation options and the MSR in step: on a normal start values flow from the
        /// MSR into the options, and on the first start after the update to the new MSR they flow
        /// from the options to the MSR. Two separate try blocks swallow every exception, so a
        /// failure in the elevator-type step does not stop the range step and neither reaches the
        /// caller.
        /// </summary>
        private async Task SyncElevationOptionsAsync()
        {
            OptionsManagement TheIns = OptionsManagement.GetInstance;

            try
            {
                #region for elevation related option
                if (Update.Update.FirstAppStartAfterUpdateToNewMSR == false)      // normal start
                {
                    string result;
                    MSRInterface.GetInstance.GetMSROption("ElevationSystemType", out result, true);
                    // An empty reply leaves the stored selection as it was; non-numeric text
                    // throws in int.Parse and is swallowed below.
                    if (result != "")
                    {
                        ((OptionSelection)TheIns.GetOption(AvailableOptions.RM_ElevatorType_123, typeof(OptionSelection))).SelectedIndex = int.Parse(result);
                    }
                }
                else
                {
                    // An MSRInterface instance is written through DoSetMSROption; any other
                    // implementation goes through SetMSROption.
                    if (MSRInterface.GetInstance is MSRInterface)
                    {
                        ((MSRInterface)MSRInterface.GetInstance).DoSetMSROption("ElevationSystemType", (TheIns.GetOptionSelectionValue(AvailableOptions.RM_ElevatorType_123)).ToString());
                    }
                    else
                    {
                        MSRInterface.GetInstance.SetMSROption("ElevationSystemType", (TheIns.GetOptionSelectionValue(AvailableOptions.RM_ElevatorType_123)).ToString());
                    }
                }
                #endregion
            }
            catch (Exception)
            {

            }

            try
            {

                // For elevator type 16, or an MCU5 whose Basic_MCU5_Connection_IsBeast_175 is
                // non-zero, the range is fixed at -4 % to 25 % and the MSR is not asked.
                if (((TheIns.GetOptionSelectionValue(AvailableOptions.RM_ElevatorType_123) == 16) ||
                    ((MSRInterface.GetInstance is MSRMCU5) && (TheIns.GetOptionSelectionValue(AvailableOptions.Basic_MCU5_Connection_IsBeast_175) != 0))))         // ergo4
                {
                    ((OptionElevation)TheIns.GetOption(AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).MaxValue = new ElevationValue(25, ElevationValue.ElevationUnitEnum.Percent);
                    ((OptionElevation)TheIns.GetOption(AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).MinValue = new ElevationValue(-4, ElevationValue.ElevationUnitEnum.Percent);
                }
                else
                {
                    string valuemin;
                    MSRInterface.GetInstance.GetMSROption("ElevationMin", out valuemin, false);
                    string valuemax;
                    MSRInterface.GetInstance.GetMSROption("ElevationMax", out valuemax, false);
                    // Both bounds are set only when both replies are non-empty. Commas become dots
                    // and the text is parsed with Option.SerializeCulture, so "12,5" and "12.5"
                    // both give 12.5 %.
                    if ((valuemin != "") && (valuemax != ""))
                    {
                        ((OptionElevation)TheIns.GetOption(AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).MaxValue = new ElevationValue(double.Parse(valuemax.Replace(",", "."), Option.SerializeCulture), ElevationValue.ElevationUnitEnum.Percent);
                        ((OptionElevation)TheIns.GetOption(AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).MinValue = new ElevationValue(double.Parse(valuemin.Replace(",", "."), Option.SerializeCulture), ElevationValue.ElevationUnitEnum.Percent);
                    }
                    // On a normal start the MSR's user maximum is read into the option's Value;
                    // after the update the option's Value is written to the MSR in percent with
                    // four decimals, formatted with GuiHelper.ifo.
                    if (Update.Update.FirstAppStartAfterUpdateToNewMSR == false)      // normal start
                    {
                        if (OptionsManagement.GetInstance.GetOptionSelectionValue(AvailableOptions.RM_ElevatorType_123) != 16)   // ByPass 
                        {
                            string value;
                            MSRInterface.GetInstance.GetMSROption("ElevationUserMax", out value, true);
                            if ((valuemin != "") && (valuemax != ""))
                            {
                                ((OptionElevation)TheIns.GetOption(AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).Value = new ElevationValue(double.Parse(value.Replace(",", "."), Option.SerializeCulture), ElevationValue.ElevationUnitEnum.Percent);
                            }
                        }
                    }
                    else
                    {
                        if (OptionsManagement.GetInstance.GetOptionSelectionValue(AvailableOptions.RM_ElevatorType_123) != 16)   // ByPass
                        {
                            MSRInterface.GetInstance.SetMSROption("ElevationUserMax", ((OptionElevation)TheIns.GetOption(AvailableOptions.RM_MaxElevation_222, typeof(OptionElevation))).Value.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString("N4", GuiHelper.ifo));
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void GetImageVersion(ref string result)
        {
            // The version is handed back through the ref parameter, not a return value.
            result = ImageVersion;
        }

        private void GetTreadmillImageVersion(ref string result)
        {
            // Reports TreadmillImageVersionIfPC6 when IsParaControl(true) holds and ImageVersion
            // otherwise, again through the ref parameter.
            if (IsParaControl(true))
            {
                result = TreadmillImageVersionIfPC6;
            }
            else
            {
                result = ImageVersion;
            }
        }
    }
}
