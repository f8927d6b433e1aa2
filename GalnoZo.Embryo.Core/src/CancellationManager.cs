/*
 * Tracks one CancellationTokenSource per key in a concurrent dictionary: Register creates and
 * stores it, Cancel signals it, and Unregister removes and disposes it.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace GalnoZo.Embryo.Core;

/// <summary>
/// Default cancellation manager; effects finish on other threads, so the table is concurrent.
/// </summary>
public class CancellationManager : ICancellationManager
{
    private readonly ConcurrentDictionary<object, CancellationTokenSource> _sources = new();

    public CancellationToken Register(object key)
    {
        var source = new CancellationTokenSource();
        // Registering a key again replaces its source, so later Cancel calls reach only the newest
        // token.
        _sources[key] = source;
        return source.Token;
    }

    public void Unregister(object key)
    {
        if (_sources.TryRemove(key, out var source))
        {
            source.Dispose();
        }
    }

    public void Cancel(object key)
    {
        if (_sources.TryGetValue(key, out var source))
        {
            source.Cancel();
        }
    }
}
