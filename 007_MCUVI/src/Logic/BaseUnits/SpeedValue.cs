/*
 * Holds a speed in one of four units (km/h, m/s, mph, m/min), converts it between them and formats
 * it for the unit currently chosen in DisplayOptionsManagement. Every conversion goes through the
 * nested switch in the static GetValue. It uses 3.6 between km/h and m/s, 60 between m/min and
 * m/s, and 2.2369362912 mph per m/s. Equality, hashing and ordering round to 2 decimals after
 * converting, so values that differ only by less than 0.005 count as equal. A value marked IsFinal
 * refuses later SetValue calls and logs the attempt instead.
 */
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using System;

namespace MCU_VI.Logic.BaseUnits
{
    public class SpeedValue
    {
        public enum UnitType
        {
            kmh = 0, ms = 1, mph = 2, mmin = 3
        };

        /// <summary>
        /// Kept private so that writes go through SetValue, which honours IsFinal.
        /// </summary>
        private double MyValue;
        /// <summary>
        /// Once true, SetValue no longer changes MyValue; nothing in this class resets it.
        /// </summary>
        public bool IsFinal;
        public UnitType Unit;

        public static UnitType GetUnitType(string type)
        {
            if (type.Equals(GetUnitString(UnitType.kmh)))
            {
                return UnitType.kmh;
            }
            else if (type.Equals(GetUnitString(UnitType.ms)))
            {
                return UnitType.ms;
            }
            else if (type.Equals(GetUnitString(UnitType.mph)))
            {
                return UnitType.mph;
            }
            else if (type.Equals(GetUnitString(UnitType.mmin)))
            {
                return UnitType.mmin;
            }

            throw new Exception("type not found");

        }

        public double Value
        {
            get { return MyValue; }
        }

        /// <summary>
        /// A blocked write is logged at LifeTime level with the current stack trace and then
        /// ignored, without an exception.
        /// </summary>
        public void SetValue(double newValue)
        {
            if (IsFinal)
            {
                Logger.Instance.Log(Logger.LogLevel.LifeTime, "error setting final speed value: " + Environment.StackTrace);
                return;
            }
            MyValue = newValue;
        }
        /// <summary>
        /// The copy is built by the constructor, so IsFinal is not carried over and the copy can be
        /// changed.
        /// </summary>
        public SpeedValue Copy()
        {
            return new SpeedValue(Value, Unit);
        }

        /// <summary>
        /// Ordering and equality compare in km/h rounded to 2 decimals, so 10 m/s and 36 km/h
        /// compare equal; the ordering operators need non-null operands.
        /// </summary>
        public static bool operator >= (SpeedValue c1, SpeedValue c2) { return (Math.Round(c1.GetValue(UnitType.kmh), 2) >= Math.Round(c2.GetValue(UnitType.kmh), 2)); }
        public static bool operator <= (SpeedValue c1, SpeedValue c2) { return (Math.Round(c1.GetValue(UnitType.kmh), 2) <= Math.Round(c2.GetValue(UnitType.kmh), 2)); }
        public static bool operator == (SpeedValue c1, SpeedValue c2)
        {
            if ((object)c1 == null && (object)c2 == null) return true;

            if ((object)c1 == null || (object)c2 == null) return false;

            return Math.Round(c1.GetValue(UnitType.kmh), 2) == Math.Round(c2.GetValue(UnitType.kmh), 2);
        }
        public static bool operator != (SpeedValue c1, SpeedValue c2)
        {
            if ((object)c1 == null && (object)c2 == null) return false;

            if ((object)c1 == null || (object)c2 == null) return true;

            return Math.Round(c1.GetValue(UnitType.kmh), 2) != Math.Round(c2.GetValue(UnitType.kmh), 2);
        }
        public static bool operator > (SpeedValue c1, SpeedValue c2) { return (Math.Round(c1.GetValue(UnitType.kmh), 2) > Math.Round(c2.GetValue(UnitType.kmh), 2)); }
        public static bool operator < (SpeedValue c1, SpeedValue c2) { return (Math.Round(c1.GetValue(UnitType.kmh), 2) < Math.Round(c2.GetValue(UnitType.kmh), 2)); }


