// Stand-in for QuaneniaSoftware.Windows.Extensions (the suite's collection helpers).
namespace QuaneniaSoftware.Windows.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, in order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
