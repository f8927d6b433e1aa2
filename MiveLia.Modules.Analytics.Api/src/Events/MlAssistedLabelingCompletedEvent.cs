/*
 * Binds the MlAssistedLabelingCompleted name constant to its payload, so only a matching payload
 * type can produce this event name.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class MlAssistedLabelingCompletedEvent : AnalyticsEventBase
{
    public MlAssistedLabelingCompletedEvent(MlAssistedLabelingCompletedEventArgs eventArgs) : base(
        Constants.Events.MlAssistedLabelingCompleted, eventArgs)
    {
    }
}
