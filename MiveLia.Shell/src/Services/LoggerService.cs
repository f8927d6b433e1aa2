/*
 * Keeps the application log: each Write stores a timestamped entry under a lock, passes it
 * synchronously to the attached child loggers, then queues the Message event on the UI dispatcher.
 * Messages hands out a copy taken under the same lock. Exceptions go through the string path as
 * their full ToString text.
 */
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Brirotra.Logger;

namespace MiveLia.Shell.Services;

/// <summary>
/// The application log (<see cref="AppLog.Instance"/>): keeps the messages, raises
/// <see cref="Message"/> on the UI thread and hands each message on to the attached loggers.
/// </summary>
internal class LoggerService : ILoggerService, ILogger
{
    private readonly List<LogMessageEventArgs> _messages = new();
    private readonly List<ILogger> _children = new();

    public IEnumerable<LogMessageEventArgs> Messages
    {
        get
        {
            lock (_messages)
                return _messages.ToList();
        }
    }

    public event EventHandler<LogMessageEventArgs> Message;

    public void Write(string source, string message, Severity severity = Severity.Info)
    {
        var args = new LogMessageEventArgs(DateTime.Now, source, message, severity);
        lock (_messages)
            _messages.Add(args);

        // Looping over a copy lets a child attach or detach loggers inside its own Write without
        // breaking the enumeration.
        foreach (var child in _children.ToList())
            child.Write(source, message, severity);

        // BeginInvoke only queues the call, so Write does not wait for the UI thread's handlers.
        DispatcherHelper.Dispatcher.BeginInvoke(() => Message?.Invoke(this, args));
    }

    public void Write(string source, Exception exception, Severity severity = Severity.Error)
    {
        Write(source, exception.ToString(), severity);
    }

    public void Attach(ILogger child) => _children.Add(child);

    public bool Detach(ILogger child) => _children.Remove(child);
}
