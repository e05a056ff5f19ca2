/*
 * Holds the settings of one numbered option: per-language titles, header and info texts,
 * per-language value tables keyed by int, a format, version info, a category, getter, setter and
 * confirm flags, a priority and two int lists for admin and user side effects. The constructor
 * stores these as given and fills in only missing info and header texts with empty maps. The two
 * text lookups fall back from the requested language to en and then to an empty string. Serialize
 * writes the whole option as one Option XML element.
 */
using System.Collections.Generic;
using System.Xml;
namespace MCU_VI.Logic.Service.MCU5
{
    class MCU5OptionBase
    {
        /// <summary>
        /// Written out as the isAdmin attribute; unlike most settings here it is a public field
        /// that can be changed after construction.
        /// </summary>
        public bool isAdmin;
        /// <summary>
        /// Collections are kept as the same references rather than copied, so later changes by the
        /// caller show through; titles, dictionary and both side-effect lists are not checked for
        /// null, yet Serialize enumerates each of them.
        /// </summary>
        public MCU5OptionBase (int optionNumber, Dictionary<DisplayOptionsManagement.Language, string> titles, MCU5Format format, MCU5VersionInfo versionInfo, string categoryId, bool getter, bool setter, bool confirmSet, int priority, Dictionary<DisplayOptionsManagement.Language, Dictionary<int, string>> dictionary, List<int> sideEffectsUser, List<int> sideEffectsAdmin, bool isAdmin, Dictionary<DisplayOptionsManagement.Language, string> infoText, Dictionary<DisplayOptionsManagement.Language, string> headerText)
        {
            this.MyPriority = priority;
            this.MyOptionNumber = optionNumber;
            this.MyTitles=titles;
            this.MyFormat = format;
            this.MyVersionInfo = versionInfo;
            this.MyCategoryID = categoryId;
            this.MyGetter= getter;
            this.MySetter= setter;
            this.MyDictionary = dictionary;
            this.MySideEffectsUser=sideEffectsUser;
            this.MySideEffectsAdmin=sideEffectsAdmin;
            this.isAdmin=isAdmin;
            this.MyConfirmSet=confirmSet;
            // Null info or header texts become empty dictionaries so the two lookup methods can
            // call ContainsKey without a null check.
            InfoText = infoText == null ? new Dictionary<DisplayOptionsManagement.Language,string>() : infoText;
            HeaderText = headerText == null ? new Dictionary<DisplayOptionsManagement.Language, string>() : headerText;
        }
        public enum EnumTableInfo
        {
            dictionary,
            dictionaryMinMax,
            dictionaryFiltered,
            deviceTable,
            deviceTableNoneEx,
            notSet
        }
        private int MyOptionNumber;
        public int OptionNumber
        {
            get
            {
                return this.MyOptionNumber;
            }
        }

        Dictionary<DisplayOptionsManagement.Language, string> MyTitles;
        public Dictionary<DisplayOptionsManagement.Language, string> Titles
        {
            get
            {
                return this.MyTitles;
            }
        }

        /// <summary>
        /// Tries the requested language, then en, then returns an empty string; for example a
        /// HeaderText holding only en gives the en header for any other language, and an empty
        /// HeaderText gives "".
        /// </summary>
        internal string GetHeaderOrDefault(DisplayOptionsManagement.Language language)
        {
            if (HeaderText.ContainsKey(language))
            {
                return HeaderText[language];
            }
            else
            {
                if (HeaderText.ContainsKey(DisplayOptionsManagement.Language.en))
                {
                    return HeaderText[DisplayOptionsManagement.Language.en];
                }
            }
            return "";
        }

        /// <summary>
        /// Uses the same fallback order as the header lookup, applied to InfoText.
        /// </summary>
        internal string GetDefaultInfo(DisplayOptionsManagement.Language language)
        {
            if (InfoText.ContainsKey(language))
            {
                return InfoText[language];
            }
            else
            {
                if (InfoText.ContainsKey(DisplayOptionsManagement.Language.en))
                {
                    return InfoText[DisplayOptionsManagement.Language.en];
                }
            }
            return "";
        }

        MCU5Format MyFormat;
        public MCU5Format Format
        {
            get
            {
                return this.MyFormat;
            }
            set
            {
                MyFormat = value;
            }
        }

