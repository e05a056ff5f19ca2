/*
 * Represents an elevation as a number plus its unit, percent or degrees, and converts between the
 * two with the tangent: degrees = atan(percent / 100) and percent = tan(degrees) * 100. Static
 * helpers map units to their symbols and back, and they convert bare numbers. Instance methods
 * convert the stored value, often into the unit currently chosen in DisplayOptionsManagement. The
 * operators compare in percent, while Equals and GetHashCode compare in the current display unit,
 * so their results depend on that global setting.
 */
using MCU_VI.Logic.Service;
using System;

namespace MCU_VI.Logic.BaseUnits
{
    public class ElevationValue
    {
        /// <summary>
        /// grade holds degrees; its symbol is °.
        /// </summary>
        public enum ElevationUnitEnum
        {
            Percent = 0, grade
        };

        public ElevationUnitEnum ElevationUnit;
        public double Value;

        /// <summary>
        /// Matches the exact symbol, % or °, with a case-sensitive ordinal comparison and throws
        /// for any other string.
        /// </summary>
        public static ElevationUnitEnum GetUnitType(string type)
        {
            if (type.Equals(GetUnitString(ElevationUnitEnum.Percent)))
            {
                return ElevationUnitEnum.Percent;
            }
            else if (type.Equals(GetUnitString(ElevationUnitEnum.grade)))
            {
                return ElevationUnitEnum.grade;
            }

            throw new Exception("type not found");
        }

        public static string GetCurrentUnitString()
        {
            if (DisplayOptionsManagement.GetInstance.CurrentElevationUnit == ElevationUnitEnum.Percent)
                return "%";
            else if (DisplayOptionsManagement.GetInstance.CurrentElevationUnit == ElevationUnitEnum.grade)
                return "°";
            else
                throw new Exception("unit not found");
        }

        public static string GetUnitString(ElevationUnitEnum unit)
        {
            if (unit == ElevationUnitEnum.Percent)
                return "%";
            else if (unit == ElevationUnitEnum.grade)
                return "°";
            else
                throw new Exception("unit not found");

        }

        /// <summary>
        /// Conversions are rounded to 4 decimals. For example, 100 % gives atan(1) = 45°, and 10°
        /// gives tan(10°) * 100 = 17.6327 %.
        /// </summary>
        public static double GetValue(double value, ElevationUnitEnum source, ElevationUnitEnum destination)
        {
            if (source == destination) return value;

            if (source == ElevationUnitEnum.Percent)
            {//%->°
                return Math.Round(Math.Atan(value / 100.0) * 180.0 / Math.PI, 4);
            }
            else if (source == ElevationUnitEnum.grade)
            {//°->%
                return Math.Round(Math.Tan(value / 180.0 * Math.PI) * 100.0, 4);
            }
            else
            {
                throw new Exception("unknown elevation unit");
            }
        }


        /// <summary>
        /// Both values are converted to the current display unit and compared exactly, unlike ==,
        /// which rounds percent to 3 decimals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(ElevationValue))
            {
                return false;
            }
            else
            { return GetValueForCurrentUnit().Equals(((ElevationValue)obj).GetValueForCurrentUnit()); }
        }


        public override int GetHashCode()
        { return GetValueForCurrentUnit().GetHashCode(); }

        /// <summary>
        /// Any stored unit other than grade is treated as percent in the conversion branch.
        /// </summary>
        public double GetValue(ElevationUnitEnum elevationUnit)
        {
            if (ElevationUnit == elevationUnit) return Value;
            else
            {
                if (ElevationUnit == ElevationUnitEnum.grade)
                {//°->%
                    return Math.Round(Math.Tan(Value / 180.0 * Math.PI) * 100.0, 4);
                }
                else
                {//%->°
                    return Math.Round(Math.Atan(Value / 100.0) * 180.0 / Math.PI, 4);
                }
            }
        }

