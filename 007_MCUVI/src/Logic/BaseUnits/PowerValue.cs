/*
 * Wraps a power value whose only unit is the watt, so every conversion is the identity and a
 * request for any other unit throws. It also offers static helpers relating power, torque and
 * rotation speed in rpm. Equals and GetHashCode read the value through the display unit held by
 * DisplayOptionsManagement, while the operators read it in watts directly.
 */
using MCU_VI.Logic.Service;
using System;

namespace MCU_VI.Logic.BaseUnits
{
    public class PowerValue
    {
        public enum PowerUnitEnum
        {
            W
        }

        public PowerUnitEnum PowerUnit;

        public double Value;

        /// <summary>
        /// Only the exact text that GetUnitString produces for W is accepted.
        /// </summary>
        public static PowerUnitEnum GetUnitType(string type)
        {
            if (type.Equals(GetUnitString(PowerUnitEnum.W)))
                return PowerUnitEnum.W;

            throw new System.Exception("type not found");
        }

        public static string GetCurrentUnitString()
        {
            if (DisplayOptionsManagement.GetInstance.CurrentPowerUnit == PowerUnitEnum.W)
                return "W";

            throw new System.Exception("unit not found");
        }

        public static string GetUnitString(PowerUnitEnum unit)
        {
            if (unit == PowerUnitEnum.W)
                return "W";

            throw new System.Exception("unit not found");
        }

        /// <summary>
        /// Power is 2π times torque times revolutions per second. Example: 10 N·m at 60 rpm gives
        /// 2π·10·1 ≈ 62.83 W.
        /// </summary>
        public static double GetPower(double torque, double rpm)
        {
            return 2 * Math.PI * torque * rpm / 60; //rpm is turns per minute --> Umfang x rpm : 60
        }

        /// <summary>
        /// Inverse of GetPower: 62.83 W at 60 rpm gives about 10 N·m. With rpm 0 the double
        /// division yields Infinity, or NaN when power is also 0, rather than an exception.
        /// </summary>
        public static double GetTorque(double power, double rpm)
        {
            return power / (2 * Math.PI * (rpm / 60)); //rpm is turns per minute --> power / (Umfang x rpm / 60)
        }

        public static double GetValue(double value, PowerUnitEnum source, PowerUnitEnum destination)
        {
            if (source == destination)
                return value;

            throw new System.Exception("unknown elevation unit");
        }

        /// <summary>
        /// Compares through GetValueForCurrentUnit, so it throws when either value's unit differs
        /// from the current display power unit.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(PowerValue))
                return false;

            return GetValueForCurrentUnit().Equals(((PowerValue)obj).GetValueForCurrentUnit());
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            return GetValueForCurrentUnit().GetHashCode();
        }

        /// <summary>
        /// Changes value and unit in place. Because the hash code is taken from Value, this also
        /// alters the hash of an instance already stored in a hashed collection.
        /// </summary>
        public void SetValue(double val, PowerUnitEnum unit)
        {
            Value = val;
            PowerUnit = unit;
        }

        /// <summary>
        /// Returns Value only when the requested unit is the stored one; any other unit throws.
        /// </summary>
        public double GetValue(PowerUnitEnum powerUnit)
        {
            if (PowerUnit == powerUnit)
                return Value;

            throw new Exception();
        }
        
        public double GetValueForCurrentUnit()
        {
            if (PowerUnit == DisplayOptionsManagement.GetInstance.CurrentPowerUnit)
                return Value;

            throw new Exception();
        }

        /// <summary>
        /// Two nulls are equal and a single null is unequal; otherwise watt values are compared
        /// exactly. The ordering operators below need both operands to be non-null.
        /// </summary>
        public static bool operator ==(PowerValue c1, PowerValue c2)
        {
            if (ReferenceEquals(c1, null) && ReferenceEquals(c2, null))
                return true;
            if (ReferenceEquals(c1, null) || ReferenceEquals(c2, null))
                return false;

            return c1.GetValue(PowerUnitEnum.W) == c2.GetValue(PowerUnitEnum.W);
        }

        public static bool operator !=(PowerValue c1, PowerValue c2)
        {
            if (ReferenceEquals(c1, null) && ReferenceEquals(c2, null))
                return false;
            if (ReferenceEquals(c1, null) || ReferenceEquals(c2, null))
                return true;

            return !(c1.GetValue(PowerUnitEnum.W) == c2.GetValue(PowerUnitEnum.W));
        }

        public static bool operator >=(PowerValue c1, PowerValue c2)
        {
            return c1.GetValue(PowerUnitEnum.W) >= c2.GetValue(PowerUnitEnum.W);
        }

        public static bool operator <=(PowerValue c1, PowerValue c2)
        {
            return c1.GetValue(PowerUnitEnum.W) <= c2.GetValue(PowerUnitEnum.W);
        }

        public static bool operator >(PowerValue c1, PowerValue c2)
        {
            return c1.GetValue(PowerUnitEnum.W) > c2.GetValue(PowerUnitEnum.W);
        }

        public static bool operator <(PowerValue c1, PowerValue c2)
        {
            return c1.GetValue(PowerUnitEnum.W) < c2.GetValue(PowerUnitEnum.W);
        }

        /// <summary>
        /// The single-argument form always stores watts.
        /// </summary>
        public PowerValue(double powerValue)
        {
            PowerUnit = PowerUnitEnum.W;
            Value = powerValue;
        }

        public PowerValue(double powerValue, PowerUnitEnum unit)
        {
            PowerUnit = unit;
            Value = powerValue;
        }

        /*
        * Return the string representation with the requested unit.
        */
        public string GetValueString(PowerUnitEnum destination, int decimals = 0)
        {
            return GetValueString(Value, PowerUnit, destination, decimals);
        }

        public string GetValueStringForCurrentUnit(int decimals)
        {
            return GetValueString(Value, PowerUnit, DisplayOptionsManagement.GetInstance.CurrentPowerUnit, decimals);
        }

        /// <summary>
        /// Formats the value as given, using "N" and the decimal count in MyCurrentCulture. For
        /// example, 62.83 with decimals 0 becomes "63".
        /// </summary>
        public static string GetValueString(double value, PowerUnitEnum source, PowerUnitEnum destination, int decimals)
        {
            double newValue = value;
            if (source != destination)
                newValue = value;

            return newValue.ToString("N" + decimals, DisplayOptionsManagement.MyCurrentCulture);
        }

        public PowerValue Copy()
        {
            return new PowerValue(Value, PowerUnit);
        }
    }
}
