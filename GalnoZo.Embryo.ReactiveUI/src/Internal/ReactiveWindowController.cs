/*
 * Drives one window's lifecycle from an observable stream of target states, handled on the given
 * scheduler. Moving to visible creates the window through the factory if none exists, then shows
 * it. Hiding and closing are forwarded to any existing window. Closing drops the reference, so the
 * next visible state builds a fresh window and view model. When the window closes itself, its
 * Closed handler marks the controller closed and calls the onClosed callback. Closes started by
 * the controller skip that callback. Dispose only ends the state subscription.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

internal class ReactiveWindowController<TViewModel> : IReactiveWindowController<TViewModel>, IDisposable
{
    private readonly string _windowName;
    private readonly Func<TViewModel> _createViewModel;
    private readonly Action _onClosed;
    private readonly IReactiveWindowFactory _windowFactory;
    private readonly IDisposable _subscription;

    public ReactiveWindowController(
        IObservable<ReactiveWindowControllerState> state,
        string windowName,
        Func<TViewModel> createViewModel,
        Action onClosed,
        IReactiveWindowFactory windowFactory,
        IScheduler dispatcherScheduler)
    {
        _windowName = windowName;
        _createViewModel = createViewModel;
        _onClosed = onClosed;
        _windowFactory = windowFactory;

        // Starting as WindowClosed means an initial WindowClosed emission is ignored, and the
        // first WindowVisible creates the window.
        State = ReactiveWindowControllerState.WindowClosed;

        // ObserveOn makes UpdateState, and so every window call, run on the dispatcher scheduler.
        _subscription = state
            .ObserveOn(dispatcherScheduler)
            .Subscribe(UpdateState);
    }

    public IReactiveWindow Window { get; private set; }

    /// <summary>
    /// Returns default while there is no window. Otherwise the window's Content is cast, so it must
    /// hold a TViewModel.
    /// </summary>
    public TViewModel ViewModel => Window == null ? default : (TViewModel) Window.Content;

    public ReactiveWindowControllerState State { get; private set; }

    public void Dispose()
    {
        _subscription.Dispose();
    }

    private void UpdateState(ReactiveWindowControllerState state)
    {
        // Repeated states are ignored. Hidden while closed only records WindowHidden, because
        // there is no window to hide; a later WindowVisible then creates one.
        if (state == State)
        {
            return;
        }

        switch (state)
        {
            case ReactiveWindowControllerState.WindowVisible:
                Show();
                break;

            case ReactiveWindowControllerState.WindowHidden:
                Hide();
                break;

            case ReactiveWindowControllerState.WindowClosed:
                Close();
                break;
        }
    }

    private void Show()
    {
        if (Window == null)
        {
            Window = _windowFactory.CreateWindow(_windowName, _createViewModel);

            // This handler is attached once per created window. Close sets State to WindowClosed
            // before closing the window, so the check below lets only closes that the controller
            // did not start reset the state and call _onClosed.
            Window.Closed += (_, _) =>
            {
                if (State != ReactiveWindowControllerState.WindowClosed)
                {
                    State = ReactiveWindowControllerState.WindowClosed;
                    Window = null;
                    _onClosed();
                }
            };
        }

        // State is set before Window.Show, so the controller already reports WindowVisible while
        // the window is being shown.
        State = ReactiveWindowControllerState.WindowVisible;
        Window.Show();
    }

    private void Hide()
    {
        State = ReactiveWindowControllerState.WindowHidden;
        Window?.Hide();
    }

    private void Close()
    {
        // State must change before Window.Close so that the Closed handler sees WindowClosed and
        // skips _onClosed. Clearing Window makes the next Show create a new window.
        State = ReactiveWindowControllerState.WindowClosed;
        Window?.Close();
        Window = null;
    }
}
