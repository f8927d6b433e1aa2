/*
 * Keeps a list of label names and maps each to a "Label" child element whose text is the name.
 */
using Brirotra.Xml;
using System.Xml;

namespace Brirotra.Natrix.Project
{
    public class PredefinedLabel
    {
        public string Name { get; }

        public PredefinedLabel(string name)
        {
            Name= name;
        }
    }
    

    public  class PredefinedLabelsList
    {
        public List<PredefinedLabel> PredefinedLabels { get; set; }
        
        public PredefinedLabelsList()
        {
            PredefinedLabels = new List<PredefinedLabel>();
        }

        public void ParseXml(XmlElement element)
        {
            if (element == null)
            {
                return;
            }

            // Labels are appended to whatever the list already holds, so parsing twice leaves
            // duplicates.
            foreach (XmlElement node in element.SelectNodes("Label"))
            {
                PredefinedLabels.Add(new PredefinedLabel(node.InnerText));
            }
        }

        /// <summary>
        /// Does not clear the element first, so writing into an element that already has labels
        /// adds to them.
        /// </summary>
        public void Update(XmlElement element)
        {
            foreach (var item in PredefinedLabels)
            {
                var labelElement = element.AddElement("Label");
                labelElement.InnerText=item.Name;
            }

        }

    }

}
