/*
 * Pairs an event name with its payload. Both are set once by a subclass through the protected
 * constructor and cannot change afterwards.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

namespace MiveLia.Modules.Analytics.Api.Events;

public abstract class AnalyticsEventBase
{
    public string EventName { get; }

    public AnalyticsEventArgsBase EventArgs { get; }

    protected AnalyticsEventBase(string eventName, AnalyticsEventArgsBase eventArgs)
    {
        EventName = eventName;
        EventArgs = eventArgs;
    }
}
