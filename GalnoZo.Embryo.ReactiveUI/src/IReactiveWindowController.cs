/*
 * Declares a controller that exposes its window, that window's view model and its current state.
 */
namespace GalnoZo.Embryo.ReactiveUI;

public interface IReactiveWindowController<out TViewModel>
{
    IReactiveWindow Window { get; }

    TViewModel ViewModel { get; }

    ReactiveWindowControllerState State { get; }
}
