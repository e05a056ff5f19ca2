/*
 * Holds an elevation setting as a BaseUnits.ElevationValue bounded by MinValue and MaxValue. The
 * Value setter and the bound setters keep the value inside that range, storing a Copy() of a bound
 * when clamping, and only a real change is logged (in percent) and raised as ValueChanged. Replace
 * takes another OptionElevation's value, also takes its bounds when this is RM_MaxElevation_222,
 * and then notifies each depending option. Serialize stores the bounds and value in percent with
 * two decimals, and DeSerialize rebuilds them as percent values rounded to two places.
 */
using MCU_VI.GUI.Common;
using System;
using System.Collections.Generic;

namespace MCU_VI.Logic.Service
{
    class OptionElevation : Option
    {
        /// <summary>
        /// Ordering and equality of these values use the operators defined on ElevationValue.
        /// </summary>
        private BaseUnits.ElevationValue MyElevationValue;
        private BaseUnits.ElevationValue MyMinValue;
        private BaseUnits.ElevationValue MyMaxValue;

        public BaseUnits.ElevationValue Value
        {
            get
            {
                return MyElevationValue;
            }
            set
            {
                // A value below the minimum is replaced by a copy of MinValue rather than the
                // bound object itself, and the maximum check then runs on that result.
                if (value < MinValue)
                {
                    value = MinValue.Copy();
                }
                if (value > MaxValue)
                {
                    value = MaxValue.Copy();
                }
                // Equality here uses ElevationValue's == operator; when nothing changed, there is
                // no log entry and no event.
                if (value == MyElevationValue)
                {
                    return;
                }

                // The log is always in percent with two decimals, whatever unit is currently
                // shown.
                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Set Option " + OptionNumber.ToString() + ": " + value.GetValueString(BaseUnits.ElevationValue.ElevationUnitEnum.Percent, 2) + " %");

                MyElevationValue = value;
                FireValueChangedEvent();

            }
        }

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
            if (optionToReplace.GetType() != typeof(OptionElevation))
            {
                throw new Exception("wrong type");
            }

            // For this one option, the bounds are taken over from the replacement before its value
            // is compared, so the new value is clamped against the new range.
            if (this.OptionNumber == OptionsManagement.AvailableOptions.RM_MaxElevation_222)
            {
                // MinValue is set before MaxValue, and each bound setter may already move the
                // current value through the Value setter, logging and raising ValueChanged before
                // the value comparison below.
                MinValue = ((OptionElevation)optionToReplace).MinValue;
                MaxValue = ((OptionElevation)optionToReplace).MaxValue;
            }

            // Uses the negated == operator of ElevationValue to detect a change.
            if (!(Value == ((OptionElevation)optionToReplace).Value))
            {

                // The internal path clamps by hand with copies of the bounds, writes the field
                // directly and skips the log line.
                if (internalReplacement)
                {
                    BaseUnits.ElevationValue newValueReplacement = ((OptionElevation)optionToReplace).Value;
                    if (newValueReplacement < MinValue)
                    {
                        newValueReplacement = MinValue.Copy();
                    }
                    if (newValueReplacement > MaxValue)
                    {
                        newValueReplacement = MaxValue.Copy();
                    }
                    MyElevationValue = newValueReplacement;
                    FireValueChangedEvent();
                }
                else
                {
                    Value = ((OptionElevation)optionToReplace).Value;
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

        internal OptionElevation Copy(BaseUnits.ElevationValue newValue)
        {
            // The copy shares this option's bound objects and dependents; the constructor clamps
            // newValue into those bounds.
            return new OptionElevation(OptionNumber, OptionName, OptionInfo, OptionalUnitString, OptionCategory, Hierarchy, newValue, MinValue, MaxValue, DependingOptions, MSROptionToSet);
        }

        string MyOptionalUnitString = "";

        internal OptionElevation(OptionsManagement.AvailableOptions number,
            Dictionary<DisplayOptionsManagement.Language, string> names,
            Dictionary<DisplayOptionsManagement.Language, string> infos,
            string unitString, Option.Category category, HierarchyEnum hierarchy,
            BaseUnits.ElevationValue value, BaseUnits.ElevationValue min,
            BaseUnits.ElevationValue max, List<Option> dependingOptions = null, string msrOptionToSet = "",
            bool readOptionFromMSR = false)
            : base(number, names, infos, unitString, category, hierarchy, dependingOptions, msrOptionToSet, readOptionFromMSR)
        {
            // The value field is assigned before the bounds, so the MinValue and MaxValue setters
            // compare against it.
            MyElevationValue = value;
            MinValue = min;
            MaxValue = max;


            // These final clamps check against the parameters and store copies of max or min. The
            // maximum is checked first here, so if the bounds cross, the minimum wins.
            if (MyElevationValue > max)
            {
                MyElevationValue = max.Copy();
            }
            if (MyElevationValue < min)
            {
                MyElevationValue = min.Copy();
            }
        }

        public BaseUnits.ElevationValue MinValue
        {
            get
            {
                return MyMinValue;
            }
            // Setting the minimum raises the current value to it through the Value setter when the
            // value is below it. That setter also clamps against MaxValue and may log and raise
            // ValueChanged.
            set
            {
                MyMinValue = value;
                if (Value < MyMinValue)
                {
                    Value = MyMinValue.Copy();
                }
            }
        }

        public BaseUnits.ElevationValue MaxValue
        {
            get
            {
                return MyMaxValue;
            }
            // Setting the maximum lowers the current value to a copy of it through the Value
            // setter when the value lies above it.
            set
            {
                MyMaxValue = value;
                if (Value > MyMaxValue)
                {
                    Value = MyMaxValue.Copy();
                }
            }
        }

        public override string ValueToString()
        {

            // Shown in the currently selected unit, with the decimal count from
            // OptionsManagement.DecimalsElevation, followed by that unit's label.
            return MyElevationValue.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) + " " + BaseUnits.ElevationValue.GetCurrentUnitString();
        }

        internal override void Serialize(System.Xml.XmlWriter wr)
        {

            wr.WriteStartElement("Option");
            wr.WriteAttributeString("Type", this.GetType().ToString());
            wr.WriteAttributeString("Number", ((int)OptionNumber).ToString());

            // The bounds and value are always stored in percent with two decimals, independent of
            // the display unit.
            wr.WriteAttributeString("min", MinValue.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent).ToString("N2", SerializeCulture));
            wr.WriteAttributeString("max", MaxValue.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent).ToString("N2", SerializeCulture));

            wr.WriteValue(Value.GetValue(BaseUnits.ElevationValue.ElevationUnitEnum.Percent).ToString("N2", SerializeCulture));
            wr.WriteEndElement();
        }

        internal static void DeSerialize(System.Xml.XmlNode node, out BaseUnits.ElevationValue elevation, out BaseUnits.ElevationValue min, out BaseUnits.ElevationValue max)
        {
            // Each number is parsed with SerializeCulture, rounded to two places and wrapped as a
            // percent value; a missing min or max attribute throws.
            min = new BaseUnits.ElevationValue(Math.Round(Double.Parse(node.Attributes["min"].Value, SerializeCulture), 2), BaseUnits.ElevationValue.ElevationUnitEnum.Percent);
            max = new BaseUnits.ElevationValue(Math.Round(Double.Parse(node.Attributes["max"].Value, SerializeCulture), 2), BaseUnits.ElevationValue.ElevationUnitEnum.Percent);
            elevation = new BaseUnits.ElevationValue(Math.Round(Double.Parse(node.InnerText, SerializeCulture), 2), BaseUnits.ElevationValue.ElevationUnitEnum.Percent);
        }
    }
}
