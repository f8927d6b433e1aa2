/*
 * Ties the LabelModified name to a label change payload, leaving callers no way to pick another
 * name.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class LabelModifiedEvent : AnalyticsEventBase
{
    public LabelModifiedEvent(LabelModifiedEventArgs eventArgs) : base(Constants.Events.LabelModified, eventArgs)
    {
    }
}
