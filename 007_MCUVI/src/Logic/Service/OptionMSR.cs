/*
 * Exposes a fixed set of controller-backed settings (operating-time, elevation-time and distance
 * counters, DIP switches, display brightness and the system clock) as Option objects, and refuses
 * any other option number in the constructor. Reads go through Value, ValueToString and
 * OptionalUnitString, which share a 15-second cache held in LatestValue and LatestValueTimeStamp.
 * A cached zero is never served, so it is always re-read from the controller. SetValue writes to
 * the MSRInterface or MSRMini singleton, refreshes or clears that cache, and raises the
 * value-changed event. Fake options bypass the controller and cache entirely and just hold
 * FakeValue.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Service.Update;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using static MCU_VI.Logic.Control.MSRInterface;
using static MCU_VI.Logic.Service.Option;

namespace MCU_VI.Logic.Service
{
    class OptionMSR : Option
    {
        /// <summary>
        /// When true, SetValue only stores into FakeValue, and Value and ValueToString return it
        /// without touching the controller or the cache. ValueToString calls FakeValue.ToString(),
        /// so a fake option needs a value set before it is shown.
        /// </summary>
        public bool IsFakeOption = false;
        public object FakeValue;
        public System.ValueType ObjectValueType;
        /// <summary>
        /// Last value read from or written to the controller: a uint for the time counters, a
        /// DistanceValue in meters for the distance, and a byte for brightness. It counts as fresh
        /// only while LatestValueTimeStamp is under cacheSeconds old and the value is non-zero.
        /// </summary>
        private object LatestValue;
        /// <summary>
        /// DateTime.MinValue makes the age check fail, so it marks the cache as empty. SetValue
        /// resets it to this value before writing.
        /// </summary>
        private DateTime LatestValueTimeStamp = DateTime.MinValue;
        /// <summary>
        /// Builds a new instance from the same descriptive data, with fakeOption and
        /// readOptionFirst passed as false. LatestValue and FakeValue are not carried over, so the
        /// copy starts with an empty cache and reads the controller on first access.
        /// </summary>
        public OptionMSR Copy()
        {
            return new OptionMSR(OptionNumber, OptionName, OptionInfo, OptionalUnitString, OptionCategory, Hierarchy, DependingOptions, MSROptionToSet,false,false);
        }
        /// <summary>
        /// Cache lifetime in seconds. For example, a value stamped at 10:00:00 is served at
        /// 10:00:10 (10 &lt; 15) but re-read at 10:00:20 (20 ≥ 15).
        /// </summary>
        private const int cacheSeconds = 15;

        public OptionMSR(OptionsManagement.AvailableOptions number, Dictionary<DisplayOptionsManagement.Language, string> names, Dictionary<DisplayOptionsManagement.Language, string> infos, string unitString, Option.Category optionCategory, Option.HierarchyEnum hierarchy, List<Option> dependingOptions = null, string msrOptionToSet = "", bool fakeOption = false, bool readOptionFirst = false) : base(number, names, infos, unitString, optionCategory, hierarchy, dependingOptions, msrOptionToSet, readOptionFirst)
        {
            // Stored before the switch so the flag is set even though the switch may throw for an
            // unsupported number.
            IsFakeOption = fakeOption;
            // Only the listed option numbers are accepted. Any other number throws, so every later
            // switch in the class can assume one of these values.
            switch (number)
            {
                case OptionsManagement.AvailableOptions.Basic_SystemTime_300:
                    // The system-time option has no stored value. This 1000 ms auto-reset timer
                    // raises the value-changed event every second so listeners re-read the current
                    // clock text. System.Timers.Timer raises Elapsed on a thread-pool thread, so
                    // handlers run off the UI thread.
                    System.Timers.Timer t = new System.Timers.Timer(1000);
                    t.Elapsed += (sender, e) =>
                    {
                        FireValueChangedEvent();
                    };
                    t.AutoReset = true;
                    t.Start();
                    break;
                case OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111:
                case OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110:
                case OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112:
                case OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114:
                case OptionsManagement.AvailableOptions.Basic_DipSwitch1_132:
                case OptionsManagement.AvailableOptions.Basic_DipSwitch2_133:
                case OptionsManagement.AvailableOptions.Basic_DipSwitch3_134:
                case OptionsManagement.AvailableOptions.Basic_MSR_DisplayBrightness_312:
                case OptionsManagement.AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612:
                    break;
                default:
                    throw new System.Exception("Optionnumber not suitable for MSR option: " + number.ToString());

            }
        }
        /// <summary>
        /// Reads an integer from a serialized option node. With isTime the text goes through
        /// TimeValueConverter.ConvertFromfile; otherwise Int32.Parse throws on non-numeric text or
        /// values outside the int range.
        /// </summary>
        static internal int DeSerialize(XmlNode node,bool isTime)
        {
            if (isTime)
            {
                return TimeValueConverter.ConvertFromfile(node.InnerText);
            }
            else
            {
                return Int32.Parse(node.InnerText);
            }
        }
        /// <summary>
        /// The file text is converted by NumericValueConverter and always taken as meters, whatever
        /// distance unit is currently displayed.
        /// </summary>
        static internal DistanceValue DeSerializeDistance(XmlNode node)
        {
            return new DistanceValue(NumericValueConverter.ConvertDistanceFromfile(node.InnerText), DistanceValue.DistanceUnitEnum.m);
        }

        /// <summary>
        /// The unit for the time counters depends on the counter value itself, so this getter may
        /// need a controller read. The distance unit follows the current display setting, and
        /// brightness is always "%". The setter ignores assignments, so the unit is always derived.
        /// </summary>
        internal override string  OptionalUnitString
        {
            get
            {
                switch (OptionNumber)
                {
                    case OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110:
                        uint r = 0;
                        try
                        {
                            // Uses the cached count only if it is younger than 15 s and non-zero.
                            // Otherwise it falls through to a live read into r.
                            if (DateTime.Now.Subtract(LatestValueTimeStamp).TotalSeconds < cacheSeconds && LatestValue != null && (UInt32)LatestValue != 0)
                            {
                                return TimeValueConverter.GetUnitStringForTime((uint)LatestValue);
                            }
                            MSRInterface.GetInstance.GetTotalRunTime(ref r);
                        }
                        catch
                        {
                            // A failed controller read, or a cast of a cached value that is not a
                            // uint, lands here. It raises error E153 once and yields an empty unit
                            // instead of propagating the exception.
                            ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                            return "";
                        }
                        return TimeValueConverter.GetUnitStringForTime(r);
                    case OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111:
                        // r is declared in the first case section and reused here. Switch sections
                        // share one scope, so it must be reset to 0 before each read.
                        r = 0;
                        try
                        {
                            if (DateTime.Now.Subtract(LatestValueTimeStamp).TotalSeconds < cacheSeconds && LatestValue != null && (UInt32)LatestValue != 0)
                            {
                                return TimeValueConverter.GetUnitStringForTime((uint)LatestValue);
                            }
                            MSRInterface.GetInstance.GetTotalUpTime(ref r);
                        }
                        catch
                        {
                            ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                            return "";
                        }
                        return TimeValueConverter.GetUnitStringForTime(r);
                    case OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112:
                        r = 0;
                        try
                        {
                            if (DateTime.Now.Subtract(LatestValueTimeStamp).TotalSeconds < cacheSeconds && LatestValue != null && (UInt32)LatestValue != 0)
                            {
                                return TimeValueConverter.GetUnitStringForTime((uint)LatestValue);
                            }
                            MSRInterface.GetInstance.GetTotalElevationTime(ref r);
                        }
                        catch
                        {
                            ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                            return "";
                        }
                        return TimeValueConverter.GetUnitStringForTime(r);
                    case OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114:
                        return DistanceValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
                    case OptionsManagement.AvailableOptions.Basic_MSR_DisplayBrightness_312:
                    case OptionsManagement.AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612:
                        return "%";
                    default:
                        return "";
                }
            }
            set 
			{
			}
        }
        /// <summary>
        /// Applies a new value for one option. With setMSR false only the local cache (and, for
        /// brightness, the no-change check) is updated, with no controller write. Option numbers
        /// without a case here, such as the DIP switches, throw.
        /// </summary>
        public void SetValue(Object value, bool setMSR)
        {
            if (IsFakeOption)
            {
                FakeValue = value;
                return;
            }
            // Clearing the stamp first means options that do not store a new LatestValue
            // (brightness, system time) are re-read from the controller on their next access
            // rather than served stale.
            LatestValueTimeStamp = DateTime.MinValue;
            // Collects the text for the LifeTime log entry. Only the counter cases fill it, and
            // only when setMSR is true.
            string setMSRLog = "";
            switch (OptionNumber)
            {
                case OptionsManagement.AvailableOptions.Basic_MSR_DisplayBrightness_312:
                    byte brightnessToSet;
                    // The current brightness is read before conversion so an unchanged value can
                    // return early, without logging or raising the value-changed event.
                    byte currentBrightness = MSRInterface.GetInstance.DisplayBrightness;

                    // Accepts int, byte or double. Doubles are truncated toward zero, e.g. 75.9
                    // becomes 75. Any other boxed type fails the final double cast.
                    if (value.GetType() == typeof(System.Int32))
                    {
                        brightnessToSet = (byte)(Int32)value;
                    }
                    else if (value.GetType() == typeof(System.Byte))
                    {
                        brightnessToSet = (byte)value;
                    }
                    else
                    {
                        brightnessToSet = (byte)(Double)value;
                    }

                    // An unchanged brightness returns here, so no event fires and nothing is
                    // logged, even when setMSR is true.
                    if (currentBrightness == brightnessToSet)
                        return;
                    if (setMSR)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set Option " + OptionNumber.ToString() + ": " + value.ToString());
                        MSRInterface.GetInstance.DisplayBrightness = brightnessToSet;
                    }
                    break;
                case OptionsManagement.AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612:
                    byte brightnessToSetPC6;
                    // The pc6 variant reads and writes brightness through MSRMini instead of
                    // MSRInterface, and it accepts only int or double input.
                    byte currentBrightnessPC6 = MSRMini.GetInstance.DisplayBrightness;

                    if (value.GetType() == typeof(System.Int32))
                    {
                        brightnessToSetPC6 = (byte)(Int32)value;
                    }
                    else
                    {
                        brightnessToSetPC6 = (byte)(Double)value;
                    }

                    if (currentBrightnessPC6 == brightnessToSetPC6)
                        return;


                    if (setMSR)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set Option " + OptionNumber.ToString() + ": " + value.ToString());
                        MSRMini.GetInstance.DisplayBrightness = brightnessToSetPC6;
                    }
                    break;
                case OptionsManagement.AvailableOptions.Basic_SystemTime_300:
                    DateTime dateTime = (DateTime)value;
                    // The value is converted to UTC before being split into fields. Both the
                    // operating-system clock (SetSystemTime takes UTC) and the controller
                    // therefore receive UTC components.
                    dateTime = dateTime.ToUniversalTime();
                    CommonFunctions.SYSTEMTIME systemTime = new CommonFunctions.SYSTEMTIME();
                    systemTime.wYear = (short)dateTime.Year;
                    systemTime.wMonth = (short)dateTime.Month;
                    systemTime.wDay = (short)dateTime.Day;
                    systemTime.wHour = (short)dateTime.Hour;
                    systemTime.wMinute = (short)dateTime.Minute;
                    systemTime.wSecond = (short)dateTime.Second;
                    if (setMSR == true)
                    {
                        Logger.Instance.Log(Logger.LogLevel.LongTerm, "Setting system time:" + dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        NativeMethods.SetSystemTime(ref systemTime);
                        // The controller receives single bytes, so the year is reduced to its last
                        // two digits by Year % 100.
                        MSRInterface.GetInstance.SetSystemDateTime((byte)(dateTime.Year % 100), (byte)dateTime.Month, (byte)dateTime.Day, (byte)dateTime.Hour, (byte)dateTime.Minute, (byte)dateTime.Second);
                    }
                    break;
                case OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111:
                    if (setMSR == true)
                    {
                        // Up time is logged before its type is checked. The other counters log
                        // inside each branch, with the same result.
                        setMSRLog += value.ToString();
                    }

                    if ((value.GetType() == typeof(System.Int32)))
                    {
                        // On an MSRMCU5 controller the counter is not written to the hardware, but
                        // it is still cached and logged. Later reads within 15 s therefore show
                        // the set value.
                        if (setMSR == true && !(MSRInterface.GetInstance is MSRMCU5))
                        {
                            MSRInterface.GetInstance.SetTotalUpTime((uint)(Int32)value);
                        }
                        // int and double inputs are both stored as uint so the cache checks
                        // elsewhere, which cast to uint, see one type. A double is truncated, e.g.
                        // 3600.7 becomes 3600.
                        LatestValue = (uint)(Int32)value;
                    }
                    else
                    {
                        if (setMSR == true && !(MSRInterface.GetInstance is MSRMCU5))
                        {
                            MSRInterface.GetInstance.SetTotalUpTime((uint)(double)value);
                        }
                        LatestValue = (uint)(Double)value;
                    }
                    LatestValueTimeStamp = DateTime.Now;
                    break;
                case OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114:
                    DistanceValue d;
                    // A plain double is taken as meters; anything else must be a DistanceValue, or
                    // the cast throws.
                    if (value is double)
                    {
                        d = new DistanceValue((double)value, DistanceValue.DistanceUnitEnum.m);
                    }
                    else
                    {
                        d = (DistanceValue)value;
                    }
                    if (setMSR == true)
                    {
                        setMSRLog += d.GetValueString(DistanceValue.DistanceUnitEnum.m, 2) + " m";
                        if (!(MSRInterface.GetInstance is MSRMCU5))
                        {
                            // The controller stores whole meters, so the distance in meters is
                            // truncated to uint, e.g. 1234.9 m is written as 1234.
                            MSRInterface.GetInstance.SetTotalDistance((uint)d.GetValue(DistanceValue.DistanceUnitEnum.m));
                        }
                    }
                    LatestValue = d;
                    LatestValueTimeStamp = DateTime.Now;
                    break;
                case OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112:

                    if ((value.GetType() == typeof(System.Int32)))
                    {
                        if (setMSR == true)
                        {
                            setMSRLog += value.ToString();
                            if (!(MSRInterface.GetInstance is MSRMCU5))
                            {
                                MSRInterface.GetInstance.SetTotalElevationTime((uint)(Int32)value);
                            }
                        }
                        LatestValue = (uint)(Int32)value;

                    }
                    else
                    {
                        if (setMSR == true)
                        {
                            setMSRLog += value.ToString();
                            if (!(MSRInterface.GetInstance is MSRMCU5))
                            {
                                MSRInterface.GetInstance.SetTotalElevationTime((uint)(double)value);
                            }
                        }
                        LatestValue = (uint)(Double)value;
                    }
                    LatestValueTimeStamp = DateTime.Now;
                    break;
                case OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110:
                    if ((value.GetType() == typeof(System.Int32)))
                    {
                        if (setMSR == true)
                        {
                            setMSRLog += value.ToString();
                            if (!(MSRInterface.GetInstance is MSRMCU5))
                            {
                                MSRInterface.GetInstance.SetTotalRunTime((uint)(Int32)value);
                            }
                        }
                        LatestValue = (uint)(Int32)value;
                    }
                    else
                    {
                        if (setMSR == true)
                        {
                            setMSRLog += value.ToString();
                            if (!(MSRInterface.GetInstance is MSRMCU5))
                            {
                                MSRInterface.GetInstance.SetTotalRunTime((uint)(double)value);
                            }
                        }
                        LatestValue = (uint)(Double)value;
                    }
                    LatestValueTimeStamp = DateTime.Now;
                    break;
                default:
                    throw new System.Exception("Option MSR not made for set: " + OptionNumber.ToString());
            }
            // Only counter writes with setMSR true produce a LifeTime entry. Brightness and time
            // were already logged at their own levels above.
            if (setMSRLog != "")
            {
                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Set Option " + OptionNumber.ToString() + ": " + setMSRLog);
            }
            // Raised after every successful path. The brightness early-return skips it, and
            // unsupported options throw before reaching it.
            FireValueChangedEvent();
        }
        /// <summary>
        /// Returns the raw value: a uint count, a DistanceValue, a byte brightness, a bool DIP
        /// switch, or the clock as text. Unlike ValueToString it caches reads even on the first
        /// start after an update.
        /// </summary>
        public object Value
        {
            get
            {
                if (IsFakeOption)
                {
                    return FakeValue;
                }
                DateTime now = DateTime.Now;
                TimeSpan checkTS = now.Subtract(LatestValueTimeStamp);
                // Generic cache hit: any fresh, non-zero DistanceValue, byte, uint or int is
                // returned before the per-option switch runs. A zero always triggers a live read.
                if ((checkTS.TotalSeconds < cacheSeconds && LatestValue != null))
                {
                    if (LatestValue is DistanceValue && ((DistanceValue)LatestValue).Value != 0.0)
                    {
                        return LatestValue;
                    }
                    if ((LatestValue is byte) && ((Byte)LatestValue) != 0)
                    {
                        return LatestValue;
                    }
                    if ((LatestValue is UInt32) && ((UInt32)LatestValue) != 0)
                    {
                        return LatestValue;
                    }
                    if ((LatestValue is Int32) && ((Int32)LatestValue) != 0)
                    {
                        return LatestValue;
                    }
                }
                uint time;
                uint dist;
                bool distIsValid;
                switch (OptionNumber)
                {
                    case OptionsManagement.AvailableOptions.Basic_DipSwitch1_132:
                        // DIP switches are read live on every call and never cached.
                        return MSRInterface.GetInstance.CurrentQuickStopAndEStop.DIPSW1;
                    case OptionsManagement.AvailableOptions.Basic_DipSwitch2_133:
                        return MSRInterface.GetInstance.CurrentQuickStopAndEStop.DIPSW2;
                    case OptionsManagement.AvailableOptions.Basic_DipSwitch3_134:
                        return MSRInterface.GetInstance.CurrentQuickStopAndEStop.DIPSW3;
                    case OptionsManagement.AvailableOptions.Basic_MSR_DisplayBrightness_312:
                        {
                            LatestValue = MSRInterface.GetInstance.DisplayBrightness;
                            LatestValueTimeStamp = DateTime.Now;
                            return LatestValue;
                        }
                    case OptionsManagement.AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612:
                        {
                            LatestValue = MSRMini.GetInstance.DisplayBrightness;
                            LatestValueTimeStamp = DateTime.Now;
                            return LatestValue;
                        }
                    case OptionsManagement.AvailableOptions.Basic_SystemTime_300:
                        now = DateTime.Now;
                        // The system time is read from the local clock, not from the controller,
                        // and returned as text.
                        return now.ToString("yyyy-MM-dd HH:mm:ss");
                    case OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110:
                        now = DateTime.Now;
                        checkTS = now.Subtract(LatestValueTimeStamp);
                        // This repeats the cache check above with a direct uint cast, so a fresh
                        // non-zero count is returned before any controller access.
                        if ((checkTS.TotalSeconds < cacheSeconds && LatestValue != null && ((UInt32)LatestValue) != 0))
                        {
                            return LatestValue;
                        }
                        time = 0;
                        MSRInterface.GetInstance.GetTotalRunTime(ref time);
                        LatestValue = time;
                        LatestValueTimeStamp = DateTime.Now;
                        return LatestValue;
                    case OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112:
                        time = 0;
                        MSRInterface.GetInstance.GetTotalElevationTime(ref time);
                        LatestValue = time;
                        LatestValueTimeStamp = DateTime.Now;
                        return LatestValue;
                    case OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114:
                        dist = 0;
                        // If the controller reports the distance as invalid, the cache is left
                        // untouched and the previous LatestValue, possibly stale or null, is
                        // returned.
                        MSRInterface.GetInstance.GetTotalDistance(ref dist, out distIsValid);
                        if (distIsValid)
                        {
                            LatestValue = new DistanceValue(dist, DistanceValue.DistanceUnitEnum.m);
                            LatestValueTimeStamp = DateTime.Now;
                        }
                        return LatestValue;
                    case OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111:
                        time = 0;
                        try
                        {
                            MSRInterface.GetInstance.GetTotalUpTime(ref time);
                        }
                        catch
                        {
                            ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                            // Only the up-time read is guarded here. On failure E153 is raised and
                            // an empty string, not a number, is returned to the caller.
                            return "";
                        }
                        LatestValue = time;
                        LatestValueTimeStamp = DateTime.Now;
                        return LatestValue;
                    default:
                        throw new System.Exception("option number is no msr option, get failed: " + OptionNumber.ToString());
                }
            }
        }
        /// <summary>
        /// Adopts only the other option's cached value and stamps it with the current time, so it
        /// is served for the next 15 s if non-zero. internalReplacement is not used, and a
        /// non-OptionMSR argument fails the cast.
        /// </summary>
        public override void Replace(Option newOption, bool internalReplacement)
        {
            SetLatestValue(((OptionMSR)newOption).LatestValue);
        }
        /// <summary>
        /// Writes &lt;Option Type=… Number=…&gt; with the display text from ValueToString as
        /// content. Serializing may therefore read the controller and stores formatted text
        /// including the unit, rather than a raw number.
        /// </summary>
        internal override void Serialize(XmlWriter wr)
        {
            wr.WriteStartElement("Option");
            wr.WriteAttributeString("Type", this.GetType().ToString());
            wr.WriteAttributeString("Number", ((int)OptionNumber).ToString());
            wr.WriteValue(ValueToString());
            wr.WriteEndElement();
        }
        /// <summary>
        /// Runs synchronously and returns an already completed task.
        /// </summary>
        public async Task<String> ValueToStringAsync()
        {
            return ValueToString();
        }
        void SetLatestValue(object o)
        {
            LatestValue = o;
            LatestValueTimeStamp = DateTime.Now;
        }
        /// <summary>
        /// Produces the display text. The counters are formatted as value plus unit, with an empty
        /// string after a controller failure. On the first app start after an update to a new
        /// controller, values read live are shown but not cached, so every call re-reads until that
        /// flag clears.
        /// </summary>
        public override string ValueToString()
        {
            if (IsFakeOption)
            {
                return FakeValue.ToString();
            }
            DateTime now;
            TimeSpan checkTS;
            uint time;
            uint dist;
            bool distIsValid;
            switch (OptionNumber)
            {
                case OptionsManagement.AvailableOptions.Basic_DipSwitch1_132:
                    // DIP switches are shown through the localized "on" and "Off" strings.
                    return (MSRInterface.GetInstance.CurrentQuickStopAndEStop.DIPSW1) ? GuiHelper.GetString("on") : GuiHelper.GetString("Off");
                case OptionsManagement.AvailableOptions.Basic_DipSwitch2_133:
                    return (MSRInterface.GetInstance.CurrentQuickStopAndEStop.DIPSW2) ? GuiHelper.GetString("on") : GuiHelper.GetString("Off");
                case OptionsManagement.AvailableOptions.Basic_DipSwitch3_134:
                    return (MSRInterface.GetInstance.CurrentQuickStopAndEStop.DIPSW3) ? GuiHelper.GetString("on") : GuiHelper.GetString("Off");
                case OptionsManagement.AvailableOptions.Basic_MSR_DisplayBrightness_312:
                    now = DateTime.Now;
                    checkTS = now.Subtract(LatestValueTimeStamp);
                    // Unlike Value, brightness text is cached here too. A fresh non-zero byte is
                    // reused; otherwise the controller is read and the result is stamped as new.
                    if ((checkTS.TotalSeconds < cacheSeconds && LatestValue != null && ((byte)LatestValue) != 0))
                    {
                        return LatestValue.ToString();
                    }
                    SetLatestValue(MSRInterface.GetInstance.DisplayBrightness);
                    return LatestValue.ToString();
                case OptionsManagement.AvailableOptions.pc6_Basic_MSR_DisplayBrightness_612:
                    now = DateTime.Now;
                    checkTS = now.Subtract(LatestValueTimeStamp);
                    if ((checkTS.TotalSeconds < cacheSeconds && LatestValue != null && ((byte)LatestValue) != 0))
                    {
                        return LatestValue.ToString();
                    }
                    SetLatestValue(MSRMini.GetInstance.DisplayBrightness);
                    return LatestValue.ToString();
                case OptionsManagement.AvailableOptions.Basic_SystemTime_300:
                    now = DateTime.Now;
                    return now.ToString("yyyy-MM-dd HH:mm:ss");
                case OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111:
                    time = 0;
                    try
                    {
                        now = DateTime.Now;
                        checkTS = now.Subtract(LatestValueTimeStamp);
                        if ((checkTS.TotalSeconds < cacheSeconds && LatestValue != null && ((uint)LatestValue) != 0))
                        {
                            // Cached seconds are formatted and followed by a unit chosen from the
                            // same count.
                            return TimeValueConverter.FormatTime((int)(uint)LatestValue)+" "+ TimeValueConverter.GetUnitStringForTime((uint)LatestValue);
                        }
                        MSRInterface.GetInstance.GetTotalUpTime(ref time);
                        // The freshly read count is still displayed below; this flag only decides
                        // whether it is cached.
                        if (!Update.Update.FirstAppStartAfterUpdateToNewMSR)
                        {
                            SetLatestValue(time);
                        }
                    }
                    catch
                    {
                        ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                        return "";
                    }
                    return TimeValueConverter.FormatTime((int)time) + " " + TimeValueConverter.GetUnitStringForTime(time);
                case OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112:
                    time = 0;
                    try
                    {
                        now = DateTime.Now;
                        checkTS = now.Subtract(LatestValueTimeStamp);
                        if ((checkTS.TotalSeconds < cacheSeconds && LatestValue != null && ((uint)LatestValue) != 0))
                        {
                            return TimeValueConverter.FormatTime((int)(uint)LatestValue) + " " + TimeValueConverter.GetUnitStringForTime((uint)LatestValue);
                        }
                        MSRInterface.GetInstance.GetTotalElevationTime(ref time);
                        if (!Update.Update.FirstAppStartAfterUpdateToNewMSR)    
                        {
                            SetLatestValue(time);
                        }
                    }
                    catch
                    {
                        ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                        return "";
                    }
                    return TimeValueConverter.FormatTime((int)time)+" " + TimeValueConverter.GetUnitStringForTime(time);
                case OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110:
                    time = 0;
                    try{ 
                        now = DateTime.Now;
                        checkTS = now.Subtract(LatestValueTimeStamp);
                        if ((checkTS.TotalSeconds < cacheSeconds && LatestValue != null && ((uint)LatestValue) != 0))
                        {
                            return TimeValueConverter.FormatTime((uint)LatestValue)+" "+TimeValueConverter.GetUnitStringForTime((uint)LatestValue);
                        }
                        MSRInterface.GetInstance.GetTotalRunTime(ref time);
                        if (!Update.Update.FirstAppStartAfterUpdateToNewMSR)
                        {
                            SetLatestValue(time);
                        }
                    }
                    catch
                    {
                        ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                        return "";
                    }
                    return TimeValueConverter.FormatTime(time) + " " + TimeValueConverter.GetUnitStringForTime(time);
                case OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114:
                    dist = 0;
                    try
                    {
                        now = DateTime.Now;
                        checkTS = now.Subtract(LatestValueTimeStamp);
                        // The cast requires the cached value to be a DistanceValue. A cached zero
                        // distance is treated as absent and forces a read.
                        if ((checkTS.TotalSeconds < cacheSeconds && LatestValue != null && ((DistanceValue)LatestValue).Value != 0.0))
                        {
                            return ((DistanceValue)LatestValue).GetValueStringForCurrentUnit(2) + " " + DistanceValue.GetCurrentUnitString(); 
                        }
                        // dist keeps its initial 0 unless the controller writes it, so an invalid
                        // reading can leave it at 0.
                        MSRInterface.GetInstance.GetTotalDistance(ref dist, out distIsValid);
                        if (distIsValid)
                        {
                            if (!Update.Update.FirstAppStartAfterUpdateToNewMSR)
                            {
                                SetLatestValue(new DistanceValue(dist, DistanceValue.DistanceUnitEnum.m));
                            }

                        }
                        else if (!Update.Update.FirstAppStartAfterUpdateToNewMSR && LatestValue == null)
                        {
                            SetLatestValue(new DistanceValue(dist, DistanceValue.DistanceUnitEnum.m));
                        }
                        else if (LatestValue != null)
                        {
                            dist = (uint)((DistanceValue)LatestValue).GetValue(DistanceValue.DistanceUnitEnum.m);
                        }
                    }
                    catch
                    {
                        ErrorManagement.GetInstance.AddE153ErrorIfNotAlreadyActive();
                        return "";
                    }
                    // The meter count is converted to the user's current distance unit and shown
                    // with two decimals plus the unit string.
                    return DistanceValue.GetValueString(dist, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, 2)+" "+ DistanceValue.GetCurrentUnitString(); 
                default:
                    throw new System.Exception("option number is no msr option, get failed: " + OptionNumber.ToString());
            }
        }
    }
}
