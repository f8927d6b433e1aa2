/*
 * Contract by which each build step loads and saves its settings on an XmlElement.
 */
using System.Xml;

namespace Brirotra.Natrix.Project
{
    public interface IBuildStep
    {
        void Read(XmlElement parent);
        void Write(XmlElement element);
    }
}
