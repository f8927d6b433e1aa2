using System.Threading;

namespace GalnoZo.Embryo.Core;

/// <summary>
/// Keeps one cancellation source per running effect, found by the key the effect was started with.
/// </summary>
public interface ICancellationManager
{
    /// <summary>
    /// Starts tracking the key and returns the token its effect must watch.
    /// </summary>
    CancellationToken Register(object key);

    /// <summary>
    /// Stops tracking the key once its effect has ended.
    /// </summary>
    void Unregister(object key);

    /// <summary>
    /// Cancels the effect started with the key; an unknown key is ignored.
    /// </summary>
    void Cancel(object key);
}
