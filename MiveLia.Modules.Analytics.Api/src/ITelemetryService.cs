/*
 * Contract for tracking analytics event objects and exceptions, each exception paired with a name
 * string.
 */
using System;
using MiveLia.Modules.Analytics.Api.Events;

namespace MiveLia.Modules.Analytics.Api;

public interface ITelemetryService
{
    void TrackEvent(AnalyticsEventBase eventObj);

    void TrackException(Exception exception, string exceptionEventArgsName);
}
