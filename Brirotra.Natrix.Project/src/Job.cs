/*
 * Holds a job's identifier and serialises it as an "id" attribute. GetXmlDocument wraps it in a
 * standalone document whose root is "MiveLia", with one "Job" child, and Write saves that document
 * to a stream.
 */
using System;
using System.IO;
using System.Xml;
using Brirotra.Xml;

namespace Brirotra.Natrix.Project;

public class Job
{
    public Guid Id { get; set; }
    public Job()
    {
        // A new job starts with the all-zero identifier until Parse or a caller sets one.
        Id = Guid.Empty;
    }

    public void Update(XmlElement element)
    {
        element.RemoveAll();
        element.SetAttribute("id", Id.ToString());
    }

    public void Parse(XmlElement element)
    {
        if (element == null)
        {
            // A null element leaves Id unchanged.
            return;
        }
        Id = element.GetGuidAttribute("id");
    }

    public XmlDocument GetXmlDocument()
    {
        XmlDocument document = new();
        document.AppendChild(document.CreateXmlDeclaration("1.0", "UTF-8", null));
        var project = document.CreateElement("MiveLia");
        document.AppendChild(project);
        Update(project.AddElement("Job"));
        return document;
    }

    public void Write(Stream stream)
    {
        // Truncates first so that no bytes from longer earlier content remain after the new
        // document. The stream must support setting its length.
        stream.SetLength(0);
        var document = GetXmlDocument();
        document.Save(stream);
    }
}
