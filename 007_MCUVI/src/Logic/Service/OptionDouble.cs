/*
 * Holds a numeric setting bounded by MinValue and MaxValue. Every write through Value, Replace or
 * the constructor is clamped into that range, and only an actual change is logged and raised as
 * ValueChanged. Replace then notifies each depending option. Serialize writes the decimal digits,
 * the bounds and the value as attributes and text of an Option element using SerializeCulture, and
 * DeSerialize reads them back for the caller to pass into the constructor.
 */
using MCU_VI.GUI.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace MCU_VI.Logic.Service
{
    public class OptionDouble : Option
    {
        private double MyDoubleValue;
        /// <summary>
        /// This is a public field, so assigning it later does not re-clamp the current value; the
        /// bound takes effect on the next write to Value or Replace.
        /// </summary>
        public double MinValue = 0;
        public double Value
        {
            get
            {
                return MyDoubleValue;
            }
            set
            {
                // The minimum is checked before the maximum. With MinValue 10 and MaxValue 5, a
                // value of 2 becomes 10 and then 5, so the maximum wins when the bounds cross.
                if (value < MinValue)
                {
                    value = MinValue;
                }
                if (value > MaxValue)
                {
                    value = MaxValue;
                }
                // The comparison is exact, so a clamped value equal to the stored one ends the
                // call with no log and no event.
                if (value == MyDoubleValue)
                {
                    return;
                }

                // The log always shows two decimals ("N2"), whatever DecimalPlaces holds.
                Logger.Instance.Log(Logger.LogLevel.LifeTime,
                    "Set Option " + OptionNumber.ToString() + ": " + value.ToString("N2"));

                MyDoubleValue = value;

                FireValueChangedEvent();
            }
        }

        public int DecimalPlaces = 1;

        internal override string OptionalUnitString
        {
            get
            {
                return MyOptionalUnitString;
            }
            set
            {
                MyOptionalUnitString = value;
            }
        }

        public override void Replace(Option optionToReplace, bool internalReplacement)
        {
            if (optionToReplace.GetType() != typeof(OptionDouble))
            {
                throw new Exception("wrong type");
            }

            if (Value != ((OptionDouble)optionToReplace).Value)
            {
                // The internal path repeats the same clamp by hand and skips the log line, but the
                // event is still raised.
                if (internalReplacement)
                {
                    double newValueReplacement = ((OptionDouble)optionToReplace).Value;
                    if (newValueReplacement < MinValue)
                    {
                        newValueReplacement = MinValue;
                    }
                    if (newValueReplacement > MaxValue)
                    {
                        newValueReplacement = MaxValue;
                    }
                    MyDoubleValue = newValueReplacement;
                    FireValueChangedEvent();
                }
                else
                {
                    Value = ((OptionDouble)optionToReplace).Value;
                }
            }

            if (DependingOptions != null)
            {
                foreach (Option option in DependingOptions)
                {
                    CallMasterOptionChanged(new MasterOptionValueChangedEventArgs(option));
                }
            }
        }

        internal OptionDouble Copy(double newValue)
        {
            // Passes the current bounds, decimal places and dependents; the constructor then
            // clamps newValue into those bounds.
            return new OptionDouble(OptionNumber, OptionName, OptionInfo, OptionalUnitString, OptionCategory, Hierarchy, newValue, DecimalPlaces, MinValue, MaxValue, DependingOptions, MSROptionToSet);
        }

        string MyOptionalUnitString = "";

        public double MaxValue = 100;

        internal OptionDouble(OptionsManagement.AvailableOptions number,
            Dictionary<DisplayOptionsManagement.Language, string> names,
            Dictionary<DisplayOptionsManagement.Language, string> infos,
            string unitString, Option.Category category, HierarchyEnum hierarchy,
            double value, int decimalplaces, double minValue, double maxValue,
            List<Option> dependingOptions = null, string msrOptionToSet = "",bool readOptionFromMSR = false)
            : base(number, names, infos, unitString, category, hierarchy, dependingOptions, msrOptionToSet, readOptionFromMSR)
        {
            MyDoubleValue = value;
            DecimalPlaces = decimalplaces;
            MinValue = minValue;
            MaxValue = maxValue;

            // All fields are set first, and the initial value is then clamped against the passed
            // bounds; for example, value 150 with bounds 0..100 is stored as 100.
            if (MyDoubleValue > maxValue)
            {
                MyDoubleValue = maxValue;
            }
            if (MyDoubleValue < minValue)
            {
                MyDoubleValue = minValue;
            }
        }

        public override string ValueToString()
        {
            string unit = "";
            // A unit starting with "@" is looked up through GuiHelper.GetString without the "@".
            // Any other unit is appended as written, and a null unit leaves the unit empty.
            if (OptionalUnitString != null)
            {
                if (OptionalUnitString.StartsWith("@"))
                {
                    unit = (GuiHelper.GetString(OptionalUnitString.Substring(1)));
                }
                else
                {
                    unit = (OptionalUnitString);
                }
            }
            // The result always has one decimal with group separators of the current culture; for
            // example, 12.345 with unit "V" gives "12.3 V" under an English culture.
            return MyDoubleValue.ToString("N1") + " " + unit;
        }

        internal override void Serialize(System.Xml.XmlWriter wr)
        {
            wr.WriteStartElement("Option");
            wr.WriteAttributeString("Type", this.GetType().ToString());
            wr.WriteAttributeString("Number", ((int)OptionNumber).ToString());

            wr.WriteAttributeString("DecimalDigits", DecimalPlaces.ToString());
            // The bounds are written with two decimals and SerializeCulture group separators,
            // which is why DeSerialize rounds them to two places when reading.
            wr.WriteAttributeString("MinValue", MinValue.ToString("N2", SerializeCulture));
            wr.WriteAttributeString("MaxValue", MaxValue.ToString("N2", SerializeCulture));

            // The value itself is written without a fixed format, so all its digits are kept.
            wr.WriteValue(Value.ToString(SerializeCulture));
            wr.WriteEndElement();
        }

        internal static double DeSerialize(System.Xml.XmlNode node,
            out int decimalPlaces, out double minValue, out double maxValue)
        {
            // If the DecimalDigits, MinValue or MaxValue attribute is missing, the indexer returns
            // null and reading its Value throws.
            decimalPlaces = int.Parse(node.Attributes["DecimalDigits"].Value.ToString());
            // Double.Parse with only a format provider accepts group separators, which the "N2"
            // formatting produces for magnitudes of 1000 or more.
            minValue = Math.Round(Double.Parse(node.Attributes["MinValue"].Value.ToString(), SerializeCulture), 2);
            maxValue = Math.Round(Double.Parse(node.Attributes["MaxValue"].Value.ToString(), SerializeCulture), 2);
            return Double.Parse(node.InnerText, SerializeCulture);
        }
    }
}
