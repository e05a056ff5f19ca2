/*
 * Holds a choice among numbered entries, each with a display text per language, stored in
 * AvailableValues and selected by SelectedIndex. The setter logs and raises ValueChanged only on a
 * change. Replace takes another OptionSelection's index, except for the operation-mode option in
 * one condition, and then notifies each depending option. ValueToString picks the text for the
 * current language with fallbacks, and Serialize and DeSerialize write and read both the selected
 * index and the whole table of entries.
 */
using MCU_VI.GUI.Common;
using System;
using System.Collections.Generic;

namespace MCU_VI.Logic.Service
{
    public class OptionSelection : Option
    {
        private int MySelectedIndex;
        /// <summary>
        /// Keys are the selectable indexes, which need not be contiguous; each maps a language to
        /// its text.
        /// </summary>
        internal Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> AvailableValues;

        public int SelectedIndex
        {
            get
            {
                return MySelectedIndex;
            }
            set
            {
                // The index is not checked against AvailableValues, so an unknown index is
                // accepted and ValueToString shows it as "N/A - n".
                if (value == MySelectedIndex)
                {
                    return;
                }
                Logger.Instance.Log(Logger.LogLevel.LifeTime,
                    "Set Option " + OptionNumber.ToString() + " to index: " + value.ToString());
                MySelectedIndex = value;

                // Any exception thrown while raising ValueChanged is caught here, so the new index
                // stays stored even if a handler fails.
                try
                {
                    FireValueChangedEvent();
                }
                catch (Exception)
                {
                }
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
            if (optionToReplace.GetType() != typeof(OptionSelection))
            {
                throw new Exception("wrong type");
            }

            if (SelectedIndex != ((OptionSelection)optionToReplace).SelectedIndex)
            {
                // The replacement is skipped for Basic_Operation_Mode_997 when App.IsUT is set and
                // IsPC6(false) returns true; the index then stays as it is.
                bool replace = true;
                if (OptionNumber == OptionsManagement.AvailableOptions.Basic_Operation_Mode_997)
                {
                    if (App.IsUT && OptionsManagement.GetInstance.IsPC6(false))
                    {
                        replace = false;
                    }
                }

                if (replace)
                {
                    // Internal replacement writes the field directly, so there is no log line, and
                    // unlike the setter, exceptions from ValueChanged handlers reach the caller.
                    if (internalReplacement)
                    {
                        MySelectedIndex = ((OptionSelection)optionToReplace).SelectedIndex;
                        FireValueChangedEvent();
                    }
                    else
                    {
                        SelectedIndex = ((OptionSelection)optionToReplace).SelectedIndex;
                    }
                }
            }

            // Depending options are still notified when the index did not change or the
            // replacement was skipped.
            if (DependingOptions != null)
            {
                if (DependingOptions != null)
                {
                    foreach (Option option in DependingOptions)
                    {
                        CallMasterOptionChanged(new MasterOptionValueChangedEventArgs(option));
                    }
                }
            }
        }

        string MyOptionalUnitString = "";

        internal OptionSelection(OptionsManagement.AvailableOptions number,
            Dictionary<DisplayOptionsManagement.Language, string> names,
            Dictionary<DisplayOptionsManagement.Language, string> infos,
            string unitString, Option.Category category, HierarchyEnum hierarchy,
            int selectedIndex,
            Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> availableValues,
            List<Option> dependingOptions = null, string msrOptionToSet = "",bool readOptionFromMSR = false)
            : base(number, names, infos, unitString, category, hierarchy, dependingOptions, msrOptionToSet, readOptionFromMSR)
        {
            // The dictionary is kept by reference, and the index is not validated against it.
            AvailableValues = availableValues;
            MySelectedIndex = selectedIndex;
        }

        internal OptionSelection Copy(int newSelectedIndex)
        {
            // The copy shares the same AvailableValues dictionary and dependents.
            return new OptionSelection(OptionNumber, OptionName, OptionInfo, OptionalUnitString, OptionCategory, Hierarchy, newSelectedIndex, AvailableValues, DependingOptions, MSROptionToSet);
        }

        internal override void Serialize(System.Xml.XmlWriter wr)
        {
            wr.WriteStartElement("Option");
            wr.WriteAttributeString("Type", this.GetType().ToString());
            wr.WriteAttributeString("Number", ((int)OptionNumber).ToString());
            // Layout: the selected index is the Value attribute, and AvailableValues holds one
            // Index element per entry, whose attributes map language names to texts and whose text
            // is the entry's key.
            wr.WriteAttributeString("Value", SelectedIndex.ToString());

            wr.WriteStartElement("AvailableValues");
            foreach (int index in AvailableValues.Keys)
            {
                wr.WriteStartElement("Index");
                foreach (DisplayOptionsManagement.Language language in AvailableValues[index].Keys)
                {
                    wr.WriteAttributeString(language.ToString(), AvailableValues[index][language].ToString());
                }
                wr.WriteValue(index.ToString());
                wr.WriteEndElement();
            }
            wr.WriteEndElement();

            wr.WriteEndElement();
        }

        public override string ValueToString()
        {
            try
            {
                // Lookup order is the current language, then English, then the first text in the
                // entry's dictionary; an index missing from AvailableValues yields "N/A - "
                // followed by the index.
                if (AvailableValues.ContainsKey(SelectedIndex))
                {
                    if (AvailableValues[SelectedIndex].ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage))
                    {
                        return AvailableValues[SelectedIndex][DisplayOptionsManagement.GetInstance.CurrentLanguage];
                    }
                    else if (AvailableValues[SelectedIndex].ContainsKey(DisplayOptionsManagement.Language.en))
                    {
                        return (AvailableValues[SelectedIndex][DisplayOptionsManagement.Language.en]);
                    }
                    else
                    {
                        // The loop returns on its first item, which takes any one text from the
                        // dictionary.
                        foreach (DisplayOptionsManagement.Language lan in AvailableValues[SelectedIndex].Keys)
                        {
                            return (AvailableValues[SelectedIndex][lan]);
                        }
                    }
                }
                else
                {
                    return "N/A - " + SelectedIndex.ToString();
                }
            }
            catch (Exception exc)
            {
                // Errors are logged with the option, index, language and stack trace, then
                // rethrown unchanged.
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error option " + OptionNumber.ToString() + ", selectedIndex: " + SelectedIndex.ToString() + ", Lang: " + DisplayOptionsManagement.GetInstance.CurrentLanguage.ToString() + ", Stack: " + exc.StackTrace);
                throw;
            }
            // Reached only when the selected entry exists but has no texts at all.
            return "N/A";
        }

        internal static int DeSerialize(System.Xml.XmlNode node,
            out Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>> availableValues)
        {
            availableValues = new Dictionary<int, Dictionary<DisplayOptionsManagement.Language, string>>();

            // Relies on AvailableValues being the first child of the Option element, as Serialize
            // writes it.
            foreach (System.Xml.XmlNode availableIndex in node.FirstChild.ChildNodes)
            {
                int value = int.Parse(availableIndex.InnerText);
                // A repeated index makes Add throw, and an attribute name that is not a Language
                // member makes Enum.Parse throw.
                availableValues.Add(value, new Dictionary<DisplayOptionsManagement.Language, string>());
                foreach (System.Xml.XmlAttribute atr in availableIndex.Attributes)
                {
                    availableValues[value].Add((DisplayOptionsManagement.Language)Enum.Parse(typeof(DisplayOptionsManagement.Language), atr.Name), atr.Value);
                }
            }

            // The selected index comes from the Value attribute and is returned without checking
            // it against the parsed entries.
            return int.Parse(node.Attributes["Value"].Value.ToString());
        }
    }
}
