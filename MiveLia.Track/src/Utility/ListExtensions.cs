using System.Collections.Generic;

namespace MiveLia.Track.Utility;

public static class ListExtensions
{
    /// <summary>
    /// Adds the items at the end of the list, in order.
    /// </summary>
    public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
            list.Add(item);
    }
}