		bool MyConfirmSet;
		public bool ConfirmSet
		{
            get
            {
                return MyConfirmSet;
            }
            set
            {
                MyConfirmSet = value;
            }
        }
        int MyPriority;
        public int Priority
        {
            get
            {
                return MyPriority;
            }
        }

        /// <summary>
        /// These are public and settable, so the non-null state set by the constructor holds only
        /// until a caller replaces them.
        /// </summary>
        public Dictionary<DisplayOptionsManagement.Language, string> InfoText;
        public Dictionary<DisplayOptionsManagement.Language, string> HeaderText;
        MCU5VersionInfo MyVersionInfo;
        public MCU5VersionInfo VersionInfo
        {
            get
            {
                return this.MyVersionInfo;
            }
        }
        string MyCategoryID;
        public string CategoryID
        {
            get
            {
                return this.MyCategoryID;
            }
        }
        bool MyGetter;
        public bool Getter
        {
            get
            {
                return this.MyGetter;
            }
        }
        bool MySetter;
        public bool Setter
        {
            get
            {
                return this.MySetter;
            }
        }
        /// <summary>
        /// The outer key is the language and the inner key an int value mapped to its text;
        /// Serialize writes one Dictionary element per language.
        /// </summary>
        Dictionary<DisplayOptionsManagement.Language, Dictionary<int, string>> MyDictionary;
        public Dictionary<DisplayOptionsManagement.Language, Dictionary<int, string>> Dictionary
        {
            get
            {
                return this.MyDictionary;
            }
            set
            {
                MyDictionary = value;
            }
        }
        List<int> MySideEffectsUser;
        public List<int> SideEffectsUser
        {
            get
            {
                return this.MySideEffectsUser;
            }
        }
        List<int> MySideEffectsAdmin;
        public List<int> SideEffectsAdmin
        {
            get
            {
                return this.MySideEffectsAdmin;
            }
        }
        /// <summary>
        /// Every attribute of Option is written before Format.Serialize and the child elements,
        /// because XmlWriter accepts attributes only while the start tag is still open. Booleans
        /// appear as True or False.
        /// </summary>
        public void Serialize(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Option");
            writer.WriteAttributeString("Number", MyOptionNumber.ToString());
            writer.WriteAttributeString("ConfirmSet", MyConfirmSet.ToString());
            writer.WriteAttributeString("Priority", Priority.ToString());
            writer.WriteAttributeString("Getter", Getter.ToString());
            writer.WriteAttributeString("isAdmin", isAdmin.ToString());
            writer.WriteAttributeString("CategoryId", MyCategoryID);
            writer.WriteAttributeString("Setter", MySetter.ToString());
            // Format and VersionInfo are optional: when null, their child elements are left out.
            if (Format != null)
            {
                Format.Serialize(writer);
            }
            // Each title becomes a Title element keyed by the enum name, so {en: "Speed"} gives
            // <Title Key="en">Speed</Title>.
            writer.WriteStartElement("Titles");
            foreach (var t in MyTitles.Keys)
            {
                writer.WriteStartElement("Title");
                writer.WriteAttributeString("Key", t.ToString());
                writer.WriteValue(MyTitles[t]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            if (VersionInfo != null)
            {
                MyVersionInfo.Serialize(writer);
            }
            // The tables are nested as Ditionaries, then Dictionary with Key set to the language,
            // then one Element with an int Key for each entry of that language's table.
            writer.WriteStartElement("Ditionaries");
            foreach (var itemLanguage in MyDictionary.Keys)
            {
                writer.WriteStartElement("Dictionary");
                writer.WriteAttributeString("Key", itemLanguage.ToString());
                foreach (var itemElement in MyDictionary[itemLanguage].Keys)
                {
                    writer.WriteStartElement("Element");
                    writer.WriteAttributeString("Key", itemElement.ToString());
                    writer.WriteValue(MyDictionary[itemLanguage][itemElement]);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Admin effects are written before user effects, each int in its own Effect element,
            // in list order.
            writer.WriteStartElement("SidEffectsAdmin");
            foreach (var effect in this.MySideEffectsAdmin)
            {
                writer.WriteStartElement("Effect");
                writer.WriteValue(effect);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteStartElement("SidEffectsUser");
            foreach (var effect in this.MySideEffectsUser)
            {
                writer.WriteStartElement("Effect");
                writer.WriteValue(effect);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();


            // Closes the Option element opened at the start.
            writer.WriteEndElement();
        }
    }
}
