/*
 * Ties the TrainingJobStarted name to a training job payload, so the argument type alone decides
 * the reported name.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class TrainingJobStartedEvent : AnalyticsEventBase
{
    public TrainingJobStartedEvent(TrainingJobStartedEventArgs eventArgs) : base(Constants.Events.TrainingJobStarted,
        eventArgs)
    {
    }
}
