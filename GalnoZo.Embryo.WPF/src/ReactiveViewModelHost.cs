using System;
using System.Reactive.Concurrency;
using GalnoZo.Embryo.ReactiveUI;

namespace GalnoZo.Embryo.WPF;

/// <summary>
/// Host given to the view models of an application: their UI scheduler and activation policy.
/// </summary>
public class ReactiveViewModelHost : IReactiveViewModelHost
{
    public ReactiveViewModelHost(IScheduler uiScheduler, bool autoActivate)
    {
        UiScheduler = uiScheduler;
        AutoActivate = autoActivate;
    }

    public bool AutoActivate { get; }

    public IScheduler UiScheduler { get; }

    public TViewModel HostViewModel<TViewModel>(Func<TViewModel> create)
    {
        return ReactiveViewModel.CreateHosted(this, create);
    }
}
