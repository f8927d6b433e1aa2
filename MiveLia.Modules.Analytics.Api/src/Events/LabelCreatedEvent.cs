/*
 * Ties the LabelCreated name to a label creation payload, leaving callers no way to pick another
 * name.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class LabelCreatedEvent : AnalyticsEventBase
{
    public LabelCreatedEvent(LabelCreatedEventArgs eventArgs) : base(Constants.Events.LabelCreated, eventArgs)
    {
    }
}
