using System;
using System.Security;
using System.Xml;
using Microsoft.Win32;

namespace Library
{
    /// <summary>
    /// The activation record, kept as values of the Activate key.
    /// </summary>
    public class CredRecord
    {
        public string guid = string.Empty;

        public void New()
        {
            guid = Guid.NewGuid().ToString();
        }

        // the elements that go inside the service's <Table> element
        public string MarkupOut()
        {
            return "<MyGuid Data=\"" + SecurityElement.Escape(guid) + "\" />\r\n";
        }

        // reads the service's <Table> element; true when the record changed
        public bool MarkupIn(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement element = doc.DocumentElement["MyGuid"];
            if (element == null || !element.HasAttribute("Data") || element.GetAttribute("Data") == guid)
                return false;
            guid = element.GetAttribute("Data");
            return true;
        }

        public void RegistryGet(RegistryKey key)
        {
            string value = key.GetValue("MyGuid") as string;
            Guid parsed;
            if (value == null || !Guid.TryParse(value, out parsed))
                throw new Exception("Invalid identification");
            guid = value;
        }

        public void RegistryPut(RegistryKey key)
        {
            key.SetValue("MyGuid", guid);
        }
    }
}
