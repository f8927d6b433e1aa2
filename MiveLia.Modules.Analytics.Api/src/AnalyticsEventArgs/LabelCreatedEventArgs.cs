/*
 * Payload carrying only the name of the created label, set once.
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class LabelCreatedEventArgs : AnalyticsEventArgsBase
{
    public string LabelName { get; }

    public LabelCreatedEventArgs(string labelName)
    {
        LabelName = labelName;
    }
}
