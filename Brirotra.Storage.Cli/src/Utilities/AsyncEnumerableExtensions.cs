using System.Runtime.CompilerServices;

namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Extension methods for converting IEnumerable to IAsyncEnumerable.
/// </summary>
internal static class AsyncEnumerableExtensions
{
    /// <summary>
    /// Converts an IEnumerable to an IAsyncEnumerable.
    /// </summary>
    public static async IAsyncEnumerable<T> ToAsyncEnumerable<T>(
        this IEnumerable<T> source,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The source is enumerated lazily on the consumer's side, so cancellation is checked once
        // before each item and not between items.
        foreach (var item in source)
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return item;
            // Yielding after each item gives the consumer's loop a chance to run other
            // continuations, even when the source is entirely in memory.
            await Task.Yield();
        }
    }
}
