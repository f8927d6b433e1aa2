using MiveLia.Modules.Analytics.Api;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace MiveLia.Modules.Analytics.Services;
/// <summary>
/// Subscribes to UI-thread, first-chance and unobserved task exceptions and forwards those whose
/// stack trace contains "Brirotra".
/// </summary>
internal class CrashReportingService : ICrashReportingService
{
    private readonly ITelemetryService _telemetryService;
    private bool _telemetryEnabled;

    public CrashReportingService(ITelemetryService telemetryService)
    {
        // Handling UI thread exceptions
        System.Windows.Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

        // Handling first chance exceptions
        AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;

        // Handling asynchronous task exceptions
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        _telemetryService = telemetryService;
        _telemetryEnabled = true;
    }

    /// <summary>
    /// The aggregate was never thrown and has no stack trace, so its inner exceptions are checked.
    /// </summary>
    private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        if ((e.Exception.StackTrace?.Contains("Brirotra") ?? false)
            || e.Exception.Flatten().InnerExceptions.Any(inner => inner.StackTrace?.Contains("Brirotra") ?? false))
            ReportCrash(e.Exception, e.GetType().Name);
    }
    /// <summary>
    /// First-chance events fire for every thrown exception, including ones later caught, so this
    /// filter runs often.
    /// </summary>
    private void CurrentDomain_FirstChanceException(object? sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
    {
        if (e.Exception.StackTrace?.Contains("Brirotra") ?? false)
            ReportCrash(e.Exception, e.GetType().Name);
    }

    private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        if (e.Exception.StackTrace?.Contains("Brirotra") ?? false)
            ReportCrash(e.Exception, e.GetType().Name);
    }

    /// <summary>
    /// Sends only when both the stored consent and the runtime toggle are true; either one false
    /// drops the report.
    /// </summary>
    public void ReportCrash(Exception exception, string exceptionEventArgsName)
    {
        // Do not submit crash reports without OptionalTracking consent
        if (Properties.Settings.Default.AllowOptionalTracking && _telemetryEnabled)
            _telemetryService.TrackException(exception, exceptionEventArgsName);
    }

    /// <summary>
    /// Set from AnalyticsModule to follow the consent setting.
    /// </summary>
    public void ToggleEnabled(bool enabled) => _telemetryEnabled = enabled;

    public void GenerateTestCrash() {/* Intentionally left blank */}
}
