/*
 * Payload recording how many sessions were augmented, the technique used and the project. Unlike
 * some other payloads, the count stays an int rather than becoming a string.
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class DataAugmentedEventArgs : AnalyticsEventArgsBase
{
    public int NumberOfAugmentedSessions { get; }

    public string AugmentationTechnique { get; }
    public string ProjectName { get; }

    public DataAugmentedEventArgs(int numberOfAugmentedSessions, string augmentationTechnique, string projectName)
    {
        NumberOfAugmentedSessions = numberOfAugmentedSessions;
        ProjectName = projectName;
        AugmentationTechnique = augmentationTechnique;
    }
}
