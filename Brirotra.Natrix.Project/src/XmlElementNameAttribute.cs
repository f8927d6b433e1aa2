/*
 * Attribute naming the XML element under which a build step class is written and recognised.
 */
namespace Brirotra.Natrix.Project
{
    [AttributeUsage(AttributeTargets.Class)]
    public class XmlElementNameAttribute : Attribute
    {
        public string ElementName { get; set; }

        public XmlElementNameAttribute(string name)
        {
            ElementName = name;
        }
    }
}
