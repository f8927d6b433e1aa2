/*
 * Payload pairing the number of sessions affected by a merge with the project name, both set once
 * in the constructor.
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class DataMergedEventArgs : AnalyticsEventArgsBase
{
    public int NumberOfAffectedSessions { get; }

    public string ProjectName { get; }

    public DataMergedEventArgs(int numberOfAffectedSessions, string projectName)
    {
        NumberOfAffectedSessions = numberOfAffectedSessions;
        ProjectName = projectName;
    }
}
