/*
 * Payload for a training job start. The classes, name and description are kept as given, and the
 * GPU flag stays a bool. The model count is formatted with the invariant culture, so 3 becomes
 * "3".
 */
using System.Globalization;

namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class TrainingJobStartedEventArgs : AnalyticsEventArgsBase
{
    public string Classes { get; }

    public string JobName { get; }

    public string JobDescription { get; }

    public bool Gpu { get; }

    public string NumberOfModels { get; }

    public TrainingJobStartedEventArgs(int numberOfModels, string classes, string jobName, string jobDescription, bool gpu)
    {
        Classes = classes;
        JobName = jobName;
        JobDescription = jobDescription;
        Gpu = gpu;
        NumberOfModels = numberOfModels.ToString(CultureInfo.InvariantCulture);
    }
}
