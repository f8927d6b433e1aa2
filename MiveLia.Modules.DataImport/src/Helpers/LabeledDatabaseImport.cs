using System.IO;
using System.Linq;
using System.Xml;
using Brirotra.Natrix.Project;
using MiveLia.Modules.DataImport.Api;

namespace MiveLia.Modules.DataImport.Helpers;

/// <summary>
/// The project database as the import wizard sees it: imported session files join the database's
/// unassigned set (created when missing); sessions already in the database are skipped.
/// </summary>
public class LabeledDatabaseImport : IDatabase
{
    private readonly LabeledDatabase _database;
    private readonly string _projectDirectory;

    /// <summary>
    /// Raised once the sessions have joined the database.
    /// </summary>
    public event Action Imported;

    /// <param name="database">The project's database.</param>
    /// <param name="projectDirectory">The folder the session paths are relative to.</param>
    public LabeledDatabaseImport(LabeledDatabase database, string projectDirectory)
    {
        _database = database;
        _projectDirectory = projectDirectory;
    }

    /// <summary>
    /// Goes through the database's own XML form, so each session's tracks are read from its
    /// session file as when a project is opened.
    /// </summary>
    public void ImportSessions(HashSet<string> sessionFilePaths, string absolutePathToImportRootFolder)
    {
        var document = new XmlDocument();
        var element = (XmlElement)document.AppendChild(document.CreateElement("Database"))!;
        _database.Update(element);

        var present = element.SelectNodes("DataSet/Session/SessionFile")!.Cast<XmlElement>().Select(x => x.InnerText).ToHashSet();
        var unassigned = element.SelectNodes("DataSet")!.Cast<XmlElement>().FirstOrDefault(x => x.GetAttribute("id").ToLower() == "unassigned");
        if (unassigned == null)
        {
            unassigned = (XmlElement)element.AppendChild(document.CreateElement("DataSet"))!;
            unassigned.SetAttribute("id", "unassigned");
        }

        foreach (var sessionFilePath in sessionFilePaths.Where(x => !present.Contains(x)))
        {
            var session = (XmlElement)unassigned.AppendChild(document.CreateElement("Session"))!;
            session.SetAttribute("name", Path.GetFileNameWithoutExtension(sessionFilePath));
            session.AppendChild(document.CreateElement("SessionFile"))!.InnerText = sessionFilePath;
        }

        _database.Parse(element, _projectDirectory);
        Imported?.Invoke();
    }
}
