using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MCU_VI.Logic.Control.MSR.MCU5;

namespace MCU_VI.Logic.Service.MCU5
{
    /// <summary>
    /// The options of an MCU5 controller: their descriptions and categories come from the options
    /// map (the "MCU4-5 Options Map" file beside the program), their values from the controller. Option sets
    /// are exported to and imported from XML files holding the categories and one Property element
    /// per option.
    /// </summary>
    internal class OptionsManagementMCU5
    {
        public const string IMPORTSUCCESS = "ImportSuccess";

        internal static string MapFileName = "MCU4-5 Options Map";

        private const int FileVersion = 1;

        private static OptionsManagementMCU5 TheInstance = null;

        private static object LockInstance = new object();

        /// <summary>
        /// Set to stop a running read from the controller.
        /// </summary>
        public class CancelToken
        {
            public bool CancelRequested;
        }

        /// <summary>
        /// IntValue is a count; IntValue1 the total it counts towards, where there is one.
        /// </summary>
        public class EventArgsInt : EventArgs
        {
            public int IntValue;
            public int IntValue1;

            public EventArgsInt(int intValue, int intValue1 = 0)
            {
                IntValue = intValue;
                IntValue1 = intValue1;
            }
        }

        public static OptionsManagementMCU5 GetInstance
        {
            get
            {
                lock (LockInstance)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new OptionsManagementMCU5();
                    }
                    return TheInstance;
                }
            }
        }

        /// <summary>
        /// The options by "A" (admin) or "U" (user) and three digits, e.g. "U012".
        /// </summary>
        public Dictionary<string, MCU5Option> CurrentMCU5Options = new Dictionary<string, MCU5Option>();

        public Dictionary<string, Category> MyCategories = new Dictionary<string, Category>();

        /// <summary>
        /// Raised with the number of options once the map is read.
        /// </summary>
        public event EventHandler<EventArgsInt> NoOfOptionsChanged;

        /// <summary>
        /// Raised with the number of options read from the controller so far and their total.
        /// </summary>
        public event EventHandler<EventArgsInt> NoXofYChanged;

        private static string Key(MCU5Option option) => (option.IsAdmin ? "A" : "U") + option.BaseOption.OptionNumber.ToString("000");

        public int GetOptionsCount()
        {
            return CurrentMCU5Options.Count;
        }

        /// <summary>
        /// Reads the options map, then the values from the controller.
        /// </summary>
        public void Init()
        {
            try
            {
                XmlDocument doc = Load(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*" + MapFileName + "*")[0]);
                int version = int.Parse(doc.DocumentElement.GetAttribute("Version"));
                ReadCategoriesAndOptions(doc, version, true, CurrentMCU5Options);
                NoOfOptionsChanged?.Invoke(this, new EventArgsInt(CurrentMCU5Options.Count));
                Reset(new CancelToken());
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "MCU5 options map not read: " + ex.Message);
            }
        }

        private static XmlDocument Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(File.ReadAllText(file));
            return doc;
        }

        private void ReadCategoriesAndOptions(XmlDocument doc, int version, bool withCategories, Dictionary<string, MCU5Option> options)
        {
            if (withCategories)
            {
                foreach (XmlNode category in doc.DocumentElement.SelectNodes("Categorie"))
                {
                    Category c = Category.Deserialize(category);
                    MyCategories[c.Id] = c;
                }
            }
            foreach (XmlNode property in doc.DocumentElement.SelectNodes("Property"))
            {
                MCU5Option option = MCU5Option.DeserializeDisplayProperty(version, property, true);
                options[Key(option)] = option;
            }
        }

        /// <summary>
        /// Reads the value and limits of every readable option from the controller.
        /// </summary>
        public void Reset(CancelToken token)
        {
            int done = 0;
            List<MCU5Option> options = new List<MCU5Option>(CurrentMCU5Options.Values);
            foreach (MCU5Option option in options)
            {
                if (token.CancelRequested)
                {
                    return;
                }
                if (option.BaseOption.Getter && GetOptionBase(option.BaseOption, token, out int value, out int min, out int max))
                {
                    option.MinValue = min;
                    option.MaxValue = max;
                    option.Value = value;
                }
                NoXofYChanged?.Invoke(this, new EventArgsInt(++done, options.Count));
            }
        }

        /// <summary>
        /// Reads one option's value and limits from the controller.
        /// </summary>
        public bool GetOptionBase(MCU5OptionBase option, CancelToken token, out int value, out int min, out int max)
        {
            value = min = max = 0;
            if (token.CancelRequested)
            {
                return false;
            }
            return MSRMCU5.Instance.GetOption(option.isAdmin ? 'A' : 'U', (byte)option.OptionNumber, ref value, ref min, ref max);
        }

        /// <summary>
        /// Exports the categories and options; a user password, when given, must be entered again
        /// before the file is imported.
        /// </summary>
        public bool Save(string file, string userPassword, string adminPassword)
        {
            try
            {
                using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("MCU5Options");
                    writer.WriteAttributeString("Version", FileVersion.ToString());
                    writer.WriteAttributeString("Password", userPassword ?? "");
                    foreach (Category category in MyCategories.Values)
                    {
                        category.Serialize(writer);
                    }
                    foreach (MCU5Option option in CurrentMCU5Options.Values)
                    {
                        if (adminPassword != null || !option.IsAdmin)
                        {
                            option.SerializeDisplayProperty(writer);
                        }
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "saving MCU5 options failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads an exported option set. Admin options are only taken with manufacturer access.
        /// Returns IMPORTSUCCESS, or "Error" and the reason.
        /// </summary>
        public string loadFile(string file, out string password, out int version, out Dictionary<string, MCU5Option> toImport, bool withAdminOptions)
        {
            password = "";
            version = 0;
            toImport = new Dictionary<string, MCU5Option>();
            try
            {
                XmlDocument doc = Load(file);
                version = int.Parse(doc.DocumentElement.GetAttribute("Version"));
                if (version > FileVersion)
                {
                    return "Error file version is newer than software";
                }
                password = doc.DocumentElement.GetAttribute("Password");
                ReadCategoriesAndOptions(doc, version, false, toImport);
                if (!withAdminOptions)
                {
                    foreach (string key in new List<string>(toImport.Keys))
                    {
                        if (toImport[key].IsAdmin)
                        {
                            toImport.Remove(key);
                        }
                    }
                }
                return IMPORTSUCCESS;
            }
            catch (Exception ex)
            {
                return "Error " + ex.Message;
            }
        }
    }
}
