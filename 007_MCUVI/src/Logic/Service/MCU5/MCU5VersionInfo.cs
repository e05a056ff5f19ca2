using System.Xml;

namespace MCU_VI.Logic.Service.MCU5
{
    /// <summary>
    /// The MCU5 firmware versions an option exists in, kept with the option in the options map
    /// as a "Version" element with the attributes Min and Max (empty: no limit).
    /// </summary>
    class MCU5VersionInfo
    {
        public string MinVersion;

        public string MaxVersion;

        public MCU5VersionInfo(string minVersion, string maxVersion)
        {
            MinVersion = minVersion;
            MaxVersion = maxVersion;
        }

        public void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("Version");
            writer.WriteAttributeString("Min", MinVersion);
            writer.WriteAttributeString("Max", MaxVersion);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The version element of an option node, or null when it has none.
        /// </summary>
        public static MCU5VersionInfo Deserialize(XmlNode optionNode)
        {
            XmlElement version = optionNode.SelectSingleNode("Version") as XmlElement;
            return version == null ? null : new MCU5VersionInfo(version.GetAttribute("Min"), version.GetAttribute("Max"));
        }
    }
}
