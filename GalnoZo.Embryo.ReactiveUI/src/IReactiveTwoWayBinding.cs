/*
 * Declares a disposable observable binding whose current value is read-write.
 */
using System;

namespace GalnoZo.Embryo.ReactiveUI;

public interface IReactiveTwoWayBinding<T> : IObservable<T>, IDisposable
{
    T Value { get; set; }
}
