/*
 * Carries one log entry, with its time, source, text and severity, to handlers of the logger
 * service's Message event; all four values are fixed at construction.
 */
using Brirotra.Logger;

namespace MiveLia.Shell.Api.Services;

/// <summary>
/// One message written to the application log.
/// </summary>
public class LogMessageEventArgs : EventArgs
{
    public DateTime Time { get; }
    public string Source { get; }
    public string Message { get; }
    public Severity Severity { get; }

    public LogMessageEventArgs(DateTime time, string source, string message, Severity severity)
    {
        Time = time;
        Source = source;
        Message = message;
        Severity = severity;
    }
}
