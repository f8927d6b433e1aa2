/*
 * Declares a disposable observable binding with a read-only current value.
 */
using System;

namespace GalnoZo.Embryo.ReactiveUI;

public interface IReactiveOneWayBinding<out T> : IObservable<T>, IDisposable
{
    T Value { get; }
}
