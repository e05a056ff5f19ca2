using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Licence files: option values for one serial number, signed like the option files
    /// (OptionEncryption) and Base64 encoded. Licences can only be created while a signed master
    /// file lies on a USB stick; files whose signature does not verify are ignored.
    /// </summary>
    public class License
    {
        /// <summary>
        /// A licence found on a stick or in the clipboard.
        /// </summary>
        public class LicenseFileAndSerial
        {
            public string File;

            public string Serial;

            public bool isValidForDevice;

            /// <summary>
            /// Some values lay outside their limits and were moved into them.
            /// </summary>
            public bool ValuesChangedBecauseOutOfRange;
        }

        private const string MasterFileName = "Master.lic";

        private static bool LastLicenseCreationPossible = false;

        public static event EventHandler LicenseCreationPossibleChanged;

        /// <summary>
        /// True while a master file with a valid signature lies on a USB stick.
        /// </summary>
        public static bool LicenseCreationPossible
        {
            get
            {
                bool possible = CommonFunctions.GetStickPaths().Values.Any(stick => ReadSigned(Path.Combine(stick.FullName, MasterFileName)) != null);
                if (possible != LastLicenseCreationPossible)
                {
                    LastLicenseCreationPossible = possible;
                    LicenseCreationPossibleChanged?.Invoke(null, EventArgs.Empty);
                }
                return possible;
            }
        }

        /// <summary>
        /// The signed content of a licence text, or null when it is not one.
        /// </summary>
        private static string DecodeSigned(string text)
        {
            try
            {
                byte[] content = OptionEncryption.DoDecrypt(Convert.FromBase64String(text.Trim()));
                return content.Length == 0 ? null : Encoding.UTF8.GetString(content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string ReadSigned(string path)
        {
            return File.Exists(path) ? DecodeSigned(File.ReadAllText(path)) : null;
        }

        /// <summary>
        /// The licences in the *.lic files of the USB sticks and in the clipboard text, each with
        /// its options. A licence for another serial is listed but marked not valid for this device.
        /// </summary>
        public static Dictionary<LicenseFileAndSerial, List<Option>> ScanForLicenses(string clipboard)
        {
            Dictionary<LicenseFileAndSerial, List<Option>> found = new Dictionary<LicenseFileAndSerial, List<Option>>();
            List<KeyValuePair<string, string>> candidates = new List<KeyValuePair<string, string>>();
            if (!string.IsNullOrWhiteSpace(clipboard))
            {
                candidates.Add(new KeyValuePair<string, string>("Clipboard", clipboard));
            }
            foreach (DirectoryInfo stick in CommonFunctions.GetStickPaths().Values)
            {
                try
                {
                    foreach (FileInfo file in stick.GetFiles("*.lic"))
                    {
                        if (file.Name != MasterFileName)
                        {
                            candidates.Add(new KeyValuePair<string, string>(file.Name, File.ReadAllText(file.FullName)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "reading licences failed: " + ex.Message);
                }
            }
            string ownSerial = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value;
            foreach (KeyValuePair<string, string> candidate in candidates)
            {
                string xml = DecodeSigned(candidate.Value);
                if (xml == null)
                {
                    continue;
                }
                string error;
                DateTime created;
                List<Option> options = OptionsManagement.GetInstance.GetAllOptions(xml, out error, out created).ToList();
                OptionString serial = options.OfType<OptionString>().FirstOrDefault(o => o.OptionNumber == OptionsManagement.AvailableOptions.Basic_SerialNumber_103);
                if (error != "" || serial == null)
                {
                    continue;
                }
                options.Remove(serial);
                LicenseFileAndSerial key = new LicenseFileAndSerial
                {
                    File = candidate.Key,
                    Serial = serial.Value,
                    isValidForDevice = serial.Value == ownSerial,
                    ValuesChangedBecauseOutOfRange = ValuesChanged(xml, options)
                };
                found.Add(key, options);
            }
            return found;
        }

        /// <summary>
        /// True when an option, written again, differs from its entry in the licence: its value was
        /// moved into its limits while it was read.
        /// </summary>
        private static bool ValuesChanged(string xml, List<Option> options)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            foreach (Option option in options)
            {
                XmlNode original = doc.DocumentElement.SelectSingleNode("//Option[@Number='" + option.OptionNumber + "' or @Number='" + (int)option.OptionNumber + "']");
                StringBuilder written = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(written, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    option.Serialize(writer);
                }
                XmlDocument again = new XmlDocument();
                again.LoadXml(written.ToString());
                if (original != null && original.InnerText.Trim() != again.DocumentElement.InnerText.Trim())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The licence text for the serial number with the given options, or "" while no licence
        /// can be created.
        /// </summary>
        public static string CreateLicense(string serial, List<Option> options)
        {
            if (!LicenseCreationPossible)
            {
                return "";
            }
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("OptionsList");
                writer.WriteAttributeString("Version", "1");
                writer.WriteAttributeString("CreationDate", DateTime.Now.ToString("u"));
                OptionString serialOption = (OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString));
                serialOption.Copy(serial).Serialize(writer);
                foreach (Option option in options)
                {
                    if (option.OptionNumber != OptionsManagement.AvailableOptions.Basic_SerialNumber_103)
                    {
                        option.Serialize(writer);
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            return Convert.ToBase64String(OptionEncryption.DoEncrypt(Encoding.UTF8.GetBytes(xml.ToString())));
        }
    }
}
