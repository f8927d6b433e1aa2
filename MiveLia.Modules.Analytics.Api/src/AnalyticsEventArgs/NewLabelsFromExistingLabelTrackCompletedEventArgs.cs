/*
 * Payload recording the offset in seconds and the minimum and maximum label lengths used for the
 * run. The three doubles are stored as given, with no range checks.
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class NewLabelsFromExistingLabelTrackCompletedEventArgs : AnalyticsEventArgsBase
{
    public double OffsetInSeconds { get; }

    public double MinLabelLength { get; }

    public double MaxLabelLength { get; }

    public NewLabelsFromExistingLabelTrackCompletedEventArgs(double offsetInSeconds, double minLabelLength,
        double maxLabelLength)
    {
        OffsetInSeconds = offsetInSeconds;
        MinLabelLength = minLabelLength;
        MaxLabelLength = maxLabelLength;
    }
}
