namespace TELVATIX
{
    using System.IO;
    using System.Xml;

    /// <summary>
    /// One section of the host's profile, kept in the file named by the profile name plus ".xml".
    /// </summary>
    internal class XMLNetProfile
    {
        private readonly string fileName;
        private readonly string sectionName;
        private readonly bool createSection;
        private XmlDocument document;
        private XmlElement section;

        public XMLNetProfile(string profileName, string section, bool create)
        {
            fileName = profileName + ".xml";
            sectionName = section;
            createSection = create;
        }

        /// <summary>
        /// Reads the file. False when it is missing or unreadable, or when the section is missing
        /// and not to be created.
        /// </summary>
        public bool Load()
        {
            if (!File.Exists(fileName))
            {
                return false;
            }
            try
            {
                document = new XmlDocument();
                document.Load(fileName);
            }
            catch (XmlException)
            {
                return false;
            }
            section = document.DocumentElement[sectionName];
            if (section == null && createSection)
            {
                section = (XmlElement)document.DocumentElement.AppendChild(document.CreateElement(sectionName));
            }
            return section != null;
        }

        /// <summary>The key's value, or the value given when the key is missing or not a number.</summary>
        public int ReadInt(string key, int value)
        {
            int stored;
            return int.TryParse(ReadString(key, null), out stored) ? stored : value;
        }

        public bool ReadBool(string key, bool value)
        {
            return ReadInt(key, value ? 1 : 0) != 0;
        }

        public string ReadString(string key, string value)
        {
            return section[key]?.InnerText ?? value;
        }

        public void WriteInt(string key, int value)
        {
            Write(key, value.ToString());
        }

        public void WriteBool(string key, bool value)
        {
            Write(key, value ? "1" : "0");
        }

        public void Save()
        {
            document.Save(fileName);
        }

        private void Write(string key, string value)
        {
            XmlElement element = section[key] ?? (XmlElement)section.AppendChild(document.CreateElement(key));
            element.InnerText = value;
        }
    }
}
