namespace MiveLia.Modules.DataImport.Helpers;

/// <summary>
/// One track file of a session folder and the project track it belongs to.
/// </summary>
public class SessionTrackImport
{
    public SessionTrackImport(string filePath, string trackName, string sessionDirectory)
    {
        FilePath = filePath;
        TrackName = trackName;
        SessionDirectory = sessionDirectory;
    }

    public string FilePath { get; }

    public string TrackName { get; set; }

    public string SessionDirectory { get; }

    public ProjectTrackImport ProjectTrackImport { get; set; }
}
