namespace GalnoZo.Embryo.Core;

/// <summary>
/// What an effect may do: send messages back to the program and cancel effects started earlier.
/// </summary>
public class EffectContext<T>
{
    private readonly Action<T> _dispatch;

    /// <summary>
    /// Without a cancellation manager the context makes its own.
    /// </summary>
    public EffectContext(Action<T> dispatch, ICancellationManager cancellationManager = null)
    {
        _dispatch = dispatch;
        CancellationManager = cancellationManager ?? new CancellationManager();
    }

    public ICancellationManager CancellationManager { get; }

    public void Dispatch(T message)
    {
        _dispatch(message);
    }

    /// <summary>
    /// Cancels the effect started with this key by ExecuteWithCancellationAsync.
    /// </summary>
    public void Cancel(object key)
    {
        CancellationManager.Cancel(key);
    }

    protected void Dispatch(Func<T> createMessage)
    {
        if (createMessage != null)
        {
            _dispatch(createMessage());
        }
    }
}
