/*
 * Pairs a shared option descriptor (MCU5OptionBase) with a current value and a min/max range, and
 * moves it to and from XML or a display string. Serialize1 writes the descriptor as an "Option"
 * element, and SerializeDisplayProperty wraps that in a "Property" element that adds group id,
 * range and value. DeserializeDisplayProperty reads that layout back: it lets Deserialize1 rebuild
 * the descriptor, then applies value and range. GetValueString renders the value by the format's
 * dimension, scaling it by Factor/Divisor and converting it to the units currently chosen in the
 * DisplayOptionsManagement singleton. Every assignment to Value raises ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using static MCU_VI.Logic.Service.DisplayOptionsManagement;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control.MSR.MCU5;

namespace MCU_VI.Logic.Service.MCU5
{
    /// <summary>
    /// One configurable option: the descriptor is held by reference, while value, range and the
    /// admin flag belong to this instance.
    /// </summary>
    class MCU5Option
    {
        #region members
        /// <summary>
        /// May be null; GetValueString then returns the serial text instead of a formatted value.
        /// </summary>
        public MCU5OptionBase BaseOption;

        /// <summary>
        /// Kept apart from BaseOption.isAdmin; Serialize1 writes only the descriptor's flag, and
        /// Deserialize1 passes the same parsed flag to both.
        /// </summary>
        public bool IsAdmin;

        private int MyValue;

        private int MyMinValue;

        /// <summary>
        /// Neither bound is enforced; the Value setter stores any int without checking it against
        /// MinValue or MaxValue.
        /// </summary>
        private int MyMaxValue;
        #endregion

        public int Value
        {
            get
            {
                return MyValue;
            }

            set
            {
                // Stores before notifying, so handlers reading Value see the new number; the event
                // fires on every assignment, even when the value is unchanged.
                MyValue = value;
                // The new value is passed boxed as the sender argument, not this option.
                ValueChanged?.Invoke(value, EventArgs.Empty);
            }
        }

        public int MinValue
        {
            get
            {
                return MyMinValue;
            }

            set
            {
                MyMinValue = value;
            }
        }

        public int MaxValue
        {
            get
            {
                return MyMaxValue;
            }

            set
            {
                MyMaxValue = value;
            }
        }



        public event EventHandler ValueChanged;

        /// <summary>
        /// Range is set before Value; the setter's event goes nowhere here because nothing can
        /// subscribe before construction ends.
        /// </summary>
        public MCU5Option(MCU5OptionBase baseOption, bool isAdmin, int minValue, int maxValue, int currentValue)
        {
            this.BaseOption = baseOption;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.Value = currentValue;

            this.IsAdmin = isAdmin;
        }



        #region server communication
        /// <summary>
        /// Serialize the option to MCU info file (in config file directory) (Options)
        /// </summary>
        /// <param name="writer"></param>
        public void Serialize1(XmlWriter writer)
        {

            // XmlWriter needs every attribute written before the first child element, so the
            // attributes come first and Format, Titles and the rest follow.
            writer.WriteStartElement("Option");
            // Each attribute is read back by name in Deserialize1, so the names here must stay
            // identical there.
            writer.WriteAttributeString("Number", this.BaseOption.OptionNumber.ToString());
            writer.WriteAttributeString("ConfirmSet", this.BaseOption.ConfirmSet.ToString());
            writer.WriteAttributeString("Priority", this.BaseOption.Priority.ToString());
            writer.WriteAttributeString("Getter", this.BaseOption.Getter.ToString());
            writer.WriteAttributeString("isAdmin", this.BaseOption.isAdmin.ToString());
            writer.WriteAttributeString("CategoryId", this.BaseOption.CategoryID);
            writer.WriteAttributeString("Setter", this.BaseOption.Setter.ToString());


            // The format element is written only when present; Deserialize1 calls
            // MCU5Format.Deserialize on the same option node either way.
            if (this.BaseOption.Format != null)
            {
                this.BaseOption.Format.Serialize(writer);

            }

            writer.WriteStartElement("Titles");

            foreach (var key in this.BaseOption.Titles.Keys)
            {
                writer.WriteStartElement("Title");
                // Keys are written by their Language enum name, which Deserialize1 turns back into
                // the enum with Enum.Parse.
                writer.WriteAttributeString("Key", key.ToString());
                writer.WriteValue(BaseOption.Titles[key]);
                writer.WriteEndElement();

            }
            writer.WriteEndElement();



            if (this.BaseOption.VersionInfo != null)
            {
                this.BaseOption.VersionInfo.Serialize(writer);
            }


            // Deserialize1 looks up "Ditionaries" by this exact spelling, so the two must be
            // changed together.
            writer.WriteStartElement("Ditionaries");

            foreach (var key_outer in this.BaseOption.Dictionary.Keys)
            {
                writer.WriteStartElement("Dictionary");
                // The outer key is the language; inner keys are the integer table indexes that
                // GetValueString looks up for tableIndex options.
                writer.WriteAttributeString("Key", key_outer.ToString());

                foreach (var key_inner in this.BaseOption.Dictionary[key_outer].Keys)
                {
                    writer.WriteStartElement("Element");
                    writer.WriteAttributeString("Key", key_inner.ToString());
                    writer.WriteValue(this.BaseOption.Dictionary[key_outer][key_inner]);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Deserialize1 finds this container as "SidEffectsAdmin" and reads every child's text
            // as an int, whatever the child is named.
            writer.WriteStartElement("SidEffectsAdmin");

            foreach (var item in this.BaseOption.SideEffectsAdmin)
            {
                writer.WriteStartElement("Effect");
                writer.WriteValue(item);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            // Same layout as the admin list; the name must match the "SidEffectsUser" lookup in
            // Deserialize1.
            writer.WriteStartElement("SidEffectsUser");

            foreach (var item in this.BaseOption.SideEffectsUser)
            {
                writer.WriteStartElement("Effect");
                writer.WriteValue(item);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Produces Property &gt; (Value, Option); DeserializeDisplayProperty expects the "Value"
        /// child and the attributes, and Deserialize1 expects the nested "Option" child.
        /// </summary>
        public void SerializeDisplayProperty(XmlWriter writer)
        {
            writer.WriteStartElement("Property");
            writer.WriteAttributeString("GroupId", this.BaseOption.CategoryID);
            writer.WriteAttributeString("MinValue", this.MinValue.ToString());
            writer.WriteAttributeString("MaxValue", this.MaxValue.ToString());

            writer.WriteStartElement("Value");
            writer.WriteValue(this.Value);
            writer.WriteEndElement();

            this.Serialize1(writer);

            writer.WriteEndElement();
        }
        #endregion server communication

        #region general
        /// <summary>
        /// Works in two passes: first it picks a unit suffix for speed, grade, weight and length,
        /// then it formats the number by dimension. Non-integer dimensions scale in double, so
        /// Value 25 with Factor 1 and Divisor 10 becomes 2.5 in the base unit (for example m/s),
        /// which is then converted to the display unit with one decimal.
        /// </summary>
        public string GetValueString()
        {
            if (this.BaseOption == null)
            {
                // Without a descriptor there is nothing to format, so the current serial text of
                // the MSRMCU5 singleton is shown instead.
                return MSRMCU5.Instance.CurrentSerialText;
            }
            String ValueString = "";
            String unitString = "";
            if (this.BaseOption.Format != null)
            {
                if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.speed)
                {
                    unitString = SpeedValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentSpeedUnit);
                }
                else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.grade)
                {
                    unitString = ElevationValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentElevationUnit);
                }
                else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.weight)
                {
                    unitString = WeightValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentWeightUnit);
                }
                else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.length)
                {
                    unitString = DistanceValue.GetCurrentUnitString();
                }
            }

            // With no format the result stays the empty string, whichever option number it has.
            if (this.BaseOption.Format == null)
            {
                if (this.BaseOption.OptionNumber == 1)
                {
                    ValueString = "";
                }
            }
            else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.integer)
            {
                // Integer dimensions get no unit suffix from the first pass, so this result ends
                // with a single space.
                ValueString = ((this.Value * this.BaseOption.Format.Factor / this.BaseOption.Format.Divisor) + " " + unitString);
            }
            else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.weight)
            {
                ValueString = WeightValue.GetValueString(((double)this.Value * this.BaseOption.Format.Factor / this.BaseOption.Format.Divisor), WeightValue.WeightUnitEnum.kg, DisplayOptionsManagement.GetInstance.CurrentWeightUnit, decimals: 1) + " " + unitString;
            }
            else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.grade)
            {
                ValueString = ElevationValue.GetValueString(((double)this.Value * this.BaseOption.Format.Factor / this.BaseOption.Format.Divisor), ElevationValue.ElevationUnitEnum.Percent, DisplayOptionsManagement.GetInstance.CurrentElevationUnit, decimals: 1) + " " + unitString;
            }
            else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.speed)
            {
                ValueString = SpeedValue.GetValueString(((double)this.Value * this.BaseOption.Format.Factor / this.BaseOption.Format.Divisor), SpeedValue.UnitType.ms, DisplayOptionsManagement.GetInstance.CurrentSpeedUnit, decimals: 1) + " " + unitString;
            }
            else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.Switch)
            {
                // A switch shows the localized "no" only for 0; any other value, negative ones
                // included, shows "yes".
                ValueString = Value == 0 ? GUI.Common.GuiHelper.GetString("no") : GUI.Common.GuiHelper.GetString("yes");
            }
            else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.length)
            {
                ValueString = DistanceValue.GetValueString(((double)this.Value * this.BaseOption.Format.Factor / this.BaseOption.Format.Divisor), DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, decimals: 1) + " " + unitString;
            }
            else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.tableIndex)
            {
                // Table lookup falls back from the current language to English, then to the first
                // dictionary in enumeration order. Only the choice of dictionary falls back: if
                // the chosen one lacks the value, the result is empty. For example, with the
                // current language de, a de table without key 3 and an en table with key 3, Value
                // 3 yields "".
                if (this.BaseOption.Dictionary.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage))
                {
                    if (this.BaseOption.Dictionary[DisplayOptionsManagement.GetInstance.CurrentLanguage].ContainsKey(this.Value))
                    {
                        ValueString = this.BaseOption.Dictionary[DisplayOptionsManagement.GetInstance.CurrentLanguage][this.Value];
                    }
                }
                else if (this.BaseOption.Dictionary.ContainsKey(Language.en))
                {
                    if (this.BaseOption.Dictionary[Language.en].ContainsKey(this.Value))
                    {
                        ValueString = this.BaseOption.Dictionary[Language.en][this.Value];
                    }
                }
                else if (this.BaseOption.Dictionary.Count > 0)
                {
                    if (this.BaseOption.Dictionary[this.BaseOption.Dictionary.Keys.First()].ContainsKey(this.Value))
                    {
                        ValueString = this.BaseOption.Dictionary[this.BaseOption.Dictionary.Keys.First()][this.Value];
                    }
                }
                else
                {
                    // "NA" appears only when the option has no dictionaries at all.
                    ValueString = "NA";
                }

            }
            else if (this.BaseOption.Format.Dimension.DimensionType == MCU5Dimension.Dimensions.time)
            {
                // The raw value is formatted without Factor/Divisor, and the unit lookup casts it
                // to uint, so a negative value reaches it as a large unsigned number.
                ValueString = TimeValueConverter.FormatTime(this.Value) + " " + TimeValueConverter.GetUnitStringForTime((uint)this.Value);
            }
            else
            {
                // An unhandled dimension logs an error, registers error E153 and returns the empty
                // string; the logged text names the class, not the dimension.
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Unknown option value: " + this.GetType().ToString());
                ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153_Option);
            }
            return ValueString;
        }
        #endregion general

        #region server communication
        /// <summary>
        /// Every attribute read here except HtmlDescriptionUri is required: a missing one throws
        /// NullReferenceException, and a non-numeric one throws FormatException from Int32.Parse.
        /// </summary>
        public static MCU5Option DeserializeDisplayProperty(int fileOptionVersion, XmlNode node, bool adminpwSet)
        {
            string GroupId = node.Attributes["GroupId"].Value;
            int Value = Int32.Parse(node.SelectSingleNode("Value").InnerText);
            XmlAttribute htmlDescriptionUri = node.Attributes["HtmlDescriptionUri"];
            if (htmlDescriptionUri != null)
            {
                // Constructing the Uri throws UriFormatException on a malformed value, which
                // aborts the whole deserialization.
                Uri uri = new Uri(htmlDescriptionUri.Value);
            }
            int minValue = Int32.Parse(node.Attributes["MinValue"].Value);
            int maxValue = Int32.Parse(node.Attributes["MaxValue"].Value);

            // Deserialize1 returns value and range as 0, so the parsed numbers must be assigned
            // afterwards; the Value assignment raises ValueChanged before any caller could
            // subscribe.
            MCU5Option option = MCU5Option.Deserialize1(fileOptionVersion, node);
            option.Value = Value;
            option.MinValue = minValue;
            option.MaxValue = maxValue;

            return option;
        }

        /// <summary>
        /// Receives the parent node and reads its "Option" child; if that child is missing, the
        /// first attribute access throws NullReferenceException.
        /// </summary>
        public static MCU5Option Deserialize1(int FileOptionVersion, XmlNode node)
        {
            #region help values
            XmlNode optionNode = node.SelectSingleNode("Option");
            #region options
            int optionNumber = Int32.Parse(optionNode.Attributes["Number"].Value);
            bool ConfirmSet = Boolean.Parse(optionNode.Attributes["ConfirmSet"].Value);
            int priority = Int32.Parse(optionNode.Attributes["Priority"].Value);
            bool Getter = Boolean.Parse(optionNode.Attributes["Getter"].Value);
            bool Setter = Boolean.Parse(optionNode.Attributes["Setter"].Value);
            bool isAdmin = Boolean.Parse(optionNode.Attributes["isAdmin"].Value);
            String categoryId = optionNode.Attributes["CategoryId"].Value;
            #endregion options

            #region format
            // Format and version info are each parsed from the option node by their own types.
            MCU5Format format = MCU5Format.Deserialize(optionNode);
            #endregion format

            #region titles
            XmlNode titlesNode = optionNode.SelectSingleNode("Titles");
            Dictionary<DisplayOptionsManagement.Language, String> titles = new Dictionary<Language, string>();
            foreach (XmlNode titleNode in titlesNode.ChildNodes)
            {
                String titlekey = titleNode.Attributes["Key"].Value;
                String title = titleNode.InnerText;
                // Enum.Parse throws on a key that names no Language, and Dictionary.Add throws on
                // a repeated key, so one bad title fails the whole option.
                titles.Add((Language)Enum.Parse(typeof(Language), titlekey), title);
            }
            #endregion

            #region version
            MCU5VersionInfo versionInfo = MCU5VersionInfo.Deserialize(optionNode);
            #endregion version

            #region dictionaries
            Dictionary<DisplayOptionsManagement.Language, Dictionary<int, string>> dictionary =
                new Dictionary<Language, Dictionary<int, string>>();

            XmlNode dictionariesNode = optionNode.SelectSingleNode("Ditionaries");
            foreach (XmlNode ditionaryNode in dictionariesNode.ChildNodes)
            {
                string dictionaryKey = ditionaryNode.Attributes["Key"].Value;
                // A dictionary written with an empty key is read back as English, which makes it
                // the second choice in GetValueString's lookup chain.
                if (dictionaryKey == "")
                {
                    dictionaryKey = "en";
                }
                Dictionary<int, string> tmpDict = new Dictionary<int, string>();
                foreach (XmlNode dictElement in ditionaryNode.SelectNodes("Element"))
                {
                    string key = dictElement.Attributes["Key"].Value;
                    string value = dictElement.InnerText;
                    // A repeated element key inside one dictionary throws ArgumentException, and a
                    // non-numeric key throws FormatException.
                    tmpDict.Add(Int32.Parse(key), value);
                }
                // A second dictionary for the same language, or two empty keys that both map to
                // "en", makes Add throw.
                dictionary.Add((Language)Enum.Parse(typeof(Language), dictionaryKey), tmpDict);
            }
            #endregion dictionaries

            #region sideeffects
            List<Int32> sideEffectsAdmin = new List<Int32>();
            foreach (XmlNode sideEffectNode in optionNode.SelectSingleNode("SidEffectsAdmin").ChildNodes)
            {
                sideEffectsAdmin.Add(Int32.Parse(sideEffectNode.InnerText));
            }

            List<Int32> sideEffectsUser = new List<Int32>();
            foreach (XmlNode sideEffectNode in optionNode.SelectSingleNode("SidEffectsUser").ChildNodes)
            {
                sideEffectsUser.Add(Int32.Parse(sideEffectNode.InnerText));
            }

            #endregion sideeffects

            #endregion
            // The admin flag goes into both the descriptor and the wrapper; range and value start
            // at 0, and DeserializeDisplayProperty overwrites them.
            return new MCU5Option(
                                                    new MCU5OptionBase(
                                                        optionNumber, titles, format, versionInfo, categoryId, Getter, Setter,
                                                        ConfirmSet, priority, dictionary, sideEffectsUser, sideEffectsAdmin,
                                                        isAdmin, infoText: null, headerText: null),
                                                        isAdmin, 0, 0, 0);
        }



        #endregion server communcation
    }
}
