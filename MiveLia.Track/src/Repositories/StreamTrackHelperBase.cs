using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MiveLia.Track.Repositories;

/// <summary>
/// Reads the output stream of a live unit on a background task. Whole packages go to
/// ProcessStreamData; the bytes of an unfinished package wait for the next read. Every
/// UiUpdateFrequency reads, and once at the end of the stream, UiRefresh runs on the UI dispatcher.
/// </summary>
public abstract class StreamTrackHelperBase
{
    private Stream _pipe;
    private Task _readTask;
    private CancellationTokenSource _cancellation;

    /// <summary>
    /// Reads per UI refresh; 1 refreshes after every read.
    /// </summary>
    protected int UiUpdateFrequency { get; set; } = 10;

    protected void Configure(Stream pipe) => _pipe = pipe;

    protected void StartThreads(Dispatcher dispatcher, CancellationToken cancellationToken)
    {
        _cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var token = _cancellation.Token;
        _readTask = Task.Run(async () =>
        {
            var buffer = new byte[1 << 16];
            var count = 0;
            var reads = 0;
            while (!token.IsCancellationRequested)
            {
                // A package larger than the buffer grows it.
                if (count == buffer.Length)
                    Array.Resize(ref buffer, buffer.Length * 2);

                var read = await _pipe.ReadAsync(buffer.AsMemory(count), token);
                if (read == 0)
                    break;

                count += read;
                var used = ProcessStreamData(buffer, count);
                Buffer.BlockCopy(buffer, used, buffer, 0, count - used);
                count -= used;

                if (++reads % UiUpdateFrequency == 0)
                    await dispatcher.InvokeAsync(() => UiRefresh());
            }

            await dispatcher.InvokeAsync(() => UiRefresh());
        }, token);
    }

    /// <summary>
    /// Parses whole packages from the first count bytes and returns the number of bytes used.
    /// </summary>
    protected abstract int ProcessStreamData(byte[] data, int count);

    /// <summary>
    /// Publishes the parsed samples to the track; true when there was something to publish.
    /// </summary>
    protected abstract bool UiRefresh();

    /// <summary>
    /// A track writes nothing back to the unit.
    /// </summary>
    public Task StopWriteAsync() => Task.CompletedTask;

    public async ValueTask DisposeAsync()
    {
        _cancellation?.Cancel();
        try
        {
            if (_readTask != null)
                await _readTask;
        }
        catch (OperationCanceledException)
        {
        }

        _cancellation?.Dispose();
    }
}
