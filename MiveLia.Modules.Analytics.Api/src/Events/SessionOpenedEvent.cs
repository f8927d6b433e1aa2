/*
 * Ties the SessionOpened name to a payload with only team and user fields, set at construction.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class SessionOpenedEvent : AnalyticsEventBase
{
    public SessionOpenedEvent(SessionOpenedEventArgs eventArgs) : base(Constants.Events.SessionOpened, eventArgs)
    {
    }
}
