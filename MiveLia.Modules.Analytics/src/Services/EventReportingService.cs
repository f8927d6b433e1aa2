/*
 * Sends analytics events to the telemetry service after filling in their user and team fields.
 * Without optional-tracking consent, those fields are set to "unknown". With consent, they come
 * from the cloud service's active config and team when a config exists; otherwise, whatever the
 * event already holds is kept. ToggleEnabled can stop all event reporting regardless of the
 * setting.
 */
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Api.Events;
using MiveLia.Modules.NatrixCloud.Api;


namespace MiveLia.Modules.Analytics.Services;

internal class EventReportingService : IEventReportingService
{
    private readonly ICloudService _cloudService;
    private readonly ITelemetryService _telemetryService;
    private bool _telemetryEnabled;

    public EventReportingService(ICloudService cloudService, ITelemetryService telemetryService)
    {
        _cloudService = cloudService;
        _telemetryService = telemetryService;
        _telemetryEnabled = true;
    }

    public void ToggleEnabled(bool enabled) => _telemetryEnabled = enabled;

    public void ReportEvent(AnalyticsEventBase eventObj)
    {
        // A null event or a disabled service returns before any field is touched or anything is
        // sent.
        if (eventObj is null || _telemetryEnabled is false) return;

        if (Properties.Settings.Default.AllowOptionalTracking is false)
        {
            eventObj.EventArgs.TeamId = "unknown";
            eventObj.EventArgs.TeamName = "unknown";
            eventObj.EventArgs.UserName = "unknown";
        }
        else if (_cloudService?.ActiveConfig is not null)
        {
            eventObj.EventArgs.UserName = _cloudService.ActiveConfig?.UserName ?? "unknown";
            eventObj.EventArgs.TeamName = _cloudService.ActiveTeam?.Name ?? "unknown";
            // When there is no active team, ?. makes the id null, so the fallback gives "unknown"
            // just as for the name.
            eventObj.EventArgs.TeamId = _cloudService.ActiveTeam?.Id.ToString() ?? "unknown";
        }
        _telemetryService.TrackEvent(eventObj);
    }
}
