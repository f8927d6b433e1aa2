/*
 * Payload for project creation. The withData flag is stored through bool.ToString() as "True" or
 * "False", so every field here is text.
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class ProjectCreatedEventArgs : AnalyticsEventArgsBase
{
    public string StarterProjectName { get; }

    public string Platform { get; }

    public string WithData { get; }

    public ProjectCreatedEventArgs(string starterProjectName, string platform, bool withData)
    {
        StarterProjectName = starterProjectName;
        Platform = platform;
        WithData = withData.ToString();
    }
}
