using System.IO;
using System.Xml;

namespace Lorlerix.Utils
{
    /// <summary>
    /// Reads values from one section of an XML settings file: the first element named after the
    /// section (the root or below it), whose child element or attribute named key holds the value,
    /// e.g. &lt;Settings&gt;&lt;ConfigPath&gt;d:\a.xml&lt;/ConfigPath&gt;&lt;/Settings&gt;.
    /// </summary>
    public class SimpleConfig
    {
        private readonly XmlElement section;

        public SimpleConfig(string path, string sectionName)
        {
            if (File.Exists(path))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path);
                if (doc.DocumentElement != null && doc.DocumentElement.Name == sectionName)
                    section = doc.DocumentElement;
                else
                    section = (XmlElement)doc.GetElementsByTagName(sectionName).Item(0);
            }
        }

        /// <summary>
        /// The value stored under key, or defaultValue when the file, section or key is missing.
        /// </summary>
        public string Read(string key, string defaultValue)
        {
            if (section == null)
                return defaultValue;
            XmlElement element = section[key];
            if (element != null)
                return element.InnerText;
            return section.HasAttribute(key) ? section.GetAttribute(key) : defaultValue;
        }
    }
}
