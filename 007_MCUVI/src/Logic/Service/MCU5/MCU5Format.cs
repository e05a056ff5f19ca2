/*
 * Describes how a device value is scaled and shown: factor and divisor, a dimension with its step,
 * a table kind, a device lookup table and a minimum count of integral digits. One constructor
 * takes the step explicitly, and the other derives it from factor over divisor and picks a
 * dimension when none is named. Serialize writes a Format element, and Deserialize reads it back
 * through the explicit-step constructor, so a stored step is restored as written rather than
 * recomputed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace MCU_VI.Logic.Service.MCU5
{
    class MCU5Format
    {
        public double Factor;
        public double Divisor;
        public MCU5Dimension Dimension;
        public float Step;
        public MCU5OptionBase.EnumTableInfo TableInfo;
        public List<int> DeviceTable;

        public bool StepSet;
        public int MinIntegralDigits;

        /// <summary>
        /// Used by Deserialize. dimensionId must name a Dimensions member (see
        /// getDimensionByString), and the step goes both into Step and into the dimension.
        /// </summary>
        public MCU5Format(long factor, long divisor, string dimensionId, MCU5OptionBase.EnumTableInfo tableInfo, float step, int minIntegralDigits)
        {
            MinIntegralDigits = minIntegralDigits;

            Divisor = divisor;
            Factor = factor;
            Dimension = MCU5Dimension.getDimensionByString(dimensionId, step);
            this.Step = step;
            StepSet = true;
            TableInfo = tableInfo;
            DeviceTable = new List<int>();
        }

        public MCU5Format(long factor, long divisor, string dimensionId, MCU5OptionBase.EnumTableInfo tableInfo, int minIntegralDigits)
        {
            MinIntegralDigits = minIntegralDigits;

            Divisor = divisor;
            Factor = factor;
            // Example: factor 1 and divisor 10 give 0.1. Because the division is done in double, a
            // divisor of 0 gives infinity, or NaN when factor is also 0.
            Step = (float)(factor / (double)divisor); //this leads to wrong values e.g. for dimension time but is not used by dictionaryMinMax
            if (dimensionId != null)
            {
                Dimension = MCU5Dimension.getDimensionByString(dimensionId, Step);
            }
            else
            {
                // When no dimension is named, a dictionaryMinMax table maps to tableIndex and
                // every other table kind maps to integer.
                if (tableInfo == MCU5OptionBase.EnumTableInfo.dictionaryMinMax)
                {
                    Dimension = MCU5Dimension.getDimensionByString("tableIndex", Step);
                }
                else
                {
                    Dimension = MCU5Dimension.getDimensionByString("integer", Step);
                }
            }
            StepSet = true;
            TableInfo = tableInfo;
            DeviceTable = new List<int>();
        }
        public void Serialize(XmlWriter writer)
        {
            // The step is written with en-US digits and no group separator, so the decimal point
            // is a period whatever the current culture, and Deserialize parses it with the same
            // settings. Factor and Divisor hold whole numbers that came from long values and are
            // read back with long.Parse.
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            nfi.NumberGroupSeparator = "";
            writer.WriteStartElement("Format");
            writer.WriteAttributeString("Factor", Factor.ToString());
            writer.WriteAttributeString("minIntegralDigits", MinIntegralDigits.ToString());
            writer.WriteAttributeString("Divisor", Divisor.ToString());
            writer.WriteAttributeString("DimensionType", Dimension.DimensionType.ToString());
            writer.WriteAttributeString("TableInfo", Enum.GetName(typeof(MCU5OptionBase.EnumTableInfo), TableInfo));
            // The dimension's copy of the step is written. Both constructors set it to the same
            // value as Step.
            writer.WriteAttributeString("StepFromDeviceUnitToStandardUnit", Dimension.stepfromDeviceUnitToStandardUnit.ToString(nfi));
            writer.WriteStartElement("DeviceTable");
            if (DeviceTable != null)
                foreach (int entry in DeviceTable)
                {
                    writer.WriteStartElement("Entry");
                    writer.WriteValue(entry.ToString());
                    writer.WriteEndElement();
                }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        public static MCU5Format Deserialize(XmlNode optionNode)
        {
            XmlNode format = optionNode.SelectSingleNode("Format");
            if (format == null) return null;
            long factor, divisor;
            string dimension;
            int minIntegralDigits;
            MCU5OptionBase.EnumTableInfo tableInfo;
            factor = long.Parse(format.Attributes["Factor"].Value);
            divisor = long.Parse(format.Attributes["Divisor"].Value);
            minIntegralDigits = int.Parse(format.Attributes["minIntegralDigits"].Value);
            dimension = format.Attributes["DimensionType"].Value;
            tableInfo = (MCU5OptionBase.EnumTableInfo)Enum.Parse(typeof(MCU5OptionBase.EnumTableInfo), format.Attributes["TableInfo"].Value);
            NumberFormatInfo nfi = new CultureInfo("en-US").NumberFormat;
            nfi.NumberGroupSeparator = "";
            float step = float.Parse(format.Attributes["StepFromDeviceUnitToStandardUnit"].Value, NumberStyles.Number, nfi);
            MCU5Format f = new MCU5Format(factor, divisor, dimension, tableInfo, step, minIntegralDigits);
            // Each child node of DeviceTable is parsed as an int in document order. If the
            // DeviceTable element is missing, the foreach throws.
            foreach (XmlNode entry in format.SelectSingleNode("DeviceTable"))
            {
                f.DeviceTable.Add(int.Parse(entry.InnerText));
            }

            return f;
        }
    }
}
