/*
 * Holds a non-negative distance in km, m or miles and converts between them with fixed factors.
 * Every comparison, equality test and hash code goes through the value in metres. Unit strings are
 * plain fixed text in both directions, so GetUnitType accepts exactly what GetUnitString produces.
 * Display text takes the current unit and culture from DisplayOptionsManagement.
 */
using MCU_VI.Logic.Service;
using System;
using MCU_VI.GUI.Common;

namespace MCU_VI.Logic.BaseUnits
{
    public class DistanceValue
    {
        public enum DistanceUnitEnum
        {
            km,
            m,
            miles
        }

        public DistanceUnitEnum DistanceUnit;
        public double Value;

        /// <summary>
        /// Matching is an exact, case-sensitive string comparison, so "KM" or "Miles" throws, and a
        /// null argument fails on the Equals call.
        /// </summary>
        public static DistanceUnitEnum GetUnitType(string type)
        {
            if (type.Equals(GetUnitString(DistanceUnitEnum.km)))
                return DistanceUnitEnum.km;
            if (type.Equals(GetUnitString(DistanceUnitEnum.m)))
                return DistanceUnitEnum.m;
            if (type.Equals(GetUnitString(DistanceUnitEnum.miles))) //Imperial
                return DistanceUnitEnum.miles;

            throw new System.Exception("type not found");
        }

        /// <summary>
        /// Compares metre values exactly, so 1 km and 1000 m are equal. GetHashCode uses the same
        /// metre value, so equal objects hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(DistanceValue))
                return false;
            return GetValue(DistanceUnitEnum.m) == ((DistanceValue)obj).GetValue(DistanceUnitEnum.m);
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            return GetValue(DistanceUnitEnum.m).GetHashCode();
        }

        /// <summary>
        /// The same reference, including two nulls, is equal and a single null is unequal;
        /// otherwise metre values are compared exactly.
        /// </summary>
        public static bool operator ==(DistanceValue a, DistanceValue b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.GetValue(DistanceUnitEnum.m) == b.GetValue(DistanceUnitEnum.m);
        }

        public static bool operator !=(DistanceValue a, DistanceValue b)
        {
            if (ReferenceEquals(a, b))
                return false;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return true;
            return !(a.GetValue(DistanceUnitEnum.m) == b.GetValue(DistanceUnitEnum.m));
        }

        /// <summary>
        /// The ordering operators need both operands to be non-null.
        /// </summary>
        public static bool operator >=(DistanceValue c1, DistanceValue c2)
        {
            return c1.GetValue(DistanceUnitEnum.m) >= c2.GetValue(DistanceUnitEnum.m);
        }

        public static bool operator <=(DistanceValue c1, DistanceValue c2)
        {
            return c1.GetValue(DistanceUnitEnum.m) <= c2.GetValue(DistanceUnitEnum.m);
        }

        public static bool operator >(DistanceValue c1, DistanceValue c2)
        {
            return c1.GetValue(DistanceUnitEnum.m) > c2.GetValue(DistanceUnitEnum.m);
        }

        public static bool operator <(DistanceValue c1, DistanceValue c2)
        {
            return c1.GetValue(DistanceUnitEnum.m) < c2.GetValue(DistanceUnitEnum.m);
        }

        public static string GetUnitString(DistanceUnitEnum unit)
        {
            if (unit == DistanceUnitEnum.km)
                return "km";
            if (unit == DistanceUnitEnum.m)
                return "m";
            if (unit == DistanceUnitEnum.miles)
                return "miles";

            throw new System.Exception("unit not found");
        }

        public static string GetCurrentUnitString()
        {
            return GetUnitString(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
        }

        /// <summary>
        /// Each pair of units uses its own factor rather than going through metres. Examples: 2 km
        /// gives 2000 m or 1.24274 miles, 500 m gives 0.5 km, and 3 miles gives 4828.02 m. The
        /// final throw is only reached for a unit value outside the three named ones.
        /// </summary>
        public static double GetValue(double value, DistanceUnitEnum source, DistanceUnitEnum destination)
        {

            if (source == destination)
                return value;

            if (source == DistanceUnitEnum.km)
            {
                if (destination == DistanceUnitEnum.m)
                    return value * 1000;
                else if (destination == DistanceUnitEnum.miles)
                    return value * 0.62137;
            }
            else if (source == DistanceUnitEnum.m)
            {
                if (destination == DistanceUnitEnum.km)
                    return value / 1000;
                else if (destination == DistanceUnitEnum.miles)
                    return value / 1000 * 0.62137;
            }
            else if (source == DistanceUnitEnum.miles)
            {
                if (destination == DistanceUnitEnum.m)
                    return value * 1609.34;
                else if (destination == DistanceUnitEnum.km)
                    return value * 1.609344;
            }

            throw new Exception("unknown elevation unit");
        }

        public double GetValue(DistanceUnitEnum distanceUnit)
        {
            return GetValue(Value, DistanceUnit, distanceUnit);
        }

        /// <summary>
        /// A float argument is taken as metres and, unlike the other constructor, is not checked
        /// for a negative sign.
        /// </summary>
        public DistanceValue(float distanceValue)
        {
            DistanceUnit = DistanceUnitEnum.m;
            Value = distanceValue;
        }

        /// <summary>
        /// Negative distances throw; zero is accepted.
        /// </summary>
        public DistanceValue(double distanceValue, DistanceUnitEnum unit)
        {
            if (distanceValue < 0)
                throw new System.Exception("Distance values must be greater than 0");

            DistanceUnit = unit;
            Value = distanceValue;
        }

        public string GetValueString(DistanceUnitEnum destination, int decimals)
        {
            return GetValueString(Value, DistanceUnit, destination, decimals);
        }

        /*
         * Return a copy of this instance.
         */
        public DistanceValue Copy()
        {
            return new DistanceValue(Value, DistanceUnit);
        }

        public string GetValueStringForCurrentUnit(int decimals)
        {
            return GetValueString(Value, DistanceUnit, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, decimals);
        }

        /// <summary>
        /// Formats with "N" and the decimal count in MyCurrentCulture. For example, 1500 m to km
        /// with 2 decimals becomes 1.50 under a culture with a dot separator.
        /// </summary>
        public static string GetValueString(double value, DistanceUnitEnum source, DistanceUnitEnum destination, int decimals)
        {
            return GetValue(value, source, destination).ToString("N" + decimals, DisplayOptionsManagement.MyCurrentCulture);
        }
    }
}
