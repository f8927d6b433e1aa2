/*
 * Declares a hook that registers disposables to be disposed together with a collection view.
 */
using System;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

internal interface IReactiveCollectionViewContext
{
    void AddLinkedDisposable(IDisposable disposable);
}
