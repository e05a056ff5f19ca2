/*
 * Holds a yes/no setting as an Option. The Value setter logs and raises the change event only when
 * the flag really changes. Replace takes another OptionBool's value, either directly or through
 * that setter, and then notifies each depending option. Serialize and DeSerialize turn the flag
 * into an Option XML element and back, and ValueToString shows it through the configurable
 * YesValue and NoValue strings.
 */
using MCU_VI.GUI.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace MCU_VI.Logic.Service
{
    public class OptionBool : Option
    {
        private bool MyBoolValue;

        public bool Value
        {
            get
            {
                return MyBoolValue;
            }
            set
            {
                // Assigning the current value returns early, so a no-op write produces no log
                // entry and no ValueChanged event.
                if (MyBoolValue == value)
                {
                    return;
                }
                Logger.Instance.Log(Logger.LogLevel.LifeTime,
                    "Set Option " + OptionNumber.ToString() + ": " + value.ToString());

                MyBoolValue = value;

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

        /// <summary>
        /// Builds a new OptionBool that shares this option's number, texts, category, dependents
        /// and yes/no strings but carries NewValue; readOptionFromMSR is not passed, so the copy
        /// gets the constructor default false.
        /// </summary>
        public OptionBool Copy(bool NewValue)
        {
            return new OptionBool(OptionNumber, OptionName, OptionInfo, MyOptionalUnitString, OptionCategory, Hierarchy, NewValue, DependingOptions, MSROptionToSet, YesValue, NoValue);
        }

        public override void Replace(Option optionToReplace, bool internalReplacement)
        {
            // The type must match exactly, so a subclass of OptionBool is rejected as well.
            if (optionToReplace.GetType() != typeof(OptionBool))
            {
                throw new Exception("wrong type");
            }

            if (Value != ((OptionBool)optionToReplace).Value)
            {
                // Internal replacement writes the field directly and skips the log line, but still
                // raises ValueChanged; the other path goes through the setter, which logs and
                // raises it.
                if (internalReplacement)
                {
                    MyBoolValue = ((OptionBool)optionToReplace).Value;
                    FireValueChangedEvent();
                }
                else
                {
                    Value = ((OptionBool)optionToReplace).Value;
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

        string MyOptionalUnitString = "";
        public string YesValue = "yes";
        public string NoValue = "no";

        internal OptionBool(OptionsManagement.AvailableOptions number,
            Dictionary<DisplayOptionsManagement.Language, string> names,
            Dictionary<DisplayOptionsManagement.Language, string> infos,
            string unitString, Option.Category category, HierarchyEnum hierarchy,
            bool value,
            List<Option> dependingOptions = null, string msrOptionToSet = "", string yesValue = null, string noValue = null, bool readOptionFromMSR = false)
            : base(number, names, infos, unitString, category, hierarchy, dependingOptions, msrOptionToSet, readOptionFromMSR)
        {
            MyBoolValue = value;
            // A null argument keeps the field defaults "yes" and "no".
            if (yesValue != null)
            {
                YesValue = yesValue;
            }
            if (noValue != null)
            {
                NoValue = noValue;
            }
        }

        public override string ValueToString()
        {
            // The chosen Yes/No string is passed through GuiHelper.GetString before it is
            // returned.
            if (MyBoolValue == false)
            {
                return GuiHelper.GetString(NoValue);
            }
            return GuiHelper.GetString(YesValue);
        }

        internal override void Serialize(System.Xml.XmlWriter wr)
        {
            wr.WriteStartElement("Option");
            wr.WriteAttributeString("Type", this.GetType().ToString());
            wr.WriteAttributeString("Number", ((int)OptionNumber).ToString());

            // bool.ToString writes "True" or "False", which Convert.ToBoolean in DeSerialize reads
            // back.
            wr.WriteValue(Value.ToString());
            wr.WriteEndElement();
        }

        internal static bool DeSerialize(System.Xml.XmlNode node)
        {
            // Any text that is not a boolean literal makes Convert.ToBoolean throw a
            // FormatException; the caller builds the option from the returned flag.
            return Convert.ToBoolean(node.InnerText);
        }

    }
}
