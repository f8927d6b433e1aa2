/*
 * Ties the ApplicationStarted name to its payload, so the argument type alone decides the reported
 * name.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class ApplicationStartedEvent : AnalyticsEventBase
{
    public ApplicationStartedEvent(ApplicationStartedEventArgs args) : base(Constants.Events.ApplicationStarted, args)
    {
    }
}
