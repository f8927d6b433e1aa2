/*
 * Checks how EffectContext reports asynchronous work as messages, which a dispatcher appends to
 * _messages. Work that throws yields a start message followed by a failure message. Keyed work
 * that is cancelled yields only a cancelled message.
 */
using GalnoZo.Embryo.Core;

namespace Embryo.Tests;

public class EffectContextTests
{
    private readonly List<string> _messages = new();

    private EffectContext<string, string> CreateContext() =>
        new("service", new EffectContext<string>(_messages.Add));

    [Fact]
    public async Task ExecuteAsync_SendsFailure_WhenTheWorkThrows()
    {
        await CreateContext().ExecuteAsync(
            _ => Task.FromException<int>(new InvalidOperationException("no")),
            () => "started",
            r => "ok " + r,
            e => "failed " + e.Message);

        Assert.Equal(new[] { "started", "failed no" }, _messages);
    }

    [Fact]
    public async Task ExecuteWithCancellationAsync_SendsCancelled_WhenCancelledByKey()
    {
        var context = CreateContext();
        var started = new TaskCompletionSource();

        // With a null start factory no start message is sent; key 7 is the key that Cancel
        // targets.
        var run = context.ExecuteWithCancellationAsync(
            7,
            async (_, token) =>
            {
                started.SetResult();
                await Task.Delay(Timeout.Infinite, token);
            },
            null,
            () => "ok",
            e => "failed",
            () => "cancelled");

        // Waiting until the work has started makes Cancel hit a running task.
        await started.Task;
        context.Cancel(7);
        await run;

        Assert.Equal(new[] { "cancelled" }, _messages);
    }
}
