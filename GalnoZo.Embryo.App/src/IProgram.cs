namespace GalnoZo.Embryo.App;

/// <summary>
/// A running program: messages go in through DispatchMessage; states, handled messages and
/// commands come out, all on the program's scheduler.
/// </summary>
public interface IProgram<out TState, TMessage, out TCommand>
{
    /// <summary>
    /// Replays the latest state to each new subscriber.
    /// </summary>
    IObservable<TState> States { get; }

    /// <summary>
    /// Each message once its update has run and its state is published.
    /// </summary>
    IObservable<TMessage> Messages { get; }

    IObservable<TCommand> Commands { get; }

    void DispatchMessage(TMessage message);
}
