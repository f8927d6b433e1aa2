using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Services;
using MiveLia.Modules.Analytics.ViewModels.Dialogs;
using MiveLia.Modules.Analytics.Views.Dialogs;
using Prism.Ioc;

namespace MiveLia.Modules.Analytics;

public partial class AnalyticsModule
{
    /// <summary>
    /// Registers the telemetry, crash and event reporting and consent services as singletons, and
    /// the consent dialog by name.
    /// </summary>
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterSingleton<ITelemetryService, TelemetryService>();
        containerRegistry.RegisterSingleton<ICrashReportingService, CrashReportingService>();
        containerRegistry.RegisterSingleton<IEventReportingService, EventReportingService>();
        containerRegistry.RegisterSingleton<ITrackingConsentService, TrackingConsentService>();
        containerRegistry.RegisterDialog<UserConsentDialog, UserConsentViewModel>(Constants.DialogNames.UserConsentDialog);
    }
}
