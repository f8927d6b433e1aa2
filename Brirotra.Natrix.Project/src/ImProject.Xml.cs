using System.Xml;

namespace Brirotra.Natrix.Project
{
    /// <summary>
    /// The root document of project and model files; kept apart from the rest of ImProject so
    /// NetworkModel and the configs can write their XML without the database.
    /// </summary>
    public partial class ImProject
    {
        /// <summary>
        /// Version of .improj files produced by this version of ImProject.
        /// </summary>
        public const string IMPROJ_VERSION = "1.1.0";

        public static XmlDocument CreateXmlDocument()
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
            var docRoot = doc.CreateElement("MiveLia");
            doc.AppendChild(docRoot);
            docRoot.SetAttribute("version", IMPROJ_VERSION);
            return doc;
        }
    }
}
