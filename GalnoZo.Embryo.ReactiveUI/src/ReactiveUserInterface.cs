using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI.Internal;

namespace GalnoZo.Embryo.ReactiveUI;

/// <summary>
/// Base of an application's user interface: owns the window controllers it adds.
/// </summary>
public class ReactiveUserInterface : IDisposable
{
    private readonly IReactiveViewModelHost _viewModelHost;
    private readonly IReactiveWindowFactory _windowFactory;
    private readonly CompositeDisposable _disposables = new();

    public ReactiveUserInterface(IReactiveViewModelHost viewModelHost, IReactiveWindowFactory windowFactory)
    {
        _viewModelHost = viewModelHost;
        _windowFactory = windowFactory;
    }

    /// <summary>
    /// The window is shown while show is true and closed when it turns false; its view model is
    /// made through the host each time the window opens. raiseSecondaryCancel runs when the user
    /// closes the window.
    /// </summary>
    protected IReactiveWindowController<TViewModel> AddWindow<TViewModel>(
        IObservable<bool> show,
        string name,
        Func<TViewModel> getViewModel,
        Action raiseSecondaryCancel)
    {
        var controller = new ReactiveWindowController<TViewModel>(
            show.Select(s => s ? ReactiveWindowControllerState.WindowVisible : ReactiveWindowControllerState.WindowClosed),
            name,
            () => _viewModelHost.HostViewModel(getViewModel),
            raiseSecondaryCancel,
            _windowFactory,
            _viewModelHost.UiScheduler);

        _disposables.Add(controller);
        return controller;
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }
}
