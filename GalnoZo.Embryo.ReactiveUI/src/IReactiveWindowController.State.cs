/*
 * Lists the three states that a window controller reports or is driven to.
 */
namespace GalnoZo.Embryo.ReactiveUI;

public enum ReactiveWindowControllerState
{
    WindowVisible,
    WindowHidden,
    WindowClosed
}
