/*
 * Contract to submit an analytics event object and switch reporting by a boolean.
 */
using MiveLia.Modules.Analytics.Api.Events;

namespace MiveLia.Modules.Analytics.Api;

public interface IEventReportingService
{
    void ToggleEnabled(bool enabled);

    void ReportEvent(AnalyticsEventBase eventObj);
}
