using System.Collections.Immutable;

namespace GalnoZo.Embryo.Core;

/// <summary>
/// Result of one update step: the new state and the commands to run, in the order they were added.
/// Immutable; every With... call returns a new context.
/// </summary>
public sealed class ActionContext<TState, TCommand>
{
    public ActionContext(TState state)
        : this(state, ImmutableList<TCommand>.Empty)
    {
    }

    private ActionContext(TState state, IImmutableList<TCommand> commands)
    {
        State = state;
        Commands = commands;
    }

    public TState State { get; }

    public IImmutableList<TCommand> Commands { get; }

    public ActionContext<TState, TCommand> WithState(TState state)
    {
        return new ActionContext<TState, TCommand>(state, Commands);
    }

    public ActionContext<TState, TCommand> WithCommand(TCommand command)
    {
        return new ActionContext<TState, TCommand>(State, Commands.Add(command));
    }

    public ActionContext<TState, TCommand> WithCommands(IEnumerable<TCommand> commands)
    {
        return new ActionContext<TState, TCommand>(State, Commands.AddRange(commands));
    }
}
