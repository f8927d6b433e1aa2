using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MiveLia.Wpf.Utils;

public static class CollectionExtensions
{
    /// <summary>
    /// Calls <paramref name="added"/> for each item added to the collection and
    /// <paramref name="removed"/> for each item removed (replaced items count as both).
    /// </summary>
    public static void Subscribe<T>(this ObservableCollection<T> collection, Action<T> added, Action<T> removed)
    {
        collection.CollectionChanged += (_, e) =>
        {
            foreach (T item in e.OldItems ?? Array.Empty<T>())
                removed(item);
            foreach (T item in e.NewItems ?? Array.Empty<T>())
                added(item);
        };
    }

    /// <summary>
    /// Removes every item that matches; returns how many were removed.
    /// </summary>
    public static int RemoveAll<T>(this Collection<T> collection, Func<T, bool> match)
    {
        var items = collection.Where(match).ToList();
        foreach (var item in items)
            collection.Remove(item);
        return items.Count;
    }
}
