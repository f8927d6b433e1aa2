using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Windows.Threading;

namespace GalnoZo.Embryo.WPF;

/// <summary>
/// Scheduler on a WPF dispatcher. Work is always queued, never run inline, so work scheduled from
/// the dispatcher thread runs after the current work item.
/// </summary>
public class UiScheduler : LocalScheduler
{
    private readonly Dispatcher _dispatcher;

    public UiScheduler(Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
    {
        var result = new SingleAssignmentDisposable();

        if (dueTime <= TimeSpan.Zero)
        {
            _dispatcher.BeginInvoke(() =>
            {
                if (!result.IsDisposed)
                {
                    result.Disposable = action(this, state);
                }
            });

            return result;
        }

        var timer = new DispatcherTimer(dueTime, DispatcherPriority.Normal, (sender, _) =>
        {
            ((DispatcherTimer)sender).Stop();

            if (!result.IsDisposed)
            {
                result.Disposable = action(this, state);
            }
        }, _dispatcher);

        return new CompositeDisposable(Disposable.Create(timer.Stop), result);
    }
}