        public static string GetCurrentUnitString()
        {
            return GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
        }

        public static string GetUnitString(UnitType unit)
        {
            if (unit == UnitType.kmh)
                return "km/h";
            else if (unit == UnitType.mph)
                return "mph";
            else if (unit == UnitType.ms)
                return "m/s";
            else if (unit == UnitType.mmin)
                return "m/min";
            else
                throw new Exception("Unit not found");
        }


        public SpeedValue(double value, UnitType unit = UnitType.kmh)
        {
            this.Unit = unit;
            this.MyValue = value;
        }

        /// <summary>
        /// Compares in the current display unit rounded to 2 decimals, while == rounds in km/h.
        /// GetHashCode uses the same rounding as Equals, so equal objects hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(SpeedValue)) return false;

            return Math.Round(GetValueForCurrentUnit(), 2).Equals(Math.Round(((SpeedValue)obj).GetValueForCurrentUnit(), 2));
        }


        public override int GetHashCode()
        { return Math.Round(GetValueForCurrentUnit(), 2).GetHashCode(); }


        public string GetValueString(UnitType destination, int decimals = 2)
        { return GetValueString(Value, Unit, destination, decimals); }

        public string GetValueStringForCurrentUnit(int decimals)
        { return GetValueString(Value, Unit, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, decimals); }

        /// <summary>
        /// Same-unit values are formatted unchanged; otherwise the unrounded conversion is
        /// formatted with N and the given number of decimals.
        /// </summary>
        public static string GetValueString(double value, UnitType source, UnitType destination, int decimals)
        {
            double retValue;
            if (source == destination) retValue = value;
            else
            {
                retValue = GetValue(value, source, destination);
            }
            return retValue.ToString("N" + decimals.ToString(), DisplayOptionsManagement.MyCurrentCulture);
        }

        /// <summary>
        /// Example: 6 km/h becomes 6 / 60 * 1000 = 100 m/min, and 1 mph becomes 1 / 2.2369362912 =
        /// 0.44704 m/s, 1.609344 km/h or 26.8224 m/min.
        /// </summary>
        public static double GetValue(double value, UnitType source, UnitType destination)
        {
            if (source == destination) return value;

            switch (source)
            {
                case UnitType.kmh:
                    switch (destination)
                    {
                        case UnitType.kmh:
                            return value;
                        case UnitType.mmin:
                            return (value / 60.0) * 1000.0;
                        case UnitType.mph://kmh->mph
                            return (value / 3.6) * 2.2369362912;
                        case UnitType.ms:
                            return value / 3.6;
                    }
                    break;
                case UnitType.mph:
                    switch (destination)
                    {
                        case UnitType.kmh://mph->kmh
                            return (value / 2.2369362912) * 3.6;
                        case UnitType.mmin:
                            return (value / 2.2369362912) * 60;
                        case UnitType.mph:
                            return value;
                        case UnitType.ms:
                            return value / 2.2369362912;
                    }
                    break;
                case UnitType.ms:
                    switch (destination)
                    {
                        case UnitType.kmh:
                            return value * 3.6;
                        case UnitType.mmin:
                            return value * 60.0;
                        case UnitType.mph:
                            return value * 2.2369362912;
                        case UnitType.ms:
                            return value;
                    }
                    break;
                case UnitType.mmin:
                    switch (destination)
                    {
                        case UnitType.kmh://m/min -> kmh
                            return (value / 60d) * 3.6;
                        case UnitType.mmin:
                            return value;
                        case UnitType.mph:
                            return (value / 60d) * 2.2369362912;
                        case UnitType.ms://m/min -> m/s
                            return value / 60d;
                    }
                    break;
            }
            // Reached only when source or destination is not one of the four declared units, such
            // as an integer cast to UnitType.
            throw new Exception("unknown speed unit");
        }

        /// <summary>
        /// Depends on the global display setting, so the same object can report different numbers
        /// after the display unit changes.
        /// </summary>
        public double GetValueForCurrentUnit()
        {
            return GetValue(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
        }

        public double GetValue(SpeedValue.UnitType unit)
        {
            return GetValue(Value, Unit, unit);
        }

    }
}
