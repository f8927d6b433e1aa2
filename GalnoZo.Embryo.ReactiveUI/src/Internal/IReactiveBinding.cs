/*
 * Declares an activate/deactivate pair, which the validated binding uses to open and close its
 * subscriptions.
 */
namespace GalnoZo.Embryo.ReactiveUI.Internal;

internal interface IReactiveBinding
{
    void Activate();

    void Deactivate();
}
