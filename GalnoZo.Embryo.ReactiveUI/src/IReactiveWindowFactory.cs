/*
 * Declares a factory that creates a named window from a view model factory delegate.
 */
using System;

namespace GalnoZo.Embryo.ReactiveUI;

public interface IReactiveWindowFactory
{
    IReactiveWindow CreateWindow<TViewModel>(string windowName, Func<TViewModel> createViewModel);
}
