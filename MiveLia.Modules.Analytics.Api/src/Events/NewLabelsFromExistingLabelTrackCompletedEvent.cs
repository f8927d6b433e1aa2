/*
 * Binds the NewLabelsFromExistingLabelTrackCompleted name constant to its payload, so the event
 * name follows entirely from the argument type passed in.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class NewLabelsFromExistingLabelTrackCompletedEvent : AnalyticsEventBase
{
    public NewLabelsFromExistingLabelTrackCompletedEvent(
        NewLabelsFromExistingLabelTrackCompletedEventArgs eventArgs) : base(
        Constants.Events.NewLabelsFromExistingLabelTrackCompleted, eventArgs)
    {
    }
}
