using System;
using System.Windows.Input;

namespace GalnoZo.Embryo.ReactiveUI;

/// <summary>
/// Command that is also an observable of its execution parameters.
/// </summary>
public interface IReactiveCommand : IObservable<object>, ICommand, IDisposable
{
    /// <summary>
    /// Invokes the delegate when the command is executed.
    /// </summary>
    /// <param name="onNext">
    /// Action delegate to be called when the command is executed. This parameter must be non-null.
    /// </param>
    /// <returns>
    /// A subscription that can be disposed to remove the subscription.
    /// </returns>
    IDisposable Subscribe(Action onNext);
}
