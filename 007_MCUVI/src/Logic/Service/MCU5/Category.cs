/*
 * Holds one category as an id plus a set of labels keyed by language, and converts it to and from
 * two stored forms: an XML element tree and a line-based text stream. Each form has its own
 * Serialize/Deserialize pair, and a reader must use the pair that matches the writer. A shared ALL
 * category with English and German labels is built once in the static constructor.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MCU_VI.Logic.Service.MCU5
{
    class Category
    {
        private string MyId;

        public string Id
        {
            get
            {
                return MyId;
            }
        }
        private Dictionary<string, string> MyLabels;

        public Dictionary<string, string> Labels
        {
            get
            {
                return MyLabels;
            }

        }
        /// <summary>
        /// The constructor keeps the dictionary reference it is given, so the English and German
        /// labels are put in afterwards through the private field.
        /// </summary>
        internal static Category CategoryAll;
        static Category()
        {
            CategoryAll = new Category("ALL", new Dictionary<string, string>());
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("en", "All");
            d.Add("de", "Alle");
            CategoryAll.MyLabels = d;


        }
        public void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("Categorie");
            writer.WriteStartElement("id");
            writer.WriteValue(Id);
            writer.WriteEndElement();
            writer.WriteStartElement("CategoryLabels");
            foreach (string key in Labels.Keys)
            {
                writer.WriteStartElement("Label");
                writer.WriteAttributeString("key", key);
                writer.WriteValue(Labels[key]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the element written by Serialize(XmlWriter): an id child and a CategoryLabels
        /// child whose children each carry a key attribute. A missing child makes SelectSingleNode
        /// return null and the next access throw NullReferenceException, and a repeated key makes
        /// Dictionary.Add throw.
        /// </summary>
        public static Category Deserialize(XmlNode node)
        {
            string Id = node.SelectSingleNode("id").InnerText;
            XmlNode labelNode = node.SelectSingleNode("CategoryLabels");
            Dictionary<string, string> Labels = new Dictionary<string, string>();
            foreach (XmlNode ELabel in labelNode)
            {
                string key = ELabel.Attributes["key"].Value;
                string value = ELabel.InnerText;
                Labels.Add(key, value);
            }
            return new Category(Id, Labels);

        }
        /// <summary>
        /// Example: id A with the single label en=All gives the lines A, CategoryLabel, en, All,
        /// Break, CategoryLabel.
        /// </summary>
        public void Serialize(StreamWriter writer)
        {
            writer.WriteLine(Id);
            writer.WriteLine("CategoryLabel");
            foreach (string key in Labels.Keys)
            {
                writer.WriteLine(key);
                writer.WriteLine(Labels[key]);
                writer.WriteLine("Break");
            }
            writer.WriteLine("CategoryLabel");
        }

        public static Category Deserialize(StreamReader reader)
        {
            string id = reader.ReadLine();
            // A line reading Categories where an id is expected marks the end of a category list,
            // and the method returns null for it.
            if (id == "Categories")
                return null;
            reader.ReadLine(); //categoryLabel
            string detected = "";
            Dictionary<string, string> lables = new Dictionary<string, string>();
            while (detected != "CategoryLabel")
            {
                // After each key/value pair the Break line is read into detected, so the closing
                // CategoryLabel marker arrives where the next key would be and ends the loop.
                string key = reader.ReadLine();
                if (key == "CategoryLabel")
                    break;
                string value = reader.ReadLine();
                lables.Add(key, value);
                detected = reader.ReadLine();
            }
            return new Category(id, lables);
        }

        public Category(string id, Dictionary<string, string> labels)
        {
            MyId = id;
            MyLabels = labels;
        }
    }
}
