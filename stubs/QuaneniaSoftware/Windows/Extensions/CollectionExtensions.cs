// Stand-in for the collection extensions of QuaneniaSoftware.Windows.Extensions (the suite's shared WPF helpers).
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, in order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
                collection.Add(item);
        }
    }
}
