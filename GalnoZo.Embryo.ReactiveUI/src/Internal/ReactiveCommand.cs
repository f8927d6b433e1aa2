/*
 * Implements commands as observables of their execution parameters, with CanExecute fed by an
 * optional stream of bools. Each Execute call pushes its parameter to the command's subscribers.
 * CanExecuteChanged is raised on the UI scheduler only when the flag actually flips.
 * ReactiveCommand<T> adds nothing to the base, and ReactiveCommand adds only Subscribe(Action) for
 * handlers that take no parameter.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Windows.Input;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

/// <summary>
/// Command whose executions are pushed to subscribers. CanExecute follows the latest value of the
/// can-execute stream (true without one, false until its first value); that stream is subscribed
/// while CanExecuteChanged has handlers, or always under auto-activation.
/// </summary>
internal abstract class ReactiveCommandBase<T> : ICommand, IObservable<T>, IDisposable
{
    private readonly IObservable<bool> _canExecuteSource;
    private readonly IScheduler _uiScheduler;
    private readonly Subject<T> _executions = new();
    private IDisposable _canExecuteSubscription;
    private bool _canExecute;
    private int _activationCount;

    protected ReactiveCommandBase(IObservable<bool> canExecute, IScheduler uiScheduler, IReactiveViewModelHost host)
    {
        _canExecuteSource = canExecute;
        _uiScheduler = uiScheduler;
        _canExecute = canExecute == null;

        if (host.AutoActivate)
        {
            Activate();
            // A remove never takes back this extra count, so under auto-activation the can-execute
            // subscription lasts until Dispose.
            _activationCount++;
        }
    }

    private event EventHandler InternalCanExecuteChanged;

    public event EventHandler CanExecuteChanged
    {
        add
        {
            InternalCanExecuteChanged += value;

            // Only the first handler subscribes to the stream; later handlers only raise the
            // count.
            if (_activationCount++ == 0)
            {
                Activate();
            }
        }

        remove
        {
            InternalCanExecuteChanged -= value;

            // The flag keeps its last value after unsubscribing, so CanExecute answers from that
            // value until a handler is added again.
            if (--_activationCount == 0)
            {
                _canExecuteSubscription?.Dispose();
                _canExecuteSubscription = null;
            }
        }
    }

    private void Activate()
    {
        _canExecuteSubscription = _canExecuteSource?.Subscribe(canExecute =>
        {
            // The flag is set on the thread the stream emits on, while the event is raised later
            // on the UI scheduler. Starting from false, the values true, true, false raise the
            // event twice.
            if (canExecute != _canExecute)
            {
                _canExecute = canExecute;
                _uiScheduler.Schedule(() => InternalCanExecuteChanged?.Invoke(this, EventArgs.Empty));
            }
        });
    }

    public bool CanExecute(object parameter)
    {
        // The parameter is ignored; every caller gets the same answer.
        return _canExecute;
    }

    /// <summary>
    /// A parameter that is not a T is sent as default.
    /// </summary>
    public void Execute(object parameter)
    {
        // For ReactiveCommand<int>, both Execute("x") and Execute(null) send 0. CanExecute is not
        // checked here, so calling Execute while it is false still emits.
        _executions.OnNext(parameter is T value ? value : default);
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
        return _executions.Subscribe(observer);
    }

    public void Dispose()
    {
        _canExecuteSubscription?.Dispose();
        // Subscribers receive OnCompleted before the subject is disposed.
        _executions.OnCompleted();
        _executions.Dispose();
    }
}

internal class ReactiveCommand<T> : ReactiveCommandBase<T>, IReactiveCommand<T>
{
    public ReactiveCommand(IObservable<bool> canExecute, IScheduler uiScheduler, IReactiveViewModelHost host)
        : base(canExecute, uiScheduler, host)
    {
    }
}

internal class ReactiveCommand : ReactiveCommandBase<object>, IReactiveCommand
{
    public ReactiveCommand(IObservable<bool> canExecute, IScheduler uiScheduler, IReactiveViewModelHost host)
        : base(canExecute, uiScheduler, host)
    {
    }

    public IDisposable Subscribe(Action onNext)
    {
        // The execution parameter is dropped, so onNext is called once for each Execute.
        return Subscribe(System.Reactive.Observer.Create<object>(_ => onNext()));
    }
}
