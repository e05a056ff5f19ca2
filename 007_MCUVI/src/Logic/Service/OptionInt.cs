/*
 * Holds an integer setting bounded by MinValue and MaxValue. The Value setter clamps, ignores
 * writes that change nothing, and otherwise logs and raises ValueChanged. The MinValue and
 * MaxValue setters also pull the current value back into range through that setter. Replace takes
 * another OptionInt's value, either directly or via the setter, and then notifies each depending
 * option. Serialize writes the bounds as attributes and the value as text of an Option element,
 * and DeSerialize returns them for the caller to construct a new option.
 */
using MCU_VI.GUI.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace MCU_VI.Logic.Service
{
    public class OptionInt : Option
    {
        private int MyIntValue;
        public int Value
        {
            get
            {
                return MyIntValue;
            }
            set
            {
                // The minimum is checked first and the maximum second, so if MinValue exceeds
                // MaxValue the result is MaxValue.
                if (value < MinValue)
                {
                    value = MinValue;
                }
                if (value > MaxValue)
                {
                    value = MaxValue;
                }
                // A value that is unchanged after clamping returns early, without logging or
                // raising ValueChanged.
                if (value == MyIntValue)
                {
                    return;
                }

                Logger.Instance.Log(Logger.LogLevel.LifeTime,
                    "Set Option " + OptionNumber.ToString() + ": " + value.ToString());

                MyIntValue = value;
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
            if (optionToReplace.GetType() != typeof(OptionInt))
            {
                throw new Exception("wrong type");
            }

            if (Value != ((OptionInt)optionToReplace).Value)
            {
                // Internal replacement clamps by hand and writes the field directly, so there is
                // no log line, but ValueChanged is still raised.
                if (internalReplacement)
                {
                    int newValueReplacement = ((OptionInt)optionToReplace).Value;
                    if (newValueReplacement < MinValue)
                    {
                        newValueReplacement = MinValue;
                    }
                    if (newValueReplacement > MaxValue)
                    {
                        newValueReplacement = MaxValue;
                    }
                    MyIntValue = newValueReplacement;
                    FireValueChangedEvent();
                }
                else
                {
                    Value = ((OptionInt)optionToReplace).Value;
                }
            }

            // Depending options are notified on every call, whether or not the value changed.
            if (DependingOptions != null)
            {
                foreach (Option option in DependingOptions)
                {
                    CallMasterOptionChanged(new MasterOptionValueChangedEventArgs(option));
                }
            }
        }

        private int MyMinValue;
        public int MinValue
        {
            get
            {
                return MyMinValue;
            }
            set
            {
                // The bound is stored first, and the current value is then raised to it via the
                // Value setter, which may log and raise ValueChanged.
                MyMinValue = value;
                if (Value < MyMinValue)
                {
                    Value = MyMinValue;
                }
            }
        }

        /// <summary>
        /// This default maximum of 100 is still in effect while the constructor assigns MinValue,
        /// before MaxValue is set.
        /// </summary>
        private int MyMaxValue = 100;
        public int MaxValue
        {
            get
            {
                return MyMaxValue;
            }
            set
            {
                MyMaxValue = value;
                if (Value > MyMaxValue)
                {
                    Value = MyMaxValue;
                }
            }
        }

        string MyOptionalUnitString = "";

        internal OptionInt(OptionsManagement.AvailableOptions number,
            Dictionary<DisplayOptionsManagement.Language, string> names,
            Dictionary<DisplayOptionsManagement.Language, string> infos,
            string unitString, Option.Category category, HierarchyEnum hierarchy,
            int value, int min,
            int max, List<Option> dependingOptions = null, string msrOptionToSet = "", bool readOptionFromMSR = false)
            : base(number, names, infos, unitString, category, hierarchy,
                  dependingOptions,msrOptionToSet,readOptionFromMSR)
        {
            // Order matters: the value is stored raw, then each bound setter may clamp it through
            // the Value setter. For example, with value 10, min 150 and max 200, the MinValue
            // setter calls Value = 150, which the still-default maximum of 100 cuts to 100.
            // MaxValue = 200 leaves it there, and the check below then sets the field to 150.
            MyIntValue = value;
            MinValue = min;
            MaxValue = max;

            // These direct checks against the parameters settle the final value without logging or
            // events; if the bounds cross, the minimum wins because it is checked last.
            if (MyIntValue > max)
            {
                MyIntValue = max;
            }
            if (MyIntValue < min)
            {
                MyIntValue = min;
            }
        }

        internal OptionInt Copy(int newValue)
        {
            // The constructor clamps newValue into the copied bounds.
            return new OptionInt(OptionNumber, OptionName, OptionInfo, OptionalUnitString, OptionCategory, Hierarchy, newValue, MinValue, MaxValue, DependingOptions, MSROptionToSet);
        }

        public override string ValueToString()
        {
            string unit = "";
            if (OptionalUnitString != null)
            {
                // A unit beginning with "@" is looked up through GuiHelper.GetString without the
                // "@"; otherwise it is used as written.
                if (OptionalUnitString.StartsWith("@"))
                {
                    unit = (GuiHelper.GetString(OptionalUnitString.Substring(1)));
                }
                else
                {
                    unit = (OptionalUnitString);
                }
            }
            // For example, 42 with unit "ms" gives "42 ms"; with no unit the result ends with a
            // space.
            return MyIntValue.ToString() + " " + unit;
        }

        internal override void Serialize(System.Xml.XmlWriter wr)
        {
            wr.WriteStartElement("Option");
            wr.WriteAttributeString("Type", this.GetType().ToString());
            wr.WriteAttributeString("Number", ((int)OptionNumber).ToString());

            wr.WriteAttributeString("MinValue", MinValue.ToString());
            wr.WriteAttributeString("MaxValue", MaxValue.ToString());

            // XmlWriter.WriteValue(int) writes the value in XML's culture-independent number form.
            wr.WriteValue(Value);
            wr.WriteEndElement();
        }

        internal static int DeSerialize(System.Xml.XmlNode node, out int min,
            out int max)
        {
            // A missing attribute or non-integer text throws, which aborts deserialization of the
            // entry.
            min = int.Parse(node.Attributes["MinValue"].Value.ToString());
            max = int.Parse(node.Attributes["MaxValue"].Value.ToString());
            return int.Parse(node.InnerText);
        }
    }
}
