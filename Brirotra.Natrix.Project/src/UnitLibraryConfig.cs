/*
 * Keeps a list of unit library directories, which are loaded from and saved to Directory child
 * elements.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Brirotra.Xml;

namespace Brirotra.Natrix.Project
{
    public class UnitLibraryConfig
    {
        public List<string> Paths { get; }

        public UnitLibraryConfig()
        {
            Paths = new List<string>();
        }

        public void Parse(XmlElement element)
        {
            // A null element leaves the current paths in place rather than clearing them.
            if (element == null)
            {
                return;
            }

            Paths.Clear();

            foreach (XmlElement child in element.SelectNodes("Directory"))
            {
                Paths.Add(child.InnerText);
            }
        }

        public void Update(XmlElement element)
        {
            // RemoveAll drops the existing children and attributes, so repeated updates do not
            // duplicate entries. Paths are trimmed here but not when parsed.
            element.RemoveAll();

            foreach (string path in Paths)
            {
                element.AddElement("Directory").InnerText = path.Trim();
            }
        }

        public XmlDocument GetXmlDocument()
        {
            XmlDocument document = ImProject.CreateXmlDocument();

            Update(document.DocumentElement.AddElement("UnitLibrary"));

            return document;
        }

        public void Write(Stream stream)
        {
            // Truncating first keeps bytes of an older, longer document from surviving after the
            // new one.
            stream.SetLength(0);

            GetXmlDocument().Save(stream);
        }
    }
}