        public double GetValueForCurrentUnit()
        {
            return
                ElevationUnit == DisplayOptionsManagement.GetInstance.CurrentElevationUnit ?
                    Value :
                    (ElevationUnit == ElevationUnitEnum.grade ?
                        Math.Round(Math.Tan(Value / 180.0 * Math.PI) * 100.0, 4) : //°->%
                        Math.Round(Math.Atan(Value / 100.0) * 180.0 / Math.PI, 4)); //%->°
        }

        /// <summary>
        /// Null on both sides is equal and null on one side is not. Otherwise both sides are
        /// converted to percent and rounded to 3 decimals, so 45° (100.0000 %) equals 100 %.
        /// </summary>
        public static bool operator == (ElevationValue c1, ElevationValue c2)
        {
            if ((object)c1 == null && (object)c2 == null) return true;

            if ((object)c1 == null || (object)c2 == null) return false;

            return Math.Round(c1.GetValue(ElevationUnitEnum.Percent), 3) == Math.Round(c2.GetValue(ElevationUnitEnum.Percent), 3);
        }
        public static bool operator != (ElevationValue c1, ElevationValue c2)
        {
            if ((object)c1 == null && (object)c2 == null) return false;

            if ((object)c1 == null || (object)c2 == null) return true;

            return (Math.Round(c1.GetValue(ElevationUnitEnum.Percent), 3) != Math.Round(c2.GetValue(ElevationUnitEnum.Percent), 3));
        }
        /// <summary>
        /// The ordering operators do not round and dereference both operands, so neither may be
        /// null.
        /// </summary>
        public static bool operator >= (ElevationValue c1, ElevationValue c2) { return (c1.GetValue(ElevationUnitEnum.Percent) >= c2.GetValue(ElevationUnitEnum.Percent)); }
        public static bool operator <= (ElevationValue c1, ElevationValue c2) { return (c1.GetValue(ElevationUnitEnum.Percent) <= c2.GetValue(ElevationUnitEnum.Percent)); }
        public static bool operator > (ElevationValue c1, ElevationValue c2) { return (c1.GetValue(ElevationUnitEnum.Percent) > c2.GetValue(ElevationUnitEnum.Percent)); }
        public static bool operator < (ElevationValue c1, ElevationValue c2) { return (c1.GetValue(ElevationUnitEnum.Percent) < c2.GetValue(ElevationUnitEnum.Percent)); }

        #region constructor

        public ElevationValue(double elevationValue = 0)
        {
            ElevationUnit = ElevationUnitEnum.Percent;
            Value = elevationValue;
        }

        public ElevationValue(double elevationValue, ElevationUnitEnum unit)
        {
            ElevationUnit = unit;
            Value = elevationValue;
        }
        #endregion

        #region ValueString
        public string GetValueString(ElevationUnitEnum destination, int decimals)
        { return GetValueString(Value, ElevationUnit, destination, decimals); }

        public string GetValueStringForCurrentUnit(int decimals)
        { return GetValueString(Value, ElevationUnit, DisplayOptionsManagement.GetInstance.CurrentElevationUnit, decimals); }

        /// <summary>
        /// Unlike GetValue, this conversion is not rounded before formatting, and an unknown source
        /// unit falls back to the raw value. The N format with the current culture adds group
        /// separators; for example, 100 % shown in degrees with 2 decimals gives 45.00 in an
        /// English culture.
        /// </summary>
        public static string GetValueString(double value, ElevationUnitEnum source, ElevationUnitEnum destination, int decimals)
        {
            double retValue;
            if (source == destination) retValue = value;
            else if (source == ElevationUnitEnum.Percent)
            {//%->°
                retValue = Math.Atan(value / 100.0) * 180.0 / Math.PI;
            }
            else if (source == ElevationUnitEnum.grade)
            {//°->%
                retValue = Math.Tan(value / 180.0 * Math.PI) * 100.0;
            }
            else
            {
                retValue = value;
            }

            return retValue.ToString("N" + decimals.ToString(), DisplayOptionsManagement.MyCurrentCulture);
        }



        /// <summary>
        /// Returns a new instance with the same value and unit, so later writes to the public
        /// fields of either object do not affect the other.
        /// </summary>
        public ElevationValue Copy()
        { return new ElevationValue(Value, ElevationUnit); }

        #endregion
    }
}
