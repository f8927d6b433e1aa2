/*
 * Contract to report an exception with a name string, toggle reporting, and generate a test crash.
 */
using System;

namespace MiveLia.Modules.Analytics.Api;

public interface ICrashReportingService
{
    void ReportCrash(Exception exception, string exceptionEventArgsName);

    void ToggleEnabled(bool enabled);

    void GenerateTestCrash();
}
