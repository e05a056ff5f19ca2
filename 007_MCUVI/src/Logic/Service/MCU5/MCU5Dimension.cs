/*
 * Pairs a dimension kind with the factor that converts a device unit into the standard unit.
 * Because the constructor is private, instances come only from getDimensionByString, which parses
 * the kind from its enum name.
 */
using System;

namespace MCU_VI.Logic.Service.MCU5
{
    class MCU5Dimension
    {
        /// <summary>
        /// Members are looked up by name, and MCU5Format stores this name in its DimensionType
        /// attribute, so renaming a member stops stored formats from loading.
        /// </summary>
        public enum Dimensions { length, time, Switch, speed, tableIndex, weight, grade, integer };

        public Dimensions DimensionType;

        private int DigitprecisionForCurrentUnit;
        public float stepfromDeviceUnitToStandardUnit;

        private MCU5Dimension(Dimensions dimension, float step)
        {
            DimensionType = dimension;
            stepfromDeviceUnitToStandardUnit = step;
        }

        private void CalculateDigitPrecision(float step)
        {
            if (step < 0)
            {
                DigitprecisionForCurrentUnit = 0;
                return;
            }
            if (step >= 1)
            {
                if ((int)(step * 10.0) % 10 == 0)
                    DigitprecisionForCurrentUnit = 0;
                else
                    DigitprecisionForCurrentUnit = 1;
                return;
            }
            if (step == 0)
            {
                DigitprecisionForCurrentUnit = 0;
                return;
            }

            float num = step;
            int digits = 0;
            while (num + 0.01 < 1)
            {
                digits++;
                num *= 10;
            }

            if ((int)(num * 10.0) % 10 == 0)
            {
                DigitprecisionForCurrentUnit = digits;
                return;
            }
            else
            {
                DigitprecisionForCurrentUnit = digits;
                return;
            }


        }


        /// <summary>
        /// Enum.Parse is case-sensitive here, so the lowercase id switch is mapped to the member
        /// Switch. Every other id must match a member name exactly or Enum.Parse throws
        /// ArgumentException, and a null id throws on the Equals call. The step is stored
        /// unchanged.
        /// </summary>
        public static MCU5Dimension getDimensionByString(string DimensionId, float step)
        {
            if (DimensionId.Equals("switch"))
                DimensionId = "Switch";
            MCU5Dimension result = new MCU5Dimension((MCU5Dimension.Dimensions)Enum.Parse(typeof(MCU5Dimension.Dimensions), DimensionId), step);
            return result;
        }
    }
}
