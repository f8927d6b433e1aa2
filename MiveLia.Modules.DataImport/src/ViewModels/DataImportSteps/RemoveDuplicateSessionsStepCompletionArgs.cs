using System.Collections.Generic;
using MiveLia.Modules.DataImport.Helpers;

namespace MiveLia.Modules.DataImport.ViewModels.DataImportSteps;

/// <summary>
/// Represents the completion arguments for a data import wizard step, encapsulating the path
/// of a directory containing session data that should be treated as excluded and the project tracks included for import.
/// </summary>
/// <param name="excludedSessions">The identified session data directory paths that should be treated as excluded.</param>
/// <param name="includedProjectTracks">The project tracks included for import.</param>
/// <param name="sessionTrackImportsBySessionDirectory">The session track imports keyed by session directory.</param>
/// <param name="existingSessions">Collection of existing sessions for the project.</param>
internal class RemoveDuplicateSessionsStepCompletionArgs(
    IEnumerable<string> excludedSessions,
    IEnumerable<ProjectTrackImport> includedProjectTracks,
    Dictionary<string, List<SessionTrackImport>> sessionTrackImportsBySessionDirectory,
    IEnumerable<ExistingSession> existingSessions) : StepCompletionArgs
{
    /// <summary>
    /// Gets the path of the session directory.
    /// </summary>
    public IEnumerable<string> ExcludedSessions { get; } = excludedSessions;

    /// <summary>
    /// Gets the included project tracks.
    /// </summary>
    public IEnumerable<ProjectTrackImport> IncludedProjectTracks { get; } = includedProjectTracks;

    /// <summary>
    /// Gets the session track imports associated with a session directory.
    /// </summary>
    public Dictionary<string, List<SessionTrackImport>> SessionTrackImportsBySessionDirectory { get; } = sessionTrackImportsBySessionDirectory;

    /// <summary>
    /// Gets the collection of all existing sessions for the project.
    /// </summary>
    public IEnumerable<ExistingSession> ExistingSessions { get; } = existingSessions;
}
