using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using GalnoZo.Embryo.Core;

namespace GalnoZo.Embryo.App;

public static class Program
{
    /// <summary>
    /// Init runs as the first step on the scheduler, so its commands reach subscribers that attach
    /// right after Create returns.
    /// </summary>
    public static IProgram<TState, TMessage, TCommand> Create<TState, TMessage, TCommand>(
        Func<ActionContext<TState, TCommand>> init,
        Func<ActionContext<TState, TCommand>, TMessage, ActionContext<TState, TCommand>> update,
        IScheduler scheduler)
    {
        return new Loop<TState, TMessage, TCommand>(init, update, scheduler);
    }

    /// <summary>
    /// Every step is queued on the scheduler, one at a time: a message dispatched while a step runs
    /// (say, by a command subscriber) is handled after that step has emitted all its commands.
    /// </summary>
    private sealed class Loop<TState, TMessage, TCommand> : IProgram<TState, TMessage, TCommand>
    {
        private readonly Func<ActionContext<TState, TCommand>, TMessage, ActionContext<TState, TCommand>> _update;
        private readonly IScheduler _scheduler;
        private readonly ReplaySubject<TState> _states = new(1);
        private readonly Subject<TMessage> _messages = new();
        private readonly Subject<TCommand> _commands = new();
        private TState _state;

        public Loop(
            Func<ActionContext<TState, TCommand>> init,
            Func<ActionContext<TState, TCommand>, TMessage, ActionContext<TState, TCommand>> update,
            IScheduler scheduler)
        {
            _update = update;
            _scheduler = scheduler;
            _scheduler.Schedule(() => Step(init(), () => { }));
        }

        public IObservable<TState> States => _states;

        public IObservable<TMessage> Messages => _messages;

        public IObservable<TCommand> Commands => _commands;

        public void DispatchMessage(TMessage message)
        {
            _scheduler.Schedule(() => Step(
                _update(new ActionContext<TState, TCommand>(_state), message),
                () => _messages.OnNext(message)));
        }

        private void Step(ActionContext<TState, TCommand> context, Action publishMessage)
        {
            _state = context.State;
            _states.OnNext(_state);
            publishMessage();

            foreach (var command in context.Commands)
            {
                _commands.OnNext(command);
            }
        }
    }
}
