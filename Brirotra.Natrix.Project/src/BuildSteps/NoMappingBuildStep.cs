/*
 * Build step that selects no class mapping. Read and Write do nothing, so only the element's
 * presence counts.
 */
using System.ComponentModel;
using System.Xml;

namespace Brirotra.Natrix.Project.BuildSteps
{
    [Description("No mapping for classes (regression).")]
    [DisplayName("No Mapping")]
    [XmlElementName("NoMapping")]
    public class NoMappingBuildStep : IBuildStep
    {
        public NoMappingBuildStep()
        {
        }

        public void Read(XmlElement element)
        {
        }

        public void Write(XmlElement element)
        {
        }
    }
}
