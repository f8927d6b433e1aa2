namespace MiveLia.Modules.DataImport.Helpers;

/// <summary>
/// What a scan found: the project tracks, the existing sessions, the track files per session
/// folder and the counts shown to the user.
/// </summary>
public class ImportScanResult(List<ProjectTrackImport> projectTrackImports, List<ExistingSession> existingSessions,
    Dictionary<string, List<SessionTrackImport>> sessionTrackImportsBySessionDirectory, ImportSummary summary)
{
    public List<ProjectTrackImport> ProjectTrackImports { get; } = projectTrackImports;

    public List<ExistingSession> ExistingSessions { get; } = existingSessions;

    public Dictionary<string, List<SessionTrackImport>> SessionTrackImportsBySessionDirectory { get; } = sessionTrackImportsBySessionDirectory;

    public ImportSummary Summary { get; } = summary;
}

/// <summary>
/// Counts by name (see the constants of SessionImportHelper), the session folders left out, and
/// those left out because the project type cannot use them.
/// </summary>
public class ImportSummary(Dictionary<string, int> summaryStatisticByName, List<MissingTrack> missingTracks,
    HashSet<string> excludedSessions, HashSet<string> projectIncompatibleSessions)
{
    public Dictionary<string, int> SummaryStatisticByName { get; } = summaryStatisticByName;

    public List<MissingTrack> MissingTracks { get; } = missingTracks;

    public HashSet<string> ExcludedSessions { get; } = excludedSessions;

    public HashSet<string> ProjectIncompatibleSessions { get; } = projectIncompatibleSessions;
}

/// <summary>
/// A project track that a session folder lacks.
/// </summary>
public record MissingTrack(string SessionDirectoryPath);

/// <summary>
/// One row of an augmentation results file: the original and augmented session folders and
/// whether the augmentation succeeded.
/// </summary>
public record AugmentationResult(string OriginalSessionDirectory, string AugmentedSessionDirectory, bool Success);
