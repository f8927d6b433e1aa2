/*
 * Payload pairing the count of imported sessions with the project name, both fixed at construction
 * and read-only afterwards.
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class DataImportedEventArgs : AnalyticsEventArgsBase
{
    public int NumberOfImportedSessions { get; }

    public string ProjectName { get; }

    public DataImportedEventArgs(int numberOfImportedSessions, string projectName)
    {
        NumberOfImportedSessions = numberOfImportedSessions;
        ProjectName = projectName;
    }
}
