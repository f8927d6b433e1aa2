/*
 * Declares a host that supplies an auto-activation flag and a UI scheduler, and turns a view model
 * factory into a view model.
 */
using System;
using System.Reactive.Concurrency;

namespace GalnoZo.Embryo.ReactiveUI;

public interface IReactiveViewModelHost
{
    bool AutoActivate { get; }

    IScheduler UiScheduler { get; }

    TViewModel HostViewModel<TViewModel>(Func<TViewModel> hostViewModel);
}
