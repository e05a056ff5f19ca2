/*
 * Holds one configuration option whose value is an integer time bounded by MinValue and MaxValue,
 * displayed and logged through TimeValueConverter's formatting and unit helpers. Writes through
 * Value are clamped to the bounds, logged and announced with the base class's value-changed event.
 * Replace merges another option of the same type in, then notifies each depending option.
 * Serialize writes the value with its bounds as XML attributes, and DeSerialize parses them back
 * so the caller can construct a new instance.
 */
using System;

using System.Collections.Generic;

using System.Xml;

using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;

using static MCU_VI.Logic.Service.DisplayOptionsManagement;

namespace MCU_VI.Logic.Service
{
    public class OptionTime : Option
    {

        int MyIntValue;

        /// <summary>
        /// These bounds are used by the setter and by internal replacements; changing them does not
        /// re-clamp the current value.
        /// </summary>
        public int MinValue;
        public int MaxValue;

        public int Value
        {

            get
            {
                return MyIntValue;
            }



            set
            {


                // Clamping tests the minimum first, so with Min 0 and Max 60 a write of 75 stores
                // 60. With inverted bounds, Min 10 and Max 5, a write of 7 becomes 10 and then 5.
                if (value < MinValue)

                    value = MinValue;

                if (value > MaxValue)

                    value = MaxValue;



                // There is no equality check here, so every write logs and fires the event, even
                // when the clamped value is unchanged.
                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Set Option " + OptionNumber.ToString() + ": " + TimeValueConverter.FormatTime(value) + " " + TimeValueConverter.GetUnitStringForTime((uint)value));


                MyIntValue = value;

                FireValueChangedEvent();


            }

        }

        internal OptionTime Copy(int newValue)
        {
            // Copy keeps this option's bounds and passes readOptionFromMSR as false.
            return new OptionTime(OptionNumber, OptionName, OptionInfo, OptionalUnitString, OptionCategory, Hierarchy, newValue, MinValue, MaxValue, DependingOptions, MSROptionToSet, false);
        }

        string MyOptionalUnitString = "";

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





        internal OptionTime(OptionsManagement.AvailableOptions number, Dictionary<Language, string> names, Dictionary<Language, string> infos, string unitString, Category category, HierarchyEnum hierarchy, int value, int min, int max, List<Option> dependingOptions = null, string msrOptionToSet = "", bool readOptionFromMSR = false) : base(number, names, infos, unitString, category, hierarchy, dependingOptions, msrOptionToSet, readOptionFromMSR)

        {

            // The initial value is stored as given, without clamping to min and max.
            MyIntValue = value;

            MinValue = min;

            MaxValue = max;

        }

        public override void Replace(Option optionToReplace, bool internalReplacement)
        {
            if (optionToReplace.GetType() != typeof(OptionTime))
                throw new Exception("wrong type");

            // A difference in the bounds alone also enters this branch, yet only the value is
            // taken over; this option keeps its own MinValue and MaxValue.
            if (Value != ((OptionTime)optionToReplace).Value ||
                MinValue != ((OptionTime)optionToReplace).MinValue ||
                MaxValue != ((OptionTime)optionToReplace).MaxValue
                )
            {
                // The internal path clamps the incoming value to this option's bounds itself and
                // fires the event without a log entry; the other path relies on the setter for
                // clamping and logging.
                if (internalReplacement == true)
                {
                    int v = ((OptionTime)optionToReplace).Value;
                    if (v < MinValue)
                        v = MinValue;
                    if (v > MaxValue)
                        v = MaxValue;
                    MyIntValue = v;
                    FireValueChangedEvent();
                }
                else
                {
                    Value = ((OptionTime)optionToReplace).Value;
                }
            }


            // Depending options are notified on every call, whether or not anything changed.
            if (DependingOptions != null)

            {

                foreach (Option op in DependingOptions)

                {

                    CallMasterOptionChanged(new MasterOptionValueChangedEventArgs(op));

                }

            }
        }

        public override string ValueToString()
        {
            return TimeValueConverter.FormatTime(MyIntValue) + " " + TimeValueConverter.GetUnitStringForTime((uint)MyIntValue);
        }

        internal override void Serialize(XmlWriter wr)
        {


            wr.WriteStartElement("Option");
            wr.WriteAttributeString("Type", GetType().ToString());
            wr.WriteAttributeString("Number", ((int)OptionNumber).ToString());


            // The bounds travel as attributes so that DeSerialize can return them through its out
            // parameters.
            wr.WriteAttributeString("Min", MinValue.ToString());
            wr.WriteAttributeString("Max", MaxValue.ToString());

            wr.WriteValue(Value);
            wr.WriteEndElement();
        }

        /// <summary>
        /// Throws if the Min or Max attribute is missing, or if any of the three texts is not a
        /// valid integer.
        /// </summary>
        internal static int DeSerialize(XmlNode nodeOption, out int min, out int max)
        {
            min = (int.Parse(nodeOption.Attributes["Min"].Value.ToString()));
            max = (int.Parse(nodeOption.Attributes["Max"].Value.ToString()));

            return int.Parse(nodeOption.InnerText);
        }
    }
}
