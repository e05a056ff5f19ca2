/*
 * Stores an energy amount with its unit, kcal or kJ, converts it to either unit and formats it for
 * display in the unit currently chosen in DisplayOptionsManagement. Conversion multiplies by
 * 4.1868 from kcal to kJ and by 0.239 from kJ to kcal, and the comparison operators compare both
 * sides in kcal.
 */
using MCU_VI.Logic.Service;
using System;

namespace MCU_VI.Logic.BaseUnits
{
    public class EnergyValue
    {
        public enum EnergyUnitEnum
        {
            kcal = 0, kj
        };

        public EnergyUnitEnum EnergyUnit;
        public double Value;

        /// <summary>
        /// Matches exactly kcal or kj in lower case and throws for any other string.
        /// </summary>
        public static EnergyUnitEnum GetUnitType(string type)
        {
            if (type.Equals(GetUnitString(EnergyUnitEnum.kcal)))
            {
                return EnergyUnitEnum.kcal;
            }
            else if (type.Equals(GetUnitString(EnergyUnitEnum.kj)))
            {
                return EnergyUnitEnum.kj;
            }

            throw new Exception("type not found");
        }

        public static string GetUnitString(EnergyUnitEnum unit)
        {
            if (unit == EnergyUnitEnum.kcal)
                return "kcal";
            else if (unit == EnergyUnitEnum.kj)
                return "kj";
            else
                throw new Exception("unit not found");
        }
        public static string GetCurrentUnitString()
        {
            return GetUnitString(DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit);
        }

        /// <summary>
        /// The two factors are not exact inverses: 100 kcal gives 418.68 kJ, and converting that
        /// back gives 100.06452 kcal. Neither result is rounded.
        /// </summary>
        public static double GetValue(double value, EnergyUnitEnum source, EnergyUnitEnum destination)
        {
            if (source == destination) return value;

            if (source == EnergyUnitEnum.kcal)
            {//kcal->kj
                 return value * 4.1868;
            }
            else if (source == EnergyUnitEnum.kj)
            {//kj->kcal
                return value * 0.239;
            }
            else
            {
                throw new Exception("unknown elevation unit");
            }
        }

        public double GetValue(EnergyUnitEnum energyUnit)
        {
            return GetValue(Value, EnergyUnit, energyUnit);
        }

        #region constructor

        /// <summary>
        /// A value given without a unit is taken as kcal.
        /// </summary>
        public EnergyValue(double energyValue)
        {
            EnergyUnit = EnergyUnitEnum.kcal;
            Value = energyValue;
        }

        public EnergyValue(double energyValue, EnergyUnitEnum unit)
        {
            EnergyUnit = unit;
            Value = energyValue;
        }

        public EnergyValue Copy()
        { return new EnergyValue(Value, EnergyUnit); }

        #endregion

        #region ValueString

        public string GetValueString(EnergyUnitEnum destination, int decimals)
        { return GetValueString(Value, EnergyUnit, destination, decimals); }

        public string GetValueStringForCurrentUnit(int decimals)
        { return GetValueString(Value, EnergyUnit, DisplayOptionsManagement.GetInstance.CurrentEnergyConsumptionUnit, decimals); }

        /// <summary>
        /// Formats with N and the given number of decimals in the current culture; for example, 1
        /// kcal shown as kJ with 1 decimal gives 4.2.
        /// </summary>
        public static string GetValueString(double value, EnergyUnitEnum source, EnergyUnitEnum destination, int decimals)
        {
            return GetValue(value, source, destination).ToString("N" + decimals.ToString(), DisplayOptionsManagement.MyCurrentCulture);
        }
        #endregion


        /// <summary>
        /// Only ordering operators are defined, so == on two EnergyValue objects compares
        /// references, and both operands here must be non-null.
        /// </summary>
        public static bool operator >= (EnergyValue c1, EnergyValue c2) { return (c1.GetValue(EnergyUnitEnum.kcal) >= c2.GetValue(EnergyUnitEnum.kcal)); }
        public static bool operator <= (EnergyValue c1, EnergyValue c2) { return (c1.GetValue(EnergyUnitEnum.kcal) <= c2.GetValue(EnergyUnitEnum.kcal)); }
        public static bool operator > (EnergyValue c1, EnergyValue c2) { return (c1.GetValue(EnergyUnitEnum.kcal) > c2.GetValue(EnergyUnitEnum.kcal)); }
        public static bool operator < (EnergyValue c1, EnergyValue c2) { return (c1.GetValue(EnergyUnitEnum.kcal) < c2.GetValue(EnergyUnitEnum.kcal)); }
    }
}
