/*
 * Stores a weight in kg or lbs, converts between them with 0.45359237 kg per pound and formats it
 * for the unit currently chosen in DisplayOptionsManagement. Both constructors reject negative
 * values with an exception.
 */
using MCU_VI.Logic.Service;
using System;

namespace MCU_VI.Logic.BaseUnits
{
    public class WeightValue
    {
        public enum WeightUnitEnum
        {
            kg = 0, lbs
        };

        public WeightUnitEnum WeightUnit;
        public double Value;

        public static string GetUnitString(WeightUnitEnum unit)
        {
            if (unit == WeightUnitEnum.kg)
                return "kg";
            else if (unit == WeightUnitEnum.lbs)
                return "lbs";
            else
                throw new Exception("unit not found");
        }

        public static string GetCurrentUnitString()
        {
            return GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
        }

        /// <summary>
        /// kg to lbs divides and lbs to kg multiplies, so 1 kg gives 2.2046 lbs and 10 lbs gives
        /// 4.5359237 kg; results are not rounded.
        /// </summary>
        public static double GetValue(double value, WeightUnitEnum source, WeightUnitEnum destination)
        {
            if (source == destination) return value;

            switch (source)
            {
                case WeightUnitEnum.kg:
                    return value / 0.45359237;
                case WeightUnitEnum.lbs:
                    return value * 0.45359237;
                default:
                    throw new Exception("unknown weight unit");
            }
        }

        public double GetValue(WeightUnitEnum weightUnit)
        {
            return GetValue(Value, WeightUnit, weightUnit);
        }


        /// <summary>
        /// Zero is accepted and only values below 0 throw; a value given without a unit is taken as
        /// kg.
        /// </summary>
        public WeightValue(double weightvalue)
        {
            if (weightvalue < 0)
            {
                throw new Exception("Distance values must be greater than 0");
            }
            WeightUnit = WeightUnitEnum.kg;
            Value = weightvalue;
        }

        public WeightValue(double weightValue, WeightUnitEnum unit)
        {
            if (weightValue < 0)
            {
                throw new Exception("Distance values must be greater than 0");
            }
            WeightUnit = unit;
            Value = weightValue;
        }

        #region ValueString

        public string GetValueString(WeightUnitEnum destination, int decimals)
        { return GetValueString(Value, WeightUnit, destination, decimals); }


        /// <summary>
        /// Copy runs through the constructor again, so it throws if the public Value field was set
        /// negative after construction.
        /// </summary>
        public WeightValue Copy()
        {
            return new WeightValue(Value, WeightUnit);
        }

        public string GetValueStringForCurrentUnit(int decimals)
        { return GetValueString(Value, WeightUnit, DisplayOptionsManagement.GetInstance.CurrentWeightUnit, decimals); }

        /// <summary>
        /// Formats with N and the given number of decimals in the current culture; for example, 1
        /// kg shown in lbs with 1 decimal gives 2.2.
        /// </summary>
        public static string GetValueString(double value, WeightUnitEnum source, WeightUnitEnum destination, int decimals)
        {
            return GetValue(value, source, destination).ToString("N" + decimals.ToString(), DisplayOptionsManagement.MyCurrentCulture);
        }

        #endregion
    }
}
