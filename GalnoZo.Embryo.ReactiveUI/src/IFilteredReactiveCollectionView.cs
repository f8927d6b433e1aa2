/*
 * Declares a collection view that also reports whether source items are hidden, and the source
 * count.
 */
using System.Collections.Generic;

namespace GalnoZo.Embryo.ReactiveUI;

public interface IFilteredReactiveCollectionView<out T> : IReactiveCollectionView<T>, IEnumerable<T>
{
    public bool HasHiddenItems { get; }

    public int SourceCount { get; }
}
