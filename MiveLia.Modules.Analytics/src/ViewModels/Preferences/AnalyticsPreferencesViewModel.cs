/*
 * Describes the Privacy preferences panel that AnalyticsModule registers together with its view.
 * It supplies the panel title, a fixed Key that identifies the panel, and an icon loaded in the
 * constructor. The event and crash reporting services are received through constructor injection
 * and kept in read-only fields.
 */
using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Api.Events;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;

using Prism.Mvvm;

using System.Windows.Media;

namespace MiveLia.Modules.Analytics.ViewModels.Preferences;

public class AnalyticsPreferencesViewModel : BindableBase, IPreferencesPanel
{
    private readonly IEventReportingService _eventReportingService;
    private readonly ICrashReportingService _crashReportingService;

    public string Title => "Privacy";

    public ImageSource Icon { get; }

    public string Key => "Analytics:Privacy";

    public AnalyticsPreferencesViewModel(IEventReportingService eventReportingService, ICrashReportingService crashReportingService)
    {
        _eventReportingService = eventReportingService;
        _crashReportingService = crashReportingService;

        // The icon is loaded from the MiveLia.Wpf assembly resources, not this module.
        Icon = Images.FromResource("IconsExtra/Analytics_64x.png", "MiveLia.Wpf");
    }
}
