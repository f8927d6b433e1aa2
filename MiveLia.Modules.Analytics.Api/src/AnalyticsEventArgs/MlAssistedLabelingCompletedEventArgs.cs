/*
 * Payload recording the settings of an ML-assisted labeling run. These are a numeric confidence
 * threshold, a separate confidence display string, an offset in seconds, and the minimum and
 * maximum label lengths. All values are stored as given, without range checks.
 */
namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class MlAssistedLabelingCompletedEventArgs : AnalyticsEventArgsBase
{
    public double ConfidenceThreshold { get; }

    public string ConfidenceDisplay { get; }

    public double OffsetInSeconds { get; }

    public double MinLabelLength { get; }

    public double MaxLabelLength { get; }

    public MlAssistedLabelingCompletedEventArgs(double confidenceThreshold, string confidenceDisplay,
        double offsetInSeconds, double minLabelLength, double maxLabelLength)
    {
        ConfidenceThreshold = confidenceThreshold;
        ConfidenceDisplay = confidenceDisplay;
        OffsetInSeconds = offsetInSeconds;
        MinLabelLength = minLabelLength;
        MaxLabelLength = maxLabelLength;
    }
}
