/*
 * Declares a collection view that reports items hidden before and after what it shows, and the
 * source count.
 */
using System.Collections.Generic;

namespace GalnoZo.Embryo.ReactiveUI;

public interface IPagedReactiveCollectionView<out T> : IReactiveCollectionView<T>, IEnumerable<T>
{
    public bool HasHiddenItemsBefore { get; }

    public bool HasHiddenItemsAfter { get; }

    public int SourceCount { get; }
}
