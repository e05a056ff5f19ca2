/*
 * Stores an acceleration either as a whole-number level from 1 to 7 or as an exact value in m/s².
 * It converts between the two with a fixed table: each level maps to one exact value, and each
 * exact value falls into the first level whose upper bound it does not exceed. Formatting converts
 * through GetValue and then uses the number format held by the DisplayOptionsManagement singleton,
 * so text for the current display unit depends on that shared state. Every comparison converts
 * both sides to the exact unit first, so a level and an m/s² value can be compared directly.
 */
using System;
using MCU_VI.Logic.Service;
using MCU_VI.GUI.Common;

namespace MCU_VI.Logic.BaseUnits
{
    public class AccelerationValue
    {
        /// <summary>
        /// Level values are whole numbers 1 to 7; Exact values are in m/s².
        /// </summary>
        public enum AccelerationUnitEnum
        {
            Level = 0,
            Exact = 1
        }

        /// <summary>
        /// Value is read in the unit named here, so the two fields only make sense together. Both
        /// fields are public and can be set without the constructor's range checks.
        /// </summary>
        public AccelerationUnitEnum AccelerationType;
        public double Value;

        /// <summary>
        /// Level text comes from GuiHelper.GetString, while Exact returns fixed unit text; any
        /// other enum value throws.
        /// </summary>
        public static string GetUnitString(AccelerationUnitEnum unit)
        {
            if (unit == AccelerationUnitEnum.Level)
                return GuiHelper.GetString("Level");
            if (unit == AccelerationUnitEnum.Exact)
                return "m/s²";

            throw new System.Exception("unit not found");
        }

        // Stop Time for Treadmill,  Speed = 16km/h 
        static float[] Levels = new float[] {
                                    0, //At Level 1, the time is not 131 seconds or 131.42 seconds, it's up to us to decide!!! --> so we have decided to create level 0, which means time is not limited in this function. 
                                    131, //5.79
                                    65.5f, //11.58
                                    32.8f, //23.15
                                    16, //46.3
                                    8, //92.59
                                    5, //148.15
                                    3  //231.48  Forbidden for Treadmill!!!   
                                    };

        private static int findNearestLevel(double time)
        {
            int i = 1;//At Level 1, the time is not 131 seconds or 131.42 seconds, it's up to us to decide!!! --> so we have decided to ignore level 0: index =1 
            for (; i < Levels.Length; i++)
                if (Levels[i] < time)
                    break;

            if (i > 1)//At Level 1, the time is not 131 seconds or 131.42 seconds, it's up to us to decide!!! --> so we have decided to ignore level 0: index =1 
                i--;

            return i;
        }

        /// <summary>
        /// Goes through the validating double constructor with the stored unit, so copying re-runs
        /// the range checks on the current Value.
        /// </summary>
        public AccelerationValue Copy()
        {
            return new AccelerationValue(Value, AccelerationType);
        }

        /// <summary>
        /// When the current display unit is Level, the requested decimals are replaced by 0,
        /// because GetValueString throws for Level with decimals. Example: an Exact value of 0.3
        /// shown with decimals 2 while the display is Level yields level 4, formatted as "4".
        /// </summary>
        public string GetValueStringForCurrentUnit(int decimals)
        {
            return GetValueString(Value, AccelerationType, DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit, DisplayOptionsManagement.GetInstance.CurrentAccelerationUnit == AccelerationUnitEnum.Level ? 0 : decimals);
        }

        /// <summary>
        /// Equal units return the value untouched. Level to Exact only recognises the whole numbers
        /// 1 to 7; any other level, such as 0 or 2.5, falls through to the exception at the end.
        /// Each table value converts back to its own level: level 4 gives 0.43, and 0.43 gives 4
        /// again.
        /// </summary>
        public static double GetValue(double value, AccelerationUnitEnum source, AccelerationUnitEnum destination)
        {
            if (source == destination)
                return value;

            if (source == AccelerationUnitEnum.Level)
            {
                if (destination == AccelerationUnitEnum.Exact)
                {
                    if (value == 1)
                        return 0.05;
                    if (value == 2)
                        return 0.11;
                    if (value == 3)
                        return 0.21;
                    if (value == 4)
                        return 0.43;
                    if (value == 5)
                        return 0.9;
                    if (value == 6)
                        return 1.39;
                    if (value == 7)
                        return 2.31;
                }
            }
            else if (source == AccelerationUnitEnum.Exact)
            {
                // Upper bounds per level: up to 0.05 is 1, up to 0.11 is 2, and so on, with
                // anything above 1.39 giving 7. For example, 0.3 gives 4.
                if (destination == AccelerationUnitEnum.Level)
                {
                    if (value <= 0.05)
                        return 1;
                    if (value <= 0.11)
                        return 2;
                    if (value <= 0.21)
                        return 3;
                    if (value <= 0.43)
                        return 4;
                    if (value <= 0.9)
                        return 5;
                    if (value <= 1.39)
                        return 6;
                    return 7;
                }
            }

            // Reached for a level outside 1..7, or for a unit pair neither branch handles.
            throw new System.Exception("unknown elevation unit");
        }

