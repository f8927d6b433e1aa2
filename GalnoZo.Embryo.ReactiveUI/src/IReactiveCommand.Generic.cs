using System;
using System.Windows.Input;

namespace GalnoZo.Embryo.ReactiveUI;

/// <summary>
/// Command that is also an observable of its typed execution parameters.
/// </summary>
public interface IReactiveCommand<out T> : IObservable<T>, ICommand, IDisposable
{
}
