/*
 * Holds one named configuration option whose value is a string, plus an optional unit suffix, and
 * keeps listeners in step through the base class's value-changed event. Reads of Value can be
 * redirected through the MyGetValue callback, which refreshes the stored string in place before it
 * is returned, while writes log the change and fire the event. Replace merges another option of
 * the same type in, either silently or through the logging setter, then notifies the depending
 * options. Serialize and DeSerialize turn the value into an Option XML element and back.
 */
using System;

using System.Collections.Generic;

using MCU_VI.GUI.Common;

using System.Xml;

using static MCU_VI.Logic.Service.DisplayOptionsManagement;

namespace MCU_VI.Logic.Service
{


    public class OptionString : Option
    {

        /// <summary>
        /// The callback receives the stored string by reference, so it can overwrite MyStringValue
        /// directly before the getter or ValueToString returns it.
        /// </summary>
        public delegate void StringValueDelegate(ref string s);

        public StringValueDelegate MyGetValue = null;



        public int MaxLength = -1; // if -1 == unrestricted, if <> -1 the max length allowed

        internal string MyStringValue;

        public string Value

        {

            get

            {
                // When a callback is set, every read first lets it refresh the backing field, so
                // the returned string is whatever the callback left there.
                if (MyGetValue != null)
                    MyGetValue(ref MyStringValue);

                return MyStringValue;



            }



            set

            {

                // Assigning the current value does nothing: there is no log entry and no
                // ValueChanged event.
                if (value == MyStringValue)

                    return;

                // Every option except this one logs its new value at LifeTime level.
                if (OptionNumber != OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002)
                    Logger.Instance.Log(Logger.LogLevel.LifeTime, "Set Option " + OptionNumber.ToString() + ": " + value.ToString());

                MyStringValue = value;

                FireValueChangedEvent();


            }

        }

        /// <summary>
        /// Raises the change event without altering the value, so listeners can re-read an
        /// unchanged string.
        /// </summary>
        public void ForceFireValueChanged()
        {
            FireValueChangedEvent();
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


        internal OptionString(OptionsManagement.AvailableOptions number, Dictionary<Language, string> names, Dictionary<Language, string> infos, string unitString, Category category, HierarchyEnum hierarchy, string value, List<Option> dependingOptions = null, string msrOptionToSet = "",
            bool readOptionFromMSR = false) : base(number, names, infos, unitString, category, hierarchy, dependingOptions, msrOptionToSet, readOptionFromMSR)
        {

            MyStringValue = value;

        }

        /// <summary>
        /// Builds a detached twin with the same metadata and depending options but a new value;
        /// readOptionFromMSR is always false on the copy.
        /// </summary>
        internal OptionString Copy(string newValue)
        {
            return new OptionString(OptionNumber, OptionName, OptionInfo, OptionalUnitString, OptionCategory, Hierarchy, newValue, DependingOptions, MSROptionToSet, false);
        }

        public override void Replace(Option optionToReplace, bool internalReplacement)
        {
            // The check is on the exact runtime type, so a subclass of OptionString is rejected
            // too.
            if (optionToReplace.GetType() != typeof(OptionString))
                throw new Exception("wrong type");

            if (MyStringValue != ((OptionString)optionToReplace).Value)
            {
                // An internal replacement writes the field and fires the event directly, skipping
                // the setter's log entry; otherwise the setter logs and fires.
                if (internalReplacement == true)
                {
                    MyStringValue = ((OptionString)optionToReplace).Value; ;
                    FireValueChangedEvent();
                }
                else
                {
                    Value = ((OptionString)optionToReplace).Value;
                }
            }




            // Depending options are told about the master change even when the values were equal
            // and nothing was replaced.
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
            string output = "";
            if (OptionalUnitString != null)
            {
                // A unit starting with '@' is a resource key: '@abc' is looked up as
                // GetString("abc").
                if (OptionalUnitString.StartsWith("@"))
                    output = GuiHelper.GetString(OptionalUnitString.Substring(1));
                else
                    output = OptionalUnitString;
            }
            if (MyGetValue != null)
                MyGetValue(ref MyStringValue);

            // The value is lower-cased and joined to the unit with a space, so an empty unit
            // leaves a trailing space.
            return MyStringValue.ToLower() + " " + output;
        }

        internal override void Serialize(XmlWriter wr)
        {


            // Produces <Option Type="MCU_VI.Logic.Service.OptionString" Number="n">value</Option>,
            // reading Value so that a set callback's result is what gets stored.
            wr.WriteStartElement("Option");
            wr.WriteAttributeString("Type", GetType().ToString());
            wr.WriteAttributeString("Number", ((int)OptionNumber).ToString());
            wr.WriteValue(Value);
            wr.WriteEndElement();
        }

        private static char[] Forbidden = { '<', '>', '$', '&', '\'', '!', '§', '%', '(', ')', '}', '=', '\\', '?', '*' };

        /// <summary>
        /// Returns the element's inner text, which is the string Serialize wrote as the element
        /// content.
        /// </summary>
        internal static string DeSerialize(XmlNode node)
        {
            string output = node.InnerText;
            foreach (char c in Forbidden)
            {
            }
            return output;
        }
    }
}