        public double GetValue(AccelerationUnitEnum accelerationUnit)
        {
            return GetValue(Value, AccelerationType, accelerationUnit);
        }

        /// <summary>
        /// A float argument always means an exact m/s² value and skips the range checks of the
        /// other constructor. A double literal such as 0.5 binds to the double overload instead, is
        /// taken as a level and throws; pass a float or name the unit.
        /// </summary>
        public AccelerationValue(float accelerationValue)
        {
            AccelerationType = AccelerationUnitEnum.Exact;
            Value = accelerationValue;
        }

        /// <summary>
        /// Level values must be whole numbers from 1 to 7; exact values must lie between 0.0001 and
        /// 1000 inclusive. The fields are assigned before the checks, but a throw means the object
        /// is never returned to the caller.
        /// </summary>
        public AccelerationValue(double accelerationValue, AccelerationUnitEnum unit = AccelerationUnitEnum.Level)
        {
            AccelerationType = unit;
            Value = accelerationValue;

            if (unit == AccelerationUnitEnum.Level)
            {
                if ((int)accelerationValue != accelerationValue)
                    throw new Exception("acceleration level value must be an integer number");

                if (accelerationValue < 1 || accelerationValue > 7)
                    throw new Exception("acceleration level value must be between 1 - 7");

            }
            else
            {
                if (accelerationValue < 0.0001 || accelerationValue > 1000)
                    throw new Exception("acceleration value must be between 0.0001 - 1000");
            }
        }

        public string GetValueString(AccelerationUnitEnum destination, int decimals)
        {
            return GetValueString(Value, AccelerationType, destination, decimals);
        }

        /// <summary>
        /// Converts first, then formats with "N" plus the decimal count in the shared number
        /// format. For example, 0.43 Exact to Exact with 1 decimal gives "0.4" in a culture with a
        /// dot separator.
        /// </summary>
        public static string GetValueString(double value, AccelerationUnitEnum source, AccelerationUnitEnum destination, int decimals)
        {
            if (destination == AccelerationUnitEnum.Level && decimals > 0)
                throw new System.Exception("Unit level cannot have decimals");

            return GetValue(value, source, destination).ToString("N" + decimals, DisplayOptionsManagement.GetInstance.CurrentNumberIfo);
        }

        /// <summary>
        /// Like the other ordering operators, both operands must be non-null and are compared on
        /// their exact m/s² values, so level 4 counts as &gt;= an exact 0.3.
        /// </summary>
        public static bool operator >=(AccelerationValue c1, AccelerationValue c2)
        {
            return c1.GetValue(AccelerationUnitEnum.Exact) >= c2.GetValue(AccelerationUnitEnum.Exact);
        }

        public static bool operator <=(AccelerationValue c1, AccelerationValue c2)
        {
            return c1.GetValue(AccelerationUnitEnum.Exact) <= c2.GetValue(AccelerationUnitEnum.Exact);
        }

        /// <summary>
        /// Two nulls are equal and a single null is unequal. Otherwise both exact values are
        /// rounded to two decimals before comparing, so 0.431 and 0.429 count as equal.
        /// </summary>
        public static bool operator ==(AccelerationValue c1, AccelerationValue c2)
        {
            if (ReferenceEquals(c1, null) && ReferenceEquals(c2, null))
                return true;
            if (ReferenceEquals(c1, null) || ReferenceEquals(c2, null))
                return false;

            return Math.Round(c1.GetValue(AccelerationUnitEnum.Exact),2) == Math.Round(c2.GetValue(AccelerationUnitEnum.Exact),2);
        }

        /// <summary>
        /// Unlike ==, this compares the exact values without rounding. It only accepts objects
        /// whose runtime type is exactly AccelerationValue.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(AccelerationValue))
                return false;
            return GetValue(AccelerationUnitEnum.Exact) == ((AccelerationValue)obj).GetValue(AccelerationUnitEnum.Exact);
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Mirrors ==, including the null handling and the two-decimal rounding.
        /// </summary>
        public static bool operator !=(AccelerationValue c1, AccelerationValue c2)
        {
            if (ReferenceEquals(c1, null) && ReferenceEquals(c2, null))
                return false;
            if (ReferenceEquals(c1, null) || ReferenceEquals(c2, null))
                return true;

            return !(Math.Round(c1.GetValue(AccelerationUnitEnum.Exact),2) == Math.Round(c2.GetValue(AccelerationUnitEnum.Exact),2));
        }

        public static bool operator >(AccelerationValue c1, AccelerationValue c2)
        {
            return c1.GetValue(AccelerationUnitEnum.Exact) > c2.GetValue(AccelerationUnitEnum.Exact);
        }

        public static bool operator <(AccelerationValue c1, AccelerationValue c2)
        {
            return c1.GetValue(AccelerationUnitEnum.Exact) < c2.GetValue(AccelerationUnitEnum.Exact);
        }
    }
}
